using System;
using System.Text.RegularExpressions;

namespace DorsaTia.Core.Maps
{
    /// <summary>
    /// Der Kachel-Proxy: rein textuelles Erkennen und Umschreiben von
    /// Kachel-URL-Vorlagen auf die schlüssellosen <c>/open/</c>-Endpunkte des Proxys.
    /// </summary>
    public static class TileProxy
    {
        /// <summary>
        /// Die Adresse des Kachel-Proxys.
        /// </summary>
        public const string Host = "mapproxy.example";

        /// <summary>
        /// Die Open-Endpunkt-Basis für OSM-Kacheln, als Kachelserver-Adresse
        /// (<c>{z}</c>/<c>{x}</c>/<c>{y}</c> das Kachel-Lesemuster).
        /// </summary>
        public const string OsmUriFormat = "https://mapproxy.example/open/osm/{z}/{x}/{y}";

        /// <summary>
        /// Die Outdoor-Endpunkt-Basis, als Kachelserver-Adresse.
        /// </summary>
        public const string OutdoorUriFormat = "https://mapproxy.example/open/outdoor/{z}/{x}/{y}";

        /// <summary>
        /// Erkennt einen Aufruf des Open-Endpunkts des Kachel-Proxys.
        /// </summary>
        public static bool IsOpenEndpoint(string url) =>
            !string.IsNullOrEmpty(url)
            && url.IndexOf(Host + "/open/", StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>
        /// Erkennt eine Kachelserver-Adresse, die auf einen blockierten OSM-Host zeigt —
        /// den Host selbst oder jede Subdomain davon.
        /// </summary>
        public static bool IsBlockedOsmServer(string? uriFormat)
        {
            // A null or blank template never counts as blocked.
            if (string.IsNullOrWhiteSpace(uriFormat))
            {
                return false;
            }

            // The host runs up to the first '/', ':', '?', '#', quote or whitespace. Userinfo
            // before '@' is skipped, and a scheme-relative "//host" also matches. A text without
            // "//" does not match and is treated as not blocked.
            var match = HostPart.Match(uriFormat);
            if (!match.Success)
            {
                return false;
            }

            // The trailing dot of an absolute DNS name is removed, so "tile.openstreetmap.org." is
            // still recognised.
            var host = match.Groups["host"].Value.TrimEnd('.');
            foreach (var blocked in BlockedOsmHosts)
            {
                // The leading dot in the suffix test matches subdomains such as
                // "a.tile.openstreetmap.org", but not "xopenstreetmap.de".
                if (host.Equals(blocked, StringComparison.OrdinalIgnoreCase)
                    || host.EndsWith("." + blocked, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Erkennt die MapTiler-Outdoor-/OSM-Raster-Vorlagen, die auf den Proxy
        /// umgelenkt werden.
        /// </summary>
        private static readonly Regex LegacyMapTiler = new(
            @"^https?://api\.maptiler\.com/maps/(?<style>outdoor|outdoor-v2|openstreetmap)/(?:256/)?\{z\}/\{x\}/\{y\}(?:\.(?:png|jpg|jpeg))?(?:\?.*)?$",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        /// <summary>
        /// Entries match case-insensitively, either exactly or as a parent domain.
        /// </summary>
        private static readonly string[] BlockedOsmHosts =
        {
            "openstreetmap.de",
            "tile.openstreetmap.org",
        };

        /// <summary>
        /// The leading \s* allows untrimmed input, which matters because IsBlockedOsmServer
        /// receives the raw template.
        /// </summary>
        private static readonly Regex HostPart = new(
            @"^\s*(?:[a-z][a-z0-9+.\-]*:)?//(?:[^@/?#]*@)?(?<host>[^/:?#\s""]+)",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        /// <summary>
        /// Schreibt eine Kachelserver-Adresse auf den Proxy um: MapTiler-Vorlagen auf den
        /// passenden Outdoor- bzw. OSM-Endpunkt, blockierte OSM-Hosts auf den OSM-Endpunkt.
        /// <paramref name="redirected"/> wird mit der umgeschriebenen URL versehen; wenn
        /// <c>false</c> zurückgegeben wird, wird <paramref name="redirected"/> auf
        /// <paramref name="uriFormat"/> (bzw. eine leere Zeichenkette) gesetzt.
        /// </summary>
        public static bool TryRedirectLegacy(string? uriFormat, out string redirected)
        {
            // This is assigned before any return, so the out value is always set, and on false it
            // echoes the input.
            redirected = uriFormat ?? string.Empty;

            if (string.IsNullOrEmpty(uriFormat))
            {
                return false;
            }

            // The pattern is anchored: other tile sizes than 256 or extra path segments do not
            // match. A trailing query string is accepted and is not carried into the redirect.
            if (LegacyMapTiler.Match(uriFormat.Trim()) is { Success: true } tiler)
            {
                var style = tiler.Groups["style"].Value;
                // "outdoor" and "outdoor-v2" both map to the outdoor endpoint, and "openstreetmap"
                // maps to the OSM endpoint.
                redirected = style.StartsWith("outdoor", StringComparison.OrdinalIgnoreCase)
                    ? OutdoorUriFormat
                    : OsmUriFormat;
                return true;
            }

            // The MapTiler templates are tested first; only the remaining templates are checked
            // against blocked hosts.
            if (IsBlockedOsmServer(uriFormat))
            {
                redirected = OsmUriFormat;
                return true;
            }

            return false;
        }
    }
}
