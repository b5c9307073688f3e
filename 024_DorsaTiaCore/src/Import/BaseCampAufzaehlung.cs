namespace DorsaTia.Core.Import
{
    /// <summary>
    /// Was BaseCamp-Daten enthalten: die Art der einzelnen Ziehgabe.
    /// </summary>
    public enum BaseCampArt
    {
        Wegpunkt,
        Route,
        Track,
    }

    /// <summary>
    /// Was in der Zwischenablage liegt – nur die äußere Form.
    /// </summary>
    public enum ZiehgabenArt
    {
        /// <summary>
        /// Unbekannt is 0 and so the default of an unset value.
        /// </summary>
        Unbekannt,
        Gdb,
        Gpx,
    }
}
