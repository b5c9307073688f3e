using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DorsaTia.GoogleMaps.Api.SnapToRoadResponse
{
    /// <summary>
    /// Answer of the Roads API snapToRoads/nearestRoads request, read with
    /// DataContractJsonSerializer.
    /// </summary>
    public class ServiceResponse
    {
        public List<SnappedPoint> snappedPoints { get; set; }

        public string warningMessage { get; set; }
    }

    public class SnappedPoint
    {
        public SnappedLocation location { get; set; }

        /// <summary>Index of the request point this one was snapped from; missing for interpolated points.</summary>
        public int? originalIndex { get; set; }

        public string placeId { get; set; }
    }

    [DataContract]
    public class SnappedLocation
    {
        [DataMember(Name = "latitude")]
        public double Latitude { get; set; }

        [DataMember(Name = "longitude")]
        public double Longitude { get; set; }
    }
}
