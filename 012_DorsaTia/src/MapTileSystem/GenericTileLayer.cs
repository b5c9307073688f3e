/*
 * Foreground tile layer backed by GenericTileSource. When the settings carry no template, it
 * stores a default whose path puts y before x, then passes the template plus ApiKey on.
 */
using System;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class GenericTileLayer : Microsoft.Maps.MapControl.WPF.MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        public GenericTileLayer(CustomMapSettings settings)
        {
            if (string.IsNullOrEmpty(settings.UriFormat))
            {
                // This template orders the path {z}/{y}/{x}, and GenericTileSource substitutes
                // each placeholder by name.
                settings.UriFormat = "https://server.arcgisonline.com/ArcGIS/rest/services/World_Street_Map/MapServer/tile/{z}/{y}/{x}";
            }
            TileSource = new GenericTileSource(settings);
            // This runs after TileSource is created, since the setter writes into it.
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
