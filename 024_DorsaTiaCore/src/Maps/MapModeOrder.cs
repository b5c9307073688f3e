using System;
using System.Collections.Generic;
using System.Linq;

namespace DorsaTia.Core.Maps;

/// <summary>
/// Reihenfolge und Rückfall der Kartenmodi.
/// </summary>
public static class MapModeOrder
{
    /// <summary>
    /// In Ordered, offline modes are sorted by enum value. Online items are sorted by their input
    /// index, so their relative order never changes.
    /// </summary>
    public static bool IsOffline(MapModeEnum mode) => OfflineModusWechsel.IstOffline(mode);

    /// <summary>Offline-Modi zuerst, nach ihrem Modus sortiert; die übrigen behalten ihre Reihenfolge.</summary>
    public static List<T> Ordered<T>(IEnumerable<T> items, Func<T, MapModeEnum> mode)
        => items
            .Select((item, index) => (item, index))
            .OrderBy(x => IsOffline(mode(x.item)) ? 0 : 1)
            .ThenBy(x => IsOffline(mode(x.item)) ? (int)mode(x.item) : x.index)
            .Select(x => x.item)
            .ToList();

    /// <summary>Die Einträge des Kontextmenüs: angeheftete Modi, ein Trenner (null), dann die sichtbaren übrigen.</summary>
    public static List<MapModeDescriptor?> ContextMenuEntries(IEnumerable<MapModeDescriptor> modes)
    {
        var ordered = Ordered(modes, m => m.Mode);
        var pinned = ordered.Where(m => m.IsPinnedTop).ToList();
        // Pinned modes are listed regardless of visibility; only the others are filtered by
        // IsVisible.
        var rest = ordered.Where(m => !m.IsPinnedTop && m.IsVisible).ToList();

        // One extra slot is reserved for the possible null separator.
        var entries = new List<MapModeDescriptor?>(pinned.Count + rest.Count + 1);
        entries.AddRange(pinned);
        // The separator appears only between two non-empty groups, so the list never starts or
        // ends with null.
        if (pinned.Count > 0 && rest.Count > 0)
            entries.Add(null);
        entries.AddRange(rest);
        return entries;
    }

    /// <summary>Der Startmodus: OpenStreetMap, sonst der erste Online-Modus, sonst der erste.</summary>
    public static T? StartFallback<T>(IReadOnlyList<T> modes, Func<T, MapModeEnum> mode) where T : class
        => modes.FirstOrDefault(m => mode(m) == MapModeEnum.OpenStreetMap)
           ?? modes.FirstOrDefault(m => !IsOffline(mode(m)))
           ?? modes.FirstOrDefault();
}
