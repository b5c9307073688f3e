/*
 * Turns raw track segments into video frames, each carrying cockpit values: cumulative distance,
 * speed, altitude, smoothed course, and local time or accumulated driving time. Planen drops
 * consecutive duplicate points, builds the animation plan from the cleaned segments, computes
 * values for every cleaned point, and then attaches them to each planned frame by segment and
 * point index. The other helpers supply the speed and course steps and format values in km or
 * miles. They also spread slides and points of interest along the tour and infer whether stored
 * GPX speeds are in m/s.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using DorsaTia.Core.Helpers;
using static DorsaTia.Core.Helpers.Animationsschritte;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Video;

public static class VideoBildfolge
{
    /// <summary>
    /// Number of consecutive courses averaged by GemittelterKurs.
    /// </summary>
    public const int KursFenster = 10;

    public static VideoAblauf Planen(IReadOnlyList<IReadOnlyList<VideoPunkt>> rohSegmente, int skipFactor, VideoZeitQuelle quelle = null)
    {
        ArgumentNullException.ThrowIfNull(rohSegmente);
        // Without a supplied source, Ortszeit returns point times unconverted unless the
        // constructed source has a zone lookup, and Planen uses no replacement speed unless the
        // source has one above zero.
        quelle ??= new VideoZeitQuelle(null, 0);

        // A tour counts as a city run when no point in any segment has a timestamp, and an empty
        // input also qualifies. In that case zero speeds fall back to the replacement speed and
        // driving time is derived from distance.
        bool istStadtlauf = rohSegmente.All(s => s.All(p => !p.Zeit.HasValue));

        TimeSpan fahrzeit = TimeSpan.Zero;

        List<List<VideoPunkt>> segmente = rohSegmente.Select(OhneDubletten).ToList();
        // The plan is built from the deduplicated segments so that its segment and point indices
        // match the per-segment value arrays indexed when frames are created.
        Animationsplan plan = Animationsschritte.Planen(segmente.Select(s => (IReadOnlyList<GeoLocation>)s.Select(p => p.AlsGeo()).ToList()).ToList(), skipFactor);

        List<CockpitWerte[]> werte = new(segmente.Count);
        // Distance and driving time are never reset between segments, so they keep counting across
        // the whole tour.
        double summeKmGlobal = 0;
        int maxKmH = 0, maxHoehe = 0;
        foreach (List<VideoPunkt> s in segmente)
        {
            CockpitWerte[] proSegment = new CockpitWerte[s.Count];
            double[] kurse = Kurse(s);
            for (int i = 0; i < s.Count; i++)
            {
                VideoPunkt p = s[i];
                int kmh = 0;
                double km = 0;
                if (i > 0)
                {
                    VideoPunkt vorher = s[i - 1];
                    km = (vorher.AlsGeo().DistanceTo(p.AlsGeo())) / 1000.0;
                    summeKmGlobal += km;
                    kmh = Tempo(vorher, p, km);
                }
                else if (p.TempoKmh is double tempo && IstGueltig(tempo))
                {
                    kmh = (int)tempo;
                }

                if (istStadtlauf)
                {
                    if (kmh <= 0 && quelle.ErsatzTempoKmh > 0) kmh = (int)Math.Round(quelle.ErsatzTempoKmh);
                    // Each step adds distance divided by speed, e.g. 0.5 km at 30 km/h adds one
                    // minute.
                    if (i > 0 && kmh > 0) fahrzeit += TimeSpan.FromHours(km / kmh);
                }

                int? hoehe = p.Hoehe is double h && IstGueltig(h) ? (int)h : null;  // Höhe kann offiziell null sein
                proSegment[i] = new CockpitWerte(
                    DistanzKm: summeKmGlobal,
                    Zeit: Ortszeit(p, quelle),
                    TempoKmh: kmh,
                    HoeheM: hoehe,
                    Kurs: GemittelterKurs(kurse, i),
                    Fahrzeit: istStadtlauf ? fahrzeit : null);
                maxKmH = Math.Max(maxKmH, kmh);
                if (hoehe.HasValue) maxHoehe = Math.Max(maxHoehe, hoehe.Value);
            }

            werte.Add(proSegment);
        }

        // Each frame shows the cockpit values of the last point it reaches.
        List<VideoBild> bilder = plan.Bilder.Select(b => new VideoBild(b.Segment, b.BisIndex, werte[b.Segment][b.BisIndex])).ToList();
        return new VideoAblauf(plan, bilder, summeKmGlobal, maxKmH, maxHoehe);
    }

    /// <summary>Doppelte Punkte entfernen: Geschwindigkeit & Kurs brauchen einen Abstand.</summary>
    public static List<VideoPunkt> OhneDubletten(IReadOnlyList<VideoPunkt> punkte)
    {
        // Only consecutive repeats are dropped, compared against the last kept point, so a run of
        // identical positions keeps its first point. A null input gives an empty list.
        List<VideoPunkt> bereinigt = new(punkte?.Count ?? 0);
        if (punkte == null) return bereinigt;
        VideoPunkt vorher = null;
        foreach (VideoPunkt p in punkte)
            if (vorher is null || vorher.Latitude != p.Latitude || vorher.Longitude != p.Longitude)
            {
                bereinigt.Add(p);
                vorher = p;
            }
        return bereinigt;
    }

    /// <summary>
    /// Tempo in km/h: gespeichertes Tempo des Punkts, sonst aus Strecke und Zeitdifferenz berechnet.
    /// </summary>
    public static int Tempo(VideoPunkt vorher, VideoPunkt jetzt, double km)
    {
        // A finite, non-negative stored speed takes precedence over any computed one.
        if (jetzt.TempoKmh is double k && IstGueltig(k) && k >= 0) return (int)k;
        if (!vorher.Zeit.HasValue || !jetzt.Zeit.HasValue) return 0;
        double sek = Math.Abs((jetzt.Zeit.Value - vorher.Zeit.Value).TotalMilliseconds);
        // Distance per millisecond scaled to hours: 0.1 km over 12 s (12000 ms) gives 30 km/h,
        // truncated by the int cast.
        double kmh = sek > 0 ? km / sek * 3600 * 1000 : 0;
        return IstGueltig(kmh) ? (int)kmh : 0;
    }

    /// <summary>Kurs je Punkt zum Folgepunkt; der letzte Punkt übernimmt den Kurs seines Vorgängers.</summary>
    public static double[] Kurse(IReadOnlyList<VideoPunkt> seg)
    {
        // A segment with a single point keeps course 0.
        double[] kurse = new double[seg.Count];
        for (int i = 0; i < seg.Count; i++)
            if (i < seg.Count - 1) kurse[i] = seg[i].AlsGeo().BearingTo(seg[i + 1].AlsGeo());
            else if (i > 0) kurse[i] = kurse[i - 1];
        return kurse;
    }

    /// <summary>Gleitender Kreismittelwert über KursFenster Kurse.</summary>
    public static double GemittelterKurs(IReadOnlyList<double> kurse, int index)
    {
        if (kurse.Count == 0) return 0;
        // With fewer than KursFenster courses, no averaging happens and the clamped index's own
        // course is returned.
        if (kurse.Count < KursFenster) return kurse[Math.Clamp(index, 0, kurse.Count - 1)];
        // The window starts at index but is pulled back to fit. With 25 courses, index 20 starts
        // at 15 and averages courses 15 to 24.
        int start = index < kurse.Count - KursFenster ? index : kurse.Count - KursFenster;
        double sinus = 0, cosinus = 0;
        for (int i = start; i < start + KursFenster; i++)
        {
            double rad = kurse[i] * Math.PI / 180;
            cosinus += Math.Cos(rad);
            sinus += Math.Sin(rad);
        }
        // Summing unit vectors avoids wrap-around errors: 350° and 10° average to 0°, not 180°.
        // Adding 360 then taking modulo keeps the result in [0, 360).
        return ((Math.Atan2(sinus, cosinus) * 180 / Math.PI) + 360) % 360;
    }

    public static string DistanzText(double km, bool meilen) =>
        meilen ? Math.Round(km * 0.621371192237334, 2).ToString("0.00", CultureInfo.InvariantCulture) + "mi"
               : Math.Round(km, 2).ToString("0.00", CultureInfo.InvariantCulture) + "km";

    public static string ZeitText(DateTime? zeit, TimeSpan? fahrzeit = null)
    {
        // DateTime.MinValue is treated like a missing time.
        if (zeit is { } z && z != DateTime.MinValue) return Einheiten.Zeit(z);
        // Total hours are not wrapped at 24, so 26 h 5 min shows as "26:05".
        if (fahrzeit is { } f && f > TimeSpan.Zero) return ((int)f.TotalHours).ToString("00", CultureInfo.InvariantCulture) + ":" + f.Minutes.ToString("00", CultureInfo.InvariantCulture);
        return "00:00";
    }

    public static DateTime? Ortszeit(VideoPunkt p, VideoZeitQuelle quelle)
    {
        // Without a time or a zone lookup, the stored time is returned unchanged.
        if (!p.Zeit.HasValue || quelle.ZoneFuer == null) return p.Zeit;
        TimeZoneInfo zone = quelle.ZoneFuer(p.Latitude, p.Longitude);
        return TrackTimeZoneHelper.ToTrackTime(p.Zeit, zone);
    }

    /// <summary>
    /// Miles per hour are truncated, e.g. 100 km/h gives 62 mph.
    /// </summary>
    public static string TempoText(int kmh, bool meilen) =>
        meilen ? ((int)(kmh * 0.621371192237334)).ToString(CultureInfo.InvariantCulture) + " mph"
               : kmh.ToString(CultureInfo.InvariantCulture) + " km/h";

    public static string HoeheText(int? m, bool meilen = false) => m is { } h
        ? ((int)Math.Round(Einheiten.HoeheWert(h, meilen))).ToString(CultureInfo.InvariantCulture) + " " + Einheiten.HoehenEinheitFuer(meilen)
        : string.Empty;

    /// <summary>Gleichmäßig verteilte Dia-Stationen (in km) für n Bilder längs der Tour.</summary>
    public static IReadOnlyList<double> DiaPositionen(int anzahl, double gesamtKm)
    {
        if (anzahl <= 0) return Array.Empty<double>();
        // Stations start at km 0 and stop one step short of the end: 4 slides over 10 km sit at 0,
        // 2.5, 5 and 7.5.
        double schritt = gesamtKm / anzahl;
        return Enumerable.Range(0, anzahl).Select(k => schritt * k).ToList();
    }

    /// <summary>Index des Dias, dessen Station zuletzt vor dem aktuellen Kilometer liegt.</summary>
    public static int AktuellesDia(IReadOnlyList<double> positionen, double aktuellKm)
    {
        if (positionen.Count == 0) return -1;
        int idx = -1;
        double max = double.NegativeInfinity;
        for (int i = 0; i < positionen.Count; i++)
            if (positionen[i] < aktuellKm && positionen[i] > max)
            {
                idx = i;
                max = positionen[i];
            }
        // Returns the largest station strictly below the current km; positions need not be sorted.
        // When none lies below, as at km 0, the first slide is used. An empty list gives -1.
        return idx >= 0 ? idx : 0;
    }

    /// <summary>Nächstgelegener POI mit Bild zu einem Ort, nach Abstand sortiert; -1, wenn keiner ein Bild hat.</summary>
    public static int NaechsterPoi(IReadOnlyList<GeoLocation> pois, GeoLocation ort, Func<int, bool> hatBild)
    {
        // All POIs are sorted by distance, and the first one with an image wins. OrderBy is
        // stable, so equal distances keep list order.
        foreach ((int index, _) in pois.Select((p, i) => (Index: i, Abstand: p.DistanceTo(ort))).OrderBy(t => t.Abstand))
            if (hatBild(index))
                return index;
        return -1;
    }

    /// <summary>
    /// GPX enthält keine Angabe zur Einheit des Tempos.
    /// Vergleicht die gemessenen km/h (Abstand/Zeitdiff.) mit dem vorhandenen Tempo.
    /// Liegt das Verhältnis nahe 3.6, war das Tempo des GPX in m/s.
    /// </summary>
    /// <param name="punkte">Die Datenpunkte einer Tour</param>
    /// <param name="ersteller">Der Ersteller-Eintrag aus dem GPX</param>
    /// <returns>3.6, wenn das Tempo in m/s vorliegt, sonst 1</returns>
    public static double TempoFaktor(IReadOnlyList<VideoPunkt> punkte, string ersteller)
    {
        // Stored speeds of 0.5 or less are ignored, as they carry little unit information.
        List<double> vorhandene = punkte.Where(p => p.TempoKmh is double t && t > 0.5).Select(p => p.TempoKmh.Value).ToList();
        // With no usable stored speed, the default answer is m/s.
        if (vorhandene.Count == 0) return 3.6;

        List<double> gemessen = [];
        for (int i = 1; i < punkte.Count; i++)
        {
            if (!punkte[i - 1].Zeit.HasValue || !punkte[i].Zeit.HasValue) continue;
            double sek = (punkte[i].Zeit.Value - punkte[i - 1].Zeit.Value).TotalSeconds;
            // Time gaps of half a second or less are skipped to avoid inflated speeds.
            if (sek <= 0.5) continue;
            double km = (punkte[i - 1].AlsGeo().DistanceTo(punkte[i].AlsGeo()) / sek) * 3.6;
            if (km > 0.5 && IstGueltig(km)) gemessen.Add(km);
        }

        if (gemessen.Count >= 5)
        {
            // If the measured median is 36 km/h and the stored median is 10, the ratio 3.6 means
            // the stored values were m/s.
            double verhaeltnis = Median(gemessen) / Median(vorhandene);
            return Math.Abs(verhaeltnis - 3.6) < Math.Abs(verhaeltnis - 1.0) ? 3.6 : 1.0;
        }

        // With fewer than five measured speeds, only a creator entry containing the checked marker
        // selects km/h.
        return ersteller != null && ersteller.Contains("dorsatia", StringComparison.OrdinalIgnoreCase)
            ? 1.0
            : 3.6;
    }

    private static double Median(List<double> w)
    {
        // The list is sorted in place, so callers' lists are reordered.
        w.Sort();
        return w.Count % 2 == 1 ? w[w.Count / 2] : (w[w.Count / 2 - 1] + w[w.Count / 2]) / 2;
    }

    private static bool IstGueltig(double d) => !double.IsNaN(d) && !double.IsInfinity(d);
}

/// <summary>Ein Bild der Folge mit Spitze, Bildposition, Kameraposition und Cockpitwerten.</summary>
public sealed record FolgeBild(int Segment, int BisIndex, GeoLocation Spitze, double X, double Y, double KameraX, double KameraY, CockpitWerte Cockpit);

/// <summary>Eine Bildfolge mit ihrem Basisablauf, Kilometern je Bild und Zeitkonstante.</summary>
public sealed record FolgeAblauf(VideoAblauf Basis, IReadOnlyList<FolgeBild> Bilder, double KmJeBild, double ZeitkonstanteSek);
