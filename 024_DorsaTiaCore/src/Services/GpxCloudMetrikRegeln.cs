using System;
using System.Collections.Generic;
using System.Linq;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Services;

/// <summary>
/// Reine Berechnungs-/Regel-Logik fuer <see cref="GpxCloudMetriken"/>. Keine
/// Dateizugriffe -- damit testbar und auf jeder Server-Plattform verwendbar.
/// </summary>
public static class GpxCloudMetrikRegeln
{
    /// <summary>
    /// Rundtourfahrt, wenn ErstesLetztesTrackPunktAbstand kleiner als die GPX
    /// Distanz und kleiner als 1 km ist UND DISTANZ &gt; 2 x Start-Ende-Abstand.
    /// </summary>
    public static bool? IstRundtour(double? distanzKm, double? startEndeAbstandKm)
    {
        // Zero or negative distance, or an unknown start-end gap, gives null rather than false, so
        // callers can tell "unknown" from "not a round trip".
        if (!distanzKm.HasValue || distanzKm.Value <= 0 || !startEndeAbstandKm.HasValue) return null;

        var start = startEndeAbstandKm.Value;
        // All three conditions must hold: a 0.8 km gap on a 1.5 km track fails the last test (1.5
        // is not greater than 1.6), so short out-and-back snippets are not counted.
        return start < distanzKm.Value && start < 1 && distanzKm.Value > start * 2;
    }

    /// <summary>
    /// Bergig, wenn der Höhenunterschied Max-Höhe zu Min-Höhe grösser als 1000 m ist
    /// UND mehr als 30 Höhenmeter je Kilometer aufgelaufen sind.
    /// </summary>
    public static bool? IstBergig(double? distanzKm, double? hoehenmeterGesamt, double? maxHoehe, double? minHoehe)
    {
        if (!distanzKm.HasValue || distanzKm.Value <= 0 || !hoehenmeterGesamt.HasValue || !maxHoehe.HasValue || !minHoehe.HasValue)
            return null;

        // A spread of exactly 1000 m is not enough; only then does the climb rate decide, e.g.
        // 1800 m over 50 km is 36 m/km, so the result is true.
        if (maxHoehe.Value - minHoehe.Value > 1000)
            return hoehenmeterGesamt.Value / distanzKm.Value > 30;

        return false;
    }

    /// <summary>
    /// Bergigkeit = aufgelaufene Höhenmeter je Kilometer, auf ganze Meter gerundet.
    /// Null bei fehlender/unbrauchbarer Distanz oder fehlender Höhe.
    /// </summary>
    public static double? Bergigkeit(double? hoehenmeterGesamt, double? distanzKm)
    {
        // Zero climb yields null, not 0, so flat tracks show no value instead of "0 Hm/km".
        if (!distanzKm.HasValue || distanzKm.Value <= 0 || !hoehenmeterGesamt.HasValue || hoehenmeterGesamt.Value <= 0)
            return null;

        // Auf ganze Meter gerundet -- "18 Hm/km" statt
        // "18,22542372881356 Hm/km" in der Cloud-Tabelle/-Kachel.
        return Math.Round(hoehenmeterGesamt.Value / distanzKm.Value);
    }

    /// <summary>Streckenlaenge in km -- Summe der Distanzen aufeinanderfolgender Punkte.</summary>
    public static double StreckeKm(IList<GpxPoint> punkte)
    {
        // Fewer than two points have no segment, so the length is 0 rather than null.
        if (punkte == null || punkte.Count < 2) return 0;
        double total = 0;
        for (int i = 1; i < punkte.Count; i++)
            total += punkte[i].GetDistanceFrom(punkte[i - 1]);
        return total;
    }

    /// <summary>
    /// Fuellt die aus Track-Punkten ableitbaren Metriken (Rundtour, Hoehen,
    /// Bergigkeit, Kurven) nach. Bereits gesetzte Metriken (z.B. Kurven aus dem
    /// GPX-Header) bleiben erhalten; die Maximalhoehe umfasst den vorhandenen
    /// Wert und die Hoehen der Punkte.
    /// </summary>
    public static GpxCloudMetriken AusGeometrie(IList<GpxPoint> punkte, GpxCloudMetriken basis)
    {
        if (punkte == null || punkte.Count == 0)
        {
            // Ohne Geometrie wird nur die Bergigkeit aus Hoehenmetern und
            // Distanz berechnet.
            return basis with { Mountainousness = Bergigkeit(basis.ElevationDeltaTotal, basis.DistanceKm) };
        }

        // The start-end gap uses only the first and last point, whatever order the list holds.
        var first = punkte[0];
        var last = punkte[^1];
        var startToEnd = first.GetDistanceFrom(last);

        // The maximum starts from the existing value so a higher header value survives, while the
        // minimum comes only from points; points without elevation are skipped, and if none has
        // one the minimum stays null and IsMountainous becomes null.
        double? minElev = null, maxElev = basis.MaxElevation;
        foreach (var p in punkte)
        {
            if (p.Elevation is { } elev)
            {
                if (!minElev.HasValue || elev < minElev.Value) minElev = elev;
                if (!maxElev.HasValue || elev > maxElev.Value) maxElev = elev;
            }
        }

        // Kurven und Kurvigkeit nur berechnen, wenn kein Wert vorhanden ist --
        // vorhandene Quelldaten haben Vorrang.
        var kurven = basis.CurvesTotal;
        var kurvigkeit = basis.Curviness;
        // The curve calculation runs if either value is missing, but ??= below keeps any value
        // already set, so one known value is never overwritten by the computed one.
        if (!kurven.HasValue || !kurvigkeit.HasValue)
        {
            var (kurvenProKm, kurvigkeitGrad) = RouteMetrics.CalcCurves(punkte
                .Select(p => new GeoLocation(p.Latitude, p.Longitude, null))
                .ToList());
            kurven ??= kurvenProKm;
            kurvigkeit ??= kurvigkeitGrad;
        }

        // Flags already in basis win over computed ones; MaxElevation is always replaced by the
        // merged maximum.
        return basis with
        {
            IsRoundtrip = basis.IsRoundtrip ?? IstRundtour(basis.DistanceKm, startToEnd),
            IsMountainous = basis.IsMountainous ?? IstBergig(basis.DistanceKm, basis.ElevationDeltaTotal, maxElev, minElev),
            Mountainousness = basis.Mountainousness ?? Bergigkeit(basis.ElevationDeltaTotal, basis.DistanceKm),
            MaxElevation = maxElev,
            CurvesTotal = kurven,
            Curviness = kurvigkeit,
        };
    }
}
