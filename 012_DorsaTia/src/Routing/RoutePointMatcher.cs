/*
 * Checks a routing service's result by matching each requested waypoint to a vertex of the
 * computed polyline. Match first builds cumulative distances along the line. It then collects, for
 * each waypoint, one candidate per stretch of the line that comes within maxOffsetMeters, and pins
 * the first and last waypoint to the line's end vertices. Finally it picks one candidate per
 * waypoint so that the picks move strictly forward along the line with the smallest summed offset.
 * Each failure marks the MatchResult incomplete and adds a German message to Problems, and Matches
 * is filled only on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace DorsaTia.Routing
{
    /// <summary>
    /// Prueft die Rueckgabe eines Routing-Dienstes auf Vollstaendigkeit.
    /// </summary>
    public static class RoutePointMatcher
    {
        /// <summary>
        /// Mean Earth radius in meters, used as the scale for the flat-earth distance in
        /// DistanceMeters.
        /// </summary>
        private const double EarthRadiusMeters = 6371000.0;

        /// <summary>
        /// Ordnet jedem Wegpunkt einen Stuetzpunkt der berechneten Linie zu.
        /// </summary>
        /// <param name="waypoints">Die Wegpunkte in der GEWUENSCHTEN Reihenfolge.</param>
        /// <param name="polyline">Die berechnete Linie: Latitude/Longitude bzw. Stuetzpunkt-Index.</param>
        /// <param name="maxOffsetMeters">Groesster Abstand, der noch als Deckung zaehlt.</param>
        public static MatchResult Match(IReadOnlyList<GeoPoint> waypoints, IReadOnlyList<GeoPoint> polyline, double maxOffsetMeters = 500.0)
        {
            // A new result starts with IsComplete true, and each failure path below sets it to
            // false.
            var result = new MatchResult();

            if (waypoints == null || waypoints.Count == 0)
            {
                result.IsComplete = false;
                result.Problems.Add("Es wurden keine Wegpunkte uebergeben.");
                return result;
            }

            if (polyline == null || polyline.Count < 2)
            {
                result.IsComplete = false;
                result.Problems.Add("Die berechnete Linie hat weniger als zwei Punkte.");
                return result;
            }

            double[] alongDistance = BuildAlongDistances(polyline);

            var candidates = new List<Candidate>[waypoints.Count];

            // Every waypoint is checked even after one has failed, so each uncovered waypoint gets
            // its own message.
            for (int i = 0; i < waypoints.Count; i++)
            {
                candidates[i] = CollectCandidates(waypoints[i], polyline, alongDistance, maxOffsetMeters);

                if (candidates[i].Count == 0)
                {
                    result.IsComplete = false;
                    result.Problems.Add(string.Format(CultureInfo.InvariantCulture,
                        "Wegpunkt {0} ({1:0.00000}/{2:0.00000}) " +
                        "liegt nirgends naeher als {3:0} m an der berechneten Linie. " +
                        "Entweder deckt die Karte ihn nicht ab, oder er gehoert nicht zu dieser Route.",
                        i, waypoints[i].Latitude, waypoints[i].Longitude, maxOffsetMeters));
                }
            }

            // Stops here so an empty candidate list never reaches the sequencing step, where an
            // empty list would pass the All check and be reported as an ordering problem.
            if (!result.IsComplete)
                return result;

            // Start- und Ziel-Wegpunkt muessen AN den Enden der Linie liegen.
            ForceAnchor(candidates[0], 0, alongDistance[0]);
            // Each end's list is replaced by a single candidate at the end vertex. With a single
            // waypoint both calls act on candidates[0] and the second one wins, so that waypoint
            // matches the last vertex.
            ForceAnchor(candidates[waypoints.Count - 1], polyline.Count - 1, alongDistance[polyline.Count - 1]);

            // chosen holds one candidate per waypoint in waypoint order, or is null after an
            // ordering problem has already been added to result.
            List<Candidate> chosen = ChooseMonotoneSequence(candidates, result, waypoints.Count);

            if (chosen == null)
                return result;

            foreach (Candidate c in chosen)
            {
                result.Matches.Add(new MatchedPoint
                {
                    VertexIndex = c.VertexIndex,
                    AlongDistanceMeters = c.AlongDistanceMeters,
                    OffsetMeters = c.OffsetMeters
                });
            }
            return result;
        }

        /// <summary>
        /// Replaces every candidate of an end waypoint with one candidate at the given vertex. The
        /// offset is reused if a run minimum already sat on that vertex; otherwise it is recorded
        /// as 0.0 rather than measured, so the anchor adds nothing to the summed cost.
        /// </summary>
        private static void ForceAnchor(List<Candidate> candidates, int vertexIndex, double alongDistanceMeters)
        {
            // Am Anfang/Ende der Linie liegt der Wegpunkt zwingend.
            Candidate existing = candidates.FirstOrDefault(c => c.VertexIndex == vertexIndex);
            candidates.Clear();
            candidates.Add(new Candidate
            {
                VertexIndex = vertexIndex,
                AlongDistanceMeters = alongDistanceMeters,
                OffsetMeters = existing != null ? existing.OffsetMeters : 0.0
            });
        }

        /// <summary>
        /// Waehlt je Wegpunkt einen Kandidaten so, dass die Ergebnisfolge entlang der Linie
        /// nicht rueckwaerts laeuft (dynamische Programmierung ueber den Versatzummen).
        /// </summary>
        private static List<Candidate> ChooseMonotoneSequence(List<Candidate>[] candidates, MatchResult result, int waypointCount)
        {
            // cost[k] is the smallest summed offset of any valid chain ending at candidate k of
            // the current waypoint. backlink records which previous candidate that chain came
            // through, with -1 meaning none.
            double[] cost = candidates[0].Select(c => c.OffsetMeters).ToArray();
            int[][] backlink = new int[waypointCount][];
            backlink[0] = Enumerable.Repeat(-1, candidates[0].Count).ToArray();

            for (int i = 1; i < waypointCount; i++)
            {
                List<Candidate> previous = candidates[i - 1];
                List<Candidate> current = candidates[i];

                double[] newCost = new double[current.Count];
                backlink[i] = new int[current.Count];

                // p, best and bestIndex carry over from one k to the next. This works because both
                // lists are sorted by ascending along-distance: CollectCandidates emits in vertex
                // order and anchors hold one entry. So the predecessors before current[k] include
                // those before current[k-1], and one forward pass is enough.
                int p = 0;
                double best = double.PositiveInfinity;
                int bestIndex = -1;

                for (int k = 0; k < current.Count; k++)
                {
                    // alle Vorgaenger einbeziehen, die vor diesem Wegpunkt liegen
                    while (p < previous.Count && previous[p].AlongDistanceMeters < current[k].AlongDistanceMeters)
                    {
                        // The loop condition compares strictly, so a predecessor at the same
                        // along-distance cannot come first, and two waypoints on the same vertex
                        // fail. An infinite cost never beats an infinite best, so bestIndex stays
                        // -1 until a reachable predecessor appears.
                        if (cost[p] < best)
                        {
                            best = cost[p];
                            bestIndex = p;
                        }
                        p++;
                    }

                    // Example: previous candidates sit at 100 m (cost 30) and 900 m (cost 5),
                    // current candidates at 500 m (offset 10) and 1200 m (offset 20). For k = 0
                    // only the first predecessor qualifies, giving 40 via index 0; for k = 1 the
                    // second also qualifies, giving 5 + 20 = 25 via index 1.
                    newCost[k] = best + current[k].OffsetMeters;
                    backlink[i][k] = bestIndex;
                }

                if (newCost.All(double.IsPositiveInfinity))
                {
                    result.IsComplete = false;
                    result.Problems.Add(string.Format(CultureInfo.InvariantCulture,
                        "Wegpunkt {0} liegt auf der berechneten Linie VOR seinem Vorgaenger. " +
                        "Die Reihenfolge der Wegpunkte passt nicht zum berechneten Verlauf - " +
                        "typisch fuer zwei Wegpunkte an derselben Stelle " +
                        "oder fuer eine Route, die der Dienst anders gefuehrt hat als angefordert.", i));
                    return null;
                }

                cost = newCost;
            }

            // besten Endpunkt bestimmen und rueckwaerts die Kette lesen
            int argMin = 0;
            // When called from Match, the last list holds only the anchor, so cost has one entry
            // and argMin stays 0.
            for (int i = 1; i < cost.Length; i++)
            {
                if (cost[i] < cost[argMin])
                    argMin = i;
            }

            var chosen = new Candidate[waypointCount];
            int index = argMin;
            // Walks back from the last waypoint. A chain with finite cost has no -1 backlink
            // except at waypoint 0, and there the loop ends before that value is used.
            for (int i = waypointCount - 1; i >= 0; i--)
            {
                chosen[i] = candidates[i][index];
                index = backlink[i][index];
            }

            return chosen.ToList();
        }

        /// <summary>
        /// Returns the closest vertex of each in-range stretch of the line around the waypoint, in
        /// ascending vertex order.
        /// </summary>
        private static List<Candidate> CollectCandidates(GeoPoint waypoint, IReadOnlyList<GeoPoint> polyline, double[] alongDistance, double maxOffsetMeters)
        {
            var result = new List<Candidate>();

            // ein zusammenhaengender Bereich von besuchten Stuetzpunkten kann mehrfach vorkommen
            // (Hin- und Rueckfahrt); jeder Bereich wird gesondert aufgenommen
            bool inRun = false;
            double best = double.PositiveInfinity;
            int bestIndex = -1;

            for (int i = 0; i < polyline.Count; i++)
            {
                double offset = DistanceMeters(waypoint, polyline[i]);

                // Example with maxOffsetMeters 500 and offsets 400, 200, 300, 250, 600. Vertex 0
                // opens a run and vertex 1 lowers it to 200. Vertex 2 rises, so vertex 1 is
                // emitted. Vertex 3 starts a new run at 250, and vertex 4 is out of range, so
                // vertex 3 is emitted.
                if (offset <= maxOffsetMeters)
                {
                    if (offset < best)
                    {
                        best = offset;
                        bestIndex = i;
                        inRun = true;
                    }
                    else
                    {
                        // Abstand waechst wieder - naechsten Punkt als Vorkommen aufnehmen
                        if (inRun)
                            result.Add(new Candidate { VertexIndex = bestIndex, AlongDistanceMeters = alongDistance[bestIndex], OffsetMeters = best });
                        // After an emit, best holds the rising offset, so a later drop below it
                        // starts a new run while further rises emit nothing. An offset equal to
                        // best counts as rising.
                        inRun = false;
                        best = offset;
                        bestIndex = -1;
                    }
                }
                else
                {
                    if (inRun)
                        result.Add(new Candidate { VertexIndex = bestIndex, AlongDistanceMeters = alongDistance[bestIndex], OffsetMeters = best });
                    inRun = false;
                    // Leaving the range resets best to infinity, so the next in-range vertex
                    // always opens a run.
                    best = double.PositiveInfinity;
                    bestIndex = -1;
                }
            }

            // Emits a run that is still open at the last vertex.
            if (inRun && bestIndex >= 0)
            {
                result.Add(new Candidate { VertexIndex = bestIndex, AlongDistanceMeters = alongDistance[bestIndex], OffsetMeters = best });
            }

            return result;
        }

        /// <summary>
        /// Cumulative distance from vertex 0 to each vertex, where index 0 keeps the array default
        /// of 0. For example, segments of 100 m and 250 m give [0, 100, 350].
        /// </summary>
        private static double[] BuildAlongDistances(IReadOnlyList<GeoPoint> polyline)
        {
            double[] result = new double[polyline.Count];
            for (int i = 1; i < polyline.Count; i++)
            {
                result[i] = result[i - 1] + DistanceMeters(polyline[i - 1], polyline[i]);
            }
            return result;
        }

        /// <summary>
        /// Flat-earth (equirectangular) approximation: the longitude difference is scaled by the
        /// cosine of the mean latitude, then combined with the latitude difference by Pythagoras,
        /// which suits short distances. A latitude step of 0.001 degrees gives 0.001 × π/180 ×
        /// 6371000 ≈ 111.2 m.
        /// </summary>
        private static double DistanceMeters(GeoPoint a, GeoPoint b)
        {
            double meanLatitude = (a.Latitude + b.Latitude) * 0.5 * Math.PI / 180.0;
            double dLatitude = (b.Latitude - a.Latitude) * Math.PI / 180.0;
            double dLongitude = (b.Longitude - a.Longitude) * Math.PI / 180.0 * Math.Cos(meanLatitude);

            return Math.Sqrt(dLatitude * dLatitude + dLongitude * dLongitude) * EarthRadiusMeters;
        }

        /// <summary>
        /// Immutable coordinate pair in degrees, as DistanceMeters converts with π/180.
        /// </summary>
        public struct GeoPoint
        {
            public GeoPoint(double latitude, double longitude)
            {
                Latitude = latitude;
                Longitude = longitude;
            }

            public double Latitude { get; }
            public double Longitude { get; }
        }

        /// <summary>
        /// One waypoint's match: the chosen vertex, its distance along the line from vertex 0, and
        /// its distance from the waypoint (0 for an anchor whose offset was not measured).
        /// </summary>
        public sealed class MatchedPoint
        {
            public int VertexIndex { get; internal set; }
            public double AlongDistanceMeters { get; internal set; }
            public double OffsetMeters { get; internal set; }
        }

        public sealed class MatchResult
        {
            public List<MatchedPoint> Matches { get; } = new List<MatchedPoint>();
            /// <summary>
            /// Starts true, and within this class it is only ever set to false.
            /// </summary>
            public bool IsComplete { get; internal set; } = true;
            public List<string> Problems { get; } = new List<string>();
        }

        /// <summary>
        /// Mutable working record used only inside the matcher while candidates are collected and
        /// sequenced.
        /// </summary>
        private sealed class Candidate
        {
            public int VertexIndex;
            public double AlongDistanceMeters;
            public double OffsetMeters;
        }
    }
}
