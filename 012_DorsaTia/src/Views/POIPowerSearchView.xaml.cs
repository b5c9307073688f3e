/*
 * Hosts a window that shows point-of-interest pushpins, a translucent circle marker and the main
 * view model's current track or route on one map. When the window loads, it passes itself to its
 * view model. It also fills any empty view-model callbacks (close, map refresh, zoom, circle show
 * and hide), and the view model then drives the map through those callbacks. Full-screen state is
 * held in IsFullScreen and applied through WindowPositionManager from commands, F11, a
 * double-click near the top edge, and resizing. Messenger registrations are made in OnLoaded and
 * removed in OnUnloaded, and the display-settings subscription is removed in OnClosed.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Maps.MapControl.WPF;
using Microsoft.Win32;
using DorsaTia.Commands;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    public partial class POIPowerSearchView : Window
    {
        /// <summary>
        /// Static routed command; OnLoaded adds the F11 gesture to it, and
        /// ExecuteToggleFullScreenCommand flips the state.
        /// </summary>
        public static RoutedCommand ToggleFullScreenCommand = new RoutedCommand();

        /// <summary>
        /// Defaults to false; the commands change it, and OnResized sets it to true whenever the
        /// window is maximized.
        /// </summary>
        public static readonly DependencyProperty IsFullScreenProperty = DependencyProperty.Register("IsFullScreen", typeof(bool), typeof(POIPowerSearchView), new PropertyMetadata(false));
        /// <summary>
        /// OnResized sets this whenever the window width drops below 700.
        /// </summary>
        public static readonly DependencyProperty IsCompactModeProperty = DependencyProperty.Register("IsCompactMode", typeof(bool), typeof(POIPowerSearchView), new PropertyMetadata(false));

        private ICommand fullScreenCommand;
        private ICommand quitFullScreenCommand;
        private ICommand closeCommand;
        /// <summary>
        /// Backing field for SearchCircleMarker; it stays null until that property is first read,
        /// so UpdateSearchRadiusMarker does nothing before then.
        /// </summary>
        private Ellipse searchRadiusMarker;

        #region ICommand properties

        public ICommand FullScreenCommand
        {
            get
            {
                // Created once and cached; its can-execute check is true only while not full
                // screen, so bound controls disable once full screen is on.
                return fullScreenCommand ?? (fullScreenCommand = new CommandHandler(() =>
                {
                    ExecuteFullScreenCommand();
                },
                () =>
                {
                    return !IsFullScreen;
                }));
            }
        }

        private void ExecuteFullScreenCommand()
        {
            IsFullScreen = true;
            WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
        }

        public ICommand QuitFullScreenCommand
        {
            get
            {
                // Mirror of FullScreenCommand: it can execute only while IsFullScreen is true.
                return quitFullScreenCommand ?? (quitFullScreenCommand = new CommandHandler(() =>
                {
                    ExecuteQuitFullScreenCommand();
                },
                () =>
                {
                    return IsFullScreen;
                }));
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                return closeCommand ?? (closeCommand = new CommandHandler(() =>
                {
                    ExecuteCloseCommand();
                },
                () =>
                {
                    return true;
                }));
            }
        }


        public bool IsFullScreen
        {
            get
            {
                return (bool)GetValue(IsFullScreenProperty);
            }
            set
            {
                SetValue(IsFullScreenProperty, value);
            }
        }

        public bool IsCompactMode
        {
            get
            {
                return (bool)GetValue(IsCompactModeProperty);
            }
            set
            {
                SetValue(IsCompactModeProperty, value);
            }
        }

        /// <summary>
        /// Typed view over the inherited DataContext; a null value passes through, but reading a
        /// non-null object of another type throws InvalidCastException.
        /// </summary>
        public new POIPowerSearchViewModel DataContext
        {
            get
            {
                return (POIPowerSearchViewModel)base.DataContext;
            }
            set
            {
                base.DataContext = value;
            }
        }

        #endregion

        #region Ctor

        public POIPowerSearchView()
        {
            InitializeComponent();
            // Applies the saved UI zoom setting before the window is shown.
            this.SetScaleFactor(this, Properties.Settings.Default.UIZoomFactor);
            // A static event holds a reference to this window; OnClosed unsubscribes from it.
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Hides Window.Show, so only calls made through this type get the observer check. The
        /// first call registers the window, centers it on its owner and shows it. Later calls only
        /// activate the existing window. Failures are logged, not rethrown.
        /// </summary>
        public new void Show()
        {
            try
            {
                if (!WindowObserver.Current.Contains(this))
                {
                    WindowObserver.Current.Add(this);
                    WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    base.Show();
                }
                else
                {
                    WindowObserver.Current.ActivateWindow(this);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("POIPowerSearchView.Show failed: {0}", ex), "Error");
            }
        }

        #endregion

        #region Private methods

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            this.FitToScreen();
        }

        private void ExecuteQuitFullScreenCommand()
        {
            IsFullScreen = false;
            WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
        }

        private void ExecuteToggleFullScreenCommand(object sender, ExecutedRoutedEventArgs e)
        {
            IsFullScreen = !IsFullScreen;
            WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
        }

        private void ExecuteCloseCommand()
        {
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            // Removes the static event handler, which would otherwise keep this closed window
            // reachable.
            SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
            base.OnClosed(e);
        }

        /// <summary>
        /// Starts a window drag only when the press lands on the layoutRoot grid, on the window
        /// itself, or on a DockPanel; presses on other controls do not move the window.
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if ((e.Source as Grid)?.Name == "layoutRoot")
            {
                DragMove();
                return;
            }

            if ((e.Source as Window)?.Name == "this")
            {
                DragMove();
            }

            if (e.Source is DockPanel)
            {
                DragMove();
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Hands the view to its view model before the callbacks below are wired.
            DataContext.View = this;

            // Each callback is assigned only when empty, so callbacks already on the view model
            // are kept.
            ToggleFullScreenCommand.InputGestures.Add(new KeyGesture(Key.F11));
            this.FitToScreen();

            if (DataContext != null)
            {
                // RestoreWindowPosition's return value becomes the full-screen flag.
                IsFullScreen = DataContext.RestoreWindowPosition();

                if (DataContext.CloseAction == null)
                {
                    DataContext.CloseAction = new Action(() =>
                    {
                        // The IsVisible check makes the callback do nothing once the window is no
                        // longer shown.
                        if (IsVisible)
                        {
                            Close();
                        }
                    });
                }

                if (DataContext.UpdateMapAction == null)
                {
                    DataContext.UpdateMapAction = new Action(() =>
                    {
                        // Rebuilds pushpins from scratch: clears them, then adds one per
                        // POIPreview entry, so the map matches the current preview list.
                        customMap.ClearChildren<Pushpin>();
                        foreach (var pointOfInterestViewModel in DataContext.POIPreview)
                        {
                            customMap.Children.Add(pointOfInterestViewModel.Pushpin);
                        }
                    });
                }

                if (DataContext.UpdateMapZoomAction == null)
                {
                    DataContext.UpdateMapZoomAction = new Action(() =>
                    {
                        customMap.ZoomLevel = DataContext.MapZoomLevel;
                    });
                }

                if (DataContext.ShowSearchCircleMarker == null)
                {
                    DataContext.ShowSearchCircleMarker = new Action(() =>
                    {
                        // The Contains check makes repeated show calls harmless; adding an element
                        // that already sits in a WPF panel would fail.
                        if (!customMap.Children.Contains(SearchCircleMarker))
                        {
                            customMap.Children.Add(SearchCircleMarker);
                        }
                    });
                }

                if (DataContext.HideSearchCircleMarker == null)
                {
                    DataContext.HideSearchCircleMarker = new Action(() =>
                    {
                        if (customMap.Children.Contains(SearchCircleMarker))
                        {
                            customMap.Children.Remove(SearchCircleMarker);
                        }
                    });
                }
            }

            // Registered on every load and removed in OnUnloaded.
            Messenger.Default.Register<DisplaySingleTrackOrRouteOnMapMessage>(this, OnDisplaySingleTrackOrRouteOnMap);
            Messenger.Default.Register<UIZoomFactorChangedMessage>(this, OnUIZoomFactorChanged);

            DisplayCurrentTrackOrRoute();
        }

        /// <summary>
        /// A current track takes precedence over a route. Nothing is drawn when the main view model
        /// is missing, and errors are only traced.
        /// </summary>
        private void DisplayCurrentTrackOrRoute()
        {
            try
            {
                var mainViewModel = DataContext?.MainViewModel;
                if (mainViewModel == null)
                {
                    return;
                }

                if (mainViewModel.CurrentTrack != null)
                {
                    DisplayTrackOnMap(mainViewModel.CurrentTrack);
                }
                else if (mainViewModel.CurrentRoute != null)
                {
                    DisplayRouteOnMap(mainViewModel.CurrentRoute);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("POIPowerSearchView.DisplayCurrentTrackOrRoute failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Built lazily as a circle whose diameter equals the map height. It falls back to Height
        /// when ActualHeight is not valid, as before layout. For example, a map 600 units tall
        /// gives a 600×600 ellipse. An opacity of 0.3 keeps the map readable beneath it.
        /// </summary>
        public Ellipse SearchCircleMarker
        {
            get
            {
                if (searchRadiusMarker == null)
                {
                    var chartHeight = customMap.ActualHeight.IsValid() ? customMap.ActualHeight : customMap.Height;
                    searchRadiusMarker = new Ellipse
                    {
                        Height = chartHeight,
                        Width = chartHeight,
                        Fill = new SolidColorBrush(Colors.LightSalmon),
                        StrokeThickness = 2,
                        Stroke = new SolidColorBrush(Colors.Red),
                        Opacity = 0.3
                    };
                }

                return searchRadiusMarker;
            }
        }

        /// <summary>
        /// Keeps the circle's diameter equal to the map's current height after a resize.
        /// </summary>
        private void UpdateSearchRadiusMarker()
        {
            if (searchRadiusMarker != null)
            {
                searchRadiusMarker.Height = customMap.ActualHeight;
                searchRadiusMarker.Width = customMap.ActualHeight;
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Unregister<DisplaySingleTrackOrRouteOnMapMessage>(this);
            Messenger.Default.Unregister<UIZoomFactorChangedMessage>(this);
        }

        private void OnUIZoomFactorChanged(UIZoomFactorChangedMessage message)
        {
            this.SetScaleFactor(this, message.UIZoomFactor);
        }

        /// <summary>
        /// A message with neither a track nor a route clears the drawn polylines.
        /// </summary>
        private void OnDisplaySingleTrackOrRouteOnMap(DisplaySingleTrackOrRouteOnMapMessage message)
        {
            if (message.Track != null)
            {
                DisplayTrackOnMap(message.Track);
                return;
            }

            if (message.Route != null)
            {
                DisplayRouteOnMap(message.Route);
                return;
            }

            customMap.ClearChildren<MapPolyline>();
        }

        private void DisplayTrackOnMap(CurrentTrackViewModel track)
        {
            // Clears existing polylines first, so at most one track or route is shown at a time.
            customMap.ClearChildren<MapPolyline>();
            if (track?.TrackPoints?.Any() == true)
            {
                // Every track point's location is appended to whatever Locations the factory
                // returned, with an empty collection created when it is null.
                var displayTrack = DataContext.MainViewModel.CreateTrackPolyline(track, 0, true);
                if (displayTrack.Locations == null)
                {
                    displayTrack.Locations = new LocationCollection();
                }

                foreach (var point in track.TrackPoints)
                {
                    displayTrack.Locations.Add(point.GetLocation());
                }

                displayTrack.Opacity = 1.0;
                customMap.Children.Add(displayTrack);
                // Fits the view to the line just added.
                SetMapBoundsCore(displayTrack);
            }
        }

        private void DisplayRouteOnMap(RouteViewModel route)
        {
            // Same flow as DisplayTrackOnMap, drawing the route's calculated points; routes
            // without calculated points just leave the map cleared.
            customMap.ClearChildren<MapPolyline>();
            if (route != null && route.HasCalculatedPoints)
            {
                var displayRoute = DataContext.MainViewModel.CreateRoutePolyline(route, 0, true);
                if (displayRoute.Locations == null)
                {
                    displayRoute.Locations = new LocationCollection();
                }

                foreach (var point in route.CalculatedPoints)
                {
                    displayRoute.Locations.Add(point.GetLocation());
                }

                displayRoute.Opacity = 1.0;
                customMap.Children.Add(displayRoute);
                SetMapBoundsCore(displayRoute);
            }
        }

        private void SetMapBoundsCore(MapPolyline boundsPolyline)
        {
            // Before the map has a non-zero render size, no view can be fitted, so the method
            // returns early.
            if (customMap == null || customMap.RenderSize == Size.Empty || customMap.RenderSize.Width == 0 || customMap.RenderSize.Height == 0)
            {
                return;
            }

            if (boundsPolyline == null || boundsPolyline.Locations == null || !boundsPolyline.Locations.Any())
            {
                return;
            }

            // Bounding box of all points. For example, points (47.1, 8.2) and (47.5, 8.9) give a
            // rectangle from (47.1, 8.2) to (47.5, 8.9).
            var minLat = boundsPolyline.Locations.Min(l => l.Latitude);
            var minLon = boundsPolyline.Locations.Min(l => l.Longitude);
            var maxLat = boundsPolyline.Locations.Max(l => l.Latitude);
            var maxLon = boundsPolyline.Locations.Max(l => l.Longitude);

            customMap.SetView(new LocationRect(new Location(minLat, minLon), new Location(maxLat, maxLon)));
            // Dividing by 1.03 zooms out slightly so the line does not touch the map edges; for
            // example, zoom 12 becomes about 11.65.
            customMap.ZoomLevel = customMap.ZoomLevel / 1.03;
        }

        private void OnResized(object sender, SizeChangedEventArgs e)
        {
            // Example: at a width of 650 the window enters compact mode, and at 700 or more it
            // leaves it.
            IsFullScreen = WindowState == WindowState.Maximized;
            IsCompactMode = Width < 700;
            UpdateSearchRadiusMarker();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unlike DisplayCurrentTrackOrRoute, this path uses the validity flags rather than
            // null checks to pick a track or route.
            if (DataContext != null)
            {
                if (DataContext?.MainViewModel?.IsCurrentTrackValid == true)
                {
                    DisplayTrackOnMap(DataContext.MainViewModel.CurrentTrack);
                }
                else if (DataContext?.MainViewModel?.IsCurrentRouteValid == true)
                {
                    DisplayRouteOnMap(DataContext.MainViewModel.CurrentRoute);
                }
            }
        }

        private void OnMapLoaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Pushes the visible map rectangle to the view model after each pan or zoom, so the view
        /// model knows the current viewport.
        /// </summary>
        private void OnTargetViewChanged(object sender, MapEventArgs e)
        {
            if (DataContext != null)
            {
                DataContext.MapBoundingRectangle = customMap.BoundingRectangle;
            }
        }

        /// <summary>
        /// Does the same after a resize, since a new map size changes the visible area.
        /// </summary>
        private void OnMapSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (DataContext != null)
            {
                DataContext.MapBoundingRectangle = customMap.BoundingRectangle;
            }
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click within 40 units of the window's top toggles full screen. Elsewhere
            // the event is marked handled, so later routed handlers do not react to it.
            if (e.GetPosition(this).Y < 40.0)
            {
                IsFullScreen = !IsFullScreen;
                WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
                return;
            }

            e.Handled = true;
        }

        #endregion
    }
}
