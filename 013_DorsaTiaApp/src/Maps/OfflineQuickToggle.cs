// ============================================================================
// DorsaTia.App - OfflineQuickToggle.cs
// Pure decision logic behind the map page's quick offline-region toggle
// button. No Avalonia dependency, so it is unit-testable.
// ============================================================================
using static DorsaTia.App.Maps.OfflineCoverageBounds;

namespace DorsaTia.App.Maps;

/// <summary>Pure decision logic for the map page's quick offline-region toggle button.</summary>
public static class OfflineQuickToggle
{
  /// <summary>
  /// The downloaded regions whose bounding box contains the given point, ordered from the
  /// smallest region box to the largest (ties broken by id, ordinal). Return downloaded regions only.
  /// </summary>
  /// <param name="regions">All known region boxes (CSV order).</param>
  /// <param name="lon">Longitude of the point.</param>
  /// <param name="lat">Latitude of the point.</param>
  /// <param name="isAvailable">Predicate that is true when a region is downloaded.</param>
  public static IReadOnlyList<string> RegionsInFocus(
      IEnumerable<KeyValuePair<string, RegionBounds>> regions,
      double lon,
      double lat,
      Func<string, bool> isAvailable)
  {
    // Collects only regions that contain the point and are downloaded. An empty region list or no
    // match yields an empty list.
    List<(string Id, double Area)> candidates = [];
    foreach (KeyValuePair<string, RegionBounds> kv in regions)
      if (kv.Value.Contains(lon, lat) && isAvailable(kv.Key))
        candidates.Add((kv.Key, kv.Value.Area));

    // Smallest area first, so the most specific region leads. Ordinal id order makes equal-area
    // ties deterministic regardless of CSV order.
    return candidates
        .OrderBy(c => c.Area)
        .ThenBy(c => c.Id, StringComparer.Ordinal)
        .Select(c => c.Id)
        .ToList();
  }

  /// <summary>
  /// The downloaded regions to preview for a view box: those containing the box center first
  /// (smallest first), followed by the remaining downloaded regions overlapping the box,
  /// nearest the center first.
  /// </summary>
  /// <param name="regions">All known region boxes (CSV order).</param>
  /// <param name="minLon">View box west edge.</param>
  /// <param name="minLat">View box south edge.</param>
  /// <param name="maxLon">View box east edge.</param>
  /// <param name="maxLat">View box north edge.</param>
  /// <param name="centerLon">Longitude of the view box center.</param>
  /// <param name="centerLat">Latitude of the view box center.</param>
  /// <param name="isAvailable">Predicate that is true when a region is downloaded.</param>
  public static IReadOnlyList<string> RegionsForView(
      IEnumerable<KeyValuePair<string, RegionBounds>> regions,
      double minLon,
      double minLat,
      double maxLon,
      double maxLat,
      double centerLon,
      double centerLat,
      Func<string, bool> isAvailable)
  {
    // The regions are enumerated twice (once in RegionsInFocus, once below), so a one-shot
    // sequence is copied into a list first.
    IList<KeyValuePair<string, RegionBounds>> list = regions as IList<KeyValuePair<string, RegionBounds>>
        ?? [.. regions];

    // Regions containing the view center come first, already sorted smallest first.
    IReadOnlyList<string> primary = RegionsInFocus(list, centerLon, centerLat, isAvailable);
    // Ordinal set so a region in the primary group is not listed again in the secondary group.
    HashSet<string> primarySet = new(primary, StringComparer.Ordinal);

    IEnumerable<string> secondary = list
        .Where(kv => !primarySet.Contains(kv.Key))
        .Where(kv => kv.Value.Intersects(minLon, minLat, maxLon, maxLat))
        .Where(kv => isAvailable(kv.Key))
        .OrderBy(kv =>
        {
          (double cx, double cy) = kv.Value.Center();
          // Squared distance in degrees, compared only for ordering, so the square root is
          // skipped. Example: a center offset of (3, 4) ranks as 25.
          double dx = cx - centerLon;
          double dy = cy - centerLat;
          return dx * dx + dy * dy;
        })
        .ThenBy(kv => kv.Key, StringComparer.Ordinal)
        .Select(kv => kv.Key);

    // Primary ids precede secondary ids; the two groups never share an id.
    return [.. primary.Concat(secondary)];
  }

  /// <summary>
  /// The region the toggle button should select. Keeps the current selection when it is
  /// still in focus, otherwise the active region when in focus, otherwise the first region
  /// in focus. Returns null when no region is in focus.
  /// </summary>
  /// <param name="focus">The region ids in focus, e.g. <c>RegionsInFocus</c>.</param>
  /// <param name="activeId">The currently activated region id, or null.</param>
  /// <param name="currentSelection">The region id the button currently selects, or null.</param>
  public static string? ResolveSelection(
      IReadOnlyList<string> focus,
      string? activeId,
      string? currentSelection)
  {
    // No region in focus means nothing to select, so the button has no target.
    if (focus.Count == 0)
      return null;

    // A selection that is still in focus wins over the active region, so the button does not jump
    // while the user pans.
    if (currentSelection is not null && focus.Contains(currentSelection, StringComparer.Ordinal))
      return currentSelection;

    // The active region is preferred next, so the label can read "deactivate" for it.
    if (activeId is not null && focus.Contains(activeId, StringComparer.Ordinal))
      return activeId;

    // Otherwise the smallest region in focus, since RegionsInFocus orders its result by area.
    return focus[0];
  }

  /// <summary>
  /// Display-resource key for the toggle button's label: switches to "Deactivate X" once the
  /// selected region is the active one.
  /// </summary>
  public static string ToggleLabelKey(bool selectedIsActive) =>
      selectedIsActive ? "OfflineMaps_Deactivate" : "OfflineMaps_Activate";

  /// <summary>Display-resource key for the toggle button's tooltip (same switch as the label).</summary>
  public static string ToggleTipKey(bool selectedIsActive) =>
      selectedIsActive ? "MapBtn_QuickOfflineDeactivateTip" : "MapBtn_QuickOfflineActivateTip";
}
