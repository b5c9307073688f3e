/*
 * Converts distances and elevations between metric and imperial units, compares doubles after
 * rounding, rounds with a fallback for NaN, screens out NaN and infinities, and formats values
 * with a unit suffix. The unit-aware ToMiles and ToFeet overloads convert only when the
 * GpxDistanceUnit is Miles, so that one setting switches both distances and elevations; any other
 * unit passes the value through unchanged.
 */
using System;
using DorsaTia.Core.Gpx;

namespace DorsaTia.Extensions;

public static class DoubleExtensions
{
    /// <summary>
    /// Miles per kilometre: 10 km gives 6.21371 miles. MilesToKilometres divides by the same
    /// factor, so the two invert each other.
    /// </summary>
    public static readonly double KilometerToMileFactor = 0.621371;
    /// <summary>
    /// Feet per metre: 100 m gives 328.084 ft.
    /// </summary>
    public static readonly double MeterToFeetFactor = 3.28084;

    /// <summary>
    /// A null input yields 0 rather than null, and the same holds for the other three nullable
    /// conversions.
    /// </summary>
    public static double? KilometresToMiles(this double? kilometre)
    {
        return kilometre.HasValue ? kilometre.Value * KilometerToMileFactor : 0;
    }

    public static double? MilesToKilometres(this double? mile)
    {
        return mile.HasValue ? mile.Value / KilometerToMileFactor : 0;
    }

    public static double? MetresToFeet(this double? metres)
    {
        return metres.HasValue ? metres.Value * MeterToFeetFactor : 0;
    }

    public static double? FeetToMetres(this double? feet)
    {
        return feet.HasValue ? feet.Value / MeterToFeetFactor : 0;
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

    /// <summary>
    /// With Miles a null input becomes 0, but with any other unit null passes through, so the
    /// result can still be null.
    /// </summary>
    public static double? ToMiles(this double? kilometre, GpxDistanceUnit distanceUnit)
    {
        return distanceUnit == GpxDistanceUnit.Miles ? kilometre.HasValue ? kilometre.Value * KilometerToMileFactor : 0 : kilometre;
    }

    public static double? ToFeet(this double? metres, GpxDistanceUnit distanceUnit)
    {
        return distanceUnit == GpxDistanceUnit.Miles ? metres.HasValue ? metres.Value * MeterToFeetFactor : 0 : metres;
    }

    /// <summary>
    /// Unlike ToMiles, null maps to 0 for every unit, so the result is never null.
    /// </summary>
    public static double ToMilesEx(this double? kilometre, GpxDistanceUnit distanceUnit)
    {
        return distanceUnit == GpxDistanceUnit.Miles ? kilometre == null ? 0 : kilometre.Value * KilometerToMileFactor : kilometre == null ? 0 : kilometre.Value;
    }

    public static double ToFeetEx(this double? metres, GpxDistanceUnit distanceUnit)
    {
        return distanceUnit == GpxDistanceUnit.Miles ? metres == null ? 0 : metres.Value * MeterToFeetFactor : metres == null ? 0 : metres.Value;
    }

    public static double ToMiles(this double kilometre, GpxDistanceUnit distanceUnit)
    {
        return distanceUnit == GpxDistanceUnit.Miles ? kilometre * KilometerToMileFactor : kilometre;
    }

    public static double ToFeet(this double metres, GpxDistanceUnit distanceUnit)
    {
        return distanceUnit == GpxDistanceUnit.Miles ? metres * MeterToFeetFactor : metres;
    }

    /// <summary>
    /// Both values are rounded with banker's rounding before they are compared. With precision 1,
    /// 0.25 and 0.2 are equal, because 0.25 rounds to 0.2. Without a precision whole numbers are
    /// compared (window and screen positions).
    /// </summary>
    public static bool EqualsWithPrecision(this double a, double b, int precision = 0)
    {
        return Math.Round(a, precision, MidpointRounding.ToEven).Equals(Math.Round(b, precision, MidpointRounding.ToEven));
    }

    /// <summary>
    /// Returns false when either side is null, including when both are null.
    /// </summary>
    public static bool EqualsWithPrecision(this double? a, double? b, int precision)
    {
        if (a == null || b == null) return false;
        return Math.Round(a.Value, precision, MidpointRounding.ToEven).Equals(Math.Round(b.Value, precision, MidpointRounding.ToEven));
    }

    public static bool EqualsWithPrecision(this double? a, double b, int precision)
    {
        if (a == null) return false;
        return Math.Round(a.Value, precision, MidpointRounding.ToEven).Equals(Math.Round(b, precision, MidpointRounding.ToEven));
    }

    /// <summary>
    /// NaN returns defaultValue, or 0.0 if none is given, and infinities pass through unchanged.
    /// Midpoints use Math.Round's default banker's rounding, so 2.5 rounded to 0 decimals gives 2.
    /// </summary>
    public static double Round(this double value, int decimals, double? defaultValue = null)
    {
        if (double.IsNaN(value))
            return defaultValue ?? 0.0;

        return Math.Round(value, decimals);
    }

    /// <summary>
    /// Null, NaN and both infinities return defaultValue, which may itself be null.
    /// </summary>
    public static double? Round(this double? d, int decimals, double? defaultValue = null)
    {
        if (!d.IsValid())
            return defaultValue;

        return Math.Round(d.Value, decimals);
    }

    /// <summary>
    /// Valid means the value is present, not NaN and finite.
    /// </summary>
    public static bool IsValid(this double? d)
    {
        if (d == null || !d.HasValue) return false;
        if (double.IsNaN(d.Value)) return false;
        if (double.IsInfinity(d.Value)) return false;
        if (double.IsPositiveInfinity(d.Value)) return false;
        if (double.IsNegativeInfinity(d.Value)) return false;
        return true;
    }

    public static bool IsValid(this double d)
    {
        if (double.IsNaN(d)) return false;
        if (double.IsInfinity(d)) return false;
        if (double.IsPositiveInfinity(d)) return false;
        if (double.IsNegativeInfinity(d)) return false;
        return true;
    }

    /// <summary>
    /// Rounds with banker's rounding and puts one space before the unit: 1.25 at one decimal with
    /// "km" gives 1.2 km, with the decimal separator following the current culture.
    /// </summary>
    public static string GetFormattedString(this double doubleValue, int decimals, string unit)
    {
        return $"{Math.Round(doubleValue, decimals)} {unit}";
    }

    /// <summary>
    /// A null value returns null rather than a string holding only the unit.
    /// </summary>
    public static string GetFormattedString(this double? doubleValue, int decimals, string unit)
    {
        return doubleValue == null ? null : $"{Math.Round(doubleValue.Value, decimals)} {unit}";
    }
}
