/*
 * Builds TopPlus Open tiles from settings, using a default Web Mercator template when none is set,
 * and stores the final template on its tile source.
 */
using Microsoft.Maps.MapControl.WPF;
using System;
using DorsaTia.Contracts;
using DorsaTia.Models;
using DorsaTia.ViewModels;

namespace DorsaTia.MapTileSystem
{
    public class TopPlusTileLayer : MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        public TopPlusTileLayer(CustomMapSettings settings)
        {
            if (string.IsNullOrEmpty(settings.UriFormat))
            {
                // The path puts the row before the column, so {y} precedes {x}. This default is
                // saved into the settings object.
                settings.UriFormat = "https://sg.geodatenzentrum.de/wmts_topplus_open/tile/1.0.0/web/default/WEBMERCATOR/{z}/{y}/{x}.png";
            }

            TileSource = new TopPlusTileSource(settings);
            // ApiKey is concatenated with no separator.
            UriFormat = settings.UriFormat + settings.ApiKey;
        }

        public string UriFormat { get => TileSource.UriFormat; set => TileSource.UriFormat = value; }
        ITileCacheHost ITileLayer.TileSource => TileSource as ITileCacheHost;
    }

    public class TopPlusTileSource : TileSourceBase, ITileCacheHost
    {
        public TopPlusTileSource(CustomMapSettings settings) : base(settings)
        {

        }
    }
}
