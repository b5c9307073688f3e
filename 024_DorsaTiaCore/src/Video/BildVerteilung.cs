using DorsaTia.Core.Models;

namespace DorsaTia.Core.Video;

/// <summary>
/// Die Zuordnung "welcher Kilometer gehört zu welchem Bild" — an EINER Stelle, damit
/// alle Sichten dieselbe Geometrie verwenden.
/// </summary>
public static class BildVerteilung
{
    /// <summary>km-Stand ENTLANG der Linie bis zu jedem Punkt (Index aligniert, [0] = 0).</summary>
    public static double[] KumulierteKm(System.Collections.Generic.IReadOnlyList<GeoLocation> linie,
        System.Collections.Generic.IReadOnlyCollection<int>? segmentAnfaenge = null)
    {
        var kum = new double[linie?.Count ?? 0];
        // Segment starts go into a set so each point is checked in constant time; duplicate
        // entries do no harm.
        var anfaenge = segmentAnfaenge is null ? null : new System.Collections.Generic.HashSet<int>(segmentAnfaenge);
        for (int i = 1; i < kum.Length; i++)
        {
            // A point listed as a segment start adds 0 km, so the gap between two segments is not
            // counted. Index 0 is never checked because it always stays at 0.
            double step = anfaenge is not null && anfaenge.Contains(i) ? 0 : linie[i - 1].DistanceTo(linie[i]) / 1000.0;
            kum[i] = kum[i - 1] + step;
        }
        return kum;
    }

    /// <summary>
    /// Welches Bild (0-basiert, wie der Cache) für einen Kilometer gilt: gleich lange
    /// Abschnitte, fi = floor(km / (gesamtKm / anzahl)), begrenzt auf [0, anzahl - 1].
    /// -1 ohne Bilder.
    /// </summary>
    public static int FotoIndex(int anzahl, double gesamtKm, double aktuellKm)
    {
        if (anzahl <= 0) return -1;
        // A route of zero or negative length, or a NaN km, maps to the first photo.
        if (gesamtKm <= 0 || double.IsNaN(aktuellKm)) return 0;
        double segment = gesamtKm / anzahl;
        // Example: 4 photos over 10 km give 2.5 km sections; km 6 gives floor(2.4) = 2, and km 10
        // gives 4, clamped to 3. Negative km counts as 0.
        return System.Math.Clamp((int)System.Math.Floor(System.Math.Max(0, aktuellKm) / segment), 0, anzahl - 1);
    }

    /// <summary>
    /// Die Station an einem Ort: der NÄCHSTE Punkt der Linie, mit seinem km-Stand und dem
    /// Abstand in m.
    /// </summary>
    public static BildStation Station(
        System.Collections.Generic.IReadOnlyList<GeoLocation> linie,
        System.Collections.Generic.IReadOnlyList<double> kumKm, GeoLocation ort)
    {
        if (linie is null || linie.Count == 0) return new BildStation(-1, 0, double.PositiveInfinity);
        int besterIndex = 0;
        double besterAbstand = double.PositiveInfinity;
        for (int i = 0; i < linie.Count; i++)
        {
            double d = linie[i].DistanceTo(ort);
            // A strict comparison keeps the earliest point when two are equally near.
            if (d < besterAbstand) { besterAbstand = d; besterIndex = i; }
        }
        // If kumKm is shorter than the line, the km falls back to 0 instead of failing.
        return new BildStation(besterIndex, besterIndex < kumKm.Count ? kumKm[besterIndex] : 0, besterAbstand);
    }

    /// <summary>
    /// Vorlauf-Länge (km) eines Bildes vor seiner Station: 1 % der Gesamtlänge,
    /// begrenzt auf [0,2 km – 2 km].
    /// </summary>
    public static double Vorlauf(double gesamtKm)
        => System.Math.Clamp(gesamtKm * 0.01, 0.2, 2.0);

    /// <summary>
    /// Schweif-Länge (km) eines Bildes NACH seiner Station: 5 % der Gesamtlänge,
    /// begrenzt auf [1 km – 15 km].
    /// </summary>
    public static double Nachlauf(double gesamtKm)
        => System.Math.Clamp(gesamtKm * 0.05, 1.0, 15.0);

