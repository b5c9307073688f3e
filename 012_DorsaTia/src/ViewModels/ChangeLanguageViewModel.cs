/*
 * Lets the user pick a UI language from the supported cultures, stores its ISO code in application
 * settings, and on commit saves the settings, starts a new instance of the application's
 * executable and shuts down the current one. Assigning CurrentUiCulture raises a change
 * notification, which the overridden OnPropertyChanged turns into HasChanges = true. HasChanges in
 * turn decides whether the commit command can execute.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.Models;
using DorsaTia.Properties;

namespace DorsaTia.ViewModels
{
    public class ChangeLanguageViewModel : ViewModelBase
    {
        private bool hasChanges;

        /// <summary>
        /// The list is rebuilt and sorted by DisplayName on every read.
        /// </summary>
        public List<UiCulture> UiCultures => UiCulture.SupportedCultures.OrderBy(c => c.DisplayName).ToList();

        public UiCulture CurrentUiCulture
        {
            get
            {
                // If the stored code matches no supported culture, the alphabetically first
                // culture is shown instead.
                var culture = UiCultures.FirstOrDefault(c => c.ISOCode == Settings.Default.CurrentUICulture);
                if (culture != null)
                {
                    return culture;
                }

                return UiCultures.First();
            }
            set
            {
                if (Settings.Default.CurrentUICulture != value.ISOCode)
                {
                    // The setting is changed only in memory here; it is written to disk when the
                    // commit command runs.
                    Settings.Default.CurrentUICulture = value.ISOCode;
                    OnPropertyChanged(nameof(CurrentUiCulture));
                }
            }
        }

        public bool HasChanges
        {
            get => hasChanges;
            set => SetProperty(ref hasChanges, value);
        }

        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Only a culture change marks the view as changed, and this class never sets
            // HasChanges back to false.
            if (propertyName == nameof(CurrentUiCulture))
            {
                HasChanges = true;
            }
            base.OnPropertyChanged(propertyName);
        }

        private ICommand commitChangeLanguageCommand;
        public ICommand CommitChangeLanguageCommand
        {
            get
            {
                // The command is created once, and its can-execute check reads HasChanges each
                // time it is queried.
                return commitChangeLanguageCommand ?? (commitChangeLanguageCommand = new CommandHandler(() => ExecuteCommitChangeLanguageCommand(), () => HasChanges));
            }
        }
        private void ExecuteCommitChangeLanguageCommand()
        {
            ExecuteChangeLanguage();
        }
        private void ExecuteChangeLanguage()
        {
            // Saving must come before starting the new process so that the new instance reads the
            // chosen culture.
            Settings.Default.Save();
            Process.Start(Application.ResourceAssembly.Location);
            Application.Current.Shutdown();
        }
    }
}
