/*
 * Presents one or more selected TrackViewModel objects as a single track. The constructors pass
 * the selected tracks to CreateCurrentTrackViewModelCore, which loads each one through
 * EnsureHydrated and merges the loaded segments into one GpxTrack. That method also sets the name,
 * the default file name and the copied metrics. Most other members read from that merged Track,
 * from the lazily flattened TrackPoints list, or from the source tracks' own figures through
 * MetricSource. The caches for points, breaks, distance and speeds stay filled until something
 * clears them, so Reverse and UpdateTrackPoints, which edit segments in place, reset trackPoints
 * and breaks afterwards. Name and Description edits are written back to every selected source
 * track, and the class also serves as an IInfoProvider that reports the first point's position.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using DorsaTia.CustomControls;
using DorsaTia.Contracts;
using DorsaTia.Helpers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Extensions;
using DorsaTia.Services;
using System.Windows.Input;
using WpfMessageBoxButton = System.Windows.MessageBoxButton;
using WpfMessageBoxImage = System.Windows.MessageBoxImage;
using BingMapsRESTToolkit;
using DorsaTia.Properties;


namespace DorsaTia.ViewModels
{
    /// <summary>
    /// Merged view over the selected tracks, also exposed through IInfoProvider as an entry of type
    /// "Track" with an empty category.
    /// </summary>
    public class CurrentTrackViewModel : ViewModelBase, IInfoProvider
    {
        private string name;
        private string description;
        /// <summary>
        /// Cache for Breaks. Null means it is recomputed from TrackPoints on the next read, which
        /// is why Reverse and UpdateTrackPoints set it back to null.
        /// </summary>
        private List<GpxTrackPointBreak> breaks;
        /// <summary>
        /// Cache for the flattened point list of all merged segments, built on the first read of
        /// TrackPoints.
        /// </summary>
        private List<GpxTrackPoint> trackPoints;

        /// <summary>
        /// Aggregates taken from MetricSource and stored before the ToMiles conversion, so the
        /// conversion runs on every read. Null means not yet computed.
        /// </summary>
        private double? distance;
        private double? averageSpeed;
        private double? maximumSpeed;

        /// <summary>
        /// Backing fields for values copied from one selected track in
        /// CreateCurrentTrackViewModelCore. When several tracks are selected they keep their
        /// defaults.
        /// </summary>
        private double? maxElevation;
        private double? topSpeed;
        private double? curvesTotal;
        private double? curviness;
        private DifficultyEnum? difficulty;
        private int kakimeterLevel;
        private string difficultyDisplayText;
        private double? elevationDeltaUp;
        private double? elevationDeltaDown;
        private double? elevationDeltaTotal;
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
        /// Position values come from the first point of the flattened TrackPoints list, which for
        /// merged tracks is the start of the first loaded segment. All three are null when there
        /// are no points.
        /// </summary>
        double? IInfoProvider.Latitude => TrackPoints.FirstOrDefault()?.Latitude;
        double? IInfoProvider.Longitude => TrackPoints.FirstOrDefault()?.Longitude;
        double? IInfoProvider.Elevation => TrackPoints.FirstOrDefault()?.Elevation;
        string IInfoProvider.Attachment => null;
        string IInfoProvider.ExifInfo => null;
        string IInfoProvider.HashTags => HashTags;

        public string GUID { get; private set; }

        public string DefaultName { get; private set; }

        public GpxMetadata Metadata { get; private set; }

        public bool IsClipped { get; private set; }

        /// <summary>
        /// Maps each merged segment to its source track's color. Only loaded tracks are added, and
        /// GetSegmentColor reads it.
        /// </summary>
        private Dictionary<GpxTrackSegment, Color> SegmentColors { get; set; }

        /// <summary>
        /// The tracks given to CreateCurrentTrackViewModelCore. With the list constructor, these
        /// are only the tracks marked IsSelected at construction time.
        /// </summary>
        public List<TrackViewModel> TrackViewModels { get; private set; }

        /// <summary>
        /// The subset of TrackViewModels whose EnsureHydrated call succeeded. Only these contribute
        /// segments to Track.
        /// </summary>
        public List<TrackViewModel> LoadedTrackViewModels { get; private set; }

        /// <summary>
        /// Gibt an, ob mindestens einer der ausgewaehlten Tracks nicht geladen werden konnte (weil die Quelldatei fehlte oder
        /// die Hydrierung scheiterte) und deshalb nicht in den gemergten <see cref="Track"/> gewandert ist.
        /// </summary>
        public bool HasIncompleteSelection
        {
            get
            {
                // When the core method never ran (null constructor argument), nothing counts as
                // missing.
                if (TrackViewModels == null || LoadedTrackViewModels == null)
                {
                    return false;
                }

                // Compares the loaded count with the number of tracks selected now. For example, 3
                // selected and 2 loaded gives 2 < 3, so the result is true.
                return LoadedTrackViewModels.Count < TrackViewModels.Count(t => t.IsSelected);
            }
        }

        /// <summary>
        /// Name des ersten ausgewaehlten, aber nicht geladenen Tracks.
        /// </summary>
        public string FirstUnloadableTrackName
        {
            get
            {
                if (TrackViewModels == null)
                {
                    return null;
                }

                // Takes the first selected track, in TrackViewModels order, that is absent from
                // the loaded list. The result is null when every selected track was loaded.
                TrackViewModel missing = TrackViewModels.FirstOrDefault(t => t != null && t.IsSelected
                                                                              && (LoadedTrackViewModels == null || !LoadedTrackViewModels.Contains(t)));
                return missing?.Name;
            }
        }

        /// <summary>
        /// Quelle fuer die Metrik-Aggregation: die geladenen Tracks, falls vorhanden, sonst alle Tracks.
        /// </summary>
        private List<TrackViewModel> MetricSource
        {
            get
            {
                // Falls back to TrackViewModels when nothing loaded, so the metric getters still
                // find source tracks even though Track then has no segments.
                return LoadedTrackViewModels != null && LoadedTrackViewModels.Count > 0
                    ? LoadedTrackViewModels
                    : TrackViewModels;
            }
        }

        public string HashTags
        {
            get
            {
                // Each tag string gets a trailing space so the strings can be joined, and Distinct
                // drops only identical whole strings. Tags "#a #b" and "#a" give "#a #b #a", while
                // "#a" twice gives "#a".
                string[] source = this.TrackViewModels.Select(t => t.HashTags + " ").Distinct().ToArray();
                return string.Join("", source)?.Trim();
            }
        }

        public GpxTrack Track { get; private set; }

        /// <summary>
        /// Read once from the application settings in either constructor. A later settings change
        /// does not affect an existing instance.
        /// </summary>
        public GpxDistanceUnit DistanceUnit { get; }
        /// <summary>
        /// GUIDs of every track passed to the core method, including tracks that fail to load.
        /// </summary>
        public List<string> TrackGuids { get; private set; }

        public CurrentTrackViewModel(TrackViewModel trackViewModel)
        {
            DistanceUnit = (GpxDistanceUnit)Properties.Settings.Default.CurrentDistanceUnit;
            if (trackViewModel != null)
            {
                // The track is marked selected because the merge loop and most properties consider
                // only selected tracks.
                trackViewModel.IsSelected = true;
                this.CreateCurrentTrackViewModelCore(new List<TrackViewModel>() { trackViewModel });
            }
        }

        public CurrentTrackViewModel(List<TrackViewModel> trackViewModels)
        {
            DistanceUnit = (GpxDistanceUnit)Properties.Settings.Default.CurrentDistanceUnit;
            if (trackViewModels != null)
            {
                // Only tracks selected at this moment are kept. Unselected ones never become part
                // of this instance.
                this.CreateCurrentTrackViewModelCore(trackViewModels.Where(t => t.IsSelected).ToList());
            }
        }

        /// <summary>
        /// The order of steps matters: segments must be merged into Track before the naming step,
        /// because Start and End read Track through IsValid and IsMultipleTrack.
        /// ClipTrackPointsTo50Percent runs this again, which is why it assigns a fresh GUID and
        /// fresh lists on every call.
        /// </summary>
        private void CreateCurrentTrackViewModelCore(List<TrackViewModel> trackViewModels)
        {
            // Initialize
            this.GUID = System.Guid.NewGuid().ToString();

            this.TrackViewModels = trackViewModels;
            // Der Merge darf ausschliesslich aus den tatsaechlich geladenen (hydrierten) Tracks gebaut werden.
            this.LoadedTrackViewModels = new List<TrackViewModel>();
            // With no tracks, Track, Metadata, TrackGuids and SegmentColors stay unset, and every
            // Track-based property then treats the instance as invalid.
            if (this.TrackViewModels == null || this.TrackViewModels.Count == 0)
            {
                return;
            }

            this.TrackGuids = new List<string>(this.TrackViewModels.Select(t => t.GUID).ToList());
            // Metadata always comes from the first track in the list, whether or not that track
            // loads.
            this.Metadata = this.TrackViewModels.First().Metadata;
            this.SegmentColors = new Dictionary<GpxTrackSegment, Color>();
            this.Track = new GpxTrack();
            foreach (TrackViewModel track in this.TrackViewModels.Where(t => t.IsSelected))
            {
                // A track that fails to hydrate is left out of Track and LoadedTrackViewModels but
                // stays in TrackViewModels, which is what HasIncompleteSelection and
                // FirstUnloadableTrackName detect.
                if (!track.EnsureHydrated())
                {
                    // Fehlt die Quelldatei oder ist sie leer, wird der Track uebersprungen.
                    Trace.WriteLine($"CreateCurrentTrackViewModelCore: '{track.Name}' wird uebersprungen - die Quelldatei liess sich nicht nachladen: {track.GpxSourceFilePath}", "Error");
                    continue;
                }

                this.LoadedTrackViewModels.Add(track);
                // Dictionary.Add throws if the same segment object arrives twice, so each loaded
                // track must own a distinct Segment.
                this.SegmentColors.Add(track.Segment, track.Color);
                this.Track.Segments.Add(track.Segment);
            }

            // The branch counts selected tracks, not loaded ones. A single selected track that
            // failed to load still takes this path and copies its name and metrics.
            if (this.TrackViewModels?.Count(t => t.IsSelected) == 1)
            {
                var track = this.TrackViewModels.First(t => t.IsSelected);
                // Assigning through the properties rather than the fields means that, if
                // SetProperty raises a notification, the OnPropertyChanged override writes the
                // same value back to the selected track.
                this.Name = track.Name;
                this.Description = track.Description;
                if (track.TrackPoints != null)
                {
                    // For a single track with timestamps, the default name is "Track-" plus the
                    // cleaned Name. Without a Name it uses the Start date, and today's date as a
                    // last resort. A track with no timestamps, or no point list, always gets
                    // today's date.
                    if (track.TrackPoints.Any(p => p.Time.HasValue))
                    {
                        if (!string.IsNullOrEmpty(Name))
                        {
                            this.DefaultName = "Track-" + FilenameHelper.RemoveInvalidCharactersFromFilename(Name);
                        }
                        else if (Start.HasValue)
                        {
                            // Track CreationDate
                            this.DefaultName = string.Format("Track-{0:yyyy-MM-dd}", Start);
                        }
                        else
                        {
                            // Fallback - aktuelles Datum
                            this.DefaultName = string.Format("Track-{0:yyyy-MM-dd}", DateTime.Today);
                        }
                    }
                    else
                    {
                        this.DefaultName = string.Format("Track-{0:yyyy-MM-dd}", DateTime.Today);
                    }
                }
                else
                {
                    this.DefaultName = string.Format("Track-{0:yyyy-MM-dd}", DateTime.Today);
                }

                this.TopSpeed = track.TopSpeed;
                this.CurvesTotal = track.CurvesTotal;
                this.Curviness = track.Curviness;
                this.Difficulty = track.Difficulty;
                // Casting the enum gives the numeric level. No difficulty gives 0.
                this.KakimeterLevel = track.Difficulty.HasValue ? (int)track.Difficulty : 0;
                this.DifficultyDisplayText = track.DifficultyDisplayText;
                this.MaxElevation = track.MaxElevation;
                this.ElevationDeltaUp = track.ElevationDeltaUp;
                this.ElevationDeltaDown = track.ElevationDeltaDown;
                this.ElevationDeltaTotal = track.ElevationDeltaTotal;
            }
            else if (this.TrackViewModels?.Count(t => t.IsSelected) > 1)
            {
                // With several tracks, Start and End are the earliest and latest timestamps over
                // all merged points. The name is "<date>-Track" for one day and
                // "<start>-<end>-Track" otherwise. If either value is missing, DefaultName is not
                // set here.
                if (Start.HasValue && End.HasValue)
                {
                    // Tracks wurden am selben Tag aufgezeichnet
                    if (Start.Value.Date == End.Value.Date)
                    {
                        // Tracks CreationDate-Track
                        DefaultName = string.Format("{0:yyyy-MM-dd}-Track", Start);
                    }
                    else
                    {
                        // Tracks CreationDates-Track
                        DefaultName = string.Format("{0:yyyy-MM-dd}-{1:yyyy-MM-dd}-Track", Start, End);
                    }
                }
            }
            else
            {
                // Reached when the list is non-empty but no entry is selected. DefaultName stays
                // unset in that case.
                this.Name = string.Empty;
            }
        }

        /// <summary>
        /// Runs for every property notification, but only Name and Description are copied, so
        /// editing the merged title renames or re-describes every selected source track before the
        /// base notification is raised.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            // Update para
            if (propertyName == "Name")
            {
                foreach (TrackViewModel track in this.TrackViewModels.Where(t => t.IsSelected))
                {
                    track.Name = this.Name;
                }
            }

            if (propertyName == "Description")
            {
                foreach (TrackViewModel track in this.TrackViewModels.Where(t => t.IsSelected))
                {
                    track.Description = this.Description;
                }
            }

            base.OnPropertyChanged(propertyName);
        }

        public string Name
        {
            get { return name; }
            set { this.SetProperty(ref name, value); }
        }

        /// <summary>
        /// With exactly one selected track, this returns that track's source path. Otherwise it
        /// returns a localized placeholder text, which is not a file path.
        /// </summary>
        public string GpxSourceFilePath
        {
            get
            {
                if (TrackViewModels.Count(t => t.IsSelected) == 1)
                {
                    return TrackViewModels.First(t => t.IsSelected).GpxSourceFilePath;
                }

                return Properties.Resources.Text_TracksFromMultipleGPXFiles;
            }
        }

        /// <summary>
        /// Does nothing when zero or several tracks are selected, because there is no single file
        /// to repoint.
        /// </summary>
        public void UpdateGpxSourceFilePath(string filePath)
        {
            if (TrackViewModels.Count(t => t.IsSelected) == 1)
            {
                TrackViewModels.First(t => t.IsSelected).GpxSourceFilePath = filePath;
            }
        }

        public string Description
        {
            get
            {
                return this.description;
            }

            set
            {
                this.SetProperty(ref description, value);
            }
        }

        /// <summary>
        /// Gets the Track break.
        /// </summary>
        /// <value>
        /// The Track break.
        /// </value>
        public List<GpxTrackPointBreak> Breaks
        {
            get
            {
                if (this.breaks is null)
                {
                    // Computed from the flattened TrackPoints on first read and kept until Reverse
                    // or UpdateTrackPoints clears the field.
                    this.breaks = GpxTrackPointAnalysis.GetBreaks(TrackPoints);
                }

                return this.breaks;
            }
        }

        public bool HasBreaks
        {
            // Reading this fills the breaks cache, which GetBreakIds relies on when it reads the
            // field directly.
            get { return Breaks.Count > 0; }
        }

        /// <summary>
        /// Sorted Tracks.
        /// </summary>
        public List<TrackViewModel> GetSortedTracks()
        {
            // Returns null rather than an empty list when there are no tracks. The Where/ToList
            // copy is what goes to DoBubbleSort and is returned, so TrackViewModels keeps its own
            // order.
            if (this.TrackViewModels != null && this.TrackViewModels.Any())
            {
                // Importierte Tracks
                List<TrackViewModel> tracks = this.TrackViewModels.Where(t => t.IsSelected).ToList();

                // Sort Tracks
                TrackViewModel.DoBubbleSort(tracks);
                return tracks;
            }

            return null;
        }

        public CurrentTrackViewModel Clone()
        {
            // MemberwiseClone is shallow. The copy shares Track, the track lists, the cached lists
            // and SegmentColors with this instance, so changes through one are visible in the
            // other.
            return (CurrentTrackViewModel)this.MemberwiseClone();
        }

        public bool IsValid
        {
            get
            {
                // Requires at least one segment, and every segment must hold points. The unguarded
                // First and Last calls in EndedAt, StartLocation and EndLocation depend on this.
                if (Track is null || Track.Segments is null || Track.Segments.Count == 0)
                {
                    return false;
                }

                // Jedes Segment muss Trackpunkte enthalten
                return Track.Segments.All(s => s != null && s.TrackPoints != null && s.TrackPoints.Count > 0);
            }
        }

        public bool IsMultipleTrack
        {
            get
            {
                if (this.IsValid && this.TrackViewModels != null)
                {
                    // Counts selected entries, not loaded ones. A multi-track selection where only
                    // one track loaded is still treated as multiple.
                    return this.TrackViewModels.Count(t => t.IsSelected) > 1;
                }

                return false;
            }
        }

        public DateTime? StartedAt
        {
            get
            {
                if (this.IsValid)
                {
                    if (Track?.Segments?.Count > 0)
                    {
                        // Unlike Start, this looks only at the very first point and returns null
                        // if that point has no time, even when later points do. A found time is
                        // converted to local time.
                        var time = Track.Segments
                            .First()
                            .TrackPoints.First().Time;
                        if (time.HasValue)
                        {
                            var started = Track.Segments
                                .First()
                                .TrackPoints.First().Time;
                            return started.Value.ToLocalTime();
                        }
                    }
                }

                return null;
            }
        }

        public DateTime? EndedAt
        {
            get
            {
                if (this.IsValid)
                {
                    // Same rule applied to the last point of the last segment.
                    var time = Track.Segments
                        .Last()
                        .TrackPoints.Last().Time;
                    if (time.HasValue)
                    {
                        var ended = Track.Segments
                            .Last()
                            .TrackPoints.Last().Time;
                        return ended.Value.ToLocalTime();
                    }
                }

                return null;
            }
        }

        public Microsoft.Maps.MapControl.WPF.Location StartLocation => IsValid
                    ? new Microsoft.Maps.MapControl.WPF.Location()
                    {
                        Latitude = this.Track.Segments.First().TrackPoints.First().Latitude,
                        Longitude = this.Track.Segments.First().TrackPoints.First().Longitude
                    }
                    : new Microsoft.Maps.MapControl.WPF.Location(51.1633610, 10.4476830); // Center of Germany

        public Microsoft.Maps.MapControl.WPF.Location EndLocation => IsValid
                    ? new Microsoft.Maps.MapControl.WPF.Location()
                    {
                        Latitude = this.Track.Segments.Last().TrackPoints.Last().Latitude,
                        Longitude = this.Track.Segments.Last().TrackPoints.Last().Longitude
                    }
                    : new Microsoft.Maps.MapControl.WPF.Location(51.1633610, 10.4476830); // Center of Germany

        public List<GpxTrackPoint> TrackPoints
        {
            get
            {
                // Flattens the segments in order into one list on first read. Later segment edits
                // are not reflected until the field is set back to null.
                if (this.trackPoints is null && this.Track?.Segments != null)
                {
                    this.trackPoints = this.Track.Segments.SelectMany(s => s.TrackPoints)?.ToList();
                }

                return this.trackPoints;
            }
        }

        public DateTime? Start
        {
            get
            {
                try
                {
                    if (this.IsValid)
                    {
                        if (this.IsMultipleTrack)
                        {
                            if (this.Track.Segments.SelectMany(s => s.TrackPoints) != null)
                            {
                                if (this.Track.Segments.SelectMany(s => s.TrackPoints).Any(p => p.Time.HasValue))
                                {
                                    // Takes the earliest timestamp across all merged points. It is
                                    // rebuilt from ticks, so the DateTime Kind becomes
                                    // Unspecified, and unlike StartedAt no local conversion
                                    // happens here.
                                    long? min = this.Track.Segments.SelectMany(s => s.TrackPoints)?.Where(p => p.Time.HasValue)?.Select(p => p.Time.Value.Ticks)?.Min();
                                    if (min.HasValue)
                                    {
                                        return new DateTime(min.Value);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // For a single track, this is the first timed point of the first
                            // segment, returned with its original Kind.
                            GpxTrackPoint first = this.Track.Segments.FirstOrDefault()?.TrackPoints?.FirstOrDefault(p => p.Time.HasValue);
                            if (first != null)
                            {
                                return first.Time ?? new DateTime();
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception while scanning is logged, and the getter returns null instead
                    // of throwing.
                    Trace.WriteLine($"CurrentTrackViewModel.Start failed: {e}", "Error");
                }

                return null;
            }
        }

        public DateTime? End
        {
            get
            {
                try
                {
                    if (this.IsValid)
                    {
                        if (this.IsMultipleTrack)
                        {
                            if (this.Track.Segments.SelectMany(s => s.TrackPoints) != null)
                            {
                                if (this.Track.Segments.SelectMany(s => s.TrackPoints).Any(p => p.Time.HasValue))
                                {
                                    // Takes the latest timestamp across all merged points, with
                                    // the same tick handling as Start.
                                    long? max = this.Track.Segments.SelectMany(s => s.TrackPoints)?.Where(p => p.Time.HasValue)?.Select(p => p.Time.Value.Ticks)?.Max();
                                    if (max.HasValue)
                                    {
                                        return new DateTime(max.Value);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // For a single track, this is the last timed point of the last
                            // segment, even when earlier segments hold later times.
                            GpxTrackPoint end = this.Track.Segments.LastOrDefault()?.TrackPoints?.LastOrDefault(p => p.Time.HasValue);
                            if (end != null)
                            {
                                return end.Time ?? new DateTime();
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine($"CurrentTrackViewModel.End failed: {e}", "Error");
                }

                return null;
            }
        }

        public GpxTrackPoint CenterPoint
        {
            get
            {
                if (this.TrackPoints != null && this.TrackPoints.Any())
                {
                    int count = this.TrackPoints.Count();
                    if (count > 2)
                    {
                        // The index is Ceiling(count / 2.0): 5 points give index 3 and 4 points
                        // give index 2. Lists with 2 or fewer points return null.
                        int index = (int)Math.Ceiling(count / 2.0);
                        var centerPoint = this.TrackPoints.ElementAtOrDefault(index);
                        if (centerPoint != null)
                        {
                            return centerPoint;
                        }
                    }
                }
                else
                {
                    int count = this.TrackPoints.Count();
                    if (count > 2)
                    {
                        // Take center Trackpoint
                        int index = (int)Math.Ceiling(count / 2.0);
                        var centerPoint = this.TrackPoints.ElementAtOrDefault(index);
                        if (centerPoint != null)
                        {
                            return centerPoint;
                        }
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Dauer
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                try
                {
                    if (this.IsValid)
                    {
                        if (this.IsMultipleTrack)
                        {
                            if (this.Start != null && this.End != null)
                            {
                                // Adds up each segment's own first-to-last time span, so gaps
                                // between tracks are not counted. Segments spanning 60 and 30
                                // minutes give 90 minutes, however far apart they were recorded.
                                double totalSeconds = 0.0;
                                foreach (GpxTrackSegment segment in this.Track.Segments.Where(s => s.TrackPoints != null && s.TrackPoints.Count > 0))
                                {
                                    long? minTime = segment.TrackPoints.Where(p => p.Time.HasValue).Select(p => p.Time.Value.Ticks).Min();
                                    long? maxTime = segment.TrackPoints.Where(p => p.Time.HasValue).Select(p => p.Time.Value.Ticks).Max();
                                    // Skips a segment whose extreme tick value is 0, which is the
                                    // DateTime.MinValue placeholder.
                                    if (minTime.HasValue && minTime.Value > 0 && maxTime.HasValue && maxTime.Value > 0)
                                    {
                                        totalSeconds += (new TimeSpan(maxTime.Value - minTime.Value)).TotalSeconds;
                                    }
                                }

                                return TimeSpan.FromSeconds(totalSeconds);
                            }
                        }
                        else
                        {
                            GpxTrackPoint start = this.Track.Segments.FirstOrDefault()?.TrackPoints?.FirstOrDefault(p => p.Time.HasValue);
                            GpxTrackPoint end = this.Track.Segments.LastOrDefault()?.TrackPoints?.LastOrDefault(p => p.Time.HasValue);

                            if (start != null && end != null)
                            {
                                // For a single track, this is the gap from the first timed point
                                // of the first segment to the last timed point of the last
                                // segment, pauses included.
                                return end.Time.Value - start.Time.Value;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine($"CurrentTrackViewModel.Duration failed: {e}", "Error");
                }

                return TimeSpan.Zero;
            }
        }

        public double Distance
        {
            get
            {
                try
                {
                    // Computed once per instance. ClipTrackPointsTo50Percent returns a new
                    // instance, which computes it again.
                    if (!this.distance.HasValue)
                    {
                        if (this.IsMultipleTrack)
                        {
                            // Sums each source track's own Distance rather than measuring the
                            // merged points.
                            this.distance = this.MetricSource.Select(t => t.Distance).Sum();
                        }
                        else
                        {
                            // For one track, this uses the first entry of MetricSource. With no
                            // tracks, First throws and the catch returns 0.0.
                            this.distance = MetricSource.First().Distance;
                        }
                    }

                    // The conversion is applied on every read, so the cache always holds the
                    // unconverted value.
                    return (this.distance ?? 0.0).ToMiles(DistanceUnit);
                }
                catch (Exception e)
                {
                    Trace.WriteLine($"CurrentTrackViewModel.Distance failed: {e}", "Error");
                }

                return 0.0;
            }
        }

        public double AverageSpeed
        {
            get
            {
                try
                {
                    if (!this.averageSpeed.HasValue)
                    {
                        if (this.IsMultipleTrack)
                        {
                            // An unweighted mean of per-track averages: tracks averaging 20 and 40
                            // give 30 regardless of their lengths.
                            double? average = this.MetricSource.Select(t => t.AverageSpeed).Average();
                            this.averageSpeed = average;
                        }
                        else
                        {
                            this.averageSpeed = MetricSource.First().AverageSpeed;
                        }
                    }

                    return (this.averageSpeed ?? 0.0).ToMiles(DistanceUnit);
                }
                catch (Exception e)
                {
                    Trace.WriteLine($"CurrentTrackViewModel.AverageSpeed failed: {e}", "Error");
                }

                return 0.0;
            }
        }

        public double MaximumSpeed
        {
            get
            {
                try
                {
                    if (!this.maximumSpeed.HasValue)
                    {
                        if (this.IsMultipleTrack)
                        {
                            // Takes the highest TopSpeed of any source track.
                            this.maximumSpeed = this.MetricSource.Select(t => t.TopSpeed).Max();
                        }
                        else
                        {
                            this.maximumSpeed = MetricSource.First().TopSpeed;
                        }
                    }

                    return (this.maximumSpeed ?? 0.0).ToMiles(DistanceUnit);
                }
                catch (Exception e)
                {
                    Trace.WriteLine($"CurrentTrackViewModel.MaximumSpeed failed: {e}", "Error");
                }

                return 0.0;
            }
        }

        public double? MaxElevation
        {
            get => maxElevation;

            set
            {
                this.SetProperty(ref this.maxElevation, value);
            }
        }

        public double? TopSpeed
        {
            get => topSpeed;

            set
            {
                this.SetProperty(ref this.topSpeed, value);
            }
        }

        public double? CurvesTotal
        {
            get => curvesTotal;

            set
            {
                this.SetProperty(ref this.curvesTotal, value);
            }
        }

        public double? Curviness
        {
            get => curviness;

            set
            {
                this.SetProperty(ref this.curviness, value);
            }
        }

        public DifficultyEnum? Difficulty
        {
            get => difficulty;
            set { this.SetProperty(ref this.difficulty, value); }
        }

        public int KakimeterLevel
        {
            get => kakimeterLevel;

            set
            {
                this.SetProperty(ref this.kakimeterLevel, value);
            }
        }

        public string DifficultyDisplayText
        {
            get => difficultyDisplayText;

            set
            {
                this.SetProperty(ref this.difficultyDisplayText, value);
            }
        }

        public double? ElevationDeltaUp
        {
            get => elevationDeltaUp;

            set
            {
                this.SetProperty(ref this.elevationDeltaUp, value);
            }
        }

        public double? ElevationDeltaDown
        {
            get => elevationDeltaDown;

            set
            {
                this.SetProperty(ref this.elevationDeltaDown, value);
            }
        }

        public double? ElevationDeltaTotal
        {
            get => elevationDeltaTotal;

            set
            {
                this.SetProperty(ref this.elevationDeltaTotal, value);
            }
        }

        public string FilenameGPX
        {
            get
            {
                return this.DefaultName + ".gpx";
            }
        }

        public string FilenameJPG
        {
            get
            {
                return this.DefaultName + ".jpg";
            }
        }

        public string FilenamePNG
        {
            get
            {
                return this.DefaultName + ".png";
            }
        }

        public string FilenameDOCX
        {
            get
            {
                // Cleans the whole file name. When that yields an empty result, it falls back to
                // the Start date.
                string result = FilenameHelper.RemoveInvalidCharactersFromFilename(this.DefaultName + ".docx");
                if (!string.IsNullOrEmpty(result))
                {
                    return result;
                }

                return this.Start.Value.ToString("yyyy-MM-dd") + "-Track.docx";
            }
        }

        /// <summary>
        /// Elevations of 0 or below, or values failing IsValid(), do not count as elevation data.
        /// </summary>
        public bool HasElevationData => this.TrackPoints.Any(p => p.Elevation.HasValue && p.Elevation.Value.IsValid() && p.Elevation.Value > 0);

        /// <summary>
        /// A single point without elevation is enough for CalculateTrackMetrics to recalculate.
        /// </summary>
        public bool HasMissingElevationData => this.TrackPoints.Any(p => !p.Elevation.HasValue);

        public bool HasSpeedData => this.TrackPoints.Any(p => p.Speed.HasValue && p.Speed.Value.IsValid() && p.Speed.Value > 0);

        public bool HasTrackMetrics => this.HasElevationData && this.HasSpeedData;

        /// <summary>
        /// Thins each source track's own segments in place, but only those with more than 10
        /// points. It keeps the points GetNth(2) returns, re-appends the original last point so the
        /// segment still ends where it did, then rebuilds this instance and raises notifications.
        /// </summary>
        public CurrentTrackViewModel ClipTrackPointsTo50Percent()
        {
            try
            {
                if (this.IsValid)
                {
                    foreach (var track in this.TrackViewModels)
                    {
                        foreach (GpxTrackSegment segment in track.Track.Segments.Where(s => s.TrackPoints.Count > 10))
                        {
                            List<GpxTrackPoint> points = segment.TrackPoints.ToList().GetNth(2).ToList();
                            points.Add(segment.TrackPoints.Last());
                            segment.TrackPoints.Clear();
                            segment.TrackPoints.AddRange(points);
                        }
                    }

                    // Clearing Track and rerunning the core method replaces the merged track, GUID
                    // and lists. The cached metric fields are not reset by that call.
                    this.Track = null;
                    this.CreateCurrentTrackViewModelCore(this.TrackViewModels);

                    // Update UI
                    this.OnPropertyChanged(nameof(TrackPoints));
                    this.OnPropertyChanged(nameof(Distance));
                    this.OnPropertyChanged(nameof(MaximumSpeed));
                    this.OnPropertyChanged(nameof(AverageSpeed));
                    this.OnPropertyChanged(nameof(Duration));
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine($"ClipTrackpoints failed: {e}");
            }

            // A separate instance is built from the same, now thinned, tracks and returned even
            // when clipping failed inside the try.
            return new CurrentTrackViewModel(TrackViewModels);
        }

        /// <summary>
        /// Update trackpoints.
        /// </summary>
        /// <param name="message"></param>
        internal void UpdateTrackPoints(TrackPointItemsChangedMessage message)
        {
            // Removes each deleted point from every merged segment that contains it. The merged
            // segments are the source tracks' Segment objects, so those tracks lose the point as
            // well.
            if (message.DeletedTrackPoints != null)
            {
                foreach (GpxTrackPoint trackPoint in message.DeletedTrackPoints)
                {
                    foreach (GpxTrackSegment segment in this.Track.Segments)
                    {
                        if (segment.TrackPoints.Contains(trackPoint))
                        {
                            segment.TrackPoints.Remove(trackPoint);
                        }
                    }
                }
            }

            // The caches are reset and ReloadTrackMessage is broadcast whenever the message lists
            // any deleted point, even one not found here.
            if (message.DeletedTrackPoints?.Count > 0)
            {
                this.trackPoints = null;
                this.breaks = null;
                Messenger.Default.Send(new ReloadTrackMessage());
            }
        }

        public double GetSpeed(GpxTrackPoint trackPoint)
        {
            if (trackPoint == null || this.TrackPoints.Any(p => p.Equals(this.Track)))
            {
                return 0.0;
            }

            // Speed is averaged over a window of up to 20 points starting 10 before the point.
            // Index 15 in 100 points uses indices 5 to 24, while in 22 points the end clamps to
            // index 21, so indices 5 to 20 are used. Index 10 or below, or not found, returns 0.
            int id = this.TrackPoints.IndexOf(trackPoint);
            if (id > 10)
            {
                int start = id - 10;
                int length = (this.TrackPoints.Count > (start + 20) ? start + 20 : this.TrackPoints.Count - 1) - start;
                return GpxTrackPointAnalysis.GetAverageSpeed(this.TrackPoints.GetRange(start, length));
            }

            return 0.0;
        }

        public double GetDistanceFromStart(GpxTrackPoint trackPoint)
        {
            // Add distance between points
            double distance = 0.0;
            if (trackPoint == null || this.TrackPoints.Any(p => p.Equals(this.Track)))
            {
                return distance;
            }

            // Adds point-to-point distances from the first point up to the target. For index 2 it
            // adds 0 (first to itself), then first-to-second, then second-to-third, and stops once
            // counter drops below 0. Index 0 or not found returns 0.
            int counter = this.TrackPoints.IndexOf(trackPoint);
            if (counter > 0)
            {
                GpxTrackPoint previousPoint = this.TrackPoints.First();
                foreach (GpxTrackPoint trp in this.TrackPoints)
                {
                    distance += trp.GetDistanceFrom(previousPoint);
                    previousPoint = trp;
                    counter--;
                    if (counter < 0)
                    {
                        break;
                    }
                }
            }

            return distance;
        }

        public GpxTrackPoint TryFindMatchingTrackPoint(Microsoft.Maps.MapControl.WPF.Location location)
        {
            // Returns the first point within the 0.5 tolerance that GpxPointHelper applies to the
            // flattened point list.
            return GpxPointHelper.TryGetFirstMatchingTrackPoint(location, TrackPoints, 0.5);
        }

        public GpxTrackPoint GetNextTrackPoint(GpxTrackPoint currentTrackPoint, NavigateTrackOrRouteEnum navigateTrackEnum, double? delta = null, bool StopAtPOIs = true)
        {
            if (currentTrackPoint == null)
            {
                // A null current point means navigation starts at the first point.
                return this.TrackPoints.FirstOrDefault();
            }

            // Current TrackPoint
            int currentId = this.TrackPoints.IndexOf(currentTrackPoint);
            int destinationId = currentId;

            if (!delta.HasValue)
            {
                // The default step is about one fiftieth of the track, rounded half away from zero
                // and at least 1. So 120 points give 2, 125 give 3 and 20 give 1.
                delta = (int)Math.Round(this.TrackPoints.Count / 50.0, MidpointRounding.AwayFromZero);
                if (delta == 0.0)
                {
                    delta = 1;
                }
            }

            if (navigateTrackEnum == NavigateTrackOrRouteEnum.Start)
            {
                destinationId = 0;
            }
            else if (navigateTrackEnum == NavigateTrackOrRouteEnum.End)
            {
                destinationId = TrackPoints.Count - 1;
            }
            else if (navigateTrackEnum == NavigateTrackOrRouteEnum.Next)
            {
                // Moving forward or back clamps to the first or last index instead of wrapping.
                destinationId += (int)delta.Value;
                if (destinationId >= TrackPoints.Count)
                {
                    destinationId = TrackPoints.Count - 1;
                }
            }
            else if (navigateTrackEnum == NavigateTrackOrRouteEnum.Prev)
            {
                destinationId -= (int)delta.Value;
                if (destinationId < 0)
                {
                    destinationId = 0;
                }
            }

            // A break lying strictly between the current and destination indices stops the move
            // there. Index 0 means none was found, so a break on the first point never stops
            // movement.
            if (StopAtPOIs)
            {
                // Respect POIs
                int id = this.TryFindNextPOI(currentId, destinationId);
                if (id > 0)
                {
                    return this.TrackPoints[id];
                }
            }

            return this.TrackPoints[destinationId];
        }

        /// <summary>
        /// Returns the first break index, in the order GetBreakIds lists them, that lies strictly
        /// between the two positions in the direction of travel. Equal positions or no breaks give
        /// 0.
        /// </summary>
        private int TryFindNextPOI(int currentId, int nextId)
        {
            if (currentId == nextId)
            {
                return 0;
            }

            // HasBreaks fills the breaks cache before GetBreakIds reads the field directly.
            if (this.HasBreaks)
            {
                bool forward = nextId > currentId;
                List<int> ids = this.GetBreakIds();
                if (forward)
                {
                    return ids.FirstOrDefault(i => i > currentId && i < nextId);
                }
                else
                {
                    return ids.FirstOrDefault(i => i < currentId && i > nextId);
                }
            }

            return 0;
        }

        /// <summary>
        /// Maps each break to the index of the first point with exactly equal coordinates. Breaks
        /// with no such point are dropped.
        /// </summary>
        private List<int> GetBreakIds()
        {
            List<int> result = new List<int>();
            foreach (GpxTrackPointBreak item in this.breaks)
            {
                GpxTrackPoint found = TrackPoints.FirstOrDefault(p => p.Longitude == item.Longitude && p.Latitude == item.Latitude);
                if (found != null)
                {
                    result.Add(TrackPoints.IndexOf(found));
                }
            }

            return result;
        }

        public Color GetSegmentColor(GpxTrackSegment segment)
        {
            if (this.SegmentColors != null && this.SegmentColors.ContainsKey(segment))
            {
                // Any segment not registered during the merge, such as one from a track that
                // failed to load, gets the red fallback color.
                return this.SegmentColors.Where(s => s.Key == segment).First().Value;
            }

            return Color.FromRgb(255, 0, 0);
        }

        public void Reverse()
        {
            // Only runs for valid tracks with at least two points. It reverses the segment order
            // first, then the point order inside each segment, then rewrites the timestamps.
            if (this.IsValid && this.TrackPoints != null && this.TrackPoints.Count > 1)
            {
                // Segmente und Trackpunkte in umgekehrter Reihenfolge anordnen.
                List<GpxTrackSegment> reversedSegments = new List<GpxTrackSegment>();
                foreach (GpxTrackSegment segment in Enumerable.Reverse(this.Track.Segments))
                {
                    reversedSegments.Add(segment);
                }

                // Single-point segments need no reordering.
                foreach (GpxTrackSegment segment in reversedSegments.Where(s => s.TrackPoints != null && s.TrackPoints.Count > 1))
                {
                    GpxPointCollection<GpxTrackPoint> points = new GpxPointCollection<GpxTrackPoint>();
                    points.AddRange(Enumerable.Reverse(segment.TrackPoints).ToList());
                    segment.TrackPoints.Clear();
                    segment.TrackPoints.AddRange(points.ToList());
                }

                // The same segment objects are put back in reversed order, so source tracks
                // sharing them see the change.
                this.Track.Segments.Clear();
                foreach (GpxTrackSegment segment in reversedSegments)
                {
                    this.Track.Segments.Add(segment);
                }

                // Update Timestamps
                DateTime? endDate = this.Track.Segments.Last().TrackPoints.LastOrDefault(p => p.Time.HasValue)?.Time;
                if (endDate.HasValue)
                {
                    GpxPointHelper.UpdateTimeStamps(this.Track, endDate);
                }

                // The flattened list and breaks now refer to the old order, so both are rebuilt on
                // their next read.
                this.trackPoints = null;
                this.breaks = null;
            }
        }

        /// <summary>
        /// Flattens every merged point, copied through Clone, into one new segment. The new track
        /// is colored by sortingId and has no source path, so it stands on its own as a
        /// single-segment track.
        /// </summary>
        public TrackViewModel GetClone(int sortingId)
        {
            var newTrack = new GpxTrack();
            var newSegment = new GpxTrackSegment();
            newTrack.Segments.Add(newSegment);
            foreach (GpxTrackPoint trackPoint in this.TrackPoints)
            {
                newSegment.TrackPoints.Add(trackPoint.Clone());
            }

            Color color = ColorHelper.GetColor(sortingId);
            return new TrackViewModel(sortingId, Start, null, newSegment, newTrack, color, null)
            {
                Name = this.Name,
                Description = this.Description,
                GpxSourceFilePath = null,
                HashTags = this.HashTags
            };
        }

        public bool MatchesLocation(Microsoft.Maps.MapControl.WPF.Location location, double maxDistance)
        {
            if (location == null)
            {
                return false;
            }

            // A null location never matches. Otherwise the helper compares it against every
            // flattened point using maxDistance.
            return GpxPointHelper.MatchesLocation(location, this.TrackPoints, maxDistance);
        }

        public TrackViewModel GetPartialClone(int index, int count, int sortingId)
        {
            try
            {
                TrackViewModel newTrackVm = this.GetClone(sortingId);
                // The chosen range is read from the clone's points. An index or count outside them
                // throws, and the catch shows an error box and returns null.
                List<GpxTrackPoint> firstTwoPoints = newTrackVm.TrackPoints.GetRange(index, count);
                foreach (GpxTrackPoint trackPoint in newTrackVm.TrackPoints)
                {
                    if (!firstTwoPoints.Contains(trackPoint))
                    {
                        // Every point outside the kept range is removed from the clone, leaving
                        // this instance's points untouched.
                        newTrackVm.RemoveTrackPoint(trackPoint);
                    }
                }

                newTrackVm.HashTags = this.HashTags;
                return newTrackVm;
            }
            catch (Exception e)
            {
                MessageBoxEx.Show("Failed to clone this track: " + e.Message, new object[] { Properties.Resources.Text_Error, WpfMessageBoxButton.OK, WpfMessageBoxImage.Error });
            }

            return null;
        }

        /// <summary>
        /// Validate heart rates, temperature, elevation, stride, etc. that sometimes contain wrong (odd) data.
        /// </summary>
        public void ValidateTrackPoints()
        {
            // Delegates to every track in TrackViewModels, whether loaded or not.
            foreach (var track in this.TrackViewModels)
            {
                track.ValidateTrackPoints();
            }
        }

        public double? GetMinDistanceToTrack(double latitude, double longitude)
        {
            GpxPoint referencePoint = new GpxPoint { Latitude = latitude, Longitude = longitude };
            // Orders all points by distance to the reference and takes the nearest, then computes
            // its distance again. The result is null when there are no points.
            GpxTrackPoint trackPoint = this.TrackPoints.OrderBy(p => p.GetDistanceFrom(referencePoint)).FirstOrDefault();
            if (trackPoint != null)
            {
                return trackPoint.GetDistanceFrom(referencePoint);
            }

            return null;
        }

        /// <summary>
        /// As an async void method it cannot be awaited by the caller, so failures surface only
        /// through this catch and Trace. Tracks are processed one after another, each awaited
        /// before the next.
        /// </summary>
        internal async void CalculateTrackMetrics(bool forceCalculateMetrics = false)
        {
            try
            {
                if (this.HasMissingElevationData || forceCalculateMetrics)
                {
                    TrackHelper helper = new TrackHelper();
                    foreach (var t in this.TrackViewModels)
                    {
                        await helper.CalculateTrackMetricsAsync(MainViewModel.GetMainWindow(), t);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine($"TrackViewModel.CalculateTrackMetrics failed: {e}", "Error");
            }
        }
    }
}
