using System;
using System.Collections.Generic;
using System.Linq;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Licensing;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Routing;

/// <summary>
/// Fasst die Teilstücke nach Routing-Einstellungen zusammen: aufeinanderfolgende
/// Teilstücke mit gleichem Parametersatz bilden eine Gruppe, und die Punkte der
/// gelieferten Linie werden den Wegpunkten der Gruppe zugeordnet.
/// </summary>
public static class TeilstueckBuendelung
{
    /// <summary>
    /// Aufeinanderfolgende Teilstücke, deren Einstellungen gleich sind
    /// (von/bis einschließlich).
    /// </summary>
    public readonly record struct Gruppe(int ErstesTeilstueck, int LetztesTeilstueck)
    {
        public int Anzahl => LetztesTeilstueck - ErstesTeilstueck + 1;
    }

    /// <summary>
    /// Ergebnis der Berechnung: je Teilstück die Punkte, dazu Warnungen, Fehler,
    /// die gebildeten Gruppen und die Zahl der Anfragen.
    /// </summary>
    public sealed class Ergebnis
    {
        private readonly IReadOnlyList<GeoLocation>?[] _teilstuecke;
        public List<GpxWarning> Warnungen { get; } = new();
        public List<Exception> Fehler { get; } = new();
        public List<Gruppe> Gruppen { get; } = new();

        /// <summary>
        /// The array and the read-only Teilstuecke property are the same object, so values set via
        /// Setze show up there.
        /// </summary>
        internal Ergebnis(int teilstuecke) => Teilstuecke = _teilstuecke = new IReadOnlyList<GeoLocation>?[teilstuecke];

        internal void Setze(int teilstueck, IReadOnlyList<GeoLocation>? punkte) => _teilstuecke[teilstueck] = punkte;

        public IReadOnlyList<IReadOnlyList<GeoLocation>?> Teilstuecke { get; }

        public int Anfragen { get; internal set; }
    }

    /// <summary>
    /// Fasst aufeinanderfolgende Teilstücke mit gleichen RoutingOptions zu Gruppen zusammen.
    /// </summary>
    public static IReadOnlyList<Gruppe> Gruppiere(IReadOnlyList<RoutingOptions> optionenJeTeilstueck)
    {
        ArgumentNullException.ThrowIfNull(optionenJeTeilstueck);
        var gruppen = new List<Gruppe>();
        int gruppenanfang = 0;
        // The loop runs to Count inclusive so the final group is closed. An empty list gives no
        // groups.
        for (int i = 1; i <= optionenJeTeilstueck.Count; i++)
        {
            // Each entry is compared with the first of its group. For example, A,A,B gives
            // (0,1),(2,2). Grouping relies on the Equals of RoutingOptions.
            if (i == optionenJeTeilstueck.Count || !Equals(optionenJeTeilstueck[i], optionenJeTeilstueck[gruppenanfang]))
            {
                gruppen.Add(new Gruppe(gruppenanfang, i - 1));
                gruppenanfang = i;
            }
        }
        return gruppen;
    }

    /// <summary>
    /// Rechnet die Teilstücke zwischen den Punkten: je Gruppe gleicher Einstellungen eine Anfrage,
    /// deren Linie an den Gruppenpunkten wieder in Teilstücke geteilt wird. Gelingt die Zuordnung
    /// nicht, wird jedes Teilstück der Gruppe einzeln gerechnet. Fehler, die
    /// <paramref name="durchreichen"/> nennt, sowie Abbruch und fehlende Pro-Lizenz werden
    /// weitergereicht; andere landen in <see cref="Ergebnis.Fehler"/>, das Teilstück bleibt null.
    /// </summary>
    public static async Task<Ergebnis> BerechneAsync(IRoutingProvider anbieter, IReadOnlyList<GeoLocation> punkte,
        IReadOnlyList<RoutingOptions> optionenJeTeilstueck, Func<Exception, bool> durchreichen,
        Action<int, int>? fortschritt, CancellationToken abbruch)
    {
        ArgumentNullException.ThrowIfNull(anbieter);
        ArgumentNullException.ThrowIfNull(punkte);
        int anzahl = Math.Max(0, punkte.Count - 1);

        var ergebnis = new Ergebnis(anzahl);
        ergebnis.Gruppen.AddRange(Gruppiere(optionenJeTeilstueck));
        int fertig = 0;
        foreach (var gruppe in ergebnis.Gruppen)
        {
            // A group of Anzahl segments spans Anzahl + 1 points.
            var gruppenPunkte = Ausschnitt(punkte, gruppe.ErstesTeilstueck, gruppe.LetztesTeilstueck + 1);
            var route = await RechneAsync(anbieter, gruppenPunkte, optionenJeTeilstueck[gruppe.ErstesTeilstueck], durchreichen, ergebnis, abbruch);
            var stellen = route == null ? null : Zuordnung(gruppenPunkte, route);
            if (stellen != null)
            {
                for (int k = 0; k < gruppe.Anzahl; k++)
                    ergebnis.Setze(gruppe.ErstesTeilstueck + k, Ausschnitt(route!.Points, stellen[k], stellen[k + 1]));
            }
            else if (route != null && gruppe.Anzahl > 1)
            {
                // The line could not be split at the group points: each segment is asked for on its own.
                for (int t = gruppe.ErstesTeilstueck; t <= gruppe.LetztesTeilstueck; t++)
                {
                    var einzeln = await RechneAsync(anbieter, Ausschnitt(punkte, t, t + 1), optionenJeTeilstueck[t], durchreichen, ergebnis, abbruch);
                    if (einzeln is { Points.Count: >= 2 })
                        ergebnis.Setze(t, einzeln.Points);
                }
            }
            fertig += gruppe.Anzahl;
            fortschritt?.Invoke(fertig, anzahl);
        }
        return ergebnis;
    }

