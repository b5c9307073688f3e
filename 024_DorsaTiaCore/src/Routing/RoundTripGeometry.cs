using DorsaTia.Core.Helpers;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Routing;

/// <summary>
/// Änderungen, die Sackgassen-Ausreißer aus einer Punktfolge entfernen: Indizes der zu
/// entfernenden Punkte und Wendepunkte, die auf das Ende der doppelt gefahrenen Strecke
/// verlegt werden. Alle Indizes beziehen sich auf die ursprüngliche Reihenfolge.
/// </summary>
public sealed class DeadEndEdits
{
    public static readonly DeadEndEdits Leer = new(new HashSet<int>(), Array.Empty<(int, GeoLocation)>());

    public DeadEndEdits(IReadOnlySet<int> remove, IReadOnlyList<(int Index, GeoLocation Ziel)> relocate)
    {
        Remove = remove;
        Relocate = relocate;
    }

    /// <summary>Indizes der zu entfernenden Punkte.</summary>
    public IReadOnlySet<int> Remove { get; }

    /// <summary>Wendepunkte und ihr neuer Ort.</summary>
    public IReadOnlyList<(int Index, GeoLocation Ziel)> Relocate { get; }

    public bool IstLeer => Remove.Count == 0 && Relocate.Count == 0;
}

/// <summary>
/// Geometrie der Rundtour: erkennt Sackgassen – Stellen, an denen die Strecke hinaus und
/// auf demselben Weg zurück führt. Ein Punkt ist ein Kandidat, wenn seine beiden Nachbarn
/// einander näher liegen als jeder von ihnen ihm. Vom Kandidaten aus wird nach beiden Seiten
/// gegangen, solange Vor- und Nachpunkt weniger als <see cref="HoechsterAbstandMeter"/>
/// auseinander liegen und ihre Kurse zum Wendepunkt um höchstens
/// <see cref="HoechsteKursAbweichungGrad"/> Grad abweichen; diese Paare sind die doppelt
/// gefahrene Strecke.
/// </summary>
public static class RoundTripGeometry
{
    /// <summary>Größter Abstand zwischen Hin- und Rückweg (500 m).</summary>
    public const double HoechsterAbstandMeter = 500;

    /// <summary>Größte Kursabweichung zwischen Hin- und Rückweg.</summary>
    public const double HoechsteKursAbweichungGrad = 5;

    /// <summary>Die Punkte, die als Sackgasse entfernt würden (Indizes, aufsteigend).</summary>
    public static IReadOnlyList<int> SackgassenPunkte(IReadOnlyList<GeoLocation> punkte)
        => FindDeadEndEdits(punkte).Remove.OrderBy(i => i).ToList();

    /// <summary>
    /// Plant das Entfernen der Sackgassen. <paramref name="fortschritt"/> erhält (erledigt, gesamt)
    /// während der Suche nach Kandidaten; ein Abbruch liefert den bis dahin gefundenen Plan.
    /// </summary>
    public static DeadEndEdits FindDeadEndEdits(IReadOnlyList<GeoLocation> punkte, Action<int, int>? fortschritt = null, CancellationToken abbruch = default)
    {
        if (punkte == null || punkte.Count < 3)
            return DeadEndEdits.Leer;

        // Kandidaten: die Nachbarn liegen einander näher als dem Punkt selbst.
        var kandidaten = new List<int>();
        int gesamt = punkte.Count;
        for (int i = 1; i < gesamt - 1; i++)
        {
            if (abbruch.IsCancellationRequested)
                break;
            fortschritt?.Invoke(i, gesamt);

            double dl = punkte[i - 1].DistanceTo(punkte[i + 1]);
            double dv = punkte[i].DistanceTo(punkte[i + 1]);
            double dvl = punkte[i].DistanceTo(punkte[i - 1]);
            if (dl < dv && dl < dvl)
                kandidaten.Add(i);
        }

        var entfernen = new HashSet<int>();
        var verlegen = new List<(int Index, GeoLocation Ziel)>();
        foreach (int wende in kandidaten)
        {
            if (abbruch.IsCancellationRequested)
                break;
            if (entfernen.Contains(wende))
                continue;

            GeoLocation spitze = punkte[wende];
            int vor = wende - 1;
            int nach = wende + 1;
            bool sackgasse = true;
            bool verlegt = false;

            while (punkte[vor].DistanceTo(punkte[nach]) < HoechsterAbstandMeter)
            {
                entfernen.Add(vor);
                entfernen.Add(nach);
                // The turn point moves onto the far end of the stretch driven twice.
                spitze = punkte[nach];
                verlegt = true;

                vor--;
                nach++;
                if (vor < 0 || nach >= gesamt
                    || BearingHelper.GetBearingDiff(punkte[vor].BearingTo(spitze), punkte[nach].BearingTo(spitze)) > HoechsteKursAbweichungGrad)
                {
                    sackgasse = false;
                    break;
                }
            }

            if (sackgasse)
                entfernen.Add(wende);
            else if (verlegt)
                verlegen.Add((wende, spitze));
        }

        if (entfernen.Count == 0 && verlegen.Count == 0)
            return DeadEndEdits.Leer;
        return new DeadEndEdits(entfernen, verlegen);
    }
}
