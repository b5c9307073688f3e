/*
 * Drives the quick-routing popup: it exposes the commands the popup binds to, keeps the route name
 * shown in the popup in step with QuickRoutingManager.Current, and hides or restores parts of the
 * main window as the popup opens and closes. Route state lives in the shared QuickRoutingManager
 * singleton and the owning MainViewModel, which most commands read in their CanExecute checks and
 * change when run. A QuickRoutingInfoMessage from the messenger updates the route name. Setting
 * IsOpen to true and later back to false is what saves and restores the main window layout, so the
 * two must come in pairs.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Properties;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// Popup view model whose open, close and command state is read by the popup host through
    /// IPopupProvider and IPopupCommandProvider.
    /// </summary>
    public class QuickRoutingPopupViewModel : ViewModelBase, IPopupProvider, IPopupCommandProvider
    {
        /// <summary>
        /// Route name shown and edited in the popup; a null or empty value gets a generated or
        /// default name when the route is saved.
        /// </summary>
        private string routeName;
        private bool isOpen;
        private ICommand refreshRouteNameCommand;
        private ICommand closeCommand;
        private ICommand createQuickRouteCommand;
        private ICommand togglePOIsCommand;
        private ICommand clearQuickRouteCommand;
        private ICommand enterFullScreenCommand;
        private ICommand leaveFullScreenCommand;
        private ICommand calculateQuickRouteCommand;
        private ICommand resetQuickRouteCommand;
        private ICommand undoQuickRouteCommand;
        private ICommand showQuickRouteHelpCommand;
        private ICommand openInspectorCommand;
        private ICommand findGasStationsCommand;
        private ICommand removeGasStationsCommand;

        /// <summary>
        /// Main window side-menu visibility saved when the popup opens and put back when it closes.
        /// </summary>
        private bool IsSideMenuVisible { get; set; }

        private bool IsMapControlsVisible { get; set; }

        /// <summary>
        /// Full-screen state of the main window from before the popup opened; this is a private
        /// copy, separate from MainViewModel.IsFullScreen.
        /// </summary>
        private bool IsFullScreen { get; set; }


        void IPopupProvider.CleanUp()
        {
        }

        bool IPopupProvider.RemainOpen { get; set; }

        public MainViewModel MainViewModel { get; set; }

        public string RouteName
        {
            get => routeName;
            set => SetProperty(ref routeName, value);
        }

        /// <summary>
        /// Backed by the persisted application setting rather than a field, so the choice is shared
        /// by every instance and lasts between sessions; the change notification is raised only
        /// when the value really changes.
        /// </summary>
        public bool IsQuickRouteAutoNamingEnabled
        {
            get => Settings.Default.IsQuickRouteAutoNamingEnabled;

            set
            {
                if (Settings.Default.IsQuickRouteAutoNamingEnabled != value)
                {
                    Settings.Default.IsQuickRouteAutoNamingEnabled = value;
                    OnPropertyChanged(nameof(IsQuickRouteAutoNamingEnabled));
                }
            }
        }

        public bool IsOpen
        {
            get => isOpen;
            set => SetProperty(ref isOpen, value);
        }

        /// <summary>
        /// Each command is built on its first read and then cached; the CanExecute lambda is
        /// re-evaluated on every query, so it follows the current route and main-window state.
        /// </summary>
        public ICommand RefreshRouteNameCommand => refreshRouteNameCommand ??= new CommandHandler(() => ExecuteRefreshRouteNameCommand(), () => QuickRoutingManager.Current.HasRoute);

        /// <summary>
        /// Close can always run, because it has to work whether or not a route exists.
        /// </summary>
        public ICommand CloseCommand => closeCommand ??= new CommandHandler(async () => await ExecuteCloseCommand(), () => true);

        public ICommand CreateQuickRouteCommand => createQuickRouteCommand ??= new CommandHandler(async () => await ExecuteCreateQuickRouteCommand(), () => MainViewModel.IsQuickRoutingActive && QuickRoutingManager.Current.HasRoute);

        public ICommand TogglePOIsCommand => togglePOIsCommand ??= new CommandHandler(() => ExecuteTogglePOIsCommand(), () => MainViewModel.TogglePOIsCommand.CanExecute(null));

        public ICommand ClearQuickRouteCommand => clearQuickRouteCommand ??= new CommandHandler(() => ExecuteClearQuickRouteCommand(), () => MainViewModel.IsQuickRoutingActive && QuickRoutingManager.Current.HasRoute);

        public ICommand EnterFullScreenCommand => enterFullScreenCommand ??= new CommandHandler(() => ExecuteEnterFullScreenCommand(), () => !MainViewModel.IsFullScreen);

        public ICommand LeaveFullScreenCommand => leaveFullScreenCommand ??= new CommandHandler(() => ExecuteLeaveFullScreenCommand(), () => MainViewModel.IsFullScreen);

        /// <summary>
        /// Calculation needs online mode as well as an active quick-routing session with a route.
        /// </summary>
        public ICommand CalculateQuickRouteCommand => calculateQuickRouteCommand ??= new CommandHandler(() => ExecuteCalculateQuickRouteCommand(), () => !MainViewModel.IsOfflineModeActive && MainViewModel.IsQuickRoutingActive && QuickRoutingManager.Current.HasRoute);

        public ICommand ResetQuickRouteCommand => resetQuickRouteCommand ??= new CommandHandler(() => ExecuteResetQuickRouteCommand(), () => MainViewModel.IsQuickRoutingActive && QuickRoutingManager.Current.HasRoute);

        public ICommand UndoQuickRouteCommand => undoQuickRouteCommand ??= new CommandHandler(() => ExecuteUndoQuickRouteCommand(), () => MainViewModel.IsQuickRoutingActive && QuickRoutingManager.Current.HasRoute);

        public ICommand ShowQuickRouteHelpCommand => showQuickRouteHelpCommand ??= new CommandHandler(() => ExecuteShowQuickRouteHelpCommand(), () => MainViewModel.IsQuickRoutingActive);

        public ICommand OpenInspectorCommand => openInspectorCommand ??= new CommandHandler(() => ExecuteOpenInspectorCommand(), () => QuickRoutingManager.Current.HasRoute);

        public ICommand FindGasStationsCommand => findGasStationsCommand ??= new CommandHandler(() => ExecuteFindGasStationsCommand(), () => QuickRoutingManager.Current.HasRoute);

        /// <summary>
        /// Always enabled; with no gas-station POIs on the map it does nothing.
        /// </summary>
        public ICommand RemoveGasStationsCommand => removeGasStationsCommand ??= new CommandHandler(() => ExecuteRemoveGasStationsCommand(), () => true);

        public QuickRoutingPopupViewModel(MainViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;
            // Subscribes to quick-routing notifications so the popup name follows the manager
            // whenever the route changes.
            Messenger.Default.Register<QuickRoutingInfoMessage>(this, OnQuickRoutingInfo, false);
        }

        /// <summary>
        /// Order matters here: the no-route check runs last and wins. With auto naming on and no
        /// route, the name read from the manager is then cleared to null.
        /// </summary>
        private void OnQuickRoutingInfo(QuickRoutingInfoMessage message)
        {
            if (IsQuickRouteAutoNamingEnabled)
            {
                RouteName = QuickRoutingManager.Current.RouteName;
            }
            if (!QuickRoutingManager.Current.HasRoute)
            {
                RouteName = null;
            }
        }

        /// <summary>
        /// Hooks property changes. Turning auto naming on or off re-reads the generated name, and a
        /// change of IsOpen hides or restores the main window layout, before the base class raises
        /// the event.
        /// </summary>
        public override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (propertyName == nameof(IsQuickRouteAutoNamingEnabled))
            {
                RefreshRouteName();
            }

            if (propertyName == nameof(IsOpen))
            {
                UpdateMainWindow(IsOpen);
            }

            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Takes the manager's generated name only when auto naming is on and a route exists; any
        /// exception is caught, so a failed read leaves the current name in place.
        /// </summary>
        private void RefreshRouteName()
        {
            try
            {
                if (IsQuickRouteAutoNamingEnabled && QuickRoutingManager.Current.HasRoute)
                {
                    RouteName = QuickRoutingManager.Current.RouteName;
                }
            }
            catch (Exception)
            {
            }
        }

        private void UpdateMainWindow(bool isOpen)
        {
            // Opening saves the three layout flags before clearing them, so closing can restore
            // exactly what the user had.
            if (isOpen)
            {
                IsSideMenuVisible = MainViewModel.IsSideMenuVisible;
                IsMapControlsVisible = MainViewModel.IsMapControlsVisible;
                IsFullScreen = MainViewModel.IsFullScreen;

                MainViewModel.IsSideMenuVisible = false;
                MainViewModel.IsMapControlsVisible = false;
                MainViewModel.IsFullScreen = false;

                // Asks for full screen while the popup is open, no matter which mode was active
                // before.
                Messenger.Default.Send(new FullScreenRequestMessage(true));
            }
            else
            {
                // Closing requests the full-screen mode saved at open time and then restores the
                // flags. For example, a window that was not full screen before opening gets a
                // request with false.
                Messenger.Default.Send(new FullScreenRequestMessage(IsFullScreen));

                MainViewModel.IsSideMenuVisible = IsSideMenuVisible;
                MainViewModel.IsMapControlsVisible = IsMapControlsVisible;
                MainViewModel.IsFullScreen = IsFullScreen;
            }
        }

        /// <summary>
        /// Unlike the auto-naming path, this explicit refresh copies the manager's name even when
        /// auto naming is off; a failure is only traced.
        /// </summary>
        private void ExecuteRefreshRouteNameCommand()
        {
            try
            {
                RouteName = QuickRoutingManager.Current.RouteName;
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"QuickRoutingPopupViewModel.ExecuteRefreshRouteNameCommand failed: {exc}", "Error");
            }
        }

        /// <summary>
        /// When a route exists, asks whether to keep it. Yes saves it under the entered or default
        /// name and commits the gas-station POIs; No deletes them. Quick routing is then ended and
        /// POIs are shown again, but an exception skips those two steps.
        /// </summary>
        private async Task ExecuteCloseCommand()
        {
            try
            {
                if (QuickRoutingManager.Current.HasRoute)
                {
                    var result = MessageBoxEx.Show(MainViewModel.Parent, Resources.Question_AddTheThisRouteToTheListOfRoutes, Resources.Text_KeepRoute, MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (result == MessageBoxResult.Yes)
                    {
                        // Makes sure the saved route never gets an empty name.
                        if (string.IsNullOrEmpty(RouteName))
                        {
                            RouteName = Resources.Text_NewRoute;
                        }

                        await QuickRoutingManager.Current.CreateRoute(RouteName);
                        POIHelper.CommitGastStationPOIs(MainViewModel, true);
                    }
                    else
                    {
                        POIHelper.DeleteGasStationPOIs(MainViewModel, true);
                    }
                }
                MainViewModel.IsQuickRoutingActive = false;
                MainViewModel.IsPOIsVisible = true;
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"QuickRoutingPopupViewModel.ExecuteCloseCommand failed: {exc}", "Error");
            }
        }

        /// <summary>
        /// Saves the current quick route while the progress window advances once after each stage.
        /// The finally block closes the progress window even when creation fails.
        /// </summary>
        private async Task ExecuteCreateQuickRouteCommand()
        {
            try
            {
                ProgressInfoManager.Current.Open(MainViewModel.Parent, 0, 3, 0, Resources.Progress_CreatingRoute, 100);
                ProgressInfoManager.Current.IncrementProgress();
                // With auto naming off and no name entered, auto naming is turned on for a moment:
                // the setter's change notification runs RefreshRouteName, the generated name is
                // copied, and switching it off again restores the persisted setting without
                // touching the name.
                if (!IsQuickRouteAutoNamingEnabled && string.IsNullOrEmpty(RouteName))
                {
                    IsQuickRouteAutoNamingEnabled = true;
                    RouteName = QuickRoutingManager.Current.RouteName;
                    IsQuickRouteAutoNamingEnabled = false;
                }

                await QuickRoutingManager.Current.CreateRoute(RouteName);
                ProgressInfoManager.Current.IncrementProgress();

                POIHelper.CommitGastStationPOIs(MainViewModel, true);
                ProgressInfoManager.Current.IncrementProgress();

                // Pauses 100 ms on the calling thread before the finally block closes the progress
                // window.
                System.Threading.Thread.Sleep(100);
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"ExecuteCreateQuickRouteCommand failed: {exc}", "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close(true);
            }
        }

        /// <summary>
        /// Checks CanExecute again before running the main window's toggle, because its state may
        /// have changed since the popup command was enabled.
        /// </summary>
        private void ExecuteTogglePOIsCommand()
        {
            try
            {
                if (MainViewModel.TogglePOIsCommand.CanExecute(null))
                {
                    MainViewModel.TogglePOIsCommand.Execute(null);
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"ExecuteTogglePOIsCommand failed: {exc}", "Error");
            }
        }

        /// <summary>
        /// Resets the manager and clears the name, so the next route starts with no leftover name.
        /// </summary>
        private void ExecuteClearQuickRouteCommand()
        {
            try
            {
                QuickRoutingManager.Current.Reset();
                RouteName = null;
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"ExecuteClearQuickRouteCommand failed: {exc}", "Error");
            }
        }

        /// <summary>
        /// Full-screen changes go out as messages, and this view model does not set
        /// MainViewModel.IsFullScreen itself.
        /// </summary>
        private void ExecuteEnterFullScreenCommand()
        {
            Messenger.Default.Send(new FullScreenRequestMessage(true));
        }

        private void ExecuteLeaveFullScreenCommand()
        {
            Messenger.Default.Send(new FullScreenRequestMessage(false));
        }

        /// <summary>
        /// Runs only while the manager reports an open session; otherwise the command does nothing.
        /// </summary>
        private void ExecuteCalculateQuickRouteCommand()
        {
            try
            {
                if (QuickRoutingManager.Current.IsOpen)
                {
                    QuickRoutingManager.Current.CalculateSegments();
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"ExecuteCalculateQuickRouteCommand failed: {exc}", "Error");
            }
        }

        /// <summary>
        /// Clears the manager's routes only while a session is open; unlike Clear, it leaves
        /// RouteName as it is.
        /// </summary>
        private void ExecuteResetQuickRouteCommand()
        {
            try
            {
                if (QuickRoutingManager.Current.IsOpen)
                {
                    QuickRoutingManager.Current.ClearRoutes();
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"ExecuteResetQuickRouteCommand failed: {exc}", "Error");
            }
        }

        /// <summary>
        /// Undoes the last step only while a session is open; errors are traced, not shown.
        /// </summary>
        private void ExecuteUndoQuickRouteCommand()
        {
            try
            {
                if (QuickRoutingManager.Current.IsOpen)
                {
                    QuickRoutingManager.Current.Undo();
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"ExecuteUndoQuickRouteCommand failed: {exc}", "Error");
            }
        }

        /// <summary>
        /// Opens the external quick-routing help topic; a failure to open it is only traced.
        /// </summary>
        private void ExecuteShowQuickRouteHelpCommand()
        {
            try
            {
                HelpManager.DisplayHelpTopic("https://www.routing-help.example/quick-routing");
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"ExecuteShowQuickRouteHelpCommand failed: {exc}", "Error");
            }
        }

        /// <summary>
        /// Toggles the main window inspector, so running it twice closes it again.
        /// </summary>
        private void ExecuteOpenInspectorCommand()
        {
            try
            {
                MainViewModel.ToggleInspector();
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"OpenInspectorCommand failed: {exc}", "Error");
            }
        }

        /// <summary>
        /// Joins the locations of every route polyline, in order, into one polyline that the
        /// gas-station search runs along, using the vehicle selected in the routing options. With
        /// no polylines the search gets an empty polyline.
        /// </summary>
        private void ExecuteFindGasStationsCommand()
        {
            try
            {
                var mapPolyline = new Microsoft.Maps.MapControl.WPF.MapPolyline();
                mapPolyline.Locations = new Microsoft.Maps.MapControl.WPF.LocationCollection();
                var locations = QuickRoutingManager.Current.PolyLines
                    .SelectMany(l => l.Locations).ToList();

                foreach (var loc in locations)
                {
                    mapPolyline.Locations.Add(loc);
                }

                POIHelper.FindGasStations(MainViewModel, mapPolyline, MainViewModel.RoutingOptionsViewModel.SelectedVehicle, true);
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"FindGasStationsCommand failed: {exc}", "Error");
            }
        }

        private void ExecuteRemoveGasStationsCommand()
        {
            try
            {
                // Matches POIs by the category looked up from the gas-station name resource;
                // ToList takes a snapshot of the matches before any removal.
                var gasStationPOIs = MainViewModel.POIs.Where(p => p.POICategory == POICategoryManager.Current.GetItemByName(Resources.Text_GasStation)).ToList();
                if (gasStationPOIs.Any())
                {
                    foreach (var poi in gasStationPOIs)
                    {
                        // Removes each matched POI from the map; TryRemovePOI is called once per
                        // match.
                        MainViewModel.Map.TryRemovePOI(poi);
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"ExecuteRemoveGasStationsCommand failed: {exc}", "Error");
            }
        }
    }
}
