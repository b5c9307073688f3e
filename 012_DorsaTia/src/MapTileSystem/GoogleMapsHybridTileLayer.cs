/*
 * Foreground tile layer that always replaces the settings template with a fixed z/x/y template for
 * the current culture, then gives that template to its tile source.
 */
using System;
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class GoogleMapsHybridTileLayer : Microsoft.Maps.MapControl.WPF.MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        public GoogleMapsHybridTileLayer(CustomMapSettings settings)
        {
            // This overwrites any template already in the settings and inserts
            // UiCulture.CurrentCulture.ISOCode as a path segment.
            settings.UriFormat = "https://maptiles.example/tiles/gs/" + UiCulture.CurrentCulture.ISOCode + "/{z}/{x}/{y}";
            TileSource = new GoogleMapsHybridTileSource(settings);
            // Unlike the other layers, no ApiKey is appended here.
            UriFormat = settings.UriFormat;
        }

        public string UriFormat
        {
            get => TileSource.UriFormat;
            set => TileSource.UriFormat = value;
        }

        ITileCacheHost ITileLayer.TileSource => (ITileCacheHost)TileSource;
    }
}
