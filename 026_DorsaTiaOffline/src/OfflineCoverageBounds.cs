using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace DorsaTia.Offline
{
    /// <summary>WGS84 coverage extent of a basemap region (west/east lon, south/north lat).</summary>
    public struct RegionBounds
    {
        public RegionBounds(double minLon, double minLat, double maxLon, double maxLat)
        {
            MinLon = minLon;
            MinLat = minLat;
            MaxLon = maxLon;
            MaxLat = maxLat;
        }

        public double MinLon { get; }
        public double MinLat { get; }
        public double MaxLon { get; }
        public double MaxLat { get; }

        /// <summary>Projected area (deg²) used as a cheap "smallest containing basemap" proxy.</summary>
        public double Area => Math.Max(0d, MaxLon - MinLon) * Math.Max(0d, MaxLat - MinLat);

        public bool Contains(double lon, double lat) =>
            lon >= MinLon && lon <= MaxLon && lat >= MinLat && lat <= MaxLat;

        public bool Intersects(double minLon, double minLat, double maxLon, double maxLat) =>
            MinLon <= maxLon && MaxLon >= minLon && MinLat <= maxLat && MaxLat >= minLat;

        /// <summary>Region center longitude.</summary>
        public double CenterLon => (MinLon + MaxLon) / 2.0;

        /// <summary>Region center latitude.</summary>
        public double CenterLat => (MinLat + MaxLat) / 2.0;

        /// <summary>Label anchor longitude = west (min) edge.</summary>
        public double LabelLon => MinLon;

        /// <summary>Label anchor latitude = north (max) edge.</summary>
        public double LabelLat => MaxLat;
    }

    /// <summary>
    /// Pure, UI-free helpers for offline map coverage overlays: parses region
    /// extents, resolves which regions contain or intersect a location, and
    /// maps a pack's install state to a coverage status and outline color.
    /// Nothing here renders tiles.
    /// </summary>
    public static class OfflineCoverageBounds
    {
        /// <summary>Coverage outline color for installed packs (red).</summary>
        public const string InstalledColorHex = "#E23A2E";

        /// <summary>Coverage outline color for packs not installed (gray).</summary>
        public const string NotInstalledColorHex = "#5A5A5A";

        /// <summary>Coverage outline color for packs being downloaded (orange).</summary>
        public const string DownloadingColorHex = "#E8820A";

        /// <summary>
        /// Parses basemap coverage bounds (a flat JSON object mapping basemap
        /// region id -> [minLon, minLat, maxLon, maxLat]) into an
        /// ordinal-case-insensitive region map. Malformed or degenerate
        /// entries are skipped; a bad document yields an empty map.
        /// </summary>
        public static IReadOnlyDictionary<string, RegionBounds> Parse(string json)
        {
            var result = new Dictionary<string, RegionBounds>(StringComparer.OrdinalIgnoreCase);
            // Null or blank input gives an empty map without parsing.
            if (string.IsNullOrWhiteSpace(json)) return result;
            try
            {
                using var doc = JsonDocument.Parse(json);
                if (doc.RootElement.ValueKind != JsonValueKind.Object) return result;
                foreach (var prop in doc.RootElement.EnumerateObject())
                {
                    if (prop.Value.ValueKind != JsonValueKind.Array) continue;
                    var values = new List<double>(4);
                    foreach (var item in prop.Value.EnumerateArray())
                    {
                        // Non-numeric entries are dropped before the count check, so [1,"x",2,3,4]
                        // still yields four numbers.
                        if (item.ValueKind == JsonValueKind.Number && item.TryGetDouble(out var d))
                            values.Add(d);
                    }
                    if (values.Count != 4) continue;
                    // Corners may come in either order; min and max normalise them. Bounds
                    // crossing the antimeridian can't be shown.
                    var minLon = Math.Min(values[0], values[2]);
                    var maxLon = Math.Max(values[0], values[2]);
                    var minLat = Math.Min(values[1], values[3]);
                    var maxLat = Math.Max(values[1], values[3]);
                    // Zero-width or zero-height boxes are rejected, so Area is always positive for
                    // parsed regions.
                    if (maxLon <= minLon || maxLat <= minLat) continue;
                    // Later duplicate keys, differing only in case, overwrite earlier ones.
                    result[prop.Name] = new RegionBounds(minLon, minLat, maxLon, maxLat);
                }
            }
            catch (Exception) { /* bad bounds document -> empty map */ }
            return result;
        }

        /// <summary>
        /// The region whose coverage contains the point, preferring the smallest
        /// (most specific) containing basemap — the tie-break for overlapping
        /// coverage. Null when no known region contains the point.
        /// </summary>
        public static string RegionAt(
            IEnumerable<KeyValuePair<string, RegionBounds>> regions, double lon, double lat)
        {
            string best = null;
            var bestArea = double.MaxValue;
            foreach (var r in regions)
            {
                // Contains includes the edges, so a point on a shared border matches both regions.
                if (!r.Value.Contains(lon, lat)) continue;
                var area = r.Value.Area;
                // Strict less-than keeps the first region seen when areas tie, so the result
                // depends on enumeration order.
                if (area < bestArea) { bestArea = area; best = r.Key; }
            }
            return best;
        }

        /// <summary>
        /// Every known region whose coverage contains the point, smallest
        /// (most specific) first.
        /// </summary>
        public static List<string> RegionsContaining(
            IEnumerable<KeyValuePair<string, RegionBounds>> regions, double lon, double lat)
        {
            var hits = new List<KeyValuePair<string, RegionBounds>>();
            if (regions != null)
                foreach (var r in regions)
                    if (r.Value.Contains(lon, lat)) hits.Add(r);
            // List.Sort is not stable, so regions of equal area come out in no fixed order here.
            hits.Sort((a, b) => a.Value.Area.CompareTo(b.Value.Area));
            var ids = new List<string>(hits.Count);
            foreach (var h in hits) ids.Add(h.Key);
            return ids;
        }

        /// <summary>
        /// Every known region that intersects the given bbox, smallest
        /// (most specific) first. A region is found if its coverage overlaps
        /// the bbox, not just if the bbox centroid falls inside it. Equal
        /// areas tie-break by region id.
        /// </summary>
        public static List<string> RegionsIntersecting(
            IEnumerable<KeyValuePair<string, RegionBounds>> regions,
            double west, double south, double east, double north)
        {
            var hits = new List<KeyValuePair<string, RegionBounds>>();
            if (regions != null)
                foreach (var r in regions)
                    if (r.Value.Intersects(west, south, east, north)) hits.Add(r);
            hits.Sort((a, b) =>
            {
                var cmp = a.Value.Area.CompareTo(b.Value.Area);
                // Case-insensitive id order matches the keys of the map Parse builds.
                return cmp != 0 ? cmp : string.Compare(a.Key, b.Key, StringComparison.OrdinalIgnoreCase);
            });
            var ids = new List<string>(hits.Count);
            foreach (var h in hits) ids.Add(h.Key);
            return ids;
        }

        /// <summary>
        /// Every known region whose coverage contains all of <paramref name="points"/>.
        /// Regions for which <paramref name="isCrossBorder"/> returns true come first,
        /// then smallest area, then region id. Empty when there are no regions or points.
        /// </summary>
        public static List<string> RegionsCoveringAll(
            IEnumerable<KeyValuePair<string, RegionBounds>> regions,
            IReadOnlyList<GeoPoint> points,
            Func<string, bool> isCrossBorder)
        {
            var ids = new List<string>();
            // An empty point list gives an empty result, though any region would trivially contain
            // it.
            if (regions == null || points == null || points.Count == 0) return ids;
            var hits = new List<KeyValuePair<string, RegionBounds>>();
            foreach (var r in regions)
            {
                var coversAll = true;
                for (int i = 0; i < points.Count; i++)
                {
                    if (!r.Value.Contains(points[i].Longitude, points[i].Latitude))
                    {
                        coversAll = false;
                        break;
                    }
                }
                if (coversAll) hits.Add(r);
            }
            hits.Sort((a, b) =>
            {
                // A null predicate treats every region as not cross-border.
                var aCross = isCrossBorder != null && isCrossBorder(a.Key);
                var bCross = isCrossBorder != null && isCrossBorder(b.Key);
                // Cross-border regions come first, even when a smaller region also holds every
                // point.
                if (aCross != bCross) return aCross ? -1 : 1;
                var cmp = a.Value.Area.CompareTo(b.Value.Area);
                return cmp != 0 ? cmp : string.Compare(a.Key, b.Key, StringComparison.OrdinalIgnoreCase);
            });
            foreach (var h in hits) ids.Add(h.Key);
            return ids;
        }

        /// <summary>A WGS84 longitude / latitude point.</summary>
        public struct GeoPoint
        {
            public GeoPoint(double longitude, double latitude)
            {
                Longitude = longitude;
                Latitude = latitude;
            }
            public double Longitude { get; }
            public double Latitude { get; }
        }

        /// <param name="installed">The region's pack is installed.</param>
        /// <param name="active">The installed pack is the one in use.</param>
        /// <param name="downloading">A pack install for the region is in progress;
        /// takes precedence over the other states.</param>
        public static CoverageStatus Resolve(bool installed, bool active, bool downloading)
        {
            // Downloading wins even over an installed pack that is active.
            if (downloading)
                return CoverageStatus.Downloading;
            if (!installed)
                return CoverageStatus.NotInstalled;
            return active ? CoverageStatus.Active : CoverageStatus.InstalledInactive;
        }

        /// <summary>Hex color with no alpha suffix (e.g. "#E23A2E") for a status.</summary>
        public static string FrameColorHex(CoverageStatus status) => status switch
        {
            CoverageStatus.Downloading => DownloadingColorHex,
            CoverageStatus.Active or CoverageStatus.InstalledInactive => InstalledColorHex,
            _ => NotInstalledColorHex,
        };

        /// <summary>True for the two states a tap can offer an action for (download / switch to this map).</summary>
        public static bool IsActionable(CoverageStatus status) =>
            status == CoverageStatus.NotInstalled || status == CoverageStatus.InstalledInactive;

        /// <summary>
        /// Display name for a region id: splits on '-' and '_', capitalises the
        /// first letter of each part and joins the parts with spaces.
        /// "ontario-canada" -> "Ontario Canada". Null/empty ids are returned as is.
        /// </summary>
        public static string PrettyId(string id)
        {
            if (string.IsNullOrEmpty(id)) return id;
            // Empty parts are removed, so p[0] below always exists; "a--b" becomes "A B".
            var parts = id.Split(new[] { '-', '_' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length; i++)
            {
                var p = parts[i];
                // Only the first letter changes; the rest keeps its case, so "usa" becomes "Usa".
                parts[i] = char.ToUpper(p[0], CultureInfo.InvariantCulture) + p.Substring(1);
            }
            return string.Join(" ", parts);
        }
    }
}
