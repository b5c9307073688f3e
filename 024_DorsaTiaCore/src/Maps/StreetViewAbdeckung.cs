using System.Globalization;

namespace DorsaTia.Core.Maps
{
    /// <summary>
    /// Street-View-Abdeckung als Kachelebene: Kacheladresse, Zoomgrenzen und Trefferprüfung
    /// im Alphakanal einer Kachel.
    /// <para>Längen in Pixeln der Zoomstufe; der Kachelrand ist 256.</para>
    /// </summary>
    public static class StreetViewAbdeckung
    {
        /// <summary>
        /// Vorlage der Kacheladresse mit Platzhaltern für Kultur, Zoom und Kachelindex.
        /// </summary>
        public const string UriVorlage = "https://tiles.example/tiles/sv/{culture}/{z}/{x}/{y}";

        /// <summary>Name der Kartenebene.</summary>
        public const string EbenenName = "StreetViewCoverage";

        /// <summary>Kleinste Zoomstufe, auf der Kacheln geliefert werden.</summary>
        public const int MinZoomStufe = 14;

        /// <summary>Größte Zoomstufe, auf der geprüft wird.</summary>
        public const int MaxZoomStufe = 21;

        /// <summary>Deckkraft der Ebene.</summary>
        public const double Deckkraft = 0.85;

        /// <summary>Radius in Pixeln um die Stelle, in dem ein Treffer gesucht wird.</summary>
        public const int TrefferRadiusPixel = 3;

        /// <summary>Alphawert, über dem ein Pixel als Abdeckung gilt.</summary>
        public const int TrefferAlphaSchwelle = 32;

        public const int AlphaVorratGrenze = 32;

        /// <summary>
        /// Gerundeter Kartenzoom, höchstens <see cref="MaxZoomStufe"/>.
        /// </summary>
        public static int PruefZoomStufe(double kartenZoom) =>
            Math.Min((int)Math.Round(kartenZoom), MaxZoomStufe);

        /// <summary>
        /// True ab <see cref="MinZoomStufe"/>.
        /// </summary>
        public static bool ZoomStufeLiefertKacheln(int zoomStufe) => zoomStufe >= MinZoomStufe;

        /// <summary>
        /// Setzt x, y und z kulturunabhängig in die Vorlage ein.
        /// </summary>
        public static string KachelAdresse(string vorlage, int x, int y, int z) =>
            (vorlage ?? string.Empty)
                .Replace("{x}", x.ToString(CultureInfo.InvariantCulture))
                .Replace("{y}", y.ToString(CultureInfo.InvariantCulture))
                .Replace("{z}", z.ToString(CultureInfo.InvariantCulture));

        /// <summary>
        /// Kachelindex und Pixelversatz in der Kachel für eine Koordinate (Web-Mercator).
        /// </summary>
        public static (int KachelX, int KachelY, int VersatzX, int VersatzY) KachelUndVersatz(
            double breite, double laenge, int zoomStufe)
        {
            // Example: at zoom 14 the world is 16384 tiles wide, or 4194304 pixels.
            double skala = Math.Pow(2, zoomStufe);
            double bogen = breite * Math.PI / 180.0;
            double x = (laenge + 180.0) / 360.0;
            // Web Mercator y: 0 at the northern edge and 1 at the southern edge. At the poles it
            // diverges, which is why it is clamped below.
            double y = (1.0 - Math.Log(Math.Tan(bogen) + 1.0 / Math.Cos(bogen)) / Math.PI) / 2.0;
            // Clamping just under 1 keeps the tile index at most 2^z - 1, even for longitude 180
            // or extreme latitudes.
            x = Math.Min(Math.Max(x, 0.0), 0.9999999);
            y = Math.Min(Math.Max(y, 0.0), 0.9999999);
            double weltX = x * skala * 256.0;
            double weltY = y * skala * 256.0;
            int kachelX = (int)(weltX / 256.0);
            int kachelY = (int)(weltY / 256.0);
            return (kachelX, kachelY,
                (int)(weltX - kachelX * 256.0), (int)(weltY - kachelY * 256.0));
        }

        /// <summary>
        /// Prüft, ob im Alphakanal der Kachel rings um den Versatz ein Pixel über der Schwelle liegt.
        /// </summary>
        public static bool IstTreffer(byte[] alpha, int versatzX, int versatzY)
        {
            if (alpha == null || alpha.Length == 0) return false;
            // The alpha data must be a square; any other length counts as no hit.
            int seite = (int)Math.Round(Math.Sqrt(alpha.Length));
            if (seite <= 0 || seite * seite != alpha.Length) return false;
            // Tiles larger than 256 are sampled with a step. Example: a 512 tile gives step 2, so
            // offset (10, 20) reads (20, 40) with radius 6.
            int schritt = Math.Max(1, seite / 256);
            int xMitte = versatzX * schritt;
            int yMitte = versatzY * schritt;
            int r = TrefferRadiusPixel * schritt;
            for (int y = -r; y <= r; y++)
            {
                // Indices are clamped to the edge, so near the border the edge pixels are checked
                // several times instead of reading outside the array.
                int zeile = Math.Min(Math.Max(yMitte + y, 0), seite - 1);
                for (int x = -r; x <= r; x++)
                {
                    int spalte = Math.Min(Math.Max(xMitte + x, 0), seite - 1);
                    if (alpha[zeile * seite + spalte] > TrefferAlphaSchwelle) return true;
                }
            }
            return false;
        }
    }
}
