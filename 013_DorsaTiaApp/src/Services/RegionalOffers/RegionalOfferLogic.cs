using Newtonsoft.Json;

namespace DorsaTia.App.Services.RegionalOffers;

/// <summary>
/// Die Logik der Regionalangebote — Parsen, Zusammenführen der eigenen
/// und der Azure-Angebote, Auswahl und Cache-Frist.
/// </summary>
public static class RegionalOfferLogic
{
    /// <summary>
    /// Regionalangebote mit höchstens diesem Durchmesser (Entfernung
    /// NW↔SO) gelten als lokale Regionalangebote.
    /// </summary>
    public const double LocalRegionMaxDiameterKm = 200;

    /// <summary>
    /// Manuell angelegte Angebote dürfen am Bearbeiten-Speichern höchstens
    /// diesen Durchmesser haben.
    /// </summary>
    public const double MaxEditableDiameterKm = 1414;

    /// <summary>
    /// Die Regionalangebots-Liste wird einmal pro Woche neu von Azure geholt.
    /// </summary>
    public static readonly TimeSpan CacheLifetime = TimeSpan.FromDays(7);

    /// <summary>
    /// Azure-JSON in Angebote umwandeln (leere Einträge werden übergangen).
    /// </summary>
    public static List<RegionalOffer> Parse(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return new();

        // Entries spelled "NortWest" in the JSON are renamed so they still bind to the NorthWest
        // property.
        json = json.Replace("\"NortWest\":", "\"NorthWest\":");

        var result = JsonConvert.DeserializeObject<List<RegionalOffer>>(json);
        // Null array entries are dropped; malformed JSON throws here, and callers rely on that.
        return result?.Where(o => o is not null).ToList() ?? new();
    }

    public static string Serialize(IEnumerable<RegionalOffer> offers)
        => JsonConvert.SerializeObject(offers.ToList(),
            Formatting.Indented);

    /// <summary>
    /// Eigene und Azure-Angebote zusammenführen — jeweils nach Durchmesser
    /// sortiert, eigene zuerst; ein gleiches Angebot (IsMatch) nur einmal.
    /// </summary>
    public static List<RegionalOffer> Merge(
        IEnumerable<RegionalOffer>? custom,
        IEnumerable<RegionalOffer>? server)
    {
        var result = new List<RegionalOffer>();

        // Offers are sorted by size, smallest first; duplicates within the custom list keep only
        // the smallest.
        foreach (var offer in (custom ?? Enumerable.Empty<RegionalOffer>())
                     .Where(o => o.Diameter.HasValue)
                     .OrderBy(o => o.Diameter))
        {
            if (result.Any(o => o.IsMatch(offer)))
                continue;

            // Whatever comes from the custom source is marked custom, even if the flag was not
            // stored in the file.
            offer.IsCustom = true;
            result.Add(offer);
        }

        foreach (var offer in (server ?? Enumerable.Empty<RegionalOffer>())
                     .Where(o => o.Diameter.HasValue)
                     .OrderBy(o => o.Diameter))
        {
            // A server offer that matches a custom one is dropped, so the user's version (with its
            // Url) wins.
            if (!result.Any(o => o.IsMatch(offer)))
                result.Add(offer);
        }

        return result;
    }

