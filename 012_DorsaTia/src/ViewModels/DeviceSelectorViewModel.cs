/*
 * Drives a modal dialog in which the user picks the export targets for routes, and writes the
 * choice back into the shared ExportRouteManager settings. ShowDialog builds the view and view
 * model, sets the DataContext, calls Initialize to pre-check items from the enabled settings, and
 * then blocks on the modal window. Devices is a fixed, lazily built list of checkable providers.
 * Confirming runs ProcessUserSelections, which enables the settings of the checked providers,
 * picks the current settings, saves, and sets the main view model's shaping point option.
 * CloseAction and CancelAction are invoked without a null check, so they must be assigned before
 * either command runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    public class DeviceSelectorViewModel : ViewModelBase
    {
        //
        // Static methods
        //

        public static void ShowDialog(Window owner, MainViewModel mainViewModel, bool forceShowDialog = false)
        {
            // Skips the dialog entirely when IsNullOrEmpty reports nothing in the settings list,
            // so no view model or window is created.
            if (ExportRouteManager.Current.SettingsList.IsNullOrEmpty())
            {
                return;
            }

            // forceShowDialog overrides the user's preference, so the dialog can still be opened
            // on demand after the automatic display is turned off.
            if (Settings.Default.DisplayDeviceSelectorView || forceShowDialog)
            {
                var viewModel = new DeviceSelectorViewModel(mainViewModel);
                var view = new DeviceSelectorView();
                view.Owner = owner;
                view.DataContext = viewModel;
                // Initialize runs after the DataContext is set and before ShowDialog, so the check
                // states are in place when the window first renders.
                viewModel.Initialize();
                view.ShowDialog();
                // Runs only after the modal window has closed, whether through Close or Cancel.
                MainViewModel.Current.EnsureMainWindowsOnTop();
            }
        }

        //
        // Properties
        //

        public MainViewModel MainViewModel { get; }

        private ObservableCollection<DeviceSelectorItemViewModel> devices;
        /// <summary>
        /// Built on first access with 18 entries, all unchecked. This order is the order of the
        /// collection, but it does not decide which settings become current; that follows
        /// SettingsList order in ProcessUserSelections.
        /// </summary>
        public ObservableCollection<DeviceSelectorItemViewModel> Devices
        {
            get
            {
                if (devices == null)
                {
                    devices = new ObservableCollection<DeviceSelectorItemViewModel>
                    {
                        new DeviceSelectorItemViewModel(false, ExportRouteProviderTypeEnum.TDNative, ExportRouteProviderManager.GetProviderName(ExportRouteProviderTypeEnum.TDNative), Resources.Hint_ExportTDNative),
                        new DeviceSelectorItemViewModel(false, ExportRouteProviderTypeEnum.GoogleMaps, ExportRouteProviderManager.GetProviderName(ExportRouteProviderTypeEnum.GoogleMaps), Resources.Hint_ExportGoogleMaps),
                        new DeviceSelectorItemViewModel(false, ExportRouteProviderTypeEnum.Scenic, ExportRouteProviderManager.GetProviderName(ExportRouteProviderTypeEnum.Scenic), Resources.Hint_ExportScenic),
                        new DeviceSelectorItemViewModel(false, ExportRouteProviderTypeEnum.BMWConnectedRideApp, ExportRouteProviderManager.GetProviderName(ExportRouteProviderTypeEnum.BMWConnectedRideApp), Resources.Hint_ExportBMWApp),
                        new DeviceSelectorItemViewModel(false, ExportRouteProviderTypeEnum.BMWConnectedRideNavigator, ExportRouteProviderManager.GetProviderName(ExportRouteProviderTypeEnum.BMWConnectedRideNavigator), Resources.Hint_ExportBMWNavigator),
                        new DeviceSelectorItemViewModel(false, ExportRouteProviderTypeEnum.BoschFlow, ExportRouteProviderManager.GetProviderName(ExportRouteProviderTypeEnum.BoschFlow), Resources.Hint_ExportBoschFlowApp),
                        new DeviceSelectorItemViewModel(false, ExportRouteProviderTypeEnum.GarminNavigator, ExportRouteProviderManager.GetProviderName(ExportRouteProviderTypeEnum.GarminNavigator), Resources.Hint_ExportGarminNavigator),
                        new DeviceSelectorItemViewModel(false, ExportRouteProviderTypeEnum.GarminXT, ExportRouteProviderManager.GetProviderName(ExportRouteProviderTypeEnum.GarminXT), Resources.Hint_ExportGarminXT),
                        new DeviceSelectorItemViewModel(false, ExportRouteProviderTypeEnum.GarminXT2, ExportRouteProviderManager.GetProviderName(ExportRouteProviderTypeEnum.GarminXT2), Resources.Hint_ExportGarminXT2),
                        new DeviceSelectorItemViewModel(false, ExportRouteProviderTypeEnum.GarminOther, ExportRouteProviderManager.GetProviderName(ExportRouteProviderTypeEnum.GarminOther), Resources.Hint_ExportGarminOther),
                        new DeviceSelectorItemViewModel(false, ExportRouteProviderTypeEnum.TomTomGPX, ExportRouteProviderManager.GetProviderName(ExportRouteProviderTypeEnum.TomTomGPX), Resources.Hint_ExportTomTomGPX),
                        new DeviceSelectorItemViewModel(false, ExportRouteProviderTypeEnum.TomTomITN, ExportRouteProviderManager.GetProviderName(ExportRouteProviderTypeEnum.TomTomITN), Resources.Hint_ExportTomTomITN),
                        new DeviceSelectorItemViewModel(false, ExportRouteProviderTypeEnum.BMWBimmer, ExportRouteProviderManager.GetProviderName(ExportRouteProviderTypeEnum.BMWBimmer), Resources.Hint_ExportBMWBimmer),
                        new DeviceSelectorItemViewModel(false, ExportRouteProviderTypeEnum.JSON, ExportRouteProviderManager.GetProviderName(ExportRouteProviderTypeEnum.JSON), Resources.Hint_ExportJSON),
                        new DeviceSelectorItemViewModel(false, ExportRouteProviderTypeEnum.BaseCamp, ExportRouteProviderManager.GetProviderName(ExportRouteProviderTypeEnum.BaseCamp), Resources.Hint_ExportGarminBaeCamp),
                        new DeviceSelectorItemViewModel(false, ExportRouteProviderTypeEnum.Application, ExportRouteProviderManager.GetProviderName(ExportRouteProviderTypeEnum.Application), Resources.Hint_ExportApplication),
                        new DeviceSelectorItemViewModel(false, ExportRouteProviderTypeEnum.DMDHub, ExportRouteProviderManager.GetProviderName(ExportRouteProviderTypeEnum.DMDHub), Resources.Hint_DMDHub),
                        new DeviceSelectorItemViewModel(false, ExportRouteProviderTypeEnum.MRA, ExportRouteProviderManager.GetProviderName(ExportRouteProviderTypeEnum.MRA), Resources.Hint_MRA)
                    };
                }

                return devices;
            }
        }

        public List<RouteViewModel> Routes { get; private set; }

        //
        // Constructors
        //

        public DeviceSelectorViewModel(MainViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;
        }

        internal void Initialize()
        {
            // When no setting is enabled, TDNative is pre-checked so the Close command, which
            // needs at least one checked item, is usable at once. First would throw if TDNative
            // were missing, but the list above always contains it.
            if (!ExportRouteManager
                   .Current
                   .SettingsList
                   .Any(s => s.IsEnabled == true))
            {
                // default to TD if nothing else is enabled
                Devices
                    .First(d => d.ProviderType == ExportRouteProviderTypeEnum.TDNative)
                    .IsChecked = true;
            }

            // Each enabled setting checks the matching item, so several items can start checked.
            // Enabled settings whose provider type has no entry in Devices are ignored.
            foreach (var settings in ExportRouteManager
                                       .Current
                                       .SettingsList
                                       .Where(s => s.IsEnabled == true))
            {
                if (Devices.Any(d => d.ProviderType == settings.ProviderType))
                {
                    var device = Devices.FirstOrDefault(d => d.ProviderType == settings.ProviderType);
                    if (device != null)
                    {
                        device.IsChecked = true;
                    }
                }
            }
        }

        public bool IsDisplayDeviceSelectorViewEnabled
        {
            // Reads and writes the application setting directly, so the checkbox affects whether
            // ShowDialog opens the dialog automatically next time. PropertyChanged is raised only
            // when the value actually changes.
            get => Settings.Default.DisplayDeviceSelectorView;

            set
            {
                if (Settings.Default.DisplayDeviceSelectorView != value)
                {
                    Settings.Default.DisplayDeviceSelectorView = value;
                    OnPropertyChanged(nameof(IsDisplayDeviceSelectorViewEnabled));
                }
            }
        }

        //
        // COMMAND: CLOSE
        //

        public Action CloseAction { get; set; }

        private ICommand closeCommand;
        public ICommand CloseCommand
        {
            get
            {
                if (closeCommand == null)
                {
                    // The command is enabled only while at least one device is checked, which
                    // keeps the dialog from confirming an empty selection. Its CanExecute
                    // re-evaluates the whole Devices list on each query.
                    closeCommand = new CommandHandler(() => ExecuteCloseCommand(), () => Devices.Any(d => d.IsChecked));
                }

                return closeCommand;
            }
        }

        /// <summary>
        /// Selections are processed before the window is closed. Because ProcessUserSelections
        /// catches its own exceptions, the dialog closes even if saving fails.
        /// </summary>
        private void ExecuteCloseCommand()
        {
            ProcessUserSelections();
            CloseAction();
        }

        //
        // COMMAND: CANCEL
        //

        public Action CancelAction { get; set; }

        private ICommand cancelCommand;
        public ICommand CancelCommand
        {
            get
            {
                if (cancelCommand == null)
                {
                    // Cancel is always enabled and leaves the settings as they were, since
                    // ProcessUserSelections is not called on this path.
                    cancelCommand = new CommandHandler(() => ExecuteCancelCommand(), () => true);
                }

                return cancelCommand;
            }
        }

        private void ExecuteCancelCommand()
        {
            CancelAction();
        }

        private void ProcessUserSelections()
        {
            // Checking any of these six providers switches the shaping point option to Auto.
            var providersThatUsePointsOfInterest = new List<ExportRouteProviderTypeEnum>
            {
                ExportRouteProviderTypeEnum.BaseCamp,
                ExportRouteProviderTypeEnum.GarminXT,
                ExportRouteProviderTypeEnum.GarminXT2,
                ExportRouteProviderTypeEnum.GarminOther,
                ExportRouteProviderTypeEnum.GarminNavigator,
                ExportRouteProviderTypeEnum.Scenic
            };

            try
            {
                // reset userselection before continuing
                ExportRouteManager.Current.ResetSelection();

                // Starts as Disabled and becomes Auto only if a checked device is in the list
                // above. For example, GoogleMaps plus GarminXT gives Auto, while TomTomITN alone
                // stays Disabled.
                MainViewModel.ShapingPointOption = ShapingPointOptionEnum.Disabled;

                // process the user's device selection
                foreach (var device in Devices.Where(d => d.IsChecked))
                {
                    if (providersThatUsePointsOfInterest.Contains(device.ProviderType))
                    {
                        MainViewModel.ShapingPointOption = ShapingPointOptionEnum.Auto;
                    }

                    // A checked device with no matching entry in SettingsList is skipped without
                    // error, so it has no effect on what is saved.
                    ExportRouteSettings settings = ExportRouteManager.Current.SettingsList.FirstOrDefault(s => s.ProviderType == device.ProviderType);
                    if (settings != null)
                    {
                        settings.IsEnabled = true;
                    }
                }

                // The current settings become the first enabled entry in SettingsList order, not
                // in Devices order. If both Scenic and TDNative are checked and Scenic comes first
                // in SettingsList, Scenic becomes current. The result is null if no entry is
                // enabled.
                ExportRouteManager.Current.CurrentSettings = ExportRouteManager.Current.SettingsList.FirstOrDefault(s => s.IsEnabled);
                ExportRouteManager.Current.SaveSettings();
            }
            catch (Exception e)
            {
                // The exception is traced under the "Error" category and not rethrown. Changes
                // made before the failure, such as the shaping point option or enabled flags, stay
                // in place.
                Trace.WriteLine($"DeviceSelectorViewModel.ProcessUserSelections failed: {e}", "Error");
            }
        }
    }
}
