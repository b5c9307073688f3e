using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using DorsaTia.Core.OfflineMaps;

namespace DorsaTia.Offline
{
    /// <summary>
    /// Auswahl der Quick-Toggle-Karten fuer den Bildschirm-Ausschnitt. Reine Geometrie-Logik ohne
    /// UI, daher ohne Emulator testbar: zuerst die Regionen unter dem Mittelpunkt der Sichtflaeche,
    /// danach die uebrigen, die den Ausschnitt beruehren. Laengen laufen im Kreis von West nach Ost;
    /// ein Fenster darf die Datumsgrenze ueberqueren (West &gt; Ost).
    /// </summary>
    public static class OfflineQuickToggle
    {
        /// <summary>
        /// Sanitized view. West and East lie in -180..180, South &lt;= North within -90..90, and
        /// the center is always a point inside the window.
        /// </summary>
        private struct ViewWindow
        {
            public double West;
            public double East;
            public double South;
            public double North;
            public double CenterLon;
            public double CenterLat;

            /// <summary>Fenster ohne gueltige Laengen oder mit (annaehernd) 360 Grad Breite:
            /// es deckt die ganze Welt ab.</summary>
            public bool WholeWorld;
        }

        // ------------------------------------------------ West/Ost als Kreis

        public static double NormalizeLon(double lon)
        {
            if (double.IsNaN(lon) || double.IsInfinity(lon)) return 0.0;
            // C# % keeps the sign of the dividend, so a negative remainder is shifted up by 360.
            // Example: -190 gives -10, then 350, then 170; 190 gives 10, then -170.
            double n = (lon + 180.0) % 360.0;
            if (n < 0.0) n += 360.0;
            return n - 180.0;
        }

        /// <summary>Breite eines Fensters von West nach Ost (0 .. 360).</summary>
        private static double LonSpan(double west, double east)
        {
            // A window crossing the dateline has West > East. Example: West 170, East -170 gives
            // -340 + 360 = 20 degrees.
            double s = east - west;
            if (s < 0.0) s += 360.0;
            return s;
        }

        /// <summary>Kuerzester Winkel zwischen zwei Laengen, -180 .. 180.</summary>
        private static double LonDelta(double a, double b)
        {
            double d = NormalizeLon(a) - NormalizeLon(b);
            // Example: a = 170, b = -170 gives 340, then -20, the short way across the dateline.
            if (d > 180.0) d -= 360.0;
            else if (d < -180.0) d += 360.0;
            return d;
        }

        private static bool LonInside(ViewWindow v, double lon)
        {
            if (v.WholeWorld) return true;
            // Compares how far east of West the point lies with the window width, so a window
            // across the dateline needs no special case.
            return LonSpan(v.West, NormalizeLon(lon)) <= LonSpan(v.West, v.East);
        }

        /// <summary>Beruehrt das Fenster den Laengenbereich der Region?</summary>
        private static bool LonOverlaps(ViewWindow v, RegionBounds b)
        {
            if (v.WholeWorld) return true;
            double span = b.MaxLon - b.MinLon;
            if (span >= 360.0) return true;
            double viewSpan = LonSpan(v.West, v.East);
            // This is the eastward distance from the view's West edge to the region's west edge.
            // If it falls within the view span, the region starts inside the window.
            double rel = LonSpan(v.West, NormalizeLon(b.MinLon));
            if (rel <= viewSpan) return true;
            // Otherwise the region starts east of the window and can only touch it by wrapping
            // round to West. Example: view 10..20, region MinLon 0 with span 15 gives rel 350; 350
            // + 15 = 365 >= 360, so they overlap.
            return rel + span >= 360.0;
        }

        /// <summary>Liegt der Punkt in der Region?</summary>
        private static bool ContainsPoint(RegionBounds b, double lon, double lat)
        {
            if (lat < b.MinLat || lat > b.MaxLat) return false;
            double span = b.MaxLon - b.MinLon;
            if (span >= 360.0) return true;
            // The point is inside if its eastward distance from the region's west edge does not
            // exceed the region width.
            return LonSpan(NormalizeLon(b.MinLon), NormalizeLon(lon)) <= span;
        }

