using System.Collections.Generic;

namespace DorsaTia.GraphHopper.Api
{
    /// <summary>
    /// Answer of the GraphHopper Routing API (api/1/route, also for round trips), read with
    /// Json.NET. With points_encoded=false each path carries its points as GeoJSON coordinates;
    /// an error answer fills message.
    /// </summary>
    public class CalculateRouteResponse
    {
        public List<Path> paths { get; set; }

        /// <summary>Error text of a failed request, e.g. "timeout".</summary>
        public string message { get; set; }

        public class Path
        {
            /// <summary>Distance in metres.</summary>
            public double distance { get; set; }

            /// <summary>Travel time in milliseconds.</summary>
            public long time { get; set; }

            public double ascend { get; set; }

            public double descend { get; set; }

            public Points points { get; set; }
        }

        /// <summary>A GeoJSON LineString: coordinates are [longitude, latitude(, elevation)].</summary>
        public class Points
        {
            public string type { get; set; }

            public List<double[]> coordinates { get; set; }
        }
    }
}
