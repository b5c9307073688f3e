using DorsaTia.Core.Models;

namespace DorsaTia.Core.Video;

/// <summary>
/// Folgeplan des Videos: Zeitraffung und geglaettete Kartenbewegung zusammen. Die Raffung
/// haengt nur von der Bildzahl ab. Die Zeitkonstante bestimmt, wie stark die Kartenmitte
/// der Strecke geglaettet folgt.
/// </summary>
public static class VideoFolgeplan
{
    /// <summary>
    /// Vom Nutzer gewaehlte Bildzahl ist nur das gewuenschte Mindestmass. Bei sehr langen
    /// Touren waechst die Zahl aber automatisch, damit zwischen zwei Bildern im
    /// Mittel hoechstens ein halbes Hundertstel der KURZEN Ausschnittkante zurueckgelegt wird.
    /// </summary>
    public static int Bildzahl(int bilderNormal, double gesamtKm, double kurzeKanteKm)
    {
        // Fewer than 2 frames would make the step width gesamtKm / (bildzahl - 1) divide by zero
        // in Planen.
        var bilderNormalEffektiv = Math.Max(2, bilderNormal);
        if (gesamtKm > 0 && kurzeKanteKm > 0)
        {
            // Example: 100 km on a 25 km short edge allows 0.125 km per frame, so at least 800 + 1
            // = 801 frames; the +1 counts the fence posts.
            bilderNormalEffektiv = Math.Max(
                bilderNormalEffektiv,
                (int)Math.Ceiling(gesamtKm / (VideoVerfolgung.MaxAnteilJeBild * kurzeKanteKm)) + 1);
        }
        return bilderNormalEffektiv;
    }

    /// <summary>Hoechster Vorlauf innerhalb der Zeitkonstante als Bruchteil der kurzen Bildkante.</summary>
    public const double VorausAnteilMax = 0.3;

    /// <summary>Stellzeitgrenzen der EMA in Sekunden; gleitet mit der Gehgeschwindigkeit.</summary>
    public const double TauMinSek = 1.0;
    public const double TauMaxSek = 4.0;

    /// <summary>
    /// Zeitkonstante aus der Geschwindigkeit in km/s: in dieser Zeit wird hoechstens
    /// VorausAnteilMax der kurzen Bildkante zurueckgelegt, begrenzt auf TauMinSek bis TauMaxSek.
    /// </summary>
    public static double Zeitkonstante(double kmJeSek, double kurzeKanteKm)
    {
        // Standstill or a missing frame edge gives the slowest follow rather than a division by
        // zero.
        if (kmJeSek <= 0 || kurzeKanteKm <= 0)
        {
            return TauMaxSek;
        }
        // Example: 0.3 * 25 km / 0.5 km/s = 15 s, clamped to 4 s; at 10 km/s the result 0.75 s is
        // raised to 1 s.
        return Math.Clamp(VorausAnteilMax * kurzeKanteKm / kmJeSek, TauMinSek, TauMaxSek);
    }

