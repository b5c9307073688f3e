using System.Globalization;

namespace DorsaTia.Core.Maps
{
    /// <summary>
    /// Baut die Wetterkarten-Adresse (meteoblue) fuer gegebene Koordinaten und Zoomstufe.
    /// </summary>
    public static class WeatherMapUrl
    {
        /// <summary>
        /// Die Basisadresse der Wetterkarte.
        /// </summary>
        public const string Basis = "https://www.meteoblue.com/de/weather/maps/";

        /// <summary>
        /// Vollständige Wetterkarten-Adresse fuer die gegebenen Koordinaten — Basisadresse plus Fragmentanteil.
        /// </summary>
        public static string Fuer(double latitude, double longitude, double zoomLevel)
            => Basis + "#" + Fragment(latitude, longitude, zoomLevel);

        /// <summary>
        /// Der <b>coords=</b>-Fragmentanteil:
        /// <list type="bullet">
        ///   <item>Die Koordinaten immer mit Dezimalpunkt und fünf Nachkommastellen.</item>
        ///   <item>Der meteoblue-Zoomwert liegt um <c>1</c> unter der übergebenen Web-Zoomstufe
        ///   und wird mit zwei Nachkommastellen geschrieben.</item>
        ///   <item><c>map=radar~radarMap~none~none~none</c> wählt die Niederschlagsradar-Karte.</item>
        /// </list>
        /// </summary>
        public static string Fragment(double latitude, double longitude, double zoomLevel)
        {
            // Invariant culture keeps a decimal point even on a German system, where a comma would
            // corrupt the fragment. For example, 47.123456 becomes "47.12346".
            string lat = latitude.ToString("0.00000", CultureInfo.InvariantCulture);
            string lon = longitude.ToString("0.00000", CultureInfo.InvariantCulture);
            // For example, a web zoom of 10 gives "9.00", so a full fragment reads
            // coords=9.00/47.12346/8.50000&map=….
            string cz = (zoomLevel - 1).ToString("0.00", CultureInfo.InvariantCulture);
            // The order is zoom, latitude, longitude, which differs from this method's parameter
            // order.
            return $"coords={cz}/{lat}/{lon}&map=radar~radarMap~none~none~none";
        }
    }
}
