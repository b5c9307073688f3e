using GalaSoft.MvvmLight.Messaging;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DorsaTia.CustomControls;
using DorsaTia.Messages;
using DorsaTia.Offline.Passes;
using static DorsaTia.Helpers.PassMarkerRenderer;

namespace DorsaTia.Managers
{
    /// <summary>
    /// Shows the passes of the pass database as markers on a map.
    /// </summary>
    public sealed class PassLayerManager
    {
        /// <summary>
        /// Grid cell size in pixel
        /// </summary>
        public const double CellSizePixels = 60.0;

        /// <summary>
        /// We bucket a bounding box slightly larger than the current view
        /// so points just outside the window still exist when the user
        /// pans a little, instead of the markers popping in and out.
        /// </summary>
        private const double ViewportPadding = 0.15;

        /// <summary>
        /// Lazily created singleton. Show() registers it with Messenger and Hide() unregisters it.
        /// </summary>
        private static PassLayerManager current = null;
        /// <summary>
        /// This is null whenever the overlay is hidden, and the other members check for that before
        /// using it.
        /// </summary>
        private MapLayer markerLayer;
        private CustomMap currentMap;
        private DispatcherTimer redrawTimer;

        /// <summary>
        /// The single instance.
        /// </summary>
        public static PassLayerManager Current
        {
            get
            {
                return current ?? (current = new PassLayerManager());
            }
        }

        /// <summary>
        /// Never null, because SetFilter replaces a null filter with a default one.
        /// </summary>
        private PassFilter filter = new PassFilter();

        private PassLayerManager()
        {
        }

        /// <summary>
        /// True while the pass markers are visible.
        /// </summary>
        public bool IsShown { get; private set; }

        /// <summary>
        /// Gets the filter used to narrow the pass markers.
        /// </summary>
        public PassFilter Filter
        {
            get { return filter; }
        }

        /// <summary>
        /// The loaded data's pass table.
        /// </summary>
        public IReadOnlyList<Pass> Passes
        {
            get { return PassDatabase.Data.Passes; }
        }

        /// <summary>
        /// The loaded data's country table.
        /// </summary>
        public IReadOnlyDictionary<string, PassCountry> Countries
        {
            get { return PassDatabase.Data.Countries; }
        }

        /// <summary>
        /// The number of passes actually loaded.
        /// </summary>
        public int TotalCount
        {
            get { return PassDatabase.Data.Passes.Count; }
        }

        /// <summary>
        /// Optional handler for a click on a marker (a tooltip is
        /// the minimum feedback either way).
        /// </summary>
        public Action<Pass> PassClicked { get; set; }

        /// <summary>
        /// Number of passes the given filter would match, without
        /// changing the current overlay.
        /// </summary>
        public int CountMatching(PassFilter candidate)
        {
            // A null filter matches nothing, while the overlay's own filter is never null.
            if (candidate == null) return 0;
            int count = 0;
            foreach (Pass pass in PassDatabase.Data.Passes)
            {
                if (candidate.Matches(pass)) count++;
            }
            return count;
        }

        /// <summary>
        /// Loads the pass database.
        /// </summary>
        public void EnsureLoaded()
        {
            PassDatabase.EnsureLoaded();
        }

        /// <summary>
        /// Show or hide the pass markers.
        /// </summary>
        public void Toggle(CustomMap map)
        {
            if (IsShown)
            {
                Hide();
            }
            else
            {
                Show(map);
            }
        }

