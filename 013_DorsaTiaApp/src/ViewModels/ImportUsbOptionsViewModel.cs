using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using DorsaTia.App.Localization;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Services;
namespace DorsaTia.App.ViewModels;

/// <summary>
/// What a GPX export actually contains, from one scan of the file: whether it
/// has any tracks or routes, and the timestamp of its newest GPX element (track
/// point, route point, POI, or the file's metadata time) with a <c>&lt;time&gt;</c> element, if any.
/// A <c>null</c> LatestTime means the export carries no timestamp at all.
/// </summary>
public readonly record struct GpxContentInfo(
    bool HasTracks,
    bool HasRoutes,
    bool HasWayPoints,
    DateTime? LatestTime);

/// <summary>
/// Decides from one scan of a GPX file on a USB device whether it is imported.
/// </summary>
public static class UsbImportFilter
{
    /// <summary>
    /// One read pass over a GPX file, no file written.
    /// </summary>
    public static GpxContentInfo Inspect(string gpxFile)
    {
        bool tracks = false, routes = false, wayPoints = false;
        DateTime? latest = null;

        void Note(DateTime? t)
        {
            // Keeps the newest timestamp across all element kinds; entries without a time are
            // ignored, so a file with no times leaves latest null.
            if (t is { } && (latest is null || t.Value > latest.Value))
                latest = t.Value;
        }

        using FileStream stream = File.OpenRead(gpxFile);
        using GpxReader reader = new(stream);
        while (reader.Read())
        {
            switch (reader.ObjectType)
            {
                case GpxObjectType.Track:
                    tracks = true;
                    // A track or route element with no parsed body still sets its flag, only its
                    // points are skipped.
                    foreach (GpxTrackSegment segment in reader.Track?.Segments ?? [])
                        foreach (GpxTrackPoint point in segment.TrackPoints)
                            Note(point.Time);
                    break;

                case GpxObjectType.Route:
                    routes = true;
                    foreach (GpxRoutePoint point in reader.Route?.RoutePoints ?? [])
                        Note(point.Time);
                    break;

                case GpxObjectType.WayPoint:
                    wayPoints = true;
                    Note(reader.WayPoint?.Time);
                    break;

                case GpxObjectType.Metadata:
                    Note(reader.Metadata?.Time);
                    break;
            }
        }
        return new GpxContentInfo(tracks, routes, wayPoints, latest);
    }

    /// <summary>
    /// Whether what the export holds is what the options ask for, judged from
    /// one scan of the file. The period only applies to exports with tracks,
    /// by their newest timestamp.
    /// </summary>
    public static bool Accepts(GpxContentInfo info, UsbImportOptions options, DateTime now)
    {
        // Content checks come first: a file whose kinds are all unchecked is refused whatever its
        // age.
        bool contains = (options.ImportTracks && info.HasTracks)
            || (options.ImportRoutes && info.HasRoutes)
            || (options.ImportPois && info.HasWayPoints);
        if (!contains)
            return false;
        // With All, age is never looked at, so an export without times is accepted too.
        if (options.Period == UsbImportPeriod.All)
            return true;
        // Exports without tracks or without any timestamp are accepted as they are.
        if (!info.HasTracks || info.LatestTime is not { } latest)
            return true;
        // The cutoff is a moment, not a calendar day: with Period 7 at 10:00, a newest timestamp
        // of 10:00 seven days earlier is still accepted, 09:59 is not. The enum value doubles as
        // the day count.
        return latest >= now.AddDays(-(int)options.Period);
    }
}

/// <summary>
/// Checkbox and period state behind the "What to import" part of the
/// USB-Settings popup.
/// </summary>
public partial class ImportUsbOptionsViewModel : ViewModelBase
{
    /// <summary>
    /// These keys name stored settings; renaming one drops the user's saved choice back to its
    /// default.
    /// </summary>
    public const string TracksKey = "IsImportUSBTracksEnabled";
    public const string RoutesKey = "IsImportUSBRoutesEnabled";
    public const string PoisKey = "IsImportUSBPOIsEnabled";
    public const string PeriodKey = "SelectedImportPeriod";

    private readonly ISettingsService _settings;

    [ObservableProperty]
    private bool _importTracks;

    [ObservableProperty]
    private bool _importRoutes;

    [ObservableProperty]
    private bool _importPois;

    [ObservableProperty]
    private PeriodItem _selectedPeriod;

    /// <summary>
    /// The periods with their localized labels.
    /// </summary>
    public IReadOnlyList<PeriodItem> Periods { get; } =
    [
        new(UsbImportPeriod.All, Loc.Instance["Ex_Period_All"]),
        new(UsbImportPeriod.LastDay, Loc.Instance["Ex_Period_01"]),
        new(UsbImportPeriod.LastTwoDays, Loc.Instance["Ex_Period_02"]),
        new(UsbImportPeriod.LastThreeDays, Loc.Instance["Ex_Period_03"]),
        new(UsbImportPeriod.LastFourDays, Loc.Instance["Ex_Period_04"]),
        new(UsbImportPeriod.LastFiveDays, Loc.Instance["Ex_Period_05"]),
        new(UsbImportPeriod.LastSixDays, Loc.Instance["Ex_Period_06"]),
        new(UsbImportPeriod.LastWeek, Loc.Instance["Ex_Period_07"]),
        new(UsbImportPeriod.LastTwoWeeks, Loc.Instance["Ex_Period_14"]),
        new(UsbImportPeriod.LastMonth, Loc.Instance["Ex_Period_31"]),
    ];

    public ImportUsbOptionsViewModel(ISettingsService settings)
    {
        _settings = settings;
        // First run defaults: only tracks are imported, from any period.
        _importTracks = settings.Get(TracksKey, true);
        _importRoutes = settings.Get(RoutesKey, false);
        _importPois = settings.Get(PoisKey, false);

        // The period is stored as its day count, the same int that Persist writes back.
        int days = settings.Get(PeriodKey, 0);
        // A stored day count that matches no listed period, or the default 0, falls back to the
        // first entry, so the panel always shows a selection.
        _selectedPeriod = Periods.FirstOrDefault(p => (int)p.Period == days) ?? Periods[0];
    }

    /// <summary>
    /// The whole selection, ready for USB-Sync.
    /// </summary>
    public UsbImportOptions ToOptions() =>
        new(ImportTracks, ImportRoutes, ImportPois, SelectedPeriod?.Period ?? UsbImportPeriod.All);

    /// <summary>
    /// Writes the panel's state to the settings and saves them.
    /// </summary>
    public void Persist()
    {
        _settings.Set(TracksKey, ImportTracks);
        _settings.Set(RoutesKey, ImportRoutes);
        _settings.Set(PoisKey, ImportPois);
        // A null selection is saved as All, the same fallback ToOptions uses, so what is saved
        // matches what is synced.
        _settings.Set(PeriodKey, (int)(SelectedPeriod?.Period ?? UsbImportPeriod.All));
        // Save comes last so the four values are written together.
        _settings.Save();
    }

    public sealed record PeriodItem(UsbImportPeriod Period, string Label)
    {
        /// <summary>
        /// The label is what a list control shows when it renders an item as text.
        /// </summary>
        public override string ToString() => Label;
    }
}
