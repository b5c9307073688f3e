/*
 * Pairs a map mode with a traffic tile layer whose source is a GoogleMapsTrafficTileSource, and
 * builds both from one CustomMapSettings value.
 */
using DorsaTia.Contracts;
using Microsoft.Maps.MapControl.WPF;
using System;
using DorsaTia.Models;
using DorsaTia.Managers;

namespace DorsaTia.MapTileSystem
{
    public class GoogleMapsTrafficMapMode : CustomMapModeBase, ICustomMapMode
    {
        public GoogleMapsTrafficMapMode(CustomMapSettings settings) : base(settings)
        {
            TileLayer = new GoogleMapsTrafficTileLayer(settings);
        }
    }

    public class GoogleMapsTrafficTileLayer : MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        public GoogleMapsTrafficTileLayer(CustomMapSettings settings)
        {
            if (string.IsNullOrEmpty(settings.UriFormat))
            {
                // The default is written back into settings so the source built next sees it too.
                // The doubled braces produce literal {z}, {x} and {y} placeholders.
                settings.UriFormat = $"https://traffic.maps.hereapi.com/v3/flow/mc/{{z}}/{{x}}/{{y}}/png";
            }

            // The source must be created first, because the UriFormat setter below writes through
            // to TileSource. ApiKey is appended to the end of the format.
            TileSource = new GoogleMapsTrafficTileSource(settings);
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
