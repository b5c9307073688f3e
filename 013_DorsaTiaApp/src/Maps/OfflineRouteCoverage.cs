using System;
using System.Collections.Generic;
using System.Linq;
using DorsaTia.Core.OfflineMaps;
using DorsaTia.Valhalla;

namespace DorsaTia.App.Maps;

/// <summary>
/// Route-vs-installed-maps coverage.
///
/// Answers ONE question: when the user plans a route, are the map regions
/// the route crosses already on disk, or does something need downloading?
/// It is a PREDICTION about offline use — nothing here is offline routing
/// and nothing here fetches anything. The app reports which installed
/// region (if any) already carries the corridor, or which catalog region
/// would, without ever blocking route creation.
///
/// Purely static and synchronous so the container can run it off the UI
/// thread and it stays unit-testable without an app instance:
///
///   <code>
///   RouteCoverageResult r = OfflineRouteCoverage.Check(
///       installedRegionBounds, routePoints, activeRegionId,
///       id => routing.IsInstalled(id) || displayMaps.IsInstalled(id));
///   </code>
///
/// Region ids are compared ordinally and ties break on the region id,
/// so the result is deterministic.
/// </summary>
public static class OfflineRouteCoverage
{
    /// <summary>Classify route coverage; see class docs.</summary>
    /// <param name="regions">Every known region with its lon/lat coverage.</param>
    /// <param name="points">Route points as (lon, lat), in order.</param>
    /// <param name="activeRegionId">Region currently active for routing, if any.</param>
    /// <param name="isInstalled">Whether a region id is actually installed on disk.</param>
    /// <param name="installedCovers">
    /// Optional on-disk content verification for an INSTALLED region:
    /// true when the region's installed content covers the whole
    /// corridor. Guards against catalog bounds that exceed some installed
    /// content. Defaults to true so pure coverage callers are unconstrained.
    /// </param>
    public static RouteCoverageResult Check(
        IEnumerable<KeyValuePair<string, OfflineCoverageBounds.RegionBounds>> regions,
        IReadOnlyList<(double lon, double lat)> points,
        string? activeRegionId,
        Func<string, bool> isInstalled,
        Func<string, bool>? installedCovers = null)
    {
        // A region covers the route only when every point lies inside its bounds; one outside
        // point disqualifies it.
        bool RegionCoveringRoute(KeyValuePair<string, OfflineCoverageBounds.RegionBounds> kv)
            => points.All(p => kv.Value.Contains(p.lon, p.lat));

        // A null verifier counts as verified, so without one the install check alone decides.
        bool Verified(string id) => installedCovers?.Invoke(id) ?? true;

        // An empty route has no corridor to test, and All would otherwise report every region as
        // covering it.
        if (points.Count == 0)
            return new RouteCoverageResult(RouteCoverage.NotCoverable, null);

        // The list is ordered smallest area first, then ordinal id, so the FirstOrDefault picks
        // below are deterministic.
        var covering = regions
            .Where(RegionCoveringRoute)
            .OrderBy(kv => kv.Value.Area)            // smallest first: the most specific region wins ties of "covers"
            .ThenBy(kv => kv.Key, StringComparer.Ordinal)
            .Select(kv => kv.Key)
            .ToList();

        if (covering.Count == 0)
            return new RouteCoverageResult(RouteCoverage.NotCoverable, null);

        // Active, installed, and its installed content verified: the one
        // best case — nothing to download for the planned corridor.
        if (activeRegionId != null
            && covering.Contains(activeRegionId, StringComparer.Ordinal)
            && isInstalled(activeRegionId)
            && Verified(activeRegionId))
            return new RouteCoverageResult(RouteCoverage.CoveredByActive, activeRegionId);

        // Installed is not enough: the region must ALSO cover the whole
        // corridor on DISK — catalog bounds can exceed installed content.
        var installed = covering.FirstOrDefault(c => isInstalled(c) && Verified(c));
        // A region installed but failing verification falls through here and is never offered for
        // download.
        if (installed != null)
            return new RouteCoverageResult(RouteCoverage.CoveredByInstalled, installed);

        // Only uninstalled regions are downloadable; when every covering region is installed but
        // unverified, the result is NotCoverable.
        var downloadable = covering.FirstOrDefault(c => !isInstalled(c));
        return downloadable != null
            ? new RouteCoverageResult(RouteCoverage.DownloadRequired, downloadable)
            : new RouteCoverageResult(RouteCoverage.NotCoverable, null);
    }

