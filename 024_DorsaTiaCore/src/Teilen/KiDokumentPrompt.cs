using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Teilen
{
    /// <summary> 
    /// KI-Text fuer ein Dokument aus den Routenpunkten und den Vorlagen.
    ///
    /// PUNKTART steuert, welche Routenpunkte in den Text kommen:
    ///   StartFinish  →  nur der erste und der letzte Routenpunkt
    ///   ViaPoints    →  alle Routenpunkte ausser den Shaping-Punkten
    ///   Gesamt       →  alle Routenpunkte
    ///
    /// Die EINHEITEN (Meilen/Fuss) werden nicht hier entschieden, sondern an der
    /// zentralen Stelle Einheiten.Meilen.
    /// </summary>
    public static class KiDokumentPrompt
    {
        public const string Klartextbitte = " Please format the response as plain text."; 
        /// <summary>
        /// This is read on every access, so a change to Einheiten.Meilen applies to the next prompt
        /// without a restart.
        /// </summary>
        public static string EinheitenBitte => Einheiten.Meilen
            ? " Express all distances in miles and all elevations in feet."
            : "";

        private const string Zeilenende = "\r\n";
        /// <summary>
        /// Sprache zu ISO-Kurzform (en-US etc.) ausgeben
        /// </summary>
        /// <param name="iso"></param>
        /// <returns></returns>
        public static string SpracheEnglisch(string iso)
        {
            switch (iso)
            {
                case "en-US": return "English";
                case "en-EN": return "English";
                case "de-DE": return "German";
                case "it-IT": return "Italian";
                case "fr-FR": return "French";
                case "es-ES": return "Spanish";
                case "nl-NL": return "Dutch";
                case "pt-PT": return "Portuguese";
                case "zh-CN": return "Chinese";
                case "ru-RU": return "Russian";
                case "ja-JP": return "Japan";
                case "ro-RO": return "Romanian";
                // Unknown codes return "en" rather than a language name, and that value is
                // inserted into templates as "{4} language".
                default: return "en";
            }
        }
        /// <summary>
        /// Die eingebauten Vorgaben. 
        /// Wenn AIOptionPrompts.json nicht lesbar ist, gelten genau diese.
        /// </summary>
        public static List<AIOption> Vorgaben() => new List<AIOption>
        {
            new AIOption
            {
                OptionType = AIOption.AIOptionType.IsSummary,
                Prompt = "Describe the landscape and some sights of a trip from '{0}' to '{1}' in {4} language. Format the result in plain text. "
            },
            new AIOption
            {
                OptionType = AIOption.AIOptionType.IsIntro,
                Prompt = "Create a 'before we go' information from the perspective of a '{3}' in {4} language. Format the result in plain text. "
            },
            new AIOption
            {
                OptionType = AIOption.AIOptionType.IsOutro,
                Prompt = "Close with some nice words about the landscape of the end of the trip at address: '{1}' in {4} language. Format the result in plain text. "
            },

            // Die folgenden gehoeren zusammen: Start-Anfang + Stopp je Routenpunkt + Ende.
            new AIOption
            {
                OptionType = AIOption.AIOptionType.IsStart,
                Prompt = "Describe the landscape and the sights along the following route in {4} language, with a maximum number of tokens = {5}, from the perspective of a {3}, using this list of stopps: Start at {0}, "
            },
            new AIOption { OptionType = AIOption.AIOptionType.IsShaping,  Prompt = "Via point at {0}, " },
            new AIOption
            {
                OptionType = AIOption.AIOptionType.IsVia,
                HasPause  = true,
                Prompt = "Stop #{8}: after {9} km at {0}, Pause: {10} minutes, "
            },
            new AIOption { OptionType = AIOption.AIOptionType.IsEnd, Prompt = "End of route at '{0}' after {9} km" },
            
            new AIOption { 
                OptionType = AIOption.AIOptionType.IsPOI, 
                Prompt = "Stop #{8}: after {9} km at a point of interest named: '{6}' with address: '{0}', " 
            },
        };

        /// <summary>
        /// AIOptionPrompts.json laden. Fehlt die Datei oder ist sie unlesbar: die
        /// Vorgaben verwenden und anlegen, damit sie beim naechsten Start gelten.
        /// </summary>
        public static List<AIOption> LadeVorlagen(string pfad)
        {
            // A file that deserializes to null or to an empty list falls through to the defaults,
            // and the file is overwritten with them.
            if (File.Exists(pfad))
            {
                try
                {
                    var geladen = JsonConvert.DeserializeObject<List<AIOption>>(File.ReadAllText(pfad));
                    if (geladen != null && geladen.Count > 0) return geladen;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(
                        $"KiDokumentPrompt.LadeVorlagen: '{pfad}' unlesbar, Vorgaben: {ex.Message}");
                }
            }

            var vorgaben = Vorgaben();
            // A write failure is only logged, and the defaults are still returned for this run.
            try
            {
                var ordner = Path.GetDirectoryName(pfad);
                if (!string.IsNullOrEmpty(ordner)) Directory.CreateDirectory(ordner);
                File.WriteAllText(pfad,
                    JsonConvert.SerializeObject(vorgaben, Newtonsoft.Json.Formatting.Indented));
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(
                    $"KiDokumentPrompt.LadeVorlagen: '{pfad}' nicht schreibbar: {ex.Message}");
            }
            return vorgaben;
        }

        /// <summary>Der Prompt einer Vorlage, oder null, wenn der Typ nicht vorhanden ist.</summary>
        public static string Vorlage(IReadOnlyList<AIOption> vorlagen, AIOption.AIOptionType typ)
            => vorlagen.FirstOrDefault(i => i.OptionType == typ)?.Prompt;

        /// <summary>
        /// VORGABE IST PRIMAER. Welche Vorlage einen Routenpunkt beschreibt, steht
        /// in AIOptionPrompts.json — nicht hier im Code.
        /// 
        /// "IsShaping" ist ausdruecklich eine der vom Anwender verwendbaren Vorlagen;
        /// Shaping-Punkte TRAGEN also die Shaping-Vorlage.
        /// 
        /// Nur die Punktarten ViaPoints und StartFinish ueberspringen einen Punkt.
        /// </summary>
        public static string Vorlage(IReadOnlyList<AIOption> vorlagen, TeilenRoutenpunkt point, KiDokumentOptionen options, bool shapingVerfuegbar)
        {
            // With an empty list no point gets a template, so Baue adds no route stops and adds
            // POIs only for the distance filter that runs anyway.
            if (vorlagen.Count == 0) return null;

            // Die Punktarten ViaPoints und StartFinish ueberspringen einen Shaping-Punkt.
            if (shapingVerfuegbar && point.IstShaping)
            {
                if (options.Punktart == AIDescriptionRoutePointTypeEnum.ViaPoints ||
                    options.Punktart == AIDescriptionRoutePointTypeEnum.StartFinish)
                    return null;
            }

            // Im Reiter StartFinish kommen nur der erste und der letzte Routenpunkt dran.
            // Das ist die Entscheidung desjenigen, der die Option einstellt.
            if (options.Punktart == AIDescriptionRoutePointTypeEnum.StartFinish && !point.IstRand)
                return null;

            // FESTE REIHENFOLGE: erst rollensicher (Start/Via/Ende/Shaping), danach
            // die Ersatz-Vorlagen.
            string vorlageFuer(AIOption.AIOptionType t)
                => vorlagen.FirstOrDefault(i => i.OptionType == t)?.Prompt;

            bool gibt(AIOption.AIOptionType t)
                => vorlagen.Any(i => i.OptionType == t);

            // The order of these checks decides the role when a point carries more than one flag.
            // A point that is both first and last gets the IsStart template, and a first point
            // that is also a via point gets IsStart, not IsVia.
            if (point.IstErster && gibt(AIOption.AIOptionType.IsStart))
                return vorlageFuer(AIOption.AIOptionType.IsStart);
            if (point.IstLetzter && gibt(AIOption.AIOptionType.IsEnd))
                return vorlageFuer(AIOption.AIOptionType.IsEnd);
            if (point.IstVia && gibt(AIOption.AIOptionType.IsVia))
                return vorlageFuer(AIOption.AIOptionType.IsVia);
            if (point.IstShaping && gibt(AIOption.AIOptionType.IsShaping))
                return vorlageFuer(AIOption.AIOptionType.IsShaping);

            // Fallback ohne Rollenzuordnung
            if (point.IstShaping && gibt(AIOption.AIOptionType.IsSummary))
                return vorlageFuer(AIOption.AIOptionType.IsSummary);
            if (point.IstShaping && gibt(AIOption.AIOptionType.IsIntro))
                return vorlageFuer(AIOption.AIOptionType.IsIntro);
            if (point.IstShaping && gibt(AIOption.AIOptionType.IsOutro))
                return vorlageFuer(AIOption.AIOptionType.IsOutro);

            // This is the last resort for any point without a matching role template. A file that
            // has only an IsVia entry still describes every point that was not skipped.
            if (gibt(AIOption.AIOptionType.IsVia))
                return vorlageFuer(AIOption.AIOptionType.IsVia);

            return null;
        }

        /// <summary>
        /// Setzt die Platzhalter {0}..{10} der Vorlage ein. Fehlt ein Platzhalter im Text der
        /// Vorlage, wird er nicht ergaenzt — eine Vorlage ohne {1} nennt den Ausstiegsort
        /// eben nicht, dann kann er nicht einfliessen.
        /// </summary>
        public static string Formatiere(string prompt, string address1, string address2, string nameOfRoad, string perspective, string targetLanguage, string maxTokens, string poiName, string poiDescription, string stopPointIndex, string distanceFromStart, string pauseInMinutes)
        {
            // Index n of this array fills the marker {n}, so the argument order is part of the
            // template contract: {0} is address1, {8} the stop number, {9} the distance from start
            // and {10} the pause. Reordering the parameters silently changes every stored
            // template.
            var platze = new[] { address1, address2, nameOfRoad, perspective, targetLanguage, maxTokens, poiName, poiDescription, stopPointIndex, distanceFromStart, pauseInMinutes };
            var text = prompt;
            for (int n = 0; n < platze.Length; n++)
            {
                var marke = "{" + n + "}";
                // A null value becomes an empty string, so a marker is removed rather than printed
                // as "{n}". Markers above {10} stay in the text unchanged.
                if (text.Contains(marke)) text = text.Replace(marke, platze[n] ?? "");
            }
            // Every formatted part ends with CRLF, and Baue then joins the parts with a space, so
            // each part after the first starts with " ".
            return text + Zeilenende;
        }

        /// <summary>
        /// Welche Routenpunkte als Stopps in Frage kommen. Der Reiter "Tour-
        /// Einleitung / Tour-Ausstieg" wird ueber die Option gesteuert, nicht ueber die Punktart.
        /// </summary>
        public static List<TeilenRoutenpunkt> PunkteFuerDokument(TeilenRoute route, AIDescriptionRoutePointTypeEnum art)
        {
            switch (art)
            {
                case AIDescriptionRoutePointTypeEnum.ViaPoints:
                    // This selects the same points that Vorlage keeps for ViaPoints and
                    // StartFinish, except that Vorlage only skips shaping points when shaping is
                    // available.
                    return route.Punkte.Where(p => !p.IstShaping).ToList();
                case AIDescriptionRoutePointTypeEnum.StartFinish:
                    return route.Punkte.Where(p => p.IstErster || p.IstLetzter).ToList();
                default:
                    return route.Punkte.ToList();
            }
        }

        /// <summary>
        /// Den Text fuer das Dokument und den gesprochenen Text zusammen.
        ///
        /// Zusammenfassung, Tour-Einleitung und Tour-Ausstieg sind je nach Option in
        /// diesem Text enthalten. Text zuerst, danach die Routenpunkte mit ihrer
        /// eigenen Vorlage.
        /// </summary>
        public static string Baue(
            TeilenRoute route,
            IReadOnlyList<KiPoi> pois,
            KiDokumentOptionen options,
            IReadOnlyList<AIOption> vorlagen,
            bool shapingVerfuegbar)
        {
            var perspektive = AIDescriptionPerspectives.GetDisplayNameEnglish(options.Perspektive);
            var sprache = options.SpracheEnglisch;
            var maxTokens = options.MaxTokens.ToString();

            // For an empty route both values are null, and {0}/{1} in the summary, intro and outro
            // become empty.
            var anfang = route.Punkte.FirstOrDefault()?.Adresse;
            var ende = route.Punkte.LastOrDefault()?.Adresse;

            int nummer = 0;
            var teile = new List<string>();

            // The output order is fixed: summary, intro, route points with their POIs, then outro.
            // Each part is added only when its option is on and its template is non-empty.
            if (options.Zusammenfassung)
            {
                var v = Vorlage(vorlagen, AIOption.AIOptionType.IsSummary);
                if (!string.IsNullOrEmpty(v))
                    teile.Add(Formatiere(v, anfang, ende, "", perspektive, sprache, maxTokens, "", "", "", "", ""));
            }
            if (options.Intro)
            {
                var v = Vorlage(vorlagen, AIOption.AIOptionType.IsIntro);
                if (!string.IsNullOrEmpty(v))
                    teile.Add(Formatiere(v, anfang, ende, "", perspektive, sprache, maxTokens, "", "", "", "", ""));
            }

            // Die Routenpunkte: je Wegpunkt eine ganz eigene Vorlagen zur Routenbeschreibung in der Reihenfolge der Routenpunkte.
            for (int n = 0; n < route.Punkte.Count; n++)
            {
                var punkt = route.Punkte[n];
                var weiter = n < route.Punkte.Count - 1 ? route.Punkte[n + 1] : null;
                var vorlage = Vorlage(vorlagen, punkt, options, shapingVerfuegbar);

                // DISTANZEN

                // 1) Distanz des Routenpunktes von der Startposition zum Routenpunkt
                double von = (punkt.DistanzVomStartKm ?? 0d);

                // 2) Distanz des Routenpunktes von der Startpostion zum nachfolgenden Routenpunkt
                double bis = (weiter?.DistanzVomStartKm ?? 0d);

                if (vorlage != null)
                {
                    // When there is no pause, the value is null, which Formatiere turns into an
                    // empty {10}.
                    var pause = punkt.PauseMinuten is int p ? $"{p}" : null;
                    teile.Add(Formatiere(
                        vorlage,
                        punkt.Adresse,
                        weiter?.Adresse,
                        "",
                        perspektive, sprache, maxTokens,
                        "", "", nummer.ToString(),
                        Math.Round(punkt.DistanzVomStartKm ?? 0d,2).ToString(),
                        pause));
                }

                // Shaping-Punkte bekommen keine Nummer.
                if (!punkt.IstShaping) nummer++;

                if (weiter != null)
                {
                    // The window is half open, [von, bis), so a POI exactly at the next point's
                    // distance counts toward the next section and is never listed twice. POIs with
                    // a null DistanzZumStartKm never match, because a comparison with null is
                    // false.
                    var liegen = pois.Where(p =>
                            p.DistanzZumStartKm >= von &&
                            p.DistanzZumStartKm < bis
                        )
                        .ToList();
                    if (liegen.Count > 0 && options.PoisEinbeziehen)
                    {
                        foreach (var poi in liegen)
                        {
                            // POIs more than 1 km from the route are left out. A POI with an
                            // unknown distance counts as 0 km and is kept.
                            if ((poi.DistanzZurRouteKm ?? 0) > 1) continue; // Entfernung zur Route
                            
                            // POI-Vorlage; die Berechnungen sind bereits erfolgt. 
                            var poiVorlage = Vorlage(vorlagen, AIOption.AIOptionType.IsPOI);
                            if (poiVorlage != null)
                            {
                                teile.Add(Formatiere(
                                    poiVorlage,
                                    poi.Adresse,
                                    "",
                                    "",
                                    "",
                                    "",
                                    "",
                                    poi.Name,
                                    poi.Beschreibung,
                                    nummer.ToString(),
                                    Math.Round(poi.DistanzZumStartKm ?? 0d,2).ToString(),
                                    null));
                            }
                            // The stop number is advanced even when no IsPOI template exists, so
                            // later stop numbers keep counting the skipped POIs.
                            nummer++;
                        }
                    }
                }
            }

            if (options.Outro)
            {
                var v = Vorlage(vorlagen, AIOption.AIOptionType.IsOutro);
                if (!string.IsNullOrEmpty(v))
                    teile.Add(Formatiere(v, anfang, ende, "", perspektive, sprache, maxTokens, "", "", "", "", ""));
            }

            return string.Join(" ", teile);
        }
    }
}