    /// <param name="quelle">
    /// Optional die vom Nutzer gewaehlte Zeitquelle; wird an <see cref="VideoBildfolge"/> weitergegeben.
    /// </param>
    /// <param name="zeitkonstanteSek">
    /// Fest vorgegebene Zeitkonstante; ersetzt die Schaetzung aus der Geschwindigkeit.
    /// </param>
    public static FolgeAblauf Planen(
        IReadOnlyList<IReadOnlyList<VideoPunkt>> rohSegmente,
        int bildzahl,
        int bildrate,
        double kurzeKanteKm,
        VideoZeitQuelle? quelle = null,
        double? zeitkonstanteSek = null)
    {
        ArgumentNullException.ThrowIfNull(rohSegmente);
        // The base sequence is planned with one frame per point; the real frame count is applied
        // only here along the distance.
        var basis = VideoBildfolge.Planen(rohSegmente, 1, quelle);
        var pfad = new StreckenPfad(basis);

        bildzahl = Math.Max(2, bildzahl);
        bildrate = Math.Max(1, bildrate);
        var dtSek = 1.0 / bildrate;
        var gesamtKm = pfad.GesamtKm;
        // Step in track km per frame; bildzahl is at least 2 here, so the divisor is at least 1.
        var schrittKm = gesamtKm / (bildzahl - 1);

        // Zweistufige Glaettung der Kartenmitte: je Bild rueckt jede Stufe um den Bruch
        // 1 - e^(-dt/(tau/2)) auf ihr Ziel zu. Das Ziel ist der Mittelwert ueber den Bremsweg voraus.
        var tau = zeitkonstanteSek
                  ?? Zeitkonstante(schrittKm * bildrate, kurzeKanteKm);
        // Look-ahead distance covered in tau seconds at the mean speed per frame (schrittKm *
        // bildrate is km per second).
        var bremsKm = schrittKm * bildrate * tau;
        // Each of the two stages uses half of tau, so both together lag by about tau; example: 30
        // fps and tau 4 s give 1 - e^(-1/60), about 0.0165 per frame.
        var bruch = 1 - Math.Exp(-dtSek / (tau / 2));

        var bilder = new List<FolgeBild>(bildzahl);
        // An empty path returns no frames and a step of 0; Bei would fail on an empty list.
        if (pfad.Leer)
        {
            return new FolgeAblauf(basis, bilder, 0, tau);
        }

        var startIst = pfad.Bei(0);
        // The first target starts half a braking distance ahead, matching the centre of the mean
        // window used later, so the camera does not jump at frame 1.
        var halb = pfad.Bei(Math.Min(gesamtKm, bremsKm / 2));
        var zielMercX = halb.MercX;
        var zielMercY = halb.MercY;
        var anzeigeMercX = startIst.MercX;
        var anzeigeMercY = startIst.MercY;

        for (var i = 0; i < bildzahl; i++)
        {
            // Der letzte Punkt muss am Ende des Tracks liegen.
            var km = i == bildzahl - 1 ? gesamtKm : i * schrittKm;
            var ziel = pfad.Bei(km);

            // Frame 0 keeps the camera at the track start; smoothing begins only from frame 1.
            if (i > 0)
            {
                // The window is centred at km + bremsKm with width bremsKm, so it covers from half
                // to one and a half braking distances ahead.
                var (naechMercX, naechMercY) = pfad.Mittel(km + bremsKm, bremsKm);
                zielMercX += bruch * (naechMercX - zielMercX);
                zielMercY += bruch * (naechMercY - zielMercY);
                // The second stage follows the already updated first stage; swapping the order
                // would change the lag.
                anzeigeMercX += bruch * (zielMercX - anzeigeMercX);
                anzeigeMercY += bruch * (zielMercY - anzeigeMercY);
            }

            bilder.Add(new FolgeBild(
                ziel.Segment,
                ziel.BisIndex,
                ziel.Punkt,
                ziel.MercX,
                ziel.MercY,
                anzeigeMercX,
                anzeigeMercY,
                ziel.Cockpit));
        }

        return new FolgeAblauf(basis, bilder, schrittKm, tau);
    }

    /// <summary>Web-Mercator-Koordinaten in Metern.</summary>
    public static (double MercX, double MercY) Mercator(double lat, double lon)
    {
        // Mercator diverges at the poles; the clamp keeps the tangent finite at the usual web-map
        // latitude limit.
        var breite = Math.Clamp(lat, -85.05112878, 85.05112878) * Math.PI / 180;
        var x = lon * Math.PI / 180 * 6378137.0;
        var y = Math.Log(Math.Tan(Math.PI / 4 + breite / 2)) * 6378137.0;
        return (x, y);
    }

    /// <summary>
    /// Strecke der Grundbildfolge, abfragbar nach dem Cockpit-Kilometerstand.
    /// </summary>
    public sealed class StreckenPfad
    {
        private readonly List<(int Segment, int BisIndex, GeoLocation Punkt, double MercX, double MercY, CockpitWerte Cockpit)> _punkte = [];

        public StreckenPfad(VideoAblauf basis)
        {
            foreach (var b in basis.Bilder)
            {
                var p = basis.Plan.Segmente[b.Segment][b.BisIndex];
                var (mx, my) = Mercator(p.Latitude, p.Longitude);
                _punkte.Add((b.Segment, b.BisIndex, p, mx, my, b.Cockpit));
            }
        }

        public bool Leer => _punkte.Count == 0;
        public double GesamtKm => _punkte.Count == 0 ? 0 : _punkte[^1].Cockpit.DistanzKm;

