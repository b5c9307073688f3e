/*
 * One day of a trip, with its distance and its start and end route points.
 */
using System;

using DorsaTia.Core.Gpx;

namespace DorsaTia.Models
{
    public class TravelDay
    {
        public int DayNumber { get; set; }

        public string Name { get; set; }

        public double Distance { get; set; }

        public GpxRoutePoint StartPoint { get; set; }

        public GpxRoutePoint EndPoint { get; set; }


        public override string ToString()
        {
            // StartPoint and EndPoint must be set. All three distances are rounded to two
            // decimals, e.g. 123.456 becomes 123.46.
            return $"{DayNumber}: {Name} ({Math.Round(Distance, 2)} km) - " +
                $"Start: {Math.Round((double)StartPoint.DistanceFromStart, 2)} km - " +
                $"End: {Math.Round((double)EndPoint.DistanceFromStart, 2)} km";
        }
    }
}
