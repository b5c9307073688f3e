/*
 * Foreground topographic layer that stores a default template on the settings when they have none.
 * The template puts y before x in the path, and the layer gives it, with ApiKey appended, to a
 * WorldTopoTileSource.
 */
using System;
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class WorldTopoTileLayer : Microsoft.Maps.MapControl.WPF.MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        public WorldTopoTileLayer(CustomMapSettings settings)
        {
            if (string.IsNullOrEmpty(settings.UriFormat))
            {
                // The caller's settings object keeps this default after construction.
                settings.UriFormat = "http://services.arcgisonline.com/ArcGIS/rest/services/World_Topo_Map/MapServer/tile/{z}/{y}/{x}";
            }

            TileSource = new WorldTopoTileSource(settings);
            // This runs after TileSource is set, because the setter writes through to it. ApiKey
            // is concatenated as-is.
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
