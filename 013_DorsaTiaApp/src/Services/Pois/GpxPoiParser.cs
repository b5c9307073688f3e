/*
 * Converts three kinds of point-of-interest sources into lists of PoiImportItem: GPX waypoint
 * files, KML or KMZ placemark files, and JSON answers from the HERE search service. The file
 * parsers read from disk and stamp each kept item with its source path. The HERE path runs URL
 * building, one HTTP GET, JSON parsing and a sort by distance from the search centre. Every path
 * drops entries for which HasLocation is false. The HERE search also records the last request
 * failure on its instance until the next search begins.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using DorsaTia.Core;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;

namespace DorsaTia.App.Services.Pois;

public static class GpxPoiParser
{
    /// <summary>
    /// Waypoints that FromWayPoint rejects are skipped silently. SourceFile is stamped here, not in
    /// FromWayPoint, so single waypoints converted elsewhere carry no file path.
    /// </summary>
    public static List<PoiImportItem> ParseFile(string file, string? defaultType = null, string? defaultCategory = null, bool copyTypeToHashtags = false, bool copyCategoriesToHashtags = false)
    {
        var result = new List<PoiImportItem>();
        foreach (var wp in GpxPoiMapper.ReadWayPoints(file))
        {
            var item = FromWayPoint(wp, defaultType, defaultCategory, copyTypeToHashtags, copyCategoriesToHashtags);
            if (item != null)
            {
                item.SourceFile = file;
                result.Add(item);
            }
        }
        return result;
    }

    /// <summary>
    /// Returns null for a null waypoint or for a mapped item whose HasLocation is false. Otherwise
    /// it returns a flat copy of the mapped POI in which type and category are reduced to their
    /// names.
    /// </summary>
    public static PoiImportItem? FromWayPoint(GpxWayPoint? wp, string? defaultType = null, string? defaultCategory = null, bool copyTypeToHashtags = false, bool copyCategoriesToHashtags = false)
    {
        if (wp is null)
            return null;

        var mapped = GpxPoiMapper.ToPoi(wp, fallbackTypeName: defaultType, fallbackCategoryName: defaultCategory, copyTypeToHashtags: copyTypeToHashtags, copyCategoriesToHashtags: copyCategoriesToHashtags);
        // A missing GUID gets a fresh one, so re-importing the same file without GUIDs yields
        // different ids each time. Missing coordinates become 0 and are then left for HasLocation
        // to judge.
        var item = new PoiImportItem
        {
            Guid = mapped.GUID ?? Guid.NewGuid().ToString(),
            Name = mapped.Name,
            Latitude = mapped.Latitude ?? 0,
            Longitude = mapped.Longitude ?? 0,
            Elevation = mapped.Elevation,
            Address = mapped.Address,
            Description = mapped.Description,
            Comment = mapped.Comment,
            Phone = mapped.Phone,
            WebSite = mapped.WebSite,
            HashTags = mapped.HashTags,
            Source = mapped.Source,
            Attachment = mapped.Attachment,
            TypeName = mapped.POIType?.Name,
            CategoryName = mapped.POICategory?.Name,
            ProximityMeters = (wp.Proximity is > 0) ? (int)Math.Round(wp.Proximity!.Value) : (int?)null,
        };
        return item.HasLocation ? item : null;
    }
}

public sealed class HerePoiSearch
{
    public const string BrowseHost = "browse.search.hereapi.com";
    public const string DiscoverHost = "discover.search.hereapi.com";
    public const int MaxLimitPerRequest = 100;

    private readonly HttpClient _http;

    /// <summary>
    /// Each instance owns its own HttpClient with a 30-second timeout. A handler can be passed in
    /// so responses can be supplied without a network.
    /// </summary>
    public HerePoiSearch(HttpMessageHandler? handler = null)
    {
        _http = handler is not null ? new HttpClient(handler) : new HttpClient();
        _http.Timeout = TimeSpan.FromSeconds(30);
        // HERE verweigert JSON/XML-Antworten ohne sprechenden User-Agent.
        if (!_http.DefaultRequestHeaders.Contains("User-Agent"))
            _http.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", "DorsaTia-Mac/8.0 (POI power search)");
    }

    /// <summary>Letzter Fehler der HERE-Suche; null, solange noch kein Dienst angefragt wurde.</summary>
    public Exception? LastFailure { get; private set; }

    /// <summary>HERE-Standortparameter: `breitengrad,laengengrad`, US-Punkt als Dezimaltrennzeichen.</summary>
    public static string FormatLocation(double lat, double lon)
        => lat.ToString("0.000000", CultureInfo.InvariantCulture) + "," + lon.ToString("0.000000", CultureInfo.InvariantCulture);

    /// <summary>Baut die Anfrage-URL; offen gehalten, damit sie sich ohne Netz prüfen lässt.</summary>
    public static string BuildCategorySearchUrl(PoiEntityType entityType, string locationText, double radiusKm, int maxResults, string apiKey)
    {
        // The radius comes in as kilometres and is rounded to whole metres: 1.5 gives "1500" and
        // 0.0004 gives "0".
        var radiusMeters = ((long)Math.Round(radiusKm * 1000d)).ToString(CultureInfo.InvariantCulture);
        // The limit is clamped to 1..MaxLimitPerRequest: 250 gives 100, and 0 or a negative value
        // gives 1.
        var limit = Math.Max(1, Math.Min(MaxLimitPerRequest, maxResults));
        var ids = PoiCategoryCatalog.GetSearchCategoryIds(entityType?.CategoryId);

        // Known category ids select the browse endpoint, which filters by id. Without ids, the
        // discover endpoint searches by the category name as free text.
        if (ids.Count > 0)
        {
            return $"https://{BrowseHost}/v1/browse?at={locationText}&in=circle:{locationText};r={radiusMeters}&categories={string.Join(",", ids)}&limit={limit}&apiKey={apiKey}";
        }

        // Spaces, underscores and hyphens all become '+': "fuel_station-x" gives "fuel+station+x".
        // A null type or name gives an empty query.
        var query = (entityType?.CategoryName ?? string.Empty).Replace(" ", "+").Replace("_", "+").Replace("-", "+");
        return $"https://{DiscoverHost}/v1/discover?in=circle:{locationText};r={radiusMeters}&q={query}&limit={limit}&apiKey={apiKey}";
    }

    /// <summary>
    /// The radius is divided by 1000 here and multiplied back in BuildCategorySearchUrl, so the
    /// sent value is the metre radius rounded to a whole number.
    /// </summary>
    public async Task<List<PoiImportItem>> SearchAroundAsync(PoiEntityType entityType, double lat, double lon, double radiusMeters, int maxResults, CancellationToken ct = default)
    {
        // Reset first so LastFailure describes only this call.
        LastFailure = null;
        var apiKey = DorsaTia.Core.Maps.MapApiKeys.Fuer(DorsaTia.Core.Maps.MapApiKeys.Dienst.HereMaps);
        var url = BuildCategorySearchUrl(entityType, FormatLocation(lat, lon), radiusMeters / 1000d, maxResults, apiKey);

        string json;
        try
        {
            using var response = await _http.GetAsync(url, ct);
            // A non-success status is thrown inside the try so that the general catch below
            // records and logs it like a network error.
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException(CoreLocalization.TrOr("Suite_ServiceAnswered", "{0} antwortete {1}.", "HERE", $"{(int)response.StatusCode} ({response.StatusCode})"));
            json = await response.Content.ReadAsStringAsync(ct);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception ex)
        {
            LastFailure = ex;
            DebugLog.Write("HerePoiSearch: Anfrage an " + (url.Contains(BrowseHost) ? BrowseHost : DiscoverHost) + " fehlgeschlagen: " + ex.Message);
            throw;
        }

        // Results are ordered nearest first, measured from the requested point, and cut to at
        // least one and at most maxResults entries.
        var center = new GeoLocation(lat, lon);
        return ParseResponse(json, entityType)
            .OrderBy(i => center.DistanceTo(new GeoLocation(i.Latitude, i.Longitude)))
            .Take(Math.Max(1, maxResults))
            .ToList();
    }

    /// <summary>
    /// Malformed JSON makes JsonDocument.Parse throw. Blank text or a root without an "items" array
    /// gives an empty list.
    /// </summary>
    public static List<PoiImportItem> ParseResponse(string json, PoiEntityType entityType)
    {
        var result = new List<PoiImportItem>();
        if (string.IsNullOrWhiteSpace(json))
            return result;

        using var doc = JsonDocument.Parse(json);
        if (!doc.RootElement.TryGetProperty("items", out var items) || items.ValueKind != JsonValueKind.Array)
            return result;

        // Strict mode applies when the type has a category id that does not end in "-0000". In
        // that mode an item is kept only if its primary category id equals the type's id exactly.
        // An id ending in "-0000" accepts every returned item.
        var strikt = entityType is not null && !string.IsNullOrEmpty(entityType.CategoryId) && !entityType.CategoryId.EndsWith("-0000", StringComparison.Ordinal);
        foreach (var item in items.EnumerateArray())
        {
            // Items lacking position.lat or position.lng are skipped rather than placed at 0,0.
            if (!item.TryGetProperty("position", out var pos) || !pos.TryGetProperty("lat", out var latEl) || !pos.TryGetProperty("lng", out var lngEl))
                continue;
            if (strikt)
            {
                // strikter Filter: wir nehmen nur Orte mit genau dieser Kategorie als primary.
                var primary = PrimaryCategoryId(item);
                if (string.IsNullOrEmpty(primary) || primary != entityType!.CategoryId!)
                    continue;
            }
            var import = new PoiImportItem
            {
                Name = Str(item, "title"),
                Latitude = latEl.GetDouble(),
                Longitude = lngEl.GetDouble(),
                Address = BuildAddress(item),
                Phone = FirstContact(item, "phone"),
                WebSite = FirstContact(item, "www"),
                Description = FirstOpeningHours(item),
                TypeName = "HERE Maps",
                CategoryName = entityType?.DisplayText ?? "HERE POI",
                Source = PoiSearchQuellen.Name(PoiSearchSourceKind.HereMaps),
            };
            if (import.HasLocation)
                result.Add(import);
        }
        return result;
    }

    /// <summary>
    /// Looks only at the first category flagged primary. If that entry has no id, the result is
    /// null even when a later entry has one.
    /// </summary>
    private static string? PrimaryCategoryId(JsonElement item)
    {
        if (!item.TryGetProperty("categories", out var cats) || cats.ValueKind != JsonValueKind.Array)
            return null;
        foreach (var c in cats.EnumerateArray())
        {
            if (c.TryGetProperty("primary", out var p) && p.ValueKind == JsonValueKind.True)
                return c.TryGetProperty("id", out var id) ? id.GetString() : null;
        }
        return null;
    }

    private static string? BuildAddress(JsonElement item)
    {
        if (!item.TryGetProperty("address", out var addr))
            return null;
        // Street, postal code, city and country are joined with single spaces, and blank parts are
        // dropped: "Main St 1", "12345", null, "Germany" gives "Main St 1 12345 Germany". The
        // "label" field is used only when all four are blank.
        var parts = new[]
            {
                Str(addr, "street"),
                Str(addr, "postalCode"),
                Str(addr, "city"),
                Str(addr, "countryName"),
            }.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s!.Trim()).ToList();
        var joined = string.Join(" ", parts).Trim();
        if (joined.Length > 0)
            return joined;
        return Str(addr, "label");
    }

    /// <summary>
    /// Walks the contact entries in order and returns the first non-blank "value" of the requested
    /// kind ("phone" or "www"), or null when none exists.
    /// </summary>
    private static string? FirstContact(JsonElement item, string kind)
    {
        if (!item.TryGetProperty("contacts", out var contacts) || contacts.ValueKind != JsonValueKind.Array)
            return null;
        foreach (var c in contacts.EnumerateArray())
        {
            if (c.TryGetProperty(kind, out var arr) && arr.ValueKind == JsonValueKind.Array)
            {
                foreach (var v in arr.EnumerateArray())
                {
                    var value = Str(v, "value");
                    if (!string.IsNullOrWhiteSpace(value))
                        return value;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns only the first non-blank line of the first opening-hours entry that has one. This
    /// becomes the item's Description.
    /// </summary>
    private static string? FirstOpeningHours(JsonElement item)
    {
        if (!item.TryGetProperty("openingHours", out var opening) || opening.ValueKind != JsonValueKind.Array)
            return null;
        foreach (var o in opening.EnumerateArray())
        {
            if (o.TryGetProperty("text", out var texts) && texts.ValueKind == JsonValueKind.Array)
            {
                foreach (var t in texts.EnumerateArray())
                {
                    var s = t.GetString();
                    if (!string.IsNullOrWhiteSpace(s))
                        return s;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Non-string values such as numbers count as absent and give null.
    /// </summary>
    private static string? Str(JsonElement el, string name)
        => el.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
}

public static class KmlPoiParser
{
    public static List<PoiImportItem> ParseFile(string file, string? defaultType = null, string? defaultCategory = null)
    {
        List<PoiImportItem> result;
        // For a KMZ archive, an entry named doc.kml in any folder is preferred, then the first
        // .kml entry. An archive without either gives an empty list with no SourceFile set.
        if (string.Equals(Path.GetExtension(file), ".kmz", StringComparison.OrdinalIgnoreCase))
        {
            using var archive = System.IO.Compression.ZipFile.OpenRead(file);
            var entry = archive.Entries.FirstOrDefault(e => string.Equals(e.Name, "doc.kml", StringComparison.OrdinalIgnoreCase))
                        ?? archive.Entries.FirstOrDefault(e => e.Name.EndsWith(".kml", StringComparison.OrdinalIgnoreCase));
            if (entry is null)
                return new List<PoiImportItem>();
            using var stream = entry.Open();
            result = Parse(stream, defaultType, defaultCategory);
        }
        else
        {
            using var stream = File.OpenRead(file);
            result = Parse(stream, defaultType, defaultCategory);
        }

        foreach (var item in result)
            item.SourceFile = file;
        return result;
    }

    public static List<PoiImportItem> Parse(Stream stream, string? defaultType = null, string? defaultCategory = null)
    {
        var result = new List<PoiImportItem>();
        var doc = XDocument.Load(stream);

        // Placemarks are matched by local name at any depth, so KML namespace variants and nested
        // folders are all covered.
        foreach (var pm in doc.Descendants().Where(e => e.Name.LocalName == "Placemark"))
        {
            // Only the first Point under the placemark is used, and only the first tuple of its
            // coordinates. Line and polygon placemarks without a Point are skipped.
            var point = pm.Descendants().FirstOrDefault(e => e.Name.LocalName == "Point");
            var coordText = point?.Elements().FirstOrDefault(e => e.Name.LocalName == "coordinates")?.Value;
            if (string.IsNullOrWhiteSpace(coordText))
                continue;

            // KML stores longitude first: "11.5,48.1,520" gives lon 11.5, lat 48.1 and elevation
            // 520. Splitting on commas and whitespace also accepts tuples spread over lines.
            var parts = coordText.Trim().Split(new[] { ',', ' ', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2 || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lon)
                || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat))
                continue;

            double? elevation = parts.Length > 2 && double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var e) ? e : null;

            var name = Element(pm, "name");
            var description = StripHtml(Element(pm, "description"));
            var phone = Element(pm, "phoneNumber");
            var address = Element(pm, "address");

            var item = new PoiImportItem
            {
                Latitude = lat,
                Longitude = lon,
                Elevation = elevation,
                Name = name,
                Description = description,
                Phone = phone,
                Address = address,
                TypeName = defaultType,
                CategoryName = defaultCategory,
            };

            // Explicit default categories win. Otherwise the name of the nearest enclosing Folder
            // is used, and the category stays blank if there is no folder name.
            if (string.IsNullOrWhiteSpace(item.CategoryName))
            {
                // Ordner-Name kann als Notbehelf die Kategorie liefern
                var folder = pm.Ancestors().FirstOrDefault(a => a.Name.LocalName == "Folder");
                var folderName = folder?.Elements().FirstOrDefault(x => x.Name.LocalName == "name")?.Value?.Trim();
                if (!string.IsNullOrWhiteSpace(folderName))
                    item.CategoryName = folderName;
            }

            if (item.HasLocation)
            {
                // A nameless placemark takes its cleaned description or, failing that, its
                // coordinates with five decimals. These are formatted in the current culture, so
                // the decimal separator can differ by locale.
                if (string.IsNullOrWhiteSpace(item.Name))
                    item.Name = item.Description ?? $"{lat:F5}, {lon:F5}";
                result.Add(item);
            }
        }

        return result;

        // Searches direct children only, by local name, and returns trimmed text, or null when the
        // element is absent.
        static string? Element(XElement parent, string name)
            => parent.Elements().FirstOrDefault(x => x.Name.LocalName == name)?.Value?.Trim();

        // Line breaks are turned into newlines before the other tags are removed, so "A<br/>B
        // &amp; C" gives "A\nB & C". Entities are decoded last, so an encoded "&lt;b&gt;" survives
        // as literal text.
        static string? StripHtml(string? s)
        {
            if (string.IsNullOrEmpty(s))
                return s;
            var plain = System.Text.RegularExpressions.Regex.Replace(s, @"<br\s*/?>", "\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            plain = System.Text.RegularExpressions.Regex.Replace(plain, @"<[^>]+>", string.Empty);
            return System.Net.WebUtility.HtmlDecode(plain).Trim();
        }
    }
}

/// <summary>
/// Positional record of five strings with value equality. Nothing in this file reads it.
/// </summary>
public sealed record OverpassCategory(string Key, string LocKey, string OsmFilter, string TypeName, string CategoryName);
