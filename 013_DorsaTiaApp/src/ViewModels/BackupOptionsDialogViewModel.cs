using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using DorsaTia.Data.Backup;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// One checkbox row of the backup/restore options dialog.
/// </summary>
public partial class BackupComponentItemViewModel : ObservableObject
{
    /// <summary>Raised whenever <see cref="IsSelected"/> flips, so the dialog can revalidate.</summary>
    public event EventHandler SelectionChanged;

    [ObservablePropertyAttribute]
    private bool _isSelected;

    public TdbComponent Component { get; init; }

    public string Title { get; init; } = "";

    public string Detail { get; init; } = "";

    /// <summary>False when the component is not in the backup — restore row greyed out.</summary>
    public bool IsAvailable { get; init; } = true;

    /// <summary>
    /// True for database rows in backup mode — the database always travels together,
    /// so the dialog locks these rows.
    /// </summary>
    public bool IsMandatory { get; init; }

    /// <summary>
    /// Mandatory rows stay selected because SelectAll and DeselectAll skip them.
    /// </summary>
    public bool IsSelectable => IsAvailable && !IsMandatory;

    partial void OnIsSelectedChanged(bool value) => SelectionChanged?.Invoke(this, EventArgs.Empty);
}

/// <summary>
/// Drives the backup/restore options dialog. In backup mode the database rows are locked;
/// every other available row can be picked independently. The dialog result is the selected
/// component set.
/// </summary>
public class BackupOptionsDialogViewModel : ObservableObject
{
    public enum DialogMode
    {
        Backup,
        Restore
    }

    public DialogMode Mode { get; }

    public string Title { get; }

    public string Subtitle { get; }

    /// <summary>Restore warning banner text; empty in backup mode.</summary>
    public string Warning { get; }

    public bool HasWarning => !string.IsNullOrEmpty(Warning);

    /// <summary>Info-banner text (source backup); empty when unset.</summary>
    public string SourceInfo { get; }

    public bool HasSourceInfo => !string.IsNullOrEmpty(SourceInfo);

    public ObservableCollection<BackupComponentItemViewModel> Components { get; } = new();

    /// <param name="current">the running app's content — backup mode</param>
    public static BackupOptionsDialogViewModel ForBackup(TdbManifest current)
        => new BackupOptionsDialogViewModel(DialogMode.Backup, current);

    /// <param name="manifest">the chosen backup's manifest — restore mode</param>
    public static BackupOptionsDialogViewModel ForRestore(TdbManifest manifest)
        => new BackupOptionsDialogViewModel(DialogMode.Restore, manifest);

    private BackupOptionsDialogViewModel(DialogMode mode, TdbManifest manifest)
    {
        Mode = mode;

        var loc = Localization.Loc.Instance;

        if (mode == DialogMode.Backup)
        {
            Title = loc["Bk_Title_CreateBackup"];
            Subtitle = loc["Bk_Subtitle_CreateBackup"];
            Warning = "";
            SourceInfo = "";
        }
        else
        {
            Title = loc["Bk_Title_RestoreBackup"];
            Subtitle = loc["Bk_Subtitle_RestoreBackup"];
            Warning = loc["Bk_Warning_RestoreReplaces"];
            // The manifest's UTC creation time is shown in local time with the short "g" date/time
            // pattern.
            SourceInfo = string.Format(
                loc["Bk_Text_BackupCreatedOn"],
                manifest.CreatedUtc.ToLocalTime().ToString("g"),
                manifest.AppVersion, manifest.MachineName);
        }

        // One row per enum value, so every component appears even when the manifest lacks it; such
        // rows are shown unavailable.
        foreach (TdbComponent component in Enum.GetValues<TdbComponent>())
        {
            TdbComponentInfo entry = manifest.Find(component);
            bool isDatabase = TdbRestoreRunner.IsDatabaseComponent(component);

            var item = new BackupComponentItemViewModel
            {
                Component = component,
                Title = BackupTexts.ComponentTitle(component),
                Detail = BackupTexts.ComponentDetail(entry),
                IsAvailable = entry != null,

                // database always travels together in backup; restore follows the backup
                IsMandatory = mode == DialogMode.Backup && isDatabase,
                IsSelected = entry != null
            };

            // CanCommit has no backing field, so every row's selection change must raise its
            // change notification here.
            item.SelectionChanged += (_, _) => OnPropertyChanged(nameof(CanCommit));
            Components.Add(item);
        }
    }

    /// <summary>
    /// Unavailable rows are filtered out even if selected, so the result only names components
    /// present in the manifest.
    /// </summary>
    public IReadOnlyList<TdbComponent> SelectedComponents => Components
        .Where(c => c.IsAvailable && c.IsSelected)
        .Select(c => c.Component)
        .ToList();

    /// <summary>Optional (non-database) files chosen — feeds the overwrite prompt in restore.</summary>
    public ISet<TdbComponent> SelectedOptionalComponents => SelectedComponents
        .Where(c => !TdbRestoreRunner.IsDatabaseComponent(c))
        .ToHashSet();

    /// <summary>
    /// At least one available component must be selected; with nothing available the dialog can
    /// never commit.
    /// </summary>
    public bool CanCommit => SelectedComponents.Count > 0;

    public void SelectAll() => SetAll(true);

    public void DeselectAll() => SetAll(false);

    /// <summary>
    /// Only selectable rows change: unavailable rows stay unchecked and mandatory rows keep their
    /// state.
    /// </summary>
    private void SetAll(bool selected)
    {
        foreach (BackupComponentItemViewModel item in Components
            .Where(c => c.IsSelectable))
        {
            item.IsSelected = selected;
        }
    }
}
