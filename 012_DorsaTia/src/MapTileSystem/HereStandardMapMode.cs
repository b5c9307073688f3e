/*
 * Builds the standard map mode from a HereStandardTileLayer, which supplies a default format and
 * passes the settings on to a HereStandardTileSource.
 */
using DorsaTia.Contracts;
using Microsoft.Maps.MapControl.WPF;
using System;
using DorsaTia.Models;
using DorsaTia.Managers;

namespace DorsaTia.MapTileSystem
{
    public class HereStandardMapMode : CustomMapModeBase, ICustomMapMode
    {
        public HereStandardMapMode(CustomMapSettings settings) : base(settings)
        {
            TileLayer = new HereStandardTileLayer(settings);
        }
    }

    public class HereStandardTileLayer : MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        public HereStandardTileLayer(CustomMapSettings settings)
        {
            if (string.IsNullOrEmpty(settings.UriFormat))
            {
                // The default is written into settings so the source built next sees it. The
                // doubled braces give literal {z}, {x} and {y} placeholders.
                settings.UriFormat = $"https://image.maps.hereapi.com/v3/base/mc/{{z}}/{{x}}/{{y}}/png8?style=topo.day";
            }

            // This comes first because the UriFormat setter below writes to TileSource. ApiKey is
            // concatenated onto the format.
            TileSource = new HereStandardTileSource(settings);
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
