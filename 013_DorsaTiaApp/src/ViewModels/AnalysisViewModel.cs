using DorsaTia.App.Localization;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Models;

namespace DorsaTia.App.ViewModels;

/// <summary>Ein Punkt einer Analyse-Kurve: x-Position (Distanz) und y-Wert (Höhe/Tempo).</summary>
public sealed record AnalysisPoint(double DistanceKm, double Value);

/// <summary>Ein Verteilungs-Balken: <paramref name="DistanceKm"/> je Wert im
/// Bereich <paramref name="From"/>–<paramref name="To"/>.</summary>
public sealed record AnalysisBucket(double From, double To, double DistanceKm);

// Abschnitt zwischen zwei Profilpunkten: Länge, kumulierte Strecke, Höhe am Ende, Tempo
public sealed record AnalysisLeg(double DistanceKm, double CumulativeKm, double ElevationM, double? SpeedKmh);

/// <summary>Berechnet aus einem Profil die darstellbaren Analyse-Daten.</summary>
public static class AnalysisCalculator
{
    /// <summary>Maximalzahl Punkte je Profil-Kurve; längere Strecken werden ausgedünnt.</summary>
    public const int MaxCurvePoints = 2000;

    /// <summary>Abschnitte darüber sind statistisch nicht mehr glaubwürdig – Gesamtschnitt ohne.</summary>
    public const double ImplausibleSpeedKmh = 300;

    /// <summary>Obergrenze der Tempo-Verteilung.</summary>
    public const double SpeedCapKmh = 250;

    /// <summary>Obergrenze der Höhen-Verteilung.</summary>
    public const double ElevationCapM = 5000;

    /// <summary>Dünnt <paramref name="source"/> gleichmäßig auf <paramref name="max"/> Einträge aus.</summary>
    public static List<T> Reduce<T>(IReadOnlyList<T> source, int max)
    {
        // A max below 2 would divide by zero or below in the step, so the source is copied
        // unreduced instead.
        if (source.Count <= max || max < 2)
        {
            return source.ToList();
        }
        // Spreads max picks evenly so the first and last entries are always kept. Example: 5001
        // entries with max 2000 gives step = 5000 / 1999 ≈ 2.5, and index 1999 × 2.5 rounds to
        // 5000.
        double step = (source.Count - 1.0) / (max - 1);
        var result = new List<T>(max);
        for (int i = 0; i < max; i++)
        {
            result.Add(source[(int)Math.Round(i * step)]);
        }
        return result;
    }

    /// <summary>Zwischen aufeinanderfolgenden Profilpunkten: Distanz, kumulierte
    /// Strecke, Höhe (Ende), Tempo (km/h; null bei unbrauchbarer Zeit).</summary>
    public static List<AnalysisLeg> BuildLegs(IReadOnlyList<GeoLocation> points, IReadOnlyList<DateTime?>? times = null)
    {
        var result = new List<AnalysisLeg>();
        if (points.Count < 2)
        {
            return result;
        }
        double cumulative = 0;
        for (int i = 1; i < points.Count; i++)
        {
            double dKm = points[i - 1].DistanceTo(points[i]) / 1000.0;
            cumulative += dKm;
            double? speed = null;
            // Times are matched to points by index, so this assumes both lists are in the same
            // order. Legs past the end of times, or with a missing timestamp on either end, get no
            // speed.
            if (times is not null && i < times.Count
                && times[i] is { } t1 && times[i - 1] is { } t0)
            {
                double hours = (t1 - t0).TotalHours;
                // Time gaps of about 0.01 s or less are skipped, so tiny or duplicate timestamps
                // cannot produce huge speeds. A reversed time order gives negative hours and is
                // skipped here too.
                if (hours > 2.8e-06)
                {
                    double v = dKm / hours;
                    // Speeds of 300 km/h or more are set to null rather than clipped, so those
                    // legs drop out of the speed curve, the distribution and the average.
                    if (v >= 0 && v < ImplausibleSpeedKmh)
                    {
                        speed = v;
                    }
                }
            }
            // A missing altitude counts as 0 m. The distance still counts even when the speed is
            // null.
            result.Add(new AnalysisLeg(dKm, cumulative, points[i].Altitude ?? 0, speed));
        }
        return result;
    }

    /// <summary>Höhenprofil; leer bei weniger als zwei Punkten oder ohne Höhendaten.</summary>
    public static List<AnalysisPoint> ElevationProfile(IReadOnlyList<GeoLocation> points)
    {
        // The check uses Any on purpose: altitudes that are all missing or all 0 count as no
        // elevation data, but one real value is enough to draw the whole curve.
        if (points.Count < 2 || !points.Any(p => Math.Abs(p.Altitude ?? 0) > 1e-4))
        {
            return new List<AnalysisPoint>();
        }
        var reduced = Reduce(points, MaxCurvePoints);
        var result = new List<AnalysisPoint>(reduced.Count) { new(0, reduced[0].Altitude ?? 0) };
        double cumulative = 0;
        for (int i = 1; i < reduced.Count; i++)
        {
            // Distance is summed over the thinned points, so on long tracks the x axis can come
            // out a little shorter than the sum over all points.
            cumulative += reduced[i - 1].DistanceTo(reduced[i]) / 1000.0;
            result.Add(new AnalysisPoint(cumulative, reduced[i].Altitude ?? 0));
        }
        return result;
    }