        private static ViewWindow Sanitize(double minLon, double minLat, double maxLon, double maxLat,
            double centerLon, double centerLat)
        {
            var v = new ViewWindow();

            // Min and Max accept swapped arguments.
            double south = Math.Min(minLat, maxLat);
            double north = Math.Max(minLat, maxLat);
            if (double.IsNaN(south) || double.IsNaN(north)
                || double.IsInfinity(south) || double.IsInfinity(north) || north <= south)
            {
                // Unusable or empty latitudes fall back to the full range from pole to pole.
                south = -90.0;
                north = 90.0;
            }
            v.South = Math.Max(-90.0, south);
            v.North = Math.Min(90.0, north);

            if (double.IsNaN(minLon) || double.IsNaN(maxLon) || double.IsInfinity(minLon) || double.IsInfinity(maxLon))
            {
                v.WholeWorld = true;
            }
            else
            {
                double span = maxLon - minLon;
                if (span < 0) span += 360.0;
                // Ganzwelt ab (annaehernd) 360 Grad Breite; <= 0 faengt gleiche West- und Ostlaenge ab.
                v.WholeWorld = span >= 359.5 || span <= 0.0;
                if (!v.WholeWorld)
                {
                    // Normalized only here. A whole-world window is forced to -180..180 below.
                    v.West = NormalizeLon(minLon);
                    v.East = NormalizeLon(maxLon);
                }
            }
            if (v.WholeWorld)
            {
                v.West = -180.0;
                v.East = 180.0;
            }

            double lat = centerLat;
            // A center outside the latitude band falls back to the middle of the band.
            if (double.IsNaN(lat) || double.IsInfinity(lat) || lat < v.South || lat > v.North)
                lat = (v.South + v.North) / 2.0;
            v.CenterLat = lat;

            // Midpoint reached by going east from West. Example: West 170, East -170, span 20: 180
            // normalizes to -180.
            double mid = NormalizeLon(v.West + LonSpan(v.West, v.East) / 2.0);
            double lon = NormalizeLon(centerLon);
            // The requested center is kept only when it lies inside the window and within 90
            // degrees of the midpoint; otherwise the midpoint is used.
            bool usable = !double.IsNaN(centerLon) && !double.IsInfinity(centerLon)
                          && LonInside(v, lon) && Math.Abs(LonDelta(lon, mid)) <= 90.0;
            v.CenterLon = usable ? lon : mid;

            return v;
        }

        // --------------------------------------------------------- Auswahl der Karten

        /// <summary>
        /// Verfuegbare Regionen, die den Punkt enthalten: kleinste Flaeche zuerst, gleiche Flaeche
        /// nach Namen (ordinal) sortiert.
        /// </summary>
        public static IReadOnlyList<string> RegionsInFocus(IEnumerable<KeyValuePair<string, RegionBounds>> regions,
            double lon, double lat, Func<string, bool> isAvailable)
        {
            var hits = new List<KeyValuePair<string, double>>();
            foreach (var kv in regions)
            {
                // isAvailable is called only for regions that contain the point.
                if (ContainsPoint(kv.Value, lon, lat) && isAvailable(kv.Key))
                    hits.Add(new KeyValuePair<string, double>(kv.Key, kv.Value.Area));
            }
            return hits.OrderBy(h => h.Value).ThenBy(h => h.Key, StringComparer.Ordinal)
                .Select(h => h.Key).ToList();
        }