    /// <summary>
    /// Welche Station das Bild sichtbar macht: die nächstgelegene nutzbare Station, in
    /// deren Fenster aus Vorlauf und Nachlauf der Kilometer liegt.
    ///
    /// -1 heißt "zu weit weg" — keine Station passt.
    /// </summary>
    public static int RechtesBild(System.Collections.Generic.IReadOnlyList<double> stationenKm,
        double gesamtKm, double aktuellKm, System.Func<int, bool>? nutzbar = null)
    {
        if (stationenKm is null || stationenKm.Count == 0) return -1;
        // Example: a 50 km route shows a photo from 0.5 km before its station to 2.5 km after it;
        // a 5 km route uses 0.2 and 1.0.
        double vorlauf = Vorlauf(gesamtKm);
        double nach = Nachlauf(gesamtKm);
        int bild = -1;
        double besterAbstand = double.PositiveInfinity;
        for (int i = 0; i < stationenKm.Count; i++)
        {
            double station = stationenKm[i];
            // The window is lopsided and includes both ends.
            if (aktuellKm < station - vorlauf || aktuellKm > station + nach) continue;
            double d = System.Math.Abs(aktuellKm - station);
            // An unusable station is skipped without blocking a farther usable one. On a tie the
            // lower index wins.
            if (d < besterAbstand && (nutzbar is null || nutzbar(i))) { besterAbstand = d; bild = i; }
        }
        return bild;
    }

    /// <summary>
    /// Fahrtrichtung AN einem Punkt der Linie, als Peilung in Grad (0 = Norden,
    /// uhrzeigersinnig): vom Vorgänger zum Nachfolger; liegen beide aufeinander, wird
    /// weiter vorne gesucht.
    /// </summary>
    public static double Fahrtrichtung(System.Collections.Generic.IReadOnlyList<GeoLocation> linie, int index)
    {
        if (linie is null || linie.Count < 2) return 0;
        // An index out of range is clamped rather than rejected.
        index = System.Math.Clamp(index, 0, linie.Count - 1);
        GeoLocation vor = linie[System.Math.Max(0, index - 1)];
        GeoLocation nach = linie[System.Math.Min(linie.Count - 1, index + 1)];
        int naechste = index + 1;
        // Two identical coordinates give no bearing, so the successor moves forward until it
        // differs or reaches the last point.
        while (vor.Latitude == nach.Latitude && vor.Longitude == nach.Longitude && naechste < linie.Count - 1)
            nach = linie[++naechste];
        // Folds the bearing into [0, 360); for example -90 becomes 270.
        return ((vor.BearingTo(nach) % 360) + 360) % 360;
    }

    /// <summary>
    /// Indizes der Linienpunkte, die den Mitten von <paramref name="anzahl"/> gleich langen
    /// Abschnitten am nächsten liegen; je ein Punkt pro Abschnitt, nie doppelt (kurze
    /// Strecken liefern entsprechend weniger).
    /// </summary>
    public static System.Collections.Generic.IReadOnlyList<int> SuchPunkte(
        System.Collections.Generic.IReadOnlyList<double> kumKm, int anzahl)
    {
        var ausbeute = new System.Collections.Generic.List<int>();
        if (kumKm is null || kumKm.Count == 0 || anzahl <= 0) return ausbeute;
        double gesamtKm = kumKm[kumKm.Count - 1];
        // A route with no length yields only its first point.
        if (gesamtKm <= 0) { ausbeute.Add(0); return ausbeute; }
        int j = 0;
        for (int i = 0; i < anzahl; i++)
        {
            // Example: 10 km in 4 sections gives targets 1.25, 3.75, 6.25 and 8.75 km. Targets
            // only increase, so j only moves forward and the scan stays linear.
            double ziel = (i + 0.5) * gesamtKm / anzahl;
            while (j < kumKm.Count - 1 && kumKm[j + 1] <= ziel) j++;
            // Takes the nearer of the two bracketing points, or the earlier one on a tie.
            int naechster = j < kumKm.Count - 1 && kumKm[j + 1] - ziel < ziel - kumKm[j] ? j + 1 : j;
            // Only repeats of the previous index are dropped. Indices never decrease, so this
            // removes every duplicate.
            if (ausbeute.Count == 0 || ausbeute[ausbeute.Count - 1] != naechster)
                ausbeute.Add(naechster);
        }
        return ausbeute;
    }
}

/// <summary>Eine Bildstation: nächster km-Punkt entlang der Linie zu einem Ort.</summary>
public readonly record struct BildStation(int Index, double Km, double AbstandM);
