using System;
using System.Collections.Generic;
using System.Linq;

using DorsaTia.Core.Models;

namespace DorsaTia.Core.Helpers;

/// <summary>
/// Regelkern der Track-Animation: welche Punkte eines Segments ein Bild bekommen.
/// Ein Bild entsteht alle <c>skipFaktor</c> Punkte sowie immer am ersten und letzten
/// Punkt eines Segments; ein Strich verbindet nie zwei Segmente.
/// </summary>
public static class Animationsschritte
{
    /// <summary>Die wählbaren Überspringfaktoren (Tempo-Auswahl der Einstellungen).</summary>
    public static readonly IReadOnlyList<int> SkipFaktoren = new[] { 1, 2, 3, 5, 10, 20, 30 };

    /// <summary>Vorgabe, wenn kein oder ein nicht wählbarer Faktor gespeichert ist.</summary>
    public const int StandardSkipFaktor = 5;

    /// <summary>Ein Bild der Animation: Segment-Index und letzter gezeichneter Punkt-Index.</summary>
    public sealed record Animationsschritt(int Segment, int BisIndex);

    /// <summary>Die Segmente der Tour und die Bilder, in der Reihenfolge ihres Zeigens.</summary>
    public sealed class Animationsplan
    {
        public Animationsplan(IReadOnlyList<IReadOnlyList<GeoLocation>> segmente, IReadOnlyList<Animationsschritt> bilder)
        {
            Segmente = segmente;
            Bilder = bilder;
        }

        public IReadOnlyList<IReadOnlyList<GeoLocation>> Segmente { get; }
        public IReadOnlyList<Animationsschritt> Bilder { get; }
    }

    /// <summary>Ein nicht wählbarer Faktor wird zur Vorgabe 5.</summary>
    public static int GueltigerSkipFaktor(int faktor) =>
        SkipFaktoren.Contains(faktor) ? faktor : StandardSkipFaktor;

    /// <summary>
    /// Plant die Bilder: je Segment der erste Punkt, dann jeder <paramref name="skipFaktor"/>-te
    /// Punkt und der letzte Punkt. Leere Segmente bekommen kein Bild; ein Faktor unter 1 zählt als 1.
    /// </summary>
    public static Animationsplan Planen(IReadOnlyList<IReadOnlyList<GeoLocation>> segmente, int skipFaktor)
    {
        segmente ??= Array.Empty<IReadOnlyList<GeoLocation>>();
        int faktor = Math.Max(1, skipFaktor);
        var bilder = new List<Animationsschritt>();
        for (int s = 0; s < segmente.Count; s++)
        {
            int anzahl = segmente[s]?.Count ?? 0;
            int zaehler = 0;
            for (int i = 0; i < anzahl; i++)
            {
                zaehler++;
                if (i == 0 || i == anzahl - 1 || zaehler >= faktor)
                {
                    bilder.Add(new Animationsschritt(s, i));
                    zaehler = 0;
                }
            }
        }

        return new Animationsplan(segmente, bilder);
    }
}
