namespace DorsaTia.Core.Teilen;

using Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

/// <summary>
/// Laesst beim Teilen eine KI eine Beschreibung der Route schreiben.
/// </summary>
public static class KiDokumentAblauf
{
    /// <summary>
    /// Ergaenzt die noetigen Adressen, nimmt auf Wunsch nahe Sehenswuerdigkeiten dazu und
    /// stellt die Anfrage an die KI.
    /// </summary>
    /// <param name="route">die Route, die beschrieben wird.</param>
    /// <param name="kartenPois">Sehenswuerdigkeiten auf der Karte.</param>
    /// <param name="optionen">Einstellungen der Beschreibung.</param>
    /// <param name="vorlagen">Vorlagen fuer die Routenpunkte.</param>
    /// <param name="shapingEingeschaltet">ob Shaping eingeschaltet ist.</param>
    /// <param name="orte">Aufloesung von Koordinaten zu Adressen.</param>
    /// <param name="anfrage">die Anfrage an die KI: Prompt, Hoechstzahl der Tokens, Temperatur.</param>
    public static async Task<string> BeschreibungAsync(
        TeilenRoute route, IReadOnlyList<TeilenPoi> kartenPois,
        KiDokumentOptionen optionen, IReadOnlyList<AIOption> vorlagen, bool shapingEingeschaltet,
        ITeilenOrtsaufloesung orte,
        Func<string, int, double, Task<string>> anfrage)
    {
        // Addresses must be filled first, because the prompt built below reads them from the route
        // points.
        await AdressenErgaenzenAsync(route, optionen, vorlagen, shapingEingeschaltet, orte);

        var kiPois = new List<KiPoi>();
        if (optionen.PoisEinbeziehen)
            foreach (var p in kartenPois)
            {
                // Sets the distances on the POI itself; the filter below depends on them.
                PoiAbstaende.ZurRoute(p, route, shapingEingeschaltet);
                // Only POIs within 1 km of the route are kept; a POI at exactly 1.0 km still
                // counts.
                if (p.DistanzZurRouteKm > 1.0)
                    continue;
                // The lookup runs only when the POI has no address, and it writes the result back
                // onto the map POI.
                if (!p.HatAdresse)
                    p.Adresse = await orte.AdresseAsync(p.Latitude, p.Longitude);
                kiPois.Add(new KiPoi
                {
                    Name = p.Name, Beschreibung = p.Beschreibung, Adresse = p.Adresse,
                    DistanzZumStartKm = p.DistanzZumStartKm, DistanzZurRouteKm = p.DistanzZurRouteKm,
                });
            }

        // The returned text, plus the units request and the plain-text request, becomes the whole
        // prompt.
        var prompt = KiDokumentPrompt.Baue(route, kiPois, optionen, vorlagen, shapingEingeschaltet);
        return await anfrage(
            prompt + KiDokumentPrompt.EinheitenBitte + " Please format the response as plain text.",
            optionen.MaxTokens,
            optionen.Temperatur);
    }

    /// <summary>
    /// Ergaenzt fehlende Adressen an Start und Ziel sowie an jedem Punkt, fuer den eine Vorlage
    /// greift, samt dem jeweils folgenden Punkt.
    /// </summary>
    static async Task AdressenErgaenzenAsync(TeilenRoute route, KiDokumentOptionen optionen,
        IReadOnlyList<AIOption> vorlagen, bool shaping, ITeilenOrtsaufloesung orte)
    {
        var wichtig = new HashSet<TeilenRoutenpunkt>();
        // An empty route has no start or end; with one point, start and end are the same point.
        if (route.Punkte.Count > 0) { wichtig.Add(route.Punkte[0]); wichtig.Add(route.Punkte[^1]); }
        for (var i = 0; i < route.Punkte.Count; i++)
            if (KiDokumentPrompt.Vorlage(vorlagen, route.Punkte[i], optionen, shaping) != null)
            {
                // The point after a templated point is needed too, probably because the template
                // also names where the leg leads.
                wichtig.Add(route.Punkte[i]);
                if (i + 1 < route.Punkte.Count) wichtig.Add(route.Punkte[i + 1]);
            }

        // Goes in route order so lookups run one at a time; points that already have an address
        // cost no lookup.
        foreach (var p in route.Punkte.Where(wichtig.Contains))
            if (string.IsNullOrEmpty(p.Adresse))
                p.Adresse = await orte.AdresseAsync(p.Latitude, p.Longitude);
    }
}

/// <summary>Einstellungen der KI-Beschreibung.</summary>
public sealed class KiDokumentOptionen
{
    /// <summary>Erzaehlperspektive der Beschreibung.</summary>
    public AIDescriptionPerspectiveEnum Perspektive { get; set; }

    /// <summary>Wie ausfuehrlich die Beschreibung wird.</summary>
    public AIDescriptionDetailsEnum Details { get; set; }

    /// <summary>Welche Routenpunkte beschrieben werden.</summary>
    public AIDescriptionRoutePointTypeEnum Punktart { get; set; }

    /// <summary>Ob Sehenswuerdigkeiten nahe der Route einfliessen.</summary>
    public bool PoisEinbeziehen { get; set; }

    /// <summary>Mit Zusammenfassung.</summary>
    public bool Zusammenfassung { get; set; }

    /// <summary>Mit Einleitung.</summary>
    public bool Intro { get; set; }

    /// <summary>Mit Schluss.</summary>
    public bool Outro { get; set; }

    /// <summary>Sprache der Beschreibung als Kultur-Code.</summary>
    public string SpracheIso { get; set; } = "de-DE";

    /// <summary>Hoechstzahl der Tokens der Antwort, nach Detailstufe.</summary>
    public int MaxTokens =>
        Details switch
        {
            AIDescriptionDetailsEnum.Low => 2048,
            AIDescriptionDetailsEnum.Medium => 4096,
            AIDescriptionDetailsEnum.High => 8192,
            AIDescriptionDetailsEnum.Max => 16384,
            _ => throw new NotSupportedException(),
        };

    /// <summary>Der englische Name der Sprache.</summary>
    public string SpracheEnglisch => KiDokumentPrompt.SpracheEnglisch(SpracheIso);

    /// <summary>Temperatur der KI-Anfrage.</summary>
    public double Temperatur { get; set; } = 1.0;
}

/// <summary>Eine Sehenswuerdigkeit, wie sie in die Anfrage eingeht.</summary>
public sealed class KiPoi
{
    /// <summary>Name.</summary>
    public string Name { get; set; }

    /// <summary>Beschreibung.</summary>
    public string Beschreibung { get; set; }

    /// <summary>Adresse.</summary>
    public string Adresse { get; set; }

    /// <summary>Abstand zum Start in km.</summary>
    public double? DistanzZumStartKm { get; set; }

    /// <summary>Abstand zur Route in km.</summary>
    public double? DistanzZurRouteKm { get; set; }
}
