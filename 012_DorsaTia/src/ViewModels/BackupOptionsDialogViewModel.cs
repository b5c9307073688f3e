using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.Helpers;


namespace DorsaTia.ViewModels
{
  /// <summary>
  /// View model for the backup / restore options dialog.
  /// </summary>
  public class BackupOptionsDialogViewModel : ViewModelBase
  {
    /// <summary>
    /// Dialog mode.
    /// </summary>
    public enum DialogMode
    {
      Backup,
      Restore
    }


    /// <summary>
    /// CommitAction.
    /// </summary>
    public Action CommitAction { get; set; }


    /// <summary>
    /// CancelAction.
    /// </summary>
    public Action CancelAction { get; set; }


    private ICommand okCommand = null;
    private ICommand cancelCommand = null;
    private ICommand selectAllCommand = null;
    private ICommand deselectAllCommand = null;


    /// <summary>
    /// Mode.
    /// </summary>
    public DialogMode Mode { get; }


    /// <summary>
    /// Title.
    /// </summary>
    public string Title { get; }


    /// <summary>
    /// Subtitle.
    /// </summary>
    public string Subtitle { get; }


    /// <summary>
    /// Warning text. May be empty.
    /// </summary>
    public string Warning { get; }


    /// <summary>
    /// Source description text, e.g. date and computer of the backup. May be empty.
    /// </summary>
    public string SourceInfo { get; }


    /// <summary>
    /// Visibility of the warning.
    /// </summary>
    public Visibility WarningVisibility { get { return string.IsNullOrEmpty(Warning) ? Visibility.Collapsed : Visibility.Visible; } }


    /// <summary>
    /// Visibility of the source info.
    /// </summary>
    public Visibility SourceInfoVisibility { get { return string.IsNullOrEmpty(SourceInfo) ? Visibility.Collapsed : Visibility.Visible; } }


    /// <summary>
    /// Components.
    /// </summary>
    public ObservableCollection<BackupComponentItemViewModel> Components { get; } = new ObservableCollection<BackupComponentItemViewModel>();


    /// <summary>
    /// Creates the dialog for a new backup.
    /// </summary>
    /// <param name="current">Description of the current installation.</param>
    /// <returns>View model.</returns>
    public static BackupOptionsDialogViewModel ForBackup(TdbManifest current)
    {
      return new BackupOptionsDialogViewModel(DialogMode.Backup, current, null);
    }


    /// <summary>
    /// Creates the dialog for restoring a backup.
    /// </summary>
    /// <param name="manifest">Manifest of the backup.</param>
    /// <param name="backupFile">Backup file.</param>
    /// <returns>View model.</returns>
    public static BackupOptionsDialogViewModel ForRestore(TdbManifest manifest, string backupFile)
    {
      return new BackupOptionsDialogViewModel(DialogMode.Restore, manifest, backupFile);
    }


    /// <summary>
    /// C'tor.
    /// </summary>
    private BackupOptionsDialogViewModel(DialogMode mode, TdbManifest manifest, string backupFile)
    {
      // In restore mode the manifest describes the backup file, so components missing from it show
      // as unavailable and can't be selected.
      Mode = mode;

      if (mode == DialogMode.Backup)
      {
        Title = Properties.Resources.Title_CreateBackup;
        Subtitle = Properties.Resources.Subtitle_CreateBackup;
      }
      else
      {
        Title = Properties.Resources.Title_RestoreBackup;
        Subtitle = Properties.Resources.Subtitle_RestoreBackup;
        Warning = Properties.Resources.Warning_RestoreReplaces;
        // CreatedUtc is shown in local time with the short "g" pattern of the current culture.
        SourceInfo = string.Format(Properties.Resources.Text_BackupCreatedOn, manifest.CreatedUtc.ToLocalTime().ToString("g"), manifest.AppVersion, manifest.MachineName);
      }

      // One row per TdbComponent value, in enum order, whether or not the manifest contains it.
      foreach (TdbComponent component in Enum.GetValues(typeof(TdbComponent)))
      {
        TdbComponentInfo info = manifest.Find(component);
        // Database components are mandatory only when backing up; on restore the user may leave
        // them out.
        bool mandatoryForBackup = TdbRestoreRunner.IsDatabaseComponent(component);

        BackupComponentItemViewModel item = new BackupComponentItemViewModel
        {
          Component = component,
          Title = TdbTexts.ComponentTitle(component),
          Detail = TdbTexts.ComponentDetail(info),
          IsAvailable = info != null,
          IsMandatory = (mode == DialogMode.Backup) && mandatoryForBackup
        };

        // Everything that can legitimately be backed up is selected by default.
        item.IsSelected = info != null;
        // CanCommit is computed from the selection, so each item change must raise it again for
        // the OK button to re-query.
        item.SelectionChanged += (object s, EventArgs e) => { OnPropertyChanged("CanCommit"); };

        Components.Add(item);
      }
    }


    /// <summary>
    /// Currently selected components.
    /// </summary>
    public IEnumerable<TdbComponent> SelectedComponents
    {
      // IsAvailable is checked as well, so an unavailable item that somehow got selected is never
      // committed. ToList takes a snapshot, so later toggles don't change an enumeration already
      // handed out.
      get { return Components.Where(c => c.IsAvailable && c.IsSelected).Select(c => c.Component).ToList(); }
    }


    /// <summary>
    /// True, if something is selected.
    /// </summary>
    public bool CanCommit
    {
      get { return SelectedComponents.Any(); }
    }


    /// <summary>
    /// OK command.
    /// </summary>
    public ICommand OkCommand
    {
      get
      {
        if (okCommand == null)
        {
          okCommand = new CommandHandler(() =>
          {
            if (CommitAction != null)
            {
              CommitAction();
            }
          },
          () =>
          {
            // OK stays disabled while nothing is selected, so CommitAction never runs with an
            // empty selection.
            return CanCommit;
          });
        }

        return okCommand;
      }
    }


    /// <summary>
    /// Cancel command.
    /// </summary>
    public ICommand CancelCommand
    {
      get
      {
        if (cancelCommand == null)
        {
          cancelCommand = new CommandHandler(() =>
          {
            if (CancelAction != null)
            {
              CancelAction();
            }
          },
          () =>
          {
            return true;
          });
        }

        return cancelCommand;
      }
    }


    /// <summary>
    /// Command to select all.
    /// </summary>
    public ICommand SelectAllCommand
    {
      get
      {
        if (selectAllCommand == null)
        {
          selectAllCommand = new CommandHandler(() => SetAll(true), () => true);
        }

        return selectAllCommand;
      }
    }


    /// <summary>
    /// Command to deselect all.
    /// </summary>
    public ICommand DeselectAllCommand
    {
      get
      {
        if (deselectAllCommand == null)
        {
          deselectAllCommand = new CommandHandler(() => SetAll(false), () => true);
        }

        return deselectAllCommand;
      }
    }


    /// <summary>
    /// Selects or deselects all deselectable components.
    /// </summary>
    /// <param name="selected">True to select, false to deselect.</param>
    private void SetAll(bool selected)
    {
      // Mandatory and unavailable rows are skipped, so Deselect All keeps the database components
      // selected in backup mode and Select All can't tick components missing from the manifest.
      foreach (BackupComponentItemViewModel item in Components.Where(c => c.IsSelectable))
      {
        item.IsSelected = selected;
      }
    }
  }
}
