/*
 * Provides the track sorting choices as one shared dictionary from TrackSortingCriteriaEnum to
 * localized display text, built through a private constructor on the first read of Criteria.
 * Besides name, date and time, duration and distance, it offers top speed and maximum elevation,
 * which the route sorting list does not have.
 */
using System;
using System.Collections.Generic;
using DorsaTia.Properties;

namespace DorsaTia.Models
{
    public class TrackSortingCriteria : Dictionary<TrackSortingCriteriaEnum, string>
    {
        static TrackSortingCriteria criteria;

        public static TrackSortingCriteria Criteria
        {
            get
            {
                // The dictionary is created once, and later reads return the same object.
                if (criteria == null)
                {
                    criteria = new TrackSortingCriteria();
                }

                return criteria;
            }
        }

        private TrackSortingCriteria()
        {
            Add(TrackSortingCriteriaEnum.Name, DorsaTia.Properties.Resources.TrackSorting_Name);
            Add(TrackSortingCriteriaEnum.DateTime, DorsaTia.Properties.Resources.TrackSorting_DateTime);
            Add(TrackSortingCriteriaEnum.Duration, DorsaTia.Properties.Resources.TrackSorting_Duration);
            Add(TrackSortingCriteriaEnum.Distance, DorsaTia.Properties.Resources.TrackSorting_Distance);
            Add(TrackSortingCriteriaEnum.TopSpeed, DorsaTia.Properties.Resources.TrackSorting_TopSpeed);
            Add(TrackSortingCriteriaEnum.MaxElevation, DorsaTia.Properties.Resources.TrackSorting_MaxElevation);
        }
    }
}
