namespace DorsaTia.Models
{
    /// <summary>
    /// Zwei gepaarte Regeln des GPI-Symbol-Datensatzes, als reine Funktionen.
    ///
    /// (1) Kategoriebild gewinnt gegen das Standardsymbol: traegt der Datensatz ein
    ///     eigenes Kategoriebild, ersetzt es das generische Standardsymbol.
    ///
    /// (2) Traegt der Datensatz ein Kategoriebild, fällt das Typsymbol für diesen
    ///     Punkt weg.
    /// </summary>
    internal static class GPISymbolRegel
    {
        /// <summary>
        /// Welches Symbol für die Kategorie am Punkt angehängt wird: das Kategoriebild,
        /// sonst das Standardsymbol.
        /// </summary>
        internal static byte[] Kategoriebild(byte[] kategoriesymbol, byte[] standardsymbol)
        {
            // Datensatz hat ein eigenes Kategoriebild: das gewinnt gegen das Standardsymbol.
            // Hat er keines, bleibt das Standardsymbol.
            return kategoriesymbol ?? standardsymbol;
        }

        /// <summary>
        /// Welches Symbol über dem Grund angehängt wird. Null heißt: nichts anhängen.
        /// </summary>
        internal static byte[] Punktbild(byte[] kategoriesymbol, byte[] typsymbol)
        {
            // A category image suppresses the type symbol entirely, even when a type symbol
            // exists; null tells the caller to attach nothing.
            if (kategoriesymbol != null)
            {
                // Regel 2: Das Kategoriebild ersetzt das Typsymbol, es wird nichts angehängt.
                return null;
            }

            // Ohne Kategoriebild am Datensatz bleibt das Typsymbol.
            return typsymbol;
        }
    }
}
