using DorsaTia.Core.Gpx;

namespace DorsaTia.Core.Export;

/// <summary>
/// Standard GPX v1.1 exporter. A wrapper around <see cref="ViaPointGpxExporter"/>
/// using the standard export options.
/// </summary>
public static class StandardGpxExporter
{
    /// <summary>
    /// Convenience wrapper: export with Standard options. The embed-track parameter
    /// lets callers disable embedding the calculated track.
    /// </summary>
    public static void Export(Stream stream, GpxRoute sourceRoute, bool embedTrack = true)
    {
        // The with-expression copies Standard, so the shared options instance is not modified.
        ViaPointGpxExporter.Export(stream, sourceRoute, ViaPointExportOptions.Standard with { EmbedTrack = embedTrack });
    }
}
