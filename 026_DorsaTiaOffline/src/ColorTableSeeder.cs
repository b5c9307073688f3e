using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;

namespace DorsaTia.Offline
{
    /// <summary>
    /// Fuellt die Farbtabelle von <c>VexTile.Renderer.Mvt.AliFlux.SKColorFactory</c>
    /// mit genau den Farben, die der geladene Style tatsaechlich benutzt: je
    /// Farbe alle 256 Alphastufen einmal, bevor irgendein Tile rendert.
    ///
    /// Die Tabelle wird per Reflection gelesen, um ihren Bestand zu zaehlen und
    /// ein spaeteres Wachstum zu erkennen.
    /// </summary>
    public static class ColorTableSeeder
    {
        // Gesammelt werden #hex-Strings (3 bis 8 Hex-Ziffern) und rgb(a)-Werte
        // (je Kanal bis 3-stellig).
        private static readonly Regex HexColor = new Regex("#([0-9a-fA-F]{3,8})", RegexOptions.Compiled);
        /// <summary>
        /// Only the first three channels are captured, so any alpha in rgba() is ignored; a channel
        /// over 255 such as rgb(300,0,0) still matches here and is dropped in CollectRgb.
        /// </summary>
        private static readonly Regex RgbColor = new Regex(
            "rgba?\\(\\s*(\\d{1,3})\\s*,\\s*(\\d{1,3})\\s*,\\s*(\\d{1,3})",
            RegexOptions.Compiled);

        // Sperrobjekt + bereits verarbeitete Style-JSONs (ordinal): je
        // Style-JSON nur einmal sammeln.
        private static readonly object gate = new object();
        // -1 = noch nicht gesetzt.
        private static int expectedCount = -1;

        /// <summary>
        /// Keys are whole style JSON texts, compared ordinally, so a style that differs only in
        /// whitespace is seeded again.
        /// </summary>
        private static readonly HashSet<string> seededStyles = new HashSet<string>(StringComparer.Ordinal);
        private static IDictionary colours;
        private static bool colourLookupTried;

        /// <summary>
        /// Wahr, wenn die Farbtabelle zugaenglich ist.
        /// </summary>
        public static bool CanWatch
        {
            // The first call fixes the result for the process lifetime, because GetColours never
            // retries after a failed lookup.
            get { return GetColours() != null; }
        }

        /// <summary>
        /// Aktuelle Farbtabellenmenge, zum Anzeigen: <c>-1</c>, wenn unzugaenglich.
        /// </summary>
        public static int CurrentCount
        {
            get
            {
                var table = GetColours();
                if (table == null) return -1;
                // Any exception from Count, for example if the renderer changes the table while it
                // is being read, is reported as -1, the same as an unreachable table.
                try { return table.Count; }
                catch { return -1; }
            }
        }

        /// <summary>
        /// Fuellt die Tabelle einmal je Style-JSON mit allen dort vorkommenden
        /// #hex-/rgb(a)-Farben + Normalfarben (0 und 16777215), je 256 Alphastufen je
        /// Farbe.
        /// </summary>
        /// <returns>Anzahl erfolgreicher Aufrufe (256 je Farbe).</returns>
        public static int Seed(string styleJson)
        {
            if (string.IsNullOrEmpty(styleJson)) return 0;
            lock (gate)
            {
                // The style is recorded before seeding, so a seed that stops early is not retried
                // for the same JSON.
                if (!seededStyles.Add(styleJson)) return 0;

                var colours = new HashSet<int>();
                CollectHex(styleJson, colours);
                CollectRgb(styleJson, colours);
                // Black and white are always seeded, even when the style names no colour at all.
                colours.Add(0);
                colours.Add(16777215);

                int calls = 0;
                foreach (var rgb in colours)
                {
                    // Unpacks the 0xRRGGBB layout built by CollectHex and CollectRgb; for example
                    // 0x336699 gives r=51, g=102, b=153.
                    byte r = (byte)((rgb >> 16) & 0xFF);
                    byte g = (byte)((rgb >> 8) & 0xFF);
                    byte b = (byte)(rgb & 0xFF);
                    for (int a = 0; a <= 255; a++)
                    {
                        try
                        {
                            VexTile.Renderer.Mvt.AliFlux.SKColorFactory.MakeColor(r, g, b, (byte)a, "seed");
                            calls++;
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.WriteLine(
                                $"ColorTableSeeder: Farbe {r}/{g}/{b}/{a} nicht vorfuellbar: {ex}", "Error");
                            // The first failing call ends the whole seed, so the return value is
                            // below 256 times the colour count, and expectedCount is not set.
                            return calls;
                        }
                    }
                }
                // Records the seeded size as the baseline for HasGrown, which reports nothing
                // while expectedCount is still -1.
                expectedCount = CurrentCount;
                System.Diagnostics.Trace.WriteLine(
                    $"ColorTableSeeder: {colours.Count} Farben x 256 Alphastufen vorgefuellt " +
                    $"({calls} Aufrufe), Tabelle steht bei {expectedCount} Eintraegen.", "Info");
                return calls;
            }
        }

