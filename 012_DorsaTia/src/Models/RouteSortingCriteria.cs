/*
 * Provides the route sorting choices as one shared dictionary from RouteSortingCriteriaEnum to
 * display text, created through a private constructor on the first read of Criteria. Its labels
 * for name, date and time, duration and distance are the TrackSorting resources.
 */
using System;
using System.Collections.Generic;
using DorsaTia.Properties;

namespace DorsaTia.Models
{
    public class RouteSortingCriteria : Dictionary<RouteSortingCriteriaEnum, string>
    {
        static RouteSortingCriteria criteria;

        public static RouteSortingCriteria Criteria
        {
            get
            {
                // The dictionary is built on the first read, and later reads return the same
                // object.
                if (criteria == null)
                {
                    criteria = new RouteSortingCriteria();
                }

                return criteria;
            }
        }

        private RouteSortingCriteria()
        {
            Add(RouteSortingCriteriaEnum.Name, Properties.Resources.TrackSorting_Name);
            Add(RouteSortingCriteriaEnum.DateTime, Properties.Resources.TrackSorting_DateTime);
            Add(RouteSortingCriteriaEnum.Duration, Properties.Resources.TrackSorting_Duration);
            Add(RouteSortingCriteriaEnum.Distance, Properties.Resources.TrackSorting_Distance);
        }
    }
}
