/*
 * Backs a dialog that chooses what to import from a USB device and over which period. The four
 * checkbox values are copied from the stored settings when the dialog is built and are written
 * back only by the OK command, which then calls CommitAction. Cancel only calls CancelAction. POI
 * and screenshot imports stay off unless their device folder setting is non-empty. The import
 * period and POI procedure choices, by contrast, read and write the settings directly.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.Models;
using DorsaTia.Properties;

namespace DorsaTia.ViewModels
{
    public class ImportUSBOptionsDialogViewModel : ViewModelBase
    {
        private bool isImportUSBTracksEnabled;
        private bool isImportUSBRoutesEnabled;
        private bool isImportUSBPOIsEnabled;
        private bool isImportUSBScreenshotsEnabled;
        private Dictionary<ImportPeriodEnum, string> importPeriodList;
        private ICommand okCommand;
        private ICommand cancelCommand;

        /// <summary>
        /// Must be assigned before OK runs: ExecuteOkCommand calls it without a null check, so an
        /// unset action throws there.
        /// </summary>
        public Action CommitAction
        {
            get;
            set;
        }

        /// <summary>
        /// The same rule holds for Cancel: ExecuteCancelCommand invokes it without a null check.
        /// </summary>
        public Action CancelAction
        {
            get;
            set;
        }

        public ImportUSBOptionsDialogViewModel()
        {
            this.IsImportUSBTracksEnabled = Settings.Default.IsImportUSBTracksEnabled;
            this.IsImportUSBRoutesEnabled = Settings.Default.IsImportUSBRoutesEnabled;
            // A stored flag counts only when its folder is configured: with the setting true but
            // SupportedDevicePOIFolder empty, the POI box starts unchecked, and the screenshot
            // line below works the same way.
            this.IsImportUSBPOIsEnabled = Settings.Default.IsImportUSBPOIsEnabled & this.IsCheckBoxImportUSBPOIsEnabled;
            this.IsImportUSBScreenshotsEnabled = Settings.Default.IsImportUSBScreenshotsEnabled & this.IsCheckBoxImportUSBScreenshotsEnabled;
        }

        public bool IsImportUSBTracksEnabled
        {
            get
            {
                return this.isImportUSBTracksEnabled;
            }

            set
            {
                _ = this.SetProperty(ref this.isImportUSBTracksEnabled, value, nameof(this.IsImportUSBTracksEnabled));
            }
        }

        public bool IsImportUSBRoutesEnabled
        {
            get
            {
                return this.isImportUSBRoutesEnabled;
            }

            set
            {
                _ = this.SetProperty(ref this.isImportUSBRoutesEnabled, value, nameof(this.IsImportUSBRoutesEnabled));
            }
        }

        public bool IsImportUSBPOIsEnabled
        {
            get
            {
                return this.isImportUSBPOIsEnabled;
            }

            set
            {
                _ = this.SetProperty(ref this.isImportUSBPOIsEnabled, value, nameof(this.IsImportUSBPOIsEnabled));
            }
        }

        public bool IsCheckBoxImportUSBPOIsEnabled
        {
            // Decides whether the POI checkbox is usable from the SupportedDevicePOIFolder setting
            // alone, and reads it anew on each access instead of caching it.
            get { return !string.IsNullOrEmpty(Settings.Default.SupportedDevicePOIFolder); }
        }

        public bool IsImportUSBScreenshotsEnabled
        {
            get
            {
                return this.isImportUSBScreenshotsEnabled;
            }

            set
            {
                _ = this.SetProperty(ref this.isImportUSBScreenshotsEnabled, value, nameof(this.IsImportUSBScreenshotsEnabled));
            }
        }

        public bool IsCheckBoxImportUSBScreenshotsEnabled
        {
            get { return !string.IsNullOrEmpty(Settings.Default.SupportedScreenShotFolder); }
        }

        public Dictionary<ImportPeriodEnum, string> ImportPeriodList
        {
            get
            {
                // Built once on first read and reused; the keys are the enum values the view
                // offers and the values are their display texts from resources.
                if (this.importPeriodList == null)
                {
                    this.importPeriodList = new Dictionary<ImportPeriodEnum, string>
                    {
                        { ImportPeriodEnum.All, Properties.Resources.Text_ImportPeriodAll },
                        { ImportPeriodEnum.LastDay, Properties.Resources.Text_ImportPeriod_01 },
                        { ImportPeriodEnum.LastTwoDays, Properties.Resources.Text_ImportPeriod_02 },
                        { ImportPeriodEnum.LastThreeDays, Properties.Resources.Text_ImportPeriod_03 },
                        { ImportPeriodEnum.LastFourDays, Properties.Resources.Text_ImportPeriod_04 },
                        { ImportPeriodEnum.LastFiveDays, Properties.Resources.Text_ImportPeriod_05 },
                        { ImportPeriodEnum.LastSixDays, Properties.Resources.Text_ImportPeriod_06 },
                        { ImportPeriodEnum.LastWeek, Properties.Resources.Text_ImportPeriod_07 },
                        { ImportPeriodEnum.LastTwoWeeks, Properties.Resources.Text_ImportPeriod_14 },
                        { ImportPeriodEnum.LastMonth, Properties.Resources.Text_ImportPeriod_31 }
                    };
                }

                return this.importPeriodList;
            }
        }

        public ImportPeriodEnum SelectedImportPeriod
        {
            get
            {
                // Stored in settings as an int and cast back; an int that matches no member still
                // casts without error and gives a value that is not a key in ImportPeriodList.
                return (ImportPeriodEnum)Settings.Default.SelectedImportPeriod;
            }

            set
            {
                // Writes to settings at once rather than in ExecuteOkCommand, and raises the
                // change only when the stored int actually differs.
                if (Settings.Default.SelectedImportPeriod != (int)value)
                {
                    Settings.Default.SelectedImportPeriod = (int)value;
                    this.OnPropertyChanged(nameof(this.SelectedImportPeriod));
                }
            }
        }

        public Dictionary<POIImportProcedureEnum, string> POIImportProcedures
        {
            get { return POIImportProcedure.Procedures; }
        }

        public POIImportProcedureEnum SelectedPOIImportProcedure
        {
            get { return (POIImportProcedureEnum)Settings.Default.POIImportProcedure; }
            set
            {
                if (Settings.Default.POIImportProcedure != (int)value)
                {
                    Settings.Default.POIImportProcedure = (int)value;
                    this.OnPropertyChanged(nameof(this.SelectedPOIImportProcedure));
                }
            }
        }

        public bool IsPOIImportProcedureVisible
        {
            get
            {
                // The procedure choice is shown only when POI import is possible and there is more
                // than one procedure to pick from.
                return this.IsCheckBoxImportUSBPOIsEnabled && this.POIImportProcedures.Count > 1;
            }
        }

        public ICommand OkCommand
        {
            get
            {
                // Created lazily, and can always execute.
                return this.okCommand ?? (this.okCommand = new CommandHandler(() => this.ExecuteOkCommand(), () => true));
            }
        }

        private void ExecuteOkCommand()
        {
            Settings.Default.IsImportUSBTracksEnabled = this.IsImportUSBTracksEnabled;
            Settings.Default.IsImportUSBRoutesEnabled = this.IsImportUSBRoutesEnabled;
            // The folder checks are applied again on save, so a POI or screenshot flag is not
            // stored as true while its folder setting is empty at this point.
            Settings.Default.IsImportUSBPOIsEnabled = this.IsImportUSBPOIsEnabled & this.IsCheckBoxImportUSBPOIsEnabled;
            Settings.Default.IsImportUSBScreenshotsEnabled = this.IsImportUSBScreenshotsEnabled & this.IsCheckBoxImportUSBScreenshotsEnabled;

            // Runs after all four flags are stored, so the code behind CommitAction already sees
            // the new settings.
            this.CommitAction();
        }

        public ICommand CancelCommand
        {
            get
            {
                return this.cancelCommand ?? (this.cancelCommand = new CommandHandler(() => this.ExecuteCancelCommand(), () => true));
            }
        }

        private void ExecuteCancelCommand()
        {
            // The checkbox values are dropped without touching settings, but any period or
            // procedure choice made while the dialog was open is already stored.
            this.CancelAction();
        }
    }
}
