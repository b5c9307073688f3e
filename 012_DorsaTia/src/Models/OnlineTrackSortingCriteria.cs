/*
 * Maps each track sorting criterion to its localized caption, in a single dictionary created on
 * the first read of Criteria and reused afterwards.
 */
namespace DorsaTia.Models
{
    using System.Collections.Generic;
    using DorsaTia.Properties;

    public class OnlineTrackSortingCriteria : Dictionary<OnlineTrackSortingCriteriaEnum, string>
    {
        #region Singleton

        private static OnlineTrackSortingCriteria? criteria;
        public static OnlineTrackSortingCriteria Criteria => criteria ??= new OnlineTrackSortingCriteria();

        #endregion

        #region Construction

        /// <summary>
        /// Private, so Criteria is the only way to obtain an instance. Each enum value is added
        /// once; Dictionary.Add throws ArgumentException on a repeated key, so a new criterion
        /// needs its own enum value and caption.
        /// </summary>
        private OnlineTrackSortingCriteria()
        {
            this.Add(OnlineTrackSortingCriteriaEnum.Name, Resources.TrackSorting_Name);
            this.Add(OnlineTrackSortingCriteriaEnum.Difficulty, Resources.TrackSorting_Difficulty);
            this.Add(OnlineTrackSortingCriteriaEnum.Date, Resources.TrackSorting_DateTime);
            this.Add(OnlineTrackSortingCriteriaEnum.Duration, Resources.TrackSorting_Duration);
            this.Add(OnlineTrackSortingCriteriaEnum.Distance, Resources.TrackSorting_Distance);
            this.Add(OnlineTrackSortingCriteriaEnum.Curviness, Resources.TrackSorting_Curviness);
            this.Add(OnlineTrackSortingCriteriaEnum.Mountainousness, Resources.TrackSorting_Mountainousness);
            this.Add(OnlineTrackSortingCriteriaEnum.IsRoundTrip, Resources.TrackSorting_Roundtrip);
            this.Add(OnlineTrackSortingCriteriaEnum.IsMountainous, Resources.TrackSorting_Mountainous);
        }

        #endregion
    }
}
