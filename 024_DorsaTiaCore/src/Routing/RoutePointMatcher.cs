using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Routing;

/// <summary>
/// Stellt fest, welcher Wegpunkt an welcher Stelle auf der von einem Dienst gelieferten Linie liegt.
///
/// Fuer jeden Wegpunkt werden die Fahrpunkte der Linie gesammelt, an denen sie ihm innerhalb
/// von `maxOffsetMeters` am naechsten kommt. Der erste Wegpunkt steht fest auf dem ersten Punkt
/// der Linie, der letzte auf dem letzten. Dazwischen wird die Folge gewaehlt, die der
/// Fahrtrichtung nach vorwaerts laeuft und in der Summe am wenigsten von der Linie abweicht.
/// </summary>
public static class RoutePointMatcher {
    private const double EarthRadiusMeters = 6371000.0;

    public struct GeoPoint {
        public GeoPoint(double latitude, double longitude) {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public sealed class MatchedPoint {
        public int VertexIndex { get; internal set; }

        public double AlongDistanceMeters { get; internal set; }

        /// <summary>
        /// Wie weit der Wegpunkt von dem Fahrpunkt weg ist, der ihm zugeordnet wurde.
        /// </summary>
        public double OffsetMeters { get; internal set; }
    }

    public sealed class MatchResult {
        public bool IsComplete { get; internal set; } = true;

        /// <summary>
        /// Der Fahrpunkt, an dem die Linie dem Wegpunkt am naechsten kommt: sein `VertexIndex` und sein
        /// `AlongDistanceMeters` auf der abgefragten Linie. Reihenfolge und Anzahl folgen
        /// den uebergebenen Wegpunkten.
        /// </summary>
        public List<MatchedPoint> Matches { get; } = new List<MatchedPoint>();

        public List<string> Problems { get; } = new List<string>();
    }

    /// <summary>
    /// Ordnet jeden Wegpunkt der Linie zu, der Fahrtrichtung nach.
    /// </summary>
    /// <remarks>
    /// Die Linie muss mindestens zwei Punkte tragen.
    /// </remarks>
    public static MatchResult Match(
        IReadOnlyList<GeoPoint> waypoints,
        IReadOnlyList<GeoPoint> polyline,
        double maxOffsetMeters = 500) {

        var result = new MatchResult();

        if (waypoints == null || waypoints.Count == 0) {
            result.IsComplete = false;
            result.Problems.Add("Es wurden keine Wegpunkte uebergeben.");
            return result;
        }

        if (polyline == null || polyline.Count < 2) {
            result.IsComplete = false;
            result.Problems.Add("Die berechnete Linie hat weniger als zwei Punkte.");
            return result;
        }

        // Bogenlaenge jedes Fahrpunkts vom Start der Linie.
        double[] alongDistance = BuildAlongDistances(polyline);

        var candidates = new List<Candidate>[waypoints.Count];
        for (int i = 0; i < waypoints.Count; i++) {
            candidates[i] = CollectCandidates(waypoints[i], polyline, alongDistance, maxOffsetMeters);
            if (candidates[i].Count == 0) {
                result.IsComplete = false;
                result.Problems.Add(string.Format(CultureInfo.InvariantCulture,
                    "Wegpunkt {0} ({1:0.00000}/{2:0.00000}) liegt nirgends naeher als {3:0} m an der berechneten Linie. Entweder deckt die Karte ihn nicht ab, oder er gehoert nicht zu dieser Route.",
                    i, waypoints[i].Latitude, waypoints[i].Longitude, maxOffsetMeters));
            }
        }

        if (!result.IsComplete) {
            return result;
        }

        // Anchors are set after the empty-candidate check, so the first and last waypoints must
        // still lie within maxOffsetMeters of the line somewhere.
        ForceAnchor(candidates[0], 0, alongDistance[0]);
        ForceAnchor(candidates[^1], polyline.Count - 1, alongDistance[^1]);

        List<Candidate> chosen = ChooseMonotoneSequence(candidates, result, waypoints.Count);
        if (chosen == null) {
            return result;
        }

        foreach (Candidate candidate in chosen) {
            result.Matches.Add(new MatchedPoint {
                VertexIndex = candidate.VertexIndex,
                AlongDistanceMeters = candidate.AlongDistanceMeters,
                OffsetMeters = candidate.OffsetMeters
            });
        }

        return result;
    }

    /// <summary>
    /// Wie <see cref="Match(IReadOnlyList{GeoPoint}, IReadOnlyList{GeoPoint}, double)"/>, fuer Punkte des Modells.
    /// </summary>
    public static MatchResult Match(
        IReadOnlyList<GeoLocation> waypoints,
        IReadOnlyList<GeoLocation> polyline,
        double maxOffsetMeters = 500) {

        return Match(
            waypoints?.Select(w => new GeoPoint(w.Latitude, w.Longitude)).ToList(),
            polyline?.Select(p => new GeoPoint(p.Latitude, p.Longitude)).ToList(),
            maxOffsetMeters);
    }

    // Legt einen Wegpunkt fest auf einen Fahrpunkt; ein dort schon gefundener Abstand bleibt erhalten.
    private static void ForceAnchor(List<Candidate> candidates, int vertexIndex, double alongDistanceMeters) {
        // Keeps the offset only if an approach minimum fell exactly on that vertex; otherwise the
        // anchor costs 0 regardless of real distance.
        Candidate existing = candidates.FirstOrDefault(c => c.VertexIndex == vertexIndex);
        candidates.Clear();
        candidates.Add(new Candidate {
            VertexIndex = vertexIndex,
            AlongDistanceMeters = alongDistanceMeters,
            OffsetMeters = existing?.OffsetMeters ?? 0.0
        });
    }

    // Waehlt je Wegpunkt einen Kandidaten so, dass die Folge auf der Linie vorwaerts laeuft
    // und die Summe der Abstaende am kleinsten ist.
    private static List<Candidate> ChooseMonotoneSequence(List<Candidate>[] candidates, MatchResult result, int waypointCount) {
        // Costs start at each first-waypoint candidate's own offset; after the anchor step that is
        // a single candidate at vertex 0.
        double[] costs = candidates[0].Select(c => c.OffsetMeters).ToArray();
        var predecessors = new int[waypointCount][];
        predecessors[0] = Enumerable.Repeat(-1, candidates[0].Count).ToArray();

        for (int w = 1; w < waypointCount; w++) {
            List<Candidate> previous = candidates[w - 1];
            List<Candidate> current = candidates[w];
            var nextCosts = new double[current.Count];
            predecessors[w] = new int[current.Count];

            // Candidates of one waypoint come in vertex order, so along-distances rise and the
            // previous list is swept once per waypoint instead of once per pair.
            int scanned = 0;
            double bestCost = double.PositiveInfinity;
            int bestIndex = -1;

            for (int n = 0; n < current.Count; n++) {
                // Strictly less: a predecessor at the same along-distance is not accepted, so two
                // waypoints never share one vertex and a duplicated stop fails here.
                while (scanned < previous.Count
                       && previous[scanned].AlongDistanceMeters < current[n].AlongDistanceMeters) {
                    if (costs[scanned] < bestCost) {
                        bestCost = costs[scanned];
                        bestIndex = scanned;
                    }
                    scanned++;
                }

                // While no predecessor qualifies, bestCost stays infinite and this candidate is
                // unreachable; bestIndex stays -1 for it.
                nextCosts[n] = bestCost + current[n].OffsetMeters;
                predecessors[w][n] = bestIndex;
            }

            // Only when every candidate is unreachable does the whole match fail; a few infinite
            // entries are tolerated and lose the final minimum.
            if (nextCosts.All(double.IsPositiveInfinity)) {
                result.IsComplete = false;
                result.Problems.Add(string.Format(CultureInfo.InvariantCulture,
                    "Wegpunkt {0} liegt auf der berechneten Linie VOR seinem Vorgaenger. Die Reihenfolge der Wegpunkte passt nicht zum berechneten Verlauf - typisch fuer zwei Wegpunkte an derselben Stelle oder fuer eine Route, die der Dienst anders gefuehrt hat als angefordert.",
                    w));
                return null;
            }

            costs = nextCosts;
        }

        // Ties keep the earliest candidate; with the last waypoint anchored, costs has exactly one
        // entry anyway.
        int best = 0;
        for (int i = 1; i < costs.Length; i++) {
            if (costs[i] < costs[best]) {
                best = i;
            }
        }

        var chosen = new Candidate[waypointCount];
        int index = best;
        // Walks predecessors backwards; reaching waypoint 0 yields -1, which is read only after
        // the loop ends.
        for (int w = waypointCount - 1; w >= 0; w--) {
            chosen[w] = candidates[w][index];
            index = predecessors[w][index];
        }

        return chosen.ToList();
    }

    // Sammelt je Annaeherung der Linie an den Wegpunkt den naechstgelegenen Fahrpunkt.
    private static List<Candidate> CollectCandidates(GeoPoint waypoint, IReadOnlyList<GeoPoint> polyline, double[] alongDistance, double maxOffsetMeters) {
        var found = new List<Candidate>();
        bool approaching = false;
        double nearest = double.PositiveInfinity;
        int nearestIndex = -1;

        for (int i = 0; i < polyline.Count; i++) {
            double distance = DistanceMeters(waypoint, polyline[i]);
            // Strict less-than ends an approach at the first vertex that is not closer; a run of
            // equally close vertices keeps the first one.
            if (distance <= maxOffsetMeters && distance < nearest) {
                nearest = distance;
                nearestIndex = i;
                approaching = true;
            }
            else {
                if (approaching) {
                    found.Add(new Candidate {
                        VertexIndex = nearestIndex,
                        AlongDistanceMeters = alongDistance[nearestIndex],
                        OffsetMeters = nearest
                    });
                    approaching = false;
                    nearestIndex = -1;
                }
                // Moving away inside the corridor starts no new approach until the distance falls again.
                nearest = distance <= maxOffsetMeters ? distance : double.PositiveInfinity;
            }
        }

        // An approach still open at the line's end would otherwise be lost.
        if (approaching && nearestIndex >= 0) {
            found.Add(new Candidate {
                VertexIndex = nearestIndex,
                AlongDistanceMeters = alongDistance[nearestIndex],
                OffsetMeters = nearest
            });
        }

        return found;
    }

    private static double[] BuildAlongDistances(IReadOnlyList<GeoPoint> polyline) {
        var along = new double[polyline.Count];
        for (int i = 1; i < polyline.Count; i++) {
            along[i] = along[i - 1] + DistanceMeters(polyline[i - 1], polyline[i]);
        }
        return along;
    }

    // Abstand in der ebenen Naeherung um die mittlere Breite.
    private static double DistanceMeters(GeoPoint a, GeoPoint b) {
        // Equirectangular approximation: longitude shrinks by cos(mean latitude), e.g. at 60° one
        // degree of longitude counts as about 55.6 km instead of 111.2 km. Poor across the
        // antimeridian or over long spans.
        double meanLatitude = (a.Latitude + b.Latitude) * 0.5 * Math.PI / 180.0;
        double deltaLatitude = (b.Latitude - a.Latitude) * Math.PI / 180.0;
        double deltaLongitude = (b.Longitude - a.Longitude) * Math.PI / 180.0 * Math.Cos(meanLatitude);
        return Math.Sqrt(deltaLatitude * deltaLatitude + deltaLongitude * deltaLongitude) * EarthRadiusMeters;
    }

    private sealed class Candidate {
        public int VertexIndex;

        public double AlongDistanceMeters;

        public double OffsetMeters;
    }
}