        /// <summary>
        /// Adds the marker layer to the map and draws the pass markers.
        /// </summary>
        public void Show(CustomMap map)
        {
            try
            {
                if (map == null) return;

                // Hides first, so calling Show twice never leaves two layers or two message
                // registrations behind.
                Hide();
                EnsureLoaded();

                currentMap = map;

                markerLayer = new MapLayer();
                map.Children.Add(markerLayer);

                // Registering after the layer is added means incoming messages always find a
                // marker layer.
                Messenger.Default.Register<MainMapViewChangedMessage>(this, OnMapViewChanged);
                Messenger.Default.Register<MapModeChangedMessage>(this, OnMapModeChanged);

                IsShown = true;
                Redraw();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"PassLayerManager.Show failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Removes the marker layer from the map.
        /// </summary>
        public void Hide()
        {
            try
            {
                Messenger.Default.Unregister<MainMapViewChangedMessage>(this);
                Messenger.Default.Unregister<MapModeChangedMessage>(this);

                // Stopping the timer prevents a pending debounce tick from redrawing after the
                // overlay has been hidden.
                if (redrawTimer != null) redrawTimer.Stop();

                if (currentMap != null && markerLayer != null)
                {
                    markerLayer.Children.Clear();
                    currentMap.Children.Remove(markerLayer);
                }

                // currentMap is kept, which leaves it pointing at the last map until the next
                // Show().
                markerLayer = null;
                IsShown = false;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"PassLayerManager.Hide failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Moves the marker layer back above the tile layers and redraws
        /// if the marker layer had been removed from the map.
        /// A map-mode switch may rebuild the map's layer stack, so this
        /// runs again on MapModeChangedMessage, not only once at Show().
        /// </summary>
        public void EnsureVisible()
        {
            try
            {
                if (!IsShown || currentMap == null || markerLayer == null) return;
                if (EnsureAboveTileLayers())
                {
                    Redraw();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"PassLayerManager.EnsureVisible failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Raises the marker layer above every tile layer if it has ended
        /// up below one. Returns true only if the marker layer was no
        /// longer on the map and had to be added again.
        /// </summary>
        private bool EnsureAboveTileLayers()
        {
            if (currentMap == null || markerLayer == null) return false;

            // A negative index means something removed the layer, for example a map-mode change
            // that rebuilt the stack.
            int markerIndex = currentMap.Children.IndexOf(markerLayer);
            if (markerIndex < 0)
            {
                currentMap.Children.Add(markerLayer);
                return true;
            }

            for (int i = markerIndex + 1; i < currentMap.Children.Count; i++)
            {
                if (currentMap.Children[i] is MapTileLayer)
                {
                    // Removing and re-adding the layer moves it to the end of Children, which is
                    // the top of the z-order. No redraw is needed because its markers are still
                    // attached.
                    currentMap.Children.Remove(markerLayer);
                    currentMap.Children.Add(markerLayer);
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets a new filter and redraws the markers if shown.
        /// </summary>
        public void SetFilter(PassFilter newFilter)
        {
            // Assigning a null filter resets it to the default one and never stores null.
            filter = newFilter ?? new PassFilter();
            if (IsShown) Redraw();
        }

        /// <summary>
        /// Redraws the markers once the map view has stopped changing.
        /// </summary>
        private void OnMapViewChanged(MainMapViewChangedMessage message)
        {
            if (!IsShown) return;

            if (redrawTimer == null)
            {
                // Debounces the view changes. Each change restarts the 120 ms wait, so the redraw
                // happens only once panning or zooming has paused.
                redrawTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(120) };
                redrawTimer.Tick += (s, e) =>
                {
                    redrawTimer.Stop();
                    Redraw();
                };
            }
            redrawTimer.Stop();
            redrawTimer.Start();
        }

        /// <summary>
        /// Re-check the marker layer's z-order after any map-mode change.
        /// </summary>
        private void OnMapModeChanged(MapModeChangedMessage message)
        {
            EnsureVisible();
        }

        /// <summary>
        /// Rebuilds the pass markers for the current view.
        /// </summary>
        public void Redraw()
        {
            try
            {
                if (!IsShown || currentMap == null || markerLayer == null) return;

                // above any tile layer FIRST - otherwise cluster buckets are
                // computed against the viewport while markers still live
                // under the tile layer
                EnsureAboveTileLayers();

                markerLayer.Children.Clear();

                // Look at the padded bounding box in world pixels, bucket
                // everything that passes the filter into cells, then turn
                // each cell into a single pin or a cluster pin.
                LocationRect bounds = currentMap.BoundingRectangle;
                // Without bounds, for example before the first layout, the layer stays empty after
                // the Clear above.
                if (bounds == null) return;

                // Example: with a view spanning 2 degrees of latitude, a 0.15 pad adds 0.3 degrees
                // to each side. The bounds are not wrapped, so a view across the antimeridian is
                // not handled specially.
                double latPad = (bounds.North - bounds.South) * ViewportPadding;
                double lonPad = (bounds.East - bounds.West) * ViewportPadding;
                double minLat = bounds.South - latPad;
                double maxLat = bounds.North + latPad;
                double minLon = bounds.West - lonPad;
                double maxLon = bounds.East + lonPad;

                // World size in the same pixel space the projection below
                // uses (256 px per tile at zoom 0).
                double worldSize = 256.0 * Math.Pow(2.0, currentMap.ZoomLevel);

                var buckets = new Dictionary<long, List<Pass>>();
                foreach (Pass pass in PassDatabase.Data.Passes)
                {
                    if (!filter.Matches(pass)) continue;
                    if (pass.Latitude < minLat || pass.Latitude > maxLat) continue;
                    if (pass.Longitude < minLon || pass.Longitude > maxLon) continue;

                    ToWorldPixel(pass.Latitude, pass.Longitude, worldSize, out double px, out double py);
                    // Floor keeps the cell index continuous across zero. A plain cast to int would
                    // truncate toward zero and merge cells -1 and 0.
                    int cellX = (int)Math.Floor(px / CellSizePixels);
                    int cellY = (int)Math.Floor(py / CellSizePixels);
                    // This packs both cell indices into one key. The cast to uint stops a negative
                    // Y from sign-extending into the X half.
                    long key = ((long)cellX << 32) | (uint)cellY;

                    if (!buckets.TryGetValue(key, out List<Pass> bucket))
                    {
                        bucket = new List<Pass>();
                        buckets[key] = bucket;
                    }
                    bucket.Add(pass);
                }

                // Dictionary order is unspecified, so the stacking order of overlapping markers
                // can change from one redraw to the next.
                foreach (List<Pass> bucket in buckets.Values)
                {
                    if (bucket.Count == 1)
                    {
                        markerLayer.Children.Add(CreatePinElement(bucket[0]));
                    }
                    else
                    {
                        markerLayer.Children.Add(CreateClusterElement(bucket));
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"PassLayerManager.Redraw failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Web-Mercator world pixel coordinate, the same projection the
        /// map control uses to turn a map location into a screen pixel.
        /// </summary>
        private static void ToWorldPixel(double latitude, double longitude, double worldSize, out double worldX, out double worldY)
        {
            // Latitude is clamped to the Web Mercator limit, because at ±90 degrees the log term
            // becomes infinite.
            double sinLat = Math.Sin(Math.Max(-85.05112878, Math.Min(85.05112878, latitude)) * Math.PI / 180.0);
            worldX = (longitude + 180.0) / 360.0 * worldSize;
            // Y grows southward, with 0 at the northern limit and worldSize at the southern one.
            worldY = (0.5 - Math.Log((1.0 + sinLat) / (1.0 - sinLat)) / (4.0 * Math.PI)) * worldSize;
        }

        /// <summary>
        /// A single pass marker in the pass's country colour.
        /// </summary>
        private System.Windows.UIElement CreatePinElement(Pass pass)
        {
            System.Windows.FrameworkElement element = CreatePin(pass.CountryColor);

            element.Cursor = Cursors.Hand;
            element.ToolTip = string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.Pass_PinTooltipFormat, pass.Name, pass.Elevation);

            // Handling MouseLeftButtonDown stops the map from treating the click as the start of a
            // pan. The click itself acts on button up.
            Pass target = pass;
            element.MouseLeftButtonDown += (s, e) => { e.Handled = true; };
            element.MouseLeftButtonUp += (s, e) =>
            {
                e.Handled = true;
                PassClicked?.Invoke(target);
            };

            MapLayer.SetPosition(element, new Location(pass.Latitude, pass.Longitude));
            MapLayer.SetPositionOrigin(element, PositionOrigin.BottomCenter);
            return element;
        }

        /// <summary>
        /// A cluster pin for a grid cell holding several passes at once,
        /// coloured by the most frequent country and showing the pass count.
        /// Clicking it zooms into its bounds.
        /// </summary>
        private System.Windows.UIElement CreateClusterElement(List<Pass> bucket)
        {
            double latSum = 0, lonSum = 0;
            double minLat = double.MaxValue, maxLat = double.MinValue;
            double minLon = double.MaxValue, maxLon = double.MinValue;
            var countryCounts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            // These seed values are used only if no count ever beats zero, which cannot happen for
            // a bucket that is not empty. Clusters always hold at least two passes.
            string tallyCountry = bucket[0].Country;
            string tallyColor = bucket[0].CountryColor;
            int tallyMax = 0;

            foreach (Pass pass in bucket)
            {
                latSum += pass.Latitude;
                lonSum += pass.Longitude;
                if (pass.Latitude < minLat) minLat = pass.Latitude;
                if (pass.Latitude > maxLat) maxLat = pass.Latitude;
                if (pass.Longitude < minLon) minLon = pass.Longitude;
                if (pass.Longitude > maxLon) maxLon = pass.Longitude;

                // A null country counts as the empty key. Ties go to the country that reaches the
                // highest count first.
                string countryKey = pass.Country ?? string.Empty;
                countryCounts.TryGetValue(countryKey, out int countryCount);
                countryCount++;
                countryCounts[countryKey] = countryCount;
                if (countryCount > tallyMax)
                {
                    tallyMax = countryCount;
                    tallyCountry = countryKey;
                    tallyColor = pass.CountryColor;
                }
            }

            // The country table's colour is preferred, and the pass's own colour is used only when
            // the country is not in the table.
            string dominantCountryColor = PassDatabase.Data.Countries.TryGetValue(tallyCountry ?? string.Empty, out PassCountry dominant) ? dominant.Color : tallyColor;
            System.Windows.FrameworkElement element = CreateCluster(dominantCountryColor, bucket.Count);

            element.Cursor = Cursors.Hand;
            element.ToolTip = string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.Pass_ClusterTooltipFormat, bucket.Count);

            // The marker sits at the mean of the passes, not at the centre of the cell.
            double centerLat = latSum / bucket.Count;
            double centerLon = lonSum / bucket.Count;
            // The bounds are copied into locals so the click handler keeps the values from this
            // redraw.
            double boxMinLat = minLat, boxMaxLat = maxLat, boxMinLon = minLon, boxMaxLon = maxLon;

            element.MouseLeftButtonDown += (s, e) => { e.Handled = true; };
            element.MouseLeftButtonUp += (s, e) =>
            {
                e.Handled = true;
                ZoomToCluster(centerLat, centerLon, boxMinLat, boxMaxLat, boxMinLon, boxMaxLon);
            };

            MapLayer.SetPosition(element, new Location(centerLat, centerLon));
            MapLayer.SetPositionOrigin(element, PositionOrigin.Center);
            return element;
        }

        /// <summary>
        /// Zooms the map into the passes contained in a cluster.
        /// </summary>
        private void ZoomToCluster(double centerLat, double centerLon, double minLat, double maxLat, double minLon, double maxLon)
        {
            try
            {
                if (currentMap == null) return;

                // Tiny cell (only a handful of overlapping passes): zoom two
                // levels about the cell centre instead of fitting a rect too
                // small to be useful.
                double latSpan = maxLat - minLat, lonSpan = maxLon - minLon;
                // 0.0005 degrees is roughly 55 m of latitude. Below that the fitted rectangle
                // would zoom in too far or would be degenerate.
                if (latSpan < 0.0005 && lonSpan < 0.0005)
                {
                    // The zoom is capped at 19.
                    double zoom = Math.Min(currentMap.ZoomLevel + 2.0, 19.0);
                    currentMap.SetView(new Location(centerLat, centerLon), zoom);
                    return;
                }

                // A 30% margin on each side keeps the outer passes off the edge. Example: a 1
                // degree span becomes 1.6 degrees.
                double latPad = latSpan * 0.3, lonPad = lonSpan * 0.3;
                currentMap.SetView(new LocationRect(
                    new Location(minLat - latPad, minLon - lonPad),
                    new Location(maxLat + latPad, maxLon + lonPad)));
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"PassLayerManager.ZoomToCluster failed: {ex}", "Error");
            }
        }
    }
}