    private static async Task<RouteResult?> RechneAsync(IRoutingProvider anbieter, IReadOnlyList<GeoLocation> punkte,
        RoutingOptions optionen, Func<Exception, bool> durchreichen, Ergebnis ergebnis, CancellationToken abbruch)
    {
        abbruch.ThrowIfCancellationRequested();
        ergebnis.Anfragen++;
        try
        {
            var route = await anbieter.CalculateRouteAsync(punkte, optionen, abbruch);
            ergebnis.Warnungen.AddRange(route.Warnings);
            return route;
        }
        catch (Exception ex) when (!IstStandardAbbruch(ex) && !(durchreichen?.Invoke(ex) ?? false))
        {
            ergebnis.Fehler.Add(ex);
            return null;
        }
    }

    /// <summary>
    /// Abbruch oder fehlende Pro-Lizenz – solche Fehler werden nicht als Teilfehler behandelt.
    /// </summary>
    public static bool IstStandardAbbruch(Exception ex)
        => ex is OperationCanceledException or ProLizenzErforderlichException;

    /// <summary>
    /// Ordnet jedem Gruppenpunkt eine Stelle in der gelieferten Linie zu; null, wenn
    /// keine gültige Zuordnung gelingt.
    /// </summary>
    internal static IReadOnlyList<int>? Zuordnung(IReadOnlyList<GeoLocation> gruppenPunkte, RouteResult route)
    {
        int n = gruppenPunkte.Count;
        IReadOnlyList<GeoLocation> antwort = route.Points;
        if (antwort is not { Count: >= 2 })
            return null;

        // With only two group points, they map to the ends of the line; no matching is needed.
        if (n == 2)
            return new[] { 0, antwort.Count - 1 };

        // The provider's own waypoint indices are used only if their count fits and they pass
        // IstGueltig.
        if (route.WaypointIndices.Count == n && IstGueltig(route.WaypointIndices, antwort.Count))
            return route.WaypointIndices;

        // The smaller scale is tried first and the larger one only as a fallback. Any result must
        // still cover every point and pass IstGueltig.
        foreach (double skalierung in new[] { 500.0, 50_000.0 })
        {
            RoutePointMatcher.MatchResult passung = RoutePointMatcher.Match(gruppenPunkte, antwort, skalierung);
            if (passung.IsComplete && passung.Matches.Count == n)
            {
                var linien = passung.Matches.Select(m => m.VertexIndex).ToList();
                if (IstGueltig(linien, antwort.Count))
                    return linien;
            }
        }

        return null;
    }

    private static bool IstGueltig(IReadOnlyList<int> stellen, int linienLaenge)
    {
        // A valid mapping starts at 0, ends at the last line point, and rises strictly, so no two
        // points share a stretch.
        if (stellen[0] != 0 || stellen[stellen.Count - 1] != linienLaenge - 1)
            return false;
        for (int i = 1; i < stellen.Count; i++)
            if (stellen[i] <= stellen[i - 1])
                return false;
        return true;
    }

    private static IReadOnlyList<GeoLocation> Ausschnitt(IReadOnlyList<GeoLocation> punkte, int von, int bis)
    {
        var ausschnitt = new List<GeoLocation>(bis - von + 1);
        for (int i = von; i <= bis; i++)
            ausschnitt.Add(punkte[i]);
        return ausschnitt;
    }
}
