/*
 * Drives a preview panel that summarises the selected tracks, routes or routing overlays by name,
 * total duration, total distance and point count. Callers assign one of the three lists, and the
 * overridden OnPropertyChanged reacts to that list's notification by recomputing the display
 * texts, IsVisible and IsRoutingOverlay. Messages from the MVVM Light messenger clear all three
 * lists when the selected track or route changes, or close the preview on request. Closing starts
 * a map reinitialisation in the background and then clears the lists.
 */
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;

namespace DorsaTia.ViewModels {
    public class TrackOrRouteInfoPreviewViewModel : ViewModelBase {
        #region Private Members

        private List<TrackViewModel> tracks;
        private List<RouteViewModel> routes;
        private List<RoutingOverlayViewModel> routingOverlays;
        private bool isVisible;
        private bool isRoutingOverlay;
        private string displayName;
        private string durationDisplayText;
        private string distanceDisplayText;
        private string points;

        #endregion // Private Members

        #region Constructor
        public TrackOrRouteInfoPreviewViewModel(MainViewModel mainViewModel) {
            this.MainViewModel = mainViewModel;
            // Registers this instance as recipient on the shared messenger. The three handlers
            // below are how those messages reach this view model.
            Messenger.Default.Register<SelectedTrackChangedMessage>(this, OnSelectedTrackChanged);
            Messenger.Default.Register<SelectedRouteChangedMessage>(this, OnSelectedRouteChanged);
            Messenger.Default.Register<ClosePreviewMessage>(this, OnClosePreview);
        }

        #endregion // Constructor

        #region Properties

        public MainViewModel MainViewModel { get; }

        #endregion // Properties

        #region Message Callbacks

        private void OnClosePreview(ClosePreviewMessage message) {
            ClosePreview();
        }

        private void OnSelectedTrackChanged(SelectedTrackChangedMessage message) {
            ResetAll();
        }

        private void OnSelectedRouteChanged(SelectedRouteChangedMessage message) {
            ResetAll();
        }

        #endregion // Message Callbacks

        #region ResetAll

        /// <summary>
        /// Clears the three lists in this order. Each list's update overwrites the same display
        /// properties, so the last update that runs decides what the panel shows.
        /// </summary>
        internal void ResetAll() {
            Tracks = null;
            Routes = null;
            RoutingOverlays = null;
        }

        #endregion // ResetAll

        #region OnPropertyChanged

        /// <summary>
        /// Recomputes the derived display properties before the base notification for the list goes
        /// out, so listeners see the list change with the matching texts already in place.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            if (propertyName == nameof(Tracks)) {
                UpdateTrackInfos();
            }

            if (propertyName == nameof(Routes)) {
                UpdateRouteInfos();
            }

            if (propertyName == nameof(RoutingOverlays)) {
                UpdateRoutingOverlayInfos();
            }

