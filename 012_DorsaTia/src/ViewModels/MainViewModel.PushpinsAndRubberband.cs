/*
 * Keeps the map's street-view markers in step with the selected track point or route point, and
 * runs the rubberband drag that adds a new route point to the current route. Track-point updates
 * are debounced: UpdateStreetView queues points and a restartable 200 ms timer hands only the
 * newest one to UpdateStreetViewCore, which builds the street-view URL and then places the marker.
 * The three street-view pushpins exclude one another, because each placement method first removes
 * the other two. The rubberband pushpin subscribes the window's mouse handlers when it is created,
 * and mouse-up removes them again. Mouse-up then inserts a route point at the drop location,
 * recalculates the route and redraws it.
 */
using System;
using System.Device.Location;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Contracts;
using DorsaTia.Controls;
using DorsaTia.Controls.Helpers;
using DorsaTia.Controls.Models;
using DorsaTia.Controls.ViewModels;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Offline;
using DorsaTia.Routing;
using DorsaTia.Views;
using DorsaTia.Core.Gpx;
using System.Drawing;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;

namespace DorsaTia.ViewModels
{
    public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
    {
        #region Private Methodds
        /// <summary>
        /// Lazily created debounce timer, and its Tick handler is attached only once. Every call to
        /// UpdateStreetView stops and restarts it, so the tick fires 200 ms after the last queued
        /// point.
        /// </summary>
        private DispatcherTimer UpdateStreetViewTimer
        {
            get
            {
                if (updateStreetViewTimer == null)
                {
                    updateStreetViewTimer = new DispatcherTimer();
                    updateStreetViewTimer.Interval = TimeSpan.FromMilliseconds(200);
                    updateStreetViewTimer.Tick += UpdateStreetViewTimer_Tick;
                }

                return updateStreetViewTimer;
            }
        }

        /// <summary>
        /// Stopping first makes each burst of updates produce a single tick. Only the newest queued
        /// point is processed; for example, points queued at 0, 50 and 100 ms give one update at
        /// about 300 ms for the third point. Nothing is done, and the queue is not cleared, when
        /// the last entry is null or the queue is empty.
        /// </summary>
        private void UpdateStreetViewTimer_Tick(object sender, EventArgs e)
        {
            UpdateStreetViewTimer.Stop();
            var trackPoint = UpdateStreetViewQueue.LastOrDefault();
            if (trackPoint != null)
            {
                UpdateStreetViewQueue.Clear();
                UpdateStreetViewCore(trackPoint);
            }
        }

        /// <summary>
        /// Entry point for track-point changes. The point is only queued here, and the street-view
        /// work happens later in UpdateStreetViewTimer_Tick.
        /// </summary>
        private void UpdateStreetView(GpxTrackPoint currentTrackPoint)
        {
            UpdateStreetViewQueue.Add(currentTrackPoint);
            UpdateStreetViewTimer.Stop();
            UpdateStreetViewTimer.Start();
        }

        /// <summary>
        /// Does nothing unless the embedded or the external street view is active. Otherwise it
        /// updates the URL-validity flag, the orientation view model and the URL, then places the
        /// track-point marker. Exceptions are traced, not rethrown.
        /// </summary>
        private void UpdateStreetViewCore(GpxTrackPoint currentTrackPoint)
        {
            try
            {
                if (!IsStreetViewActive && !IsExternalStreetViewActive)
                {
                    return;
                }

                // The comparison with true turns the null from a null point into false, so a
                // missing point marks the URL as invalid.
                IsStreetViewUrlValid = currentTrackPoint?.GetLocation().IsValid(null, null) == true;

                if (currentTrackPoint != null)
                {
                    // Invariant culture keeps the decimal point a dot whatever the user's locale,
                    // with six decimals, e.g. 48.1371 becomes "48.137100". The comma in the format
                    // asks for group separators, which never appear for latitudes or longitudes,
                    // because their magnitudes stay below 1000.
                    string latLong = $"{currentTrackPoint.Latitude.ToString("0,0.000000", CultureInfo.InvariantCulture)},{currentTrackPoint.Longitude.ToString("0,0.000000", CultureInfo.InvariantCulture)}";
                    // The bearing goes into the second field of the cbp parameter and also updates
                    // the orientation view model. Without a bearing that field is 0.
                    if (currentTrackPoint.Bearing.HasValue)
                    {
                        StreetViewOrientationViewModel.ProcessBearing(currentTrackPoint.Bearing.Value);

                        StreetViewUrl = "https://maps.google.com/?cbll=" + latLong + $"&cbp=11,{currentTrackPoint.Bearing.Value.ToString(CultureInfo.InvariantCulture)},0,0,0&layer=c";
                    }
                    else
                    {
                        StreetViewUrl = "https://maps.google.com/?cbll=" + latLong + $"&cbp=11,{0},0,0,0&layer=c";
                    }
                }

                // A null point still reaches the GpxTrackPoint overload, which then removes all
                // street-view markers.
                UpdateStreetViewPushpin(currentTrackPoint);
            }
            catch (Exception ex)
            {
                Trace.Write($"{nameof(MainViewModel)}.{nameof(UpdateStreetViewCore)} failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Shows the plain street-view marker at a location and records it as CurrentLocation. A
        /// null location removes this marker as well, so no street-view marker stays on the map.
        /// </summary>
        private void UpdateStreetViewPushpin(Location location)
        {
            try
            {
                CurrentLocation = location;
                Map.TryRemovePushpin(StreetViewTrackPointPushpin);
                Map.TryRemovePushpin(StreetViewRoutePointPushpin);

                if (location != null)
                {
                    StreetViewPushpin.Location = location;
                    Map.TryAddPushPin(StreetViewPushpin);
                }
                else
                {
                    Map.TryRemovePushpin(StreetViewPushpin);
                }
            }
            catch (Exception ex)
            {
                Trace.Write($"{nameof(MainViewModel)}.{nameof(UpdateStreetViewPushpin)} failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Shows the route-point marker for an edited route point, with its name, distance from the
        /// route start and time. The check below tests the CurrentRoutePoint property, not the
        /// parameter, before it builds the label.
        /// </summary>
        private void UpdateStreetViewPushpin(EditGpxRoutePointViewModel currentRoutePoint)
        {
            try
            {
                if (!IsStreetViewActive && !IsExternalStreetViewActive)
                {
                    return;
                }

                // Removes the other two markers so that only the route-point marker is shown.
                Map.TryRemovePushpin(StreetViewPushpin);
                Map.TryRemovePushpin(StreetViewTrackPointPushpin);

                if (CurrentRoute != null && CurrentRoutePoint != null)
                {
                    // The route computes how far this point lies from the route's start. The label
                    // shows it with up to two decimals, e.g. 12.3456 becomes "12.35 km" and 5
                    // becomes "5 km".
                    double distanceFromStart = CurrentRoute.GetDistanceFromStart(currentRoutePoint);

                    // Falls back to the watermark text when the point has no name. The label's
                    // first line is cut with MaxFirstChars(13), and the time line is empty when
                    // the point has no time.
                    string name = !string.IsNullOrEmpty(currentRoutePoint.Name)
                        ? currentRoutePoint.Name
                        : currentRoutePoint.WaterMarkDisplayText;

                    StreetViewRoutePointPushpin.Content =
                        name.MaxFirstChars(13) +
                        "\n" +
                        $"{distanceFromStart:0.##} km\n" +
                        (currentRoutePoint.Time?.ToString("HH:mm") ?? "");
                    StreetViewRoutePointPushpin.Location = currentRoutePoint.Location;
                    Map.TryAddPushPin(StreetViewRoutePointPushpin);
                    // CurrentLocation is assigned only when it does not already match the route
                    // point's location, so an unchanged location is not set again.
                    if (!CurrentRoutePoint.Location.IsMatch(CurrentLocation))
                    {
                        CurrentLocation = CurrentRoutePoint.Location;
                    }
                }
                else
                {
                    Map.TryRemovePushpin(StreetViewRoutePointPushpin);
                }
            }
            catch (Exception ex)
            {
                Trace.Write($"{nameof(MainViewModel)}.{nameof(UpdateStreetViewPushpin)} failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Guards on the street-view state and then delegates, so UpdateStreetViewPushpinCore can
        /// also be reached without this check.
        /// </summary>
        private void UpdateStreetViewPushpin(GpxRoutePoint currentRoutePoint)
        {
            try
            {
                if (!IsStreetViewActive && !IsExternalStreetViewActive)
                {
                    return;
                }

                UpdateStreetViewPushpinCore(currentRoutePoint);
            }
            catch (Exception ex)
            {
                Trace.Write($"{nameof(MainViewModel)}.{nameof(UpdateStreetViewPushpin)} failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Marker for a point of the calculated route, labelled "Calculated" when the point has no
        /// name.
        /// </summary>
        private void UpdateStreetViewPushpinCore(GpxRoutePoint currentRoutePoint)
        {
            try
            {
                Map.TryRemovePushpin(StreetViewPushpin);
                Map.TryRemovePushpin(StreetViewTrackPointPushpin);

                if (CurrentRoute != null && CurrentRoutePoint != null)
                {
                    // The distance defaults to 0 when the route has no calculated points.
                    // GetTotalDistance may return null, and then the distance line is left out of
                    // the label.
                    double? distanceFromStart = 0;
                    var trackPoints = CurrentRoute.CalculatedPoints.ToList();
                    if (trackPoints != null && trackPoints.Count > 0)
                    {
                        distanceFromStart = GpxPointHelper.GetTotalDistance(trackPoints, currentRoutePoint);
                    }

                    string name = !string.IsNullOrEmpty(currentRoutePoint.Name)
                        ? currentRoutePoint.Name
                        : "Calculated";

                    StreetViewRoutePointPushpin.Content = 
                        name.MaxFirstChars(13) +
                        "\n" +
                        (distanceFromStart.HasValue ? $"{distanceFromStart:0.##} km\n" : "") +
                        (currentRoutePoint.Time?.ToString("HH:mm") ?? "");
                    StreetViewRoutePointPushpin.Location = currentRoutePoint.GetLocation();
                    Map.TryAddPushPin(StreetViewRoutePointPushpin);
                }
                else
                {
                    Map.TryRemovePushpin(StreetViewRoutePointPushpin);
                }
            }
            catch (Exception ex)
            {
                Trace.Write($"{nameof(MainViewModel)}.{nameof(UpdateStreetViewPushpin)} failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Marker for a recorded track point. Each line of its label appears only when it has a
        /// value: speed and elevation only when they are above zero, so a zero or negative
        /// elevation is hidden.
        /// </summary>
        private void UpdateStreetViewPushpin(GpxTrackPoint currentTrackPoint)
        {
            try
            {
                Map.TryRemovePushpin(StreetViewPushpin);
                Map.TryRemovePushpin(StreetViewRoutePointPushpin);

                if (currentTrackPoint != null)
                {
                    // Example: distance 3.5, speed 0, elevation 245.678, time 14:05, no bearing
                    // gives "3.5 km\n245.68 m\n14:05". With a bearing, two spaces and the heading
                    // in degrees are appended to the time line.
                    StreetViewTrackPointPushpin.Content = $"{currentTrackPoint.DistanceFromStart:0.##} km\n" +
                                              (currentTrackPoint.Speed > 0 ? $"{currentTrackPoint.Speed:0.##} km/h\n" : "") +
                                              (currentTrackPoint.Elevation > 0 ? $"{currentTrackPoint.Elevation:0.##} m\n" : "") +
                                              (currentTrackPoint.Time?.ToString("HH:mm") ?? "") +
                                              (currentTrackPoint.Bearing != null ? $"  {currentTrackPoint.GetHeading()}°" : "");
                    StreetViewTrackPointPushpin.Location = currentTrackPoint.GetLocation();
                    Map.TryAddPushPin(StreetViewTrackPointPushpin);
                }
                else
                {
                    Map.TryRemovePushpin(StreetViewTrackPointPushpin);
                }
            }
            catch (Exception ex)
            {
                Trace.Write($"{nameof(MainViewModel)}.{nameof(UpdateStreetViewPushpin)} failed: {ex}", "Error");
            }
        }
        #endregion

        #region Properties
        public bool IsInitializing
        {
            get
            {
                return isInitializing;
            }
            private set
            {
                SetProperty(ref isInitializing, value, nameof(IsInitializing));
            }
        }

        public MainWindow Parent { get; }

        internal CustomMap Map { get; set; }

        public MapModeEnum MapMode { get; private set; }

        /// <summary>
        /// Derived from MapMode on every read, so it has no backing field.
        /// </summary>
        public MapFamilyEnum MapFamily
        {
            get
            {
                return DorsaTia.Models.MapFamily.GetMapFamilyByMapMode(MapMode);
            }
        }

        private GeoCoordinateWatcher GeoCoordinateWatcher { get; }

        /// <summary>
        /// The value is read from ProgressInfoManager. The setter ignores the assigned value and
        /// only raises a change notification, so that bindings read the manager's state again.
        /// </summary>
        public bool IsProgressInfoVisible
        {
            get
            {
                return ProgressInfoManager.Current.IsOpen;
            }
            set
            {
                OnPropertyChanged(nameof(IsProgressInfoVisible));
            }
        }

        public bool IsCommonDialogActive
        {
            get
            {
                return isCommonDialogActive;
            }
            set
            {
                SetProperty(ref isCommonDialogActive, value, nameof(IsCommonDialogActive));
            }
        }

        /// <summary>
        /// Loads the animation icon named in the settings and caches it. If no icon is set, it
        /// first writes a default icon path from the application's Icons folder into the settings.
        /// Errors are traced and the getter returns null.
        /// </summary>
        public BitmapImage AnimationSymbol
        {
            get
            {
                try
                {
                    if (string.IsNullOrEmpty(Properties.Settings.Default.CurrentAnimationSymbol))
                    {
                        Properties.Settings.Default.CurrentAnimationSymbol = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Icons", "BMW.png");
                    }

                    // Reloads only when nothing is cached or the cached image's local path does
                    // not contain the configured path, so changing the setting swaps the image on
                    // the next read.
                    if (animationSymbol == null || !animationSymbol.UriSource.LocalPath.Contains(Properties.Settings.Default.CurrentAnimationSymbol))
                    {
                        // Only the file name of the setting is used. It is looked up first in the
                        // application's Icons folder and then in PathHelper.GetIconFolder(). If
                        // neither file exists, the previously cached image, possibly null, is
                        // kept.
                        string iconPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Icons", Path.GetFileName(Properties.Settings.Default.CurrentAnimationSymbol));
                        if (File.Exists(iconPath))
                        {
                            animationSymbol = new BitmapImage(new Uri(iconPath));
                        }
                        else
                        {
                            iconPath = Path.Combine(PathHelper.GetIconFolder(), Path.GetFileName(Properties.Settings.Default.CurrentAnimationSymbol));
                            if (File.Exists(iconPath))
                            {
                                animationSymbol = new BitmapImage(new Uri(iconPath));
                            }
                        }
                    }

                    return animationSymbol;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"{nameof(MainViewModel)}.Animationymbol.Get failed: {ex}", "Error");
                }

                return null;
            }
        }

        /// <summary>
        /// Builds a new rotated vehicle image for the current AnimationBearing on every read. When
        /// rotation yields nothing, it falls back to AnimationSymbol.
        /// </summary>
        public BitmapImage RotatingAnimationSymbol
        {
            get
            {
                var rotatedImage = RotateBitmapHelper.GetRotatedBitmapImage(PathHelper.GetVehicleFolder(), "vehicle.png", AnimationBearing);
                if (rotatedImage != null)
                {
                    // A frozen WPF image is immutable and can be used from other threads, and
                    // freezing skips change tracking.
                    if (rotatedImage.CanFreeze)
                    {
                        rotatedImage.Freeze();
                    }

                    return rotatedImage;
                }

                return AnimationSymbol;
            }
        }

        public double AnimationBearing
        {
            get
            {
                return animationBearing;
            }
            set
            {
                SetProperty(ref animationBearing, value, nameof(AnimationBearing));
            }
        }

        public StreetViewOrientationViewModel StreetViewOrientationViewModel
        {
            get
            {
                if (streetViewOrientationViewModel == null)
                {
                    streetViewOrientationViewModel = new StreetViewOrientationViewModel(this);
                }

                return streetViewOrientationViewModel;
            }
        }

        /// <summary>
        /// The street-view pushpins are built once from templates in the window's resources.
        /// FindResource throws when a key is missing, so the templates must exist before the first
        /// read. The getter's render transform scales the pin, and RenderTransformOrigin sets the
        /// relative point that stays fixed while it scales.
        /// </summary>
        public Pushpin StreetViewPushpin
        {
            get
            {
                if (streetViewPushpin == null)
                {
                    var template = (ControlTemplate)Parent.FindResource(StreetViewPushpinTemplate);
                    streetViewPushpin = new Pushpin();
                    streetViewPushpin.Template = template;
                    streetViewPushpin.ClipToBounds = true;
                    // Drawn at twice the size, scaled around the point at the left edge and 80% of
                    // the height.
                    streetViewPushpin.RenderTransform = new ScaleTransform(2, 2);
                    streetViewPushpin.RenderTransformOrigin = new Point(0, 0.8);
                }

                return streetViewPushpin;
            }
        }

        /// <summary>
        /// The track-point and route-point markers use the same setup: three-fold scale around a
        /// point slightly left of the bottom-left corner.
        /// </summary>
        public Pushpin StreetViewTrackPointPushpin
        {
            get
            {
                if (streetViewTrackPointPushpin == null)
                {
                    var template = (ControlTemplate)Parent.FindResource(WellKnownPushpinTemplate);
                    streetViewTrackPointPushpin = new Pushpin();
                    streetViewTrackPointPushpin.Template = template;
                    streetViewTrackPointPushpin.ClipToBounds = true;
                    streetViewTrackPointPushpin.RenderTransform = new ScaleTransform(3, 3);
                    streetViewTrackPointPushpin.RenderTransformOrigin = new Point(-0.15, 1);
                }

                return streetViewTrackPointPushpin;
            }
        }

        public Pushpin StreetViewRoutePointPushpin
        {
            get
            {
                if (streetViewRoutePointPushpin == null)
                {
                    var template = (ControlTemplate)Parent.FindResource(WellKnownRoutePointPushpinTemplate);
                    streetViewRoutePointPushpin = new Pushpin();
                    streetViewRoutePointPushpin.Template = template;
                    streetViewRoutePointPushpin.ClipToBounds = true;
                    streetViewRoutePointPushpin.RenderTransform = new ScaleTransform(3, 3);
                    streetViewRoutePointPushpin.RenderTransformOrigin = new Point(-0.15, 1);
                }

                return streetViewRoutePointPushpin;
            }
        }

        /// <summary>
        /// The location is taken from MyLocation only when the pin is first created. Later changes
        /// to MyLocation are not applied here.
        /// </summary>
        public Pushpin HomePushpin
        {
            get
            {
                if (homePushpin == null)
                {
                    var template = (ControlTemplate)Parent.FindResource(HomePushpinTemplate);
                    homePushpin = new Pushpin();
                    homePushpin.Location = MyLocation;
                    homePushpin.Template = template;
                    homePushpin.ClipToBounds = true;
                    homePushpin.RenderTransform = new ScaleTransform(1.7, 1.7);
                    homePushpin.RenderTransformOrigin = new Point(0.5, 0.5);
                    homePushpin.Opacity = 0.85;
                }

                return homePushpin;
            }
        }

        public Pushpin HotelPushpin
        {
            get
            {
                if (hotelPushpin == null)
                {
                    var template = (ControlTemplate)Parent.FindResource(PoiPushpinTemplateHotel);
                    hotelPushpin = new Pushpin();
                    hotelPushpin.Template = template;
                    hotelPushpin.ClipToBounds = true;
                    hotelPushpin.RenderTransform = new ScaleTransform(5, 5);
                    hotelPushpin.RenderTransformOrigin = new Point(-0.15, 1);
                    hotelPushpin.Opacity = 0.9;
                }

                return hotelPushpin;
            }
        }

        /// <summary>
        /// Offset in viewport pixels from the mouse position to the rubberband pin, stored on
        /// mouse-down and added on each move so the pin keeps its distance from the cursor.
        /// </summary>
        public Vector RubberbandMouseToMarker { get; set; }

        /// <summary>
        /// True while a drag is in progress. InitRubberbandPushpin and mouse-down set it, mouse-up
        /// clears it, and mouse moves act only while it is set.
        /// </summary>
        public bool DragRubberBandPushPin { get; set; }

        /// <summary>
        /// The route points on either side of the dragged spot. They stay null when the spot
        /// matches no calculated segment, and then no polyline is drawn.
        /// </summary>
        public EditGpxRoutePointViewModel RubberbandLeftRoutePoint { get; set; }

        public EditGpxRoutePointViewModel RubberbandRightRoutePoint { get; set; }

        public MapPolyline RubberbandPolyLine { get; set; }

        /// <summary>
        /// Creating the pin also subscribes the window's mouse handlers. Parent_OnMouseUp
        /// unsubscribes them and clears the field, so each new rubberband session gets a fresh pin
        /// and a single set of handlers.
        /// </summary>
        public Pushpin RubberBandPushpin
        {
            get
            {
                try
                {
                    if (rubberBandPushpin == null)
                    {
                        var template = (ControlTemplate)Parent.FindResource(RubberbandPushpinTemplate);
                        rubberBandPushpin = new Pushpin();
                        rubberBandPushpin.Template = template;
                        rubberBandPushpin.ClipToBounds = true;
                        rubberBandPushpin.Opacity = 1;
                        Parent.MouseDown += Parent_OnMouseDown;
                        Parent.MouseUp += Parent_OnMouseUp;
                        Parent.PreviewMouseMove += Parent_OnPreviewMouseMove;
                    }

                    // ForceCursor is set again on every read, not only at creation.
                    rubberBandPushpin.ForceCursor = true;
                    return rubberBandPushpin;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"RubberBandPushpin.MouseMove failed: {ex}", "Error");
                }

                return null;
            }
        }
        #endregion

        #region Rubberband
        /// <summary>
        /// Marks the event handled and starts dragging. It records the pin-to-mouse offset: a pin
        /// at (100,200) and a mouse at (105,190) give (-5,10), so the pin does not jump to the
        /// cursor.
        /// </summary>
        private void Parent_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                e.Handled = true;
                DragRubberBandPushPin = true;
                if (rubberBandPushpin != null && rubberBandPushpin.Location != null)
                {
                    RubberbandMouseToMarker = Map.LocationToViewportPoint(rubberBandPushpin.Location) - e.GetPosition(Map);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{nameof(MainViewModel)}.Parent.{nameof(Parent_OnMouseDown)} failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Moves the pin with the mouse, keeping the stored offset, while the left button is held
        /// during a drag. It redraws the dashed line from the left route point through the pin to
        /// the right route point.
        /// </summary>
        private void Parent_OnPreviewMouseMove(object sender, MouseEventArgs args)
        {
            try
            {
                if (args.LeftButton == MouseButtonState.Pressed && DragRubberBandPushPin)
                {
                    rubberBandPushpin.Location = Map.ViewportPointToLocation(args.GetPosition(Map) + RubberbandMouseToMarker);
                    args.Handled = true;
                    if (RubberbandLeftRoutePoint != null && RubberbandRightRoutePoint != null)
                    {
                        // The polyline is created lazily on the first move that has both
                        // neighbours, in the left point's colour. It is recreated after mouse-up
                        // has removed it from the map.
                        if (!Map.Children.Contains(RubberbandPolyLine))
                        {
                            RubberbandPolyLine = CreatePolyLine(RubberbandLeftRoutePoint.Color, "Rubberband", StrokeDashArrayRubberband);
                            Map.TryAddPolyline(RubberbandPolyLine);
                        }

                        // The line is rebuilt from three locations on every move instead of moving
                        // a single vertex.
                        RubberbandPolyLine.Locations.Clear();
                        RubberbandPolyLine.Locations.Add(RubberbandLeftRoutePoint.Location);
                        RubberbandPolyLine.Locations.Add(rubberBandPushpin.Location);
                        RubberbandPolyLine.Locations.Add(RubberbandRightRoutePoint.Location);
                        Map.TryRemovePushpin(RubberBandPushpin);
                        Map.TryAddPushPin(RubberBandPushpin);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{nameof(MainViewModel)}.Parent.{nameof(Parent_OnPreviewMouseMove)} failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Ends the drag: it unsubscribes the handlers, removes the pin and the line, inserts a
        /// route point at the drop location, then recalculates and redraws the route. The field is
        /// cleared only in finally, so RubberBandPushpin reads inside the method return the same
        /// pin and do not subscribe the handlers again.
        /// </summary>
        private async void Parent_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                e.Handled = true;
                Parent.MouseDown -= Parent_OnMouseDown;
                Parent.PreviewMouseMove -= Parent_OnPreviewMouseMove;
                Parent.MouseUp -= Parent_OnMouseUp;
                DragRubberBandPushPin = false;
                Map.TryRemovePushpin(RubberBandPushpin);
                Map.TryRemovePolyline(RubberbandPolyLine);

                if (CurrentRoute != null)
                {
                    if (RubberbandLeftRoutePoint != null)
                    {
                        // The left point's calculated segment is cleared because the new point
                        // splits it.
                        RubberbandLeftRoutePoint.ClearCalculatedRoutes();
                        var newRoutePoint = new EditGpxRoutePointViewModel(RubberBandPushpin.Location, 1, 0);
                        // The new point is a via point when auto-shaping is off or when it is
                        // dropped within 0.5 of a POI, as measured by IsMatch.
                        bool isViaPoint = !IsAutoShapingEnabled || POIs.Any(p => p.Location.IsMatch(rubberBandPushpin.Location, 0.5));
                        newRoutePoint.SetViaPoint(isViaPoint);
                        // The point goes right after the left neighbour. If that neighbour is no
                        // longer in the list, IndexOf gives -1 and the point goes to index 0.
                        int index = CurrentRoute.RoutePoints.IndexOf(RubberbandLeftRoutePoint);
                        CurrentRoute.RoutePoints.Insert(index + 1, newRoutePoint);
                    }
                    else if (RubberBandPushpin.Location.IsValid(null, null))
                    {
                        // Without a matched segment, a valid drop location becomes the second
                        // route point, at index 1.
                        var newRoutePoint = new EditGpxRoutePointViewModel(RubberBandPushpin.Location, 1, 0);
                        CurrentRoute.RoutePoints.Insert(1, newRoutePoint);
                    }

                    // Pushpins are aligned and points renumbered before recalculation, so the
                    // routing sees the new order.
                    CurrentRoute.RoutePoints.ToList().ForEach(p => p.AlignPushpin());
                    CurrentRoute.RenumberRoutepoints();
                    await RoutingManager.Current.CalculateRoute(currentRoute, null, null);
                    DisplayRouteOnMapCore(CurrentRoute, false, false);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"rubberBandPushpin.MouseUp failed: {ex}", "Error");
            }
            finally
            {
                // Clearing the field makes the next rubberband session create a new pin and
                // subscribe the handlers again.
                rubberBandPushpin = null;
            }
        }

        /// <summary>
        /// Starts a rubberband session at a location, and only when the current route has
        /// calculated points. It places a fresh pin, puts it in drag mode and finds the route
        /// points on either side of the spot.
        /// </summary>
        private void InitRubberbandPushpin(Location location)
        {
            try
            {
                if (CurrentRoute?.CalculatedPoints?.Any() != true)
                {
                    return;
                }

                // Clearing the field before reading the property forces a new pin, which also
                // subscribes the mouse handlers.
                rubberBandPushpin = null;
                RubberBandPushpin.Location = location;
                Map.TryAddPushPin(RubberBandPushpin);
                RubberBandPushpin.Focus();
                RubberBandPushpin.ForceCursor = true;
                DragRubberBandPushPin = true;
                RubberbandLeftRoutePoint = null;
                RubberbandRightRoutePoint = null;

                // Looks for a calculated point near the location, passing 2 as the match
                // tolerance. If none is found, both neighbours stay null.
                GpxRoutePoint gpxRoutePoint = GpxPointHelper.TryGetFirstMatchingRoutePoint(RubberBandPushpin.Location, CurrentRoute.CalculatedPoints.ToList(), 2);
                if (gpxRoutePoint != null)
                {
                    // The left neighbour is the route point whose current calculated segment
                    // contains the matched point. The right neighbour is the route point after it,
                    // which NextOrDefault may return as null for the last point.
                    RubberbandLeftRoutePoint = CurrentRoute.RoutePoints.FirstOrDefault(p => p.CurrentCalculatedRoute != null && p.CurrentCalculatedRoute.RoutePoints.Contains(gpxRoutePoint));
                    if (RubberbandLeftRoutePoint != null)
                    {
                        RubberbandRightRoutePoint = CurrentRoute.RoutePoints.NextOrDefault(RubberbandLeftRoutePoint);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"RubberBandPushpin.{nameof(InitRubberbandPushpin)} failed: {ex}", "Error");
            }
        }
        #endregion
    }
}
