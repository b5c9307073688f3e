/*
 * Builds ViaMichelin tiles from settings, filling in a default template when none is configured,
 * and keeps the final template on its tile source.
 */
using Microsoft.Maps.MapControl.WPF;
using System;
using DorsaTia.Contracts;
using DorsaTia.Models;
using DorsaTia.ViewModels;

namespace DorsaTia.MapTileSystem
{
    public class MichelinTileLayer : MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        public MichelinTileLayer(CustomMapSettings settings)
        {
            // The default is written into the settings object itself, so it stays there for later
            // users of those settings.
            if (string.IsNullOrEmpty(settings.UriFormat))
            {
                settings.UriFormat = "https://map.viamichelin.com/map/mapdirect?map=viamichelin&z={z}&x={x}&y={y}&format=png&version=201503191157&layer=background";
            }

            TileSource = new MichelinTileSource(settings);
            // ApiKey is appended as is, with no separator, and a null key adds nothing.
            UriFormat = settings.UriFormat + settings.ApiKey;
        }

        public string UriFormat { get => TileSource.UriFormat; set => TileSource.UriFormat = value; }
        ITileCacheHost ITileLayer.TileSource => TileSource as ITileCacheHost;
    }

    public class MichelinTileSource : TileSourceBase, ITileCacheHost
    {
        public MichelinTileSource(CustomMapSettings settings) : base(settings)
        {

        }
    }
}
