using System;
using System.Globalization;

namespace DorsaTia.Helpers
{
    public class DoubleHelper
    {
        /// <summary>
        /// Parses with the invariant culture so "1.5" reads the same on every machine; returns null
        /// instead of throwing on bad input.
        /// </summary>
        public static double? TryParseEx(string text)
        {
            // Only a leading sign and a decimal point are allowed, so "1,000", "1e5" and
            // surrounding spaces all give null.
            if (Double.TryParse(text, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var value))
            {
                return value;
            }
            return null;
        }
        
        /// <summary>
        /// Exchange a and b, but only if both have values
        /// </summary>
        public static void Exchange(ref double? a, ref double? b)
        {
            // If either side is null nothing moves, so a value is never swapped into a null slot.
            if (a.HasValue && b.HasValue)
            {
                double static_a = a.Value;
                double static_b = b.Value;
                a = static_b;
                b = static_a;
            }
        }

        /// <summary>
        /// Check if two doubles are equal with a given precision
        /// </summary>
        /// <param name="precision">Number of decimal places</param>
        public static bool EqualsWithPrecision(double a, double b, int precision)
        {
            // https://stackoverflow.com/a/50326371
            return Math.Round(a, precision, MidpointRounding.ToEven).Equals(Math.Round(b, precision, MidpointRounding.ToEven));
        }

        /// <summary>
        /// Check if two doubles are equal with a given precision
        /// </summary>
        /// <param name="precision">Number of decimal places</param>
        public static bool EqualsWithPrecision(double? a, double? b, int precision)
        {
            // A null on either side counts as unequal, even when both are null.
            if (!a.HasValue || !b.HasValue)
            {
                return false;
            }
            // https://stackoverflow.com/a/50326371
            return Math.Round(a.Value, precision, MidpointRounding.ToEven).Equals(Math.Round(b.Value, precision, MidpointRounding.ToEven));
        }

        /// <summary>
        /// Check if two doubles are equal with a given precision
        /// </summary>
        /// <param name="precision">Number of decimal places</param>
        public static bool EqualsWithPrecision(double? a, double b, int precision)
        {
            // A null value never equals a number.
            if (!a.HasValue)
            {
                return false;
            }
            // https://stackoverflow.com/a/50326371
            return Math.Round(a.Value, precision, MidpointRounding.ToEven).Equals(Math.Round(b, precision, MidpointRounding.ToEven));
        }
    }
}
