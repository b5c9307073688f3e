/*
 * Finds the nearest Street View covered pixel within a radius of a coordinate, working in Web
 * Mercator world pixels at a fixed zoom. WeltPixel and AusWeltPixel convert between coordinates
 * and world pixels, MeterProPixel turns the radius into pixels, and BenoetigteKacheln lists at
 * most a 3×3 block of tiles around the centre tile. NaechsterAbdeckungsPunkt asks the caller's
 * callback for each tile's alpha channel, keeps the closest pixel inside the circle whose alpha
 * exceeds StreetViewAbdeckung.TrefferAlphaSchwelle, and converts it back to a coordinate and
 * metres.
 */
using System;
using System.Collections.Generic;

namespace DorsaTia.Core.Maps
{
    /// <summary>
    /// Nächster Punkt mit Abdeckung und seine Entfernung zur Suchmitte in Metern.
    /// </summary>
    public sealed record AbdeckungsTreffer(double Breite, double Laenge, double EntfernungMeter);

    /// <summary>
    /// Sucht den nächsten Punkt mit Street-View-Abdeckung im Umkreis einer Stelle.
    /// </summary>
    public static class StreetViewUmkreis
    {
        /// <summary>
        /// Standard-Suchradius in Metern.
        /// </summary>
        public const double SuchRadiusMeter = 1000.0;

        /// <summary>
        /// Zoomstufe, auf der gesucht wird.
        /// </summary>
        public const int SuchZoomStufe = 14;

        /// <summary>
        /// Höchstzahl der Kacheln je Achse rund um die Mittelkachel.
        /// </summary>
        public const int HoechstKachelnJeAchse = 3;

        /// <summary>
        /// Bodenauflösung in Metern je Pixel auf der gegebenen Breite.
        /// </summary>
        public static double MeterProPixel(double breite, int zoomStufe) =>
            156543.03392804097 * Math.Cos(breite * Math.PI / 180.0) / Math.Pow(2, zoomStufe);

        /// <summary>
        /// Weltpixel einer Koordinate.
        /// </summary>
        public static (double X, double Y) WeltPixel(double breite, double laenge, int zoomStufe)
        {
            // Tiles are 256 pixels wide, so the world is 256·2^zoom pixels across. At zoom 14 that
            // is 4,194,304.
            double skala = Math.Pow(2, zoomStufe);
            double bogen = breite * Math.PI / 180.0;
            double x = (laenge + 180.0) / 360.0;
            // This is the Mercator y in 0..1. Latitudes near or past the poles leave that range
            // and are clamped below.
            double y = (1.0 - Math.Log(Math.Tan(bogen) + 1.0 / Math.Cos(bogen)) / Math.PI) / 2.0;
            // Clamping just under 1 keeps the later integer tile index below 2^zoom.
            x = Math.Min(Math.Max(x, 0.0), 0.9999999);
            y = Math.Min(Math.Max(y, 0.0), 0.9999999);
            return (x * skala * 256.0, y * skala * 256.0);
        }

        /// <summary>Koordinate eines Weltpixels.</summary>
        public static (double Breite, double Laenge) AusWeltPixel(double x, double y, int zoomStufe)
        {
            // This is the exact inverse of WeltPixel, but it has no clamping. Pixels outside the
            // world give longitudes beyond ±180.
            double skala = Math.Pow(2, zoomStufe) * 256.0;
            double xw = x / skala;
            double yw = y / skala;
            double laenge = xw * 360.0 - 180.0;
            double breite = Math.Atan(Math.Sinh(Math.PI * (1.0 - 2.0 * yw))) * 180.0 / Math.PI;
            return (breite, laenge);
        }

        /// <summary>
        /// Kacheln, die den Umkreis abdecken, begrenzt auf die Nachbarn der Mittelkachel.
        /// Der X-Index läuft über den Datumswechsel um, Y außerhalb der Welt fällt weg.
        /// </summary>
        public static IReadOnlyList<(int KachelX, int KachelY)> BenoetigteKacheln(
            double breite, double laenge, double radiusMeter, int zoomStufe)
        {
            var (px, py) = WeltPixel(breite, laenge, zoomStufe);
            // The radius is converted to pixels. At the equator and zoom 14, one pixel is
            // 156543.03/16384 ≈ 9.55 m, so 1000 m ≈ 104.7 px.
            double halb = radiusMeter / MeterProPixel(breite, zoomStufe);
            int mitteX = (int)(px / 256.0);
            int mitteY = (int)(py / 256.0);
            int xMin = (int)Math.Floor((px - halb) / 256.0);
            int xMax = (int)Math.Floor((px + halb) / 256.0);
            int yMin = (int)Math.Floor((py - halb) / 256.0);
            int yMax = (int)Math.Floor((py + halb) / 256.0);
            // HoechstKachelnJeAchse 3 gives 1, so each axis spans at most the centre tile and one
            // neighbour on each side.
            int halber = HoechstKachelnJeAchse / 2;
            xMin = Math.Max(xMin, mitteX - halber);
            xMax = Math.Min(xMax, mitteX + halber);
            yMin = Math.Max(yMin, mitteY - halber);
            yMax = Math.Min(yMax, mitteY + halber);
            int kacheln = (int)Math.Pow(2, zoomStufe);
            var liste = new List<(int KachelX, int KachelY)>();
            for (int y = yMin; y <= yMax; y++)
            {
                // Rows above or below the world are dropped, not wrapped.
                if (y < 0 || y >= kacheln) continue;
                for (int x = xMin; x <= xMax; x++)
                {
                    // This modulo also works for negative indices. At zoom 14, x = -1 gives ((-1 %
                    // 16384) + 16384) % 16384 = 16383.
                    int xUeberlauf = ((x % kacheln) + kacheln) % kacheln;
                    liste.Add((xUeberlauf, y));
                }
            }
            return liste;
        }

