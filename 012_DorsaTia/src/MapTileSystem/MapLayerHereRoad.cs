/*
 * Supplies HERE road-map tiles as PNG. The layer owns a tile source with caching switched off,
 * holding a URL template with an API key appended.
 */
using Microsoft.Maps.MapControl.WPF;
using System;
using DorsaTia.Contracts;
using DorsaTia.Managers;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class MapLayerHereRoad : MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        public MapLayerHereRoad()
        {
            TileSource = new MapLayerHereRoadTileSource(new CustomMapSettings { IsEnabled = true, CachingMode = MapCachingModeEnum.NoCaching });
            UriFormat = "https://image.maps.hereapi.com/v3/base/mc/{z}/{x}/{y}/png8";
            // The key lookup sees the bare template, and ? starts the query because the template
            // has none yet.
            UriFormat += $"?apiKey=" + ApiKeyManager.Current.GetApiKeyByUrl(UriFormat);
        }

        public string UriFormat { get => TileSource.UriFormat; set => TileSource.UriFormat = value; }
        ITileCacheHost ITileLayer.TileSource => TileSource as ITileCacheHost;
    }

    public class MapLayerHereRoadTileSource : TileSourceBase, ITileCacheHost
    {
        public MapLayerHereRoadTileSource(CustomMapSettings settings) : base(settings)
        {

        }
    }
}
