namespace DorsaTia.Offline
{
    /// <summary>
    /// Kompressionscodes aus dem PMTiles-v3-Header (InternalCompression @97, TileCompression @98).
    /// </summary>
    public enum PmCompression : byte
    {
        /// <summary>gzip (Code 2).</summary>
        GZip = 2,
    }
}
