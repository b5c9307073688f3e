// ============================================================================
// DorsaTia.App - OfflineRegionAuswahl.cs
// Pure selection logic for the quick offline-maps button: from all region
// bounding boxes, decide which downloaded region fits the current map view.
// Selection only — no Avalonia dependency, so it is unit-testable.
// ============================================================================
using static DorsaTia.App.Maps.OfflineCoverageBounds;

namespace DorsaTia.App.Maps;

/// <summary>Pure selection logic for the quick offline-maps button on the map page.</summary>
public static class OfflineRegionAuswahl
{
  /// <summary>
  /// All regions whose box covers the whole view box — corners and map center — ordered from the
  /// smallest region area to the largest. Return downloaded regions only.
  /// </summary>
  /// <param name="regionen">All region boxes known locally (tiles.csv), in any order.</param>
  /// <param name="west">View box west edge in degrees.</param>
  /// <param name="sued">View box south edge in degrees.</param>
  /// <param name="ost">View box east edge in degrees.</param>
  /// <param name="nord">View box north edge in degrees.</param>
  /// <param name="mittelpunktLon">Longitude of the view box center.</param>
  /// <param name="mittelpunktLat">Latitude of the view box center.</param>
  /// <param name="istVerfuegbar">Predicate that is true when the region is downloaded.</param>
  public static IReadOnlyList<string> RegionenDieDenAusschnittDecken(
      IEnumerable<KeyValuePair<string, RegionBounds>> regionen,
      double west,
      double sued,
      double ost,
      double nord,
      double mittelpunktLon,
      double mittelpunktLat,
      Func<string, bool> istVerfuegbar)
  {
    (double Lon, double Lat)[] punkte =
    [
      (west, sued), (ost, sued), (west, nord), (ost, nord), (mittelpunktLon, mittelpunktLat),
    ];

    // All four corners plus the center must lie inside the region box; a region that only overlaps
    // the view is excluded. A null region set gives an empty result. Ties are ordered by id
    // ignoring case here, unlike the ordinal order in OfflineQuickToggle.
    return (regionen ?? [])
        .Where(kv => punkte.All(p => kv.Value.Contains(p.Lon, p.Lat)))
        .Where(kv => istVerfuegbar(kv.Key))
        .OrderBy(kv => kv.Value.Area)
        .ThenBy(kv => kv.Key, StringComparer.OrdinalIgnoreCase)
        .Select(kv => kv.Key)
        .ToList();
  }

  /// <summary>
  /// The region to select for the view box: the smallest region that fully covers it, unless
  /// the currently selected region still covers it. Returns null when nothing changes. Only
  /// downloaded regions are considered.
  /// </summary>
  /// <param name="regionen">All region boxes known locally (tiles.csv), in any order.</param>
  /// <param name="west">View box west edge in degrees.</param>
  /// <param name="sued">View box south edge in degrees.</param>
  /// <param name="ost">View box east edge in degrees.</param>
  /// <param name="nord">View box north edge in degrees.</param>
  /// <param name="mittelpunktLon">Longitude of the view box center.</param>
  /// <param name="mittelpunktLat">Latitude of the view box center.</param>
  /// <param name="aktiveRegion">The currently selected region id, if any.</param>
  /// <param name="istVerfuegbar">Predicate that is true when the region is downloaded.</param>
  public static string? PassendeRegion(
      IEnumerable<KeyValuePair<string, RegionBounds>> regionen,
      double west,
      double sued,
      double ost,
      double nord,
      double mittelpunktLon,
      double mittelpunktLat,
      string? aktiveRegion,
      Func<string, bool> istVerfuegbar)
  {
    // A view that spans the whole world (zoomed very far out) ⇒ never trigger anything.
    if (ost - west >= 360)
      return null;

    // Candidates arrive smallest area first, so index 0 below is the tightest covering region.
    IReadOnlyList<string> ausschnittregionen = RegionenDieDenAusschnittDecken(
        regionen, west, sued, ost, nord, mittelpunktLon, mittelpunktLat, istVerfuegbar);

    // No downloaded region covers the whole view: null, meaning the selection stays as it is.
    if (ausschnittregionen.Count == 0)
      return null;

    // Leave the current selection alone when it still fits the area.
    if (!string.IsNullOrEmpty(aktiveRegion)
        && ausschnittregionen.Any(id =>
            string.Equals(id, aktiveRegion, StringComparison.OrdinalIgnoreCase)))
      return null;

    // The current selection no longer covers the view (or there is none), so switch to the
    // smallest covering region.
    return ausschnittregionen[0];
  }
}
