using System.Text.RegularExpressions;

namespace DorsaTia.Models
{
    /// <summary>
    /// Pairs a URL pattern with a postfix and the unit in which its zoom value is read.
    /// </summary>
    public class GoogleMapsSyncRegex
    {
        /// <summary>
        /// This enum is used to determine the intended measurement unit for the zoom level.
        /// In case of previews the zoom can in fact be a mildly disguised altitude e.g. !1d1000 for a zoom level of 1000m.
        /// https://developers.google.com/maps/documentation/urls/decode?hl=en_US
        /// </summary>
        public enum ElevationUnitEnum
        {
            Zoom,
            Meters
        }

        public Regex Regex { get; }

        public string Postfix { get; }

        public ElevationUnitEnum ElevationUnit { get; }

        public GoogleMapsSyncRegex(string regex, string postfix, ElevationUnitEnum elevationUnit)
        {
            // The pattern is built at construction, so an invalid pattern throws ArgumentException
            // here rather than at match time.
            this.Regex = new Regex(regex);
            this.Postfix = postfix;
            this.ElevationUnit = elevationUnit;
        }


    }
}
