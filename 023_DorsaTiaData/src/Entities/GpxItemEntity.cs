/*
 * Shared model for GPX tracks and routes, which differ only in the file kind each reports. Every
 * stored property goes through SetProperty, so a setter raises PropertyChanged only on a real
 * change. Duration and AttachmentFullPath are computed on each read from DurationHours, Attachment
 * and the subclass's FileKind, and no event is raised for them when those inputs change.
 */
using System;

namespace DorsaTia.Data.Entities
{
    /// <summary>
    /// All measurements are nullable, so an unset value stays null rather than zero.
    /// </summary>
    public abstract class GpxItemEntity : EntityModelBase
    {
        private int _id;
        private string _guid;
        private string _identifier;
        private string _name;
        private string _attachment;
        private string _description;
        private string _source;
        private string _webSite;
        private DateTime? _start;
        private DateTime? _end;
        private double? _durationHours;
        private double? _distance;
        private double? _startLatitude;
        private double? _startLongitude;
        private double? _endLatitude;
        private double? _endLongitude;
        private int? _pointCount;
        private int? _rating;
        private double? _topSpeed;
        private double? _averageSpeed;
        private double? _curves;
        private double? _curviness;
        private int? _difficulty;
        private string _difficultyDisplayText;
        private double? _elevationMax;
        private double? _elevationDeltaTotal;
        private double? _elevationDeltaUp;
        private double? _elevationDeltaDown;
        private string _hashTags;

        #region Properties

        /// <summary>
        /// Id is a non-nullable int, so a new entity reads 0 until it is assigned.
        /// </summary>
        public int Id { get => _id; set => SetProperty(ref _id, value); }

        /// <summary>
        /// GUID, Identifier and the other strings use ordinal, case-sensitive equality, so a change
        /// of letter case alone still raises PropertyChanged.
        /// </summary>
        public string GUID { get => _guid; set => SetProperty(ref _guid, value); }

        public string Identifier { get => _identifier; set => SetProperty(ref _identifier, value); }

        public string Name { get => _name; set => SetProperty(ref _name, value); }

        public string Attachment { get => _attachment; set => SetProperty(ref _attachment, value); }

        public string Description { get => _description; set => SetProperty(ref _description, value); }

        public string Source { get => _source; set => SetProperty(ref _source, value); }

        public string WebSite { get => _webSite; set => SetProperty(ref _webSite, value); }

        /// <summary>
        /// Start and End are independent: nothing here checks that End follows Start or derives
        /// DurationHours from them.
        /// </summary>
        public DateTime? Start { get => _start; set => SetProperty(ref _start, value); }

        public DateTime? End { get => _end; set => SetProperty(ref _end, value); }

        public double? DurationHours { get => _durationHours; set => SetProperty(ref _durationHours, value); }

        public double? Distance { get => _distance; set => SetProperty(ref _distance, value); }

        public double? StartLatitude { get => _startLatitude; set => SetProperty(ref _startLatitude, value); }

        public double? StartLongitude { get => _startLongitude; set => SetProperty(ref _startLongitude, value); }

        public double? EndLatitude { get => _endLatitude; set => SetProperty(ref _endLatitude, value); }

        public double? EndLongitude { get => _endLongitude; set => SetProperty(ref _endLongitude, value); }

        public int? PointCount { get => _pointCount; set => SetProperty(ref _pointCount, value); }

        public int? Rating { get => _rating; set => SetProperty(ref _rating, value); }

        public double? TopSpeed { get => _topSpeed; set => SetProperty(ref _topSpeed, value); }

        public double? AverageSpeed { get => _averageSpeed; set => SetProperty(ref _averageSpeed, value); }

        public double? Curves { get => _curves; set => SetProperty(ref _curves, value); }

        public double? Curviness { get => _curviness; set => SetProperty(ref _curviness, value); }

        public int? Difficulty { get => _difficulty; set => SetProperty(ref _difficulty, value); }

        public string DifficultyDisplayText { get => _difficultyDisplayText; set => SetProperty(ref _difficultyDisplayText, value); }

        public double? ElevationMax { get => _elevationMax; set => SetProperty(ref _elevationMax, value); }

        public double? ElevationDeltaTotal { get => _elevationDeltaTotal; set => SetProperty(ref _elevationDeltaTotal, value); }

        public double? ElevationDeltaUp { get => _elevationDeltaUp; set => SetProperty(ref _elevationDeltaUp, value); }

        public double? ElevationDeltaDown { get => _elevationDeltaDown; set => SetProperty(ref _elevationDeltaDown, value); }

        public string HashTags { get => _hashTags; set => SetProperty(ref _hashTags, value); }

        /// <summary>
        /// Derived on each read: DurationHours 1.5 gives 1 hour 30 minutes, and null gives null.
        /// TimeSpan.FromHours throws for NaN or for a value beyond the TimeSpan range.
        /// </summary>
        public TimeSpan? Duration => DurationHours.HasValue ? TimeSpan.FromHours(DurationHours.Value) : (TimeSpan?)null;

        /// <summary>
        /// Each concrete subclass fixes this kind, which selects how AttachmentFullPath resolves
        /// the stored Attachment.
        /// </summary>
        public abstract DatabaseFileKind FileKind { get; }

        /// <summary>
        /// Recomputed on every read from the current FileKind and Attachment, so it follows any
        /// later change to Attachment.
        /// </summary>
        public string AttachmentFullPath => DatabaseFileHelper.Resolve(FileKind, Attachment);

        #endregion
    }

    /// <summary>
    /// The sealed subclasses add no fields, so the type itself carries the distinction between a
    /// track and a route.
    /// </summary>
    public sealed class Track : GpxItemEntity
    {
        public override DatabaseFileKind FileKind => DatabaseFileKind.Track;
    }

    /// <summary>
    /// Same shape as Track, but it reports the Route kind, so its attachment resolves through that
    /// kind.
    /// </summary>
    public sealed class Route : GpxItemEntity
    {
        public override DatabaseFileKind FileKind => DatabaseFileKind.Route;
    }
}
