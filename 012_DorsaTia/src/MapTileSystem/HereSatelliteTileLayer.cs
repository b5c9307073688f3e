/*
 * Supplies HERE satellite imagery tiles. The layer owns a tile source with caching switched off,
 * and its URL template carries an API key looked up from the bare template.
 */
using Microsoft.Maps.MapControl.WPF;
using System;
using DorsaTia.Contracts;
using DorsaTia.Managers;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class MapLayerHereSatellite : MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        public MapLayerHereSatellite()
        {
            TileSource = new MapLayerHereSatelliteTileSource(new CustomMapSettings { IsEnabled = true, CachingMode = MapCachingModeEnum.NoCaching });
            UriFormat = "https://maps.hereapi.com/v3/base/mc/{z}/{x}/{y}/jpeg?&style=satellite.day";
            // The key is fetched using the template before the key is attached, and & joins it
            // because the template already has a query string.
            UriFormat += $"&apiKey=" + ApiKeyManager.Current.GetApiKeyByUrl(UriFormat);
        }

        public string UriFormat { get => TileSource.UriFormat; set => TileSource.UriFormat = value; }
        ITileCacheHost ITileLayer.TileSource => TileSource as ITileCacheHost;
    }

    public class MapLayerHereSatelliteTileSource : TileSourceBase, ITileCacheHost
    {
        public MapLayerHereSatelliteTileSource(CustomMapSettings settings) : base(settings)
        {

        }
    }
}
