/*
 * Maps the application's enums, routing profiles and map modes onto the TdmFormat types, and reads
 * or writes those extension data in gpx XML. On the reading side, LiesKartenangabeAusDatei scans
 * the raw bytes for the extension namespace before it parses the file, then reads the route
 * defaults of the first rte. On the writing side, PflegeTdmAngabenEin writes the document info and
 * merges the map reference into the route defaults. It then pairs point marks and point profiles
 * with the primary route points by position and appends POIs as wpt elements, after which
 * SpeichereDokument persists the document through a temporary file. Element lookups go by local
 * name only, and the class keeps no state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using DorsaTia.Models;
using DorsaTia.TdmFormat;
using DorsaTia.ViewModels;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Verbindet die Anwendungstypen (Routingprofile, Kartenmodi, POIs) mit dem
    /// gemeinsamen Vokabular des Dateiformats
    /// (<see cref="TdmRoutingProfileData"/>, <see cref="TdmRouteDefaults"/>)
    /// und pflegt diese Angaben in gpx-Dateien ein.
    /// </summary>
    public static class TdmFormatHelper
    {
        /// <summary>
        /// Kuerzel dieser Anwendung.
        /// </summary>
        public const string AppKuerzel = "TD8";

        /// <summary>
        /// Quellenkuerzel eines von der Anwendung selbst berechneten
        /// Routenpunkts. Solche Punkte zaehlen nicht als primaere Routenpunkte.
        /// </summary>
        private const string QuelleBerechnet = "calc";

        // ------------------------------------------------------------------
        // Enumerationsnamen
        // ------------------------------------------------------------------

        /// <summary>
        /// Enumerationsname eines Anwendungswerts. <c>null</c>, wenn der Wert
        /// kein Mitglied der Enumeration ist.
        /// </summary>
        public static string EnumName<TEnum>(TEnum wert) where TEnum : struct
        {
            // A value that is not a declared member, such as an int cast past the last member,
            // gives null, so ToString never writes a bare number into the file as a name.
            if(!Enum.IsDefined(typeof(TEnum), wert))
            {
                return null;
            }
            return wert.ToString();
        }

        // ------------------------------------------------------------------
        // Profilangaben
        // ------------------------------------------------------------------

        /// <summary>
        /// Bildet die Angaben eines Profils als
        /// <see cref="TdmRoutingProfileData"/> ab. Leere Angaben liefern
        /// <c>null</c>.
        /// </summary>
        public static TdmRoutingProfileData ErzeugeProfilAngaben(string anzeigeName, RoutingTypeEnum anbieter, TravelModeEnum fahrzeugart, RoutingOptimizationEnum optimierung, RoutingPreferenceEnum praeferenz, string vermeidungen)
        {
            // Blank strings become null and each enum goes through EnumName, so an undefined enum
            // value simply leaves its field unset.
            TdmRoutingProfileData buendel = new TdmRoutingProfileData {
                Name = LeerZuNull(anzeigeName),
                Provider = EnumName(anbieter),
                TravelMode = EnumName(fahrzeugart),
                Optimization = EnumName(optimierung),
                Preference = EnumName(praeferenz),
                Avoids = LeerZuNull(vermeidungen)
            };
            // If the bundle reports IsEmpty, callers get null instead of an empty object and can
            // skip writing a profile.
            return buendel.IsEmpty ? null : buendel;
        }

        public static TdmRoutingProfileData ErzeugeProfilAngaben(DorsaTia.Models.RoutingProfile profil)
        {
            if(profil == null)
            {
                return null;
            }
            // The explicit casts carry the model's stored values over to the enums. A stored value
            // without a declared member survives the cast and is then turned into null by
            // EnumName.
            return ErzeugeProfilAngaben(profil.DisplayName, (RoutingTypeEnum)profil.RoutingType, (TravelModeEnum)profil.RoutingTravelMode, (RoutingOptimizationEnum)profil.RoutingOptimizations, (RoutingPreferenceEnum)profil.RoutingPreferenceEnum, profil.RoutingAvoids);
        }

        public static TdmRoutingProfileData ErzeugeProfilAngaben(DorsaTia.ViewModels.RoutingProfileViewModel profil)
        {
            if(profil == null)
            {
                return null;
            }
            // Any exception raised while reading the view model or building the bundle is traced
            // under the Error category. It is turned into null, the same result as a missing
            // profile.
            try
            {
                return ErzeugeProfilAngaben(profil.DisplayName, profil.RoutingType, profil.RoutingTravelMode, profil.RoutingOptimizations, profil.RoutingPreferenceEnum, profil.RoutingAvoids);
            }
            catch(Exception ex)
            {
                Trace.WriteLine(string.Format("TdmFormatHelper.ErzeugeProfilAngaben failed: {0}", ex), "Error");
                return null;
            }
        }

        // ------------------------------------------------------------------
        // Kartenangabe
        // ------------------------------------------------------------------

        /// <summary>
        /// Fasst den Kartenmodus der Oberflaeche als <see cref="TdmMapReference"/>
        /// zusammen, wenn er gueltig ist.
        /// </summary>
        public static TdmMapReference ErzeugeKartenangabe(MapModeEnum mapMode)
        {
            // Undefined modes stop here, so TdmMapCatalog.FromTd8 only ever receives an enum
            // member name.
            string eintrag = EnumName(mapMode);
            if(eintrag == null)
            {
                return null;
            }
            return TdmMapCatalog.FromTd8(eintrag);
        }

        /// <summary>
        /// Fasst einen Kartenmodus zusammen, der nur als Zahl vorliegt.
        /// </summary>
        public static TdmMapReference ErzeugeKartenangabe(int mapModeWert)
        {
            // The int is checked before the cast, because casting an undefined number would give
            // an enum value that EnumName rejects anyway. Checking first returns null directly.
            if(!Enum.IsDefined(typeof(MapModeEnum), mapModeWert))
            {
                return null;
            }
            return ErzeugeKartenangabe((MapModeEnum)mapModeWert);
        }

        /// <summary>
        /// Liest die Kartenangabe der ersten Route einer gpx-Datei aus. Fehlt
        /// die Datei, die Route oder die Angabe, oder tritt ein Fehler auf,
        /// liefert die Methode <c>null</c>.
        /// </summary>
        public static TdmMapReference LiesKartenangabeAusDatei(string pfad)
        {
            try
            {
                // A missing path or file gives null without raising an exception.
                if(string.IsNullOrEmpty(pfad) || !File.Exists(pfad))
                {
                    return null;
                }
                // The file is read into memory once. The same bytes serve the cheap namespace scan
                // and, through the MemoryStream, the XML parse.
                byte[] inhalt = File.ReadAllBytes(pfad);
                // Files without the extension namespace in their bytes are rejected before any XML
                // parsing.
                if(!KoennteTdmGpxSein(inhalt))
                {
                    return null;
                }
                XDocument document;
                using(MemoryStream stream = new MemoryStream(inhalt))
                {
                    document = XDocument.Load(stream);
                }
                if(document.Root == null)
                {
                    return null;
                }
                // Only the first rte counts; any later routes in the file are ignored.
                XElement rte = KinderMitNamen(document.Root, "rte").FirstOrDefault();
                if(rte == null)
                {
                    return null;
                }
                TdmRouteDefaults standard = TdmGpxReader.ReadRouteDefaults(rte);
                // Either the route defaults or their Map may be absent, and both cases give null.
                return standard == null ? null : standard.Map;
            }
            catch(Exception ex)
            {
                // Catches any exception from here, including I/O and XML parse errors. It is
                // logged as a Warning and the method returns null.
                Trace.WriteLine(string.Format("TdmFormatHelper.LiesKartenangabeAusDatei failed ({0}): {1}", pfad, ex), "Warning");
                return null;
            }
        }

        /// <summary>
        /// Verschmilzt die Kartenangabe der Routenvorgaben mit der vorherigen
        /// Karte (siehe <see cref="TdmMapReference.Merge"/>). Das Routingprofil
        /// der Vorgaben bleibt erhalten.
        /// </summary>
        public static TdmRouteDefaults VerschmelzeKartenangabe(TdmRouteDefaults standard, TdmMapReference vorherigeKarte, bool karteVomNutzerGewechselt)
        {
            // Without a usable previous map there is nothing to merge, so the given defaults,
            // possibly null, are returned unchanged.
            if(vorherigeKarte == null || vorherigeKarte.IsEmpty)
            {
                return standard;
            }
            TdmMapReference angemerkt = standard == null ? null : standard.Map;
            // The merge rules, including the effect of karteVomNutzerGewechselt, belong to
            // TdmMapReference.Merge. Only the map already in the defaults is passed as the second
            // argument.
            TdmMapReference kartenangabe = TdmMapReference.Merge(vorherigeKarte, angemerkt, karteVomNutzerGewechselt);
            // An empty merge result keeps the original defaults rather than replacing their map
            // with nothing.
            if(kartenangabe == null || kartenangabe.IsEmpty)
            {
                return standard;
            }
            // A new instance is built, so the caller's TdmRouteDefaults is not changed. Only
            // RoutingProfile and Map are set on it.
            return new TdmRouteDefaults {
                RoutingProfile = standard == null ? null : standard.RoutingProfile,
                Map = kartenangabe
            };
        }

        // ------------------------------------------------------------------
        // Routenpunktprofile
        // ------------------------------------------------------------------

        /// <summary>
        /// Entscheidet, ob ein Punkt der Liste ein Punktprofil bekommt: der
        /// erste Punkt sowie Via- und Shaping-Punkte.
        /// </summary>
        public static bool BekommtPunktEinProfil(int index, bool? istViaPunkt, bool? istShapingPunkt)
        {
            // A null flag counts as false. For example, index 0 is always true, while index 3 with
            // istViaPunkt null and istShapingPunkt false gives false.
            return index == 0 || istViaPunkt == true || istShapingPunkt == true;
        }

        /// <summary>
        /// Bestimmt die Punktmarke eines Routenpunkts. Anfangs- und Endpunkt,
        /// Punkte mit Pause und alle Punkte bei ausgeschalteten Formpunkten
        /// sind Via-Punkte, die uebrigen Zwischenpunkte Shaping-Punkte.
        /// </summary>
        public static TdmRoutePointMark BestimmePunktMarke(int index, int anzahl, bool? istViaPunkt, bool? istShapingPunkt, bool hatPause, bool formpunkteAus)
        {
            // Explicit flags win over position. A point with both flags true is Via, because this
            // check comes first.
            if(istViaPunkt == true)
            {
                return TdmRoutePointMark.Via;
            }
            if(istShapingPunkt == true)
            {
                return TdmRoutePointMark.Shaping;
            }
            // This catches the first and last point, and any index outside the list. With anzahl
            // 5, index 0 and index 4 are Via. With anzahl 1, index 0 is Via.
            if(index <= 0 || index >= anzahl - 1)
            {
                return TdmRoutePointMark.Via;
            }
            // A pause turns an inner point into Via. For example, index 2 of 5 with no flags and
            // no pause falls through to the formpunkteAus test.
            if(hatPause)
            {
                return TdmRoutePointMark.Via;
            }
            if(formpunkteAus)
            {
                return TdmRoutePointMark.Via;
            }
            // Only an inner point with no flags, no pause and Formpunkte switched on ends here.
            return TdmRoutePointMark.Shaping;
        }

        // ------------------------------------------------------------------
        // Routenpunkte
        // ------------------------------------------------------------------

        /// <summary>
        /// Sammelt die Koordinaten aller Routenpunkte (rtept) einer Route.
        /// Punkte ohne lesbare Koordinaten werden uebersprungen.
        /// </summary>
        public static List<TdmLatLon> SammleRoutenPunkte(XElement rte)
        {
            List<TdmLatLon> punkte = new List<TdmLatLon>();
            if(rte == null)
            {
                return punkte;
            }
            // rtept elements are matched by local name in document order, so a namespaced gpx root
            // is found too.
            foreach(XElement rtept in KinderMitNamen(rte, "rtept"))
            {
                double lat, lon;
                // A point missing lat or lon, or with a value TdmNumbers.TryRead cannot read, is
                // left out, so the list can be shorter than the number of rtept elements.
                if(!LiesKoordinate(rtept, out lat, out lon))
                {
                    continue;
                }
                punkte.Add(new TdmLatLon(lat, lon));
            }
            return punkte;
        }

        /// <summary>
        /// Findet die primaeren Routenpunkte in ihrer Reihenfolge. rtepts mit
        /// der Quellenmarke "calc" zaehlen nicht mit.
        /// </summary>
        public static List<XElement> FindePrimaerePunkte(XElement rte)
        {
            List<XElement> punkte = new List<XElement>();
            if(rte == null)
            {
                return punkte;
            }
            foreach(XElement rtept in KinderMitNamen(rte, "rtept"))
            {
                // Only the first src child is looked at. A point without src counts as primary.
                XElement src = KinderMitNamen(rtept, "src").FirstOrDefault();
                string quelle = src == null ? string.Empty : (src.Value ?? string.Empty).Trim();
                // The comparison trims and ignores case, so a src of " CALC " also excludes the
                // point.
                if(string.Equals(quelle, QuelleBerechnet, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                // PflegeTdmAngabenEin relies on this order when it pairs marks and profiles with
                // points by index.
                punkte.Add(rtept);
            }
            return punkte;
        }

        // ------------------------------------------------------------------
        // POIs
        // ------------------------------------------------------------------

        /// <summary>
        /// Liefert die POIs, die innerhalb des Korridors entlang der Route
        /// liegen.
        /// </summary>
        public static List<TdmPoiEintrag> FiltereEntlangDerRoute(IEnumerable<TdmPoiEintrag> pois, IList<TdmLatLon> routenPunkte, double korridorKm = 2.0)
        {
            List<TdmPoiEintrag> gefiltert = new List<TdmPoiEintrag>();
            // A null POI list or an empty route gives an empty result, not all POIs.
            if(pois == null || routenPunkte == null || routenPunkte.Count == 0)
            {
                return gefiltert;
            }
            foreach(TdmPoiEintrag poi in pois)
            {
                if(poi == null)
                {
                    continue;
                }
                // The corridor test and the meaning of korridorKm belong to
                // TdmPoiCorridor.IsAlongRoute. This method only passes the value through, with 2.0
                // as the default.
                if(TdmPoiCorridor.IsAlongRoute(poi.Latitude, poi.Longitude, routenPunkte, korridorKm))
                {
                    gefiltert.Add(poi);
                }
            }
            return gefiltert;
        }

        // ------------------------------------------------------------------
        // Schreiben
        // ------------------------------------------------------------------

        /// <summary>
        /// Pflegt die Angaben (Herkunft, Routenvorgaben, Punktmarken,
        /// Punktprofile, POIs) in ein gpx-Dokument ein.
        /// </summary>
        public static void PflegeTdmAngabenEin(XDocument document, TdmOrigin herkunft, TdmRouteDefaults standard, IList<TdmRoutingProfileData> punktProfile, IList<TdmPoiEintrag> pois, TdmMapReference vorherigeKarte = null, bool karteVomNutzerGewechselt = false, IList<TdmRoutePointMark> punktMarken = null, IEnumerable<TdmSymbolImage> symbolKatalog = null)
        {
            // A document without a root element is rejected with the same ArgumentNullException as
            // a null document.
            if(document == null || document.Root == null)
            {
                throw new ArgumentNullException("document");
            }
            // Document info is written even when the file has no route.
            TdmGpxWriter.WriteDocumentInfo(document, herkunft, symbolKatalog);

            // Without an rte, route defaults, marks and profiles are skipped, but POIs are still
            // written below.
            XElement rte = KinderMitNamen(document.Root, "rte").FirstOrDefault();
            if(rte != null)
            {
                // The merged defaults are written only if something non-empty remains.
                TdmRouteDefaults angaben = VerschmelzeKartenangabe(standard, vorherigeKarte, karteVomNutzerGewechselt);
                if(angaben != null && !angaben.IsEmpty)
                {
                    TdmGpxWriter.WriteRouteDefaults(rte, angaben);
                }
                if(punktMarken != null && punktMarken.Count > 0)
                {
                    // A count mismatch is only traced and pairing continues by index. For example,
                    // 5 marks and 4 primary points write the first 4 marks and drop the fifth.
                    List<XElement> punkte = FindePrimaerePunkte(rte);
                    if(punkte.Count != punktMarken.Count)
                    {
                        Trace.WriteLine(string.Format("TdmFormatHelper.PflegeTdmAngabenEin: {0} Punktmarken, aber {1} primaere Routenpunkte in der Datei.", punktMarken.Count, punkte.Count), "Warning");
                    }
                    int anzahl = Math.Min(punkte.Count, punktMarken.Count);
                    for(int i = 0; i < anzahl; i++)
                    {
                        TdmGpxWriter.WriteRoutePointMarker(punkte[i], punktMarken[i]);
                    }
                }
                if(punktProfile != null && punktProfile.Count > 0)
                {
                    // The primary points are looked up again by the same src rule. Profiles pair
                    // by index exactly as the marks do.
                    List<XElement> punkte = FindePrimaerePunkte(rte);
                    if(punkte.Count != punktProfile.Count)
                    {
                        Trace.WriteLine(string.Format("TdmFormatHelper.PflegeTdmAngabenEin: {0} Punktprofile, aber {1} primaere Routenpunkte in der Datei.", punktProfile.Count, punkte.Count), "Warning");
                    }
                    int anzahl = Math.Min(punkte.Count, punktProfile.Count);
                    for(int i = 0; i < anzahl; i++)
                    {
                        // A null entry leaves that point without a profile, and the following
                        // entries keep their index pairing.
                        if(punktProfile[i] == null)
                        {
                            continue;
                        }
                        TdmGpxWriter.WriteRoutePointProfile(punkte[i], punktProfile[i]);
                    }
                }
            }

            // POIs are written last and do not depend on whether a route exists.
            SchreibePois(document, pois);
        }

        /// <summary>
        /// Speichert ein Dokument ueber eine Zwischendatei, die danach die
        /// Zieldatei ersetzt; die Zieldatei bleibt unberuehrt, bis das
        /// Schreiben durchgelaufen ist.
        /// </summary>
        public static void SpeichereDokument(XDocument document, string pfad)
        {
            if(document == null)
            {
                throw new ArgumentNullException("document");
            }
            if(string.IsNullOrEmpty(pfad))
            {
                throw new ArgumentException("pfad");
            }
            // The temporary file sits next to the target, for example route.gpx becomes
            // route.gpx.tdm.tmp, so the later Replace or Move stays in the same directory.
            string tempPfad = pfad + ".tdm.tmp";
            try
            {
                // FileMode.Create overwrites a leftover temporary file. UTF8Encoding(false) writes
                // no byte order mark.
                using(FileStream stream = new FileStream(tempPfad, FileMode.Create, FileAccess.Write))
                using(StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)))
                {
                    // Saving inside the using blocks flushes and closes the writer before the file
                    // is moved into place.
                    document.Save(writer);
                }
                if(File.Exists(pfad))
                {
                    // File.Replace needs an existing destination, so it is used only when the
                    // target exists. It is passed no backup path, so no backup copy is kept.
                    File.Replace(tempPfad, pfad, null);
                }
                else
                {
                    // With no existing target, a plain move puts the temporary file in place.
                    File.Move(tempPfad, pfad);
                }
            }
            finally
            {
                // After a successful Replace or Move the temporary file is gone, so this only
                // cleans up after a failure. A failed delete is traced rather than thrown, so the
                // original exception still propagates.
                if(File.Exists(tempPfad))
                {
                    try
                    {
                        File.Delete(tempPfad);
                    }
                    catch(Exception ex)
                    {
                        Trace.WriteLine(string.Format("TdmFormatHelper: Zwischendatei liess sich nicht loeschen: {0}", ex), "Warning");
                    }
                }
            }
        }

        // ------------------------------------------------------------------
        // Rueckrechnung auf einen Kartenmodus dieser Anwendung
        // ------------------------------------------------------------------

        /// <summary>
        /// Prueft, ob die Kartenangabe einem Kartenmodus dieser Anwendung
        /// entspricht, der auch angeboten wird.
        /// </summary>
        public static bool VersucheKartenmodus(TdmMapReference karte, IEnumerable<MapModeEnum> verfuegbareModi, out MapModeEnum mapMode)
        {
            // Road is the out value on every false path, so callers must check the return value
            // before using mapMode.
            mapMode = MapModeEnum.Road;
            if(karte == null)
            {
                return false;
            }
            // An empty or null name from TdmMapCatalog.ToTd8 means the map has no counterpart
            // among the application's modes.
            string eintrag = TdmMapCatalog.ToTd8(karte);
            if(string.IsNullOrEmpty(eintrag))
            {
                return false;
            }
            // Enum.IsDefined with a string is case-sensitive, and it guards Enum.Parse, which
            // would throw on an unknown name.
            if(!Enum.IsDefined(typeof(MapModeEnum), eintrag))
            {
                return false;
            }
            MapModeEnum gewuenscht = (MapModeEnum)Enum.Parse(typeof(MapModeEnum), eintrag);
            // A null verfuegbareModi means no restriction. A defined mode that is not on offer is
            // traced as Information and reported as false.
            if(verfuegbareModi != null && !verfuegbareModi.Contains(gewuenscht))
            {
                Trace.WriteLine(string.Format("TdmFormatHelper.VersucheKartenmodus: '{0}' ist ein gueltiger Kartenmodus, wird von dieser Fassung aber nicht angeboten - die Karte bleibt unveraendert.", eintrag), "Information");
                return false;
            }
            mapMode = gewuenscht;
            return true;
        }

        // ------------------------------------------------------------------
        // Hilfsmethoden
        // ------------------------------------------------------------------

        /// <summary>
        /// Grobe erste Pruefung, ob ein Inhalt eine gpx-Datei mit den
        /// Erweiterungen dieses Formats sein koennte: er enthaelt den
        /// Namensraum der Erweiterung in buchstaeblicher Form.
        /// </summary>
        public static bool KoennteTdmGpxSein(byte[] inhalt)
        {
            // Null or empty content is never treated as a possible extension gpx.
            if(inhalt == null || inhalt.Length == 0)
            {
                return false;
            }
            // The namespace text is searched as raw ASCII bytes anywhere in the content. A match
            // only permits parsing, and the XML read afterwards decides the rest.
            byte[] nadel = Encoding.ASCII.GetBytes("http://www.routes.example/xmlschemas/TdmRouteExtension/v1");
            return EnthaeltFolge(inhalt, nadel);
        }

        /// <summary>
        /// Schreibt die POIs als wpt-Elemente am Ende der Wegpunktfolge, also
        /// nach dem letzten vorhandenen wpt oder, wenn keiner da ist, vor dem
        /// ersten rte/trk.
        /// </summary>
        private static void SchreibePois(XDocument document, IList<TdmPoiEintrag> pois)
        {
            if(pois == null || pois.Count == 0)
            {
                return;
            }
            // New wpt elements take the root's namespace so they sit in the same gpx namespace as
            // their siblings.
            XElement root = document.Root;
            XNamespace ns = root.Name.Namespace;
            // This is the insertion anchor: new POIs go after the last existing wpt.
            XElement letzerWpt = KinderMitNamen(root, "wpt").LastOrDefault();
            // If there is no wpt, POIs go before the first rte or trk. If neither exists, they go
            // at the end of the root.
            XElement erstesTeil = root.Elements().FirstOrDefault(e => e.Name.LocalName == "rte" || e.Name.LocalName == "trk");
            foreach(TdmPoiEintrag poi in pois)
            {
                if(poi == null)
                {
                    continue;
                }
                // A POI whose coordinates TdmNumbers.IsWritable rejects is traced and skipped,
                // while the remaining POIs are still written.
                if(!TdmNumbers.IsWritable(poi.Latitude) || !TdmNumbers.IsWritable(poi.Longitude))
                {
                    Trace.WriteLine(string.Format("TdmFormatHelper.SchreibePois: POI '{0}' hat keine brauchbare Position (lat={1}, lon={2}) und wird nicht geschrieben.", poi.Name, poi.Latitude, poi.Longitude), "Warning");
                    continue;
                }
                XElement wpt = new XElement(ns + "wpt",
                    new XAttribute("lat", TdmNumbers.Write(poi.Latitude)),
                    new XAttribute("lon", TdmNumbers.Write(poi.Longitude)));
                // Elevation is added only when present and writable. Otherwise the ele element is
                // left out without a trace.
                if(poi.Elevation.HasValue)
                {
                    if(TdmNumbers.IsWritable(poi.Elevation.Value))
                    {
                        wpt.Add(new XElement(ns + "ele", TdmNumbers.Write(poi.Elevation.Value)));
                    }
                }
                // Children follow the order ele, name, cmt, desc, sym, type. Null or empty values
                // produce no element.
                FuegeGpxWertAn(wpt, ns, "name", poi.Name);
                FuegeGpxWertAn(wpt, ns, "cmt", poi.Comment);
                FuegeGpxWertAn(wpt, ns, "desc", poi.Description);
                FuegeGpxWertAn(wpt, ns, "sym", poi.Symbol);
                FuegeGpxWertAn(wpt, ns, "type", poi.Type);
                if(letzerWpt != null)
                {
                    letzerWpt.AddAfterSelf(wpt);
                }
                else if(erstesTeil != null)
                {
                    erstesTeil.AddBeforeSelf(wpt);
                }
                else
                {
                    root.Add(wpt);
                }
                // Each new wpt becomes the anchor for the next, which keeps the input order. For
                // example, existing wpt A plus POIs P1 and P2 give A, P1, P2, followed by the rte.
                letzerWpt = wpt;
                // The extension data are written once the wpt is already in the tree.
                TdmGpxWriter.WritePoi(wpt, poi.Daten);
            }
        }

        private static void FuegeGpxWertAn(XElement parent, XNamespace ns, string name, string wert)
        {
            // Null and empty values are skipped, but a whitespace-only value is still written.
            if(string.IsNullOrEmpty(wert))
            {
                return;
            }
            parent.Add(new XElement(ns + name, wert));
        }

        /// <summary>
        /// Matches by local name only, so the namespace is ignored. A null parent yields nothing,
        /// and the enumeration is lazy.
        /// </summary>
        private static IEnumerable<XElement> KinderMitNamen(XElement parent, string localName)
        {
            if(parent == null)
            {
                yield break;
            }
            foreach(XElement child in parent.Elements())
            {
                if(child.Name.LocalName == localName)
                {
                    yield return child;
                }
            }
        }

        private static bool LiesKoordinate(XElement punkt, out double lat, out double lon)
        {
            // Both outputs start at zero. If lat reads but lon does not, the method returns false
            // and lat keeps its parsed value, which callers must ignore.
            lat = 0;
            lon = 0;
            XAttribute latValue = punkt.Attribute("lat");
            XAttribute lonValue = punkt.Attribute("lon");
            if(latValue == null || lonValue == null)
            {
                return false;
            }
            return TdmNumbers.TryRead(latValue.Value, out lat) && TdmNumbers.TryRead(lonValue.Value, out lon);
        }

        private static string LeerZuNull(string wert)
        {
            // A whitespace-only value becomes null. Any other value is returned untrimmed.
            return string.IsNullOrEmpty(wert) || wert.Trim().Length == 0 ? null : wert;
        }

        private static bool EnthaeltFolge(byte[] heuhaufen, byte[] nadel)
        {
            // An empty needle or a haystack shorter than the needle gives false without searching.
            if(nadel.Length == 0 || heuhaufen.Length < nadel.Length)
            {
                return false;
            }
            // This is a naive scan over every start position. For example, a 10-byte haystack and
            // a 4-byte needle test positions 0 through 6.
            int letztePosition = heuhaufen.Length - nadel.Length;
            for(int i = 0; i <= letztePosition; i++)
            {
                int j = 0;
                while(j < nadel.Length && heuhaufen[i + j] == nadel[j])
                {
                    j++;
                }
                if(j == nadel.Length)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
