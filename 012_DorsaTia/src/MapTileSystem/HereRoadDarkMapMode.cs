/*
 * Builds the night-style road map mode. The mode holds a HereRoadDarkTileLayer, which fills in a
 * default format and hands it to a HereRoadDarkTileSource.
 */
using DorsaTia.Contracts;
using Microsoft.Maps.MapControl.WPF;
using System;
using DorsaTia.Models;
using DorsaTia.Managers;

namespace DorsaTia.MapTileSystem
{
    public class HereRoadDarkMapMode : CustomMapModeBase, ICustomMapMode
    {
        public HereRoadDarkMapMode(CustomMapSettings settings) : base(settings)
        {
            TileLayer = new HereRoadDarkTileLayer(settings);
        }
    }

    public class HereRoadDarkTileLayer : MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        public HereRoadDarkTileLayer(CustomMapSettings settings)
        {
            if (string.IsNullOrEmpty(settings.UriFormat))
            {
                // The default is stored in settings so the source constructed next uses it. The
                // doubled braces yield literal {z}, {x} and {y}, and the query also sets the style
                // and features parameters.
                settings.UriFormat = $"https://maps.hereapi.com/v3/base/mc/{{z}}/{{x}}/{{y}}/png8?features=pois:disabled&style=explore.night";
            }

            // This must come before the UriFormat assignment, whose setter writes to TileSource.
            TileSource = new HereRoadDarkTileSource(settings);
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
