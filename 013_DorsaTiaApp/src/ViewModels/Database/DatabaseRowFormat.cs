/*
 * Turns nullable database values into display strings for grid columns, using a fixed en-US
 * culture so the decimal point does not follow the user's locale. Every helper returns an empty
 * string for a missing value, and the row classes call these helpers for each column.
 */
using System.Globalization;

namespace DorsaTia.App.ViewModels.Database;

public static class DatabaseRowFormat
{
    public const char StarFilled = '\uE1CF';
    public const char StarEmpty = '\uE1CE';

    private static readonly CultureInfo WpfKultur = CultureInfo.GetCultureInfo("en-US");

    public static string MaxFirstChars(string text, int max)
    {
        if (string.IsNullOrEmpty(text))
            return string.Empty;
        // Keeps only the first max characters, e.g. "abcdef" with max 4 gives "abcd".
        return text.Length <= max ? text : text[..max];
    }

    public static string Unit(double? value, string unit)
    {
        if (!value.HasValue)
            return string.Empty;

        // The "#" pattern rounds to a whole number, e.g. 12.6 with "km" gives "13 km"; a value
        // that rounds to zero prints no digits.
        return $"{value.Value.ToString("#", WpfKultur)} {unit}";
    }

    public static string Hoehe(double? meter)
        => Unit(meter.HasValue
            ? Core.Helpers.Einheiten.HoeheWert(meter.GetValueOrDefault())
            : (double?)null,
            Core.Helpers.Einheiten.HoehenEinheit);

    public static string Fixed5(double? value)
        => value.HasValue ? value.Value.ToString("0.00000", WpfKultur) : string.Empty;

    public static string Fixed1(double? value)
        => value.HasValue ? value.Value.ToString("0.0", WpfKultur) : string.Empty;

    public static string Date(DateTime? value)
        => value.HasValue ? value.Value.ToString("yyyy.MM.dd", WpfKultur) : string.Empty;

    public static string Duration(TimeSpan? value)
        => value.HasValue ? value.Value.ToString(@"dd\ hh\:mm", WpfKultur) : string.Empty;

    public static string Number(double? value)
        => value.HasValue ? value.Value.ToString("0.##", WpfKultur) : string.Empty;

    /// <summary>
    /// A null or negative rating gives no stars; 7 is clamped to five filled glyphs.
    /// </summary>
    public static string Stars(int? rating)
        => new(StarFilled, Math.Clamp(rating.GetValueOrDefault(), 0, 5));
}
