using System;
using System.Windows.Input;
using Microsoft.Maps.MapControl.WPF;

namespace DorsaTia.CustomControls
{
    /// <summary>
    /// Bounds how far the map can zoom based on the loaded data.
    /// </summary>
    /// <remarks>
    /// Zooming in is limited to the data's maximum zoom level plus
    /// <see cref="AllowedOverzoomLevels"/>; zooming out is limited to a level
    /// slightly coarser than the one that fits the data's coverage.
    /// </remarks>
    public static class MapZoomLimiter
    {
        /// <summary>
        /// Overzoom allowed beyond the data's own maximum zoom level.
        /// </summary>
        public const int AllowedOverzoomLevels = 5;

        /// <summary>
        /// Pixel size of a map tile.
        /// </summary>
        private const double TileSize = 256.0;

        /// <summary>
        /// Levels the map may be zoomed out beyond the level that fits the
        /// coverage.
        /// </summary>
        private const double AllowedContextLevels = 1.0;

        private static Map attachedMap;

        private static bool isClamping;

        /// <summary>
        /// Highest zoom level allowed; null means zooming in is not limited.
        /// </summary>
        private static double? limit;

        /// <summary>
        /// Lowest zoom level allowed, recomputed on resize; null means zooming out is not limited.
        /// </summary>
        private static double? zoomOutLimit;

        private static bool isZoomOutLimited;

        private static double coverageMinLon;

        private static double coverageMinLat;

        private static double coverageMaxLon;

        private static double coverageMaxLat;

        public static void Apply(Map map, int dataMaxZoom, double minLon, double minLat, double maxLon, double maxLat)
        {
            if (dataMaxZoom <= 0)
            {
                // No usable level was reported, so the previously applied limit
                // is cleared instead of kept.
                Remove(map);
                return;
            }

            Attach(map);

            // For example, data up to level 14 allows zooming in to level 19.
            limit = dataMaxZoom + AllowedOverzoomLevels;
            coverageMinLon = minLon;
            coverageMinLat = minLat;
            coverageMaxLon = maxLon;
            coverageMaxLat = maxLat;
            // An empty or inverted box turns the zoom-out limit off while the zoom-in limit still
            // applies.
            isZoomOutLimited = maxLon > minLon && maxLat > minLat;
            UpdateZoomOutLimit(map);

            System.Diagnostics.Trace.WriteLine(
                $"MapZoomLimiter: Zoom auf {zoomOutLimit:F2} bis {limit} begrenzt "
                + $"(Daten bis {dataMaxZoom}).",
                "Info");

            ClampIfNeeded(map);
        }

        public static void Remove(Map map)
        {
            if (limit.HasValue || isZoomOutLimited)
            {
                System.Diagnostics.Trace.WriteLine("MapZoomLimiter: Zoomgrenze aufgehoben.", "Info");
            }

            // Handlers stay attached; with both limits null they do nothing.
            limit = null;
            isZoomOutLimited = false;
            zoomOutLimit = null;
        }

        private static void Attach(Map map)
        {
            if (map == null || attachedMap == map)
            {
                return;
            }

            if (attachedMap != null)
            {
                attachedMap.PreviewMouseWheel -= OnPreviewMouseWheel;
                attachedMap.ViewChangeOnFrame -= OnViewChangeOnFrame;
                attachedMap.SizeChanged -= OnMapSizeChanged;
            }

            attachedMap = map;
            attachedMap.PreviewMouseWheel += OnPreviewMouseWheel;
            attachedMap.ViewChangeOnFrame += OnViewChangeOnFrame;
            attachedMap.SizeChanged += OnMapSizeChanged;
        }

        private static void OnMapSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // The zoom-out limit depends on the control's pixel size, so a resize changes it.
            var map = sender as Map;
            UpdateZoomOutLimit(map);
            ClampIfNeeded(map);
        }

