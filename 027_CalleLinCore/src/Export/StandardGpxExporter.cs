using System.IO;
using CalleLin.Core.Gpx;
using CalleLin.Core.Models;

namespace CalleLin.Core.Export;

/// <summary>
/// Exports a CalleLin route as a plain GPX file without any application-specific extensions.
/// </summary>
public static class StandardGpxExporter
{
    /// <param name="embedTrack">Zusaetzlich zur Route einen Track exportieren (Default: ja)</param>
    public static void Export(Stream stream, GpxRoute sourceRoute, bool embedTrack = true)
        => ViaPointGpxExporter.Export(stream, sourceRoute,
               ViaPointExportOptions.Standard with { EmbedTrack = embedTrack });
}