    /// <summary>
    /// A region whose download was interrupted and left partial data on disk.
    /// A catalog region matches when ALL of these hold:
    ///
    /// - its coverage contains every route point (the same corridor test as
    ///   <see cref="Check"/>),
    /// - it has no routing data, and
    /// - it has resumable partial bytes (<paramref name="partialBytes"/> &gt; 0).
    ///
    /// Pure, like the rest of this class: feed it the partial-byte state from
    /// the container. The SMALLEST covering region wins; ties break on the
    /// region id, ascending. Null when nothing is resumable.
    /// </summary>
    public static string? FindResumable(
        IEnumerable<KeyValuePair<string, OfflineCoverageBounds.RegionBounds>> regions,
        IReadOnlyList<(double lon, double lat)> points,
        Func<string, bool> hasRoutingData,
        Func<string, long> partialBytes)
    {
        // Guards against All being vacuously true, which would treat every region as covering an
        // empty route.
        if (points.Count == 0)
            return null;
        // Filters on the partial state after ordering, so a smaller covering region with routing
        // data is skipped in favour of the next smallest one without it.
        return regions
            .Where(kv => points.All(p => kv.Value.Contains(p.lon, p.lat)))
            .OrderBy(kv => kv.Value.Area)      // smallest first
            .ThenBy(kv => kv.Key, StringComparer.Ordinal)
            .Select(kv => kv.Key)
            .FirstOrDefault(id => !hasRoutingData(id) && partialBytes(id) > 0);
    }

    /// <summary>
    /// Name the pack picked for the route together with the 1-based indices
    /// of the route points it does NOT cover, so the UI can point at what is
    /// missing. Returns null when there are no points, no regions, or no pack
    /// covers any point; the missing list is empty when the pack covers every
    /// point.
    ///
    /// Preference order: the active pack when it reaches any route point,
    /// otherwise the pack reaching the most points, then the smallest area,
    /// then the region id.
    /// </summary>
    public static RouteCoverageGap? DescribeGap(
        IEnumerable<KeyValuePair<string, OfflineCoverageBounds.RegionBounds>> regions,
        IReadOnlyList<(double lon, double lat)> points,
        string? activeRegionId)
    {
        if (points.Count == 0)
            return null;
        var all = regions.ToList();
        // Materialised once because the regions are enumerated again for the active lookup and the
        // ranking.
        if (all.Count == 0)
            return null;

        int Reach(OfflineCoverageBounds.RegionBounds b)
            => points.Count(p => b.Contains(p.lon, p.lat));

        KeyValuePair<string, OfflineCoverageBounds.RegionBounds>? pick = null;
        if (activeRegionId != null)
        {
            // Last match wins if the id appears twice; the active pack is kept even when another
            // pack reaches more points.
            foreach (var kv in all)
                if (string.Equals(kv.Key, activeRegionId, StringComparison.Ordinal)
                    && Reach(kv.Value) > 0)
                    pick = kv;
        }
        // Reach is recomputed per comparison; with three points, a pack reaching all three beats
        // one reaching two regardless of area.
        pick ??= all
            .Where(kv => Reach(kv.Value) > 0)
            .OrderByDescending(kv => Reach(kv.Value))
            .ThenBy(kv => kv.Value.Area)
            .ThenBy(kv => kv.Key, StringComparer.Ordinal)
            .Select(kv => (KeyValuePair<string, OfflineCoverageBounds.RegionBounds>?)kv)
            .FirstOrDefault();
        if (pick == null)
            return null;

        var b = pick.Value.Value;
        var missing = new List<int>();
        // Indices are 1-based for display: points 0 and 2 outside the pack yield [1, 3].
        for (int i = 0; i < points.Count; i++)
            if (!b.Contains(points[i].lon, points[i].lat))
                missing.Add(i + 1);
        return new RouteCoverageGap(pick.Value.Key, missing);
    }

    /// <summary>
    /// Routing and display install state for the same catalogued id agree.
    /// An id catalogued by only one side stays single-source — it has no
    /// counterpart to agree with — but when it IS catalogued by the other
    /// side it must be installed there too.
    /// </summary>
    public static bool IsFullyInstalled(
        string regionId,
        ValhallaTileCatalog? routing,
        DisplayMapCatalog? display)
    {
        bool inRouting = routing?.IsInstalled(regionId) ?? false;
        bool inDisplay = display?.IsInstalled(regionId) ?? false;
        // Catalogue membership uses plain string equality, unlike the ordinal comparer used
        // elsewhere.
        bool routingCatalogued = routing != null
            && routing.Catalog.Any(r => r.Id == regionId);
        bool displayCatalogued = display != null
            && display.Catalog.Any(r => r.Id == regionId);
        // With no catalogue on either side, any install on either side counts.
        if (!routingCatalogued && !displayCatalogued)
            return inRouting || inDisplay; // uncatalogued either side
        // Each side only constrains the result when it catalogues the id: catalogued by routing
        // only, routing must be installed and display state is ignored.
        return (!routingCatalogued || inRouting)
            && (!displayCatalogued || inDisplay);
    }
}