            base.OnPropertyChanged(propertyName);
        }

        #endregion // OnPropertyChanged

        #region UpdateTrackInfos

        private void UpdateTrackInfos() {
            // A null or empty list hides the panel and shows placeholder texts.
            IsVisible = Tracks != null && Tracks.Any();
            IsRoutingOverlay = false;
            if (Tracks == null || !Tracks.Any()) {
                DisplayName = "--";
                DurationDisplayText = "--:--";
                DistanceDisplayText = "--.--";
                Points = "--";

                return;
            }

            // The name is the first track's name plus the count of the others: three tracks, the
            // first named Loop, give Loop + 2.
            if (Tracks.Count == 1) {
                DisplayName = Tracks.First().Name;
            } else if (Tracks.Count > 1) {
                DisplayName = string.Format("{0} + {1}", Tracks.First().Name, Tracks.Count - 1);
            }

            // Durations are summed as hours, and tracks without a duration are skipped. For
            // example, 1.5 h and 0.75 h give 2.25 h, which becomes a 2 h 15 min TimeSpan for the
            // helper to format.
            double duration = Tracks.Where(t => t.Duration != null).Select(t => t.Duration.Value.TotalHours).Sum();
            DurationDisplayText = TimeCalculationsHelper.GetDisplayTextFromTimeSpan(TimeSpan.FromHours(duration));

            double distance = Tracks.Where(t => t.Distance != null).Select(t => t.Distance.Value).Sum();
            // Distances are summed in kilometres. The kilometre text uses format "0.", while the
            // mile text is converted first and keeps two decimals.
            if (Properties.Settings.Default.CurrentDistanceUnit == (int)DistanceUnitEnum.Kilometres) {
                DistanceDisplayText = Math.Round(distance, 2).ToString("0.") + "km";
            } else {
                DistanceDisplayText = Math.Round(distance.KilometresToMiles(), 2).ToString("0.00") + "mi";
            }

            // Counts points across every track that has a point list. If no point is found, the
            // count shows a placeholder.
            IEnumerable<GpxTrackPoint> gpxTrackPoints = Tracks.Where(t => t != null && t.TrackPoints != null).SelectMany(t => t.TrackPoints);
            if (gpxTrackPoints.Any()) {
                Points = gpxTrackPoints.Count().ToString();
            } else {
                Points = "--";
            }
        }

        #endregion // UpdateTrackInfos

        #region UpdateRouteInfos

        private void UpdateRouteInfos() {
            // Unlike tracks, an empty non-null list still shows the panel. It then keeps the
            // previous DisplayName, shows zero duration and distance, and shows a placeholder
            // point count.
            IsVisible = Routes != null;
            IsRoutingOverlay = false;
            if (Routes == null) {
                DisplayName = "--";
                DurationDisplayText = "--:--";
                DistanceDisplayText = "--.--";
                Points = "--";

                return;
            }

            if (Routes.Count == 1) {
                DisplayName = Routes.First().Name;
            } else if (Routes.Count > 1) {
                DisplayName = string.Format("{0} + {1}", Routes.First().Name, Routes.Count - 1);
            }

            double duration = Routes.Where(t => t.Duration != null).Select(t => t.Duration.Value.TotalHours).Sum();
            DurationDisplayText = TimeCalculationsHelper.GetDisplayTextFromTimeSpan(TimeSpan.FromHours(duration));

            double distance = Routes.Select(t => t.Distance).Sum();
            if (Properties.Settings.Default.CurrentDistanceUnit == (int)DistanceUnitEnum.Kilometres) {
                DistanceDisplayText = Math.Round(distance, 2).ToString("0.") + "km";
            } else {
                DistanceDisplayText = Math.Round(distance.KilometresToMiles(), 2).ToString("0.00") + "mi";
            }

            IEnumerable<EditGpxRoutePointViewModel> routePoints = Routes.SelectMany(t => t.RoutePoints);
            if (routePoints != null && routePoints.Any()) {
                // Points shows the route point count alone, or route points over calculated points
                // when any route has calculated ones. For example, routes with 5 and 3 route
                // points, one of them carrying 120 calculated points, give 8/120.
                int calculatedPointsCount = Routes.Where(r => r.HasCalculatedPoints).SelectMany(r => r.CalculatedPoints).Count();
                if (calculatedPointsCount == 0) {
                    Points = routePoints.Count().ToString();
                } else {
                    Points = string.Format("{0}/{1}", routePoints.Count(), calculatedPointsCount);
                }
            } else {
                Points = "--";
            }
        }

        #endregion // UpdateRouteInfos

        #region UpdateRoutingOverlayInfos

        private void UpdateRoutingOverlayInfos() {
            // IsRoutingOverlay is set true on every call, including null. The track and route
            // updates set it back to false.
            IsVisible = !RoutingOverlays.IsNullOrEmpty();
            IsRoutingOverlay = true;
            // A null list sets the texts to null rather than placeholders. A non-null list sets
            // only the name and the point count, so duration and distance keep whatever the last
            // track or route update left.
            if (RoutingOverlays == null) {
                DisplayName = null;
                DurationDisplayText = null;
                DistanceDisplayText = null;
                Points = null;

                return;
            }

            if (RoutingOverlays.Count == 1) {
                DisplayName = RoutingOverlays.First().Name;
            } else if (RoutingOverlays.Count > 1) {
                DisplayName = string.Format("{0} + {1}", RoutingOverlays.First().Name, RoutingOverlays.Count - 1);
            }

            // Counts the points of all overlays combined, and an empty result shows a placeholder.
            IEnumerable<DorsaTia.Core.Gpx.GpxPoint> points = RoutingOverlays.SelectMany(o => o.Points);
            if (points != null && points.Any()) {
                Points = string.Format("{0}", points.Count());
            } else {
                Points = "--";
            }
        }

        #endregion // UpdateRoutingOverlayInfos

        #region TrackViewModel

        public List<TrackViewModel> Tracks {
            get { return tracks; }
            set {
                SetProperty(ref tracks, value, nameof(Tracks));
            }
        }

        #endregion // TrackViewModel

        #region RouteViewModel

        public List<RouteViewModel> Routes {
            get { return routes; }
            set {
                SetProperty(ref routes, value, nameof(Routes));
            }
        }

        #endregion // RouteViewModel

        #region RoutingOverlay

        public List<RoutingOverlayViewModel> RoutingOverlays {
            get { return routingOverlays; }
            set {
                SetProperty(ref routingOverlays, value, nameof(RoutingOverlays));
            }
        }

        #endregion // RoutingOverlay

        #region IsVisible
        public bool IsVisible {
            get { return isVisible; }
            set {
                SetProperty(ref isVisible, value, nameof(IsVisible));
            }
        }
        #endregion

        #region IsRoutingOverlay
        public bool IsRoutingOverlay {
            get { return isRoutingOverlay; }
            set {
                SetProperty(ref isRoutingOverlay, value, nameof(IsRoutingOverlay));
            }
        }
        #endregion

        #region DisplayName
        public string DisplayName {
            get { return displayName; }
            set {
                SetProperty(ref displayName, value, nameof(DisplayName));
            }
        }
        #endregion

        #region DurationDisplayText
        public string DurationDisplayText {
            get { return durationDisplayText; }
            set {
                SetProperty(ref durationDisplayText, value, nameof(DurationDisplayText));
            }
        }
        #endregion

        #region DistanceDisplayText
        public string DistanceDisplayText {
            get { return distanceDisplayText; }
            set {
                SetProperty(ref distanceDisplayText, value, nameof(DistanceDisplayText));
            }
        }
        #endregion

        #region Points
        public string Points {
            get { return points; }
            set {
                SetProperty(ref points, value, nameof(Points));
            }
        }
        #endregion

        #region ClosePreviewCommand
        #region Private Members

        private ICommand closePreviewCommand;

        #endregion // Private Members

        #region Public Properties
        public ICommand ClosePreviewCommand {
            get {
                return closePreviewCommand ?? (closePreviewCommand = new CommandHandler(() => this.ExecuteClosePreviewCommand(), () => { return true; }));
            }
        }

        private void ExecuteClosePreviewCommand() {
            ClosePreview();
        }
        #endregion // Public Properties
        #endregion

        #region Close
        /// <summary>
        /// Closes the preview when called from other code, by the same path that the close command
        /// and the close message use.
        /// </summary>
        internal void Close() {
            ClosePreview();
        }
        #endregion

        #region Private Helpers

        private void ClosePreview() {
            // Does nothing while the panel is hidden. Otherwise InitMap is started and not
            // awaited: a failure is only written to the trace under the Error category, and the
            // lists are cleared right away without waiting for the map.
            if (IsVisible) {
                this.MainViewModel.InitMap().FireAndForgetSafe(error => {
                    Trace.WriteLine(String.Format("InitMap failed: {0}", error), "Error");
                });

                ResetAll();
            }
        }
        #endregion // Private Helpers


    }
}
