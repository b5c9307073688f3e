using System.Resources;

namespace DorsaTia.Core.Helpers
{
    /// <summary>
    /// Anzeigeformat der Koordinaten.
    /// </summary>
    public enum CoordinateFormat
    {
        /// <summary>
        /// DecimalDegrees is 0 and so the default format.
        /// </summary>
        DecimalDegrees,
        DMS,
        DDM,
    }
}
