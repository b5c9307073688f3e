/*
 * Wraps a single GPX route or GPX track for the UI and derives distance, elevation, curve,
 * difficulty, time and speed values from its points. Each constructor sets one source and calls
 * RebuildFromSource. That method copies the points into GeoLocation lists, splits routes into
 * segments, computes stats, track time values and curve metrics, and then raises change
 * notifications. Most derived numbers are stored rather than computed on read, so code that edits
 * the source points must call RebuildFromSource or RefreshMetrics afterwards. Name, tags and
 * description are written straight back to the GPX object.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Linq;
using DorsaTia.App.Localization;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Models;
using DorsaTia.Core.Routing;
using DorsaTia.Data;
using Einheiten = DorsaTia.Core.Helpers.Einheiten;

namespace DorsaTia.App.ViewModels;

public partial class RouteItemViewModel : ViewModelBase
{
    /// <summary>
    /// Tags der zugrunde liegenden Route/Track (Quelle der Wahrheit ist die GPX-Datei,
    /// Kommentar-Zeile "hash_tags=#a#b").
    /// </summary>
    public string HashTags
    {
        // Track tags win over route tags, and empty or whitespace-only values read as null, so
        // callers only ever see one "no tags" state.
        get => (SourceTrack?.HashTags ?? SourceRoute?.HashTags) is { } ht && !string.IsNullOrWhiteSpace(ht) ? ht : null;
        set
        {
            // The value is normalized before the comparison, so another spelling of the current
            // tags is neither written back nor announced. If there is no source at all, the value
            // is dropped and nothing is notified.
            var normalized = string.IsNullOrWhiteSpace(value) ? null : DorsaTia.Data.HashTagHelper.Normalize(value);
            if (normalized == HashTags)
                return;
            if (SourceTrack != null) SourceTrack.HashTags = normalized;
            else if (SourceRoute != null) SourceRoute.HashTags = normalized;
            else return;
            NotifyHashTagsChanged();
        }
    }

    /// <summary>Die Tags einzeln, alphabetisch sortiert (für die Anzeige als Chips).</summary>
    public IReadOnlyList<string> HashTagList =>
        DorsaTia.Data.HashTagHelper.Parse(HashTags).OrderBy(t => t, StringComparer.CurrentCulture).ToList();

    /// <summary>
    /// Uses the parsed count, so a non-null tag string that parses to no tags still counts as
    /// having none.
    /// </summary>
    public bool HasHashTags => DorsaTia.Data.HashTagHelper.Parse(HashTags).Count > 0;

    /// <summary>
    /// HashTagList and HasHashTags are computed from HashTags on each read, so all three are raised
    /// together; call this after changing tags on the source object directly.
    /// </summary>
    public void NotifyHashTagsChanged()
    {
        OnPropertyChanged(nameof(HashTags));
        OnPropertyChanged(nameof(HashTagList));
        OnPropertyChanged(nameof(HasHashTags));
    }

    internal string VersionOwnerKey { get; set; }

    // ── Route-Colour als Brush für XAML-Binding ──────────────────────────────
    public IBrush ColorBrush
    {
        get
        {
            // A ColorHex that Avalonia cannot parse falls back to OrangeRed instead of breaking
            // the binding; OnColorHexChanged re-raises this property.
            try { return new SolidColorBrush(Avalonia.Media.Color.Parse(ColorHex), 1.0); }
            catch { return Brushes.OrangeRed; }
        }
    }

    // ── Informationen ────────────────────────────────────────────────────────
    public double DistanceKm { get; private set; }
    /// <summary>
    /// Elevation values are metres from CalcStats, set only by RebuildFromSource; 0 can mean either
    /// a real value or no altitude data.
    /// </summary>
    public double ElevationGainM { get; private set; }
    public double ElevationLossM { get; private set; }
    public double MaxElevationM { get; private set; }
    public double MinElevationM { get; private set; }

    public string DistanceText => Einheiten.KurzeDistanz(DistanceKm);

    /// <summary>
    /// <c>true</c>, wenn Start- und Zielpunkt beieinander liegen.
    /// </summary>
    public bool IstRundtour => Rundtour.IstRundtour(
        DistanceKm, Rundtour.StartEndeAbstandKm(Points));
    public string ElevationText => $"↑ {Einheiten.Hoehe(ElevationGainM, 0)}  ↓ {Einheiten.Hoehe(ElevationLossM, 0)}";
    /// <summary>
    /// The minimum is shown as a bare converted number and the maximum with its unit, so the range
    /// reads as one "min — max unit" span.
    /// </summary>
    public string ElevationRangeText => $"{Einheiten.Zahl(Einheiten.HoeheWert(MinElevationM), 0)} — {Einheiten.Hoehe(MaxElevationM, 0)}";

    // ── Kurvigkeit und Schwierigkeitsgrad ──────────────────────────────────
    public double CurvesTotal { get; private set; }
    public double Curviness { get; private set; }
    public DifficultyEnum Difficulty { get; private set; }

    /// <summary>Kurvenmetriken brauchen mindestens 3 Punkte.</summary>
    public bool HasCurves => PointCount >= 3;

    /// <summary>
    /// Two points are enough for a distance, while curve metrics need three.
    /// </summary>
    public bool HasCalculatedPoints => PointCount >= 2;
    /// <summary>
    /// The star count is the enum's underlying integer value.
    /// </summary>
    public int DifficultyStars => (int)Difficulty;
    public bool HasDifficulty => Difficulty != DifficultyEnum.Unknown;

    public string CurvesText => $"{CurvesTotal:F0} {Loc.Instance["Info_Curves"]}";
    public string CurvinessText => $"{Curviness:F0} %";
    /// <summary>
    /// The localization key is built from the enum member name, as "Diff_" plus the name.
    /// </summary>
    public string DifficultyText => Loc.Instance[$"Diff_{Difficulty}"];

    /// <summary>
    /// Reads Points, DistanceKm, the elevation values and RecordedDuration, so it must run after
    /// CalcStats and, for tracks, after BerechneZeitwerte; RebuildFromSource calls it last.
    /// </summary>
    private void ComputeCurveMetrics()
    {
        // Resets all three values so that metrics from earlier, longer geometry do not remain
        // after points are removed.
        if (Points.Count < 3) { CurvesTotal = 0; Curviness = 0; Difficulty = DifficultyEnum.Unknown; }
        else
        {
            (CurvesTotal, Curviness) = RouteMetrics.CalcCurves(Points);
            // Climbing and descending are added into one elevation-change total for the difficulty
            // rating.
            var d = ElevationGainM + ElevationLossM;
            // Bei Tracks mit Zeitstempeln die reale Fahrtzeit bevorzugen.
            var time = RecordedDuration is { TotalHours: > 0 } r
                ? r.TotalHours
                : DistanceKm / RouteMetrics.AverageSpeedFromCurviness(Curviness);
            // For example, a track recorded over 2 hours passes 2; a route of 120 km passes 120
            // divided by the speed derived from curviness.
            Difficulty = DifficultyLevel.CalculateDifficulty(time, DistanceKm, CurvesTotal, Curviness, MaxElevationM, d);
        }
        OnPropertyChanged(nameof(CurvesTotal));
        OnPropertyChanged(nameof(Curviness));
        OnPropertyChanged(nameof(HasCurves));
        OnPropertyChanged(nameof(CurvesText));
        OnPropertyChanged(nameof(CurvinessText));
        OnPropertyChanged(nameof(DifficultyStars));
        OnPropertyChanged(nameof(HasDifficulty));
        OnPropertyChanged(nameof(DifficultyText));
    }

    // ── Waypoint-Details ─────────────────────────────────────────────────────
    public List<WaypointDetail> WaypointDetails
    {
        get
        {
            // With fewer than two waypoints, about twenty points are sampled instead. The step is
            // Points.Count / 20, at least 1, and the last point is always added. For 105 points
            // the step is 5, which gives indices 0, 5, …, 100 plus 104, or 22 entries. With fewer
            // than 20 points every point is used.
            var src = Waypoints.Count >= 2 ? Waypoints : Points.Where((_, i) => i % Math.Max(1, Points.Count / 20) == 0 || i == Points.Count - 1).ToList();
            // Entries are numbered from 1, and each carries the distance in km to the next entry;
            // the last entry gets 0.
            return src.Select((w, i) => new WaypointDetail(
                i + 1, w,
                i < src.Count - 1 ? w.DistanceTo(src[i + 1]) / 1000.0 : 0
            )).ToList();
        }
    }

    // ── Geschätzte Fahrtzeit ─────────────────────────────────────────────────
    public string EstimatedTimeText
    {
        get
        {
            // Under 100 m no estimate is shown.
            if (DistanceKm < 0.1) return "";
            // Two fixed speeds give a range. At 120 km, 120/50 = 2.4 h shows "2h 24m" and 120/80 =
            // 1.5 h shows "1h 30m".
            var slow = DistanceKm / 50.0;
            var fast = DistanceKm / 80.0;
            var word = Loc.Instance["Info_At"];
            return $"~{FormatDuration(slow)} {word} {Einheiten.Tempo(50, 0)} | ~{FormatDuration(fast)} {word} {Einheiten.Tempo(80, 0)}";
        }
    }

    /// <summary>
    /// Minutes are truncated, not rounded: 1.999 h gives "1h 59m". Below one hour only minutes
    /// appear, so 0.75 h gives "45 min".
    /// </summary>
    private static string FormatDuration(double hours)
    {
        int h = (int)hours;
        int m = (int)((hours - h) * 60);
        return h > 0 ? $"{h}h {m:D2}m" : $"{m} min";
    }

    // ── Track Zeit & Speed (aus GPX-Zeitstempeln) ──────────────────────────
    public DateTime? StartTime { get; private set; }
    public DateTime? EndTime { get; private set; }

    /// <summary>
    /// Die Zeitzone, in der der Track AUFGEZEICHNET wurde (nicht die des
    /// Betrachters). Quelle: der erste Trackpunkt — GPX-Zeitstempel sind
    /// UTC; ohne Zonenzuordnung am Ort bleibt die reine UTC-Anzeige.
    /// Routen sind ausgeschlossen.
    /// </summary>
    private TimeZoneInfo AufzeichnungsZeitzone()
    {
        // Returns null when zone display is off, when the item is a route, or when the track has
        // no points; the caller then formats without a zone.
        if (!TrackTimeZoneDisplay.IsEnabled || SourceTrack is not { } tr) return null;
        // The zone comes from the first point of the first segment that has points.
        var p = tr.Segments.SelectMany(seg => seg.TrackPoints).FirstOrDefault();
        return p == null ? null
            : TrackTimeZoneHelper.TryResolveZone(p.Latitude, p.Longitude);
    }

    public string StartText => ZeitText(StartTime);
    public string EndText => ZeitText(EndTime);
    private string ZeitText(DateTime? utc)
    {
        if (utc is null) return "";
        var zone = AufzeichnungsZeitzone();
        // The offset suffix is taken from StartTime even when the end time is being formatted.
        var t = TrackTimeZoneHelper.ToTrackTime(utc, zone);
        var offset = zone == null ? ""
            : " (" + TrackTimeZoneHelper.GetOffsetText(StartTime, zone) + ")";
        // If the conversion yields no time, only the offset suffix remains.
        return (t is { } dt ? Einheiten.DatumZeit(dt) : "") + offset;
    }

    // ── Detail-Informationen (für InfoCard in der UI) ────
    /// <summary>
    /// Zeitstempel-Anzeige neu melden.
    /// </summary>
    public void AktualisiereZeitanzeige()
    {
        // These texts are computed on read, so after a zone-display change only the notifications
        // are needed.
        OnPropertyChanged(nameof(StartText));
        OnPropertyChanged(nameof(EndText));
        OnPropertyChanged(nameof(InfoStartText));
        OnPropertyChanged(nameof(InfoEndText));
    }

    private static string LeereZeit => Einheiten.LeereDatumZeit;

    /// <summary>
    /// Routenstart: ohne Startzeit-Typ im Routenkommentar jetzt, sonst die
    /// Zeit des ersten Routenpunkts mit Zeitstempel (ersatzweise jetzt).
    /// </summary>
    private DateTime RoutenStart()
    {
        // Looks for a "TimeType=" entry in the '|'-separated route comment; a missing comment is
        // read as an empty string.
        var typ = CSVHelper.TryGetString("TimeType=", SourceRoute?.Comment ?? "", '|');
        // With no type or "Undefined", the route starts now.
        if (string.IsNullOrEmpty(typ) || typ == "Undefined") return DateTime.Now;
        // Otherwise the first route point with a timestamp is used, and if there is none, the
        // current time.
        return SourceRoute?.RoutePoints.FirstOrDefault(p => p.Time.HasValue)?.Time
               ?? DateTime.Now;
    }

    /// <summary>
    /// Route distances are rounded to whole units and track distances to one decimal.
    /// </summary>
    public string InfoDistanceText => Einheiten.DistanzGerundet(DistanceKm, SourceRoute == null ? 1 : 0);
    public string InfoStartText
    {
        get
        {
            // Routes always show a computed start and never the empty placeholder.
            if (SourceRoute != null) return Einheiten.DatumZeit(RoutenStart());
            return !string.IsNullOrEmpty(StartText) ? StartText : LeereZeit;
        }
    }
    public string InfoEndText
    {
        get
        {
            if (SourceRoute != null)
            {
                // End equals start plus estimated duration plus pauses. If EstimatedDuration is
                // null (under 100 m, or no positive speed), the sum is null and the placeholder is
                // shown.
                var dauer = EstimatedDuration + (PauseSumme ?? TimeSpan.Zero);
                return dauer is { } d ? Einheiten.DatumZeit(RoutenStart().Add(d)) : LeereZeit;
            }
            return !string.IsNullOrEmpty(EndText) ? EndText : LeereZeit;
        }
    }
    /// <summary>
    /// Set only for tracks whose last timestamp is later than their first.
    /// </summary>
    public TimeSpan? RecordedDuration { get; private set; }
    public double? AvgSpeedKmh { get; private set; }
    public double? MaxSpeedKmh { get; private set; }

    /// <summary>
    /// Recorded time wins; otherwise the 50/80 km/h estimate text is shown.
    /// </summary>
    public string DurationText => RecordedDuration is { } d ? FormatDuration(d.TotalHours) + " " + Loc.Instance["Info_Recorded"] : EstimatedTimeText;
    public string SpeedText => AvgSpeedKmh is double avg ? $"{Loc.Instance["Info_AvgLabel"]} {AvgSpeedText} | {Loc.Instance["Info_MaxLabel"]} {MaxSpeedText}" : "";
    public string AvgSpeedText => AvgSpeedKmh is double avg ? Einheiten.Tempo(avg, 0) : "";
    public string MaxSpeedText => MaxSpeedKmh is double max ? Einheiten.Tempo(max, 0) : "";

    /// <summary>
    /// Repaint aller Properties.
    /// </summary>
    public void MeldeAnzeigeNeu() => OnPropertyChanged(string.Empty);

    /// <summary>
    /// Shows the file name alone, or "file | creator" when a creator is known.
    /// </summary>
    public string MetadataText => string.IsNullOrEmpty(GpxCreator) ? SourceFileName : $"{SourceFileName} | {GpxCreator}";

    // ── TrackDisplayTexts-Properties (v8) ────────────────────────────────
    public bool HasElevationData => ElevationGainM > 0 || ElevationLossM > 0 || MaxElevationM > 0;
    public string MaxElevationText => Einheiten.Hoehe(MaxElevationM, 0);
    public string ElevationGainText => Einheiten.Hoehe(ElevationGainM, 0);
    public string ElevationLossText => Einheiten.Hoehe(ElevationLossM, 0);
    /// <summary>
    /// For example, 800 m up and 750 m down shows a total of 1550 m.
    /// </summary>
    public string ElevationTotalText => Einheiten.Hoehe(ElevationGainM + ElevationLossM, 0);
    public string InfoDurationText
    {
        get
        {
            // Recorded duration wins over the estimate, and pauses are added only for routes.
            var d = RecordedDuration ?? EstimatedDuration;
            if (!d.HasValue) return "";
            if (SourceRoute != null)
                d = d + (PauseSumme ?? TimeSpan.Zero);
            // Hours are not wrapped at 24: a TotalHours of 26.08 and a Minutes of 5 gives "26:05".
            return $"{(int)d.Value.TotalHours:00}:{d.Value.Minutes:00} {Loc.Instance["Info_Hours"]}";
        }
    }
    /// <summary>
    /// Geschätzte Fahrtzeit (Distanz ÷ Ø-Tempo aus der Kurvigkeit).
    /// </summary>
    public TimeSpan? EstimatedDuration => DistanceKm < 0.1 ? null
        : RouteMetrics.AverageSpeedFromCurviness(Curviness) is var v && v > 0
            ? TimeSpan.FromHours(DistanceKm / v) : null;

    /// <summary>
    /// Summe der Pausenzeiten an den nicht berechneten Routenpunkten.
    /// Tracks pausieren nicht.
    /// </summary>
    public TimeSpan? PauseSumme
    {
        get
        {
            // Tracks have no pauses, so they return null.
            if (SourceRoute == null) return null;
            // The shaping settings come from the MainWindowViewModel in App.Services; if it cannot
            // be resolved, both flags count as false.
            var vm = App.Services?.GetService(typeof(MainWindowViewModel)) as MainWindowViewModel;
            var show = vm?.IsShapingPointsEnabled ?? false;
            var autoShape = vm?.IsAutoShapingEnabled ?? false;
            // Every point not marked "calc" (case-insensitive) counts as a user point, including
            // points with a null Source.
            var userPoints = SourceRoute.RoutePoints
                .Where(p => !string.Equals(p.Source, "calc", StringComparison.OrdinalIgnoreCase)).ToList();
            int sum = 0;
            // The final user point is excluded, so no pause is counted at the destination. For
            // example, three user points with 15 minutes each give 30 minutes. A null pause counts
            // as 0.
            for (int i = 0; i < userPoints.Count - 1; i++)
                sum += DorsaTia.App.ViewModels.RouteEditor.RouteViewModel
                    .EffektivePauseBeimLaden(userPoints[i], show, autoShape) ?? 0;
            return TimeSpan.FromMinutes(sum);
        }
    }

    /// <summary>
    /// Das der Dauer zugrunde liegende Tempo (gemessen bzw. geschätzt).
    /// </summary>
    public string InfoSpeedText
    {
        get
        {
            // The measured average wins; otherwise the curviness speed is used for routes of at
            // least 100 m. It is shown with two decimals, and 0 or less shows nothing.
            var v = AvgSpeedKmh ?? (DistanceKm >= 0.1
                ? RouteMetrics.AverageSpeedFromCurviness(Curviness) : 0);
            return v > 0 ? Einheiten.Tempo(v, 2) : "";
        }
    }

    // ── Router-Antwort ─────────────────
    /// <summary>Fahrtzeit mit aktuellem Verkehr laut Router;
    /// null = keine Angabe.</summary>
    public TimeSpan? TrafficDuration { get; set; }
    /// <summary>
    /// The auto-property setter raises nothing, so these dependent properties are refreshed through
    /// RefreshMetrics.
    /// </summary>
    public bool HasTrafficDuration => TrafficDuration != null;
    public string TrafficDurationText =>
        TrafficDuration is TimeSpan d
            ? $"{(int)d.TotalHours:00}:{d.Minutes:00} {Loc.Instance["Info_Hours"]}"
            : "";

    /// <summary>
    /// Anzeige-Felder erneuern, nachdem Punkte geändert wurden.
    /// </summary>
    public void RefreshMetrics()
    {
        // Rebuilds everything from the source first, then raises the router-based traffic texts,
        // which RebuildFromSource does not cover.
        RebuildFromSource();
        OnPropertyChanged(nameof(TrafficDurationText));
        OnPropertyChanged(nameof(HasTrafficDuration));
    }

    /// <summary>
    /// Only one of the two sources is set, by the chosen constructor, and both are get-only, so an
    /// item never changes between route and track.
    /// </summary>
    public DorsaTia.Core.Gpx.GpxRoute SourceRoute { get; }
    public DorsaTia.Core.Gpx.GpxTrack SourceTrack { get; }
    // ── GPX-Textfelder (Beschreibung) ────────────────────────────────────────
    public string Description
    {
        // Route description first, then track description, and an empty string when neither has
        // one.
        get => (SourceRoute as GpxTrackOrRoute)?.Description
            ?? (SourceTrack as GpxTrackOrRoute)?.Description
            ?? "";
        set
        {
            // Writes and notifies even when the value is unchanged.
            if (SourceRoute != null) SourceRoute.Description = value;
            else if (SourceTrack != null) SourceTrack.Description = value;
            OnPropertyChanged(nameof(Description));
        }
    }

    /// <summary>
    /// The generated setter triggers OnNameChanged, which writes the name back to the GPX source.
    /// </summary>
    [ObservableProperty]
    private string _name = string.Empty;

    [ObservableProperty]
    private string _type = string.Empty;

    /// <summary>
    /// A fresh identifier is made for each instance and is not read from the GPX data.
    /// </summary>
    public string GUID { get; } = Guid.NewGuid().ToString();

    [ObservableProperty]
    private string _colorHex = "#CF6A00";

    /// <summary>
    /// Each rebuild assigns new lists, so references taken earlier keep the old points.
    /// </summary>
    public List<GeoLocation> Points { get; private set; } = new();
    public List<GeoLocation> Waypoints { get; private set; } = new();

    public string GpxCreator { get; set; } = "";

    // ── Meta fürs Routen-Menü ─
    /// <summary>Dateiname (ohne Pfad) der Quelldatei.</summary>
    public string SourceFileName { get; set; } = "";
    /// <summary>Absoluter Pfad der Quelldatei.</summary>
    public string SourceFilePath { get; set; } = "";

    // ── Routenpunkte: mit Segment-Aufteilung ──────────────────────────────────
    public List<GeoLocation> RealWaypoints { get; private set; } = new(); // Nicht-"calc"-Punkte in GPX-Reihenfolge
    /// <summary>
    /// RealWaypoints, RealWaypointIsVia and RealWaypointFullIndices are parallel lists filled in
    /// the same loop of BuildSegments.
    /// </summary>
    public List<bool> RealWaypointIsVia { get; private set; } = new(); // Via-Status pro RealWaypoint
    public List<int> RealWaypointFullIndices { get; private set; } = new(); // Index im gesamten Routenarray
    public List<RouteSegment> Segments { get; private set; } = new();

    // ── Aus GpxRoute ──────────────────────────────────────────────────────────
    public RouteItemViewModel(GpxRoute route)
    {
        SourceRoute = route;
        // The name falls back when the GPX route has none; the assignment goes through the
        // generated setter, so OnNameChanged writes it back.
        Name = route.Name ?? "Unnamed Route";
        Type = "Route";
        RebuildFromSource();
    }

    // ── Aus GpxTrack ──────────────────────────────────────────────────────────
    public RouteItemViewModel(GpxTrack track)
    {
        // SourceRoute stays null, so every route-only branch is skipped for this item.
        SourceTrack = track;
        Name = track.Name ?? "Unnamed Track";
        Type = "Track";
        RebuildFromSource();
    }

    /// <summary>
    /// Start, Ende, Fahrdauer und Tempo aus den Zeitstempeln der Trackpunkte. Ohne zwei
    /// Zeitstempel bleiben Dauer und Tempo leer.
    /// </summary>
    private void BerechneZeitwerte()
    {
        // All segments are flattened in the same order used for Points, so timestamps and
        // positions line up by index.
        var trackpunkte = SourceTrack.Segments.SelectMany(s => s.TrackPoints).ToList();
        // These are the first and last points that have timestamps, which need not be the first
        // and last points overall.
        StartTime = trackpunkte.FirstOrDefault(p => p.Time.HasValue)?.Time;
        EndTime = trackpunkte.LastOrDefault(p => p.Time.HasValue)?.Time;
        // Equal or reversed timestamps give no duration, and then no average or maximum speed
        // either.
        RecordedDuration = StartTime is { } start && EndTime is { } ende && ende > start
            ? ende - start : null;
        // The average includes stops in the wall-clock span: 60 km over 1.5 h gives 40 km/h.
        AvgSpeedKmh = RecordedDuration is { } dauer && DistanceKm > 0
            ? DistanceKm / dauer.TotalHours : null;
        MaxSpeedKmh = RecordedDuration == null ? null
            : HoechstTempoImZeitfenster(trackpunkte.Select(p => p.Time).ToList(), Points);
        // The start and end texts are not raised here, because RebuildFromSource raises them after
        // this call.
        OnPropertyChanged(nameof(RecordedDuration));
        OnPropertyChanged(nameof(DurationText));
        OnPropertyChanged(nameof(SpeedText));
        OnPropertyChanged(nameof(AvgSpeedText));
        OnPropertyChanged(nameof(MaxSpeedText));
    }

    // ── Richtung umkehren ────────────────────────────────────────────────────
    public void Reverse()
    {
        // The route's point list is reversed in place, and per-point flags such as shaping or via
        // status move with their points.
        if (SourceRoute != null)
        {
            // With fewer than two points this is a no-op and nothing is rebuilt.
            if (SourceRoute.RoutePoints.Count < 2) return;
            var flipRt = SourceRoute.RoutePoints.ToList();
            flipRt.Reverse();
            SourceRoute.RoutePoints.Clear();
            SourceRoute.RoutePoints.AddRange(flipRt);
            RebuildFromSource();
        }
        else if (SourceTrack != null)
        {
            // Both the segment order and the points inside each segment are reversed, so the whole
            // track runs end to start.
            if (SourceTrack.Segments.SelectMany(s => s.TrackPoints).Count() < 2) return;
            var flipSegs = SourceTrack.Segments.ToList();
            flipSegs.Reverse();
            foreach (var seg in flipSegs)
            {
                var flipTrk = seg.TrackPoints.ToList();
                flipTrk.Reverse();
                seg.TrackPoints.Clear();
                seg.TrackPoints.AddRange(flipTrk);
                // Bearings depend on direction, so they must be recomputed after the points are
                // reversed.
                RecomputeTrackBearings(seg.TrackPoints);
            }
            // The segments are re-added to the existing collection, so its instance stays the
            // same.
            SourceTrack.Segments.Clear();
            foreach (var seg in flipSegs)
                SourceTrack.Segments.Add(seg);
            RebuildFromSource();
        }
    }

    /// <summary>
    /// The bearing of point i is the bearing from point i-1 to point i, rounded to two decimals.
    /// The first point has no predecessor and copies the second point's bearing.
    /// </summary>
    private static void RecomputeTrackBearings(IList<GpxTrackPoint> points)
    {
        if (points.Count < 2) return;

        for (int i = 1; i < points.Count; i++)
        {
            var prev = new GeoLocation(points[i - 1].Latitude, points[i - 1].Longitude);
            var curr = new GeoLocation(points[i].Latitude, points[i].Longitude);
            var angle = prev.BearingTo(curr);
            points[i].Bearing = Math.Round(angle, 2);
        }
        points[0].Bearing = points[1].Bearing;
    }

    // ── Punkt-Neuberechnung aus der Quelle ──────────────────────────────────
    public void RebuildFromSource()
    {
        if (SourceRoute != null)
        {
            Points = SourceRoute.RoutePoints.Select(p =>
                new GeoLocation(p.Latitude, p.Longitude, p.Elevation)).ToList();
            BuildSegments(SourceRoute);
            // Keeps via points and any point not flagged as shaping, with a null flag counting as
            // not shaping.
            Waypoints = SourceRoute.RoutePoints
                .Where(p => p.IsViaPoint == true || p.IsShapingPoint != true)
                .Select(p => new GeoLocation(p.Latitude, p.Longitude, p.Elevation)).ToList();
            // Route point count includes calculated points.
            PointCount = SourceRoute.RoutePoints.Count;
            OnPropertyChanged(nameof(HasCalculatedPoints));
            var (dist, gain, loss, max, min) = CalcStats(Points);
            DistanceKm = dist;
            ElevationGainM = gain;
            ElevationLossM = loss;
            MaxElevationM = max;
            MinElevationM = min;
        }
        else if (SourceTrack != null)
        {
            Points = SourceTrack.Segments
                .SelectMany(s => s.TrackPoints)
                .Select(p => new GeoLocation(p.Latitude, p.Longitude, p.Elevation)).ToList();
            // Tracks have no waypoints, so WaypointDetails falls back to sampling Points.
            Waypoints = new List<GeoLocation>();
            PointCount = Points.Count;
            var (dist, gain, loss, max, min) = CalcStats(Points);
            DistanceKm = dist;
            ElevationGainM = gain;
            ElevationLossM = loss;
            MaxElevationM = max;
            MinElevationM = min;
            // Must follow CalcStats, because the average speed divides DistanceKm.
            BerechneZeitwerte();
        }
        // Runs last because it reads the distance, the elevation and RecordedDuration set above.
        ComputeCurveMetrics();
        OnPropertyChanged(nameof(PointCount));
        OnPropertyChanged(nameof(DistanceText));
        OnPropertyChanged(nameof(InfoDistanceText));
        OnPropertyChanged(nameof(ElevationText));
        OnPropertyChanged(nameof(HasElevationData));
        OnPropertyChanged(nameof(MaxElevationText));
        OnPropertyChanged(nameof(ElevationGainText));
        OnPropertyChanged(nameof(ElevationLossText));
        OnPropertyChanged(nameof(ElevationTotalText));
        OnPropertyChanged(nameof(InfoDurationText));
        OnPropertyChanged(nameof(InfoSpeedText));
        OnPropertyChanged(nameof(StartText));
        OnPropertyChanged(nameof(EndText));
        OnPropertyChanged(nameof(InfoStartText));
        OnPropertyChanged(nameof(InfoEndText));
        // Rundtour-Status hängt an Distanz und Endpunkten.
        OnPropertyChanged(nameof(IstRundtour));
    }

    [CommunityToolkit.Mvvm.ComponentModel.ObservablePropertyAttribute]
    private int _pointCount;

    [CommunityToolkit.Mvvm.ComponentModel.ObservablePropertyAttribute]
    private bool _isSelected;

    [CommunityToolkit.Mvvm.ComponentModel.ObservablePropertyAttribute]
    private int _versionNumber;

    // ── Höchsttempo ────────────────────────────────────────────────────────
    internal static double? HoechstTempoImZeitfenster(
        IReadOnlyList<DateTime?> zeiten,
        IReadOnlyList<GeoLocation> punkte, double sekunden = 10)
    {
        // Only the first n entries of the shorter list are used, and a missing timestamp among
        // them means no maximum at all.
        int n = Math.Min(zeiten.Count, punkte.Count);
        if (n < 2) return null;
        for (int p = 0; p < n; p++)
            if (zeiten[p] is null) return null;

        // kumulierte Entfernung [km] je Punkt — einmal, nicht pro Blickfenster
        var kumKm = new double[n];
        // Prefix sums of distance give the distance between any two points as kumKm[j] - kumKm[i],
        // without re-summing.
        for (int i = 1; i < n; i++)
            kumKm[i] = kumKm[i - 1]
                       + punkte[i - 1].DistanceTo(punkte[i]) / 1000.0;

        double? maximum = null;
        // j never moves back, so the scan over all start points stays linear.
        int j = 0;
        for (int i = 0; i < n; i++)
        {
            // j advances to the first point at least `sekunden` after point i. For times 0, 4, 8
            // and 12 s, i = 0 gives j = 3; 0.2 km over 12 s is 0.2 / (12/3600) = 60 km/h.
            while (j < n && (zeiten[j] - zeiten[i])!.Value.TotalSeconds < sekunden)
                j++;
            // The loop stops at the first start point that has no later point a full window away.
            if (j >= n) break;
            var dt = (zeiten[j] - zeiten[i])!.Value.TotalHours;
            double tempo = (kumKm[j] - kumKm[i]) / dt;
            // Speeds of 300 km/h or more, NaN and infinity are skipped; if every window is
            // skipped, the result is null.
            if (double.IsNaN(tempo) || double.IsInfinity(tempo) || tempo >= 300)
                continue;
            if (maximum is null || tempo > maximum.Value)
                maximum = tempo;
        }
        return maximum;
    }

    /// <summary>
    /// Distance is summed in metres and returned in km. Gain and loss compare consecutive points
    /// that have altitudes and bridge points without them: altitudes 100, none, 130, 120 give a
    /// gain of 30 and a loss of 10.
    /// </summary>
    private static (double dist, double gain, double loss, double max, double min) CalcStats(
        List<GeoLocation> pts)
    {
        // Fewer than two points yield all zeros.
        if (pts.Count < 2) return (0, 0, 0, 0, 0);

        double dist = 0, gain = 0, loss = 0;
        double maxEle = double.MinValue, minEle = double.MaxValue;
        double? prevEle = null;

        for (int i = 0; i < pts.Count; i++)
        {
            if (i > 0) dist += pts[i - 1].DistanceTo(pts[i]);

            if (pts[i].Altitude is double e)
            {
                if (e > maxEle) maxEle = e;
                if (e < minEle) minEle = e;
                if (prevEle is double p)
                {
                    double d = e - p;
                    if (d > 0) gain += d;
                    else loss += Math.Abs(d);
                }
                prevEle = e;
            }
        }

        // The sentinels become 0 when no point has an altitude, so 0 also stands for unknown.
        return (dist / 1000.0, gain, loss, maxEle == double.MinValue ? 0 : maxEle, minEle == double.MaxValue ? 0 : minEle);
    }

    /// <summary>
    /// Each segment runs from one real point to the next, inclusive, so boundary points appear in
    /// both segments. For sources user, calc, calc, user, calc, the segments are indices 0–3 and
    /// 3–4.
    /// </summary>
    private void BuildSegments(GpxRoute route)
    {
        RealWaypoints.Clear();
        RealWaypointIsVia.Clear();
        RealWaypointFullIndices.Clear();
        Segments.Clear();

        var realIndices = new List<int>();
        for (int i = 0; i < route.RoutePoints.Count; i++)
        {
            var pt = route.RoutePoints[i];
            var source = pt.Source;
            if (string.IsNullOrEmpty(source) || !source.Equals("calc", StringComparison.OrdinalIgnoreCase))
            {
                realIndices.Add(i);
                RealWaypoints.Add(new GeoLocation(pt.Latitude, pt.Longitude, pt.Elevation));
                // A point counts as via unless it is explicitly flagged as shaping, so an unset
                // flag means via.
                RealWaypointIsVia.Add(pt.IsShapingPoint != true); // Default auf Via, wenn nicht gesetzt
                RealWaypointFullIndices.Add(i); // Echter Index im gesamten Routenarray
            }
        }

        // Without real points the whole route becomes segment 0 and every point counts as real,
        // while RealWaypointIsVia stays empty.
        if (realIndices.Count == 0)
        {
            // Relies on Points already being rebuilt by RebuildFromSource before this call; it
            // also replaces the list instance.
            RealWaypoints = new List<GeoLocation>(Points);
            RealWaypointFullIndices = Enumerable.Range(0, Points.Count).ToList();
            Segments.Add(new RouteSegment(Points, 0));
            return;
        }

        for (int seg = 0; seg < realIndices.Count; seg++)
        {
            int start = realIndices[seg];
            // The last segment runs to the end of the route; if the last real point is the final
            // route point, that segment has one point and is dropped below.
            int end = seg < realIndices.Count - 1 ? realIndices[seg + 1] : route.RoutePoints.Count - 1;

            var segPts = new List<GeoLocation>();
            for (int i = start; i <= end && i < route.RoutePoints.Count; i++)
                segPts.Add(new GeoLocation(route.RoutePoints[i].Latitude, route.RoutePoints[i].Longitude,
                    route.RoutePoints[i].Elevation));

            // Segment numbers match positions in the real-point list.
            if (segPts.Count >= 2)
                Segments.Add(new RouteSegment(segPts, seg));
        }
    }

    partial void OnNameChanged(string value)
    {
        // The name goes to the route, or to the track only when there is no route.
        SourceRoute?.Name = value;
        if (SourceRoute is null) SourceTrack?.Name = value;
    }

    partial void OnColorHexChanged(string value)
    {
        // ColorBrush is computed from ColorHex, so it must be re-raised whenever the colour
        // changes.
        OnPropertyChanged(nameof(ColorBrush));
    }
}
