using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Diagnostics;

using DorsaTia.TdmFormat;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Baut den Symbolkatalog einer TDM-Datei. POI-Symbole, die nicht universell bekannt sind und deren Bild sich in einem Symbolordner findet, werden
    /// verkleinert als PNG eingebettet, damit die Datei auch beim Empfaenger mit dem richtigen Symbol erscheint.
    /// Ein Bild, das auch verkleinert noch ueber <see cref="GroessteBildLaenge"/> Byte liegt, wird weggelassen.
    /// </summary>
    public static class TdmSymbolKatalogHelper
    {
        /// <summary>Kleinste Kante, bis zu der ein Symbol noch verkleinert wird, bevor es ohne seine Einbettung zurueckgelassen wird.</summary>
        private const int KleinsteKante = 8;

        /// <summary>Groesste Laenge des eingebetteten PNG in Byte.</summary>
        private const int GroessteBildLaenge = 16384;

        /// <summary>
        /// Erzeugt aus den POI-Symbolen, die nicht universell bekannt sind, den Katalog der Datei und setzt an jedem POI den Verweis auf sein Symbol.
        /// Liefert auch eine leere Liste. Symbole, die sich nicht als Bild einbetten lassen, bekommen keinen Verweis.
        /// </summary>
        public static List<TdmSymbolImage> ErzeugeKatalog(IList<TdmPoiEintrag> pois)
        {
            // The result holds only embedded images. A POI with a universal symbol or no symbol
            // adds nothing, so an empty list is a normal result.
            List<TdmSymbolImage> eintraege = new List<TdmSymbolImage>();
            if (pois == null || pois.Count == 0)
            {
                return eintraege;
            }
            // Symbole koennen ueber mehrere POIs geteilt sein; das Bild wird dann nur einmal erzeugt und jede der Referenzen zeigt auf denselben Eintrag.
            // Eintraege mit gleichem Bildinhalt werden ueber ihre Kennung zusammengelegt.
            Dictionary<string, TdmSymbolImage> nachName = new Dictionary<string, TdmSymbolImage>(StringComparer.OrdinalIgnoreCase);
            // Different file names can produce the same PNG. Keying on the content hash makes them
            // share one catalog entry, so no image is stored twice.
            Dictionary<string, TdmSymbolImage> nachKennung = new Dictionary<string, TdmSymbolImage>(StringComparer.Ordinal);
            foreach (TdmPoiEintrag eintrag in pois)
            {
                TdmPoiData info = eintrag?.Daten;
                if (info == null) continue;
                // A null key means the POI has no usable symbol, so both references are cleared
                // rather than left over from an earlier run.
                string schluessel = TdmSymbolCatalog.FromTd8(info.Symbol);
                if (schluessel == null)
                {
                    info.SymbolKey = null;
                    info.SymbolRef = null;
                    continue;
                }
                // Universal symbols are referenced by key alone; every reader already knows them,
                // so nothing is embedded.
                if (TdmSymbolCatalog.IsKnown(schluessel) && TdmSymbolCatalog.IsUniversal(schluessel))
                {
                    info.SymbolKey = schluessel;
                    info.SymbolRef = null;
                    continue;
                }
                // The trimmed file name is the cache key, compared without regard to case, so
                // "Hut.png" and "hut.png " resolve once.
                string dateiName = info.Symbol.Trim();
                if (!nachName.TryGetValue(dateiName, out TdmSymbolImage image))
                {
                    // Ein Symbolbild darf keine POI-Uebernahme zum Absturz bringen.
                    image = BaueBildOhneAbsturz(dateiName);
                    if (image != null)
                    {
                        if (nachKennung.TryGetValue(image.Id, out TdmSymbolImage vorhanden))
                        {
                            image = vorhanden;
                        }
                        else
                        {
                            nachKennung.Add(image.Id, image);
                            eintraege.Add(image);
                        }
                    }
                    // A null result is cached as well, so a missing or broken file is looked up
                    // and logged only once per catalog.
                    nachName[dateiName] = image;
                }
                info.SymbolKey = null;
                // SymbolKey is cleared so a POI carries either a key or an image reference, never
                // both.
                info.SymbolRef = image?.Id;
            }
            return eintraege;
        }

        /// <summary>
        /// Die Ordner, in denen Symboldateien gesucht werden, in der Reihenfolge der Suche.
        /// </summary>
        private static IEnumerable<string> StandardSymbolOrdner()
        {
            yield return PathHelper.GetIconFolder();
            yield return PathHelper.GetPoiIconsFolder();
            yield return Path.Combine(PathHelper.GetAssetsFolder(), "POI-Icons");
        }

        private static TdmSymbolImage BaueBildOhneAbsturz(string dateiName)
        {
            try
            {
                return BaueBild(dateiName);
            }
            catch (Exception ex)
            {
                // Eine kaputte Symboldatei darf nicht dazu fuehren, dass ein POI wegfaellt - der POI wird ohne das Bild geschrieben.
                Trace.WriteLine($"TdmSymbolKatalogHelper: Das Symbol '{dateiName}' liess sich nicht einbetten - die Datei wird ohne dieses Bild geschrieben: {ex}", "Warning");
                return null;
            }
        }

        private static TdmSymbolImage BaueBild(string dateiName)
        {
            // A null path means no folder had the file. The POI keeps no reference, but it is
            // still written.
            string voll = FindeSymbolDatei(dateiName);
            if (voll == null)
            {
                Trace.WriteLine($"TdmSymbolKatalogHelper: Die Symboldatei '{dateiName}' wurde in keinem Symbolordner gefunden - der POI reist ohne Bild.", "Warning");
                return null;
            }

            // Die Datei vom Datentraeger lesen statt FromFile: GDI+ haelt den Handle sonst fest, solange das Bild lebt. Der Stream muss so lange leben wie das Bild.
            using (MemoryStream quelle = new MemoryStream(File.ReadAllBytes(voll), writable: false))
            using (Image original = Image.FromStream(quelle, useEmbeddedColorManagement: false, validateImageData: true))
            {
                // The edge is halved after each oversized try, so the sizes tried are 64, 32, 16
                // and 8, then the symbol is dropped.
                int zielKante = 64;
                while (true)
                {
                    // Eingebettet wird nur so viel Bild, dass man das Symbol noch erkennt. 64 px genuegen dafuer und halten meist die 16384-B-Grenze ein.
                    byte[] png = VerkleinereZuPng(original, zielKante, out int breite, out int hoehe);
                    if (png == null) return null;

                    if (png.Length <= GroessteBildLaenge)
                    {
                        TdmSymbolImage bild = new TdmSymbolImage
                        {
                            Id = Kennung(png),
                            Mime = "image/png",
                            Width = breite,
                            Height = hoehe,
                            // Der Dateiname kommt mit, damit das Symbol auch ueber seinen Namen wiedergefunden werden kann.
                            Name = Path.GetFileName(voll),
                            Base64 = Convert.ToBase64String(png),
                        };
                        // Den Eintrag gegen dieselben Regeln pruefen, die beim Schreiben und Lesen gelten.
                        TdmSymbolProblem problem = bild.Validate();
                        if (problem != TdmSymbolProblem.None)
                        {
                            Trace.WriteLine($"TdmSymbolKatalogHelper: Das erzeugte Bild zu '{dateiName}' haelt der eigenen Pruefung nicht stand ({problem}) und wird weggelassen.", "Warning");
                            return null;
                        }
                        return bild;
                    }
                    // This is checked after the size test, so an 8 px result that fits is still
                    // accepted.
                    if (zielKante <= KleinsteKante)
                    {
                        // PNG laesst sich nicht immer beliebig klein bekommen - ein sehr buntes Symbol bleibt auch bei 8 px recht gross.
                        Trace.WriteLine($"TdmSymbolKatalogHelper: Das Symbol '{dateiName}' bleibt auch bei {zielKante} px ueber dem Deckel von {GroessteBildLaenge} B ({png.Length} B) und wird weggelassen.", "Warning");
                        return null;
                    }
                    zielKante /= 2;
                }
            }
        }

        private static byte[] VerkleinereZuPng(Image original, int maxKante, out int breite, out int hoehe)
        {
            breite = 0;
            hoehe = 0;

            int quelleBreite = original.Width;
            int quelleHoehe = original.Height;
            // A zero or negative size would give a zero-sized bitmap, so the caller gets null and
            // drops the symbol.
            if (quelleBreite <= 0 || quelleHoehe <= 0) return null;

            int groessere = Math.Max(quelleBreite, quelleHoehe);
            // Only shrinking, never enlarging. For example, 200x100 with a limit of 64 gives a
            // factor of 0.32 and a result of 64x32. A 40x30 source stays 40x30.
            double skalierung = groessere > maxKante ? (double)maxKante / groessere : 1;
            // The rounding can give 0 for very thin images, for example 1000x3 gives 64 x 0.19.
            // Max keeps at least 1 px.
            breite = Math.Max(1, (int)Math.Round(quelleBreite * skalierung, MidpointRounding.AwayFromZero));
            hoehe = Math.Max(1, (int)Math.Round(quelleHoehe * skalierung, MidpointRounding.AwayFromZero));
            // This clamp guards the longer side against the limit being exceeded after rounding.
            if (breite > maxKante) breite = maxKante;
            if (hoehe > maxKante) hoehe = maxKante;

            // 32 bit mit Alphakanal statt des Formats der Quelle, damit transparente Bereiche transparent bleiben.
            using (Bitmap ziel = new Bitmap(breite, hoehe, PixelFormat.Format32bppArgb))
            {
                using (Graphics grafik = Graphics.FromImage(ziel))
                using (ImageAttributes attribute = new ImageAttributes())
                {
                    // SourceCopy writes the source alpha as it is instead of blending it onto the
                    // transparent background.
                    grafik.CompositingMode = CompositingMode.SourceCopy;
                    grafik.CompositingQuality = CompositingQuality.HighQuality;
                    grafik.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    grafik.SmoothingMode = SmoothingMode.HighQuality;
                    grafik.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    grafik.Clear(Color.Transparent);

                    // Verhindert helle Raender an den Bildkanten beim Skalieren.
                    attribute.SetWrapMode(WrapMode.TileFlipXY);
                    grafik.DrawImage(original, new Rectangle(0, 0, breite, hoehe), 0, 0, quelleBreite, quelleHoehe, GraphicsUnit.Pixel, attribute);
                }

                using (MemoryStream speicher = new MemoryStream())
                {
                    ziel.Save(speicher, ImageFormat.Png);
                    return speicher.ToArray();
                }
            }
        }

        /// <summary>
        /// Eine Kennung zum Bild: "s" vor den ersten acht Byte des SHA-256-Werts als Hex, 17 Zeichen. Gleiche Bilder bekommen dieselbe Kennung.
        /// </summary>
        private static string Kennung(byte[] png)
        {
            // For a given PNG byte array the id is always the same. This is what the content check
            // in ErzeugeKatalog relies on.
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(png);
                StringBuilder ziel = new StringBuilder(17);
                ziel.Append('s');
                for (int i = 0; i < 8; i++) ziel.Append(hash[i].ToString("x2", CultureInfo.InvariantCulture));
                return ziel.ToString();
            }
        }

        /// <summary>
        /// Die Quelle der Symbolordner; austauschbar, damit Tests eigene Ordner vorgeben koennen.
        /// </summary>
        internal static Func<IEnumerable<string>> SymbolOrdnerQuelle = StandardSymbolOrdner;

        private static string FindeSymbolDatei(string dateiName)
        {
            if (string.IsNullOrEmpty(dateiName)) return null;

            string nurName;
            try
            {
                // Only the bare file name is kept, so a path in the symbol name cannot point
                // outside the symbol folders. On this framework, invalid path characters raise
                // ArgumentException.
                nurName = Path.GetFileName(dateiName.Trim());
            }
            catch (ArgumentException)
            {
                return null;
            }
            if (string.IsNullOrEmpty(nurName)) return null;

            IEnumerable<string> ordner = SymbolOrdnerQuelle();
            if (ordner == null) return null;

            foreach (string ordnerMitName in ordner)
            {
                if (string.IsNullOrEmpty(ordnerMitName)) continue;
                string kandidat = Path.Combine(ordnerMitName, nurName);
                // The first folder in search order that has the file wins; later folders are not
                // checked.
                if (File.Exists(kandidat)) return kandidat;
            }
            return null;
        }
    }
}
