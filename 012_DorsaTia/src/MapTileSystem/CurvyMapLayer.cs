using System.Windows;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    /// <summary>
    /// Die KURVENSTRECKEN-Ebene als Karten-Ebene, offline aus der
    /// Kurven-Datei gerendert, gefiltert nach dem gewaehlten Grad.
    /// </summary>
    public class CurvyMapLayer : MapTileLayer
    {
        public CurvyMapLayer()
        {
            var tileSource = new CurvyTileSource(new CustomMapSettings
            {
                UriFormat = "curvy://{z}/{x}/{y}.png",
                CachingMode = MapCachingModeEnum.NoCaching,
            });
            // Offline-Datei einmalig oeffnen, bevor die Bewegung beginnt.
            tileSource.Open();
            // Assigned only after Open, so the first tile requests already find a renderer. If
            // Open did nothing, they return null.
            TileSource = tileSource;

            Loaded += OnLayerLoaded;
        }

        private void OnLayerLoaded(object sender, RoutedEventArgs e)
        {
            // Filter nach der Zoomlage: greift er noch nicht, wird es bei
            // jedem Layout-Ereignis erneut versucht, bis er angewendet ist.
            if (OverlayLevelPolicy.ShowOnlyFinestLevel(this))
                return;
            // The handler removes itself once the filter is applied, so the per-layout check stops
            // then.
            LayoutUpdated += OnLayoutUpdatedUntilApplied;
        }

        private void OnLayoutUpdatedUntilApplied(object sender, System.EventArgs e)
        {
            if (OverlayLevelPolicy.ShowOnlyFinestLevel(this))
                LayoutUpdated -= OnLayoutUpdatedUntilApplied;
        }
    }
}
