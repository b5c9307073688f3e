/*
 * Pure helpers for dragging route points in a list. They compute the drop index, detect an edge
 * band where further scrolling is possible, and derive an auto-scroll interval.
 */
using System;

namespace DorsaTia.App.ViewModels.RouteEditor;

public static class RoutenpunktZiehen
{
    public const double RandBreite = 34.0;
    private const double RampeBeginntNachSekunden = 0.8;
    private const double RampeDauertSekunden = 2.2;
    private const double KuerzesterTakt = 40.0;

    public static int BerechneZielIndex(int von, int zielIndex, bool oben, int anzahl)
    {
        if (anzahl <= 0)
            return 0;

        int ziel;
        // A negative target means dropping after the last item. Dropping on the lower half moves
        // the target down one. If the dragged item came from above, the target moves back one
        // because its old slot closes. For example, 1 dropped below 3 of 5 gives 3.
        if (zielIndex < 0)
        {
            ziel = anzahl - 1;
        }
        else
        {
            ziel = zielIndex;
            if (!oben)
                ziel++;
            if (von < ziel)
                ziel--;
        }

        if (ziel < 0)
            ziel = 0;
        if (ziel > anzahl - 1)
            ziel = anzahl - 1;
        return ziel;
    }

    public static void BestimmeRandlauf(double y, double hoehe, double offset, double rollweg,
        out int richtung, out double tiefe)
    {
        richtung = 0;
        tiefe = 0;
        if (rollweg <= 0 || hoehe <= 0)
            return;

        // The band is at most half the height, so the two bands cannot overlap. Depth runs from 0
        // at the band's inner edge to 1 at the border.
        var rand = Math.Min(RandBreite, hoehe / 2.0);
        if (y < rand && offset > 0)
        {
            richtung = -1;
            tiefe = (rand - y) / rand;
        }
        else if (y > hoehe - rand && offset < rollweg)
        {
            richtung = 1;
            tiefe = (y - (hoehe - rand)) / rand;
        }
        else
            return;

        if (tiefe < 0) tiefe = 0;
        if (tiefe > 1) tiefe = 1;
    }

    public static double TaktInMillisekunden(double tiefe, double verweildauerSekunden)
    {
        if (tiefe < 0) tiefe = 0;
        if (tiefe > 1) tiefe = 1;

        // Depth 1 with 3 s dwell gives 140 × 0.25 = 35 ms, which is raised to 40. Depth 0 before
        // 0.8 s dwell gives 420 ms.
        var basis = 420.0 - 280.0 * tiefe;
        var rampe = (verweildauerSekunden - RampeBeginntNachSekunden) / RampeDauertSekunden;
        if (rampe < 0) rampe = 0;
        if (rampe > 1) rampe = 1;

        var takt = basis * (1.0 - 0.75 * rampe);
        return takt < KuerzesterTakt ? KuerzesterTakt : takt;
    }
}
