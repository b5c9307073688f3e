using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Routing;

/// <summary>
/// Rundtour ohne serverseitige Rundtour-Funktion: ein Kranz aus Wegpunkten auf einem Kreis,
/// der durch den Start geht, wird vom Routing-Anbieter geplant; der Radius wird nachgestellt,
/// bis die Strecke passt.
/// </summary>
public static class RundtourOffline
{
    /// <summary>
    /// This is the mean Earth radius in km; it converts the distance into an angle for the
    /// spherical formula.
    /// </summary>
    private const double ErdradiusKm = 6371.0088;

    /// <summary>Erwarteter Umweg gegenüber der Kreislinie (rund 25 %).</summary>
    public const double Umwegfaktor = 1.25;
    /// <summary>Ecken des Kranzes, der Start eingeschlossen.</summary>
    public const int Kranzpunkte = 5;
    /// <summary>Höchstens so weit (relativ) darf das Ergebnis von der Zielstrecke abweichen;
    /// darüber hinaus wird nachgestellt.</summary>
    public const double Genauigkeit = 0.08;
    /// <summary>Harte Grenze für die nachstellenden Durchgänge. Wird sie ausgeschöpft,
    /// gewinnt die beste Annäherung (<see cref="BaueAsync"/>).</summary>
    public const int MaxDurchgaenge = 3;

    /// <summary>Welcher Radius ergibt den Kranz, der <paramref name="zielKm"/> erwarten
    /// lässt – bei <paramref name="umwegfaktor"/> Umweg auf der Linie. Ein Umwegfaktor
    /// unter 1 wird als 1 genommen.</summary>
    public static double RadiusKm(double zielKm, double umwegfaktor = Umwegfaktor)
        => zielKm <= 0 ? 0 : zielKm / (2 * Math.PI * Math.Max(1.0, umwegfaktor));

    /// <summary>Ein Punkt in <paramref name="entfernungKm"/> Luftlinie von <paramref name="von"/>
    /// aus in Richtung <paramref name="richtungGrad"/> (Azimut, direkte Formel auf der Kugel).</summary>
    public static GeoLocation Versetze(GeoLocation von, double richtungGrad, double entfernungKm)
    {
        double d = entfernungKm / ErdradiusKm;
        double theta = richtungGrad * Math.PI / 180.0;
        double lat1 = von.Latitude * Math.PI / 180.0;
        double lon1 = von.Longitude * Math.PI / 180.0;

        double lat2 = Math.Asin(Math.Sin(lat1) * Math.Cos(d) + Math.Cos(lat1) * Math.Sin(d) * Math.Cos(theta));
        double lon2 = lon1 + Math.Atan2(Math.Sin(theta) * Math.Sin(d) * Math.Cos(lat1), Math.Cos(d) - Math.Sin(lat1) * Math.Sin(lat2));

        // Länge in den Bereich -180° bis 180° bringen.
        double laengeGrad = (lon2 * 180.0 / Math.PI + 540.0) % 360.0 - 180.0;
        return new GeoLocation(lat2 * 180.0 / Math.PI, laengeGrad);
    }

    /// <summary>Rundtour in einem Aufruf: Radius nach der Faustformel
    /// (<see cref="RadiusKm"/>), dann als Kranz um den Start planen und nachstellen.</summary>
    /// <remarks>
    /// Nachstellen per Proportion: Aus dem Ergebnis der letzten Fahrt folgt
    /// <c>Radius_neu = Radius_alt × (Länge_Soll / Länge_aktuell)</c>, gedeckelt auf
    /// höchstens 60 % kleineren bzw. größeren Radius je Durchgang.
    /// </remarks>
    public static async Task<RouteResult?> BaueAsync(IRoutingProvider anbieter, GeoLocation start, double richtungGrad, double zielKm, RoutingOptions optionen,
                                                     int punkte = Kranzpunkte, int maxDurchgaenge = MaxDurchgaenge, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(anbieter, nameof(anbieter));

        double radius = RadiusKm(zielKm);
        RouteResult? beste = null;
        double besteAbweichung = double.MaxValue;
        int durchgang = 0;
        // At least one pass always runs, even when maxDurchgaenge is 0 or negative.
        while (durchgang < Math.Max(1, maxDurchgaenge))
        {
            ct.ThrowIfCancellationRequested();
            var kranz = Kranz(start, richtungGrad, radius, punkte);
            RouteResult ergebnis = await anbieter.CalculateRouteAsync(kranz, optionen, ct);
            // When the provider reports no distance, the length of the returned line is used
            // instead.
            double laenge = ergebnis.DistanceMeters > 0
                ? ergebnis.DistanceMeters / 1000.0
                : ergebnis.Points is { Count: > 1 } ? LaengeKm(ergebnis.Points) : 0;
            // Without a usable length there is nothing to steer by, and dividing by it would fail,
            // so the raw result is returned.
            if (laenge <= 0)
                return ergebnis;

            double abweichung = Math.Abs(laenge - zielKm) / zielKm;
            if (abweichung < besteAbweichung)
            {
                besteAbweichung = abweichung;
                beste = ergebnis;
            }
            if (abweichung <= Genauigkeit)
                break;

            // Radius folgt der Länge linear; höchstens 60 % kleiner bzw. größer je Durchgang.
            double steuerung = Math.Clamp(zielKm / laenge, 0.4, 1.6);
            radius *= steuerung;
            durchgang++;
        }
        // After the last pass, this is the closest result found, which is not necessarily the one
        // from the last pass.
        return beste;
    }

    /// <summary>Der Kranz: der Start, dann die übrigen Ecken eines regelmäßigen Vielecks mit
    /// <paramref name="punkte"/> Ecken auf einem Kreis mit <paramref name="radiusKm"/>, dessen
    /// Mittelpunkt in <paramref name="richtungGrad"/> vom Start liegt, und zuletzt wieder der
    /// Start.</summary>
    public static List<GeoLocation> Kranz(GeoLocation start, double richtungGrad, double radiusKm, int punkte = Kranzpunkte)
    {
        var kranz = new List<GeoLocation> { start };
        // With a zero radius or fewer than 2 corners, the request is just start → start, so it
        // still has two points.
        if (radiusKm <= 0 || punkte < 2)
        {
            kranz.Add(start);
            return kranz;
        }

        // "erster" is the circle's centre, radiusKm away from the start in richtungGrad.
        var erster = Versetze(start, richtungGrad, radiusKm);
        // Seen from the centre, the start lies in the opposite direction; that is corner 0.
        double gegenrichtung = (richtungGrad + 180.0) % 360.0;
        // The loop starts at i = 1 because corner 0 is the start itself, already in the list. Each
        // further corner is 360/punkte degrees on, e.g. 72° for 5 corners.
        for (int i = 1; i < punkte; i++)
            kranz.Add(Versetze(erster, (gegenrichtung + i * 360.0 / punkte) % 360.0, radiusKm));

        kranz.Add(start);
        return kranz;
    }

    /// <summary>Länge eines Linienzugs in km (Summe der Luftlinien zwischen den Punkten).</summary>
    public static double LaengeKm(IReadOnlyList<GeoLocation> punkte)
    {
        double meter = 0;
        for (int i = 1; i < punkte.Count; i++)
            meter += punkte[i - 1].DistanceTo(punkte[i]);
        return meter / 1000.0;
    }
}
