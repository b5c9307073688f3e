using System.Windows;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    /// <summary>
    /// Offline data-driven relief layer, built like
    /// <see cref="PmTilesMapLayer"/>: the tile source is opened up front so
    /// the layer is visible from the very first frame.
    /// </summary>
    public class HillshadeMapLayer : MapTileLayer
    {
        public HillshadeMapLayer()
        {
            var tileSource = new HillshadeTileSource(new CustomMapSettings
            {
                UriFormat = "hillshade://{z}/{x}/{y}.png",
                CachingMode = MapCachingModeEnum.NoCaching
            });
            // Offline-Datei einmalig oeffnen, bevor die Bewegung beginnt.
            tileSource.Open();
            // Assigned after Open, so the first requests already find a renderer.
            TileSource = tileSource;

            Loaded += OnLayerLoaded;
        }

        private void OnLayerLoaded(object sender, RoutedEventArgs e)
        {
            // Filter nach der Zoomlage: greift er noch nicht, wird es bei
            // jedem Layout-Ereignis erneut versucht, bis er angewendet ist.
            if (OverlayLevelPolicy.ShowOnlyFinestLevel(this))
                return;
            // The handler removes itself once the filter is applied, ending the per-layout check.
            LayoutUpdated += OnLayoutUpdatedUntilApplied;
        }

        private void OnLayoutUpdatedUntilApplied(object sender, System.EventArgs e)
        {
            if (OverlayLevelPolicy.ShowOnlyFinestLevel(this))
                LayoutUpdated -= OnLayoutUpdatedUntilApplied;
        }
    }
}
