namespace DorsaTia.Core.Maps
{
    /// <summary>
    /// Ein zusammenhängendes Stück der farbigen Untergrundleiste:
    /// derselbe Untergrund über eine durchgehende Folge von Punkten.
    /// Width ist die errechnete Zeichenbreite.
    /// </summary>
    public sealed class SurfaceBarAbschnitt
    {
        public SurfaceEnum Surface { get; init; }
        public int StartIndex { get; init; }
        public int EndIndex { get; init; }
        /// <summary>
        /// Both ends are included, so a section from 3 to 5 has 3 points.
        /// </summary>
        public int PointCount => EndIndex - StartIndex + 1;
        public double Width { get; set; }
    }

    public static class SurfaceBarSegmente
    {
        /// <summary>Gezeichnet wird erst ab mindestens zwei Punkten.</summary>
        public static bool HatDaten(IReadOnlyList<SurfacePoint> points) => points != null && points.Count > 1;

        /// <summary>
        /// Fasst aufeinanderfolgende Punkte mit gleichem Untergrund zu Abschnitten zusammen.
        /// </summary>
        public static List<SurfaceBarAbschnitt> Bilde(IReadOnlyList<SurfacePoint> points)
        {
            var abschnitte = new List<SurfaceBarAbschnitt>();
            if (!HatDaten(points)) return abschnitte;
            // Each pass starts a new section at the first point with a different surface, so
            // sections are adjacent and cover all points.
            for (int i = 0; i < points.Count;)
            {
                int ende = i + 1;
                while (ende < points.Count && points[ende].Surface == points[i].Surface) ende++;
                abschnitte.Add(new SurfaceBarAbschnitt { Surface = points[i].Surface, StartIndex = i, EndIndex = ende - 1, Width = 0 });
                i = ende;
            }
            return abschnitte;
        }

        /// <summary>
        /// Alle vorkommenden Untergründe, einmalig und nach Namen geordnet.
        /// </summary>
        public static List<SurfaceEnum> Legende(IReadOnlyList<SurfacePoint> points)
        {
            if (!HatDaten(points)) return new List<SurfaceEnum>();
            // Surfaces are sorted by ordinal comparison of the enum names, not by their numbers.
            return points.Select(p => p.Surface).Distinct().OrderBy(s => s.ToString(), StringComparer.Ordinal).ToList();
        }

        /// <summary>
        /// Setzt die Breite jedes Abschnitts aus seiner Punktzahl und dem Punktabstand der Gesamtbreite.
        /// </summary>
        public static void Breiten(List<SurfaceBarAbschnitt> abschnitte, int pointCount, double totalWidth)
        {
            if (abschnitte.Count == 0 || pointCount < 2 || totalWidth <= 0) return;
            // The width is split over pointCount points, as each section counts all its points.
            // Example: 2 sections of 5 points, with width 90, give 9 per point, so 45 + 45 = 90.
            double abstand = totalWidth / pointCount;
            foreach (var a in abschnitte) a.Width = a.PointCount * abstand;
        }

        /// <summary>Abschnitt und Punktindex an der Stelle x, oder null außerhalb aller Abschnitte.</summary>
        public static (SurfaceBarAbschnitt Abschnitt, int PointIndex)? Treffer(
            IReadOnlyList<SurfaceBarAbschnitt> abschnitte, double x)
        {
            double left = 0;
            foreach (var a in abschnitte)
            {
                double right = left + a.Width;
                // The right edge is excluded, so x exactly at the total width gives null, and so
                // do sections of width 0.
                if (x >= left && x < right)
                {
                    double t = x - left;
                    double percent = a.Width > 0 ? t / a.Width : 0;
                    // The index is truncated, so the EndIndex of a section is only reached at its
                    // right edge, which is excluded.
                    int index = a.StartIndex + (int)((a.EndIndex - a.StartIndex) * percent);
                    return (a, index);
                }
                left += a.Width;
            }
            return null;
        }
    }
}
