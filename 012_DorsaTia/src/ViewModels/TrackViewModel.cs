/*
 * Wraps one GPX track for the map and list views: descriptive fields, computed metrics such as
 * distance, speed, elevation, roundtrip and difficulty, and the IInfoProvider data for info
 * panels. An instance is built from parsed GPX data, by merging the sorted tracks of a
 * CurrentTrackViewModel, from map polylines or a GpxTrack, or in header-only mode from a
 * LastLoadedGpxFile whose points are loaded later through GpxHydrationState and HydrateCore. The
 * Segment and Track getters call EnsureHydrated, so reading TrackPoints, StartPoint or EndPoint
 * can load points from GpxSourceFilePath. While IsHeaderOnly is true, members such as IsValid,
 * HasElevationData and IsWithinHeaderBounds answer from the header. WriteHeaderTo and the header
 * constructor pass the header record back and forth, and IsHeaderModified compares current values
 * with it. Ordering between tracks is decided by how close one track's end lies to the other's
 * start.
 */
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using DorsaTia.Contracts;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Routing;

namespace DorsaTia.ViewModels
{
    public partial class TrackViewModel : ViewModelBase, IInfoProvider, IComparable<TrackViewModel>
    {
        #region Properties
        /// <summary>
        /// Explicit IInfoProvider members. A track has no category, comment, address, phone, web
        /// site, attachment or EXIF data, so these return empty strings or null.
        /// </summary>
        string IInfoProvider.GUID => GUID;
        string IInfoProvider.Category => string.Empty;
        string IInfoProvider.Type => "Track";
        string IInfoProvider.Name => Name;
        string IInfoProvider.Description => Description;
        string IInfoProvider.Comment => "";
        string IInfoProvider.Address => "";
        string IInfoProvider.Phone => "";
        string IInfoProvider.WebSite => "";
        /// <summary>
        /// The reported position is the first track point. Reading TrackPoints goes through
        /// Segment, so in header-only mode this can load the points from the file.
        /// </summary>
        double? IInfoProvider.Latitude => TrackPoints?.FirstOrDefault()?.Latitude;
        double? IInfoProvider.Longitude => TrackPoints?.FirstOrDefault()?.Longitude;
        double? IInfoProvider.Elevation => TrackPoints?.FirstOrDefault()?.Elevation;
        string IInfoProvider.Attachment => null;
        string IInfoProvider.ExifInfo => null;
        string IInfoProvider.HashTags => HashTags;
        /// <summary>
        /// Path of the GPX file the track was read from or is cached in. A non-empty value makes
        /// IsAdditionalTrack true. UpdateIsCachedTrack fills it only while it is empty.
        /// </summary>
        private string gpxSourceFilePath;
        public string GpxSourceFilePath
        {
            get => gpxSourceFilePath;
            set
            {
                SetProperty(ref gpxSourceFilePath, value);
            }
        }
        /// <summary>
        /// Set by the constructors and by Clone. FilenameGPX, FilenameJPG and FilenamePNG read
        /// Date.Value, so they need it to be set.
        /// </summary>
        public DateTime? Date { get; private set; }
        public GpxMetadata Metadata { get; private set; }
        /// <summary>
        /// The segment holding this track's points. The full-data, merge, quick-route and header
        /// constructors add this same object to track.Segments, so the track and this field share
        /// one point list.
        /// </summary>
        private GpxTrackSegment segment;
        public GpxTrackSegment Segment
        {
            get
            {
                // Ensures the points are loaded before the segment is handed out. In header-only
                // mode this is where a read of the GPX file can happen.
                EnsureHydrated();
                return segment;
            }
        }
        /// <summary>
        /// Both go through TrackPoints, so they are null when the segment has no points.
        /// </summary>
        public GpxTrackPoint StartPoint => TrackPoints?.FirstOrDefault();
        public GpxTrackPoint EndPoint => TrackPoints?.LastOrDefault();
        private GpxTrack track;
        public GpxTrack Track
        {
            get
            {
                EnsureHydrated();
                return track;
            }
        }
        /// <summary>
        /// Stored on the GpxTrack object rather than in a field of its own. The getter reads the
        /// field track directly, so it never triggers loading. The setter does nothing while there
        /// is no track, and a change raises the notification that marks the instance dirty.
        /// </summary>
        public string HashTags
        {
            get => track?.HashTags;
            set
            {
                if (track == null)
                {
                    return;
                }

                if (track.HashTags != value)
                {
                    track.HashTags = value;
                    OnPropertyChanged(nameof(HashTags));
                }
            }
        }
        public bool HasHashTags => !string.IsNullOrEmpty(track?.HashTags);
        /// <summary>
        /// Read-only once constructed. The header constructor reuses the header's Guid when one is
        /// present, and Clone passes the same GUID to the copy.
        /// </summary>
        public string GUID { get; }
        private string identifier;
        public string Identifier
        {
            get => identifier;
            set
            {
                SetProperty(ref identifier, value);
            }
        }
        /// <summary>
        /// Builds the identifier for a loaded track, computing metrics first when Distance is still
        /// unknown, because BuildIdentifier needs Distance.Value. Header-only tracks are left
        /// untouched. The field is assigned directly, so no change notification is raised.
        /// Exceptions are only traced.
        /// </summary>
        public async Task UpdateIdentifier()
        {
            try
            {
                if (IsHeaderOnly)
                {
                    return;
                }

                var trackPoints = TrackPoints;

                if (trackPoints.IsNullOrEmpty())
                {
                    // No points means no identifier. The field is cleared instead of keeping a
                    // value from earlier points.
                    identifier = null;
                    return;
                }

                if (Distance == null)
                {
                    // CalculateMetrics clears the points' elevations and runs the metrics helper,
                    // which can reach the network.
                    await CalculateMetrics();
                }

                identifier = BuildIdentifier(trackPoints);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"TrackViewModel.UpdateIdentifier failed: {ex}", "Error");
            }
        }
        /// <summary>
        /// Joins name, distance rounded to 2 decimals, point count, optional first and last times
        /// in yyyyMMddHHmmss, and formatted start and end locations with '|'. Example: Name "Loop",
        /// Distance 12.3456 and 240 points give "Loop|12.35|240|" followed by the times and
        /// locations. The time variant is chosen as soon as at least one point has a time.
        /// </summary>
        private string BuildIdentifier(List<GpxTrackPoint> trackPoints)
        {
            if (trackPoints.Any(p => p.Time.HasValue))
            {
                return $"{Name}|{$"{Math.Round(Distance.Value, 2)}|"}{$"{trackPoints.Count}|"}{trackPoints.FirstOrDefault()?.Time.Value:yyyyMMddHHmmss}|{trackPoints.LastOrDefault()?.Time.Value:yyyyMMddHHmmss}|{trackPoints.FirstOrDefault()?.GetLocation().ToFormattedString()}|{trackPoints.LastOrDefault()?.GetLocation().ToFormattedString()}";
            }
            else
            {
                return $"{Name}|{$"{Math.Round(Distance.Value, 2)}|"}{$"{trackPoints.Count}|"}{trackPoints.FirstOrDefault()?.GetLocation().ToFormattedString()}|{trackPoints.LastOrDefault()?.GetLocation().ToFormattedString()}";
            }
        }
        /// <summary>
        /// Same identifier as UpdateIdentifier, but it never computes metrics. It returns false for
        /// a header-only track, for a track without points, or when Distance is still null.
        /// WriteHeaderTo uses it so that saving a header needs no network call.
        /// </summary>
        internal bool TryUpdateIdentifierWithoutNetwork()
        {
            try
            {
                if (IsHeaderOnly)
                {
                    return false;
                }

                var trackPoints = TrackPoints;

                if (trackPoints == null || trackPoints.Count == 0 || !Distance.HasValue)
                {
                    return false;
                }

                identifier = BuildIdentifier(trackPoints);
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"TrackViewModel.TryUpdateIdentifierWithoutNetwork failed: {ex}", "Error");
                return false;
            }
        }
        /// <summary>
        /// Colour is a pure function of SortingId, so renumbering tracks and calling this keeps the
        /// palette order.
        /// </summary>
        public void RefreshColors() => Color = ColorHelper.GetColor(SortingId);
        /// <summary>
        /// Only assigns a newly generated cache path when none is set, so an existing source path
        /// is never replaced.
        /// </summary>
        public void UpdateIsCachedTrack()
        {
            if (string.IsNullOrEmpty(GpxSourceFilePath))
            {
                GpxSourceFilePath = CachedFileHelper.GetCachedTrackFilePath();                
            }
        }
        /// <summary>
        /// IsInCache checks the file system on every read; IsAdditionalTrack only checks that a
        /// path is set.
        /// </summary>
        public bool IsCachedTrack => CachedFileHelper.IsCachedFile(GpxSourceFilePath);
        public bool IsInCache => File.Exists(GpxSourceFilePath);
        public bool IsAdditionalTrack => !String.IsNullOrEmpty(GpxSourceFilePath);
        /// <summary>
        /// In header-only mode validity comes from the header's point count, and a failed load
        /// makes the track invalid. In full mode it checks the fields directly, so reading IsValid
        /// never triggers loading.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (IsHeaderOnly)
                {
                    if (HasHydrationFailed)
                    {
                        return false;
                    }

                    return header != null && header.PointCount > 0;
                }

                return this != null && track != null && segment != null && segment.TrackPoints.Count > 0;
            }
        }
        /// <summary>
        /// Copied by Clone and CloneAsShell.
        /// </summary>
        private int versionNumber;
        public int VersionNumber
        {
            get => versionNumber;
            set
            {
                SetProperty(ref versionNumber, value);
            }
        }
        /// <summary>
        /// Returns a new List on each access. Adding or removing items on it does not change the
        /// segment, but the point objects are shared, so editing a point does. Returns null rather
        /// than an empty list when there are no points. Callers keep the result in a local instead
        /// of reading the property repeatedly.
        /// </summary>
        public List<GpxTrackPoint> TrackPoints
        {
            get
            {
                var points = Segment?.TrackPoints;

                if (points == null || points.Count == 0)
                {
                    return null;
                }

                return points.ToList();
            }
        }
        private string name;
        public string Name
        {
            get => name;
            set
            {
                SetProperty(ref name, value);
            }
        }
        private string description;
        public string Description
        {
            get => description;
            set
            {
                SetProperty(ref description, value);
            }
        }
        private bool isSelected;
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                SetProperty(ref isSelected, value);
            }
        }

        /// <summary>
        /// Set by OnPropertyChanged when Name, Description or HashTags change. Cleared by
        /// MarkHeaderBaseline and at the end of the header constructor.
        /// </summary>
        private bool isDirty;
        public bool IsDirty
        {
            get => isDirty;
            set
            {
                SetProperty(ref isDirty, value);
            }
        }

        /// <summary>
        /// Writes the field without raising PropertyChanged, unlike the IsSelected setter, so bound
        /// views are not told about the change.
        /// </summary>
        public void SetSelected(bool selected)
        {
            isSelected = selected;
        }
        private int sortingId;
        public int SortingId
        {
            get => sortingId;
            set
            {
                SetProperty(ref sortingId, value);
            }
        }
        /// <summary>
        /// Resolved through the main window's DataContext on every access. CalculateMetrics uses it
        /// to reach MainViewModel.Parent.
        /// </summary>
        public MainViewModel MainViewModel => MainViewModel.GetMainWindow().DataContext;
        private Color color;
        public Color Color
        {
            get => color;
            set
            {
                SetProperty(ref color, value);
            }
        }
        private TimeSpan? duration;
        public TimeSpan? Duration
        {
            get => duration;
            set
            {
                SetProperty(ref duration, value);
            }
        }
        /// <summary>
        /// Kilometres, as set from DistanceFromStart in the constructors. IsRoundtrip compares it
        /// with a 1 km threshold.
        /// </summary>
        private double? distance;
        public double? Distance
        {
            get => distance;
            set
            {
                SetProperty(ref distance, value);
            }
        }
        private double? maxElevation;
        public double? MaxElevation
        {
            get => maxElevation;
            set
            {
                SetProperty(ref maxElevation, value);
            }
        }
        private double? topSpeed;
        public double? TopSpeed
        {
            get => topSpeed;
            set
            {
                SetProperty(ref topSpeed, value);
            }
        }
        private double? averageSpeed;
        public double? AverageSpeed
        {
            get => averageSpeed;
            set
            {
                SetProperty(ref averageSpeed, value);
            }
        }
        private double? curvesTotal;
        public double? CurvesTotal
        {
            get => curvesTotal;
            set
            {
                SetProperty(ref curvesTotal, value);
            }
        }
        private double? curviness;
        public double? Curviness
        {
            get => curviness;
            set
            {
                SetProperty(ref curviness, value);
            }
        }
        private DifficultyEnum? difficulty;
        public DifficultyEnum? Difficulty
        {
            get => difficulty;
            set
            {
                SetProperty(ref difficulty, value);
            }
        }
        private string difficultyDisplayText;
        public string DifficultyDisplayText
        {
            get => difficultyDisplayText;
            set
            {
                SetProperty(ref difficultyDisplayText, value);
            }
        }
        private double? elevationDeltaUp;
        public double? ElevationDeltaUp
        {
            get => elevationDeltaUp;
            set
            {
                SetProperty(ref elevationDeltaUp, value);
            }
        }
        private double? elevationDeltaDown;
        public double? ElevationDeltaDown
        {
            get => elevationDeltaDown;
            set
            {
                SetProperty(ref elevationDeltaDown, value);
            }
        }
        private double? elevationDeltaTotal;
        public double? ElevationDeltaTotal
        {
            get => elevationDeltaTotal;
            set
            {
                SetProperty(ref elevationDeltaTotal, value);
            }
        }
        /// <summary>
        /// Filenames are the date in yyyy-MM-dd followed by "-Track" and the extension. Date.Value
        /// throws when Date is null.
        /// </summary>
        public string FilenameGPX => Date.Value.ToString("yyyy-MM-dd") + "-Track.gpx";
        public string FilenameJPG => Date.Value.ToString("yyyy-MM-dd") + "-Track.jpg";
        public string FilenamePNG => Date.Value.ToString("yyyy-MM-dd") + "-Track.png";
        #endregion

        #region Sorting and Selection
        /// <summary>
        /// Orders two tracks by which one should come first when joined end to start. It returns -1
        /// when this track precedes, 1 when the other does, and 0 for the same instance or when
        /// either track has no points. Example: this ends 0.2 km from other's start, and other ends
        /// 5 km from this start, so the result is -1.
        /// </summary>
        public int CompareTo(TrackViewModel other)
        {
            if (ReferenceEquals(this, other))
            {
                return 0;
            }

            var precedingTrack = GetPrecedingTrack(this, other);

            if (precedingTrack == null)
            {
                return 0;
            }

            return ReferenceEquals(precedingTrack, this) ? -1 : 1;
        }
        /// <summary>
        /// Sorts in place by swapping only neighbours for which CompareTo is positive; pairs that
        /// compare as 0 keep their order. Each outer pass shrinks the range by one. With 4 tracks
        /// the passes compare (0,1),(1,2),(2,3), then (0,1),(1,2), then (0,1), then nothing.
        /// </summary>
        public static void DoBubbleSort(List<TrackViewModel> tracks)
        {
            for (int i = tracks.Count; i >= 1; i--)
            {
                for (int j = 0; j < i - 1; j++)
                {
                    if (tracks[j].CompareTo(tracks[j + 1]) > 0)
                    {
                        var temp = tracks[j];
                        tracks[j] = tracks[j + 1];
                        tracks[j + 1] = temp;
                    }
                }
            }
        }
        /// <summary>
        /// Only changes the items' IsSelected property and never the collection itself, so
        /// enumerating the filtered view while setting it is allowed. The BindingList overload
        /// below does the same.
        /// </summary>
        public static void ClearSelection(ObservableCollection<TrackViewModel> tracks)
        {
            foreach (var track in tracks.Where(t => t.IsSelected))
            {
                track.IsSelected = false;
            }
        }
        public static void ClearSelection(BindingList<TrackViewModel> tracks)
        {
            foreach (var track in tracks.Where(t => t.IsSelected))
            {
                track.IsSelected = false;
            }
        }
        public static void SelectTracks(List<TrackViewModel> tracks, bool isSelected = true)
        {
            foreach (var track in tracks)
            {
                track.IsSelected = isSelected;
            }
        }
        /// <summary>
        /// Compares the gap from A's end to B's start with the gap from B's end to A's start; the
        /// smaller gap decides the order, and a tie favours A. Example: A→B 0.3 and B→A 2.0 return
        /// A. Returns null when either track lacks endpoints.
        /// </summary>
        public static TrackViewModel GetPrecedingTrack(TrackViewModel trackA, TrackViewModel trackB)
        {
            if (!HasJoinableEndpoints(trackA, trackB))
            {
                return null;
            }

            double distanceAToB = trackA.EndPoint.GetDistanceFrom(trackB.StartPoint);
            double distanceBToA = trackB.EndPoint.GetDistanceFrom(trackA.StartPoint);

            return distanceAToB <= distanceBToA ? trackA : trackB;
        }
        /// <summary>
        /// Reading StartPoint and EndPoint can load points of header-only tracks. A missing
        /// endpoint is traced with both names, because the order cannot be decided then.
        /// </summary>
        private static bool HasJoinableEndpoints(TrackViewModel trackA, TrackViewModel trackB)
        {
            if (trackA == null || trackB == null)
            {
                return false;
            }

            if (trackA.StartPoint == null || trackA.EndPoint == null || trackB.StartPoint == null || trackB.EndPoint == null)
            {
                Trace.WriteLine($"TrackViewModel.HasJoinableEndpoints: '{trackA.Name}' oder '{trackB.Name}' hat keine Punkte - die Reihenfolge laesst sich nicht bestimmen.", "Error");
                return false;
            }

            return true;
        }
        /// <summary>
        /// Mirror of GetPrecedingTrack: it returns the track whose end lies farther from the
        /// other's start. On a tie it returns B, so for any pair this and GetPrecedingTrack pick
        /// different tracks.
        /// </summary>
        public static TrackViewModel GetSubsequentTrack(TrackViewModel trackA, TrackViewModel trackB)
        {
            if (!HasJoinableEndpoints(trackA, trackB))
            {
                return null;
            }

            double distanceAToB = trackA.EndPoint.GetDistanceFrom(trackB.StartPoint);
            double distanceBToA = trackB.EndPoint.GetDistanceFrom(trackA.StartPoint);

            return distanceAToB > distanceBToA ? trackA : trackB;
        }
        /// <summary>
        /// async void: the caller cannot await completion, and tracks are updated one after another
        /// in list order. UpdateIdentifier catches and traces its own exceptions.
        /// </summary>
        public static async void UpdateIdentifiers(List<TrackViewModel> tracks)
        {
            foreach (var track in tracks)
            {
                await track.UpdateIdentifier();
            }
        }
        #endregion

        #region Metrics
        /// <summary>
        /// True when the start-to-end gap is under 1 km, smaller than Distance, and Distance is
        /// more than twice the gap. Null when Distance or an endpoint is missing. Example: Distance
        /// 20 and a gap of 0.4 give true; Distance 0.5 and a gap of 0.3 give false, because 0.5 is
        /// not above 0.6.
        /// </summary>
        public bool? IsRoundtrip
        {
            get
            {
                try
                {
                    if (Distance.HasValue && StartPoint != null && EndPoint != null)
                    {
                        double distanceStartEnd = StartPoint.GetDistanceFrom(EndPoint);

                        if (distanceStartEnd < Distance && distanceStartEnd < 1) // 1 km
                        {
                            if (Distance.Value > distanceStartEnd * 2)
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                }
                catch (Exception)
                {
                }
                return null;
            }
        }
        /// <summary>
        /// Needs Distance &gt; 0 and ElevationDeltaTotal. A track counts as mountainous when the
        /// span between MaxElevation and the lowest recorded elevation exceeds 1000 and the
        /// elevation change per km exceeds 30. Example: max 2400, min 900 (span 1500), total 2000
        /// over 50 km gives 40 per km, so true. Errors such as a null MaxElevation end in null.
        /// </summary>
        public bool? IsMountainous
        {
            get
            {
                try
                {
                    if (Distance > 0)
                    {
                        if (ElevationDeltaTotal != null)
                        {
                            // Min over an empty sequence of doubles throws when no point has an
                            // elevation. The catch below then makes the result null.
                            var minElevation = TrackPoints?.Where(p => p.Elevation.HasValue).Select(p => p.Elevation.Value).Min();

                            if (minElevation != null)
                            {
                                if (MaxElevation.Value - minElevation.Value > 1000)
                                {
                                    // Distance is positive here, so the division yields a value
                                    // and the ?? default is not reached.
                                    var elevationDeltaPerKm = ElevationDeltaTotal.Value / Distance ?? default;

                                    return elevationDeltaPerKm > 30 ? true : false;
                                }
                                else
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                return null;
            }
        }
        /// <summary>
        /// Only elevations that pass IsValid() and are above 0 count, so a track recorded entirely
        /// at 0 reports no elevation data.
        /// </summary>
        public bool HasElevationData
        {
            get
            {
                if (IsHeaderOnly)
                {
                    return header != null && header.HasElevationData;
                }

                var trackPoints = TrackPoints;
                if (trackPoints != null)
                {
                    return trackPoints.Any(p => p.Elevation.HasValue && p.Elevation.Value.IsValid() && p.Elevation.Value > 0);
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Not the inverse of HasElevationData in full mode: a single point without elevation makes
        /// this true even when the other points have values.
        /// </summary>
        public bool HasMissingElevationData
        {
            get
            {
                if (IsHeaderOnly)
                {
                    return header != null && !header.HasElevationData;
                }

                var trackPoints = TrackPoints;
                if (trackPoints != null)
                {
                    return trackPoints.Any(p => !p.Elevation.HasValue);
                }
                else
                {
                    return false;
                }
            }
        }
        public bool HasSpeedData
        {
            get
            {
                if (IsHeaderOnly)
                {
                    return header != null && header.HasSpeedData;
                }

                var trackPoints = TrackPoints;
                if (trackPoints != null)
                {
                    // Same rule as for elevation: a speed must be present, pass IsValid() and be
                    // above 0.
                    return trackPoints.Any(p => p.Speed.HasValue && p.Speed.Value.IsValid() && p.Speed.Value > 0);
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// True only when elevation data, speed data and a Difficulty value are all present.
        /// </summary>
        public bool HasTrackMetrics
        {
            get
            {
                if (HasElevationData && HasSpeedData)
                {
                    return Difficulty != null;
                }
                return false;
            }
        }
        #endregion

        #region Methods
        public override string ToString()
        {
            string date = Date.HasValue ? Date.Value.ToString("dd.MM.yyyy") : "";
            return $"Track: '{Name}' {date} IsSelected={IsSelected}";
        }
        /// <summary>
        /// A loose equality test. Name, Date and point count must match, and only the first and
        /// last points' coordinates are compared with EqualsWithPrecision at 7; interior points are
        /// ignored. Tracks with fewer than 2 points never match.
        /// </summary>
        public bool EqualsTrack(TrackViewModel track)
        {
            var trackPoints = track?.TrackPoints;

            if (trackPoints == null || trackPoints.Count < 2)
            {
                return false;
            }

            var tp = TrackPoints;
            if (tp == null || tp.Count < 2)
            {
                return false;
            }

            if (Name == track.Name && Date == track.Date && tp.Count == trackPoints.Count)
            {
                if (tp.First().Longitude.EqualsWithPrecision(trackPoints.First().Longitude, 7) &&
                    tp.First().Latitude.EqualsWithPrecision(trackPoints.First().Latitude, 7) &&
                    tp.Last().Longitude.EqualsWithPrecision(trackPoints.Last().Longitude, 7) &&
                    tp.Last().Latitude.EqualsWithPrecision(trackPoints.Last().Latitude, 7))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Works on Segment.TrackPoints directly, not on the TrackPoints copy, so the removal is
        /// kept. Distance and the other metrics are not recomputed.
        /// </summary>
        public void RemoveTrackPoint(GpxTrackPoint trackPoint)
        {
            if (Segment.TrackPoints.Contains(trackPoint))
            {
                Segment.TrackPoints.Remove(trackPoint);
            }
        }
        public void RemoveTrackPoints(List<GpxTrackPoint> trackPoints)
        {
            foreach (var trackPoint in trackPoints)
            {
                RemoveTrackPoint(trackPoint);
            }
        }
        public string GetDisplayColorHex() => Color.GetHexString();
        public void SetDisplayColorHex(string colorHex) => Color = ColorHelper.FromHexString(colorHex);
        /// <summary>
        /// Recomputes DistanceFromPrevious and DistanceFromStart for every point and fills missing
        /// times by assuming 50 km/h from the previous time. The points are shared with the
        /// segment, so the changes stick. Example: two untimed points 10 km apart get times 0.2 h,
        /// or 12 minutes, apart.
        /// </summary>
        public void ValidateTrackPoints()
        {
            var trackPoints = TrackPoints;

            if (trackPoints == null || trackPoints.Count < 2)
            {
                return;
            }

            // Starts from the first point that has a time, or from the current time when none has
            // one. The first point's time is then overwritten with this value.
            var startTime = trackPoints.Any(p => p.Time.HasValue) ? trackPoints.First(p => p.Time.HasValue).Time.Value : DateTime.Now;
            double distancePrevious = 0.0;
            double currentDistance = 0.0;
            GpxTrackPoint previousPoint = trackPoints.First();
            previousPoint.DistanceFromPrevious = 0;
            previousPoint.DistanceFromStart = 0;
            previousPoint.Time = startTime;

            foreach (var trackPoint in trackPoints.SkipFirst())
            {
                distancePrevious = previousPoint.GetDistanceFrom(trackPoint);
                currentDistance += distancePrevious;
                trackPoint.DistanceFromStart = currentDistance;
                trackPoint.DistanceFromPrevious = distancePrevious;

                if (!trackPoint.Time.HasValue)
                {
                    // speed 50 km/h
                    var timeDiff = distancePrevious / 50.0;
                    startTime = startTime.AddHours(timeDiff);
                    trackPoint.Time = startTime;
                }
                else
                {
                    // A recorded time resets the running clock, so later estimated times continue
                    // from real data.
                    startTime = trackPoint.Time.Value;
                }
                previousPoint = trackPoint;
            }
        }
        /// <summary>
        /// Deep-copies the metadata, segment and track. It loads the points first, so in
        /// header-only mode a clone of a loadable track comes out fully loaded with the same GUID.
        /// Returns null if anything throws.
        /// </summary>
        public TrackViewModel Clone()
        {
            try
            {
                bool hydrated = EnsureHydrated();

                var metadata = Metadata?.Clone();
                var segment = Segment?.Clone();
                var track = Track?.Clone();

                if (track != null && segment != null)
                {
                    // The cloned track still holds its own segment copies. They are replaced by
                    // the cloned segment so the track and the new view model share one point list,
                    // as the other constructors arrange.
                    track.Segments.Clear();
                    track.Segments.Add(segment);
                }

                var newTrack = new TrackViewModel(GUID, metadata, segment, track);
                newTrack.Date = Date;
                newTrack.TopSpeed = TopSpeed;

                // When loading failed, the clone is marked as failed too and gets its own copy of
                // the header, so IsValid and the header-only answers behave the same on both
                // instances.
                if (!hydrated)
                {
                    newTrack.MarkHydrationFailed(GpxSourceFilePath, HydrationFailureMessage);
                    newTrack.header = header != null ? header.Clone() : null;
                }

                newTrack.IsSelected = IsSelected;
                newTrack.Identifier = Identifier;
                newTrack.Name = Name;
                newTrack.Description = Description;
                newTrack.Distance = Distance;
                newTrack.Duration = Duration;
                newTrack.MaxElevation = MaxElevation;
                newTrack.AverageSpeed = AverageSpeed;
                newTrack.CurvesTotal = CurvesTotal;
                newTrack.Curviness = Curviness;
                newTrack.Difficulty = Difficulty;
                newTrack.DifficultyDisplayText = DifficultyDisplayText;
                newTrack.elevationDeltaDown = ElevationDeltaDown;
                newTrack.ElevationDeltaUp = ElevationDeltaUp;
                newTrack.ElevationDeltaTotal = ElevationDeltaTotal;
                newTrack.Color = Color;
                newTrack.SortingId = SortingId;
                newTrack.GpxSourceFilePath = GpxSourceFilePath;
                newTrack.VersionNumber = VersionNumber;
                newTrack.HashTags = HashTags;

                return newTrack;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"TrackViewModel.Clone failed: {ex}", "Error");
            }
            return null;
        }
        /// <summary>
        /// Returns the bounding box of all points, or null for an empty track.
        /// </summary>
        public GpxBounds GetBounds()
        {
            var points = TrackPoints;
            if (points == null || points.Count == 0)
            {
                Trace.WriteLine($"TrackViewModel.GetBounds: '{Name}' hat keine Punkte ({GpxSourceFilePath})", "Error");
                return null;
            }

            MapPolyline polyline = new MapPolyline();
            polyline.Locations = new LocationCollection();

            foreach (var point in points)
            {
                polyline.Locations.Add(point.GetLocation());
            }

            GpxBounds bounds = new GpxBounds()
            {
                MinLatitude = polyline.Locations.Min(l => l.Latitude),
                MinLongitude = polyline.Locations.Min(l => l.Longitude),
                MaxLatitude = polyline.Locations.Max(l => l.Latitude),
                MaxLongitude = polyline.Locations.Max(l => l.Longitude),
            };
            return bounds;
        }
        /// <summary>
        /// Every point's elevation is set to null before TrackHelper runs. The points are shared
        /// with the segment, so the stored track loses its elevations at this step. Exceptions are
        /// only traced.
        /// </summary>
        internal async Task CalculateMetrics()
        {
            try
            {
                var trackPoints = TrackPoints;

                if (trackPoints != null && trackPoints.Count > 0)
                {
                    var trackHelper = new TrackHelper();

                    trackPoints.ForEach(p => p.Elevation = null);

                    await trackHelper.CalculateTrackMetricsAsync(MainViewModel.Parent, this);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"TrackViewModel.CalculateMetrics failed: {ex}", "Error");
            }
        }
        #endregion

        #region Constructors
        #region Tracks
        /// <summary>
        /// Bare constructor used by Clone. It does not add the segment to the track and sets
        /// neither Date nor Name; the caller does that.
        /// </summary>
        public TrackViewModel(string guid, GpxMetadata metadata, GpxTrackSegment segment, GpxTrack track)
        {
            GUID = guid;
            Metadata = metadata;
            this.segment = segment;
            this.track = track;
        }
        /// <summary>
        /// Builds a loaded track from parsed GPX parts. It keeps gpxSourceFilePath only for cached
        /// files, clones the track and gives it exactly the given segment, fills in a missing Date
        /// with now, resolves a name, and computes duration and metrics from the points.
        /// </summary>
        public TrackViewModel(int sortingId, DateTime? date, GpxMetadata metadata, GpxTrackSegment segment, GpxTrack track, Color color, string gpxSourceFilePath = null)
        {
            SortingId = sortingId;
            GUID = Guid.NewGuid().ToString();
            Date = date;
            Metadata = metadata;
            this.segment = segment;
            Color = color;

            if (CachedFileHelper.IsCachedFile(gpxSourceFilePath))
            {
                GpxSourceFilePath = gpxSourceFilePath;
            }

            // The passed track is cloned, and its segments are replaced by the given segment.
            this.track = track.Clone();
            this.track.Segments.Clear();
            this.track.Segments.Add(segment);

            if (Date == null)
            {
                Date = DateTime.Now.ToLocalTime();
            }

            if (!string.IsNullOrEmpty(track.Name))
            {
                Name = track.Name;
            }
            else
            {
                // No name in the GPX: try a place name for the first point. The call blocks the
                // constructor through .Result and is limited by TimeoutAfter to 5 seconds; a
                // timeout or lookup error is traced and the fallback name applies.
                if (Segment != null && Segment.TrackPoints.Count > 0)
                {
                    try
                    {
                        var firstPoint = Segment.TrackPoints.First();
                        WayPointResolver locationResolver = new WayPointResolver();
                        string locationName = locationResolver.TryFindLocationNameAsync(firstPoint.Latitude, firstPoint.Longitude).TimeoutAfter(TimeSpan.FromSeconds(5)).Result;

                        if (!string.IsNullOrEmpty(locationName))
                        {
                            // Writes the found name to the caller's GpxTrack and to Name, so the
                            // fallback check below is skipped.
                            track.Name = locationName;
                            Name = track.Name;
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine($"TrackViewModel.Constructor: Retrieving the location of the first track point failed: {ex}", "Error");
                    }
                    
                }

                // Fallback when neither the GPX nor the lookup gave a name, e.g. "Track: "
                // followed by the short date string.
                if (string.IsNullOrEmpty(track.Name))
                {
                    Name = "Track: " + Date.Value.ToShortDateString();
                }
            }
            Description = track.Description;

            // Duration is set only when both the first and the last point have a time, otherwise
            // it stays null.
            var startTime = segment.TrackPoints?.StartPoint?.Time;
            var endTime = segment.TrackPoints?.EndPoint?.Time;

            if (startTime.HasValue && endTime.HasValue)
            {
                Duration = endTime.Value - startTime.Value; // TimeSpan
            }
            else
            {
                Duration = null;
            }

            // Calculate max elevation and distance

            if (segment?.TrackPoints?.Count > 1)
            {
                // ToList copies only the list. The analysis calls below write distances and speeds
                // into the shared point objects.
                var trackPoints = segment.TrackPoints.ToList();
                // Tri-state result: true uses the recorded times, false generates artificial
                // distance and speed, and null skips all metrics.
                var areTrackpointsValid = GpxTrackPointAnalysis.ValidateTrackpoints(trackPoints);

                if (areTrackpointsValid != null)
                {
                    if (areTrackpointsValid == true)
                    {
                        GpxTrackPointAnalysis.CalculateDistanceAndSpeed(trackPoints);
                    }
                    else if (areTrackpointsValid == false)
                    {
                        GpxTrackPointAnalysis.GenerateArtificialDistanceAndSpeed(trackPoints); // trackpoints without time stamps
                    }
                    
                    Distance = trackPoints.Last().DistanceFromStart; // in km!
                    // LINQ Max over nullable values returns null when no point has an elevation,
                    // rather than throwing.
                    MaxElevation = segment.TrackPoints.Where(p => p.Elevation != null).Max(p => p.Elevation);
                    TopSpeed = GpxTrackPointAnalysis.GetTopSpeed(trackPoints);
                    AverageSpeed = GpxTrackPointAnalysis.GetAverageSpeed(trackPoints);
                }
            }
        }
        /// <summary>
        /// Merges the tracks of a CurrentTrackViewModel into one new track and segment. Points are
        /// appended in the order of GetSortedTracks, and tracks without points are skipped.
        /// Distance, speeds and Duration come from currentTrack, descriptions are joined one per
        /// line, and hashtags are normalised.
        /// </summary>
        public TrackViewModel(int sortingId, CurrentTrackViewModel currentTrack, Color color)
        {
            SortingId = sortingId;
            GUID = Guid.NewGuid().ToString();
            // Named after the first sub-track that has a name, with ":M" appended; "Merged Tracks"
            // when none has one.
            var tvm = currentTrack.TrackViewModels.FirstOrDefault(t => !string.IsNullOrEmpty(t.Name));

            if (tvm?.Name == null)
            {
                Name = "Merged Tracks";
            }
            else
            {
                var name = tvm.Name;
                Name = name + ":M";
            }
            Color = color;
            track = new GpxTrack();
            segment = new GpxTrackSegment();
            track.Segments.Add(segment);
            var tracks = currentTrack.GetSortedTracks();
            if (tracks != null && tracks.Any())
            {
                foreach (var t in tracks)
                {
                    var trackPoints = t.TrackPoints;
                    if (trackPoints == null || trackPoints.Count == 0)
                    {
                        Trace.WriteLine($"TrackViewModel: '{t.Name}' hat keinen einzigen Punkt und wird beim Zusammenfuegen uebersprungen: {t.GpxSourceFilePath}", "Error");
                        continue;
                    }
                    Segment.TrackPoints.AddRange(trackPoints);
                }
            }
            // Takes the date of the first entry in TrackViewModels, not of the sorted list.
            // First() throws when that list is empty.
            Date = currentTrack.TrackViewModels.First().Date;
            Duration = currentTrack.Duration; // TimeSpan
            
            Distance = GpxPointHelper.GetTotalDistance(currentTrack.TrackPoints); // in km!
            MaxElevation = Segment.TrackPoints.Where(p => p.Elevation != null).Max(p => p.Elevation);
            TopSpeed = GpxTrackPointAnalysis.GetTopSpeed(currentTrack.TrackPoints);
            AverageSpeed = GpxTrackPointAnalysis.GetAverageSpeed(currentTrack.TrackPoints);

            foreach (var t in currentTrack.TrackViewModels.Where(t => !string.IsNullOrEmpty(t.Description)))
            {
                Description += t.Description + Environment.NewLine;
            }

            // HashTags
            if (!string.IsNullOrEmpty(currentTrack.HashTags))
            {
                // Parsing and rebuilding removes the differences in format between the sub-tracks'
                // hashtag strings.
                var hashTags = currentTrack.HashTags.ParseHashTags();

                if (hashTags != null && hashTags.Any())
                {
                    HashTags = hashTags.GetHashTagsString();
                }
            }            

            // Points are re-sorted by time only when the sorted tracks have strictly increasing
            // dates and every merged point has a time. Otherwise the order from joining the
            // endpoints stays.
            if (EnsureTimestampIntegrity(tracks))
            {
                if (!Segment.TrackPoints.Any(p => !p.Time.HasValue))
                {
                    var sorted = Segment.TrackPoints.OrderBy(p => p.Time.Value).ToList();
                    Segment.TrackPoints.Clear();
                    Segment.TrackPoints.AddRange(sorted);
                }
            }
        }
        /// <summary>
        /// Name, Description and HashTags changes set IsDirty before the base notification for the
        /// changed property is raised. IsDirty's own notification is excluded from this check.
        /// </summary>
        public override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (propertyName != nameof(IsDirty) && !string.IsNullOrEmpty(propertyName))
            {
                if (propertyName == nameof(Name) || propertyName == nameof(Description) || propertyName == nameof(HashTags))
                {
                    IsDirty = true;
                }
            }

            base.OnPropertyChanged(propertyName);
        }
        /// <summary>
        /// True only when every track has a Date and each later track is dated strictly after the
        /// first and after its predecessor. Three tracks dated one day apart pass; two tracks with
        /// the same Date fail. Date includes the time of day, so two tracks on one day can still
        /// pass.
        /// </summary>
        private bool EnsureTimestampIntegrity(List<TrackViewModel> sortedTracks)
        {
            if (sortedTracks.IsNullOrEmpty() || sortedTracks.Any(t => !t.Date.HasValue))
            {
                return false;
            }

            var minDate = sortedTracks.FirstOrDefault()?.Date;
            var maxDate = sortedTracks.LastOrDefault()?.Date;
            var previousDate = minDate;

            if (minDate != null && maxDate != null)
            {
                foreach (var track in sortedTracks.SkipFirst()) // for calculating or reviewing metrics the order must be valid
                {
                    // Each following track must be dated after the first and after the track before
                    // it.
                    if (track.Date <= minDate || previousDate >= track.Date || previousDate >= maxDate)
                    {
                        return false;
                    }
                    previousDate = track.Date;
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion

        #region Quick Route
        /// <summary>
        /// Empty track with one segment, dated now and given palette colour 0. The quick-route
        /// constructors chain to it.
        /// </summary>
        public TrackViewModel()
        {
            GUID = Guid.NewGuid().ToString();
            track = new GpxTrack();
            segment = new GpxTrackSegment();
            track.Segments.Add(segment);
            Date = DateTime.Now;
            Color = ColorHelper.GetColor(0);
        }
        public TrackViewModel(List<MapPolyline> polylines) : this()
        {
            Name = "QuickRoute"; // must use the prefix "QuickRoute" for identification

            // All polylines are flattened in order into one segment. Each point gets only latitude
            // and longitude, with no time or elevation.
            var locations = polylines.SelectMany(l => l.Locations).ToList();
            if (locations.Any())
            {
                foreach (var location in locations)
                {
                    var trackPoint = new GpxTrackPoint()
                    {
                        Latitude = location.Latitude,
                        Longitude = location.Longitude,
                    };
                    Segment.TrackPoints.Add(trackPoint);
                }
            }
        }
        /// <summary>
        /// Copies the points of every segment into the single segment. The point objects are shared
        /// with the source track, not copied. Description and hashtags are not taken over.
        /// </summary>
        public TrackViewModel(GpxTrack track) : this()
        {
            Name = track.Name;
            foreach (var segment in track.Segments)
            {
                foreach (var trackPoint in segment.TrackPoints)
                {
                    Segment.TrackPoints.Add(trackPoint);
                }
            }
        }
        #endregion

        #region Lazy loading (header-only mode)

        /// <summary>
        /// Copy of the header this instance was built from. It answers the header-only queries and
        /// is the baseline that IsHeaderModified compares against.
        /// </summary>
        private LastLoadedGpxFile header;
        /// <summary>
        /// Created on first use by Hydration when no constructor has set it; the header constructor
        /// and MarkHydrationFailed replace it.
        /// </summary>
        private GpxHydrationState hydration;

        /// <summary>
        /// Die Meta-Daten dieses Tracks (nur im Kopf-Modus gefuellt).
        /// </summary>
        public LastLoadedGpxFile Header => header;

        /// <summary>
        /// Der Ladezustand (Kopf-/Voll-Modus, Nachladen, Fehler) dieser Instanz.
        /// </summary>
        private GpxHydrationState Hydration => hydration ?? (hydration = new GpxHydrationState());

        /// <summary>
        /// True wenn dieser Track noch im Kopf-Modus ist (Liste/Kacheln werden daraus gerendert).
        /// </summary>
        public bool IsHeaderOnly => Hydration.IsHeaderOnly;

        /// <summary>
        /// True wenn die vollen Track-Punkte im Speicher liegen.
        /// </summary>
        public bool IsHydrated => Hydration.IsHydrated;

        /// <summary>
        /// True wenn ein Nachladeversuch gescheitert ist.
        /// </summary>
        public bool HasHydrationFailed => Hydration.HasFailed;

        /// <summary>
        /// Die Fehlermeldung des letzten Nachladeversuchs.
        /// </summary>
        public string HydrationFailureMessage => Hydration.FailureMessage;

        /// <summary>
        /// Kopf-Modus Konstruktor: die vollen Punkte werden erst beim Anzeigen bzw. bei Operationen aus der
        /// GPX-Datei nachgeladen.
        /// </summary>
        public TrackViewModel(LastLoadedGpxFile headerInfo)
        {
            // A header is required, since every value below is read from it.
            if (headerInfo == null)
            {
                throw new ArgumentNullException(nameof(headerInfo));
            }

            // Cloned so that MarkHeaderBaseline can update the stored header without changing the
            // caller's object.
            header = headerInfo.Clone();

            GUID = string.IsNullOrEmpty(headerInfo.Guid) ? Guid.NewGuid().ToString() : headerInfo.Guid;
            Identifier = headerInfo.Identifier;
            GpxSourceFilePath = headerInfo.Filename;
            SortingId = headerInfo.SortingId;

            // The empty track gets name, description and hashtags from the header, so HashTags
            // works before loading. HydrateCore later fills this same segment.
            this.track = new GpxTrack();
            this.track.Name = headerInfo.Name;
            this.track.Description = headerInfo.Description;
            this.track.HashTags = headerInfo.HashTags;
            this.segment = new GpxTrackSegment();
            this.track.Segments.Add(this.segment);

            // The header carries no metadata, so defaults are used.
            Metadata = CreateDefaultMetadata();

            Name = headerInfo.Name;
            Description = headerInfo.Description;
            Date = headerInfo.Date.HasValue ? headerInfo.Date : DateTime.Now.ToLocalTime();

            Duration = headerInfo.Duration;
            Distance = headerInfo.Distance;
            MaxElevation = headerInfo.MaxElevation;
            TopSpeed = headerInfo.TopSpeed;
            AverageSpeed = headerInfo.AverageSpeed;
            CurvesTotal = headerInfo.CurvesTotal;
            Curviness = headerInfo.Curviness;
            // The header stores difficulty as an int, and WriteHeaderTo writes it back the same
            // way.
            Difficulty = headerInfo.Difficulty.HasValue ? (DifficultyEnum)headerInfo.Difficulty.Value : null;
            DifficultyDisplayText = headerInfo.DifficultyDisplayText;
            ElevationDeltaUp = headerInfo.ElevationDeltaUp;
            ElevationDeltaDown = headerInfo.ElevationDeltaDown;
            ElevationDeltaTotal = headerInfo.ElevationDeltaTotal;

            // A stored hex colour wins; otherwise the palette colour for SortingId is used, as in
            // RefreshColors.
            if (!string.IsNullOrEmpty(headerInfo.ColorHex))
            {
                Color = ColorHelper.FromHexString(headerInfo.ColorHex);
            }
            else
            {
                Color = ColorHelper.GetColor(headerInfo.SortingId);
            }

            // Set after the header values: the state gets the file name and HydrateCore as the
            // callback that loads the points later.
            hydration = new GpxHydrationState(headerInfo.Filename, HydrateCore);
            // Assigning Name and Description above can mark the instance dirty, so it starts clean
            // and matches the header.
            IsDirty = false;
        }

        private static GpxMetadata CreateDefaultMetadata()
        {
            GpxMetadata metadata = new GpxMetadata();
            metadata.Link = new GpxLink();
            metadata.Link.Text = "www.gpsroutes.example";
            metadata.Link.Href = "https://www.gpsroutes.example";
            metadata.Copyright = new GpxCopyright();
            metadata.Copyright.Author = "Jonas Beispiel";
            metadata.Copyright.Year = DateTime.Today.Year;
            return metadata;
        }

        /// <summary>
        /// Setzt den Fehlerzustand zurueck, so dass der naechste Zugriff einen neuen Nachladeversuch startet.
        /// </summary>
        public void RetryHydration()
        {
            // Only clears the failure; the next EnsureHydrated call then tries loading again.
            Hydration.ResetFailure();
        }

        /// <summary>
        /// Stellt sicher, dass die vollen Track-Punkte im Speicher liegen (lazy load). Gibt false zurueck,
        /// wenn kein Track-Body geladen werden konnte.
        /// </summary>
        public bool EnsureHydrated() => Hydration.Ensure();

        /// <summary>
        /// Markiert einen Fehlschlag des Nachladens.
        /// </summary>
        internal void MarkHydrationFailed(string filename, string message)
        {
            // Replaces the whole state, so the instance no longer loads on its own until
            // RetryHydration.
            hydration = GpxHydrationState.CreateFailed(filename, message);
        }

        /// <summary>
        /// Lädt den Track-Body aus der GPX-Datei und ersetzt die Punkte des Kopf-Tracks durch die
        /// geladenen.
        /// </summary>
        private bool HydrateCore()
        {
            // Reads the track at header.IndexInFile, or 0 without a header, from
            // GpxSourceFilePath; Name is passed along. An empty result fails the load.
            var read = LazyGpxLoader.ReadTrack(GpxSourceFilePath, header != null ? header.IndexInFile : 0, Name);

            if (read?.Segment == null || read.Segment.TrackPoints.Count == 0)
            {
                Trace.WriteLine($"TrackViewModel.HydrateCore: '{Name}' konnte nicht nachgeladen werden: {GpxSourceFilePath}", "Error");
                return false;
            }

            // The points are replaced inside the existing segment object, so track.Segments still
            // refers to the same list.
            segment.TrackPoints.Clear();
            segment.TrackPoints.AddRange(read.Segment.TrackPoints);

            // Comment and DisplayColorHex are taken from the file. Name, description and hashtags
            // stay as they are, so edits made before loading are kept.
            if (read.Track != null && track != null)
            {
                track.Comment = read.Track.Comment;
                track.DisplayColorHex = read.Track.DisplayColorHex;
            }

            // Dauer, Entfernungen und Geschwindigkeiten aus den Punkten nachrechnen.
            try
            {
                // A metrics error is traced but still counts as a successful load, because the
                // points are already in place.
                RecalculateMetricsFromPoints();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"TrackViewModel.HydrateCore: Metriken fuer '{Name}' konnten nicht berechnet werden: {ex}", "Error");
            }

            // These derived properties switch from header answers to point answers, so bound views
            // are told to read them again.
            OnPropertyChanged(nameof(IsValid));
            OnPropertyChanged(nameof(HasElevationData));
            OnPropertyChanged(nameof(HasMissingElevationData));
            OnPropertyChanged(nameof(HasSpeedData));
            OnPropertyChanged(nameof(HasTrackMetrics));
            return true;
        }

        /// <summary>
        /// Rechnet Dauer, Distanzen und Geschwindigkeiten aus den (nachgeladenen) Punkten nach.
        /// </summary>
        private void RecalculateMetricsFromPoints()
        {
            // Same rules as the full-data constructor. With 0 or 1 points, or when
            // ValidateTrackpoints returns null, the header's metrics are kept.
            var trackPoints = segment.TrackPoints.ToList();

            if (trackPoints.Count <= 1)
            {
                return;
            }

            var startTime = trackPoints.First().Time;
            var endTime = trackPoints.Last().Time;
            // The header's Duration stays when either end has no time.
            Duration = startTime.HasValue && endTime.HasValue ? endTime.Value - startTime.Value : Duration;

            bool? areTrackpointsValid = GpxTrackPointAnalysis.ValidateTrackpoints(trackPoints);

            if (areTrackpointsValid == null)
            {
                return;
            }

            if (areTrackpointsValid == true)
            {
                GpxTrackPointAnalysis.CalculateDistanceAndSpeed(trackPoints);
            }
            else
            {
                GpxTrackPointAnalysis.GenerateArtificialDistanceAndSpeed(trackPoints); // Punkte ohne Zeitstempel
            }

            Distance = trackPoints.Last().DistanceFromStart; // in km
            MaxElevation = segment.TrackPoints.Where(p => p.Elevation != null).Max(p => p.Elevation);
            TopSpeed = GpxTrackPointAnalysis.GetTopSpeed(trackPoints);
            AverageSpeed = GpxTrackPointAnalysis.GetAverageSpeed(trackPoints);

            OnPropertyChanged(nameof(Distance));
            OnPropertyChanged(nameof(Duration));
            OnPropertyChanged(nameof(MaxElevation));
            OnPropertyChanged(nameof(TopSpeed));
            OnPropertyChanged(nameof(AverageSpeed));
        }

        /// <summary>
        /// Gibt true zurueck wenn eine kopf-relevante Eigenschaft nach dem Laden/Speichern geaendert wurde.
        /// </summary>
        public bool IsHeaderModified
        {
            // True when there is no header, when IsDirty is set, or when name, description or
            // hashtags differ by ordinal comparison, or the colour hex differs ignoring case.
            get
            {
                if (header == null)
                {
                    return true;
                }

                return IsDirty
                    || !string.Equals(header.Name, Name, StringComparison.Ordinal)
                    || !string.Equals(header.Description, Description, StringComparison.Ordinal)
                    || !string.Equals(header.HashTags, HashTags, StringComparison.Ordinal)
                    || !string.Equals(header.ColorHex, Color.GetHexString(), StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Setzt die Vergleichsbasis fuer "Header modifiziert" auf den aktuellen Stand.
        /// </summary>
        internal void MarkHeaderBaseline()
        {
            // Copies the current values into the stored header and clears IsDirty, so
            // IsHeaderModified is false until the next edit.
            if (header == null)
            {
                return;
            }

            header.Name = Name;
            header.Description = Description;
            header.HashTags = HashTags;
            header.ColorHex = Color.GetHexString();
            IsDirty = false;
        }

        /// <summary>
        /// Schreibt den Kopf dieses Tracks (Metadaten + Metriken) in einen Kopf-Eintrag - sowohl im Voll-
        /// als auch im Kopf-Modus.
        /// </summary>
        internal void WriteHeaderTo(LastLoadedGpxFile target)
        {
            // Fills a header record from this track. In full mode the identifier is computed first
            // and the point count, data flags and bounds come from the points. In header-only mode
            // those come from the existing header, so no load is needed.
            if (target == null)
            {
                return;
            }

            if (!IsHeaderOnly)
            {
                // Identifier ohne Netzwerk aus den Punkten berechnen (siehe TryUpdateIdentifierWithoutNetwork).
                TryUpdateIdentifierWithoutNetwork();
            }

            // Header format version 1 is written for every record.
            target.HeaderVersion = 1;
            target.Type = GpxItemType.Track;
            target.Guid = GUID;
            target.Identifier = Identifier;
            target.Name = Name;
            target.Description = Description;
            target.HashTags = HashTags;
            target.Filename = GpxSourceFilePath;
            target.IsSelected = IsSelected;
            target.SortingId = SortingId;
            target.ColorHex = Color.GetHexString();
            // The position of the track within its GPX file is kept so that a later load reads the
            // right track.
            target.IndexInFile = header != null ? header.IndexInFile : 0;

            target.Date = Date;
            target.Duration = Duration;
            target.Distance = Distance;
            target.MaxElevation = MaxElevation;
            target.TopSpeed = TopSpeed;
            target.AverageSpeed = AverageSpeed;
            target.CurvesTotal = CurvesTotal;
            target.Curviness = Curviness;
            target.Difficulty = Difficulty.HasValue ? (int)Difficulty.Value : null;
            target.DifficultyDisplayText = DifficultyDisplayText;
            target.ElevationDeltaUp = ElevationDeltaUp;
            target.ElevationDeltaDown = ElevationDeltaDown;
            target.ElevationDeltaTotal = ElevationDeltaTotal;

            if (IsHeaderOnly)
            {
                // Punkte noch nicht im Speicher - die technischen Angaben aus dem vorhandenen Kopf uebernehmen,
                // damit sie beim Schreiben nicht verloren gehen.
                if (header != null)
                {
                    target.PointCount = header.PointCount;
                    target.HasElevationData = header.HasElevationData;
                    target.HasSpeedData = header.HasSpeedData;
                    target.MinLatitude = header.MinLatitude;
                    target.MinLongitude = header.MinLongitude;
                    target.MaxLatitude = header.MaxLatitude;
                    target.MaxLongitude = header.MaxLongitude;
                }
                return;
            }

            // The field is used here; the track is already loaded at this point.
            var trackPoints = segment?.TrackPoints;

            target.PointCount = trackPoints != null ? trackPoints.Count : 0;
            target.HasElevationData = HasElevationData;
            target.HasSpeedData = HasSpeedData;

            // Bounds are written only when there are points, so an empty track leaves the target's
            // bounds as they were.
            if (trackPoints != null && trackPoints.Count > 0)
            {
                target.MinLatitude = trackPoints.Min(p => p.Latitude);
                target.MinLongitude = trackPoints.Min(p => p.Longitude);
                target.MaxLatitude = trackPoints.Max(p => p.Latitude);
                target.MaxLongitude = trackPoints.Max(p => p.Longitude);
            }
        }

        /// <summary>
        /// Erzeugt aus einem Kopf-Modus-Track einen neuen Kopf-Modus-Track, ohne Track-Punkte zu kopieren.
        /// Im Voll-Modus wird null zurueckgegeben.
        /// </summary>
        internal TrackViewModel CloneAsShell()
        {
            // Copies a header-only track by writing its header into a new record and building a
            // new instance from it. No points are read or copied. Returns null for loaded tracks
            // and on error.
            try
            {
                if (!IsHeaderOnly)
                {
                    return null;
                }

                LastLoadedGpxFile newHeader = new LastLoadedGpxFile();
                WriteHeaderTo(newHeader);

                TrackViewModel newShell = new TrackViewModel(newHeader);
                newShell.VersionNumber = VersionNumber;

                return newShell;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"TrackViewModel.CloneAsShell failed: {ex}", "Error");
            }
            return null;
        }

        /// <summary>
        /// Prueft ob ein Punkt innerhalb der Grenzen eines Kopf-Modus-Tracks liegt. Liegt der Punkt deutlich
        /// ausserhalb, muss der Track nicht erst vollstaendig geladen werden (Speicher-/Rechenzeitersparnis).
        /// </summary>
        /// <returns>Gibt true zurueck, wenn der Track (nach dem Laden) den Punkt enthalten koennte oder wenn
        /// die Grenzen nach wie vor unbekannt sind (im Zweifel also "ja").</returns>
        public bool IsWithinHeaderBounds(double latitude, double longitude, double tolerance)
        {
            // A loaded track or unknown bounds return true. Otherwise the header box is widened by
            // tolerance on every side. Example: latitude bounds 47.0 to 47.5 with tolerance 0.01
            // accept 47.505 and reject 47.52.
            if (!IsHeaderOnly)
            {
                return true;
            }

            if (header == null || header.MinLatitude == null || header.MinLongitude == null || header.MaxLatitude == null || header.MaxLongitude == null)
            {
                return true;
            }

            return latitude >= header.MinLatitude.Value - tolerance
                && latitude <= header.MaxLatitude.Value + tolerance
                && longitude >= header.MinLongitude.Value - tolerance
                && longitude <= header.MaxLongitude.Value + tolerance;
        }

        #endregion

        #region TrackPoints

        /// <summary>
        /// Removes all GPX extensions, times and elevations from the track points and rounds their coordinates to 6 decimals
        /// </summary>
        internal void RemoveGpxExtensions()
        {
            try
            {
                // The list is a copy, but the point objects are the segment's, so these changes
                // affect the track. Distance and the other metrics are not recomputed.
                var trackPoints = this.TrackPoints;

                if (trackPoints != null)
                {
                    foreach (var trackPoint in trackPoints)
                    {
                        trackPoint.Bearing = null;
                        trackPoint.Speed = null;
                        trackPoint.SpeedLimit = null;
                        trackPoint.TruckSpeedLimit = null;
                        trackPoint.Time = null;
                        trackPoint.Elevation = null;
                        trackPoint.Source = null;
                        // Math.Round to 6 decimals, e.g. 47.1234567 becomes 47.123457.
                        trackPoint.Latitude = Math.Round(trackPoint.Latitude, 6);
                        trackPoint.Longitude = Math.Round(trackPoint.Longitude, 6);
                        trackPoint.PauseInMinutes = null;
                        trackPoint.IsSnappedToRoad = null;
                        trackPoint.PoiGuid = null;
                        trackPoint.IsAllanexRoutePoint = null;
                        trackPoint.IsRefinedRoutePoint = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"TrackViewModel.RemoveGpxExtensions failed: {ex}", "Error");
            }
        }

        #endregion
        #endregion
    }
}
