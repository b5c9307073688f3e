/*
 * Foreground imagery layer that stores a default template on the settings when they have none. The
 * template puts y before x in the path, and the layer gives it, with ApiKey appended, to a
 * WorldTileSource.
 */
using System;
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class WorldTileLayer : Microsoft.Maps.MapControl.WPF.MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        public WorldTileLayer(CustomMapSettings settings)
        {
            if (string.IsNullOrEmpty(settings.UriFormat))
            {
                // The default is written back into the caller's settings object.
                settings.UriFormat = "https://server.arcgisonline.com/ArcGIS/rest/services/World_Imagery/MapServer/tile/{z}/{y}/{x}";
            }

            TileSource = new WorldTileSource(settings);
            // This must come after the TileSource assignment, since the setter writes into
            // TileSource. ApiKey is appended with no separator.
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
