/*
 * An immutable point with latitude, longitude and an optional altitude, and the text form
 * "lat,lon,alt" in invariant culture. ToString writes that form, TryParse reads it, and the
 * converter uses both to store a location in JSON as a single string. IsValid checks only NaN and
 * the latitude and longitude ranges. Parsing accepts any numbers.
 */
using Newtonsoft.Json;

namespace DorsaTia.App.Services.RegionalOffers;

public sealed record class RegionalOfferLocation(double Latitude, double Longitude, double Altitude = 0)
{
    public bool IsValid => 
        !double.IsNaN(Latitude) && !double.IsNaN(Longitude) &&
        Latitude is >= -90 and <= 90 && Longitude is >= -180 and <= 180;

    /// <summary>
    /// The "R" round-trip format lets TryParse restore the same doubles. For example, (48.1, 11.5)
    /// gives "48.1,11.5,0".
    /// </summary>
    public override string ToString()
        => string.Join(",",
            [Latitude.ToString("R", System.Globalization.CultureInfo.InvariantCulture),
            Longitude.ToString("R", System.Globalization.CultureInfo.InvariantCulture),
            Altitude.ToString("R", System.Globalization.CultureInfo.InvariantCulture)]);

    public static RegionalOfferLocation? TryParse(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;

        var parts = text.Split(',');
        // A text with fewer than two comma parts yields null. Parts beyond the third are ignored.
        if (parts.Length < 2) return null;

        // Invariant culture requires a decimal point, never a decimal comma, which is why the
        // comma can serve as the separator.
        if (!double.TryParse(parts[0].Trim(),
                System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture,
                out var lat) ||
            !double.TryParse(parts[1].Trim(),
                System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture,
                out var lon))
            return null;

        var alt = 0.0;
        // A missing or unreadable altitude leaves alt at 0 and does not fail the parse.
        if (parts.Length > 2)
            double.TryParse(parts[2].Trim(),
                System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture,
                out alt);

        return new(lat, lon, alt);
    }

    /// <summary>
    /// Koordinaten auf n Stellen gerundet (Höhe unverändert).
    /// </summary>
    public RegionalOfferLocation Rounded(int digits = 6)
        => new(Math.Round(Latitude, digits), Math.Round(Longitude, digits), Altitude);
}

public sealed class RegionalOfferLocationConverter : JsonConverter<RegionalOfferLocation>
{
    public override void WriteJson(
        JsonWriter writer,
        RegionalOfferLocation? value,
        JsonSerializer serializer)
    {
        if (value is null)
        {
            writer.WriteNull();
            return;
        }

        writer.WriteValue(value.ToString());
    }

    public override RegionalOfferLocation? ReadJson(
        JsonReader reader,
        Type objectType,
        RegionalOfferLocation? existingValue,
        bool hasExistingValue,
        JsonSerializer serializer)
    {
        // Any token other than a string, including a JSON null, yields null.
        if (reader.TokenType != JsonToken.String)
            return null;

        // An unparseable string also yields null rather than an exception.
        return RegionalOfferLocation.TryParse((string)reader.Value!);
    }
}
