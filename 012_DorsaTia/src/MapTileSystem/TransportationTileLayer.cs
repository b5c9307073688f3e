/*
 * Foreground transportation layer that stores a default template on the settings when they have
 * none. The template puts y before x in the path, and the layer gives it, with ApiKey appended, to
 * a TransportationTileSource.
 */
using System;
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class TransportationTileLayer : Microsoft.Maps.MapControl.WPF.MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        public TransportationTileLayer(CustomMapSettings settings)
        {
            if (string.IsNullOrEmpty(settings.UriFormat))
            {
                // This default is written into the caller's settings object.
                settings.UriFormat = "https://server.arcgisonline.com/ArcGIS/rest/services/Reference/World_Transportation/MapServer/tile/{z}/{y}/{x}";
            }
            TileSource = new TransportationTileSource(settings);
            // This runs after TileSource is assigned because the setter writes through to it.
            // ApiKey is concatenated with no separator.
            UriFormat = settings.UriFormat + settings.ApiKey;
        }

        public string UriFormat
        {
            get => TileSource.UriFormat;
            set => TileSource.UriFormat = value;
        }

        ITileCacheHost ITileLayer.TileSource => (ITileCacheHost)TileSource;
    }
}
