/*
 * Supplies a road-label overlay from the Azure Maps tile service. The layer owns a tile source
 * with caching switched off and keeps its URL template on that source.
 */
using Microsoft.Maps.MapControl.WPF;
using System;
using DorsaTia.Contracts;
using DorsaTia.Managers;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class MapLayerLabelsAzure : MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        public MapLayerLabelsAzure()
        {
            TileSource = new MapLayerLabelsTileAzureSource(new CustomMapSettings { IsEnabled = true, CachingMode = MapCachingModeEnum.NoCaching });
            // This must follow the TileSource assignment, because the property writes through to
            // the source. The language=de parameter requests German labels.
            UriFormat = "https://atlas.microsoft.com/map/tile?api-version=2024-04-01&tilesetId=microsoft.base.labels.road&zoom={z}&x={x}&y={y}&tileSize=256&language=de&view=Unified";
        }

        public string UriFormat { get => TileSource.UriFormat; set => TileSource.UriFormat = value; }
        ITileCacheHost ITileLayer.TileSource => TileSource as ITileCacheHost;
    }

    public class MapLayerLabelsTileAzureSource : TileSourceBase, ITileCacheHost
    {
        public MapLayerLabelsTileAzureSource(CustomMapSettings settings) : base(settings)
        {

        }
    }
}
