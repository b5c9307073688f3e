/*
 * Reads a lodging out of HTML source. Lies first takes each JSON-LD script block in page order,
 * parses it and walks every object in it, returning the first one whose @type is a lodging type
 * and that has a name. Only when no block yields a lodging does it fall back to og:title and the
 * address and location meta tags. IstHotelseite separately judges a URL by its path segments.
 */
namespace DorsaTia.App.ViewModels;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using DorsaTia.Core.Hotels;

/// <summary>
/// Liest aus der Quelle einer Hotelseite die Unterkunft: Name, Anschrift und Ort aus den
/// strukturierten Angaben der Seite (schema.org als JSON-LD), ersatzweise aus den
/// Open-Graph- und Orts-Metaangaben.
/// </summary>
public static class HotelSeitenLeser
{
    private static readonly HashSet<string> Unterkunftstypen = new(StringComparer.OrdinalIgnoreCase)
    {
        "Hotel", "LodgingBusiness", "Motel", "Hostel", "Resort", "BedAndBreakfast",
        "Campground", "VacationRental", "Apartment", "GuestHouse",
    };

    /// <summary>Eine Seite einer einzelnen Unterkunft: http(s) mit einem Pfadabschnitt "hotel".</summary>
    public static bool IstHotelseite(string? adresse)
    {
        // Only absolute URIs pass, so a relative path such as "/hotel/x" returns false.
        if (string.IsNullOrWhiteSpace(adresse) || !Uri.TryCreate(adresse, UriKind.Absolute, out Uri? uri))
            return false;
        if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            return false;
        // Whole segments are compared: "/de/hotel/abc" counts, "/hotelpage" does not.
        return uri.AbsolutePath
            .Split('/', StringSplitOptions.RemoveEmptyEntries)
            .Any(abschnitt => abschnitt.Equals("hotel", StringComparison.OrdinalIgnoreCase)
                || abschnitt.Equals("hotels", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Die Unterkunft der Seite, oder null, wenn die Seite keinen Namen nennt.</summary>
    public static HotelFund? Lies(string? quelltext)
    {
        if (string.IsNullOrWhiteSpace(quelltext))
            return null;

        // A block with no lodging, or one that fails to parse, gives null and the loop moves on to
        // the next block.
        foreach (Match block in JsonLdBlock.Matches(quelltext))
        {
            HotelFund? fund = AusJsonLd(block.Groups["json"].Value);
            if (fund != null)
                return fund;
        }

        // Ohne strukturierte Angaben: Titel und Ort aus den Metaangaben.
        string? name = Meta(quelltext, "og:title");
        // Without og:title there is no name, so address tags alone give no result.
        if (string.IsNullOrWhiteSpace(name))
            return null;
        string strasse = Meta(quelltext, "og:street-address") ?? string.Empty;
        // Empty parts are skipped; e.g. only a street "Weg 2" and a locality "Ort" give "Weg 2,
        // Ort". Meta has already HTML-decoded each value.
        string adresse = string.Join(", ", new[]
        {
            strasse,
            Meta(quelltext, "og:postal-code"),
            Meta(quelltext, "og:locality"),
            Meta(quelltext, "og:country-name"),
        }.Where(t => !string.IsNullOrWhiteSpace(t)));
        // place:location tags take precedence over og:latitude; a missing value or one with a
        // decimal comma such as "48,1" gives a null coordinate.
        double? breite = Zahl(Meta(quelltext, "place:location:latitude") ?? Meta(quelltext, "og:latitude"));
        double? laenge = Zahl(Meta(quelltext, "place:location:longitude") ?? Meta(quelltext, "og:longitude"));
        return new HotelFund(name.Trim(), adresse, strasse, breite, laenge);
    }

    private static HotelFund? AusJsonLd(string json)
    {
        // Only JsonException is caught, and it ends the search in this block with null even if a
        // later object would have matched.
        try
        {
            using JsonDocument dokument = JsonDocument.Parse(json);
            foreach (JsonElement knoten in Knoten(dokument.RootElement))
            {
                // The name may come from a JSON string or a number; later objects in the same
                // block are not examined once one is returned.
                if (!IstUnterkunft(knoten) || Text(knoten, "name") is not { Length: > 0 } name)
                    continue;

                string strasse = string.Empty;
                string adresse = string.Empty;
                if (knoten.TryGetProperty("address", out JsonElement anschrift))
                {
                    // address may be a plain string, taken as is, or an object; any other kind
                    // leaves both street and address empty.
                    if (anschrift.ValueKind == JsonValueKind.String)
                    {
                        adresse = anschrift.GetString() ?? string.Empty;
                    }
                    else if (anschrift.ValueKind == JsonValueKind.Object)
                    {
                        strasse = Text(anschrift, "streetAddress") ?? string.Empty;
                        // addressCountry may itself be an object whose name is used, or a plain
                        // value.
                        string? land = anschrift.TryGetProperty("addressCountry", out JsonElement l) && l.ValueKind == JsonValueKind.Object
                            ? Text(l, "name") : Text(anschrift, "addressCountry");
                        // Postal code and locality form one part joined by a space; e.g. "Weg 2",
                        // 12345, "Ort", "DE" give "Weg 2, 12345 Ort, DE".
                        adresse = string.Join(", ", new[]
                        {
                            strasse,
                            string.Join(" ", new[] { Text(anschrift, "postalCode"), Text(anschrift, "addressLocality") }
                                .Where(t => !string.IsNullOrWhiteSpace(t))),
                            land,
                        }.Where(t => !string.IsNullOrWhiteSpace(t)));
                    }
                }

                double? breite = null, laenge = null;
                if (knoten.TryGetProperty("geo", out JsonElement geo) && geo.ValueKind == JsonValueKind.Object)
                {
                    breite = Zahl(Text(geo, "latitude"));
                    laenge = Zahl(Text(geo, "longitude"));
                }
                // The JSON text can still hold HTML entities such as &amp;, so the name and
                // address are decoded here.
                return new HotelFund(WebUtility.HtmlDecode(name).Trim(), WebUtility.HtmlDecode(adresse),
                    WebUtility.HtmlDecode(strasse), breite, laenge);
            }
        }
        catch (JsonException)
        {
            // Ein unlesbarer Block wird übergangen.
        }
        return null;
    }

    /// <summary>Alle Objekte des Dokuments: die Wurzel, Listen und "@graph".</summary>
    private static IEnumerable<JsonElement> Knoten(JsonElement element)
    {
        // Arrays and @graph lists are flattened recursively, and each object is yielded before its
        // @graph entries, so an outer lodging is found first.
        if (element.ValueKind == JsonValueKind.Array)
        {
            foreach (JsonElement eintrag in element.EnumerateArray())
                foreach (JsonElement k in Knoten(eintrag))
                    yield return k;
        }
        else if (element.ValueKind == JsonValueKind.Object)
        {
            yield return element;
            if (element.TryGetProperty("@graph", out JsonElement graph))
                foreach (JsonElement k in Knoten(graph))
                    yield return k;
        }
    }

    private static bool IstUnterkunft(JsonElement knoten)
    {
        if (!knoten.TryGetProperty("@type", out JsonElement typ))
            return false;
        // An array of types qualifies if any one of its string entries is a lodging type.
        return typ.ValueKind switch
        {
            JsonValueKind.String => Unterkunftstypen.Contains(typ.GetString() ?? string.Empty),
            JsonValueKind.Array => typ.EnumerateArray().Any(t => t.ValueKind == JsonValueKind.String
                && Unterkunftstypen.Contains(t.GetString() ?? string.Empty)),
            _ => false,
        };
    }

    private static string? Text(JsonElement objekt, string eigenschaft)
    {
        if (!objekt.TryGetProperty(eigenschaft, out JsonElement wert))
            return null;
        // Numbers come back as raw text so that numeric postal codes and coordinates survive;
        // other kinds such as booleans give null.
        return wert.ValueKind switch
        {
            JsonValueKind.String => wert.GetString(),
            JsonValueKind.Number => wert.GetRawText(),
            _ => null,
        };
    }

    private static double? Zahl(string? text) =>
        double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double wert) ? wert : null;

    private static string? Meta(string quelltext, string eigenschaft)
    {
        // Returns the decoded content of the first meta tag whose property or name matches; a
        // matching tag without a content attribute is passed over.
        foreach (Match meta in MetaTag.Matches(quelltext))
        {
            string tag = meta.Value;
            Match name = Regex.Match(tag, "(?:property|name)\\s*=\\s*[\"']([^\"']*)[\"']", RegexOptions.IgnoreCase);
            if (!name.Success || !name.Groups[1].Value.Equals(eigenschaft, StringComparison.OrdinalIgnoreCase))
                continue;
            Match inhalt = Regex.Match(tag, "content\\s*=\\s*[\"']([^\"']*)[\"']", RegexOptions.IgnoreCase);
            if (inhalt.Success)
                return WebUtility.HtmlDecode(inhalt.Groups[1].Value);
        }
        return null;
    }

    /// <summary>
    /// Singleline lets the lazy body span line breaks, and it ends at the first closing script tag.
    /// </summary>
    private static readonly Regex JsonLdBlock = new(
        "<script[^>]*type\\s*=\\s*[\"']application/ld\\+json[\"'][^>]*>(?<json>.*?)</script>",
        RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);

    private static readonly Regex MetaTag = new("<meta\\b[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
}
