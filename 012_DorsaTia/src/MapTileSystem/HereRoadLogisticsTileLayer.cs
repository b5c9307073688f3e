/*
 * Map tile layer that fills in a default HERE logistics tile address when the settings carry none.
 * It then creates its tile source from those settings and sets the source's address to the format
 * followed by the API key.
 */
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Contracts;

namespace DorsaTia.MapTileSystem
{
    public class HereRoadLogisticsTileLayer : MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        #region Public Constructors

        public HereRoadLogisticsTileLayer(Models.CustomMapSettings settings)
        {
            // The default is written into settings before they go to the tile source below, so the
            // source is built with it.
            if (string.IsNullOrEmpty(settings.UriFormat))
            {
                settings.UriFormat = "https://maps.hereapi.com/v3/base/mc/{z}/{x}/{y}/png8?style=logistics.day&features=vehicle_restrictions:active_and_inactive";
            }

            TileSource = new HereRoadLogisticsTileSource(settings);
            // The key is joined straight onto the format with no separator, so anything that must
            // come before the key has to be in the format itself.
            UriFormat = settings.UriFormat + settings.ApiKey;
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// This reads and writes straight through to the tile source, so the layer keeps no address
        /// of its own and needs TileSource set first.
        /// </summary>
        public string UriFormat { get => TileSource.UriFormat; set => TileSource.UriFormat = value; }

        #endregion Public Properties

        #region Internal Properties

        /// <summary>
        /// The cast through object fails with InvalidCastException when this is read, if the tile
        /// source does not implement ITileCacheHost.
        /// </summary>
        ITileCacheHost ITileLayer.TileSource => (ITileCacheHost)(object)TileSource;

        #endregion Internal Properties
    }
}
