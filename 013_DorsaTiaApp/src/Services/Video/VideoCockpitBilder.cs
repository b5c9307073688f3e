using System.Linq;
using DorsaTia.App.ViewModels.Video;
using DorsaTia.Core.Models;
using DorsaTia.Core.Video;

namespace DorsaTia.App.Services.Video;

/// <summary>
/// Verteilt die im Plan-Schritt geladenen Bilder auf den Cockpit-Verlauf
/// (zwei Bildzeilen, Kilometer-Skalierung wie im <see cref="CockpitViewModel"/>).
/// </summary>
public sealed class VideoCockpitBilder
{
    /// <summary>Initialisiert das Objekt mit Grunddaten und Abhängigkeiten; reine Vorbereitung ohne Datei-, UI- oder Laufzeitseiteneffekte. (Konstruktor)</summary>
    public VideoCockpitBilder(
        System.Collections.Generic.IReadOnlyList<string> links,
        System.Collections.Generic.IReadOnlyList<string> rechts,
        System.Collections.Generic.IReadOnlyList<double> rechtsKm,
        double gesamtKm)
    {
        Links = links;
        Rechts = rechts;
        RechtsKm = rechtsKm;
        GesamtKm = gesamtKm;
    }

    /// <summary>Öffentliche Eigenschaft Links; Service-Zustand für die App-Oberflächen- und Videoausgabe. (Eigenschaft)</summary>
    public System.Collections.Generic.IReadOnlyList<string> Links { get; }
    /// <summary>Öffentliche Eigenschaft Rechts; Service-Zustand für die App-Oberflächen- und Videoausgabe. (Eigenschaft)</summary>
    public System.Collections.Generic.IReadOnlyList<string> Rechts { get; }
    /// <summary>Öffentliche Eigenschaft RechtsKm; Service-Zustand für die App-Oberflächen- und Videoausgabe. (Eigenschaft)</summary>
    public System.Collections.Generic.IReadOnlyList<double> RechtsKm { get; }
    /// <summary>Öffentliche Eigenschaft GesamtKm; Service-Zustand für die App-Oberflächen- und Videoausgabe. (Eigenschaft)</summary>
    public double GesamtKm { get; }

    /// <summary>Öffentliche Eigenschaft AllePfade; Service-Zustand für die App-Oberflächen- und Videoausgabe. (Eigenschaft)</summary>
    public System.Collections.Generic.IEnumerable<string> AllePfade =>
        Links.Concat(Rechts);

    /// <summary>Verteilt Dias und POI-Bilder anhand der Kilometerstände des Ablaufs; Berechnung ohne Ausgabe oder Persistenz. (Methode)</summary>
    public static VideoCockpitBilder Planen(VideoOptionsViewModel optionen, VideoAblauf ablauf)
    {
        var punkte = new System.Collections.Generic.List<GeoLocation>(ablauf.Bilder.Count);
        var km = new System.Collections.Generic.List<double>(ablauf.Bilder.Count);
        foreach (var bild in ablauf.Bilder)
        {
            // The picture's position is the track point at its end index within its segment;
            // together with km this gives matching pairs along the route.
            punkte.Add(ablauf.Plan.Segmente[bild.Segment][bild.BisIndex]);
            km.Add(bild.Cockpit.DistanzKm);
        }

        // The POI list is materialised once so that the path list and the km list are built from
        // the same sequence and stay index-aligned.
        var pois = optionen.Pois.ToList();
        // Links and Rechts are stored exactly as given; RechtsKm must have the same length as
        // Rechts, because RechtsIndex uses its indices for both.
        return new VideoCockpitBilder(
            optionen.Dias.Select(d => d.Pfad).ToList(),
            pois.Select(r => r.BildPfad).ToList(),
            pois.Select(r =>
                BildVerteilung.Station(punkte, km, r.Ort).Km).ToList(),
            ablauf.GesamtKm);
    }

    /// <summary>Öffentliche Funktion LinksIndex; erledigt LinksIndex innerhalb der App-Oberflächen- und Videoausgabe. (Methode)</summary>
    public int LinksIndex(double km) =>
        BildVerteilung.FotoIndex(Links.Count, GesamtKm, km);

    /// <summary>Öffentliche Funktion RechtsIndex; erledigt RechtsIndex innerhalb der App-Oberflächen- und Videoausgabe. (Methode)</summary>
    public int RechtsIndex(double km, System.Func<int, bool> ladbar = null!) =>
        BildVerteilung.RechtesBild(RechtsKm, GesamtKm, km, ladbar);

    /// <summary>Zeigt die vollständige Bildfläche für den vorhandenen Eingabezustand. (Methode)</summary>
    public void Zeige(CockpitViewModel cockpit, double km)
    {
        // A negative index means no picture at this kilometre, and the side is cleared by passing
        // null.
        var l = LinksIndex(km);
        cockpit.ZeigeLinks(l >= 0 ? Links[l] : null);
        // The check lets the right-hand choice skip pictures the cockpit cannot load.
        var r = RechtsIndex(km, i => cockpit.SeitenBildLadbar(Rechts[i]));
        cockpit.ZeigeRechts(r >= 0 ? Rechts[r] : null);
    }
}
