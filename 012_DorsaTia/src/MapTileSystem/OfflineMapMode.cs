using Microsoft.Maps.MapControl.WPF;
using System.Text.Json;
using System.Text.Json.Nodes;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Models;
using DorsaTia.Properties;

namespace DorsaTia.MapTileSystem
{
    /// <summary>
    /// Offline map mode: renders tiles from a local PM Tiles archive.
    /// </summary>
    public class OfflineMapMode : CustomMapModeBase, ICustomMapMode
    {
        /// <summary>
        /// Deckkraft der Gelaendeschattierung ueber der Karte.
        /// </summary>
        private const double HillshadeOverlayOpacity = 0.45;

        /// <summary>
        /// Deckkraft der kurvigen Strassen ueber der Karte.
        /// </summary>
        private const double CurvyOverlayOpacity = 0.6;

        /// <summary>
        /// The tile layer forces the offline URL and turns caching off in the shared settings
        /// object.
        /// </summary>
        public OfflineMapMode(CustomMapSettings settings) : base(settings)
        {
            TileLayer = new OfflineTileLayer(settings);
        }

        public override void Activate(CustomMap map)
        {
            // The base map and offline layer go in first; the overlays below are added after them
            // so they stack above.
            base.Activate(map);

            // Optionales Geländeschattierungs-Layer über der Offline-Karte.
            try
            {
                // Each overlay has its own try block, so a failing hillshade layer does not keep
                // the curvy-road layer from loading.
                if (Properties.Settings.Default.IsOfflineHillshadingEnabled && HillshadeTileSource.IsInstalled)
                {
                    var hillshadeLayer = new HillshadeMapLayer();
                    map.Children.Add(hillshadeLayer);
                    hillshadeLayer.Opacity = HillshadeOverlayOpacity;
                    System.Diagnostics.Trace.WriteLine($"OfflineMapMode: Gelaendeschattierung ueber der Karte eingeblendet " +
                                                       $"(Deckkraft {HillshadeOverlayOpacity}).", "Info");
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"OfflineMapMode.Activate (Relief) failed: {ex}", "Error");
            }

            // Optionales Curvy-Roads-PMTiles: kurvige Strassen ueber der Karte, ueber dem
            // Gelaendeschattierungs-Layer.
            try
            {
                // Curvy roads are added after hillshading so they draw above it.
                if (!ViewModels.OfflineExtraItemViewModel.CurrentTiers.IsNone && CurvyTileSource.IsInstalled)
                {
                    var curvyLayer = new CurvyMapLayer();
                    map.Children.Add(curvyLayer);
                    curvyLayer.Opacity = CurvyOverlayOpacity;
                    System.Diagnostics.Trace.WriteLine("OfflineMapMode: Kurvige Strassen eingeblendet.", "Info");
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"OfflineMapMode.Activate (Kurven) failed: {ex}", "Error");
            }

            // Abdeckungsanzeige über die Karten-Layer legen.
            OfflineCoverageViewer.Instance.BringToFront();
        }

        // Maximale Zoomstufe des aktiven Archivs, 0 wenn keines geladen ist.
        public int MaxZoom => (TileLayer as OfflineTileLayer)?.MaxZoom ?? 0;

        /// <summary>
        /// Liefert die Abdeckung (Bounding Box) des aktiven Offline-Archivs.
        /// </summary>
        public bool TryGetCoverage(out double minLon, out double minLat, out double maxLon, out double maxLat)
        {
            if (TileLayer is OfflineTileLayer offlineLayer)
                return offlineLayer.TryGetCoverage(out minLon, out minLat, out maxLon, out maxLat);

            // Without an offline layer, reports no coverage and all bounds are 0.
            minLon = minLat = maxLon = maxLat = 0d;
            return false;
        }

        /// <summary>
        /// Übernimmt eine neue Offline-Kartenkonfiguration.
        /// </summary>
        public void ApplyConfiguration(OfflineMapsConfiguration configuration)
        {
            try
            {
                // Refresh state is reset before the region changes, so no refresh carries over
                // from the old region.
                OfflineTileRefresher.Reset();
                (TileLayer as OfflineTileLayer)?.ApplyConfiguration(configuration);
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"OfflineMapMode.ApplyConfiguration failed: {ex}", "Error");
            }
        }
    }
}
