/*
 * Reads a GeoJSON document from a file or stream and turns its Point features into PoiImportItems.
 * Parse accepts a FeatureCollection, whose features each go through FromFeature, or a single
 * Feature object at the root; any other root kind gives an empty list. FromFeature takes
 * coordinates as lon, lat and an optional elevation. It then fills the text fields from one of
 * three property layouts, with Str and Join normalizing the values. Features that are not points,
 * lack two readable coordinates or fail HasLocation are dropped without error.
 */
using System.Globalization;
using System.Text.Json;

namespace DorsaTia.App.Services.Pois;

/// <summary>
/// Parses GeoJSON <b>Point</b> features into POIs. Geometry is [lon,lat{,elevation}];
/// one Feature or a FeatureCollection both accepted. Google Maps exports are unpacked from their
/// Location/location properties: name = Title/name, description = business name, address = address
/// plus country code.
/// </summary>
public static class GeoJsonPoiParser
{
    public static List<PoiImportItem> ParseFile(string file, string? defaultType = null, string? defaultCategory = null)
    {
        // Parse sets no SourceFile itself. The path is stamped here on every returned item, after
        // the stream has been read.
        using var fs = File.OpenRead(file);
        var list = Parse(fs, defaultType, defaultCategory);
        foreach (var p in list) p.SourceFile = file;
        return list;
    }

    public static List<PoiImportItem> Parse(Stream stream, string? defaultType = null, string? defaultCategory = null)
    {
        var list = new List<PoiImportItem>();
        using var doc = JsonDocument.Parse(stream);
        var root = doc.RootElement;
        if (root.ValueKind != JsonValueKind.Object) return list;

        // Only a type of exactly "FeatureCollection" together with a features property takes this
        // branch. Anything else is handled as one Feature.
        if (root.TryGetProperty("type", out var t) && t.GetString() == "FeatureCollection"
            && root.TryGetProperty("features", out var features))
        {
            foreach (var f in features.EnumerateArray())
            {
                var p = FromFeature(f, defaultType, defaultCategory);
                if (p != null) list.Add(p);
            }
            return list;
        }

        var one = FromFeature(root, defaultType, defaultCategory);
        if (one != null) list.Add(one);
        return list;
    }

    public static PoiImportItem? FromFeature(JsonElement feature, string? defaultType, string? defaultCategory)
    {
        if (feature.ValueKind != JsonValueKind.Object) return null;
        if (!feature.TryGetProperty("geometry", out var geom) || geom.ValueKind != JsonValueKind.Object) return null;
        // The geometry type check ignores case, so "point" is accepted, while LineString or
        // Polygon features return null.
        if (!geom.TryGetProperty("type", out var gt) || !string.Equals(gt.GetString(), "Point", StringComparison.OrdinalIgnoreCase)) return null;
        if (!geom.TryGetProperty("coordinates", out var coords) || coords.ValueKind != JsonValueKind.Array) return null;

        var c = coords.EnumerateArray().ToList();
        if (c.Count < 2) return null;
        // GeoJSON puts longitude first: [8.5, 47.3, 410] gives lon 8.5, lat 47.3 and elevation
        // 410. A third value that is not numeric leaves Elevation null.
        if (!TryDouble(c[0], out double lon) || !TryDouble(c[1], out double lat)) return null;

        // Type and category start from the defaults. Only the generic layout below can override
        // them from properties.
        var poi = new PoiImportItem
        {
            Latitude = lat,
            Longitude = lon,
            Elevation = c.Count > 2 && TryDouble(c[2], out double el) ? el : (double?)null,
            TypeName = defaultType,
            CategoryName = defaultCategory
        };

        JsonElement props = default;
        bool hasProps = feature.TryGetProperty("properties", out props) && props.ValueKind == JsonValueKind.Object;

        // Three layouts are tried in order: a capitalized Location object, a lowercase location
        // object, then plain properties. Only the first match is read, so a feature with Location
        // never reads generic keys such as phone or hashtags.
        if (hasProps && props.TryGetProperty("Location", out var loc) && loc.ValueKind == JsonValueKind.Object)
        {
            string? address = Str(loc, "Address");
            string? businessName = Str(loc, "Business Name");
            string? country = Str(loc, "Country Code");
            poi.Name = Str(props, "Title");
            poi.Comment = Str(props, "Published");
            poi.Description = businessName;
            // Address and country code are joined with a space, e.g. "Main St 1" and "DE" give
            // "Main St 1 DE". If both are missing the result is null.
            poi.Address = Join(address, country);
            poi.WebSite = Str(props, "Google Maps URL");
        }
        else if (hasProps && props.TryGetProperty("location", out var loc2) && loc2.ValueKind == JsonValueKind.Object)
        {
            string? address = Str(loc2, "address");
            string? businessName = Str(loc2, "name");
            string? country = Str(loc2, "country_code");
            poi.Name = Str(props, "name");
            poi.Comment = Str(props, "date");
            poi.Description = businessName;
            poi.Address = Join(address, country);
            poi.WebSite = Str(props, "google_maps_url");
        }
        else if (hasProps)
        {
            // Each field takes the first listed key that holds a usable value, e.g. name before
            // Name before title.
            poi.Name = Str(props, "name") ?? Str(props, "Name") ?? Str(props, "title");
            poi.Comment = Str(props, "date") ?? Str(props, "Comment");
            poi.Description = Str(props, "description") ?? Str(props, "Description");
            poi.Address = Str(props, "address") ?? Str(props, "Address");
            poi.WebSite = Str(props, "google_maps_url") ?? Str(props, "url") ?? Str(props, "website");
            poi.Phone = Str(props, "phone") ?? Str(props, "Phone");
            poi.HashTags = Str(props, "hashtags");
            poi.TypeName = Str(props, "type") ?? defaultType;
            poi.CategoryName = Str(props, "category") ?? defaultCategory;
        }

        // A feature that fails HasLocation is discarded even after its properties were read.
        if (!poi.HasLocation) return null;
        // A missing name is filled from the description, then from a date property, then from a
        // fixed label, so every returned POI has a name.
        if (string.IsNullOrEmpty(poi.Name))
            poi.Name = !string.IsNullOrEmpty(poi.Description) ? poi.Description
                     : hasProps && Str(props, "date") is { } d ? d : "Google Maps POI";
        return poi;
    }

    private static string? Join(string? a, string? b)
    {
        var s = $"{a} {b}".Trim();
        return s.Length > 0 ? s : null;
    }

    /// <summary>
    /// Numbers are returned as their raw JSON text, e.g. 12.50 stays "12.50", and booleans as
    /// "true" or "false". Null, objects and arrays give null, so the ?? chains move on to the next
    /// key.
    /// </summary>
    private static string? Str(JsonElement obj, string name)
        => obj.ValueKind == JsonValueKind.Object && obj.TryGetProperty(name, out var v)
           ? (v.ValueKind == JsonValueKind.String ? v.GetString() : v.ValueKind == JsonValueKind.Number ? v.GetRawText() : v.ValueKind == JsonValueKind.True ? "true" : v.ValueKind == JsonValueKind.False ? "false" : null)
           : null;

    /// <summary>Accepts coordinates written as numbers or as numeric strings.</summary>
    private static bool TryDouble(JsonElement e, out double d)
    {
        d = 0;
        if (e.ValueKind == JsonValueKind.Number) return e.TryGetDouble(out d);
        // Strings are parsed in invariant culture without thousands separators, so "47.3" parses
        // but "47,3" does not.
        return e.ValueKind == JsonValueKind.String && double.TryParse(e.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out d);
    }
}