        /// <summary>
        /// Der nächste Punkt mit Abdeckung im Radius um die Stelle.
        /// </summary>
        /// <returns>Der Treffer, oder <c>null</c>, wenn im Radius kein Punkt Abdeckung hat.</returns>
        /// <param name="alphaDerKachel">Liefert den Alphakanal der Kachel zu X- und Y-Index.</param>
        public static AbdeckungsTreffer NaechsterAbdeckungsPunkt(double breite, double laenge,
            Func<int, int, byte[]> alphaDerKachel, double radiusMeter = SuchRadiusMeter,
            int zoomStufe = SuchZoomStufe)
        {
            // The declared return type is non-nullable, but null signals "no hit" here, as the doc
            // states.
            if (alphaDerKachel == null || radiusMeter <= 0.0) return null;
            var (px, py) = WeltPixel(breite, laenge, zoomStufe);
            double meter = MeterProPixel(breite, zoomStufe);
            // This rejects a latitude whose cosine is not positive, which would make the pixel
            // radius meaningless.
            if (meter <= 0.0) return null;
            double halb = radiusMeter / meter;
            // Distances are compared squared in world pixels. Only the final result is
            // square-rooted and scaled to metres.
            double besteEntfernung = double.MaxValue;
            double bestX = 0.0;
            double bestY = 0.0;
            bool gefunden = false;
            foreach (var (kachelX, kachelY) in BenoetigteKacheln(breite, laenge, radiusMeter, zoomStufe))
            {
                byte[] alpha = alphaDerKachel(kachelX, kachelY);
                if (alpha == null || alpha.Length == 0) continue;
                int seite = (int)Math.Round(Math.Sqrt(alpha.Length));
                if (seite <= 0 || seite * seite != alpha.Length) continue;
                // Alpha tiles larger than 256 are sampled at a step. A 512×512 tile gives step 2,
                // so tile pixel (x, y) reads alpha (2x, 2y).
                int schritt = Math.Max(1, seite / 256);
                double ox = kachelX * 256.0;
                double oy = kachelY * 256.0;
                // The pixel window is the circle's bounding box in this tile's 0..255 coordinates,
                // clamped to the tile.
                int xMin = (int)Math.Max(0, Math.Floor(px - halb - ox));
                int xMax = (int)Math.Min(255, Math.Ceiling(px + halb - ox));
                int yMin = (int)Math.Max(0, Math.Floor(py - halb - oy));
                int yMax = (int)Math.Min(255, Math.Ceiling(py + halb - oy));
                for (int y = yMin; y <= yMax; y++)
                {
                    // Adding 0.5 measures distance from pixel centres.
                    double weltY = oy + y + 0.5;
                    double dy = weltY - py;
                    // Whole rows outside the radius are skipped before the column loop.
                    if (Math.Abs(dy) > halb) continue;
                    int zeilenIndex = Math.Min(y * schritt, seite - 1) * seite;
                    for (int x = xMin; x <= xMax; x++)
                    {
                        double weltX = ox + x + 0.5;
                        double dx = weltX - px;
                        double entfernung = dx * dx + dy * dy;
                        if (entfernung > halb * halb) continue;
                        // Pixels no closer than the current best are skipped before alpha is read,
                        // so only strictly nearer hits replace it.
                        if (entfernung >= besteEntfernung) continue;
                        int spalte = Math.Min(x * schritt, seite - 1);
                        if (alpha[zeilenIndex + spalte] > StreetViewAbdeckung.TrefferAlphaSchwelle)
                        {
                            besteEntfernung = entfernung;
                            bestX = weltX;
                            bestY = weltY;
                            gefunden = true;
                        }
                    }
                }
            }
            if (!gefunden) return null;
            var (breiteNeu, laengeNeu) = AusWeltPixel(bestX, bestY, zoomStufe);
            // The result is the centre of the winning pixel. For example, a best squared distance
            // of 100 px² at 9.55 m/px gives 10 · 9.55 = 95.5 m.
            return new AbdeckungsTreffer(breiteNeu, laengeNeu, Math.Sqrt(besteEntfernung) * meter);
        }
    }
}
