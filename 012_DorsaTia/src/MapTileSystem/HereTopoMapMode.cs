/*
 * Creates the topo map mode, whose layer sets a default PNG format and constructs a
 * HereTopoTileSource from the same settings.
 */
using DorsaTia.Contracts;
using Microsoft.Maps.MapControl.WPF;
using System;
using DorsaTia.Models;
using DorsaTia.Managers;

namespace DorsaTia.MapTileSystem
{
    public class HereTopoMapMode : CustomMapModeBase, ICustomMapMode
    {
        public HereTopoMapMode(CustomMapSettings settings) : base(settings)
        {
            TileLayer = new HereTopoTileLayer(settings);
        }
    }

    public class HereTopoTileLayer : MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        public HereTopoTileLayer(CustomMapSettings settings)
        {
            if (string.IsNullOrEmpty(settings.UriFormat))
            {
                // The default is kept in settings so the source built next uses it. The doubled
                // braces yield literal {z}, {x} and {y}.
                settings.UriFormat = $"https://maps.hereapi.com/v3/base/mc/{{z}}/{{x}}/{{y}}/png?&style=topo.day";
            }

            // This is created before UriFormat is set, because the setter writes to TileSource.
            // ApiKey is appended to the end.
            TileSource = new HereTopoTileSource(settings);
            UriFormat = $"{settings.UriFormat}{settings.ApiKey}";
        }

        public string UriFormat
        {
            get { return TileSource.UriFormat; }
            set { TileSource.UriFormat = value; }
        }

        ITileCacheHost ITileLayer.TileSource
        {
            get { return (ITileCacheHost)TileSource; }
        }
    }
}
