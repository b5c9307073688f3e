using System;
using DorsaTia.Core.Models;

namespace DorsaTia.App.Helpers
{
    #region GoogleMapsLocation class

    /// <summary>
    /// Represents a Google maps location.
    /// </summary>
    public sealed class GoogleMapsLocation
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GoogleMapsLocation"/> class.
        /// </summary>
        /// <param name="latitude">Latitude.</param>
        /// <param name="longitude">Longitude.</param>
        /// <param name="zoom">Zoom level.</param>
        public GoogleMapsLocation(double latitude, double longitude, double zoom)
        {
            Latitude = latitude;
            Longitude = longitude;
            Zoom = zoom;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Latitude
        /// </summary>
        public double Latitude { get; }

        /// <summary>
        /// Longitude
        /// </summary>
        public double Longitude { get; }

        /// <summary>
        /// Zoom level
        /// </summary>
        public double Zoom { get; }

        /// <summary>
        /// Gets the location.
        /// </summary>
        public GeoLocation Location => new GeoLocation(Latitude, Longitude, null);

        /// <summary>
        /// Returns true if it is a valid location, otherwise false.
        /// </summary>
        public bool IsValid
        {
            get
            {
                var lat = Latitude;
                var lon = Longitude;

                // Exactly 0,0 (within 1e-9 on both axes) is treated as invalid.
                return lat >= -90 && lat <= 90 && lon >= -180 && lon <= 180 && (!(Math.Abs(Latitude) < 1e-9) || !(Math.Abs(Longitude) < 1e-9));
            }
        }

        #endregion Properties
    }

    #endregion GoogleMapsLocation class
}
