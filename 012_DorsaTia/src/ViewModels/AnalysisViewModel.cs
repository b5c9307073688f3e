using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Messages;
using DorsaTia.Models;
using LineChartControl.ViewModels;
using DorsaTia.Controls.Models;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// Analysis view model.
    /// </summary>
    public class AnalysisViewModel : ViewModelBase
    {
        #region Private variables

        private bool isVisible = false;
        private bool isAnalysisActive = false;
        private TrackInfoViewModel trackInfo;
        private RouteInfoViewModel routeInfo;
        private LineChartViewModel elevationProfileViewModel;
        private LineChartViewModel speedProfileViewModel;
        private ObservableCollection<KeyValuePair<double, double>> speedMap;
        private ObservableCollection<KeyValuePair<double, double>> elevationMap;
        private ICommand closeCommand;

        #endregion

        #region Public properties

        /// <summary>
        /// Action called when the routes have been refreshed.
        /// </summary>
        public Action RefreshAction { get; set; }

        /// <summary>
        /// Get the parent view model.
        /// </summary>
        public MainViewModel Parent { get; private set; }

        /// <summary>
        /// Flag indicating if the analysis window is visible or not.
        /// </summary>
        public bool IsVisible
        {
            get { return isVisible; }
            set { SetProperty(ref isVisible, value); }
        }

        /// <summary>
        /// Flag indicating if analysis is active or not.
        /// </summary>
        public bool IsAnalysisActive
        {
            get { return isAnalysisActive; }
            set { SetProperty(ref isAnalysisActive, value); }
        }

        /// <summary>
        /// Returns a reference to the current active track.
        /// </summary>
        private CurrentTrackViewModel CurrentTrack => Parent?.CurrentTrack?.IsValid == true ? Parent.CurrentTrack : null;

        /// <summary>
        /// This yields a route only when the parent's route is valid. Otherwise it is null, which
        /// the checks below depend on.
        /// </summary>
        private RouteViewModel CurrentRoute => Parent?.CurrentRoute?.IsValid == true ? Parent.CurrentRoute : null;

        /// <summary>
        /// Get the track information view model.
        /// </summary>
        public TrackInfoViewModel TrackInfo
        {
            get
            {
                // This is created on first access and then reused, so it keeps its state across
                // refreshes.
                if (trackInfo == null)
                {
                    trackInfo = new TrackInfoViewModel(this);
                }
                return trackInfo;
            }
        }

        public RouteInfoViewModel RouteInfo
        {
            get
            {
                if (routeInfo == null)
                {
                    routeInfo = new RouteInfoViewModel(this);
                }
                return routeInfo;
            }
        }

        public string DefaultFilename
        {
            get
            {
                if (IsCurrentTrackValid)
                {
                    return CurrentTrack.DefaultName;
                }
                if (IsCurrentRouteValid)
                {
                    return CurrentRoute.Name;
                }

                // This name is used when neither a valid track nor a valid route is selected.
                return "Diagram";
            }
        }

        /// <summary>
        /// Returns true if the current track is valid.
        /// </summary>
        public bool IsCurrentTrackValid => CurrentTrack != null && CurrentTrack.IsValid;

        /// <summary>
        /// Returns true if the current route is valid.
        /// </summary>
        public bool IsCurrentRouteValid => CurrentRoute != null && CurrentRoute.IsValid;

        /// <summary>
        /// Returns true if the current track OR current route contains elevation values.
        /// </summary>
        public bool TrackOrRouteContainsElevationData
        {
            get
            {
                if (CurrentTrack?.IsValid == true && CurrentTrack.HasElevationData)
                {
                    return true;
                }
                if (CurrentRoute?.IsValid == true && CurrentRoute.HasElevationData)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns true if the speed map is valid.
        /// </summary>
        public bool IsSpeedMapValid => SpeedMap?.Count > 0;

        /// <summary>
        /// View model for the elevation profile.
        /// </summary>
        public LineChartViewModel ElevationProfileViewModel
        {
            get
            {
                if (elevationProfileViewModel == null)
                {
                    // The chart view model is created once and reused. Each refresh clears and
                    // refills its Points instead of replacing it.
                    elevationProfileViewModel = new LineChartViewModel();
                    elevationProfileViewModel.Title = Properties.Resources.TrackAnalysis_ElevationProfile;
                    elevationProfileViewModel.TitleX = Properties.Resources.TrackAnalysis_DistanceKilometres;
                    elevationProfileViewModel.TitleY = Properties.Resources.Trackanalysis_ElevationMetres;
                    elevationProfileViewModel.UnitX = "km";
                    elevationProfileViewModel.UnitY = "m";
                }
                return elevationProfileViewModel;
            }
        }

        /// <summary>
        /// View model for the speed profile.
        /// </summary>
        public LineChartViewModel SpeedProfileViewModel
        {
            get
            {
                if (speedProfileViewModel == null)
                {
                    speedProfileViewModel = new LineChartViewModel();
                    speedProfileViewModel.Title = Properties.Resources.TrackAnalysis_SpeedProfile;
                    speedProfileViewModel.TitleX = Properties.Resources.TrackAnalysis_DistanceKilometres;
                    speedProfileViewModel.TitleY = Properties.Resources.TrackAnalysis_Speed;
                    speedProfileViewModel.UnitX = "km";
                    speedProfileViewModel.UnitY = "km/h";
                }
                return speedProfileViewModel;
            }
        }

        /// <summary>
        /// Collection to hold a speed map.
        /// </summary>
        public ObservableCollection<KeyValuePair<double, double>> SpeedMap
        {
            get
            {
                if (speedMap == null)
                {
                    speedMap = new ObservableCollection<KeyValuePair<double, double>>();
                }
                return speedMap;
            }
        }

        /// <summary>
        /// Collection to hold an elevation map.
        /// </summary>
        public ObservableCollection<KeyValuePair<double, double>> ElevationMap
        {
            get
            {
                if (elevationMap == null)
                {
                    elevationMap = new ObservableCollection<KeyValuePair<double, double>>();
                }
                return elevationMap;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="parent"></param>
        public AnalysisViewModel(MainViewModel parent)
        {
            Parent = parent;
            IsAnalysisActive = false;
            IsVisible = false;

            // All four messages lead to the same refresh, which is gated on IsAnalysisActive.
            Messenger.Default.Register<SelectedTrackChangedMessage>(this, OnSelectedTrackChanged);
            Messenger.Default.Register<SelectedRouteChangedMessage>(this, OnSelectedRouteChanged);
            Messenger.Default.Register<TrackMetricsChangedMessage>(this, OnTrackMetricsChanged);
            Messenger.Default.Register<RouteMetricsChangedMessage>(this, OnRouteMetricsChanged);
        }

        #endregion

        #region Base class overrides

        /// <summary>
        /// This method gets called when a property has been changed.
        /// </summary>
        /// <param name="propertyName"></param>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == nameof(IsVisible))
            {
                // The refresh runs before the base class raises the event, so listeners to
                // IsVisible see analysis data that already matches the new visibility. SyncResult
                // blocks the caller until the refresh finishes. Nothing is recalculated unless
                // IsAnalysisActive is true.
                RefreshInActiveAsync().SyncResult();
            }
            base.OnPropertyChanged(propertyName);
        }

        #endregion

        #region Messaging

        /// <summary>
        /// The current track has changed.
        /// </summary>
        /// <param name="message"></param>
        private void OnSelectedTrackChanged(SelectedTrackChangedMessage message)
        {
            RefreshInActiveAsync().SyncResult();
        }

        /// <summary>
        /// The current route has changed.
        /// </summary>
        /// <param name="message"></param>
        private void OnSelectedRouteChanged(SelectedRouteChangedMessage message)
        {
            RefreshInActiveAsync().SyncResult();
        }

        /// <summary>
        /// The track metrics have been changed, probably as a result of the track being edited.
        /// </summary>
        /// <param name="message"></param>
        private void OnTrackMetricsChanged(TrackMetricsChangedMessage message)
        {
            RefreshInActiveAsync().SyncResult();
        }

        /// <summary>
        /// The route metrics have been changed, probably as a result of the route being edited.
        /// </summary>
        /// <param name="message"></param>
        private void OnRouteMetricsChanged(RouteMetricsChangedMessage message)
        {
            RefreshInActiveAsync().SyncResult();
        }

        private async Task RefreshInActiveAsync()
        {
            if (IsAnalysisActive)
            {
                await RefreshAsync();
            }
        }

        #endregion

        #region Public functions

        /// <summary>
        /// This function refreshes all analysis data when the current track has been changed.
        /// </summary>
        /// <returns></returns>
        public async Task RefreshAsync()
        {
            // A hidden window is never recalculated, so its charts and maps keep whatever the last
            // visible refresh produced until it is shown again.
            if (IsVisible == false) return;

            // Both info panels are disabled first, so only the one picked below ends up enabled,
            // and neither is enabled when there is no valid selection.
            RouteInfo.IsEnabled = false;
            TrackInfo.IsEnabled = false;

            // The maps are cleared up front, so an invalid or empty selection leaves them empty
            // and IsSpeedMapValid reports false.
            SpeedMap.Clear();
            ElevationMap.Clear();

            // A valid track always takes precedence, and the route is only analysed when no valid
            // track is selected.
            if (IsCurrentTrackValid)
            {
                TrackInfo.CurrentTrack = CurrentTrack;
                TrackInfo.IsEnabled = true;
                TrackInfo.IsVisible = true;

                CalculateElevationProfile(CurrentTrack);
                CalculateSpeedProfile(CurrentTrack);
                CalculateSpeedMap(CurrentTrack);
                CalculateElevationMap(CurrentTrack);
            }
            else if (IsCurrentRouteValid)
            {
                RouteInfo.CurrentRoute = CurrentRoute;
                RouteInfo.IsEnabled = true;
                RouteInfo.IsVisible = true;

                //  We have not yet calculated the metrics for this route, do so now.
                if (!CurrentRoute.HasElevationData)
                {
                    // This is waited on so that the calculated points and elevations exist before
                    // the charts and maps below read them.
                    var route = CurrentRoute;
                    Task.Run(() => RouteHelper.CalculateRouteMetricsAsync(route, true)).GetAwaiter().GetResult();
                }

                CalculateElevationProfile(CurrentRoute);
                CalculateSpeedProfile(CurrentRoute);
                CalculateSpeedMap(CurrentRoute);
                CalculateElevationMap(CurrentRoute);
            }

            // These notifications are raised only after every calculation has finished, so
            // bindings never see a half-filled state.
            OnPropertyChanged(nameof(TrackOrRouteContainsElevationData));
            OnPropertyChanged(nameof(IsSpeedMapValid));
            OnPropertyChanged(nameof(SpeedMap));
            OnPropertyChanged(nameof(ElevationMap));
            OnPropertyChanged(nameof(IsCurrentTrackValid));
            OnPropertyChanged(nameof(IsCurrentRouteValid));
            OnPropertyChanged(nameof(DefaultFilename));

            RefreshAction?.Invoke();
        }

        #endregion

        #region Private functions

        #region Elevation profile

        /// <summary>
        /// This function populates the elevation profile of the current track.
        /// </summary>
        /// <param name="track"></param>
        private void CalculateElevationProfile(CurrentTrackViewModel track)
        {
            ElevationProfileViewModel.Points.Clear();

            // The chart points are cleared before the guards, so an invalid or empty track leaves
            // an empty chart rather than stale data.
            if (track == null || track.IsValid != true) return;
            if (!(track.TrackPoints?.Count > 0)) return;

            {
                //  We need a new default name when we redraw the chart.
                ElevationProfileViewModel.DefaultFilename = track.DefaultName;

                // The analysis is capped at 2000 randomly kept points, to bound the cost on very
                // large tracks.
                var points = track.TrackPoints.Cast<GpxPoint>().ToList().RandomReduce(2000);
                //  Limit the number of data points to be analyzed - for very large tracks we slow down the app too much. Reduce the number by culling random points.
                if (points.Count > 2000)
                {
                    points = points.RandomReduce(2000);
                }

                //  Get the track coordinates - NOTE: It does not make sense to do this async!
                //  The reason is that the list is likely to be accessed by the parent view model and probably
                //  more than once to for example calculate details. The user will have to rem
                var analysisPoints = GpxTrackPointAnalysis.GetList(points);

                //  If we don't have any data, we're done!
                if (analysisPoints.Count == 0) return;

                //  Calculate distance by elevation - we cannot do this for points with no elevation values.
                double distanceFromStart = 0.0;
                // Points without elevation, or with no distance from the previous point, are
                // skipped. Their distance is not added, so the x axis only sums the legs of the
                // plotted points.
                foreach (var analysisPoint in analysisPoints.Where(p => p.Elevation.HasValue && p.CalculatedDistanceFromPrevious > 0))
                {
                    distanceFromStart += analysisPoint.CalculatedDistanceFromPrevious;
                    ElevationProfileViewModel.Points.Add(new Point(distanceFromStart, analysisPoint.Elevation.Value));
                }

                ElevationProfileViewModel.RefreshView();
            }
        }

        /// <summary>
        /// This function populates the elevation profile of the current track.
        /// </summary>
        /// <param name="route"></param>
        private void CalculateElevationProfile(RouteViewModel route)
        {
            try
            {
                ElevationProfileViewModel.Points.Clear();

                // The chart points are cleared first, so an invalid route or one without
                // calculated points leaves the chart empty. Any failure is logged rather than
                // thrown, so it never interrupts the rest of the refresh.
                if (route?.IsValid != true) return;
                if (route.HasCalculatedPoints != true) return;

                //  We need a new default name when we redraw the chart.
                ElevationProfileViewModel.DefaultFilename = route.Name;

                var points = route.CalculatedPoints.Cast<GpxPoint>().ToList().RandomReduce(2000);

                //  Add the last route point so we get the last elevation value for the last leg.
                points.Add(route.RoutePoints.Last().RoutePoint);

                //  Get the track coordinates - NOTE: It does not make sense to do this async!
                //  The reason is that the list is likely to be accessed by the parent view model and probably
                //  more than once to for example calculate details. The user will have to rem
                var analysisPoints = GpxTrackPointAnalysis.GetList(points);

                //  If we don't have any data, we're done!
                if (analysisPoints?.Count == 0) return;

                //  Calculate distance by elevation - we cannot do this for points with no elevation values.
                double distanceFromStart = 0.0;
                // Missing elevations are filled in place on the analysis points. A gap takes the
                // previous point's value, and 0.0 is used when there is no earlier point.
                foreach (var point in analysisPoints)
                {
                    //  While unusual, it can happen that the route is just made of one leg and the initial point is the only one with data - see GpxRoutePointViewModel.UpdateFromCalculatedPoint.
                    distanceFromStart += point.CalculatedDistanceFromPrevious;

                    if (point.Elevation == null)
                    {
                        var previous = analysisPoints.GetPrevious(point);
                        if (previous != null)
                        {
                            // Every earlier point in the list has already passed through this loop
                            // and been given a value, so the previous elevation is set whenever
                            // GetPrevious returns an earlier element of this list.
                            point.Elevation = previous.Elevation.Value;
                        }
                    }

                    //  If we don't have any values at all, lets just set the value to 0.0
                    if (point.Elevation == null)
                    {
                        point.Elevation = 0.0;
                    }

                    //  Now add the data to the chart.
                    ElevationProfileViewModel.Points.Add(new Point(distanceFromStart, point.Elevation.Value));
                }

                ElevationProfileViewModel.RefreshView();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($@"AnalysisViewModel.CalculateElevationProfile failed: {ex}", "Error");
            }
        }

        #endregion

        #region Speed profile

        /// <summary>
        /// This function populates the speed profile of the current track.
        /// </summary>
        /// <param name="track"></param>
        private void CalculateSpeedProfile(CurrentTrackViewModel track)
        {
            SpeedProfileViewModel.Points.Clear();

            if (track == null || track.IsValid != true) return;
            if (!(track.TrackPoints?.Count > 0)) return;

            {
                //  We need a new default name when we redraw the chart.
                SpeedProfileViewModel.DefaultFilename = track.DefaultName;

                var points = track.TrackPoints.Cast<GpxPoint>().ToList().RandomReduce(2000);

                //  Get the track coordinates - NOTE: It does not make sense to do this async!
                //  The reason is that the lits is likely to be accessed by the parent view model and probably
                //  more than once to for example calculate details. The user will have to rem
                var analysisPoints = GpxTrackPointAnalysis.GetList(points);

                //  If we don't have any analysis data, we're done!
                if (analysisPoints.Count < 2) return;

                //  Get the track points depending on the total number of points, we may have to decimate the chart.
                int decimationFactor = 1;
                if (analysisPoints.Count > 1000)
                {
                    // The factor keeps the chart at roughly 1000 points. For example, 1600 points
                    // gives 1.6, which rounds to 2, so every second point is plotted. 1400 points
                    // gives 1.4, which rounds to 1, so every point is kept.
                    decimationFactor = (int)Math.Round(analysisPoints.Count / 1000.0, 0, MidpointRounding.AwayFromZero);
                }

                var first = analysisPoints.First();
                var pointsToAnalyze = analysisPoints.GetNth(decimationFactor);
                foreach (var point in pointsToAnalyze)
                {
                    //  Get the distance in km.
                    double x = point.DistanceFromStart.HasValue ? point.DistanceFromStart.Value : 0;
                    //  Get the speed.
                    double y = point.Speed.Value;

                    SpeedProfileViewModel.Points.Add(new Point(x, y));
                }

                SpeedProfileViewModel.RefreshView();
            }
        }

        /// <summary>
        /// This function populates the speed profile of the current track.
        /// </summary>
        /// <param name="route"></param>
        private void CalculateSpeedProfile(RouteViewModel route)
        {
            SpeedProfileViewModel.Points.Clear();

            if (route?.IsValid != true) return;
            if (route.HasCalculatedPoints != true) return;

            //  We need a new default name when we redraw the chart.
            SpeedProfileViewModel.DefaultFilename = route.Name;

            // Points without a valid speed are removed before the reduction, so the 2000-point cap
            // applies only to usable points.
            var points = route.CalculatedPoints.Cast<GpxPoint>().Where(p => p.Speed.HasValue && p.Speed.Value.IsValid()).ToList().RandomReduce(2000);

            //  Get the track coordinates - NOTE: It does not make sense to do this async!
            //  The reason is that the lits is likely to be accessed by the parent view model and probably
            //  more than once to for example calculate details. The user will have to rem
            var analysisPoints = GpxTrackPointAnalysis.GetList(points);

            //  If we don't have any analysis data, we're done!
            if (analysisPoints.Count < 2) return;

            //  Get the track points depending on the total number of points, we may have to decimate the chart.
            int decimationFactor = 1;
            if (analysisPoints.Count > 1000)
            {
                decimationFactor = (int)Math.Round(analysisPoints.Count / 1000.0, 0, MidpointRounding.AwayFromZero);
            }

            var first = analysisPoints.First();
            var pointsToAnalyze = analysisPoints.GetNth(decimationFactor);
            foreach (var point in pointsToAnalyze)
            {
                // Unlike the track version, points with no distance from start are left out rather
                // than placed at 0.
                if (point.DistanceFromStart.HasValue)
                {
                    SpeedProfileViewModel.Points.Add(new Point(point.DistanceFromStart.Value, point.Speed.Value));
                }
            }

            SpeedProfileViewModel.RefreshView();
        }

        /// <summary>
        /// This method weeds out invalid values from a list of points.
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        private List<Point> ValidateYValues(List<Point> points)
        {
            // Lists with fewer than 100 points are returned unchanged.
            if (points.Count < 100)
            {
                return points;
            }

            // The cap is taken from the highest 2% of values. For example, 500 points gives the 10
            // largest Y values.
            int maxVal = points.Count / 50;
            var maxP = CalculateValidMaxValue(points.OrderByDescending(p => p.Y).Take(maxVal).Select(p => p.Y).ToList());

            // Values above the cap are clamped, not removed, so the point count and X positions
            // are preserved. The list passed in is modified in place and also returned.
            for (int i = 0; i < points.Count; i++)
            {
                if (points[i].Y > maxP)
                {
                    points[i] = new Point(points[i].X, maxP);
                }
            }

            return points;
        }

        /// <summary>
        /// This function removes outliers from the values and returns the largest remaining value.
        /// </summary>
        /// <param name="values"></param>
        private double CalculateValidMaxValue(List<double> values)
        {
            // Three passes of outlier removal are applied in sequence before taking the largest
            // remaining value.
            var result = StatisticsHelper.GetOutLiers(StatisticsHelper.GetOutLiers(StatisticsHelper.GetOutLiers(values)));
            return result.Max();
        }

        #endregion

        #region Speed map

        /// <summary>
        /// This function calculates a distribution of speeds over the distance. The purpose of this is to find the distance driven at
        /// a certain speed range to get a feel for how the track was driven.
        /// 
        /// Speed is distributed in 10km/h bands with a distance_in_metres value for the corresponding band. We can then display this as a bar chart.
        /// </summary>
        /// <param name="track"></param>
        private void CalculateSpeedMap(CurrentTrackViewModel track)
        {
            try
            {
                SpeedMap.Clear();

                if (track == null || track.IsValid != true) return;
                if (!(track.TrackPoints?.Count > 0)) return;

                List<KeyValuePair<double, double>> map = new List<KeyValuePair<double, double>>();

                var points = track.TrackPoints.Cast<GpxPoint>().ToList().RandomReduce(2000);

                //  Get the track coordinates - NOTE: It does not make sense to do this async!
                //  The reason is that the lits is likely to be accessed by the parent view model and probably
                //  more than once to for example calculate details. The user will have to rem
                var analysisPoints = GpxTrackPointAnalysis.GetList(points);
                // Bands are only computed when some points survive outlier removal, otherwise the
                // map stays empty.
                var withoutOutLiers = GpxTrackPointAnalysis.GetOutLiers(analysisPoints);

                if (withoutOutLiers?.Count > 0)
                {
                    // The outlier-free list only sets the upper bound. The bands below are still
                    // measured over all analysis points, with maxSpeed passed to each.
                    double maxSpeed = withoutOutLiers.Max(p => p.Speed).Value;

                    //  We max out at 250km/h.
                    if (maxSpeed > 250)
                    {
                        maxSpeed = 250;
                    }
                    else if (maxSpeed < 0)
                    {
                        maxSpeed = 0;
                    }

                    // The bands are 10 km/h wide and start at 0. For example, a maximum of 47
                    // gives five bands: 0-10, 10-20, 20-30, 30-40 and 40-50.
                    for (int speed = 0; speed < maxSpeed; speed += 10)
                    {
                        var bySpeed = GpxTrackPointAnalysis.GetDistanceBySpeedRange(speed, speed + 10, maxSpeed, analysisPoints);

                        // Bands with no distance are dropped, so the bar chart only shows speeds
                        // that actually occurred.
                        if (bySpeed.Value > 0)
                        {
                            map.Add(bySpeed);
                        }
                    }

                    SpeedMap.AddRange(map);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($@"AnalysisViewModel.CalculateSpeedMap failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// This function calculates a distribution of speeds over the distance. The purpose of this is to find the distance driven at
        /// a certain speed range to get a feel for how the track was driven.
        /// 
        /// Speed is distributed in 10km/h bands with a distance_in_metres value for the corresponding band. We can then display this as a bar chart.
        /// </summary>
        /// <param name="route"></param>
        private void CalculateSpeedMap(RouteViewModel route)
        {
            try
            {
                SpeedMap.Clear();

                if (route?.IsValid != true) return;
                if (route.HasCalculatedPoints != true) return;

                //  Get the track coordinates - NOTE: It does not make sense to do this async!
                //  The reason is that the lits is likely to be accessed by the parent view model and probably
                //  more than once to for example calculate details. The user will have to rem
                    List<KeyValuePair<double, double>> map = new List<KeyValuePair<double, double>>();

                //  We cap the number of points analyzed to not slow the app down too much on large routes/tracks.
                var points = route.CalculatedPoints.Cast<GpxPoint>().ToList().RandomReduce(2000);

                var analysisPoints = GpxTrackPointAnalysis.GetList(points);
                var withoutOutLiers = GpxTrackPointAnalysis.GetOutLiers(analysisPoints);

                if (withoutOutLiers?.Count > 0)
                {
                    double maxSpeed = withoutOutLiers.Max(p => p.Speed).Value;

                    //  We max out at 250km/h.
                    if (maxSpeed > 250)
                    {
                        maxSpeed = 250;
                    }
                    else if (maxSpeed < 0)
                    {
                        maxSpeed = 0;
                    }

                    for (int speed = 0; speed < maxSpeed; speed += 10)
                    {
                        var bySpeed = GpxTrackPointAnalysis.GetDistanceBySpeedRange(speed, speed + 10, maxSpeed, analysisPoints);

                        if (bySpeed.Value > 0)
                        {
                            map.Add(bySpeed);
                        }
                    }
                }
                // This runs even when no band was computed, in which case the map simply stays
                // empty.
                SpeedMap.AddRange(map);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($@"AnalysisViewModel.CalculateSpeedMap failed: {ex}", "Error");
            }
        }


        #endregion

        #region Elevation map

        /// <summary>
        /// This function calculates a distribution of elevations over the distance. The purpose of this is to find the distance driven at
        /// a certain elevation range to get a feel for in which elevation ranges a track was driven.
        /// 
        /// Elevation is distributed in 100m bands with a distance_in_metres value for the corresponding band. We can then display this as a bar chart.
        /// </summary>
        /// <param name="track"></param>
        private void CalculateElevationMap(CurrentTrackViewModel track)
        {
            try
            {
                ElevationMap.Clear();

                if (track?.IsValid != true)
                {
                    return;
                }
                if (!(track.TrackPoints?.Count > 0))
                {
                    return;
                }

                List<KeyValuePair<double, double>> map = new List<KeyValuePair<double, double>>();

                var points = track.TrackPoints.Cast<GpxPoint>().ToList().RandomReduce(2000);

                //  Get the track coordinates - NOTE: It does not make sense to do this async!
                //  The reason is that the lits is likely to be accessed by the parent view model and probably
                //  more than once to for example calculate details. The user will have to rem
                var analysisPoints = GpxTrackPointAnalysis.GetList(points);

                //  We output data based on 100m tiers for elevation, capped at 5000m.
                int maxElevation = (int)GpxTrackPointAnalysis.GetMaxElevation(analysisPoints);
                if (maxElevation > 5000)
                {
                    maxElevation = 5000;
                }

                // The bands are 100 m wide and start at 0. For example, a maximum of 1234 gives
                // the bands 0-100 up to 1200-1300.
                for (int elevation = 0; elevation < maxElevation; elevation += 100)
                {
                    var bySpeed = GpxTrackPointAnalysis.GetDistanceByElevationRange(elevation, elevation + 100, analysisPoints);

                    // Empty bands are dropped for tracks.
                    if (bySpeed.Value > 0)
                    {
                        map.Add(bySpeed);
                    }
                }

                ElevationMap.AddRange(map);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($@"AnalysisViewModel.CalculateElevationMap failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// This function calculates a distribution of elevations over the distance. The purpose of this is to find the distance driven at
        /// a certain elevation range to get a feel for in which elevation ranges a route was driven.
        /// 
        /// Elevation is distributed in 100m bands with a distance_in_metres value for the corresponding band. We can then display this as a bar chart.
        /// </summary>
        /// <param name="route"></param>
        private void CalculateElevationMap(RouteViewModel route)
        {
            try
            {
                ElevationMap.Clear();

                if (route?.IsValid != true) return;
                if (route.HasCalculatedPoints != true) return;

                List<KeyValuePair<double, double>> map = new List<KeyValuePair<double, double>>();

                var points = route.CalculatedPoints.Cast<GpxPoint>().ToList().RandomReduce(2000);
                //  Get the track coordinates - NOTE: It does not make sense to do this async!
                //  The reason is that the lits is likely to be accessed by the parent view model and probably
                //  more than once to for example calculate details. The user will have to rem
                var analysisPoints = GpxTrackPointAnalysis.GetList(points);

                //  We output data based on 100m tiers for elevation, capped at 5000m.
                int maxElevation = (int)GpxTrackPointAnalysis.GetMaxElevation(analysisPoints);
                if (maxElevation > 5000)
                {
                    maxElevation = 5000;
                }

                for (int elevation = 0; elevation < maxElevation; elevation += 100)
                {
                    //  If there is no elevation data, it's not important for the map display part of the UI.
                    map.Add(GpxTrackPointAnalysis.GetDistanceByElevationRange(elevation, elevation + 100, analysisPoints));
                }

                ElevationMap.AddRange(map);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($@"AnalysisViewModel.CalculateElevationMap failed: {ex}", "Error");
            }
        }


        #endregion

        #region Commands

        /// <summary>
        /// Get the close command.
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                if (closeCommand == null)
                {
                    closeCommand = new CommandHandler(() => ExecuteCloseCommand(), () => { return true; });
                }
                return closeCommand;
            }
        }

        /// <summary>
        /// Execute the close command.
        /// </summary>
        private void ExecuteCloseCommand()
        {
            // Only IsAnalysisActive is cleared. IsVisible is left as is, and with the flag off,
            // later selection and metrics messages no longer trigger a refresh.
            IsAnalysisActive = false;
        }

        #endregion

        #endregion
    }
}
