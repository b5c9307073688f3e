using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using DorsaTia.Core.Maps;
using DorsaTia.Core.Models;
using DorsaTia.TdmFormat;
using GpxWayPoint = DorsaTia.Core.Gpx.GpxWayPoint;

namespace DorsaTia.Core.Export;

/// <summary>
/// Schreibt die Hinweise zur Herkunft, die Angaben am Verlauf, an den Punkten und die Orte
/// entlang der Route in eine .gpx-Datei.
/// </summary>
public static class TdmFormatHelper
{
    /// <summary>
    /// Programmkuerzel fuer die eigenen Angaben (Anbieter, Verkehrsmittel, Kartentyp).
    /// </summary>
    public const string AppKuerzel = "TD8";
    private const string QuelleBerechnet = "calc";

    /// <summary>Name einer Auswahl, oder <c>null</c>, wenn der Wert nicht bekannt ist.</summary>
    public static string? EnumName<TEnum>(TEnum wert) where TEnum : struct, Enum
        => Enum.IsDefined(typeof(TEnum), wert) ? wert.ToString() : null;

    /// <summary>
    /// Baut die Angaben zur Routing-Einstellung aus den einzelnen Namen.
    /// </summary>
    public static TdmRoutingProfileData? ErzeugeProfilAngaben(string? anzeigeName, RoutingTypeEnum anbieter,
        TravelModeEnum fahrzeugart, RoutingOptimizationEnum optimierung, RoutingPreferenceEnum praeferenz, string? vermeidungen)
    {
        var angaben = new TdmRoutingProfileData
        {
            Name = LeerZuNull(anzeigeName),
            Provider = EnumName(anbieter),
            TravelMode = EnumName(fahrzeugart),
            Optimization = EnumName(optimierung),
            Preference = EnumName(praeferenz),
            Avoids = LeerZuNull(vermeidungen)
        };
        // When every entry is null, null is returned, so no empty profile element is written.
        return angaben.IsEmpty ? null : angaben;
    }

    /// <summary>Angaben aus einem <see cref="RoutingProfile"/>, oder <c>null</c>.</summary>
    public static TdmRoutingProfileData? ErzeugeProfilAngaben(RoutingProfile? profil)
    {
        if (profil is null) return null;
        // The casts assume the stored numbers match the enum values; unknown numbers turn into
        // null names instead of failing.
        return ErzeugeProfilAngaben(profil.DisplayName, (RoutingTypeEnum)profil.RoutingType,
            (TravelModeEnum)profil.RoutingTravelMode, (RoutingOptimizationEnum)profil.RoutingOptimizations,
            (RoutingPreferenceEnum)profil.RoutingPreferenceEnum, profil.RoutingAvoids);
    }

    /// <summary>
    /// Angaben zum Kartentyp mit Programmkuerzel. <c>null</c>, wenn <paramref name="mapMode"/> nicht bekannt ist.
    /// </summary>
    public static TdmMapReference? ErzeugeKartenangabe(MapModeEnum mapMode)
    {
        // Retired modes are replaced first, so a file never gets a name this program no longer
        // uses.
        var name = EnumName(MapModeRetired.Replace(mapMode));
        if (name is null) return null;

        // Namen, die nur unter dem GSR-Kuerzel bekannt sind, kommen mit diesem, alle uebrigen mit dem eigenen.
        return IstBekannt(AppKuerzel, name)
            ? TdmMapCatalog.FromTd8(name)
            : IstBekannt("GSR", name) ? TdmMapCatalog.FromGsr(name) : TdmMapCatalog.FromTd8(name);
    }

    /// <summary>
    /// Angaben zum Kartentyp mit Programmkuerzel aus dem Rohwert von <see cref="MapModeEnum"/>.
    /// </summary>
    public static TdmMapReference? ErzeugeKartenangabe(int mapModeWert)
        => Enum.IsDefined(typeof(MapModeEnum), mapModeWert) ? ErzeugeKartenangabe((MapModeEnum)mapModeWert) : null;

