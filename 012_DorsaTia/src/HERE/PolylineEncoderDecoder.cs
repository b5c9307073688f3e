using System;
using System.Collections.Generic;

namespace DorsaTia.HERE.Api
{
    /// <summary>
    /// Decoder of HERE's flexible polyline format: a header (version 1, precision, third
    /// dimension and its precision) followed by zig-zag varint deltas in a URL-safe base64
    /// alphabet, two or three values per point.
    /// </summary>
    public static class PolylineEncoderDecoder
    {
        private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_";

        /// <summary>A decoded point; Z is the third dimension (elevation for HERE routes), null when absent.</summary>
        public class LatLngZ
        {
            public LatLngZ(double lat, double lng, double? z = null)
            {
                Lat = lat;
                Lng = lng;
                Z = z;
            }

            public double Lat { get; }

            public double Lng { get; }

            public double? Z { get; }
        }

        /// <summary>
        /// Decodes a flexible polyline. Null or empty input gives an empty list; a malformed or
        /// truncated string throws an ArgumentException.
        /// </summary>
        public static List<LatLngZ> Decode(string encoded)
        {
            var points = new List<LatLngZ>();
            if (string.IsNullOrEmpty(encoded))
            {
                return points;
            }

            int index = 0;
            long version = DecodeUnsigned(encoded, ref index);
            if (version != 1)
            {
                throw new ArgumentException("Unsupported flexible polyline version " + version + ".", nameof(encoded));
            }

            long header = DecodeUnsigned(encoded, ref index);
            int precision = (int)(header & 15);
            int thirdDimension = (int)((header >> 4) & 7);
            int thirdDimensionPrecision = (int)((header >> 7) & 15);
            double factor = Math.Pow(10, precision);
            double thirdDimensionFactor = Math.Pow(10, thirdDimensionPrecision);
            bool hasZ = thirdDimension != 0;

            long lat = 0;
            long lng = 0;
            long z = 0;
            while (index < encoded.Length)
            {
                lat += DecodeSigned(encoded, ref index);
                lng += DecodeSigned(encoded, ref index);
                if (hasZ)
                {
                    z += DecodeSigned(encoded, ref index);
                    points.Add(new LatLngZ(lat / factor, lng / factor, z / thirdDimensionFactor));
                }
                else
                {
                    points.Add(new LatLngZ(lat / factor, lng / factor));
                }
            }

            return points;
        }

        private static long DecodeUnsigned(string encoded, ref int index)
        {
            long result = 0;
            int shift = 0;
            while (true)
            {
                if (index >= encoded.Length)
                {
                    throw new ArgumentException("Truncated flexible polyline.", nameof(encoded));
                }

                int value = Alphabet.IndexOf(encoded[index++]);
                if (value < 0)
                {
                    throw new ArgumentException("Invalid character in flexible polyline.", nameof(encoded));
                }

                result |= (long)(value & 0x1F) << shift;
                if ((value & 0x20) == 0)
                {
                    return result;
                }

                shift += 5;
            }
        }

        private static long DecodeSigned(string encoded, ref int index)
        {
            long value = DecodeUnsigned(encoded, ref index);
            return (value & 1) != 0 ? ~(value >> 1) : (value >> 1);
        }
    }
}
