/*
 * Provides unit conversion, rounding, comparison, validity and formatting helpers as extension
 * methods on double and double?. The conversions share two public factors, multiplying one way and
 * dividing the other. The nullable overloads mirror the plain ones and decide what null turns
 * into. Round(double?) relies on IsValid(double?) to route null, NaN and infinities to a default.
 */
using System;

namespace LineChartControl.Extensions
{
    public static class DoubleExtensions
    {
        /// <summary>
        /// 10 km times 0.621371 gives 6.21371 miles; the reverse methods divide by the same factor,
        /// so a round trip returns the input up to floating-point error.
        /// </summary>
        public static readonly double KilometerToMileFactor = 0.621371;
        public static readonly double MeterToFeetFactor = 3.28084;

        public static double? KilometresToMiles(this double? kilometre)
        {
            // A null input yields 0 rather than null, and the other three nullable conversions
            // behave the same way.
            return kilometre.HasValue ? kilometre * KilometerToMileFactor : 0;
        }

        public static double? MilesToKilometres(this double? mile)
        {
            return mile.HasValue ? mile / KilometerToMileFactor : 0;
        }

        public static double? MetresToFeet(this double? metres)
        {
            return metres.HasValue ? metres * MeterToFeetFactor : 0;
        }

        public static double? FeetToMetres(this double? feet)
        {
            return feet.HasValue ? feet / MeterToFeetFactor : 0;
        }

        public static double KilometresToMiles(this double kilometre)
        {
            return kilometre * KilometerToMileFactor;
        }

        public static double MilesToKilometres(this double mile)
        {
            return mile / KilometerToMileFactor;
        }

        public static double MetresToFeet(this double metres)
        {
            return metres * MeterToFeetFactor;
        }

        public static double FeetToMetres(this double feet)
        {
            return feet / MeterToFeetFactor;
        }

        public static bool EqualsWithPrecision(this double a, double b, int precision)
        {
            // Both values are rounded with banker's rounding before comparing: at precision 0, 2.5
            // and 2.4 both become 2 and match, while 3.5 becomes 4 and does not match 3.4.
            return Math.Round(a, precision, MidpointRounding.ToEven).Equals(Math.Round(b, precision, MidpointRounding.ToEven));
        }

        public static bool EqualsWithPrecision(this double? a, double? b, int precision)
        {
            // Null on either side gives false, even when both are null.
            if (a == null || b == null)
            {
                return false;
            }

            return Math.Round(a.Value, precision, MidpointRounding.ToEven).Equals(Math.Round(b.Value, precision, MidpointRounding.ToEven));
        }

        public static double Round(this double value, int decimals, double? defaultValue = default(double?))
        {
            // NaN becomes the given default, or 0 when none is given; infinities pass through
            // Math.Round unchanged.
            if (double.IsNaN(value))
            {
                return defaultValue ?? 0;
            }
            return Math.Round(value, decimals);
        }

        public static double? Round(this double? d, int decimals, double? defaultValue = default(double?))
        {
            // Null, NaN and both infinities return defaultValue, which is null unless the caller
            // supplies one.
            if (!d.IsValid())
            {
                return defaultValue;
            }

            return Math.Round(d.Value, decimals);
        }

        /// <summary>
        /// False for null, NaN or either infinity; every finite value, zero included, is valid.
        /// </summary>
        public static bool IsValid(this double? d)
        {
            if (d == null)
            {
                return false;
            }

            if (d.HasValue == false)
            {
                return false;
            }

            if (double.IsNaN(d.Value))
            {
                return false;
            }

            if (double.IsInfinity(d.Value))
            {
                return false;
            }

            if (double.IsPositiveInfinity(d.Value))
            {
                return false;
            }

            if (double.IsNegativeInfinity(d.Value))
            {
                return false;
            }

            return true;
        }

        public static bool IsValid(this double d)
        {
            if (double.IsNaN(d))
            {
                return false;
            }

            if (double.IsInfinity(d))
            {
                return false;
            }

            if (double.IsPositiveInfinity(d))
            {
                return false;
            }

            if (double.IsNegativeInfinity(d))
            {
                return false;
            }

            return true;
        }

        public static string GetFormattedString(this double doubleValue, int decimals, string unit)
        {
            // Math.Round uses banker's rounding by default, and interpolation formats with the
            // current culture: 3.14159 with 2 decimals and "km" gives "3.14 km" where the decimal
            // separator is a point.
            return $"{Math.Round(doubleValue, decimals)} {unit}";
        }

        public static string GetFormattedString(this double? doubleValue, int decimals, string unit)
        {
            // A null value gives a null string rather than the unit on its own.
            if (doubleValue.HasValue)
            {
                return $"{Math.Round(doubleValue.Value, decimals)} {unit}";
            }
            return null;
        }

    }
}
