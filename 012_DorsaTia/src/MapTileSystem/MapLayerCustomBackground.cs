/*
 * Background tile layer whose template comes only from the settings, with ApiKey appended, and is
 * passed to a MapLayerCustomBackgroundTileSource.
 */
using System;
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class MapLayerCustomBackground : Microsoft.Maps.MapControl.WPF.MapTileLayer, ITileLayer, IBackgroundTileLayer
    {
        public MapLayerCustomBackground(CustomMapSettings settings)
        {
            TileSource = new MapLayerCustomBackgroundTileSource(settings);
            // No default is supplied. A null template plus a key gives the key alone, and if both
            // are null the result is empty, so the source returns null for every tile.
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