        private static void UpdateZoomOutLimit(Map map)
        {
            try
            {
                if (map == null || !isZoomOutLimited)
                {
                    zoomOutLimit = null;
                    return;
                }

                double width = map.ActualWidth;
                double height = map.ActualHeight;
                // Before layout the size is 0, so no limit is set until the first size change.
                if (width <= 0 || height <= 0)
                {
                    zoomOutLimit = null;
                    return;
                }

                // Web Mercator: x is linear in longitude, y is the projected
                // latitude.
                double fractionX = (coverageMaxLon - coverageMinLon) / 360.0;
                // MercatorY returns a 0..1 fraction of the world height, which makes it comparable
                // with fractionX.
                double fractionY = System.Math.Abs(MercatorY(coverageMaxLat) - MercatorY(coverageMinLat));

                if (fractionX <= 0 || fractionY <= 0)
                {
                    zoomOutLimit = null;
                    return;
                }

                // Level where the span fills the width: world width is 256 * 2^z px. For example,
                // 800 px and a span of 1/8 of the world gives log2(800 / 32), about 4.64.
                double zoomForWidth = System.Math.Log(width / (TileSize * fractionX), 2.0);
                double zoomForHeight = System.Math.Log(height / (TileSize * fractionY), 2.0);
                // The smaller level makes both dimensions fit.
                double fullFit = System.Math.Min(zoomForWidth, zoomForHeight);

                zoomOutLimit = fullFit - AllowedContextLevels;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(
                    string.Format("MapZoomLimiter.UpdateZoomOutLimit failed: {0}", ex), "Error");
                zoomOutLimit = null;
            }
        }

        private static double MercatorY(double latitude)
        {
            // Clamped to the Web Mercator latitude limit, where the projection stays finite and
            // covers y in 0..1.
            double clamped = System.Math.Max(-85.05112878, System.Math.Min(85.05112878, latitude));
            double radians = clamped * System.Math.PI / 180.0;
            return (1.0 - System.Math.Log(System.Math.Tan(radians) + 1.0 / System.Math.Cos(radians)) / System.Math.PI) / 2.0;
        }

        private static void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                var map = sender as Map;
                if (map == null)
                {
                    return;
                }

                // TargetZoomLevel is used rather than ZoomLevel so that animated steps already
                // queued count toward the limit.
                double target = map.TargetZoomLevel;

                if (e.Delta > 0 && limit.HasValue && target >= limit.Value)
                {
                    // Absorb the step entirely instead of letting it through and
                    // snapping back on the next frame.
                    e.Handled = true;
                    return;
                }

                if (e.Delta < 0 && zoomOutLimit.HasValue && target <= zoomOutLimit.Value)
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(
                    string.Format("MapZoomLimiter.OnPreviewMouseWheel failed: {0}", ex), "Error");
            }
        }

        private static void OnViewChangeOnFrame(object sender, MapEventArgs e)
        {
            ClampIfNeeded(sender as Map);
        }

        /// <summary>
        /// Backstop for anything that still managed to reach beyond the limits.
        /// Sets the zoom level directly; OnViewChangeOnFrame fires again for that
        /// change and <see cref="isClamping"/> keeps it from re-entering.
        /// </summary>
        private static void ClampIfNeeded(Map map)
        {
            try
            {
                if (map == null || isClamping)
                {
                    return;
                }

                // When both limits apply and contradict each other, the zoom-in limit wins because
                // it is checked first.
                double target = map.TargetZoomLevel;

                double? effective = null;
                if (limit.HasValue && target > limit.Value)
                {
                    effective = limit.Value;
                }
                else if (zoomOutLimit.HasValue && target < zoomOutLimit.Value)
                {
                    effective = zoomOutLimit.Value;
                }

                if (!effective.HasValue)
                {
                    return;
                }

                isClamping = true;
                try
                {
                    map.ZoomLevel = effective.Value;
                }
                finally
                {
                    isClamping = false;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(
                    string.Format("MapZoomLimiter.ClampIfNeeded failed: {0}", ex), "Error");
            }
        }
    }
}