    /// <summary>Geschätztes Tempo je Abschnitt; leer ohne brauchbare Zeitstempel.</summary>
    public static List<AnalysisPoint> SpeedProfile(IReadOnlyList<GeoLocation> points, IReadOnlyList<DateTime?>? times)
    {
        // Only legs with a speed are kept. CumulativeKm still holds the full distance, so gaps
        // without timing leave jumps on the x axis and not a shifted curve.
        var measurable = BuildLegs(points, times).Where(l => l.SpeedKmh is not null).ToList();
        if (measurable.Count < 2)
        {
            return new List<AnalysisPoint>();
        }
        return Reduce(measurable, MaxCurvePoints).Select(l => new AnalysisPoint(l.CumulativeKm, l.SpeedKmh!.Value)).ToList();
    }

    /// <summary>Tempo-Säulen in fester Schrittung, gewichtet nach Strecke.</summary>
    public static List<AnalysisBucket> SpeedDistribution(IReadOnlyList<AnalysisLeg> legs, double stepKmh = 10)
    {
        var measurable = legs.Where(l => l.SpeedKmh is not null).ToList();
        if (measurable.Count == 0 || stepKmh <= 0)
        {
            return new List<AnalysisBucket>();
        }
        // The top of the range is capped at 250 km/h. Speeds between 250 and 300 are then above
        // every bucket and get no bar.
        double to = Math.Min(measurable.Max(l => l.SpeedKmh!.Value), SpeedCapKmh);
        return Buckets(measurable.Select(l => (l.SpeedKmh!.Value, l.DistanceKm)), 0, to, stepKmh);
    }

    /// <summary>100-m-Höhenbalken; ohne Höhendaten leer.</summary>
    public static List<AnalysisBucket> ElevationDistribution(IReadOnlyList<AnalysisLeg> legs, double stepM = 100)
    {
        if (legs.Count == 0 || stepM <= 0 || !legs.Any(l => Math.Abs(l.ElevationM) > 1e-4))
        {
            return new List<AnalysisBucket>();
        }
        // The lower bound is rounded down to a whole step and is never above 0. Example: a lowest
        // point of 420 m with step 100 still starts at 0, and -35 m starts at -100.
        double from = Math.Min(0, Math.Floor(legs.Min(l => l.ElevationM) / stepM) * stepM);
        // Elevations above 5000 m lie beyond the last bucket and are not counted.
        double to = Math.Min(legs.Max(l => l.ElevationM), ElevationCapM);
        return Buckets(legs.Select(l => (l.ElevationM, l.DistanceKm)), from, to, stepM);
    }

    // Summiert die Strecke je Wertebereich; leere Bereiche entfallen
    private static List<AnalysisBucket> Buckets(IEnumerable<(double Value, double WeightKm)> items, double from, double to, double step)
    {
        var source = items.ToList();
        var result = new List<AnalysisBucket>();
        // The lower bound is advanced by repeated addition, so with fractional steps
        // floating-point drift can move bucket edges slightly.
        for (double lower = from; lower <= to; lower += step)
        {
            // Only the last bucket includes its upper bound, so a value equal to the maximum is
            // still counted. Buckets before it are half-open, so no value is counted twice.
            double upper = lower + step; bool isLast = upper > to;
            double distanceKm = source.Where(i => i.Value >= lower && (isLast ? i.Value <= upper : i.Value < upper)).Sum(i => i.WeightKm);
            // Buckets with no distance are skipped, so the bars can show gaps in the value range.
            if (distanceKm > 0)
            {
                result.Add(new AnalysisBucket(lower, upper, distanceKm));
            }
        }
        return result;
    }
}

public sealed class AnalysisViewModel : ViewModelBase
{
    /// <summary>Anzeige-Name des Objekts; erscheint im <see cref="Title"/>.</summary>
    public string ItemName { get; } = "";

    /// <summary>Höhenprofil als Kurve; Distanz ist die Position auf der X-Achse.</summary>
    public IReadOnlyList<AnalysisPoint> ElevationCurve { get; } = Array.Empty<AnalysisPoint>();

    /// <summary>Tempoprofil als Kurve über die Distanz.</summary>
    public IReadOnlyList<AnalysisPoint> SpeedCurve { get; } = Array.Empty<AnalysisPoint>();

    /// <summary>Balkendiagramm-Daten der Tempo-Verteilung.</summary>
    public IReadOnlyList<AnalysisBucket> SpeedBuckets { get; } = Array.Empty<AnalysisBucket>();

    /// <summary>Balkendiagramm-Daten der Höhen-Verteilung.</summary>
    public IReadOnlyList<AnalysisBucket> ElevationBuckets { get; } = Array.Empty<AnalysisBucket>();

