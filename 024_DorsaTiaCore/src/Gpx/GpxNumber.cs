/*
 * Converts numbers, flags and times between .NET values and GPX text, using the invariant culture
 * so the decimal separator is a dot on any locale.
 */
using System.Globalization;

namespace DorsaTia.Core.Gpx;

/// <summary>
/// Number and time formats of GPX files (invariant culture, ISO 8601 UTC times).
/// </summary>
public static class GpxNumber
{
    public static string ToGpxString(double value) => value.ToString("0.##########", CultureInfo.InvariantCulture);

    public static string ToGpxString(double? value) => value.HasValue ? ToGpxString(value.Value) : null;

    public static string ToGpxString(int value) => value.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// Local times are converted to UTC first, while Utc and Unspecified values are written as they
    /// are with a Z suffix. The F digits drop trailing zero fractions.
    /// </summary>
    public static string ToGpxString(DateTime value) =>
        (value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : value).ToString("yyyy-MM-ddTHH:mm:ss.FFFFFFFZ", CultureInfo.InvariantCulture);

    public static double? ParseDouble(string text) =>
        double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : null;

    /// <summary>
    /// Falls back to a rounded double, so "3.6" gives 4; Math.Round rounds halves to even, so "2.5"
    /// gives 2.
    /// </summary>
    public static int? ParseInt(string text) =>
        int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v
        : ParseDouble(text) is double d ? (int)Math.Round(d) : null;

    /// <summary>
    /// Accepts "true" and "false" in any letter case, plus "1" and "0"; anything else gives null.
    /// </summary>
    public static bool? ParseBool(string text) =>
        bool.TryParse(text, out var v) ? v : text == "1" ? true : text == "0" ? false : null;

    /// <summary>GPX times are UTC; they are returned as UTC DateTime values.</summary>
    public static DateTime? ParseDateTime(string text) =>
        DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var v) ? v : null;
}
