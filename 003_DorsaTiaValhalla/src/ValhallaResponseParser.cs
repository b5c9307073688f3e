/*
 * Reads Valhalla route responses into ValhallaRouteResult objects, and encodes and decodes the
 * six-digit polyline format used for shapes. Parse and ParseAll both go through ParseTrip, which
 * joins the shapes of all legs into one point list. ParseTrip maps each maneuver onto that list
 * and takes distance and time from the trip summary. Parse returns a single route, optionally the
 * alternate with the highest WindingnessScore, while ParseAll returns the primary route followed
 * by every readable alternate. Null or an empty list marks a response without a usable trip.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;

namespace DorsaTia.Valhalla
{
    public static class ValhallaResponseParser
    {
        /// <summary>
        /// Returns null when the root has no trip or the trip has no usable legs. Invalid JSON
        /// makes JsonDocument.Parse throw rather than return null.
        /// </summary>
        public static ValhallaRouteResult Parse(string json, bool pickCurviest = false, Action<string>? log = null)
        {
            using var doc = JsonDocument.Parse(json);
            if (!doc.RootElement.TryGetProperty("trip", out var trip))
                return null;
            var primary = ParseTrip(trip);
            if (primary == null)
                return null;

            // Without curviest selection, or without an alternates array, the primary route is
            // returned unchanged.
            if (!pickCurviest || !doc.RootElement.TryGetProperty("alternates", out var alts)
                || alts.ValueKind != JsonValueKind.Array)
                return primary;

            var best = primary;
            // The primary route starts as best, and only a strictly higher score replaces it, so a
            // tie keeps the earlier route. Example: scores 120, 180, 180 pick the first alternate,
            // and the log shows 120 vs 180 vs 180.
            double bestW = WindingnessScore(primary.Points);
            string scoreList = bestW.ToString("F0", System.Globalization.CultureInfo.InvariantCulture);
            foreach (var alt in alts.EnumerateArray())
            {
                if (!alt.TryGetProperty("trip", out var altTrip)) continue;
                var r = ParseTrip(altTrip);
                if (r == null) continue;
                double w = WindingnessScore(r.Points);
                scoreList += " vs " + w.ToString("F0", System.Globalization.CultureInfo.InvariantCulture);
                if (w > bestW)
                {
                    best = r;
                    bestW = w;
                }
            }
            log?.Invoke($"Valhalla kurvig: Scores {scoreList} °/km → gewählt {bestW:F0} ({best.DistanceMeters:F0} m)");
            return best;
        }

        /// <summary>
        /// Never returns null. A missing or unreadable primary trip gives an empty list, and
        /// unreadable alternates are skipped, so the order is the primary route followed by the
        /// alternates as they appear.
        /// </summary>
        public static List<ValhallaRouteResult> ParseAll(string json)
        {
            var list = new List<ValhallaRouteResult>();
            using var doc = JsonDocument.Parse(json);
            if (!doc.RootElement.TryGetProperty("trip", out var trip))
                return list;
            var primary = ParseTrip(trip);
            if (primary == null)
                return list;
            list.Add(primary);
            if (doc.RootElement.TryGetProperty("alternates", out var alts)
                && alts.ValueKind == JsonValueKind.Array)
            {
                foreach (var alt in alts.EnumerateArray())
                {
                    if (!alt.TryGetProperty("trip", out var altTrip)) continue;
                    var r = ParseTrip(altTrip);
                    if (r != null) list.Add(r);
                }
            }
            return list;
        }

        /// <summary>Kurvigkeit der Polyline in °/km.</summary>
        public static double WindingnessScore(IReadOnlyList<ValhallaGeoPoint> pts)
        {
            if (pts.Count < 3) return 0;
            double totalTurn = 0, totalDist = 0;
            double? prevBearing = null;
            var prev = pts[0];
            for (int i = 1; i < pts.Count; i++)
            {
                double d = HaversineMeters(prev.Lat, prev.Lon, pts[i].Lat, pts[i].Lon);
                // Steps under 10 m are skipped without moving prev, so closely spaced points merge
                // into one segment measured from the last kept point.
                if (d < 10) continue;
                // Heading in degrees from north, using a flat approximation: the longitude step is
                // scaled by the cosine of the mean latitude, and Atan2 gives a value between -180
                // and 180.
                double bearing = Math.Atan2(
                    (pts[i].Lon - prev.Lon) * Math.Cos((pts[i].Lat + prev.Lat) * Math.PI / 360),
                    pts[i].Lat - prev.Lat) * 180 / Math.PI;
                if (prevBearing != null)
                {
                    double turn = Math.Abs(bearing - prevBearing.Value);
                    // Takes the shorter way round: headings 170 and -170 differ by 340, which
                    // counts as a 20 degree turn.
                    if (turn > 180) turn = 360 - turn;
                    totalTurn += turn;
                }
                prevBearing = bearing;
                totalDist += d;
                prev = pts[i];
            }
            if (totalDist < 500) return 0;
            return totalTurn / (totalDist / 1000.0);
        }

        /// <summary>
        /// Great-circle distance on a sphere with a radius of 6,371,000 m.
        /// </summary>
        private static double HaversineMeters(double lat1, double lon1, double lat2, double lon2)
        {
            double rlat1 = lat1 * Math.PI / 180, rlat2 = lat2 * Math.PI / 180;
            double dlat = (lat2 - lat1) * Math.PI / 180, dlon = (lon2 - lon1) * Math.PI / 180;
            double a = Math.Sin(dlat / 2) * Math.Sin(dlat / 2) +
                       Math.Cos(rlat1) * Math.Cos(rlat2) * Math.Sin(dlon / 2) * Math.Sin(dlon / 2);
            return 6371000 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        private static ValhallaRouteResult ParseTrip(JsonElement trip)
        {
            // A trip without legs yields null. A leg without a shape is skipped together with its
            // maneuvers.
            if (!trip.TryGetProperty("legs", out var legs) || legs.GetArrayLength() == 0)
                return null;

            var points = new List<ValhallaGeoPoint>();
            var maneuvers = new List<ValhallaManeuver>();

            foreach (var leg in legs.EnumerateArray())
            {
                if (!leg.TryGetProperty("shape", out var shapeEl)) continue;
                var shape = shapeEl.GetString();
                var legPts = DecodePolyline6(shape);
                if (legPts.Count == 0) continue;

                int offset = points.Count;
                // When a leg starts within 1e-7 degrees of the previous end point, that first
                // point is dropped so the joint appears only once.
                int first = points.Count > 0 && Near(points[points.Count - 1], legPts[0]) ? 1 : 0;
                for (int i = first; i < legPts.Count; i++) points.Add(legPts[i]);
                // Maps leg-local shape indices into the joined list. If leg one has 10 points and
                // leg two repeats its last one, offset is 10, first is 1 and indexOffset is 9. Leg
                // index 0 then lands on the shared point 9, and index 5 lands on 14.
                int indexOffset = offset - first;

                if (leg.TryGetProperty("maneuvers", out var mans))
                {
                    foreach (var m in mans.EnumerateArray())
                    {
                        string instruction = m.TryGetProperty("instruction", out var ins)
                            ? ins.GetString() ?? "" : "";
                        // Missing fields default to empty text, type 0, index 0, length 0 and time
                        // 0, and type is read only when it is a JSON number.
                        int type = m.TryGetProperty("type", out var t) && t.ValueKind == JsonValueKind.Number
                            ? t.GetInt32() : 0;
                        int beginIndex = m.TryGetProperty("begin_shape_index", out var bi) ? bi.GetInt32() : 0;
                        // Length is in kilometers because the request builder asks for kilometer
                        // units; it is converted to meters below.
                        double lengthKm = m.TryGetProperty("length", out var l) ? l.GetDouble() : 0;
                        double durationSec = m.TryGetProperty("time", out var d) ? d.GetDouble() : 0;

                        // The index is clamped to the points gathered so far, so an out-of-range
                        // begin_shape_index pins the maneuver to the nearest end instead of
                        // throwing.
                        int idx = Clamp(beginIndex + indexOffset, 0, Math.Max(0, points.Count - 1));
                        if (points.Count == 0) continue;
                        var loc = points[idx];
                        maneuvers.Add(new ValhallaManeuver
                        {
                            Location = loc,
                            Instruction = instruction,
                            Type = type,
                            DistanceMeters = lengthKm * 1000,
                            Duration = TimeSpan.FromSeconds(Math.Max(0, durationSec)),
                            Offset = idx
                        });
                    }
                }
            }

            if (points.Count == 0) return null;

            // The summed polyline length is only a fallback: the summary length in km replaces it
            // when present. Time stays 0 when there is no summary.
            double totalMeters = PolylineLengthMeters(points);
            double totalSec = 0;
            if (trip.TryGetProperty("summary", out var summary))
            {
                if (summary.TryGetProperty("length", out var len))
                    totalMeters = len.GetDouble() * 1000;
                if (summary.TryGetProperty("time", out var tm))
                    totalSec = tm.GetDouble();
            }

            var result = new ValhallaRouteResult
            {
                Points = points,
                DistanceMeters = totalMeters,
                Duration = TimeSpan.FromSeconds(totalSec),
                Maneuvers = maneuvers
            };
            return result;
        }

        /// <summary>
        /// 1e-7 degrees is below the 1e-6 step of polyline6, so only points that decode to the same
        /// value match.
        /// </summary>
        private static bool Near(ValhallaGeoPoint a, ValhallaGeoPoint b)
            => Math.Abs(a.Lat - b.Lat) < 1e-7 && Math.Abs(a.Lon - b.Lon) < 1e-7;

        /// <summary>
        /// Applies the same spherical formula as HaversineMeters to each consecutive pair and sums
        /// the results.
        /// </summary>
        private static double PolylineLengthMeters(List<ValhallaGeoPoint> pts)
        {
            if (pts.Count < 2) return 0;
            double sum = 0;
            for (int i = 1; i < pts.Count; i++)
            {
                double lat1 = pts[i - 1].Lat * Math.PI / 180;
                double lat2 = pts[i].Lat * Math.PI / 180;
                double dLat = (pts[i].Lat - pts[i - 1].Lat) * Math.PI / 180;
                double dLon = (pts[i].Lon - pts[i - 1].Lon) * Math.PI / 180;
                double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                           Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
                sum += 6371000 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            }
            return sum;
        }

        private static int Clamp(int v, int min, int max) => v < min ? min : (v > max ? max : v);

        /// <summary>
        /// Decodes polyline data at 1e6 precision. Each coordinate is a delta from the previous
        /// point, stored as 5-bit groups offset by 63; 0x20 marks that another group follows, and
        /// the lowest bit carries the sign. Null or empty input gives no points.
        /// </summary>
        public static List<ValhallaGeoPoint> DecodePolyline6(string encoded)
        {
            var points = new List<ValhallaGeoPoint>();
            if (string.IsNullOrEmpty(encoded)) return points;

            int index = 0, lat = 0, lon = 0, len = encoded.Length;
            while (index < len)
            {
                int shift = 0, result = 0, b;
                do
                {
                    b = encoded[index++] - 63;
                    result |= (b & 0x1F) << shift;
                    shift += 5;
                } while (b >= 0x20 && index < len);
                // Undoes the sign folding, where an odd value is negative: the character @ (value
                // 1) decodes to -1 and A (value 2) decodes to 1.
                int dlat = ((result & 1) != 0) ? ~(result >> 1) : (result >> 1);
                lat += dlat;

                shift = 0;
                result = 0;
                do
                {
                    b = encoded[index++] - 63;
                    result |= (b & 0x1F) << shift;
                    shift += 5;
                } while (b >= 0x20 && index < len);
                int dlon = ((result & 1) != 0) ? ~(result >> 1) : (result >> 1);
                lon += dlon;

                points.Add(new ValhallaGeoPoint(lat / 1e6, lon / 1e6));
            }
            return points;
        }

        /// <summary>Polyline6 (Valhalla-Variante) encoden.</summary>
        public static string EncodePolyline6(IReadOnlyList<ValhallaGeoPoint> pts)
        {
            var sb = new StringBuilder(pts.Count * 6);
            long prevLat = 0, prevLon = 0;
            foreach (var p in pts)
            {
                // Rounds to whole millionths of a degree before taking deltas, so rounding errors
                // do not build up along the line.
                long lat = (long)Math.Round(p.Lat * 1e6);
                long lon = (long)Math.Round(p.Lon * 1e6);
                EncodeValue(sb, lat - prevLat);
                EncodeValue(sb, lon - prevLon);
                prevLat = lat;
                prevLon = lon;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Folds the sign into the lowest bit, then writes 5-bit groups lowest first, each plus 63
        /// and each except the last marked with 0x20. Example: -1 becomes 1 and is written as @,
        /// while 16 becomes 32 and is written as _ followed by @.
        /// </summary>
        private static void EncodeValue(StringBuilder s, long v)
        {
            v = v < 0 ? ~(v << 1) : (v << 1);
            while (v >= 0x20)
            {
                s.Append((char)((0x20 | (v & 0x1F)) + 63));
                v >>= 5;
            }
            s.Append((char)(v + 63));
        }
    }
}
