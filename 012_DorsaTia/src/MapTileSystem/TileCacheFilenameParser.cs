/*
 * Maps a tile URL to a local cache file path. GetCacheFileName sends URLs that don't end in ".png"
 * through a chain of host checks, and each branch takes the tile numbers from the URL with one of
 * the regexes. Each branch returns cacheFolder\level\x\y with a fixed extension. If no branch
 * returns, which includes any ".png" URL, the result mirrors the URL's local path under
 * cacheFolder.
 */
namespace DorsaTia.MapTileSystem
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using DorsaTia.Extensions;

    public class TileCacheFilenameParser
    {
        private static Regex XValue { get; } = new Regex(@"\?x=(\d+)");

        private static Regex XValue2 { get; } = new Regex(@"\&x=(\d+)");

        private static Regex YValue { get; } = new Regex(@"&y=(\d+)");

        private static Regex ZValue { get; } = new Regex(@"&z=(\d+)");

        private static Regex IntValue { get; } = new Regex(@"(\d+)");

        /// <summary>
        /// Alternation: each match is one "x=", "y=" or "z=" term, so a URL with all three gives
        /// three matches.
        /// </summary>
        private static Regex XYZValues { get; } = new Regex(@"x=(\d+)|y=(\d+)|z=(\d+)");

        /// <summary>
        /// Each term must end with "&amp;", so a zoom, x or y value that is the last query
        /// parameter is not matched.
        /// </summary>
        private static Regex ZoomXYValues { get; } = new Regex(@"zoom=(\d+)&|x=(\d+)&|y=(\d+)&");

        private static Regex QuadKeyRegex = new Regex(@"(\d+)");

        private static Regex GoogleApiRegex = new Regex(@"/(\d+)/(\d+)/(\d+)");

        /// <summary>
        /// Returns a path in which folders are separated by backslashes.
        /// </summary>
        public static string GetCacheFileName(Uri uri, string cacheFolder)
        {
            // Only URLs that don't end in ".png" (checked case-insensitively) get
            // provider-specific paths. The else-if order matters: "googleapis.com" is tested
            // before ".google.com/".
            if (!uri.AbsoluteUri.EndsWith(".png", StringComparison.InvariantCultureIgnoreCase))
            {
                // GoogleMaps API
                if (uri.AbsoluteUri.Contains("googleapis.com"))
                {
                    // Takes the first "/digits/digits/digits" run in the URL, for example
                    // "/5/17/11", and keeps its order in the path.
                    var tileString = GoogleApiRegex.Match(uri.AbsoluteUri).Value;
                    if (!string.IsNullOrEmpty(tileString))
                    {
                        var coords = tileString.Split(new[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                        if (coords.Count() == 3)
                        {
                            return cacheFolder + "\\" + coords[0] + "\\" + coords[1] + "\\" + coords[2] + ".png";
                        }
                    }
                }
                // Google Maps
                else if (uri.AbsoluteUri.Contains(".google.com/"))
                {
                    var matches = XYZValues.Matches(uri.AbsoluteUri);
                    // Needs exactly three matches. Otherwise control falls through to the
                    // original-folder path below.
                    if (matches is {Count: 3})
                    {
                        var X = matches.Cast<Match>().FirstOrDefault(m => m.Value.StartsWith("x", StringComparison.CurrentCultureIgnoreCase))?.Value?.DigitsOnly();
                        var Y = matches.Cast<Match>().FirstOrDefault(m => m.Value.StartsWith("y", StringComparison.CurrentCultureIgnoreCase))?.Value?.DigitsOnly();
                        var Z = matches.Cast<Match>().FirstOrDefault(m => m.Value.StartsWith("z", StringComparison.CurrentCultureIgnoreCase))?.Value?.DigitsOnly();

                        // "?x=3&y=5&z=4" gives cacheFolder\4\3\5.png: zoom folder, then x folder,
                        // then y file.
                        return cacheFolder + "\\" + Z + "\\" + X + "\\" + Y + ".png";
                    }
                }
                // BingMaps
                else if (uri.Host.Contains(".tiles.virtualearth.net"))
                {
                    // The quadkey is the first run of digits in the path, for example "0231" from
                    // "/tiles/r0231".
                    if (QuadKeyRegex.IsMatch(uri.AbsolutePath))
                    {
                        var match = QuadKeyRegex.Match(uri.AbsolutePath);
                        if (match.Success)
                        {
                            TileMath.QuadKeyToTileXY(match.Value, out var tileX, out var tileY, out var level);
                            // Bing tiles are named with ".jpeg", unlike the other providers.
                            return string.Format("{0}\\{1}\\{2}\\{3}.jpeg", cacheFolder, level, tileX, tileY);
                        }
                    }
                }
                // AzureMaps
                else if (uri.AbsoluteUri.Contains("//atlas.microsoft.com/map/tile"))
                {
                    var matches = ZoomXYValues.Matches(uri.AbsoluteUri);
                    if (matches is {Count: 3})
                    {
                        // The match text keeps its trailing "&", such as "x=7&".
                        var X = matches.Cast<Match>().FirstOrDefault(m => m.Value.StartsWith("x", StringComparison.CurrentCultureIgnoreCase))?.Value?.DigitsOnly();
                        var Y = matches.Cast<Match>().FirstOrDefault(m => m.Value.StartsWith("y", StringComparison.CurrentCultureIgnoreCase))?.Value?.DigitsOnly();
                        // The zoom value is found because "zoom=" starts with "z".
                        var Z = matches.Cast<Match>().FirstOrDefault(m => m.Value.StartsWith("z", StringComparison.CurrentCultureIgnoreCase))?.Value?.DigitsOnly();

                        return cacheFolder + "\\" + Z + "\\" + X + "\\" + Y + ".png";
                    }
                }
                // Michelin Maps
                else if (uri.Host.Contains("map.viamichelin.com"))
                {
                    var matches = XYZValues.Matches(uri.AbsoluteUri);
                    if (matches is {Count: 3})
                    {
                        var X = matches.Cast<Match>().FirstOrDefault(m => m.Value.StartsWith("x", StringComparison.CurrentCultureIgnoreCase))?.Value?.DigitsOnly();
                        var Y = matches.Cast<Match>().FirstOrDefault(m => m.Value.StartsWith("y", StringComparison.CurrentCultureIgnoreCase))?.Value?.DigitsOnly();
                        var Z = matches.Cast<Match>().FirstOrDefault(m => m.Value.StartsWith("z", StringComparison.CurrentCultureIgnoreCase))?.Value?.DigitsOnly();

                        return cacheFolder + "\\" + Z + "\\" + X + "\\" + Y + ".png";
                    }
                }
            }

            // keep original folder
            return Path.Combine(cacheFolder, uri.LocalPath.TrimStart('/'));
        }
    }
}
