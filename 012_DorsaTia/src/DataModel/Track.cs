/*
 * Holds one stored track with the same shape of data as a route: identifying strings, timing,
 * distance, speed, curve, difficulty and elevation figures, coordinates, point count, rating and
 * hashtags. Every stored value except Id writes through SetProperty of EntityModelBase. Duration
 * and KakimeterLevel are NotMapped and computed from DurationHours and Difficulty on each read.
 * The explicit IInfoProvider block maps a subset of these values to the interface, with Type fixed
 * to "Track". SynchronizeHashtagsAsync hands the track to GpxHelper.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Threading.Tasks;
using DorsaTia.Contracts;
using DorsaTia.Helpers;
using DorsaTia.Models;
using DorsaTia.ViewModels;

namespace DorsaTia.DataModel
{
    public class Track : EntityModelBase, IInfoProvider
    {
        /// <summary>
        /// Primary key. As an auto-property it bypasses SetProperty.
        /// </summary>
        [Key]
        public int Id { get; set; }

        [Required]
        string guid;
        /// <summary>
        /// GUID is the value passed to IInfoProvider.GUID. Identifier is kept separately and is not
        /// exposed there.
        /// </summary>
        public string GUID
        {
            get { return guid; }
            set
            {
                SetProperty(ref guid, value);
            }
        }

        [Required]
        string identifier;
        public string Identifier
        {
            get { return identifier; }
            set
            {
                SetProperty(ref identifier, value);
            }
        }

        [Required]
        string name;
        /// <summary>
        /// Returned unchanged as IInfoProvider.Name.
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                SetProperty(ref name, value);
            }
        }

        [Required]
        string attachment;
        /// <summary>
        /// Returned unchanged as IInfoProvider.Attachment.
        /// </summary>
        public string Attachment
        {
            get { return attachment; }
            set
            {
                SetProperty(ref attachment, value);
            }
        }

        string description;
        public string Description
        {
            get { return description; }
            set
            {
                SetProperty(ref description, value);
            }
        }

        string source;
        public string Source
        {
            get { return source; }
            set
            {
                SetProperty(ref source, value);
            }
        }

        string webSite;
        public string WebSite
        {
            get { return webSite; }
            set
            {
                SetProperty(ref webSite, value);
            }
        }

        /// <summary>
        /// Start and End are independent of DurationHours. No code here keeps the three consistent.
        /// </summary>
        DateTime? start;
        public DateTime? Start
        {
            get { return start; }
            set
            {
                SetProperty(ref start, value);
            }
        }

        DateTime? end;
        public DateTime? End
        {
            get { return end; }
            set
            {
                SetProperty(ref end, value);
            }
        }

        /// <summary>
        /// The stored duration, in hours. Duration presents it as a TimeSpan.
        /// </summary>
        double? durationHours;
        public double? DurationHours
        {
            get { return durationHours; }
            set
            {
                SetProperty(ref durationHours, value);
            }
        }

        /// <summary>
        /// NotMapped, so the database sees only DurationHours.
        /// </summary>
        [NotMapped]
        public TimeSpan? Duration
        {
            get
            {
                // With no stored hours, the result is null rather than zero.
                if (!DurationHours.HasValue)
                    return null;
                // For example, 2.25 stored hours gives 02:15:00. A NaN or out-of-range value makes
                // TimeSpan.FromHours throw.
                return TimeSpan.FromHours(durationHours.Value);
            }
            set
            {
                // The cast makes both branches double?. A null clears the hours, and 45 minutes
                // stores 0.75. The write goes through DurationHours, so SetProperty still runs.
                DurationHours = value.HasValue ? value.Value.TotalHours : (double?)null;
            }
        }

        /// <summary>
        /// Nullable like the other measurements, so an unknown value stays null instead of 0.
        /// </summary>
        double? distance;
        public double? Distance
        {
            get { return distance; }
            set
            {
                SetProperty(ref distance, value);
            }
        }

        double? topspeed;
        public double? TopSpeed
        {
            get { return topspeed; }
            set
            {
                SetProperty(ref topspeed, value);
            }
        }

        double? averagespeed;
        public double? AverageSpeed
        {
            get { return averagespeed; }
            set
            {
                SetProperty(ref averagespeed, value);
            }
        }

        double? curves;
        public double? Curves
        {
            get { return curves; }
            set
            {
                SetProperty(ref curves, value);
            }
        }

        double? curviness;
        public double? Curviness
        {
            get { return curviness; }
            set
            {
                SetProperty(ref curviness, value);
            }
        }

        /// <summary>
        /// The source for KakimeterLevel.
        /// </summary>
        int? difficulty;
        public int? Difficulty
        {
            get { return difficulty; }
            set
            {
                SetProperty(ref difficulty, value);
            }
        }

        /// <summary>
        /// NotMapped and read-only. It is derived from Difficulty on every read.
        /// </summary>
        [NotMapped]
        public int KakimeterLevel
        {
            get 
            {
                // Null maps to 0, and any stored value is returned as is. For example, 4 gives 4,
                // with no clamping.
                return Difficulty.HasValue ? Difficulty.Value : 0;
            }
        }

        /// <summary>
        /// Stored separately from Difficulty. Nothing here derives it or keeps the two in step.
        /// </summary>
        string difficultydisplaytext;
        public string DifficultyDisplayText
        {
            get { return difficultydisplaytext; }
            set
            {
                SetProperty(ref difficultydisplaytext, value);
            }
        }

        /// <summary>
        /// Also served as IInfoProvider.Elevation.
        /// </summary>
        double? elevationmax;
        public double? ElevationMax
        {
            get { return elevationmax; }
            set
            {
                SetProperty(ref elevationmax, value);
            }
        }

        double? elevationdeltatotal;
        public double? ElevationDeltaTotal
        {
            get { return elevationdeltatotal; }
            set
            {
                SetProperty(ref elevationdeltatotal, value);
            }
        }

        double? elevationdeltaup;
        public double? ElevationDeltaUp
        {
            get { return elevationdeltaup; }
            set
            {
                SetProperty(ref elevationdeltaup, value);
            }
        }

        double? elevationdeltadown;
        public double? ElevationDeltaDown
        {
            get { return elevationdeltadown; }
            set
            {
                SetProperty(ref elevationdeltadown, value);
            }
        }

        /// <summary>
        /// The start coordinates serve as the track's location for IInfoProvider. The end
        /// coordinates are not exposed there.
        /// </summary>
        double? startlatitude;
        public double? StartLatitude
        {
            get { return startlatitude; }
            set
            {
                SetProperty(ref startlatitude, value);
            }
        }

        double? startlongitude;
        public double? StartLongitude
        {
            get { return startlongitude; }
            set
            {
                SetProperty(ref startlongitude, value);
            }
        }

        double? endlatitude;
        public double? EndLatitude
        {
            get { return endlatitude; }
            set
            {
                SetProperty(ref endlatitude, value);
            }
        }

        double? endlongitude;
        public double? EndLongitude
        {
            get { return endlongitude; }
            set
            {
                SetProperty(ref endlongitude, value);
            }
        }
        /// <summary>
        /// A nullable count, so a track with no count stays null.
        /// </summary>
        int? pointcount;
        public int? PointCount
        {
            get { return pointcount; }
            set
            {
                SetProperty(ref pointcount, value);
            }
        }

        int? rating;
        public int? Rating
        {
            get { return rating; }
            set
            {
                SetProperty(ref rating, value);
            }
        }

        /// <summary>
        /// Hashtags live in one string, not a collection.
        /// </summary>
        string hashTags;
        public string HashTags
        {
            get { return hashTags; }
            set
            {
                SetProperty(ref hashTags, value);
            }
        }

        public async Task SynchronizeHashtagsAsync()
        {
            // Passes this track to GpxHelper.SynchronizeHashtagsAsync and awaits it. Errors from
            // that call reach the caller through the Task.
            await GpxHelper.SynchronizeHashtagsAsync(this);
        }

        #region IInfoProvider interface implementation
        // GUID
        [NotMapped]
        string IInfoProvider.GUID
        {
            // These members are explicit, so they are visible only through an IInfoProvider
            // reference.
            get
            {
                return this.GUID;
            }
        }
        /// <summary>
        /// A track has no category here, so the interface gets an empty string, not null.
        /// </summary>
        [NotMapped]
        string IInfoProvider.Category
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// A fixed label marking this provider as a track.
        /// </summary>
        [NotMapped]
        string IInfoProvider.Type
        {
            get
            {
                return "Track";
            }
        }

        [NotMapped]
        string IInfoProvider.Name
        {
            get
            {
                return this.Name;
            }
        }

        [NotMapped]
        string IInfoProvider.Description
        {
            get
            {
                return this.Description;
            }
        }

        /// <summary>
        /// Comment, Address and Phone have no track counterpart, so each returns null.
        /// </summary>
        [NotMapped]
        string IInfoProvider.Comment
        {
            get
            {
                return null;
            }
        }

        [NotMapped]
        string IInfoProvider.Address
        {
            get
            {
                return null;
            }
        }

        [NotMapped]
        string IInfoProvider.Phone
        {
            get
            {
                return null;
            }
        }

        [NotMapped]
        string IInfoProvider.WebSite
        {
            get
            {
                return this.WebSite;
            }
        }

        [NotMapped]
        double? IInfoProvider.Latitude
        {
            get
            {
                // The start point is reported as the track's latitude, and likewise for longitude.
                return this.StartLatitude;
            }
        }

        [NotMapped]
        double? IInfoProvider.Longitude
        {
            get
            {
                return this.StartLongitude;
            }
        }

        [NotMapped]
        double? IInfoProvider.Elevation
        {
            get
            {
                // The maximum elevation is reported, not a start or average value.
                return this.ElevationMax;
            }
        }

        [NotMapped]
        string IInfoProvider.Attachment
        {
            get
            {
                return this.Attachment;
            }
        }

        /// <summary>
        /// A track has no EXIF data, so this is null.
        /// </summary>
        [NotMapped]
        string IInfoProvider.ExifInfo
        {
            get
            {
                return null;
            }
        }

        [NotMapped]
        string IInfoProvider.HashTags
        {
            // Passes the stored hashtag string through unchanged.
            get { return HashTags; } 
        }


        #endregion
    }
}
