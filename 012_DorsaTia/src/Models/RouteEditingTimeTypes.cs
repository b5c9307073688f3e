/*
 * Maps each listed GPX time type to its localized label in a static dictionary that is filled when
 * the class is first used; the instance constructor does nothing.
 */
using System.Collections.Generic;
using DorsaTia.Core.Gpx;

namespace DorsaTia.Models
{
    public class RouteEditingTimeTypes
    {
        public RouteEditingTimeTypes()
        {
        }

        /// <summary>
        /// Holds three entries, for Undefined, Departure and Arrival.
        /// </summary>
        public static Dictionary<GpxTimeType, string> TimeTypes = new Dictionary<GpxTimeType, string> {
            {GpxTimeType.Undefined, Properties.Resources.GpxTimeTypeUndefined},
            {GpxTimeType.Departure, Properties.Resources.GpxTimeTypeDeparture},
            {GpxTimeType.Arrival, Properties.Resources.GpxTimeTypeArrival} 
        };
    }
}
