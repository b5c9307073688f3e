/*
 * Shows the routing warnings of the current route in a separate results window and on the main
 * map. ShowWarnings reloads Warnings from a route, sets each warning's check state from
 * WarningFilterManager, and then opens, restores or closes the window. FilteredWarnings holds the
 * checked warnings and WarningsWithLocation those of them with an origin; the commands use these
 * lists to place PushpinWarning pins, centre and zoom the map, step through warnings with
 * wrap-around, and send street-view and route-point messages. Changes arrive through MainViewModel
 * property changes and messenger messages. WarningQueue keeps the warning chosen by
 * ShowWarningCommand so its pins come back when a route display finishes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// View model behind RoutingResultsView; as an IWindowPersistance it supplies the window title
    /// as the key for saving the window position.
    /// </summary>
    public class RoutingResultsViewModel : ViewModelBase, IPopupCommandProvider, IWindowPersistance
    {
        // Filed members
        private ObservableCollection<WarningViewModel> warningQueue;
        /// <summary>
        /// Backing field for Warnings, created lazily in its getter so the CollectionChanged hook
        /// is attached exactly once.
        /// </summary>
        private ObservableCollection<WarningViewModel> warnings;

        /// <summary>
        /// Only changes while View is loaded; see the IsVisible setter.
        /// </summary>
        private bool isVisible;

        /// <summary>
        /// Set by every ShowWarningPushpin call, including with null, and used by the previous/next
        /// commands as the current position.
        /// </summary>
        private WarningViewModel selectedWarning;

        private RoutingProfileViewModel profile;

        private WarningsFilterViewModel warningsFilterViewModel;

        // Commands
        private ICommand showWarningCommand;
        private ICommand deleteAllWarningsCommand;
        private ICommand showAllWarningsCommand;
        private ICommand hideAllWarningsCommand;
        private ICommand firstWarningCommand;
        private ICommand previousWarningCommand;
        private ICommand nextWarningCommand;
        private ICommand lastWarningCommand;

        private ICommand openStreetViewOriginCommand;
        private ICommand openStreetViewToCommand;

        // MapPushpinTemplates
        public const string WarningOriginPushpinTemplate = "WarningOriginPushpinTemplate";
        /// <summary>
        /// Template keys passed to each PushpinWarning, one for a warning's origin and one for its
        /// destination.
        /// </summary>
        public const string WarningToPushpinTemplate = "WarningToPushpinTemplate";

        /// <summary>
        /// Returns null while no view is attached, so there is no persistence name before a window
        /// exists.
        /// </summary>
        string IWindowPersistance.PersistanceName
        {
            get
            {
                return View?.Title;
            }
        }

        // Construction
        public RoutingResultsViewModel(MainViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;
            // Route and track changes on the main view model reload or clear the warnings; see
            // MainViewModel_PropertyChanged.
            MainViewModel.PropertyChanged += MainViewModel_PropertyChanged;

            // Messenger.Default keeps these registrations for this instance, so the handlers below
            // run for every matching message sent anywhere in the application.
            Messenger.Default.Register<ClearWarningsMessage>(this, OnClearWarnings);
            Messenger.Default.Register<WarningsFilterChangedMessage>(this, OnWarningsFilterChanged);
            Messenger.Default.Register<DisplayRouteFinishedMessage>(this, OnDisplayRouteFinished);
            Messenger.Default.Register<ApplicationShutdownRequestMessage>(this, OnApplicationShutdownRequest);
            Messenger.Default.Register<CurrentCalculatedRouteChangedMessage>(this, OnCurrentCalculatedRouteChanged);
            Messenger.Default.Register<SelectedRouteChangedMessage>(this, OnSelectedRouteChanged);
            Messenger.Default.Register<CalculateRouteProgressMessage>(this, OnCalculateRouteProgress);
        }

        /// <summary>
        /// Only a cleared route (null) triggers a refresh; a non-null route leaves the list alone.
        /// </summary>
        private void OnSelectedRouteChanged(SelectedRouteChangedMessage message)
        {
            if (message.Route == null)
            {
                OnPropertyChanged(nameof(FilteredWarnings));
            }
        }

        private void OnCalculateRouteProgress(CalculateRouteProgressMessage message)
        {
        }

        private void OnApplicationShutdownRequest(ApplicationShutdownRequestMessage message)
        {
            PersistWindowPosition();
        }

        /// <summary>
        /// Reloads only when a current route exists; FilteredWarnings is raised either way so
        /// bindings re-read the list.
        /// </summary>
        private void OnCurrentCalculatedRouteChanged(CurrentCalculatedRouteChangedMessage message)
        {
            if (MainViewModel.CurrentRoute != null)
            {
                ShowWarnings(MainViewModel.CurrentRoute);
            }
            OnPropertyChanged(nameof(FilteredWarnings));
        }

        /// <summary>
        /// The window this view model creates in ShowWarnings; it is replaced once the previous
        /// instance is no longer loaded.
        /// </summary>
        private RoutingResultsView RoutingResultsView { get; set; }

        /// <summary>
        /// Filled only by ExecuteShowWarningCommand and emptied after OnDisplayRouteFinished
        /// re-adds the pins of its entries.
        /// </summary>
        public ObservableCollection<WarningViewModel> WarningQueue
        {
            get { return warningQueue ?? (warningQueue = new ObservableCollection<WarningViewModel>()); }
        }

        /// <summary>
        /// Replaces the list with the warnings of route. When the route has warnings, the window is
        /// created and shown if missing or unloaded, or restored if minimised. When it has none, an
        /// unpinned visible window is closed. A failure is written to the trace, and the finally
        /// block always resumes notifications, refreshes the filter and raises HasWarnings and
        /// FilteredWarnings.
        /// </summary>
        public void ShowWarnings(RouteViewModel route)
        {
            try
            {
                // While this flag is set, MainViewModel_PropertyChanged returns at once, so main
                // view model changes made during the reload do not start a nested ShowWarnings.
                IsPropertyChangedSuspended = true;
                Warnings.Clear();
                WarningQueue.Clear();

                if (route != null && route.HasWarnings)
                {
                    foreach (var warning in route.GetWarnings())
                    {
                        if (warning.WarningType != null)
                        {
                            // Warnings without a type keep their own IsChecked; typed ones take
                            // the saved check state for their GpxWarningType.
                            warning.IsChecked = WarningFilterManager.Current.GetIsChecked((GpxWarningType)warning.WarningType);
                        }
                        Warnings.Add(warning);
                    }

                    // A closed window cannot be shown again, so a new one is built each time the
                    // old instance is gone or not loaded; the sidebar and pinned flags come from
                    // the saved settings.
                    if (RoutingResultsView == null || !RoutingResultsView.IsLoaded)
                    {
                        RoutingResultsView = new RoutingResultsView()
                        {
                            Owner = MainViewModel.Parent,
                            DataContext = this,
                            IsSideBar = Properties.Settings.Default.RoutingResultsViewSideBar,
                            IsPinned = Properties.Settings.Default.RoutingResultsViewIsPinned
                        };
                        RoutingResultsView.Show();
                        IsVisible = true;
                        PersistWindowPosition();
                    }

                    else if (RoutingResultsView.WindowState == WindowState.Minimized)
                    {
                        // An existing minimised window is only restored; it is not recreated.
                        RoutingResultsView.WindowState = WindowState.Normal;
                    }
                }

                else if (!Properties.Settings.Default.RoutingResultsViewIsPinned && RoutingResultsView != null && RoutingResultsView.IsVisible)
                {
                    // The IsVisible setter stores a value only while View is loaded, so it is set
                    // before the window closes.
                    IsVisible = false;
                    RoutingResultsView.Close();
                }
            }

            catch (Exception ex)
            {
                // Exceptions are not rethrown; the finally block still restores notifications.
                Trace.Write(string.Format("RoutingResultsViewModel.ShowWarnings failed: {0}", ex), "Error");
            }

            finally
            {
                // Notifications are resumed before the refresh, so the property changes raised
                // below reach their listeners.
                IsPropertyChangedSuspended = false;
                WarningsFilterViewModel.RefreshFilter();
                OnPropertyChanged(nameof(HasWarnings));
                OnPropertyChanged(nameof(FilteredWarnings));
            }
        }

        private MainViewModel MainViewModel { get; }

        /// <summary>
        /// True only when View is a RoutingResultsView whose own IsPinned is set; false with no
        /// view.
        /// </summary>
        public bool IsPinned
        {
            get { return View != null && View is RoutingResultsView && ((RoutingResultsView)View).IsPinned; }
        }

        /// <summary>
        /// Runs before the view closes: the queue is emptied first so a later
        /// DisplayRouteFinishedMessage does not bring the pins back, then the pins are removed and
        /// the window position is saved.
        /// </summary>
        public override void BeforeClose(object parameter = null)
        {
            WarningQueue.Clear();
            RemoveAllWarningsFromMap();
            PersistWindowPosition();

            base.BeforeClose(parameter);
        }

        /// <summary>
        /// Closes the window from code; the same cleanup as BeforeClose, but without saving the
        /// position.
        /// </summary>
        public void CloseView()
        {
            WarningQueue.Clear();
            RemoveAllWarningsFromMap();
            // Set while View is still loaded, because the setter ignores values afterwards.
            IsVisible = false;

            if (View != null && View is RoutingResultsView)
            {
                ((RoutingResultsView)View).Close();
            }
        }

        /// <summary>
        /// A message with a RoutePoint removes only the warnings of that route point (compared with
        /// ==); a message without one clears the whole list.
        /// </summary>
        private void OnClearWarnings(ClearWarningsMessage message)
        {
            if (Warnings.Any())
            {
                if (message.RoutePoint != null)
                {
                    // Materialised with ToList so removing items does not change the sequence
                    // being enumerated.
                    var warnings = Warnings.Where(w => w.RoutePoint == message.RoutePoint).ToList();
                    if (warnings != null && warnings.Any())
                    {
                        foreach (var warning in warnings)
                        {
                            Warnings.Remove(warning);
                        }
                    }
                }
                else
                {
                    Warnings.Clear();
                }
            }
            // Raised even when nothing changed, so listeners re-read the list after every clear
            // request.
            OnPropertyChanged(nameof(FilteredWarnings));
        }

        /// <summary>
        /// Shown pins may belong to warnings that were just unchecked, so all PushpinWarning pins
        /// are removed before the list is re-read.
        /// </summary>
        private void OnWarningsFilterChanged(WarningsFilterChangedMessage mesasge)
        {
            HideWarningPushpins();
            OnPropertyChanged(nameof(FilteredWarnings));
        }

        /// <summary>
        /// Re-adds the pins of queued warnings once a route has been drawn; ShowWarningPushpin
        /// skips a pin that already exists at the same spot for the same warning, so repeats add no
        /// duplicates.
        /// </summary>
        private void OnDisplayRouteFinished(DisplayRouteFinishedMessage message)
        {
            foreach (var warning in WarningQueue)
            {
                ShowWarningPushpin(warning);
            }

            WarningQueue.Clear();
            OnPropertyChanged(nameof(FilteredWarnings));
        }

        /// <summary>
        /// Ignored while ShowWarnings is running. A new non-null track clears the warnings and
        /// closes the view; any CurrentRoute change, including to null, reloads through
        /// ShowWarnings.
        /// </summary>
        private void MainViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (IsPropertyChangedSuspended)
            {
                return;
            }

            // The list is cleared first; closing View does not empty it.
            if (e.PropertyName == nameof(MainViewModel.CurrentTrack) && MainViewModel.CurrentTrack != null)
            {
                Warnings.Clear();
                View?.Close();
            }

            if (e.PropertyName == nameof(MainViewModel.CurrentRoute))
            {
                ShowWarnings(MainViewModel.CurrentRoute);
            }
        }

        /// <summary>
        /// The CollectionChanged hook raises FilteredWarnings on every add, remove or clear, so
        /// bindings follow each change without explicit calls.
        /// </summary>
        public ObservableCollection<WarningViewModel> Warnings
        {
            get
            {
                if (warnings == null)
                {
                    warnings = new ObservableCollection<WarningViewModel>();
                    warnings.CollectionChanged += (s, e) => { OnPropertyChanged(nameof(FilteredWarnings)); };
                }

                return warnings;
            }
        }

        /// <summary>
        /// Returns null when Warnings is empty, but an empty list when there are warnings and none
        /// is checked. Each read builds a new list, so callers get a snapshot.
        /// </summary>
        public List<WarningViewModel> FilteredWarnings
        {
            get
            {
                // Example: three warnings with two checked give a list of those two; zero warnings
                // give null.
                return Warnings.Any() ? Warnings.Where(w => w.IsChecked).ToList() : null;
            }
        }

        /// <summary>
        /// Null whenever FilteredWarnings is null; otherwise the checked warnings that have an
        /// Origin, evaluated lazily on each enumeration.
        /// </summary>
        private IEnumerable<WarningViewModel> WarningsWithLocation
        {
            get
            {
                var warnings = FilteredWarnings;
                if (warnings == null) return null;
                return warnings.Where(w => w.Origin != null);
            }
        }

        /// <summary>
        /// False both for no warnings and for warnings that are all unchecked.
        /// </summary>
        public bool HasWarnings
        {
            get
            {
                var warnings = FilteredWarnings;
                if (warnings == null) return false;
                return warnings.Any();
            }
        }

        /// <summary>
        /// Setting has no effect while View is null or not loaded; the old value stays and no
        /// change is raised.
        /// </summary>
        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                if (View != null && View.IsLoaded)
                {
                    SetProperty(ref isVisible, value, nameof(IsVisible));
                }
            }
        }

        public WarningViewModel SelectedWarning
        {
            get { return selectedWarning; }
            set { SetProperty(ref selectedWarning, value, nameof(SelectedWarning)); }
        }

        public RoutingProfileViewModel Profile
        {
            get { return profile; }
            set { SetProperty(ref profile, value, nameof(Profile)); }
        }

        /// <summary>
        /// Created on first use over the same Warnings collection, so the filter sees later
        /// additions and removals.
        /// </summary>
        public WarningsFilterViewModel WarningsFilterViewModel
        {
            get { return warningsFilterViewModel ?? (warningsFilterViewModel = new WarningsFilterViewModel(Warnings)); }
        }

        /// <summary>
        /// The command parameter must be a WarningViewModel; the cast throws for any other type.
        /// </summary>
        public ICommand ShowWarningCommand
        {
            get
            {
                return showWarningCommand ?? (showWarningCommand = new CommandHandler((warning) =>
                {
                    ExecuteShowWarningCommand((WarningViewModel)warning);
                }, () => true));
            }
        }

        /// <summary>
        /// Replaces whatever warning was shown with this one: all warning pins are removed, this
        /// warning's pins are placed and it becomes the only queued entry, so it comes back after
        /// the next route display.
        /// </summary>
        private void ExecuteShowWarningCommand(WarningViewModel warning)
        {
            WarningQueue.Clear();
            RemoveAllWarningsFromMap();

            ShowWarningPushpin(warning);
            WarningQueue.Add(warning);

            // The route point is marked as selected and announced so other views can follow the
            // selection.
            if (warning.RoutePoint != null)
            {
                warning.RoutePoint.IsSelected = true;
                Messenger.Default.Send(new SelectedRoutePointChangedMessage(warning.RoutePoint));
            }

            // A warning whose exception reports that no route was found also shows a hint dialog.
            if (warning.Exception != null && warning.Exception.IsNoRouteFound)
            {
                MessageDialog.Show(Resources.Hint_NoSolution);
            }
        }

        /// <summary>
        /// Removes every pushpin tagged with a WarningViewModel; the list is materialised first
        /// because removing while enumerating Map.Children would change the collection being read.
        /// </summary>
        private void RemoveAllWarningsFromMap()
        {
            // Selects by Tag, whereas HideWarningPushpins selects by the PushpinWarning type.
            var pushpins = MainViewModel.Map.Children.OfType<Pushpin>().Where(p => p.Tag is WarningViewModel).ToList();
            if (pushpins.Any())
            {
                foreach (var pushpin in pushpins)
                {
                    MainViewModel.Map.TryRemovePushpin(pushpin);
                }
            }
        }

        /// <summary>
        /// Enabled only while Warnings has at least one entry, checked or not.
        /// </summary>
        public ICommand DeleteAllWarningsCommand
        {
            get
            {
                return deleteAllWarningsCommand ?? (deleteAllWarningsCommand = new CommandHandler(() =>
                {
                    ExecuteDeleteAllWarningsCommand();
                }, () =>
                {
                    return Warnings.Any();
                }));
            }
        }

        /// <summary>
        /// Removes the warning pins, empties both lists and broadcasts ClearWarningsMessage.
        /// </summary>
        private void ExecuteDeleteAllWarningsCommand()
        {

            var pushpins = MainViewModel.Map.Children.OfType<Pushpin>().Where(p => p.Tag is WarningViewModel).ToList();

            if (pushpins.Any())
            {
                foreach (var pushpin in pushpins)
                {
                    MainViewModel.Map.TryRemovePushpin(pushpin);
                }
            }

            Warnings.Clear();
            WarningQueue.Clear();
            OnPropertyChanged(nameof(FilteredWarnings));
            // This instance is registered for this message too, so OnClearWarnings runs as well;
            // with Warnings already empty it only raises FilteredWarnings again.
            Messenger.Default.Send(new ClearWarningsMessage());
        }

        /// <summary>
        /// Enabled only when at least one checked warning has an origin; the same test guards the
        /// navigation commands below.
        /// </summary>
        public ICommand ShowAllWarningsCommand
        {
            get
            {
                return showAllWarningsCommand ?? (showAllWarningsCommand = new CommandHandler(() =>
                {
                    ExecuteShowAllWarningsCommand();
                }, () =>
                {
                    var warnings = WarningsWithLocation;
                    return warnings != null && warnings.Any();
                }));
            }
        }

        /// <summary>
        /// Shows pins for every checked warning that has an origin, then fits the map to their
        /// points. Each ShowWarningPushpin call moves the map and sets SelectedWarning, so the last
        /// warning ends up selected and SetMapBounds decides the final view.
        /// </summary>
        private void ExecuteShowAllWarningsCommand()
        {
            HideWarningPushpins();
            var warnings = WarningsWithLocation;
            if (warnings != null && warnings.Any())
            {
                // WarningsWithLocation is evaluated again here and turned into a list before
                // ForEach runs.
                WarningsWithLocation.ToList().ForEach(w => ShowWarningPushpin(w));

                // The bounds use the origins and destinations of every warning in Warnings,
                // checked or not.
                var points = new List<GpxPoint>();
                points.AddRange(Warnings.Where(w => w.Origin != null).Select(w => w.Origin));
                points.AddRange(Warnings.Where(w => w.To != null).Select(w => w.To));

                if (points.Any())
                {
                    // Example: origins at (48.1, 11.5) and (48.3, 11.7) give the rectangle from
                    // (48.1, 11.5) to (48.3, 11.7).
                    SetMapBounds(points);
                }
            }
        }

        public ICommand HideAllWarningsCommand
        {
            get
            {
                return hideAllWarningsCommand ?? (hideAllWarningsCommand = new CommandHandler(() =>
                {
                    ExecuteHideAllWarningsCommand();
                }, () =>
                {
                    var warnings = WarningsWithLocation;
                    return warnings != null && warnings.Any();
                }));
            }
        }

        /// <summary>
        /// Removes the pins only; the lists and SelectedWarning stay as they are.
        /// </summary>
        private void ExecuteHideAllWarningsCommand()
        {
            HideWarningPushpins();
        }

        /// <summary>
        /// The CanExecute test ensures WarningsWithLocation is non-null when the execute methods
        /// below read it.
        /// </summary>
        public ICommand FirstWarningCommand
        {
            get
            {
                return firstWarningCommand ?? (firstWarningCommand = new CommandHandler(() =>
                {
                    ExecuteFirstWarningCommand();
                }, () =>
                {
                    var warnings = WarningsWithLocation;
                    return warnings != null && warnings.Any();
                }));
            }
        }

        /// <summary>
        /// Clears the pins, then shows the first checked warning that has an origin and selects it.
        /// </summary>
        private void ExecuteFirstWarningCommand()
        {
            HideWarningPushpins();
            ShowWarningPushpin(WarningsWithLocation.FirstOrDefault());
        }

        public ICommand PreviousWarningCommand
        {
            get
            {
                return previousWarningCommand ?? (previousWarningCommand = new CommandHandler(() =>
                {
                    ExecutePreviousWarningCommand();
                }, () =>
                {
                    var warnings = WarningsWithLocation;
                    return warnings != null && warnings.Any();
                }));
            }
        }

        /// <summary>
        /// Steps backwards with wrap-around; the list is rebuilt from FilteredWarnings on each
        /// call.
        /// </summary>
        private void ExecutePreviousWarningCommand()
        {
            HideWarningPushpins();
            // With no selection, or when IsFirst reports the selection, the last warning with a
            // location is shown. Otherwise GetPrevious picks the warning to show.
            if (SelectedWarning == null || WarningsWithLocation.IsFirst(SelectedWarning))
            {
                ShowWarningPushpin(WarningsWithLocation.LastOrDefault());
            }
            else
            {
                ShowWarningPushpin(WarningsWithLocation.GetPrevious(SelectedWarning));
            }
        }

        public ICommand NextWarningCommand
        {
            get
            {
                return nextWarningCommand ?? (nextWarningCommand = new CommandHandler(() =>
                {
                    ExecuteNextWarningCommand();
                }, () =>
                {
                    var warnings = WarningsWithLocation;
                    return warnings != null && warnings.Any();
                }));
            }
        }

        /// <summary>
        /// Steps forwards with wrap-around, mirroring ExecutePreviousWarningCommand.
        /// </summary>
        private void ExecuteNextWarningCommand()
        {
            HideWarningPushpins();
            // With no selection, or when IsLast reports the selection, the first warning with a
            // location is shown. Otherwise GetNext picks it.
            if (SelectedWarning == null || WarningsWithLocation.IsLast(SelectedWarning))
            {
                ShowWarningPushpin(WarningsWithLocation.FirstOrDefault());
            }
            else
            {
                ShowWarningPushpin(WarningsWithLocation.GetNext(SelectedWarning));
            }
        }

        public ICommand LastWarningCommand
        {
            get
            {
                return lastWarningCommand ?? (lastWarningCommand = new CommandHandler(() =>
                {
                    ExecuteLastWarningCommand();
                }, () =>
                {
                    var warnings = WarningsWithLocation;
                    return warnings != null && warnings.Any();
                }));
            }
        }

        /// <summary>
        /// Clears the pins, then shows and selects the last checked warning that has an origin.
        /// </summary>
        private void ExecuteLastWarningCommand()
        {
            HideWarningPushpins();
            ShowWarningPushpin(WarningsWithLocation.LastOrDefault());
        }

        /// <summary>
        /// Takes the warning as its command parameter and is always enabled; it opens street view
        /// at the warning's origin.
        /// </summary>
        public ICommand OpenStreetViewOriginCommand
        {
            get { return openStreetViewOriginCommand ?? (openStreetViewOriginCommand = new CommandHandler((warning) => { ExecuteOpenStreetViewOriginCommand((WarningViewModel)warning); }, () => { return true; })); }
        }

        private void ExecuteOpenStreetViewOriginCommand(WarningViewModel warning)
        {
            OpenStreetViewLocation(warning, warning.Origin, warning.RoutePoint);
        }

        public ICommand OpenStreetViewToCommand
        {
            get { return openStreetViewToCommand ?? (openStreetViewToCommand = new CommandHandler((warning) => { ExecuteOpenStreetViewToCommand((WarningViewModel)warning); }, () => { return true; })); }
        }

        private void ExecuteOpenStreetViewToCommand(WarningViewModel warning)
        {
            OpenStreetViewLocation(warning, warning.To, warning.RoutePoint);
        }

        /// <summary>
        /// Asks for a street-view popup at point through a RouteMouseActionMessage; only point's
        /// location is sent.
        /// </summary>
        private void OpenStreetViewLocation(WarningViewModel warning, GpxPoint point, EditGpxRoutePointViewModel routePoint)
        {
            try
            {
                // Any exception, for example from GetLocation, is written to the trace and not
                // rethrown.
                Messenger.Default.Send(new RouteMouseActionMessage(RouteMouseAction.StreetViewPopup, point.GetLocation()));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("RoutingResultsViewModel.OpenStreetViewLocation failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Sets SelectedWarning first, so passing null only clears the selection. A warning with an
        /// origin gets an origin pin, plus a destination pin if it has a To point. The map is then
        /// centred on the origin, or on the midpoint of origin and destination, at zoom level 15. A
        /// warning without an origin moves the map only for the two route-point errors handled
        /// below.
        /// </summary>
        private void ShowWarningPushpin(WarningViewModel warning)
        {
            SelectedWarning = warning;

            if (SelectedWarning == null)
            {
                return;
            }

            if (SelectedWarning.Origin != null)
            {
                var originPushpin = new PushpinWarning(warning.Origin.GetLocation(), warning, WarningOriginPushpinTemplate);
                // A pin is added only when no pushpin tagged with this same warning already sits
                // at a matching location, so repeated calls do not stack duplicates.
                if (!MainViewModel.Map.Children.OfType<Pushpin>().Any(p => p.Location.IsMatch(warning.Origin.GetLocation()) && p.Tag == warning))
                {
                    MainViewModel.Map.TryAddPushPin(originPushpin);
                }

                if (SelectedWarning.To != null)
                {
                    var toPushpin = new PushpinWarning(warning.To.GetLocation(), warning, WarningToPushpinTemplate);
                    if (!MainViewModel.Map.Children.OfType<Pushpin>().Any(p => p.Location.IsMatch(warning.To.GetLocation()) && p.Tag == warning))
                    {
                        MainViewModel.Map.TryAddPushPin(toPushpin);
                    }
                    // With both ends known, the view centres between them instead of on the origin
                    // pin.
                    MainViewModel.Map.Center = LocationHelper.GetMidPoint(warning.Origin.GetLocation(), warning.To.GetLocation());
                }
                else
                {
                    MainViewModel.Map.Center = originPushpin.Location;
                }
                // Applied in both branches above.
                MainViewModel.Map.ZoomLevel = 15;
            }
            else if (SelectedWarning.RoutePoint != null)
            {
                // Without an origin, only a route point with a valid location can move the map.
                if (SelectedWarning.RoutePoint.Location.IsValid())
                {
                    // Chosen by comparing the warning text with resource strings: the start-point
                    // error centres on the route point itself.
                    if (SelectedWarning.Text == Properties.Resources.Error_StartingPointCannotBeReachedDirectly)
                    {
                        MainViewModel.Map.Center = SelectedWarning.RoutePoint.Location;
                        MainViewModel.Map.ZoomLevel = 15;
                    }
                    else if (SelectedWarning.Text == Properties.Resources.Error_EndPointCannotBeReachedDirectly && MainViewModel.CurrentRoute != null)
                    {
                        // The end-point error centres on the route point that GetNext returns from
                        // the current route's points; when it returns null the map does not move.
                        var next = MainViewModel.CurrentRoute.RoutePoints.GetNext(SelectedWarning.RoutePoint);
                        if (next != null)
                        {
                            MainViewModel.Map.Center = next.Location;
                            MainViewModel.Map.ZoomLevel = 15;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes every PushpinWarning from the map; the list is built first so removal does not
        /// change the collection being enumerated.
        /// </summary>
        private void HideWarningPushpins()
        {
            var pushpins = MainViewModel.Map.Children.OfType<PushpinWarning>().ToList();
            if (pushpins != null && pushpins.Any())
            {
                pushpins.ForEach(p => MainViewModel.Map.Children.Remove(p));
            }
        }

        /// <summary>
        /// Fits the map to the bounding box of points. Null or empty input does nothing.
        /// </summary>
        private void SetMapBounds(List<GpxPoint> points)
        {
            // This early return also keeps Min and Max from throwing on an empty sequence.
            if (points == null || points.Count == 0) return;
            var polyline = new MapPolyline();
            polyline.Locations = new LocationCollection();
            foreach (var point in points)
            {
                polyline.Locations.Add(point.GetLocation());
            }

            var minLat = polyline.Locations.Min(l => l.Latitude);
            var minLon = polyline.Locations.Min(l => l.Longitude);
            var maxLat = polyline.Locations.Max(l => l.Latitude);
            var maxLon = polyline.Locations.Max(l => l.Longitude);

            // The view is skipped only when all four bounds are exactly zero; any other rectangle
            // is used, including a single point.
            if (minLat != 0 || minLon != 0 || maxLat != 0 || maxLon != 0)
            {
                MainViewModel.Map.SetView(new LocationRect(new Location(minLat, minLon), new Location(maxLat, maxLon)));
                // Dividing the zoom by 1.06 zooms out slightly to leave a margin around the box;
                // for example 12 becomes about 11.32.
                MainViewModel.Map.ZoomLevel = MainViewModel.Map.ZoomLevel / 1.06;
            }
        }
    }
}
