using System.Text.RegularExpressions;

namespace CalleLin.Core.Maps;

/// <summary>
/// Every OSM tile CalleLin fetches is addressed to the shared tile proxy
/// (<see cref="Host"/>). This class holds the open OSM endpoints of that proxy
/// and the rules that move legacy or discontinued tile servers onto them.
/// </summary>
public static class TileProxy
{
    /// <summary>Host of the shared tile proxy.</summary>
    public const string Host = "tileproxy.example";

    /// <summary>
    /// Standard open OSM endpoint.
    /// </summary>
    public const string OsmUriFormat = "https://tileproxy.example/open/osm/{z}/{x}/{y}";

    /// <summary>
    /// Outdoor-style open OSM endpoint, used for the OpenStreetMap (Outdoor) map style.
    /// </summary>
    public const string OutdoorUriFormat = "https://tileproxy.example/open/outdoor/{z}/{x}/{y}";

    /// <summary>
    /// Whether <paramref name="url"/> addresses an open OSM endpoint on the tile
    /// proxy. Matching is host- and path-based, so a protocol switch (http/https)
    /// does not affect the result. Any URL that is not an open OSM endpoint is
    /// treated as non-open.
    /// </summary>
    public static bool IsOpenEndpoint(string? url)
    {
        if (string.IsNullOrEmpty(url))
            return false;

        // A substring test, so "tileproxy.example/open/" anywhere in the URL, including a query
        // string, counts as open.
        return url.IndexOf(Host + "/open/", System.StringComparison.OrdinalIgnoreCase) >= 0;
    }

    // Legacy MapTiler OpenStreetMap templates of older CalleLin versions. They are
    // redirected to the matching open OSM endpoint so stale installations migrate
    // on their own.
    private static readonly Regex LegacyMapTiler = new(
        @"^https?://api\.maptiler\.com/maps/(?<style>outdoor|outdoor-v2|openstreetmap)/(?:256/)?\{z\}/\{x\}/\{y\}(?:\.(?:png|jpg|jpeg))?(?:\?.*)?$",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    // Discontinued OSM servers. A URL whose host is one of these (or a subdomain
    // of one) is redirected — see IsBlockedOsmServer().
    private static readonly string[] BlockedOsmHosts =
    {
        "openstreetmap.de",
        "tile.openstreetmap.org",
    };

    // Host portion of a tile URL format. Anchored at the start and tolerating a
    // leading scheme/userinfo so lookalike hosts ("x.openstreetmap.org.evil") don't
    // slip through.
    private static readonly Regex HostPart = new(
        @"^\s*(?:[a-z][a-z0-9+.\-]*:)?//(?:[^@/?#]*@)?(?<host>[^/:?#\s\""]+)",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Whether <paramref name="uriFormat"/> is a URL whose host is one of the
    /// discontinued OSM servers or a subdomain of one.
    /// </summary>
    public static bool IsBlockedOsmServer(string? uriFormat)
    {
        if (string.IsNullOrWhiteSpace(uriFormat))
            return false;

        // Must start with a URL authority ("//host", optionally with scheme)...
        var m = HostPart.Match(uriFormat);
        // Relative paths or strings without "//" are not treated as blocked, even if they name a
        // blocked host.
        if (!m.Success)
            return false;

        // ...and its host (TrimEnd('.') so "example.com." can't slip past) must not be
        // one of the torn-off servers. A subdomain of a blocked host also counts.
        string host = m.Groups["host"].Value.TrimEnd('.');
        foreach (var blocked in BlockedOsmHosts)
        {
            // The "." prefix keeps a host like "fooopenstreetmap.de" from matching by suffix
            // alone.
            if (host.Equals(blocked, System.StringComparison.OrdinalIgnoreCase)
                || host.EndsWith("." + blocked, System.StringComparison.OrdinalIgnoreCase))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Whether <paramref name="uriFormat"/> is a retired custom-server entry that
    /// should transparently migrate to an open OSM endpoint: a legacy MapTiler OSM
    /// template (<see cref="LegacyMapTiler"/>, outdoor styles go to
    /// <see cref="OutdoorUriFormat"/>) or a discontinued OSM server
    /// (<see cref="IsBlockedOsmServer"/>). Other servers are left untouched and
    /// <paramref name="redirected"/> holds the input.
    /// </summary>
    public static bool TryRedirectLegacy(string? uriFormat, out string redirected)
    {
        // The out value is never null: a null input comes back as an empty string.
        redirected = uriFormat ?? string.Empty;
        if (string.IsNullOrEmpty(uriFormat))
            return false;

        // Only the MapTiler test trims; the blocked-host regex tolerates leading whitespace on its
        // own.
        var m = LegacyMapTiler.Match(uriFormat.Trim());
        if (m.Success)
        {
            // Both "outdoor" and "outdoor-v2" start with "outdoor"; only "openstreetmap" goes to
            // the standard endpoint.
            redirected = m.Groups["style"].Value.StartsWith("outdoor", System.StringComparison.OrdinalIgnoreCase)
                ? OutdoorUriFormat
                : OsmUriFormat;
            return true;
        }

        // Checked after MapTiler so a legacy outdoor template keeps its outdoor style; blocked
        // servers always map to the standard endpoint.
        if (IsBlockedOsmServer(uriFormat))
        {
            redirected = OsmUriFormat;
            return true;
        }

        return false;
    }
}
