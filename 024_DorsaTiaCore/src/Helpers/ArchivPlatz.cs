namespace DorsaTia.Core.Helpers
{
    /// <summary>
    /// Wohin ein Daten-Fenster gedockt ist.
    /// </summary>
    public enum ArchivPlatz
    {
        /// <summary>Innerhalb der Karte, in der linken Spalte.</summary>
        LinkeSpalte,

        /// <summary>Innerhalb der Karte, unter der Karte.</summary>
        UnterDerKarte,

        /// <summary>Eigenes, frei ziehbares Fenster.</summary>
        EigenesFenster,

        /// <summary>Zurzeit nicht im Blick.</summary>
        Versteckt,
    }
}
