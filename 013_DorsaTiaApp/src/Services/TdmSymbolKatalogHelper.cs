using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Avalonia.Platform;
using DorsaTia.Core.Export;
using DorsaTia.Data;
using DorsaTia.TdmFormat;
using SkiaSharp;

namespace DorsaTia.App.Services;

/// <summary>
/// Baut den Symbolkatalog einer TDM-Datei. POI-Symbole, die nicht universell bekannt sind und deren Bild sich in einem Symbolordner
/// (oder unter den mitgelieferten POI-Symbolen) findet, werden verkleinert als PNG eingebettet, damit die Datei auch beim Empfänger
/// mit dem richtigen Symbol erscheint. Ein Bild, das auch verkleinert noch über <see cref="GroessteBildLaenge"/> Byte liegt, wird weggelassen.
/// </summary>
public static class TdmSymbolKatalogHelper
{
    /// <summary>Kleinste Kante, bis zu der ein Symbol noch verkleinert wird, bevor es ohne seine Einbettung zurückbleibt.</summary>
    private const int KleinsteKante = 8;

    /// <summary>Größte Länge des eingebetteten PNG in Byte.</summary>
    private const int GroessteBildLaenge = 16384;

    /// <summary>Die mitgelieferten POI-Symbole im Programmarchiv.</summary>
    private const string AssetPrefix = "avares://DorsaTia.App/Assets/POI-Icons/";

    /// <summary>
    /// Erzeugt aus den POI-Symbolen, die nicht universell bekannt sind, den Katalog der Datei und setzt an jedem POI den Verweis auf sein Symbol.
    /// Liefert auch eine leere Liste. Symbole, die sich nicht als Bild einbetten lassen, bekommen keinen Verweis.
    /// </summary>
    public static List<TdmSymbolImage> ErzeugeKatalog(IList<TdmPoiEintrag> pois)
    {
        var eintraege = new List<TdmSymbolImage>();
        if (pois == null || pois.Count == 0)
        {
            return eintraege;
        }
        // Symbols shared by several POIs are built once; entries with the same image content are merged by their id.
        var nachName = new Dictionary<string, TdmSymbolImage?>(StringComparer.OrdinalIgnoreCase);
        var nachKennung = new Dictionary<string, TdmSymbolImage>(StringComparer.Ordinal);
        foreach (var eintrag in pois)
        {
            var info = eintrag?.Daten;
            if (info == null) continue;
            // A null key means the POI has no usable symbol, so both references are cleared.
            var schluessel = TdmSymbolCatalog.FromTd8(info.Symbol);
            if (schluessel == null)
            {
                info.SymbolKey = null;
                info.SymbolRef = null;
                continue;
            }
            // Universal symbols are referenced by key alone; every reader already knows them.
            if (TdmSymbolCatalog.IsKnown(schluessel) && TdmSymbolCatalog.IsUniversal(schluessel))
            {
                info.SymbolKey = schluessel;
                info.SymbolRef = null;
                continue;
            }
            var dateiName = info.Symbol.Trim();
            if (!nachName.TryGetValue(dateiName, out var image))
            {
                // Ein Symbolbild darf keine POI-Übernahme zum Absturz bringen.
                image = BaueBildOhneAbsturz(dateiName);
                if (image != null)
                {
                    if (nachKennung.TryGetValue(image.Id, out var vorhanden))
                    {
                        image = vorhanden;
                    }
                    else
                    {
                        nachKennung.Add(image.Id, image);
                        eintraege.Add(image);
                    }
                }
                // A missing or broken file is looked up and logged only once per catalog.
                nachName[dateiName] = image;
            }
            // A POI carries either a key or an image reference, never both.
            info.SymbolKey = null;
            info.SymbolRef = image?.Id;
        }
        return eintraege;
    }

    /// <summary>Die Ordner, in denen Symboldateien gesucht werden, in der Reihenfolge der Suche.</summary>
    private static IEnumerable<string> StandardSymbolOrdner()
    {
        yield return TdPaths.IconsFolder;
        yield return TdPaths.PoiIconsFolder;
    }

    private static TdmSymbolImage? BaueBildOhneAbsturz(string dateiName)
    {
        try
        {
            return BaueBild(dateiName);
        }
        catch (Exception ex)
        {
            // Eine kaputte Symboldatei darf nicht dazu führen, dass ein POI wegfällt - der POI wird ohne das Bild geschrieben.
            Trace.WriteLine($"TdmSymbolKatalogHelper: Das Symbol '{dateiName}' ließ sich nicht einbetten - die Datei wird ohne dieses Bild geschrieben: {ex}", "Warning");
            return null;
        }
    }

