/*
 * Options for a POI export: target folder, file naming, icon size, alarm distance, date, warning
 * sound and description style, with PoiExportResult holding the file and POI counts and the
 * written paths.
 */
using DorsaTia.Data;

namespace DorsaTia.App.Services.Pois;

public sealed class PoiExportOptions
{
    public string ExportDirectory { get; set; } = TdPaths.ExportFolder;
    public bool SimpleFilenames { get; set; }
    public int IconSize { get; set; } = 24;
    /// <summary>Garmin alarm_dist (0 = allow_negative_distance hinzufügen, wie Original bei Mountain Passes).</summary>
    public int AlarmDistanceMeters { get; set; }
    public DateTime Date { get; set; } = DateTime.Now;
    public string? WarningSoundFile { get; set; }
    public bool TourGuide { get; set; }
    public bool GarminStyleDescription { get; set; }
}

/// <summary>
/// File and POI counts, plus the paths of the files written.
/// </summary>
public sealed record PoiExportResult(int FileCount, int PoiCount, IReadOnlyList<string> Files);
