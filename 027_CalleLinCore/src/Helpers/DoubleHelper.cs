/*
 * Small numeric helpers: strict invariant-culture parsing to a nullable double, a swap of two
 * nullable values, and equality after rounding both sides to a given number of decimals.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace CalleLin.Core.Helpers
{
    public class DoubleHelper
    {
        /// <summary>
        /// Allows only a leading sign and a '.' decimal point, so "-12.5" gives -12.5, while
        /// "1,000", "1e3" or text with surrounding spaces gives null.
        /// </summary>
        public static double? TryParseEx(string text)
        {
            if (double.TryParse(text, global::System.Globalization.NumberStyles.AllowLeadingSign | global::System.Globalization.NumberStyles.AllowDecimalPoint, global::System.Globalization.CultureInfo.InvariantCulture, out double result))
                return result;

            return null;
        }

        /// <summary>
        /// Swaps only when both hold values; if either is null, both keep their values.
        /// </summary>
        public static void Exchange(ref double? a, ref double? b)
        {
            if (a.HasValue && b.HasValue)
            {
                var tmp = a.Value;
                a = b.Value;
                b = tmp;
            }
        }

        /// <summary>
        /// 1.2341 and 1.2344 at precision 3 are equal, but 1.2344 and 1.2346 are not, because they
        /// round to 1.234 and 1.235.
        /// </summary>
        public static bool EqualsWithPrecision(double a, double b, int precision)
        {
            return Math.Round(a, precision, MidpointRounding.ToEven).Equals(Math.Round(b, precision, MidpointRounding.ToEven));
        }

        /// <summary>
        /// Returns false when either side is null, including when both are.
        /// </summary>
        public static bool EqualsWithPrecision(double? a, double? b, int precision)
        {
            if (!a.HasValue || !b.HasValue)
                return false;

            return Math.Round(a.Value, precision, MidpointRounding.ToEven).Equals(Math.Round(b.Value, precision, MidpointRounding.ToEven));
        }

        public static bool EqualsWithPrecision(double? a, double b, int precision)
        {
            if (!a.HasValue)
                return false;

            return Math.Round(a.Value, precision, MidpointRounding.ToEven).Equals(Math.Round(b, precision, MidpointRounding.ToEven));
        }
    }
}
