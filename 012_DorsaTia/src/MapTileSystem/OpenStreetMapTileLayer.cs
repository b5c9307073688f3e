/*
 * Supplies standard OpenStreetMap tiles. The layer owns a tile source with caching switched off,
 * and its UriFormat property reads and writes the template held there.
 */
using Microsoft.Maps.MapControl.WPF;
using System;
using DorsaTia.Contracts;
using DorsaTia.Managers;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class MapLayerOpenStreetMap : MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        public MapLayerOpenStreetMap()
        {
            TileSource = new MapLayerOpenStreetMapTileSource(new CustomMapSettings { IsEnabled = true, CachingMode = MapCachingModeEnum.NoCaching });
            // The path runs zoom, column, row, and no query part or key is added.
            UriFormat = "https://tile.openstreetmap.org/{z}/{x}/{y}.png";
        }

        public string UriFormat { get => TileSource.UriFormat; set => TileSource.UriFormat = value; }
        ITileCacheHost ITileLayer.TileSource => TileSource as ITileCacheHost;
    }

    public class MapLayerOpenStreetMapTileSource : TileSourceBase, ITileCacheHost
    {
        public MapLayerOpenStreetMapTileSource(CustomMapSettings settings) : base(settings)
        {

        }
    }
}
