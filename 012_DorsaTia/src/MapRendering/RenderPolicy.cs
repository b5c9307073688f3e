using System;

namespace DorsaTia.MapRendering
{
    /// <summary>
    /// Zoom-dependent rules for drawing map elements.
    /// </summary>
    public static class RenderPolicy
    {
        /// <summary>Below this zoom level (the overview) POI symbols are not drawn.</summary>
        public const int PoiMinZoomLevel = 6;

        /// <summary>Ground resolution of Web Mercator at the equator and zoom 0, in metres per pixel.</summary>
        private const double EquatorMetersPerPixelAtZoom0 = 156543.03392;

        public static bool ShouldDrawPois(int zoomLevel)
        {
            return zoomLevel >= PoiMinZoomLevel;
        }

        /// <summary>
        /// Simplification tolerance in metres: the ground size of the given number of screen
        /// pixels at this zoom level and latitude. Zero or fewer pixels give 0 (no simplification).
        /// </summary>
        public static double SimplificationTolerance(int zoomLevel, double latitude, double pixelTolerance)
        {
            if (pixelTolerance <= 0)
            {
                return 0;
            }

            double metersPerPixel = EquatorMetersPerPixelAtZoom0 * Math.Cos(Math.Max(-85d, Math.Min(85d, latitude)) * Math.PI / 180d) / Math.Pow(2, Math.Max(0, zoomLevel));
            return metersPerPixel * pixelTolerance;
        }
    }
}
