using System.Text;
using DorsaTia.Core.Maps;

namespace DorsaTia.App.Maps;

/// <summary>
/// Der prüfbare Kern des Kacheltests: Kachel zu Koordinaten, Aufbereitung des echten Tile-URI und die
/// Auswahl des Cache-Ordners, der vor dem Test geleert werden darf.
/// </summary>
public static class MapTileTest
{
    /// <summary>Zoomstufe für den Kacheltest.</summary>
    public const int TestZoom = 10;

    /// <summary>Die Kachel, die die Koordinaten bei diesem Zoom enthält.</summary>
    public static (int X, int Y) TileFor(double latitude, double longitude, int zoom)
    {
        // Clamping at the Mercator latitude limit keeps Tan and Cos finite at the poles, so y
        // stays inside 0..n-1.
        latitude = Math.Clamp(latitude, -85.05112878, 85.05112878);
        longitude = Math.Clamp(longitude, -180.0, 180.0);
        // n is the tile count per axis, for example 1024 at zoom 10.
        int n = 1 << zoom;
        double x = (longitude + 180) / 360 * n;
        double lat = latitude * Math.PI / 180;
        double y = (1 - Math.Log(Math.Tan(lat) + 1 / Math.Cos(lat)) / Math.PI) / 2 * n;
        // Floor plus clamp maps longitude 180 (x equal to n) onto the last column n-1; latitude 0,
        // longitude 0 at zoom 10 gives (512, 512).
        return (Math.Clamp((int)Math.Floor(x), 0, n - 1), Math.Clamp((int)Math.Floor(y), 0, n - 1));
    }

    /// <summary>Der Bing-QuadKey einer Kachel: je Zoomstufe eine Ziffer aus den verschränkten Bits von x und y.</summary>
    public static string QuadKey(int x, int y, int zoom)
    {
        var sb = new StringBuilder(zoom);
        // Digits run from the highest bit down, so x=3, y=5, zoom=3 gives "213"; zoom 0 gives an
        // empty key.
        for (int i = zoom; i > 0; i--)
        {
            int digit = 0;
            int mask = 1 << (i - 1);
            if ((x & mask) != 0) digit++;
            if ((y & mask) != 0) digit += 2;
            sb.Append((char)('0' + digit));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Löst die Platzhalter {x}, {y}, {z}, {q} und {s} einer Kachelvorlage zu einem echten Tile-URI auf.
    /// Nur absolute http- oder https-Adressen werden zurückgegeben, sonst null.
    /// </summary>
    public static Uri? BuildTileUri(string template, int x, int y, int zoom)
    {
        if (string.IsNullOrWhiteSpace(template)) return null;
        string resolved = template.Trim()
            .Replace("{x}", x.ToString(), StringComparison.OrdinalIgnoreCase)
            .Replace("{y}", y.ToString(), StringComparison.OrdinalIgnoreCase)
            .Replace("{z}", zoom.ToString(), StringComparison.OrdinalIgnoreCase)
            .Replace("{q}", QuadKey(x, y, zoom), StringComparison.OrdinalIgnoreCase)
            .Replace("{s}", "a", StringComparison.OrdinalIgnoreCase); // fester Host-Rotationswert, wo das Template ihn verlangt
        // Relative results and other schemes such as file yield null.
        return Uri.TryCreate(resolved, UriKind.Absolute, out Uri? uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
            ? uri
            : null;
    }

    /// <summary>
    /// Welchen Unterordner des Cache-Wurzelordners ein Test leeren darf. Null heißt: nichts rühren.
    /// </summary>
    public static string? CacheFolderToClear(string tileCacheRoot, MapModeEnum mode, bool isCustomMode, string cacheFolderName)
    {
        // The mode policy is checked before the name, so a refused mode returns null whatever
        // folder is named.
        if (!MapReloadPolicy.CanDeleteTileCache(mode, isCustomMode)) return null;
        if (string.IsNullOrWhiteSpace(cacheFolderName)) return null;
        string name = cacheFolderName.Trim();
        // Nur ein schlichter Name — niemals ein Pfad, der aus der Wurzel herausführt.
        if (name == "." || name == ".." || name.IndexOfAny(new[] { '/', '\\', ':' }) >= 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            return null;
        // Offline-Ordner werden nie geleert.
        if (name.StartsWith("offline", StringComparison.OrdinalIgnoreCase)) return null;
        // Only a single plain segment reaches this point, so the result stays a direct child of
        // tileCacheRoot; "OfflineDE" is refused above because the prefix check ignores case.
        return Path.Combine(tileCacheRoot, name);
    }
}
