/*
 * Keeps OpenStreetMap-named entry points and forwards detection, normalization and the
 * settings-file upgrade to KnownOutdatedTileServers; only NormalizeUri adds a rule, turning a null
 * or empty template into LiveUriFormat.
 */
namespace DorsaTia.Helpers
{
    public static class OpenStreetMapRedirect
    {
        /// <summary>
        /// Replacement template that KnownOutdatedTileServers uses for its table entry.
        /// </summary>
        public const string LiveUriFormat = "https://tile.openstreetmap.org/{z}/{x}/{y}.png";

        public static bool IsDeadOsmHost(string text)
        {
            return KnownOutdatedTileServers.IsKnownOutdated(text);
        }

        public static string NormalizeUri(string uriFormat)
        {
            if (string.IsNullOrEmpty(uriFormat)) return LiveUriFormat;
            return KnownOutdatedTileServers.Normalize(uriFormat);
        }

        public static int UpgradeSettingsFiles(string ordner)
        {
            return KnownOutdatedTileServers.UpgradeSettingsFiles(ordner);
        }
    }
}