        /// <summary>
        /// Uebernimmt den aktuellen Tabellen-Bestand als neuen Erwartungswert.
        /// </summary>
        public static void AcceptCurrentAsExpected()
        {
            // Passing -1 here, when the table is unreachable, turns growth detection off again.
            lock (gate) expectedCount = CurrentCount;
        }

        /// <summary>
        /// Wahr, wenn die Tabelle seit der letzten Uebernahme gewachsen ist; der neue
        /// Bestand wird dann als Erwartungswert uebernommen.
        /// </summary>
        /// <param name="grownTo">Aktueller Eintragsbestand.</param>
        public static bool HasGrown(out int grownTo)
        {
            // Count is read outside the lock; only the compare and update of expectedCount are
            // guarded.
            grownTo = CurrentCount;
            if (grownTo < 0) return false;
            lock (gate)
            {
                // Equal or smaller counts are not growth, and the baseline stays as it is.
                if (expectedCount < 0 || grownTo <= expectedCount) return false;
                expectedCount = grownTo;
                return true;
            }
        }

        private static void CollectHex(string json, HashSet<int> target)
        {
            foreach (Match match in HexColor.Matches(json))
            {
                int rgb;
                if (TryParseHex(match.Groups[1].Value, out rgb))
                    target.Add(rgb);
            }
        }

        private static void CollectRgb(string json, HashSet<int> target)
        {
            foreach (Match match in RgbColor.Matches(json))
            {
                int r, g, b;
                if (int.TryParse(match.Groups[1].Value, out r)
                    && int.TryParse(match.Groups[2].Value, out g)
                    && int.TryParse(match.Groups[3].Value, out b)
                    && r <= 255 && g <= 255 && b <= 255)
                {
                    // Packs the channels as 0xRRGGBB, for example rgb(255,128,0) gives 0xFF8000.
                    target.Add((r << 16) | (g << 8) | b);
                }
            }
        }

        /// <summary>
        /// Wandelt einen Hex-String in eine RGB-Ganzzahl um: 3-/4-Ziffern duplizieren
        /// je Ziffer, >=6-Ziffern nur die ersten 6 Ziffern (Alphaanteil entfaellt).
        /// </summary>
        private static bool TryParseHex(string hex, out int rgb)
        {
            rgb = 0;
            try
            {
                // Short forms double each digit, for example "f80" becomes ff, 88, 00, which is
                // 0xFF8800.
                if (hex.Length == 3 || hex.Length == 4)
                {
                    // Bei 4 Ziffern ist hex[3] Alpha und bleibt unberuecksichtigt.
                    int r = Convert.ToInt32(new string(hex[0], 2), 16);
                    int g = Convert.ToInt32(new string(hex[1], 2), 16);
                    int b = Convert.ToInt32(new string(hex[2], 2), 16);
                    rgb = (r << 16) | (g << 8) | b;
                    return true;
                }
                // Lengths 6 to 8 use only the first six digits, so "336699cc" keeps 0x336699.
                // Length 5 returns false.
                if (hex.Length >= 6)
                {
                    int r = int.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber,
                        System.Globalization.CultureInfo.InvariantCulture);
                    int g = int.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber,
                        System.Globalization.CultureInfo.InvariantCulture);
                    int b = int.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber,
                        System.Globalization.CultureInfo.InvariantCulture);
                    rgb = (r << 16) | (g << 8) | b;
                    return true;
                }
            }
            catch
            {
                // absichtlich geschluckt: lieber eine Farbe freilassen als Seeden abbrechen
            }
            return false;
        }

        /// <summary>
        /// Liest (und memoisiert) die Farbtabelle per Reflection. Ein fehlgeschlagener
        /// Versuch wird nicht wiederholt.
        /// </summary>
        private static IDictionary GetColours()
        {
            // The lock covers the one-time lookup, so concurrent first calls run the reflection
            // only once.
            lock (gate)
            {
                if (colourLookupTried) return colours;
                colourLookupTried = true;
                try
                {
                    var field = typeof(VexTile.Renderer.Mvt.AliFlux.SKColorFactory)
                        .GetField("Colours", BindingFlags.NonPublic | BindingFlags.Static);
                    if (field == null)
                    {
                        System.Diagnostics.Trace.WriteLine(
                            "ColorTableSeeder: SKColorFactory.Colours nicht gefunden - der Waechter kann nicht arbeiten, " +
                            "das Rendertor bleibt bei einem Platz.", "Error");
                        return null;
                    }
                    // The dictionary is stored by reference, so later Count reads see the
                    // renderer's live size.
                    colours = field.GetValue(null) as IDictionary;
                    if (colours == null)
                    {
                        System.Diagnostics.Trace.WriteLine(
                            "ColorTableSeeder: SKColorFactory.Colours ist kein IDictionary - der Waechter kann nicht arbeiten, " +
                            "das Rendertor bleibt bei einem Platz.", "Error");
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(
                        $"ColorTableSeeder: Farbtabelle nicht auslesbar: {ex}", "Error");
                    colours = null;
                }
                return colours;
            }
        }
    }
}
