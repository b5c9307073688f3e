/*
 * Sets up the satellite map mode, whose layer fills a default JPEG format and builds a
 * HereSatelliteTileSource from the same settings.
 */
using DorsaTia.Contracts;
using Microsoft.Maps.MapControl.WPF;
using System;
using DorsaTia.Models;
using DorsaTia.Managers;

namespace DorsaTia.MapTileSystem
{
    public class HereSatelliteMapMode : CustomMapModeBase, ICustomMapMode
    {
        public HereSatelliteMapMode(CustomMapSettings settings) : base(settings)
        {
            TileLayer = new HereSatelliteTileLayer(settings);
        }
    }

    public class HereSatelliteTileLayer : MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        public HereSatelliteTileLayer(CustomMapSettings settings)
        {
            if (string.IsNullOrEmpty(settings.UriFormat))
            {
                // The default is stored in settings so the source created next receives it. The
                // doubled braces produce literal {z}, {x} and {y}.
                settings.UriFormat = $"https://maps.hereapi.com/v3/base/mc/{{z}}/{{x}}/{{y}}/jpeg?&style=satellite.day";
            }

            // The source must exist before the UriFormat assignment, because the setter writes
            // through to TileSource. ApiKey is appended to the end of the format.
            TileSource = new HereSatelliteTileSource(settings);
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
