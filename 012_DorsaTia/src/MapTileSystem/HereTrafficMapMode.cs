/*
 * Builds the traffic map mode, whose layer fills a default flow-tile format and creates a
 * HereTrafficTileSource from the same settings.
 */
using DorsaTia.Contracts;
using Microsoft.Maps.MapControl.WPF;
using System;
using DorsaTia.Models;
using DorsaTia.Managers;

namespace DorsaTia.MapTileSystem
{
    public class HereTrafficMapMode : CustomMapModeBase, ICustomMapMode
    {
        public HereTrafficMapMode(CustomMapSettings settings) : base(settings)
        {
            TileLayer = new HereTrafficTileLayer(settings);
        }
    }

    public class HereTrafficTileLayer : MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        public HereTrafficTileLayer(CustomMapSettings settings)
        {
            if (string.IsNullOrEmpty(settings.UriFormat))
            {
                // The default is written into settings for the source constructed next. The
                // doubled braces leave literal {z}, {x} and {y} placeholders.
                settings.UriFormat = $"https://traffic.maps.hereapi.com/v3/flow/mc/{{z}}/{{x}}/{{y}}/png";
            }

            // This must be created first, because the UriFormat setter writes to TileSource.
            // ApiKey is appended to the format.
            TileSource = new HereTrafficTileSource(settings);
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
