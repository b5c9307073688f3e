using DorsaTia.TdmFormat;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Ein POI, wie er als wpt in eine gpx-Datei geschrieben wird.
    /// </summary>
    public class TdmPoiEintrag
    {
        /// <summary>
        /// Latitude and longitude are written only when TdmNumbers.IsWritable accepts them;
        /// otherwise the point is skipped.
        /// </summary>
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        /// <summary>
        /// Null, or a value IsWritable rejects, leaves out the ele element.
        /// </summary>
        public double? Elevation { get; set; }

        /// <summary>
        /// Null or empty text values produce no child element in the wpt.
        /// </summary>
        public string Name { get; set; }

        public string Description { get; set; }

        public string Comment { get; set; }

        public string Symbol { get; set; }

        public string Type { get; set; }

        /// <summary>
        /// Passed on to TdmGpxWriter.WritePoi after the wpt has been placed in the document.
        /// </summary>
        public TdmPoiData Daten { get; set; }
    }
}