        /// <summary>
        /// Karten der Quick-Toggle-Tabelle fuer die Sichtflaeche: zuerst die Karten im
        /// Kartenmittelpunkt, dann die uebrigen Karten, die den Ausschnitt beruehren - je naeher
        /// ihr Mittelpunkt am Kartenmittelpunkt liegt, desto weiter vorn, bei Gleichstand nach Namen.
        /// </summary>
        public static IReadOnlyList<string> RegionsForView(IEnumerable<KeyValuePair<string, RegionBounds>> regions,
            double minLon, double minLat, double maxLon, double maxLat, double centerLon, double centerLat,
            Func<string, bool> isAvailable)
        {
            // Materialized once because the sequence is enumerated twice: by RegionsInFocus and by
            // the query below.
            var all = regions as IList<KeyValuePair<string, RegionBounds>> ?? regions.ToList();
            var view = Sanitize(minLon, minLat, maxLon, maxLat, centerLon, centerLat);

            var primary = RegionsInFocus(all, view.CenterLon, view.CenterLat, isAvailable);
            // Regions in focus already head the list; the set keeps them out of the rest, so each
            // id appears once.
            var primarySet = new HashSet<string>(primary, StringComparer.Ordinal);

            IEnumerable<string> rest = all.Where(kv => !primarySet.Contains(kv.Key))
                .Where(kv => kv.Value.MinLat <= view.North && kv.Value.MaxLat >= view.South)
                .Where(kv => LonOverlaps(view, kv.Value))
                .Where(kv => isAvailable(kv.Key))
                .OrderBy(kv =>
                {
                    // Plain squared degree distance with the longitude difference wrapped. It is
                    // not scaled by latitude and is used only for ordering.
                    double dLon = LonDelta(kv.Value.CenterLon, view.CenterLon);
                    double dLat = kv.Value.CenterLat - view.CenterLat;
                    return dLon * dLon + dLat * dLat;
                })
                .ThenBy(kv => kv.Key, StringComparer.Ordinal)
                .Select(kv => kv.Key);

            return primary.Concat(rest).ToList();
        }

        /// <summary>
        /// Karten der Auswahlliste: erst die installierten Karten des Ausschnitts, danach die nicht
        /// installierten, die <paramref name="isOfferable"/> zum Herunterladen anbietet (null: alle).
        /// Pseudo-Regionen (<see cref="DisplayMapCatalog.IsPseudoRegion"/>) fallen weg. Die
        /// Reihenfolge aus <see cref="RegionsForView"/> bleibt je Gruppe erhalten.
        /// </summary>
        public static IReadOnlyList<string> RegionsForViewWithDownloadable(
            IEnumerable<KeyValuePair<string, RegionBounds>> regions,
            double minLon, double minLat, double maxLon, double maxLat, double centerLon, double centerLat,
            Func<string, bool> isInstalled, Func<string, bool> isOfferable)
        {
            var all = regions as IList<KeyValuePair<string, RegionBounds>> ?? regions.ToList();
            // Both passes use the same view, so both lists follow the same ordering. installedSet
            // keeps installed maps out of the second list.
            IReadOnlyList<string> installed = RegionsForView(all, minLon, minLat, maxLon, maxLat,
                centerLon, centerLat, id => !DisplayMapCatalog.IsPseudoRegion(id) && isInstalled(id));
            var installedSet = new HashSet<string>(installed, StringComparer.Ordinal);
            IReadOnlyList<string> downloadable = RegionsForView(all, minLon, minLat, maxLon, maxLat,
                centerLon, centerLat, id => !DisplayMapCatalog.IsPseudoRegion(id)
                    && !installedSet.Contains(id) && (isOfferable == null || isOfferable(id)));
            return installed.Concat(downloadable).ToList();
        }

        /// <summary>
        /// Auswahl in der Liste: die bisherige Auswahl, sofern sie noch enthalten ist, sonst die
        /// aktive Karte, sonst die erste Karte der Liste; eine leere Liste ergibt null.
        /// </summary>
        public static string ResolveSelection(IReadOnlyList<string> focus, string activeId,
            string currentSelection)
        {
            if (focus == null || focus.Count == 0) return null;
            // Ordinal matching, the same as the sets and sort order above.
            if (currentSelection != null && focus.Contains(currentSelection, StringComparer.Ordinal))
                return currentSelection;
            if (activeId != null && focus.Contains(activeId, StringComparer.Ordinal)) return activeId;
            return focus[0];
        }
    }
}