    /// <summary>
    /// Liest die Kartenangabe aus der Datei, falls es eine Verlaufsdatei im neuen Format ist.
    /// </summary>
    /// <remarks>
    /// Hat die Datei keine Ergaenzung oder keine Kartenangabe, oder laesst sie sich nicht lesen,
    /// kommt <c>null</c> zurueck.
    /// </remarks>
    public static TdmMapReference? LiesKartenangabeAusDatei(string pfad)
    {
        try
        {
            if (string.IsNullOrEmpty(pfad) || !File.Exists(pfad)) return null;
            var inhalt = File.ReadAllBytes(pfad);
            // The byte search runs before XML parsing, so files without the extension namespace
            // are turned down without building a document.
            if (!KoennteTdmGpxSein(inhalt)) return null;

            XDocument document;
            using (var stream = new MemoryStream(inhalt))
                document = XDocument.Load(stream);
            if (document.Root is null) return null;

            var rte = KinderMitNamen(document.Root, "rte").FirstOrDefault();
            if (rte is null) return null;
            return TdmGpxReader.ReadRouteDefaults(rte)?.Map;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"TdmFormatHelper.LiesKartenangabeAusDatei failed ({pfad}): {ex}", "Warning");
            return null;
        }
    }

    /// <summary>
    /// Verschmilzt die aus der Datei gelesenen mit den aktuellen Angaben, siehe
    /// <see cref="TdmMapReference.Merge"/>.
    /// </summary>
    /// <returns>
    /// Die verschmolzenen Standardangaben, oder <paramref name="standard"/> unveraendert, falls nichts
    /// zu mischen war.
    /// </returns>
    public static TdmRouteDefaults? VerschmelzeKartenangabe(TdmRouteDefaults? standard, TdmMapReference? vorherigeKarte, bool karteVomNutzerGewechselt)
    {
        // Without a previous map there is nothing to keep, and the current defaults pass through
        // unchanged, even when null.
        if (vorherigeKarte is null || vorherigeKarte.IsEmpty) return standard;
        var actual = standard?.Map;
        var merged = TdmMapReference.Merge(vorherigeKarte, actual, karteVomNutzerGewechselt);
        if (merged is null || merged.IsEmpty) return standard;
        // The routing profile is copied from the current defaults; only the map comes from the
        // merge.
        return new TdmRouteDefaults { RoutingProfile = standard?.RoutingProfile, Map = merged };
    }

    /// <summary>
    /// Sagt, ob ein Punkt eine eigene Profilangabe bekommt: der erste Punkt, Via- und Formpunkte.
    /// </summary>
    public static bool BekommtPunktEinProfil(int index, bool? istViaPunkt, bool? istShapingPunkt)
        => index == 0 || istViaPunkt == true || istShapingPunkt == true;

    /// <summary>Bestimmt die Punktmarke aus den geometrischen Schlüsseln und dem Pausenanker.</summary>
    public static TdmRoutePointMark BestimmePunktMarke(int index, int anzahl, bool? istViaPunkt, bool? istShapingPunkt, bool hatPause, bool formpunkteAus)
    {
        if (istViaPunkt == true) return TdmRoutePointMark.Via;
        if (istShapingPunkt == true) return TdmRoutePointMark.Shaping;

        // Der erste und der letzte Punkt sind immer Via-Punkte.
        if (index <= 0 || index >= anzahl - 1) return TdmRoutePointMark.Via;
        if (hatPause) return TdmRoutePointMark.Via;
        if (formpunkteAus) return TdmRoutePointMark.Via;
        // A middle point is Shaping only with no pause and shaping points not turned off.
        return TdmRoutePointMark.Shaping;
    }

    /// <summary>
    /// Alle <c>rtept</c>-Punkte einer Route, in ihrer Reihenfolge.
    /// </summary>
    public static List<TdmLatLon> SammleRoutenPunkte(XElement? rte)
    {
        var punkte = new List<TdmLatLon>();
        if (rte is null) return punkte;
        foreach (var p in KinderMitNamen(rte, "rtept"))
        {
            // Points whose lat or lon is missing or cannot be read are skipped, so the list may be
            // shorter than the rtept count.
            if (LiesKoordinate(p, out double lat, out double lon))
                punkte.Add(new TdmLatLon(lat, lon));
        }
        return punkte;
    }

    /// <summary>
    /// Alle datenbasierten Routenpunkte einer Route, die berechneten Zwischenstuecke ausgelassen. Dies sind die
    /// Punkte, denen in <see cref="PflegeTdmAngabenEin"/> Profile und Marken zugeordnet werden.
    /// </summary>
    public static List<XElement> FindePrimaerePunkte(XElement? rte)
    {
        var punkte = new List<XElement>();
        if (rte is null) return punkte;
        foreach (var p in KinderMitNamen(rte, "rtept"))
        {
            var src = KinderMitNamen(p, "src").FirstOrDefault();
            var quelle = src?.Value?.Trim();
            // Points with no src element, or with any src other than "calc" in any letter case,
            // count as primary; surrounding whitespace is trimmed before the comparison.
            if (!string.Equals(quelle, QuelleBerechnet, StringComparison.OrdinalIgnoreCase))
                punkte.Add(p);
        }
        return punkte;
    }

    /// <summary>
    /// Welche der gegebenen POIs liegen an der gegebenen Route? Die Pruefung uebernimmt
    /// <see cref="DorsaTia.TdmFormat.TdmPoiCorridor"/>.
    /// </summary>
    public static List<TdmPoiEintrag> FiltereEntlangDerRoute(IEnumerable<TdmPoiEintrag> pois, IList<TdmLatLon> routenPunkte, double korridorKm = 2d)
    {
        var treffer = new List<TdmPoiEintrag>();
        // An empty route gives an empty result instead of testing POIs against no points.
        if (pois is null || routenPunkte is null || routenPunkte.Count == 0) return treffer;
        foreach (var poi in pois)
        {
            if (poi is null) continue;
            if (TdmPoiCorridor.IsAlongRoute(poi.Latitude, poi.Longitude, routenPunkte, korridorKm))
                treffer.Add(poi);
        }
        return treffer;
    }

    /// <summary>
    /// Traegt die gegebenen Profile, Angaben und POIs in ein offenes gpx-Dokument ein.
    /// </summary>
    /// <param name="document">Das Dokument, das gespeichert werden soll (wird veraendert).</param>
    /// <param name="herkunft">Die Herkunftsangaben aus der Sitzung.</param>
    /// <param name="standard">Die Angaben zur gesamten Route, oder <c>null</c>.</param>
    /// <param name="punktProfile">Je datenbasierter Routenpunkt eins; Punkte ohne eigenes Profil bekommen <c>null</c>.</param>
    /// <param name="pois">Die zu schreibenden POIs; <c>null</c> oder leer, wenn ohne POI-Angaben gespeichert wird.</param>
    /// <param name="vorherigeKarte">Kartenangabe aus der geoeffneten Datei, oder <c>null</c>.</param>
    /// <param name="karteVomNutzerGewechselt">Siehe <see cref="TdmExportOptions.KarteVomNutzerGewechselt"/>.</param>
    /// <param name="punktMarken">Je datenbasierter Routenpunkt eins; <c>null</c>, wenn keine Markierungsdaten vorliegen.</param>
    /// <param name="symbolKatalog">Das Symbolverzeichnis der Datei; <c>null</c>, wenn ohne Symbolzusatz gespeichert wird.</param>
    public static void PflegeTdmAngabenEin(XDocument document, TdmOrigin herkunft, TdmRouteDefaults? standard,
        IList<TdmRoutingProfileData?>? punktProfile, IList<TdmPoiEintrag>? pois, TdmMapReference? vorherigeKarte = null, bool karteVomNutzerGewechselt = false,
        IList<TdmRoutePointMark>? punktMarken = null, IEnumerable<TdmSymbolImage>? symbolKatalog = null)
    {
        // A document without a root is rejected with the same exception as a null document.
        if (document is null || document.Root is null) throw new ArgumentNullException(nameof(document));

        // Hinweise zur Herkunft
        TdmGpxWriter.WriteDocumentInfo(document, herkunft, symbolKatalog);

        // Angaben an der Route und den Routenpunkten.
        var rte = KinderMitNamen(document.Root, "rte").FirstOrDefault();
        if (rte is not null)
        {
            // The stored map from the opened file is merged before writing, so a map the user did
            // not change keeps its old entry even if this program names it differently.
            var karte = VerschmelzeKartenangabe(standard, vorherigeKarte, karteVomNutzerGewechselt);
            if (karte is not null && !karte.IsEmpty)
                TdmGpxWriter.WriteRouteDefaults(rte, karte);

            if (punktMarken is not null && punktMarken.Count > 0)
            {
                // The primary points are found again for the profiles below, because mark writing
                // may have changed the elements; each pass works on the current state of the
                // route.
                var primaere = FindePrimaerePunkte(rte);
                if (primaere.Count != punktMarken.Count)
                    System.Diagnostics.Trace.WriteLine($"TdmFormatHelper.PflegeTdmAngabenEin: {punktMarken.Count} Punktmarken, aber {primaere.Count} primaere Routenpunkte in der Datei.", "Warning");
                // Marks pair with the primary points by position, not by coordinate; on a mismatch
                // the warning is logged and the surplus on the longer side is ignored instead of
                // raising an error.
                int n = Math.Min(primaere.Count, punktMarken.Count);
                for (int i = 0; i < n; i++)
                    TdmGpxWriter.WriteRoutePointMarker(primaere[i], punktMarken[i]);
            }

            if (punktProfile is not null && punktProfile.Count > 0)
            {
                var primaere = FindePrimaerePunkte(rte);
                if (primaere.Count != punktProfile.Count)
                    System.Diagnostics.Trace.WriteLine($"TdmFormatHelper.PflegeTdmAngabenEin: {punktProfile.Count} Punktprofile, aber {primaere.Count} primaere Routenpunkte in der Datei.", "Warning");
                int n = Math.Min(primaere.Count, punktProfile.Count);
                for (int i = 0; i < n; i++)
                {
                    if (punktProfile[i] is { } profil)
                        TdmGpxWriter.WriteRoutePointProfile(primaere[i], profil);
                }
            }
        }

        // POIs
        SchreibePois(document, pois);
    }

    /// <summary>
    /// Speichert das Dokument so, dass eine vorhandene Datei nicht zerstoert wird, bevor die neue fertig ist.
    /// </summary>
    public static void SpeichereDokument(XDocument document, string pfad)
    {
        if (document is null) throw new ArgumentNullException(nameof(document));
        if (string.IsNullOrEmpty(pfad)) throw new ArgumentException(nameof(pfad));

        // The temporary file sits next to the target, so Replace and Move stay on the same volume.
        string zwischendatei = pfad + ".tdm.tmp";
        try
        {
            using (var stream = new FileStream(zwischendatei, FileMode.Create, FileAccess.Write))
                SchreibeDokument(document, stream);

            if (File.Exists(pfad))
            {
                // An existing target is swapped in one step with File.Replace, so the old file
                // stays whole until the temporary file is fully written; a new target is just
                // moved into place.
                File.Replace(zwischendatei, pfad, null);
            }
            else
            {
                File.Move(zwischendatei, pfad);
            }
        }
        finally
        {
            // This cleanup also runs after a successful Replace or Move, when the temporary file
            // is already gone; a failed delete is only logged so it cannot hide the real
            // exception.
            if (File.Exists(zwischendatei))
            {
                try
                {
                    File.Delete(zwischendatei);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine($"TdmFormatHelper: Zwischendatei liess sich nicht loeschen: {ex}", "Warning");
                }
            }
        }
    }

    /// <summary>
    /// Schreibt das Dokument in einen offenen Stream in UTF-8.
    /// </summary>
    public static void SchreibeDokument(XDocument document, Stream ziel)
    {
        if (document is null) throw new ArgumentNullException(nameof(document));
        if (ziel is null) throw new ArgumentNullException(nameof(ziel));
        // UTF8Encoding(false) writes no byte order mark; leaveOpen keeps the caller's stream
        // usable after the writer is disposed.
        using (var writer = new StreamWriter(ziel, new UTF8Encoding(false), 4096, leaveOpen: true))
        {
            document.Save(writer);
            // Flush before dispose makes sure all bytes have reached the stream even though it
            // stays open.
            writer.Flush();
        }
    }

    /// <summary>
    /// Setzt den gewuenschten Kartentyp, sofern die Datei einen kennt und das Programm ihn anbietet.
    /// </summary>
    public static bool VersucheKartenmodus(TdmMapReference? karte, IEnumerable<MapModeEnum> verfuegbareModi, out MapModeEnum mapMode)
    {
        // The out value is Road on every false return, so callers must check the result before
        // using it.
        mapMode = MapModeEnum.Road;
        if (karte is null) return false;

        // Eigenes Kuerzel zuerst, sonst das GSR-Kuerzel als Ersatz.
        string? name = TdmMapCatalog.ToTd8(karte);
        // The own name is tried first; if it is missing or not a member of MapModeEnum, the GSR
        // name is tried as a fallback.
        if (string.IsNullOrEmpty(name) || !Enum.IsDefined(typeof(MapModeEnum), name))
            name = TdmMapCatalog.ToGsr(karte);
        if (string.IsNullOrEmpty(name)) return false;
        if (!Enum.IsDefined(typeof(MapModeEnum), name)) return false;

        var modus = (MapModeEnum)Enum.Parse(typeof(MapModeEnum), name);
        // Retired modes are mapped to their replacement before the availability check, so a file
        // with an old name can still pick the current mode.
        modus = MapModeRetired.Replace(modus);
        // A null list of available modes means no restriction; any mode known to the enum is
        // accepted.
        if (verfuegbareModi is not null && !verfuegbareModi.Contains(modus))
        {
            System.Diagnostics.Trace.WriteLine($"TdmFormatHelper.VersucheKartenmodus: '{name}' ist ein gueltiger Kartenmodus, wird von dieser Fassung aber nicht angeboten - die Karte bleibt unveraendert.", "Information");
            return false;
        }
        mapMode = modus;
        return true;
    }

    /// <summary>
    /// Ob der Inhalt nach einer Verlaufsdatei im neuen Format aussieht.
    /// </summary>
    /// <remarks>
    /// Schnelle Pruefung an den Bytes: gesucht wird die Namensraumkennung der Erweiterung.
    /// </remarks>
    public static bool KoennteTdmGpxSein(byte[] inhalt)
    {
        if (inhalt is null || inhalt.Length == 0) return false;
        var nadel = Encoding.ASCII.GetBytes("http://www.routeplanner.example/xmlschemas/TdmRouteExtension/v1");
        return EnthaeltFolge(inhalt, nadel);
    }

    /// <summary>
    /// Prueft, ob ein Name bei den hinterlegten Kartentypen eines Programmkuerzels bekannt ist.
    /// </summary>
    private static bool IstBekannt(string app, string name)
    {
        foreach (var bekannt in TdmMapCatalog.KnownNativeKeys(app))
        {
            // Names are compared without regard to letter case.
            if (string.Equals(bekannt, name, StringComparison.OrdinalIgnoreCase)) return true;
        }
        return false;
    }

    /// <summary>
    /// Schreibt die POIs als <c>wpt</c> ohne <c>rtept</c>-Verlinkung.
    /// </summary>
    private static void SchreibePois(XDocument document, IList<TdmPoiEintrag>? pois)
    {
        if (pois is null || pois.Count == 0) return;
        var root = document.Root!;
        var ns = root.Name.Namespace;

        // An das letzte schon vorhandene wpt anhaengen, sonst vor dem rte, sonst ans Ende.
        var letztesWpt = KinderMitNamen(root, "wpt").LastOrDefault();
        var rte = root.Elements().FirstOrDefault(e => e.Name.LocalName == "rte" || e.Name.LocalName == "trk");

        foreach (var poi in pois)
        {
            if (poi is null) continue;
            // Ohne brauchbare Position wird kein wpt-Element geschrieben.
            if (!TdmNumbers.IsWritable(poi.Latitude) || !TdmNumbers.IsWritable(poi.Longitude))
            {
                System.Diagnostics.Trace.WriteLine($"TdmFormatHelper.SchreibePois: POI '{poi.Name}' hat keine brauchbare Position (lat={poi.Latitude}, lon={poi.Longitude}) und wird nicht geschrieben.", "Warning");
                continue;
            }

            var wpt = new XElement(ns + "wpt",
                new XAttribute("lat", TdmNumbers.Write(poi.Latitude)),
                new XAttribute("lon", TdmNumbers.Write(poi.Longitude)));
            if (poi.Elevation.HasValue)
            {
                // Ein nicht brauchbares ele wird wie bei lat/lon ganz weggelassen.
                if (TdmNumbers.IsWritable(poi.Elevation.Value))
                    wpt.Add(new XElement(ns + "ele", TdmNumbers.Write(poi.Elevation.Value)));
            }
            FuegeGpxWertAn(wpt, ns, "name", poi.Name);
            FuegeGpxWertAn(wpt, ns, "cmt", poi.Comment);
            FuegeGpxWertAn(wpt, ns, "desc", poi.Description);
            FuegeGpxWertAn(wpt, ns, "sym", poi.Symbol);
            FuegeGpxWertAn(wpt, ns, "type", poi.Type);

            if (letztesWpt is not null) letztesWpt.AddAfterSelf(wpt);
            else if (rte is not null) rte.AddBeforeSelf(wpt);
            else root.Add(wpt);
            // Each new wpt becomes the anchor, which keeps the POIs in their given order.
            letztesWpt = wpt;

            // The POI data is written after the wpt is placed in the tree, so the element already
            // sits in the document when its extension is added.
            TdmGpxWriter.WritePoi(wpt, poi.Daten);
        }
    }

    /// <summary>Fuegt ein Kindelement nur ein, wenn der Wert nicht leer ist.</summary>
    private static void FuegeGpxWertAn(XElement parent, XNamespace ns, string name, string? wert)
    {
        if (string.IsNullOrEmpty(wert)) return;
        parent.Add(new XElement(ns + name, wert));
    }

    /// <summary>Alle Kindelemente mit dem gegebenen logischen Namen, egal in welchem Namensraum.</summary>
    internal static IEnumerable<XElement> KinderMitNamen(XElement? parent, string localName)
    {
        if (parent is null) yield break;
        foreach (var child in parent.Elements())
        {
            // Only the local name is compared, so elements are found both with and without a GPX
            // namespace.
            if (child.Name.LocalName == localName) yield return child;
        }
    }

    /// <summary>
    /// Liest die Koordinaten aus einem Punkt mit der Zahlendeutung von <see cref="TdmNumbers"/>.
    /// </summary>
    private static bool LiesKoordinate(XElement punkt, out double lat, out double lon)
    {
        lat = 0; lon = 0;
        var latAttr = punkt.Attribute("lat");
        var lonAttr = punkt.Attribute("lon");
        if (latAttr is null || lonAttr is null) return false;
        return TdmNumbers.TryRead(latAttr.Value, out lat) && TdmNumbers.TryRead(lonAttr.Value, out lon);
    }

    private static string? LeerZuNull(string? wert)
        => string.IsNullOrEmpty(wert) || wert.Trim().Length == 0 ? null : wert;

    /// <summary>
    /// Sucht eine Bytefolge in einem Heuhaufen, ohne die gesamte Eingabe in einen String zu entpacken.
    /// </summary>
    private static bool EnthaeltFolge(byte[] heuhaufen, byte[] nadel)
    {
        // An empty needle, or data shorter than the needle, never counts as a match.
        if (nadel.Length == 0 || heuhaufen.Length < nadel.Length) return false;
        // The last start index still leaves room for the whole needle; e.g. a length of 10 and a
        // needle of 3 give starts 0 to 7.
        int letzteStelle = heuhaufen.Length - nadel.Length;
        for (int i = 0; i <= letzteStelle; i++)
        {
            int j = 0;
            while (j < nadel.Length && heuhaufen[i + j] == nadel[j]) j++;
            if (j == nadel.Length) return true;
        }
        return false;
    }
}
