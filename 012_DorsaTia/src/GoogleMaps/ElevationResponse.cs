using System.Collections.Generic;

namespace DorsaTia.GoogleMaps.Api
{
    /// <summary>
    /// Answer of the Elevation API (maps/api/elevation/json), read with
    /// DataContractJsonSerializer: one result per requested location, in request order.
    /// </summary>
    public class ElevationResponse
    {
        public class ServiceResponse
        {
            public List<Result> results { get; set; }

            /// <summary>OK, INVALID_REQUEST, OVER_QUERY_LIMIT, REQUEST_DENIED or UNKNOWN_ERROR.</summary>
            public string status { get; set; }

            public string error_message { get; set; }
        }

        public class Result
        {
            /// <summary>Elevation in metres.</summary>
            public double elevation { get; set; }

            public ResultLocation location { get; set; }

            /// <summary>Distance in metres between the data points the elevation was interpolated from.</summary>
            public double resolution { get; set; }
        }

        public class ResultLocation
        {
            public double lat { get; set; }

            public double lng { get; set; }
        }
    }
}
