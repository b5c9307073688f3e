/*
 * Reads the bundled JSON table of offline map bounds once, parses it with
 * OfflineCoverageBounds.Parse and returns the same table on every later call.
 */
using Avalonia;
using Avalonia.Platform;
using DorsaTia.Core.OfflineMaps;

namespace DorsaTia.App.Maps;

/// <summary>Lädt die mitausgelieferten Kachelbereiche der Offline-Karten. Wer sie nicht lesen kann, bekommt
/// eine leere Tabelle.</summary>
public static class OfflineBoundsAsset
{
    private const string AssetUri = "avares://DorsaTia.App/Assets/MapModeDefaults/OfflineMapBounds.json";
    private static readonly object Gate = new();
    private static IReadOnlyDictionary<string, OfflineCoverageBounds.RegionBounds>? _cached;

    public static IReadOnlyDictionary<string, OfflineCoverageBounds.RegionBounds> Load()
    {
        // The lock makes concurrent first calls share a single load instead of reading the asset
        // twice.
        lock (Gate)
        {
            if (_cached is not null) return _cached;
            try
            {
                using Stream stream = AssetLoader.Open(new Uri(AssetUri));
                using var reader = new StreamReader(stream);
                _cached = OfflineCoverageBounds.Parse(reader.ReadToEnd());
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"OfflineBoundsAsset: Bounds nicht ladbar: {ex.Message}");
                // A failed load also caches an empty table, so later calls do not retry the asset.
                _cached = new Dictionary<string, OfflineCoverageBounds.RegionBounds>();
            }
            return _cached;
        }
    }
}
