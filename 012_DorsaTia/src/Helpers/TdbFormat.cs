using System;
using Newtonsoft.Json;

namespace DorsaTia.Helpers
{
    /// <summary>Lesbare Größenangabe für Benutzeroberfläche und Berichte.</summary>
    public static class TdbFormat
    {
        private const double kilo = 1024d;
        private const double mega = 1048576d;
        private const double giga = 1073741824d;

        /// <summary>
        /// Formatiert die Bytezahl je nach Größe in GB, MB, KB oder Byte.
        /// </summary>
        /// <param name="bytes">Bytezahl</param>
        public static string Bytes(long bytes)
        {
            // Byte values stay whole numbers. For example, 1536 gives "1.5 KB", 1048576 gives "1
            // MB", and 1610612736 gives "1.5 GB".
            if (bytes < kilo)
                return string.Format("{0} B", bytes);

            if (bytes < mega)
                return string.Format("{0:0.#} KB", bytes / kilo);

            if (bytes < giga)
                return string.Format("{0:0.#} MB", bytes / mega);

            return string.Format("{0:0.##} GB", bytes / giga);
        }
    }
}
