/*
 * A road-snapped coordinate that converts to GpxPoint for distance math and to a Location for the
 * map.
 */
using DorsaTia.Core.Gpx;

using Microsoft.Maps.MapControl.WPF;

namespace DorsaTia.Models
{
    public class SnappedPoint
    {
        public int Index { get; set; }

        public string Name { get; set; }

        public string PlaceId { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double? SpeedLimit { get; set; }

        public double? TruckSpeedLimit { get; set; }

        public GpxPoint ToGpxPoint()
        {
            // Marks the point as snapped. The int? casts drop fractions (49.9 becomes 49) and keep
            // null, and Index, Name and PlaceId are not copied.
            return new GpxPoint()
            {
                IsSnappedToRoad = true,
                Latitude = Latitude,
                Longitude = Longitude,
                SpeedLimit = (int?)SpeedLimit,
                TruckSpeedLimit = (int?)TruckSpeedLimit
            };
        }

        public double GetDistanceFrom(GpxPoint other)
        {
            return ToGpxPoint().GetDistanceFrom(other);
        }

        public Location GetLocation()
        {
            return new Location(Latitude, Longitude);
        }
    }
}
