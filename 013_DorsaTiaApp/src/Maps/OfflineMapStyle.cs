/*
 * Holds constants and small helpers for the offline map mode: style assets and cache folders per
 * day and night, layer opacities, default toggles and zoom limits. It also recognizes outdated
 * cache folders. Night values are chosen only for MapModeEnum.OfflineMapNight; every other mode
 * gets the day values.
 */
using System;
using DorsaTia.Core.Maps;

namespace DorsaTia.App.Maps
{
    public static class OfflineMapStyle
    {
        public const string DayStyleAsset = "ProtomapsOfflineLight.json";
        public const string NightStyleAsset = "ProtomapsOfflineDark.json";

        /// <summary>
        /// IsObsoleteCacheFolder treats these exact names as current and other prefix-plus-digits
        /// names as obsolete.
        /// </summary>
        public const string DayCacheFolder = "offlinevector13";
        public const string NightCacheFolder = "offlinevectornight11";

        // Aeltere Cache-Ordner bestehen nur aus Praefix und Versionsnummer
        // (z.B. "offlinevector12"); die aktuellen Ordner oben sind davon ausgenommen.
        private const string DayCachePrefix   = "offlinevector";
        /// <summary>
        /// The night prefix begins with the day prefix, so IsObsoleteCacheFolder must test it
        /// first.
        /// </summary>
        private const string NightCachePrefix = "offlinevectornight";

        // Deckkraft der Vektorkarte ueber der Hoehenschummerung.
        public const double VectorOverHillshadeOpacity = 0.8;

        // Deckkraft des Hoehenschummerungs-Overlays ueber der Basiskarte.
        public const double HillshadeOverlayOpacity = 0.45;

        // Deckkraft des Kurven-Layers.
        public const double CurvyOverlayOpacity = 0.6;

        // Kurven + Scenic gleichzeitig aktiv.
        public const double CurvyWithScenicOpacity = 0.8;

        // Deckkraft des Scenic-Layers.
        public const double ScenicOverlayOpacity = 0.75;

        public const bool ReliefVorgabe = false;   // Hoehen-Schummerung standardmaessig aus
        public const bool KurvenVorgabe = true;    // Kurven standardmaessig an

        public const byte WorldBasemapDarkenAlpha = 46;

        public const double DayHillshadeBaseOpacity = 1.0;
        public const double NightHillshadeBaseOpacity = 0.55;

        public const int OfflineMaxZoomLevel = 16;
        public const int HillshadeMaxZoomLevel = 13;

        /// <summary>
        /// Case-insensitive. For example, "offlinevector12" and "offlinevectornight9" are obsolete,
        /// while the current names and names with non-digit suffixes such as
        /// "offlinevector13-sabc-day" are not. A bare prefix with no digits also counts as
        /// obsolete, because its empty suffix passes the digit check.
        /// </summary>
        public static bool IsObsoleteCacheFolder(string folderName)
        {
            if (string.IsNullOrEmpty(folderName)) return false;
            if (string.Equals(folderName, DayCacheFolder, StringComparison.OrdinalIgnoreCase)) return false;
            if (string.Equals(folderName, NightCacheFolder, StringComparison.OrdinalIgnoreCase)) return false;

            string suffix;
            if (folderName.StartsWith(NightCachePrefix, StringComparison.OrdinalIgnoreCase))
                suffix = folderName.Substring(NightCachePrefix.Length);
            else if (folderName.StartsWith(DayCachePrefix, StringComparison.OrdinalIgnoreCase))
                suffix = folderName.Substring(DayCachePrefix.Length);
            else
                return false;

            foreach (var ch in suffix)
            {
                if (ch < '0' || ch > '9') return false;
            }
            return true;
        }

        /// <summary>
        /// With curves on, gives 0.8 together with scenic or 0.6 alone; with curves off it gives
        /// the scenic opacity 0.75 whatever gruen is.
        /// </summary>
        public static double CurvyLayerOpacity(bool kurven, bool gruen)
        {
            if (kurven)
                return gruen ? CurvyWithScenicOpacity : CurvyOverlayOpacity;
            return ScenicOverlayOpacity;
        }

        /// <summary>
        /// The resolution halves with each zoom level, so zoom 1 gives half the zoom-0 value.
        /// </summary>
        public static double WebMercatorResolution(int zoomLevel)
            => 156543.03392804097 / Math.Pow(2, zoomLevel);

        /// <summary>
        /// Both offline modes, day and night, count as offline.
        /// </summary>
        public static bool IsOffline(MapModeEnum mode)
            => mode == MapModeEnum.OfflineMap || mode == MapModeEnum.OfflineMapNight;

        public static bool IsNight(MapModeEnum mode)
            => mode == MapModeEnum.OfflineMapNight;

        public static string StyleAsset(MapModeEnum mode)
            => IsNight(mode) ? NightStyleAsset : DayStyleAsset;

        public static string CacheFolder(MapModeEnum mode)
            => IsNight(mode) ? NightCacheFolder : DayCacheFolder;

        public static double HillshadeBaseOpacity(MapModeEnum mode)
            => IsNight(mode) ? NightHillshadeBaseOpacity : DayHillshadeBaseOpacity;
    }
}