    /// <summary>
    /// Passendes Angebot zur Position — unter den kleinsten Angeboten mit
    /// gleichem ISO-Code zufällig eines, sofern lokal; sonst zufällig
    /// eines aller passenden Angebote.
    /// </summary>
    public static RegionalOffer? FindMatchingOffer(
        IEnumerable<RegionalOffer> offers,
        string? isoCode,
        double lat,
        double lon,
        Random random)
    {
        if (double.IsNaN(lat) || double.IsNaN(lon)
            || lat < -90 || lat > 90
            || lon < -180 || lon > 180)
            return null;

        // The ISO code must match exactly; a null code matches only offers whose code is "" ...
        // never, since codes are never null.
        var matches = offers
            .Where(r => r.Diameter.HasValue && r.ISOCode == isoCode)
            .OrderBy(r => r.Diameter)
            .Where(r => r.Contains(lat, lon))
            .ToList();

        if (matches.Count == 1)
            return matches[0];
        if (matches.Count == 0)
            return null;

        // Matches are sorted ascending, so the first group holds every offer sharing the smallest
        // diameter.
        var smallest = matches.GroupBy(r => r.Diameter).First().ToList();
        var pick = smallest[random.Next(0, smallest.Count)];
        // Example: smallest match 150 km is returned, since it is below 200; if the smallest were
        // 300 km, any match of any size is picked at random.
        if (pick.Diameter < LocalRegionMaxDiameterKm)
            return pick;

        return matches[random.Next(0, matches.Count)];
    }

    /// <summary>
    /// Der letzte Punkt der Liste (erst ab zwei Punkten).
    /// </summary>
    public static (double lat, double lon)? ReferencePoint(IReadOnlyList<(double lat, double lon)> points)
    {
        if (points is null || points.Count < 2)
            return null;

        // points[^1] is the last point; a single point gives no reference.
        return points[^1];
    }

    /// <summary>
    /// Der Cache gilt CacheLifetime lang — bei forceDownload nie.
    /// </summary>
    public static bool IsCacheFresh(
        DateTime? cacheCreated,
        DateTime today,
        bool forceDownload)
        => cacheCreated is { } created &&
            !forceDownload &&
           created + CacheLifetime >= today.Date;

    /// <summary>
    /// Reine Amazon-Links nimmt der Browser — der interne 
    /// Web-Viewer liefert dafür nur "Seite kann nicht angezeigt werden".
    /// </summary>
    public static bool OpensExternally(string? url)
        => url?.StartsWith("https://amzn.to/", StringComparison.OrdinalIgnoreCase) == true;

    /// <summary>
    /// Manuell angelegte Angebote dürfen am Bearbeiten-Speichern höchstens
    /// MaxEditableDiameterKm groß sein.
    /// </summary>
    public static bool CanSaveEditedOffer(RegionalOffer? offer)
        => offer?.Diameter is { } d && d < MaxEditableDiameterKm;

    /// <summary>
    /// Entfernung in km (Haversine, Erddurchmesser 12742 km).
    /// </summary>
    public static double DistanceKm(RegionalOfferLocation a, RegionalOfferLocation b)
    {
        var latRad = (b.Latitude - a.Latitude) * Math.PI / 180;
        var lonRad = (b.Longitude - a.Longitude) * Math.PI / 180;
        var latA = a.Latitude * Math.PI / 180;
        var latB = b.Latitude * Math.PI / 180;
        var h = Math.Sin(latRad / 2) * Math.Sin(latRad / 2)
            + Math.Cos(latA) * Math.Cos(latB) * Math.Sin(lonRad / 2) * Math.Sin(lonRad / 2);
        // 12742 km is twice the earth radius, so this is 2R·asin(√h); Min(1, …) keeps asin defined
        // when rounding pushes h slightly above 1.
        return 12742.0 * Math.Asin(Math.Min(1, Math.Sqrt(h)));
    }

    /// <summary>
    /// Eckpunkte des gleichen Regionalangebots — die Koordinaten sind 
    /// gerundet, daher kleiner Abstand (≤ 10 m) statt Gleichheit.
    /// </summary>
    public static bool IsSameLocation(
        RegionalOfferLocation a,
        RegionalOfferLocation b)
        => a is not null && b is not null && DistanceKm(a, b) <= 0.01;

    /// <summary>
    /// SHA-1 des Lizenzschlüssels — beim Werbelink-Protokoll.
    /// </summary>
    public static string? Sha1Hex(string? text)
        => string.IsNullOrEmpty(text) ? null :
            Convert.ToHexString(
                System.Security.Cryptography.SHA1.HashData(
                    System.Text.Encoding.UTF8.GetBytes(text)));
}