    private static TdmSymbolImage? BaueBild(string dateiName)
    {
        var daten = LiesSymbolDatei(dateiName, out var name);
        if (daten == null)
        {
            Trace.WriteLine($"TdmSymbolKatalogHelper: Die Symboldatei '{dateiName}' wurde in keinem Symbolordner gefunden - der POI reist ohne Bild.", "Warning");
            return null;
        }

        using var original = SKBitmap.Decode(daten);
        if (original == null) return null;
        // The edge is halved after each oversized try: 64, 32, 16 and 8, then the symbol is dropped.
        var zielKante = 64;
        while (true)
        {
            var png = VerkleinereZuPng(original, zielKante, out var breite, out var hoehe);
            if (png == null) return null;

            if (png.Length <= GroessteBildLaenge)
            {
                var bild = new TdmSymbolImage
                {
                    Id = Kennung(png),
                    Mime = "image/png",
                    Width = breite,
                    Height = hoehe,
                    // Der Dateiname kommt mit, damit das Symbol auch über seinen Namen wiedergefunden werden kann.
                    Name = name,
                    Base64 = Convert.ToBase64String(png),
                };
                // Den Eintrag gegen dieselben Regeln prüfen, die beim Schreiben und Lesen gelten.
                var problem = bild.Validate();
                if (problem != TdmSymbolProblem.None)
                {
                    Trace.WriteLine($"TdmSymbolKatalogHelper: Das erzeugte Bild zu '{dateiName}' hält der eigenen Prüfung nicht stand ({problem}) und wird weggelassen.", "Warning");
                    return null;
                }
                return bild;
            }
            if (zielKante <= KleinsteKante)
            {
                Trace.WriteLine($"TdmSymbolKatalogHelper: Das Symbol '{dateiName}' bleibt auch bei {zielKante} px über dem Deckel von {GroessteBildLaenge} B ({png.Length} B) und wird weggelassen.", "Warning");
                return null;
            }
            zielKante /= 2;
        }
    }

    private static byte[]? VerkleinereZuPng(SKBitmap original, int maxKante, out int breite, out int hoehe)
    {
        breite = 0;
        hoehe = 0;
        if (original.Width <= 0 || original.Height <= 0) return null;

        var groessere = Math.Max(original.Width, original.Height);
        // Only shrinking, never enlarging: 200x100 with a limit of 64 gives 64x32, a 40x30 source stays 40x30.
        var skalierung = groessere > maxKante ? (double)maxKante / groessere : 1;
        breite = Math.Clamp((int)Math.Round(original.Width * skalierung, MidpointRounding.AwayFromZero), 1, maxKante);
        hoehe = Math.Clamp((int)Math.Round(original.Height * skalierung, MidpointRounding.AwayFromZero), 1, maxKante);

        // 32 bit mit Alphakanal, damit transparente Bereiche transparent bleiben.
        using var ziel = new SKBitmap(new SKImageInfo(breite, hoehe, SKColorType.Rgba8888, SKAlphaType.Unpremul));
        if (!original.ScalePixels(ziel, new SKSamplingOptions(SKCubicResampler.Mitchell)))
            return null;
        using var bild = SKImage.FromBitmap(ziel);
        using var png = bild.Encode(SKEncodedImageFormat.Png, 100);
        return png?.ToArray();
    }

    /// <summary>
    /// Eine Kennung zum Bild: "s" vor den ersten acht Byte des SHA-256-Werts als Hex, 17 Zeichen. Gleiche Bilder bekommen dieselbe Kennung.
    /// </summary>
    private static string Kennung(byte[] png)
    {
        var hash = SHA256.HashData(png);
        var ziel = new StringBuilder(17);
        ziel.Append('s');
        for (var i = 0; i < 8; i++) ziel.Append(hash[i].ToString("x2", CultureInfo.InvariantCulture));
        return ziel.ToString();
    }

    /// <summary>Die Quelle der Symbolordner; austauschbar, damit Tests eigene Ordner vorgeben können.</summary>
    internal static Func<IEnumerable<string>> SymbolOrdnerQuelle = StandardSymbolOrdner;

    /// <summary>
    /// Liest die Symboldatei aus dem ersten Symbolordner, der sie hat, sonst aus den mitgelieferten Symbolen; null, wenn sie nirgends liegt.
    /// </summary>
    private static byte[]? LiesSymbolDatei(string dateiName, out string name)
    {
        name = "";
        if (string.IsNullOrEmpty(dateiName)) return null;
        string nurName;
        try
        {
            // Only the bare file name is kept, so a path in the symbol name cannot point outside the symbol folders.
            nurName = Path.GetFileName(dateiName.Trim());
        }
        catch (ArgumentException)
        {
            return null;
        }
        if (string.IsNullOrEmpty(nurName)) return null;
        name = nurName;

        foreach (var ordner in SymbolOrdnerQuelle() ?? [])
        {
            if (string.IsNullOrEmpty(ordner)) continue;
            var kandidat = Path.Combine(ordner, nurName);
            if (File.Exists(kandidat)) return File.ReadAllBytes(kandidat);
        }

        var uri = new Uri(AssetPrefix + Uri.EscapeDataString(nurName));
        if (!AssetLoader.Exists(uri, null)) return null;
        using var quelle = AssetLoader.Open(uri, null);
        using var speicher = new MemoryStream();
        quelle.CopyTo(speicher);
        return speicher.ToArray();
    }
}
