using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Routing;

/// <summary>
/// Fügt die einzeln berechneten Teilstücke einer Route (siehe <see cref="RouteRequestChunker"/>)
/// zu ganzen Routen zusammen. Nachbarstücke teilen sich den Grenz-Wegpunkt; liegt der erste
/// Punkt eines Stücks auf dem letzten Punkt des vorigen, wird er nur einmal übernommen.
/// </summary>
public static class RouteChunkMerger
{
    /// <summary>Abstand, unter dem zwei Stoßpunkte als derselbe Punkt gelten.</summary>
    private const double GleicherPunktMeter = 1.0;

    /// <summary>
    /// Je Stück die Alternativen des Dienstes; Alternative k der Gesamtroute setzt sich aus der
    /// k-ten Alternative jedes Stücks zusammen. Es entstehen so viele Alternativen, wie das
    /// Stück mit den wenigsten liefert (mindestens eine). <see cref="RouteResult.ChunkSeamIndices"/>
    /// nennt je Stück den Index seines ersten Punkts, die Wegpunkt-Indizes bleiben leer.
    /// </summary>
    public static IReadOnlyList<RouteResult> MergeAlternatives(IReadOnlyList<IReadOnlyList<RouteResult>> stuecke)
    {
        ArgumentNullException.ThrowIfNull(stuecke);
        if (stuecke.Count == 0 || stuecke.Any(s => s == null || s.Count == 0))
            throw new ArgumentException("Jedes Teilstück braucht mindestens eine Route.", nameof(stuecke));

        int anzahl = stuecke.Min(s => s.Count);
        var ergebnis = new List<RouteResult>(anzahl);
        for (int k = 0; k < anzahl; k++)
            ergebnis.Add(Merge(stuecke.Select(s => s[k]).ToList()));
        return ergebnis;
    }

    /// <summary>Hängt die Teilstücke einer Alternative in ihrer Reihenfolge aneinander.</summary>
    public static RouteResult Merge(IReadOnlyList<RouteResult> teile)
    {
        ArgumentNullException.ThrowIfNull(teile);
        if (teile.Count == 1)
            return teile[0] with { ChunkSeamIndices = [0] };

        var punkte = new List<GeoLocation>();
        var naehte = new List<int>(teile.Count);
        var manoever = new List<RouteManeuver>();
        var warnungen = new List<GpxWarning>();
        double meter = 0;
        TimeSpan dauer = TimeSpan.Zero;

        foreach (RouteResult teil in teile)
        {
            IReadOnlyList<GeoLocation> p = teil.Points ?? Array.Empty<GeoLocation>();
            int start = 0;
            if (punkte.Count > 0 && p.Count > 0 && punkte[^1].DistanceTo(p[0]) < GleicherPunktMeter)
            {
                // The shared boundary point is kept once; the piece starts on it.
                naehte.Add(punkte.Count - 1);
                start = 1;
            }
            else
            {
                naehte.Add(punkte.Count);
            }

            for (int i = start; i < p.Count; i++)
                punkte.Add(p[i]);

            meter += teil.DistanceMeters;
            dauer += teil.Duration;
            manoever.AddRange(teil.Maneuvers ?? []);
            warnungen.AddRange(teil.Warnings ?? []);
        }

        return new RouteResult
        {
            Points = punkte,
            DistanceMeters = meter,
            Duration = dauer,
            Bounds = Umriss(punkte),
            Maneuvers = manoever,
            Warnings = warnungen,
            ChunkSeamIndices = naehte
        };
    }

    private static BoundingBox? Umriss(IReadOnlyList<GeoLocation> punkte)
    {
        if (punkte.Count == 0)
            return null;
        return new BoundingBox(
            new GeoLocation(punkte.Min(p => p.Latitude), punkte.Min(p => p.Longitude)),
            new GeoLocation(punkte.Max(p => p.Latitude), punkte.Max(p => p.Longitude)));
    }
}