    public AnalysisViewModel(RouteItemViewModel item)
    {
        Item = item;
        // If item is null, every curve stays empty and the average stays 0, so HasNoData is true.
        if (item is null)
        {
            return;
        }

        IsTrack = item.SourceTrack is not null;
        ItemName = item.Name;
        var times = CollectTimes(item);
        var legs = AnalysisCalculator.BuildLegs(item.Points, times);

        // Interne Metrik (km/m) → Anzeigeeinheit
        ElevationCurve = AnalysisCalculator.ElevationProfile(item.Points)
            .Select(p => new AnalysisPoint(Einheiten.DistanzWert(p.DistanceKm), Einheiten.HoeheWert(p.Value))).ToList();
        SpeedCurve = AnalysisCalculator.SpeedProfile(item.Points, times)
            .Select(p => new AnalysisPoint(Einheiten.DistanzWert(p.DistanceKm), Einheiten.TempoWert(p.Value))).ToList();
        SpeedBuckets = AnalysisCalculator.SpeedDistribution(legs)
            .Select(b => new AnalysisBucket(Einheiten.TempoWert(b.From), Einheiten.TempoWert(b.To), Einheiten.DistanzWert(b.DistanceKm))).ToList();
        ElevationBuckets = AnalysisCalculator.ElevationDistribution(legs)
            .Select(b => new AnalysisBucket(Einheiten.HoeheWert(b.From), Einheiten.HoeheWert(b.To), Einheiten.DistanzWert(b.DistanceKm))).ToList();

        // Bewegungsdurchschnitt: gemessene Gesamtstrecke, geteilt durch die Summe der Abschnittszeiten (Strecke / Tempo)
        var measurable = legs.Where(l => l.SpeedKmh is not null).ToList();
        if (measurable.Count > 0)
        {
            double totalKm = measurable.Sum(l => l.DistanceKm);
            // This is moving distance divided by moving time. Example: 1 km at 10 km/h plus 3 km at
            // 30 km/h takes 0.1 h + 0.1 h, which gives 4 / 0.2 = 20.
            double totalHours = measurable.Where(l => l.SpeedKmh > 0).Sum(l => l.DistanceKm / l.SpeedKmh!.Value);
            AverageSpeedKmh = totalKm > 0 && totalHours > 0 ? Einheiten.TempoWert(totalKm / totalHours) : 0;
        }
    }

    // Zeitstempel je Trackpunkt; null ohne Track oder wenn kein Punkt einen Zeitstempel hat
    private static List<DateTime?>? CollectTimes(RouteItemViewModel item)
    {
        if (item.SourceTrack is null)
        {
            return null;
        }
        // The points of all segments are joined into one list. BuildLegs pairs this list with
        // item.Points by index, so it must follow the same order and count.
        var times = item.SourceTrack.Segments.SelectMany(s => s.TrackPoints)
            .Select(p => p.Time).ToList();
        // If no point has any time, null is returned so the speed code skips the time lookups
        // entirely.
        return times.Any(t => t.HasValue) ? times : null;
    }

    public RouteItemViewModel Item { get; }

    public bool IsTrack { get; }

    /// <summary>X-Achsentitel im Balkendiagramm mit eingesetzter Distanzeinheit.</summary>
    public string AxisDistanceText
        => Loc.Instance["An_AxisDistance"].Replace("(km)", "(" + Einheiten.DistanzEinheit + ")");

    /// <summary>Balkendiagramm-Titel mit eingesetzter Höheneinheit.</summary>
    public string AxisElevationText
        => Loc.Instance["An_AxisElevation"].Replace("(m)", "(" + Einheiten.HoehenEinheit + ")");

    /// <summary>Balkendiagramm-Titel mit eingesetzter Tempoeinheit.</summary>
    public string AxisSpeedText
        => Loc.Instance["An_AxisSpeed"].Replace("(km/h)", "(" + Einheiten.TempoEinheit + ")");

    /// <summary>Bewegungsdurchschnitt (nur Zeitabschnitte im Tempobereich); 0 ohne brauchbare Messung. In <see cref="Einheiten"/> konvertiert.</summary>
    public double AverageSpeedKmh { get; }

    /// <summary>
    /// Fewer than two points cannot form a line, so such a curve counts as no data.
    /// </summary>
    public bool HasElevationData => ElevationCurve.Count > 1;

    public bool HasSpeedData => SpeedCurve.Count > 1;

    public bool HasAnyData => HasElevationData || HasSpeedData;

    public bool HasNoData => !HasAnyData;

    public bool HasElevationBuckets => ElevationBuckets.Count > 0;

    public bool HasSpeedBuckets => SpeedBuckets.Count > 0;

    public bool ShowNoSpeedHint => !HasSpeedData;

    public bool ShowNoElevationHint => !HasElevationData;

    /// <summary>Dialogtitel: „Routen-/Track-Analyse — Name“ (Name optional).</summary>
    public string Title
    {
        get
        {
            var loc = Loc.Instance;
            string baseTitle = IsTrack ? loc["An_TrackAnalysisTitle"] : loc["An_RouteAnalysisTitle"];
            // A name that is empty or only whitespace leaves the title without the dash suffix.
            return string.IsNullOrWhiteSpace(ItemName) ? baseTitle : $"{baseTitle} — {ItemName}";
        }
    }
}
