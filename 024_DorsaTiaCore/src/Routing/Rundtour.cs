using System;
using System.Collections.Generic;
using System.Linq;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Routing;

/// <summary>
/// Reine Bausteine der Rundtouren-Erzeugung – ohne Karte, ohne UI, damit jeder
/// Baustein allein geprüft werden kann.
/// </summary>
public static class Rundtour
{
    /// <summary>Obergrenze der Luftlinie Start↔Ende in km, bis zu der ein EINZELNER
    /// Track als Rundtour gilt.</summary>
    public const double MaxStartEndeAbstandKm = 1d;

    /// <summary>Obergrenze der Luftlinie Start↔Ende in km, bis zu der AGGREGIERTE
    /// Teilstrecken noch als geschlossene Runde gelten. Großzügiger als bei
    /// einzelnen Tracks.</summary>
    public const double MaxStartEndeAbstandKmZumVerlegen = 2.0;

    /// <summary>Ab so vielen gefundenen Sackgassen-Punkten lohnt der zweite
    /// Durchgang (streng größer).</summary>
    public const int SackgassenSchwelle = 20;

    /// <summary>Höchstzahl der Wegpunkte je Anfrage, Start und Ziel eingeschlossen.</summary>
    public const int MaxWegpunkte = 29;

    /// <summary>
    /// Ist die Track-Linie eine Rundtour? Start und Ende liegen näher als
    /// <see cref="MaxStartEndeAbstandKm"/> beieinander, und die Länge ist mehr als
    /// doppelt so groß wie der Start-Ende-Abstand.
    /// </summary>
    public static bool IstRundtour(double laengeKm, double startEndeAbstandKm)
        => laengeKm > 0 && startEndeAbstandKm < laengeKm && startEndeAbstandKm < MaxStartEndeAbstandKm && laengeKm > startEndeAbstandKm * 2;

    /// <summary>
    /// Ist eine aggregierte (aus mehreren Teilstrecken zusammengesetzte) Streckenfolge
    /// eine geschlossene Runde? Voraussetzungen: mehr als 4 Punkte UND Start/Ende liegen
    /// weniger als <see cref="MaxStartEndeAbstandKmZumVerlegen"/> Luftlinie auseinander.
    /// </summary>
    public static bool IstGeschlosseneRunde(int anzahlPunkte, double startEndeAbstandKm)
        => anzahlPunkte > 4 && startEndeAbstandKm < MaxStartEndeAbstandKmZumVerlegen;

    /// <summary>
    /// Braucht das Sackgassenvermeiden einen zweiten Durchgang? Nur wenn es
    /// eingeschaltet ist und mehr als <see cref="SackgassenSchwelle"/>
    /// Sackgassen-Punkte gefunden wurden.
    /// </summary>
    public static bool BrauchtZweitenDurchgang(bool sackgassenVermeiden, int sackgassenPunkte)
        => sackgassenVermeiden && sackgassenPunkte > SackgassenSchwelle;
    /// <summary>
    /// Darf eine Rundtour im aktuellen Zustand erzeugt werden? Mit verfügbarem
    /// Offline-Verfahren immer, sonst weder offline noch in der Free-Variante.
    /// </summary>
    public static bool DarfErzeugtWerden(bool istOffline, bool istFreeEdition, bool offlineAlgorithmusVerfuegbar = false)
        => offlineAlgorithmusVerfuegbar || (!istOffline && !istFreeEdition);

    /// <summary>
    /// Die alte Routingprofil-Liste kennt noch Auto-Varianten mit Ausweichen im Namen.
    /// Liefert für diese Profile den jeweiligen Ausweich-Zustand (Autobahn, Fähren,
    /// Mautstraßen); alle anderen Profile weichen nichts aus.
    /// </summary>
    public static (bool Autobahn, bool Faehren, bool Mautstrassen) AvoidsFuerProfil(string? graphHopperProfil) => graphHopperProfil switch
    {
        "car_avoid_motorway" => (true, false, false),
        "car_avoid_ferry" => (false, true, false),
        "car_avoid_toll" => (false, false, true),
        _ => (false, false, false),
    };

    /// <summary>
    /// Welche Fortbewegungsart eine Rundtour verwendet.
    /// Profilname → Fortbewegungsart; alte Auto-Varianten und Unbekanntes → Auto.
    /// </summary>
    public static TravelModeEnum FortbewegungFuerProfil(string? graphHopperProfil) => graphHopperProfil switch
    {
        "car" or "car_avoid_motorway" or "car_avoid_ferry" or "car_avoid_toll" => TravelModeEnum.Car,
        "small_truck" => TravelModeEnum.SmallTruck,
        "truck" => TravelModeEnum.Truck,
        "scooter" => TravelModeEnum.Scooter,
        "foot" => TravelModeEnum.Walking,
        "hike" => TravelModeEnum.Hiking,
        "bike" => TravelModeEnum.Bicycle,
        "mtb" => TravelModeEnum.MountainBike,
        "racingbike" => TravelModeEnum.RacingBike,
        _ => TravelModeEnum.Car,
    };

    /// <summary>Die Punktstellen, die als Wegpunkte ausgewählt werden: immer der
    /// erste und der letzte Punkt, dazwischen Punkte in gleichem Abstand, insgesamt
    /// höchstens <paramref name="maxWegpunkte"/>.</summary>
    public static IReadOnlyList<int> WegpunktStellen(int anzahlPunkte, int maxWegpunkte)
    {
        // No points gives no waypoints, and a single point gives just index 0.
        if (anzahlPunkte <= 0)
            return Array.Empty<int>();
        if (anzahlPunkte == 1)
            return new[] { 0 };

        // The SortedSet keeps indices ascending and absorbs duplicates of the start and end index.
        var stellen = new SortedSet<int> { 0, anzahlPunkte - 1 };
        // With maxWegpunkte of 2 or less, only the first and last point are chosen.
        if (anzahlPunkte > 2 && maxWegpunkte > 2)
        {
            // Schrittweite zwischen zwei ausgewählten Punkten.
            int schritt = Math.Max(1, (anzahlPunkte - 1) / (maxWegpunkte - 1));
            for (int i = schritt; i < anzahlPunkte - 1 && stellen.Count < maxWegpunkte; i += schritt)
                stellen.Add(i);
        }
        return stellen.ToList();
    }

    /// <summary>Luftlinie zwischen erstem und letztem Punkt in km; 0 bei weniger
    /// als zwei Punkten.</summary>
    public static double StartEndeAbstandKm(IReadOnlyList<GeoLocation> punkte)
        => punkte is { Count: >= 2 } ? punkte[0].DistanceTo(punkte[^1]) / 1000.0 : 0;
}
