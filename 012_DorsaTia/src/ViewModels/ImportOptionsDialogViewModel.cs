/*
 * Holds eleven on/off import choices with no state of its own. Each choice is read from and
 * written to the application's Settings.Default object. Every setter writes only when the value
 * actually changes and then calls OnPropertyChanged with the property's name, so bound controls
 * stay in step with the stored settings. The select-all and deselect-all commands drive each
 * choice through its own setter, so they produce the same notifications as a single click would.
 * OK and Cancel do no work here; they call the delegates that the owner assigns to CommitAction
 * and CancelAction.
 */
using System;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.Properties;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// The only fields are lazily built commands, so any two instances read and change the very
    /// same settings values.
    /// </summary>
    public class ImportOptionsDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// Command caches: each is built the first time its property is read and then reused, so a
        /// binding always gets back the same instance.
        /// </summary>
        private ICommand okCommand;
        private ICommand cancelCommand;
        private ICommand selectAllOptionsCommand;
        private ICommand deselectAllOptionsCommand;

        /// <summary>
        /// Must be assigned before OkCommand runs, because ExecuteOkCommand calls Invoke with no
        /// null check and an unset delegate throws NullReferenceException from inside the command.
        /// </summary>
        public Action CommitAction { get; set; }
        public Action CancelAction { get; set; }

        /// <summary>
        /// There is nothing to initialise, since every option is read live from Settings.Default
        /// each time it is asked for.
        /// </summary>
        public ImportOptionsDialogViewModel()
        {
        }

        /// <summary>
        /// Pattern shared by all eleven option properties: the getter reads the setting on every
        /// call, and the setter compares first. An unchanged value therefore neither rewrites the
        /// setting nor raises a notification. For example, assigning true while the setting is
        /// already true does nothing at all.
        /// </summary>
        public bool IsImportActiveTracksEnabled
        {
            get
            {
                return Settings.Default.IsImportActiveTracksEnabled;
            }
            set
            {
                if (Settings.Default.IsImportActiveTracksEnabled != value)
                {
                    // The value goes straight into the settings object, so the new choice is
                    // already in effect there before OK or Cancel is pressed.
                    Settings.Default.IsImportActiveTracksEnabled = value;
                    OnPropertyChanged("IsImportActiveTracksEnabled");
                }
            }
        }
        public bool IsImportActiveRoutesEnabled
        {
            get
            {
                return Settings.Default.IsImportActiveRoutesEnabled;
            }
            set
            {
                if (Settings.Default.IsImportActiveRoutesEnabled != value)
                {
                    Settings.Default.IsImportActiveRoutesEnabled = value;
                    OnPropertyChanged("IsImportActiveRoutesEnabled");
                }
            }
        }

        public bool IsImportActivePOIsEnabled
        {
            get
            {
                return Settings.Default.IsImportActivePOIsEnabled;
            }
            set
            {
                if (Settings.Default.IsImportActivePOIsEnabled != value)
                {
                    Settings.Default.IsImportActivePOIsEnabled = value;
                    OnPropertyChanged("IsImportActivePOIsEnabled");
                }
            }
        }

        public bool IsImportDatabaseTracksEnabled
        {
            get
            {
                return Settings.Default.IsImportDatabaseTracksEnabled;
            }
            set
            {
                if (Settings.Default.IsImportDatabaseTracksEnabled != value)
                {
                    Settings.Default.IsImportDatabaseTracksEnabled = value;
                    OnPropertyChanged("IsImportDatabaseTracksEnabled");
                }
            }
        }
        public bool IsImportDatabaseRoutesEnabled
        {
            get
            {
                return Settings.Default.IsImportDatabaseRoutesEnabled;
            }
            set
            {
                if (Settings.Default.IsImportDatabaseRoutesEnabled != value)
                {
                    Settings.Default.IsImportDatabaseRoutesEnabled = value;
                    OnPropertyChanged("IsImportDatabaseRoutesEnabled");
                }
            }
        }

        public bool IsImportDatabasePOIsEnabled
        {
            get
            {
                return Settings.Default.IsImportDatabasePOIsEnabled;
            }
            set
            {
                if (Settings.Default.IsImportDatabasePOIsEnabled != value)
                {
                    Settings.Default.IsImportDatabasePOIsEnabled = value;
                    OnPropertyChanged("IsImportDatabasePOIsEnabled");
                }
            }
        }

        public bool IsImportGarageEnabled
        {
            get
            {
                return Settings.Default.IsImportGarageEnabled;
            }
            set
            {
                if (Settings.Default.IsImportGarageEnabled != value)
                {
                    Settings.Default.IsImportGarageEnabled = value;
                    OnPropertyChanged("IsImportGarageEnabled");
                }
            }
        }

        public bool IsImportRoutingProfilesEnabled
        {
            get
            {
                return Settings.Default.IsImportRoutingProfilesEnabled;
            }
            set
            {
                if (Settings.Default.IsImportRoutingProfilesEnabled != value)
                {
                    Settings.Default.IsImportRoutingProfilesEnabled = value;
                    OnPropertyChanged("IsImportRoutingProfilesEnabled");
                }
            }
        }

        public bool IsImportIconsEnabled
        {
            get
            {
                return Settings.Default.IsImportIconsEnabled;
            }
            set
            {
                if (Settings.Default.IsImportIconsEnabled != value)
                {
                    Settings.Default.IsImportIconsEnabled = value;
                    OnPropertyChanged("IsImportIconsEnabled");
                }
            }
        }
        public bool IsImportRoutingOverlaysEnabled
        {
            get
            {
                return Settings.Default.IsImportRoutingOverlaysEnabled;
            }
            set
            {
                if (Settings.Default.IsImportRoutingOverlaysEnabled != value)
                {
                    Settings.Default.IsImportRoutingOverlaysEnabled = value;
                    OnPropertyChanged("IsImportRoutingOverlaysEnabled");
                }
            }
        }

        public bool IsImportExportSettingsEnabled
        {
            get
            {
                return Settings.Default.IsImportExportSettingsEnabled;
            }
            set
            {
                if (Settings.Default.IsImportExportSettingsEnabled != value)
                {
                    Settings.Default.IsImportExportSettingsEnabled = value;
                    OnPropertyChanged("IsImportExportSettingsEnabled");
                }
            }
        }

        /// <summary>
        /// Built once, with a predicate that always returns true, so OK is always available;
        /// running it only forwards to CommitAction.
        /// </summary>
        public ICommand OkCommand
        {
            get
            {
                return okCommand
                   ?? (okCommand = new CommandHandler(() => ExecuteOkCommand(), () => { return true; }));
            }
        }

        private void ExecuteOkCommand()
        {
            CommitAction.Invoke();
        }

        /// <summary>
        /// Works like OkCommand but forwards to CancelAction, which must likewise be set
        /// beforehand. By the time it runs, any option toggled through the setters has already
        /// reached Settings.Default.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return cancelCommand
                   ?? (cancelCommand = new CommandHandler(() => ExecuteCancelCommand(), () => { return true; }));
            }
        }

        private void ExecuteCancelCommand()
        {
            CancelAction.Invoke();
        }

        public ICommand SelectAllOptionsCommand
        {
            get
            {
                return selectAllOptionsCommand
                   ?? (selectAllOptionsCommand = new CommandHandler(() => ExecuteSelectAllOptionsCommand(), () => { return true; }));
            }
        }

        /// <summary>
        /// Assigns through the properties rather than the settings object, so that each option that
        /// actually flips raises its own notification. With three of the eleven already on, eight
        /// notifications fire and the three stay silent.
        /// </summary>
        private void ExecuteSelectAllOptionsCommand()
        {
            IsImportActiveTracksEnabled = true;
            IsImportActiveRoutesEnabled = true;
            IsImportActivePOIsEnabled = true;

            IsImportDatabaseTracksEnabled = true;
            IsImportDatabaseRoutesEnabled = true;
            IsImportDatabasePOIsEnabled = true;

            IsImportGarageEnabled = true;

            IsImportRoutingProfilesEnabled = true;

            IsImportIconsEnabled = true;
            IsImportRoutingOverlaysEnabled = true;

            IsImportExportSettingsEnabled = true;
        }

        public ICommand DeselectAllOptionsCommand
        {
            get
            {
                return deselectAllOptionsCommand
                   ?? (deselectAllOptionsCommand = new CommandHandler(() => ExecuteDeselectAllOptionsCommand(), () => { return true; }));
            }
        }

        /// <summary>
        /// Mirror of select-all: each option that is currently true is set to false and notifies
        /// once, while options that are already false are left untouched.
        /// </summary>
        private void ExecuteDeselectAllOptionsCommand()
        {
            IsImportActiveTracksEnabled = false;
            IsImportActiveRoutesEnabled = false;
            IsImportActivePOIsEnabled = false;

            IsImportDatabaseTracksEnabled = false;
            IsImportDatabaseRoutesEnabled = false;
            IsImportDatabasePOIsEnabled = false;

            IsImportGarageEnabled = false;

            IsImportRoutingProfilesEnabled = false;

            IsImportIconsEnabled = false;
            IsImportRoutingOverlaysEnabled = false;

            IsImportExportSettingsEnabled = false;
        }
   }
}
