/*
 * Assembles the vehicle-restrictions road map mode, whose layer sets a default format and creates
 * a HereRoadVRTileSource from the same settings.
 */
using DorsaTia.Contracts;
using Microsoft.Maps.MapControl.WPF;
using System;
using DorsaTia.Models;
using DorsaTia.Managers;

namespace DorsaTia.MapTileSystem
{
    public class HereRoadVRMapMode : CustomMapModeBase, ICustomMapMode
    {
        public HereRoadVRMapMode(CustomMapSettings settings) : base(settings)
        {
            TileLayer = new HereRoadVRTileLayer(settings);
        }
    }

    public class HereRoadVRTileLayer : MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        public HereRoadVRTileLayer(CustomMapSettings settings)
        {
            if (string.IsNullOrEmpty(settings.UriFormat))
            {
                // The default is written into settings so the source built next sees it. The
                // doubled braces leave literal {z}, {x} and {y}, and the query asks for
                // vehicle-restriction features.
                settings.UriFormat = $"https://maps.hereapi.com/v3/base/mc/{{z}}/{{x}}/{{y}}/png8?features=vehicle_restrictions:active_and_inactive";
            }

            // This must be created before UriFormat is set, because that setter writes to
            // TileSource.
            TileSource = new HereRoadVRTileSource(settings);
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
