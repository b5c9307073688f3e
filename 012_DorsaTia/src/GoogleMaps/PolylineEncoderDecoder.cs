using System.Collections.Generic;

namespace DorsaTia.GoogleMaps.Api
{
    /// <summary>
    /// Google's encoded polyline algorithm: coordinates at 1e-5 degrees, each value the
    /// zig-zag, 5-bit-chunked difference to the previous one, offset by 63 into printable ASCII.
    /// </summary>
    public static class PolylineEncoderDecoder
    {
        /// <summary>A decoded position.</summary>
        public class PolylineLocation
        {
            public double Latitude { get; set; }

            public double Longitude { get; set; }
        }

        /// <summary>
        /// Decodes an encoded polyline. Null or empty input gives an empty list; a truncated
        /// string throws an ArgumentException.
        /// </summary>
        public static List<PolylineLocation> Decode(string encodedPolyline)
        {
            var locations = new List<PolylineLocation>();
            if (string.IsNullOrEmpty(encodedPolyline))
            {
                return locations;
            }

            int index = 0;
            long latitude = 0;
            long longitude = 0;
            while (index < encodedPolyline.Length)
            {
                latitude += DecodeValue(encodedPolyline, ref index);
                longitude += DecodeValue(encodedPolyline, ref index);
                locations.Add(new PolylineLocation { Latitude = latitude / 1e5, Longitude = longitude / 1e5 });
            }

            return locations;
        }

        private static long DecodeValue(string encoded, ref int index)
        {
            long result = 0;
            int shift = 0;
            int chunk;
            do
            {
                if (index >= encoded.Length)
                {
                    throw new System.ArgumentException("Truncated polyline.", nameof(encoded));
                }

                chunk = encoded[index++] - 63;
                result |= (long)(chunk & 0x1F) << shift;
                shift += 5;
            }
            while (chunk >= 0x20);

            return (result & 1) != 0 ? ~(result >> 1) : (result >> 1);
        }
    }
}
