using System.Text.Json;

namespace DorsaTia.App.Maps;

/// <summary>
/// Kachelbereiche der Offline-Karten als Längen-/Breitengrad-Fenster je Gebiet.
/// </summary>
public static class OfflineCoverageBounds
{
    /// <summary>Das Fenster eines Gebiets: West/Süd bis Ost/Nord in Grad.</summary>
    public readonly record struct RegionBounds(
        double MinLon,
        double MinLat,
        double MaxLon,
        double MaxLat)
    {
        /// <summary>
        /// Negative spans count as zero area; Parse only stores windows with positive width and
        /// height.
        /// </summary>
        public double Area => Math.Max(0, MaxLon - MinLon) * Math.Max(0, MaxLat - MinLat);

        /// <summary>Die Mitte des Fensters.</summary>
        public (double Lon, double Lat) Center() => ((MinLon + MaxLon) / 2, (MinLat + MaxLat) / 2);

        /// <summary>Nordwest-Ecke.</summary>
        public (double Lon, double Lat) NwLonLat() => (MinLon, MaxLat);

        /// <summary>Die vier Ecken als geschlossener Umriss.</summary>
        public (double Lon, double Lat)[] CornersLonLat() =>
        [
            (MinLon, MaxLat), (MaxLon, MaxLat), (MaxLon, MinLat), (MinLon, MinLat),
            (MinLon, MaxLat), // Rückkehr — die Geraden schließen
        ];

        /// <summary>Ob der Punkt im Fenster liegt; die Kanten zählen dazu.</summary>
        public bool Contains(double lon, double lat) =>
            lon >= MinLon && lon <= MaxLon && lat >= MinLat && lat <= MaxLat;

        /// <summary>Ob sich ein Fenster mit diesem Gebiet überschneidet.</summary>
        public bool Intersects(double minLon, double minLat, double maxLon, double maxLat) =>
            MinLon <= maxLon && MaxLon >= minLon && MinLat <= maxLat && MaxLat >= minLat;
    }

    /// <summary>Parst die Bereichstabelle → Gebiet-id → Fenster. Vertauschte Ecken werden geordnet,
    /// leere oder unvollständige Fenster übergangen.</summary>
    public static IReadOnlyDictionary<string, RegionBounds> Parse(string? json)
    {
        // Region ids are case-sensitive keys; a repeated id in the JSON keeps its last valid
        // window.
        var dict = new Dictionary<string, RegionBounds>(StringComparer.Ordinal);
        if (string.IsNullOrWhiteSpace(json)) return dict;
        try
        {
            using var doc = JsonDocument.Parse(json);
            if (doc.RootElement.ValueKind != JsonValueKind.Object) return dict;
            foreach (JsonProperty prop in doc.RootElement.EnumerateObject())
            {
                // Regions whose value is not an array are skipped without affecting the others.
                if (prop.Value.ValueKind != JsonValueKind.Array) continue;
                var numbers = new List<double>(4);
                foreach (JsonElement el in prop.Value.EnumerateArray())
                {
                    // Non-numeric entries are dropped before counting, so [1, "x", 2, 3, 4] still
                    // yields four numbers.
                    if (el.ValueKind == JsonValueKind.Number && el.TryGetDouble(out double d))
                        numbers.Add(d);
                }
                if (numbers.Count != 4) continue;
                // Corners may come in either order: [10, 50, 5, 45] becomes west 5, south 45, east
                // 10, north 50.
                double minLon = Math.Min(numbers[0], numbers[2]);
                double maxLon = Math.Max(numbers[0], numbers[2]);
                double minLat = Math.Min(numbers[1], numbers[3]);
                double maxLat = Math.Max(numbers[1], numbers[3]);
                // A window with zero width or height is skipped.
                if (maxLon <= minLon || maxLat <= minLat) continue;
                dict[prop.Name] = new RegionBounds(minLon, minLat, maxLon, maxLat);
            }
        }
        catch (Exception)
        {
            return dict; // Unlesbarer Rest = keine weiteren Gebiete
        }
        return dict;
    }

    /// <summary>Das kleinste Gebiet, das den Punkt enthält, oder null.</summary>
    public static string? RegionAt(IEnumerable<KeyValuePair<string, RegionBounds>> regions, double lon, double lat)
    {
        string? bestId = null;
        double bestArea = double.MaxValue;
        foreach (var pair in regions)
        {
            if (!pair.Value.Contains(lon, lat)) continue;
            double a = pair.Value.Area;
            // Strictly smaller wins, so on equal areas the first region in enumeration order is
            // kept; since edges count as inside, a point on a shared border goes to the smaller
            // region.
            if (a < bestArea)
            {
                bestArea = a;
                bestId = pair.Key;
            }
        }
        return bestId;
    }

    /// <summary>«hamburg-umland» ist ein Datenname, «Hamburg Umland» deren Anzeige.</summary>
    public static string PrettyId(string id)
    {
        if (string.IsNullOrEmpty(id)) return id;
        // Empty segments are dropped, so "a--b" becomes "A B" and an id made only of separators
        // becomes "".
        string[] parts = id.Split(new[] { '-', '_' }, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < parts.Length; i++)
        {
            string p = parts[i];
            // p[0] is never out of range because RemoveEmptyEntries leaves no empty parts.
            parts[i] = char.ToUpper(p[0], System.Globalization.CultureInfo.InvariantCulture) + p[1..];
        }
        return string.Join(' ', parts);
    }
}