        public (int Segment, int BisIndex, GeoLocation Punkt, double MercX, double MercY, CockpitWerte Cockpit) Bei(double km)
        {
            // Finds the last point whose distance is <= km; below the first point it stays at
            // index 0.
            int lo = 0, hi = _punkte.Count - 1;
            while (lo < hi)
            {
                // The upper midpoint (+1) is required with lo = mitte, otherwise the loop would
                // never end when hi = lo + 1.
                var mitte = (lo + hi + 1) / 2;
                if (_punkte[mitte].Cockpit.DistanzKm <= km) lo = mitte; else hi = mitte - 1;
            }
            var a = _punkte[lo];
            // Past the end, or across a segment gap, the point is not interpolated, so no line is
            // drawn through a gap.
            if (lo == _punkte.Count - 1 || _punkte[lo + 1].Segment != a.Segment)
            {
                return a;
            }

            // Innerhalb eines sichtbaren Abschnittts wird auf seiner Polylinie weitergeloren.
            var b = _punkte[lo + 1];
            var teil = b.Cockpit.DistanzKm - a.Cockpit.DistanzKm;
            // Points with the same distance (teil 0) give a share of 0 instead of a division by
            // zero.
            var anteil = teil > 0 ? Math.Clamp((km - a.Cockpit.DistanzKm) / teil, 0, 1) : 0;
            var punkt = new GeoLocation(
                Lerp(a.Punkt.Latitude, b.Punkt.Latitude, anteil),
                Lerp(a.Punkt.Longitude, b.Punkt.Longitude, anteil),
                a.Punkt.Altitude is { } ah && b.Punkt.Altitude is { } bh ? Lerp(ah, bh, anteil) : a.Punkt.Altitude);
            var kmPos = Lerp(a.Cockpit.DistanzKm, b.Cockpit.DistanzKm, anteil);
            var zeit = a.Cockpit.Zeit is { } az && b.Cockpit.Zeit is { } bz
                ? az + TimeSpan.FromTicks((long)((bz - az).Ticks * anteil))
                : a.Cockpit.Zeit;
            // Speed is not interpolated; the value of the following point applies to the whole
            // stretch.
            var tempo = b.Cockpit.TempoKmh;
            var hoehe = a.Cockpit.HoeheM is { } ah2 && b.Cockpit.HoeheM is { } bh2
                ? (int?)Math.Round(Lerp(ah2, bh2, anteil))
                : a.Cockpit.HoeheM;
            var kurs = KursLerp(a.Cockpit.Kurs, b.Cockpit.Kurs, anteil);
            var fahrzeit = a.Cockpit.Fahrzeit is { } af && b.Cockpit.Fahrzeit is { } bf
                ? af + TimeSpan.FromTicks((long)((bf - af).Ticks * anteil))
                : a.Cockpit.Fahrzeit;
            var cockpit = new CockpitWerte(kmPos, zeit, tempo, hoehe, kurs, fahrzeit);
            return (a.Segment, a.BisIndex, punkt, Lerp(a.MercX, b.MercX, anteil), Lerp(a.MercY, b.MercY, anteil), cockpit);
        }

        /// <summary>
        /// Mittelwert der Kartenposition ueber den naechsten Bremsweg. „In Fahrtrichtung" ist in dichten
        /// Spitzkehren kein robustes Mass und liesse die Kamera dort einknicken.
        /// </summary>
        public (double MercX, double MercY) Mittel(double km, double breiteKm)
        {
            double mercX = 0, mercY = 0;
            const int stufen = 24;
            for (var j = 0; j <= stufen; j++)
            {
                // 25 samples evenly spaced over the window; edges are clamped to the track, which
                // pulls the mean toward the start or end there.
                var q = Bei(Math.Clamp(km + breiteKm * (j / (double)stufen - 0.5), 0, GesamtKm));
                mercX += q.MercX;
                mercY += q.MercY;
            }
            return (mercX / (stufen + 1), mercY / (stufen + 1));
        }

        private static double Lerp(double a, double b, double t) => a + (b - a) * t;

        /// <summary>
        /// Kursmittel ueber den kuerzeren Bogen; linear in Grad gemittelt waere an der Nordmarke falsch.
        /// </summary>
        private static double KursLerp(double a, double b, double t)
        {
            // Example: a = 350, b = 10 gives bis = 20 instead of -340; the +540 keeps the %
            // operand positive.
            var bis = ((b - a + 540) % 360) - 180;
            // +360 before % brings negative intermediate results back into 0 to 360.
            return (a + bis * t + 360) % 360;
        }
    }
}
