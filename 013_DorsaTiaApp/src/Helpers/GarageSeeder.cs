using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Avalonia.Platform;
using DorsaTia.App.Services;

namespace DorsaTia.App.Helpers;

/// <summary>
/// Legt im Garagenordner die Vorlagen aus den Assets (Assets/Garage) an; Icons landen im
/// Unterordner Icons. Idempotent: NUR wenn der Ordner noch KEINE .json enthält. Heißt bewusst
/// „Sicherstellen“: es legt fehlende Dateien an, überschreibt aber nichts und löscht nichts.
/// </summary>
public static class GarageSeeder
{
    private const string AssetWurzel = "avares://DorsaTia.App/Assets/Garage";

    /// <summary>Fabrik: die echten Assets. Rückgabe: Anzahl angelegter .json-Dateien.</summary>
    public static int Sicherstellen(string garagenOrdner)
        => Sicherstellen(garagenOrdner, AssetsAlsVorlagen());

    /// <summary>
    /// Pure, testbare Arbeit: schreibt die Vorlagen in den Ordner. Dateien unverändert kopieren;
    /// Asset-Pfade in den JSON-Texten auf den Ordner umschreiben.
    /// </summary>
    internal static int Sicherstellen(string garagenOrdner,
        System.Collections.Generic.IEnumerable<Vorlage> vorlagen)
    {
        // Any IO or asset failure is logged and reported as 0 created files, so callers cannot
        // tell "already seeded" from "failed".
        try
        {
            if (string.IsNullOrWhiteSpace(garagenOrdner)) return 0;
            Directory.CreateDirectory(garagenOrdner);

            // Schon ein Inhalt da? Dann nichts tun (Idempotenz) — Nutzerinhalte bleiben unberührt.
            if (Directory.EnumerateFiles(garagenOrdner, "*.json").Any()) return 0;

            var iconOrdner = Path.Combine(garagenOrdner, "Icons");
            Directory.CreateDirectory(iconOrdner);

            int angelegt = 0;
            foreach (var vorlage in vorlagen)
            {
                // Templates without a file name would make Path.Combine yield the folder itself,
                // so they are skipped.
                if (string.IsNullOrEmpty(vorlage.Name)) continue;

                var ziel = Path.Combine(vorlage.IstSymbol ? iconOrdner : garagenOrdner, vorlage.Name);
                // An existing file is never overwritten, even when the folder holds no .json yet.
                if (File.Exists(ziel)) continue;

                if (vorlage.Name.EndsWith(".json", System.StringComparison.OrdinalIgnoreCase))
                {
                    // JSON ist Text → Asset-Pfade auf den Ordner umschreiben.
                    var text = vorlage.LiesText();
                    if (text == null) continue;
                    // The text is written with File.WriteAllText's default UTF-8 encoding,
                    // whatever the asset's encoding was.
                    File.WriteAllText(ziel, PfadeUmschreiben(text, garagenOrdner));
                    angelegt++;
                }
                else
                {
                    using var quelle = vorlage.Oeffne();
                    if (quelle == null) continue;
                    using var aus = File.Create(ziel);
                    quelle.CopyTo(aus);
                }
            }

            return angelegt;
        }
        catch (System.Exception ex)
        {
            DebugLog.Write($"GarageSeeder.Sicherstellen fehlgeschlagen: {ex.Message}");
            return 0;
        }
    }

    /// <summary>
    /// Eine Asset-Vorlage: Dateiname, ob sie in den Icons-Unterordner gehört, und wie sie zu öffnen ist.
    /// </summary>
    internal sealed record Vorlage(string Name, bool IstSymbol, Func<Stream?> Oeffne)
    {
        /// <summary>Liest die Vorlage als Text; null, wenn sie nicht zu öffnen ist.</summary>
        public string? LiesText()
        {
            // Any failure while opening or reading becomes null, so the caller skips that template
            // instead of aborting the loop.
            try
            {
                using var strom = Oeffne();
                if (strom == null) return null;
                using var leser = new StreamReader(strom);
                return leser.ReadToEnd();
            }
            catch
            {
                return null;
            }
        }
    }

    /// <summary>Echte Assets → Vorlagen mit ihrem Platz im Garagenordner.</summary>
    internal static IEnumerable<Vorlage> AssetsAlsVorlagen()
        => AssetsAuflisten().Select(u => new Vorlage(
            Path.GetFileName(u.AbsolutePath),
            u.AbsolutePath.Contains("/Icons/", StringComparison.OrdinalIgnoreCase),
            () =>
            {
                try { return AssetLoader.Open(u); } catch { return null; }
            }));

    /// <summary>
    /// Alle Dateien unter Assets/Garage — DYNAMISCH aufgelistet (keine Namensliste).
    /// </summary>
    private static Uri[] AssetsAuflisten()
    {
        // The asset list is copied into an array, so enumeration errors surface here and are
        // caught.
        try { return [.. AssetLoader.GetAssets(new Uri(AssetWurzel), null)!]; }
        catch (System.Exception ex)
        {
            DebugLog.Write($"GarageSeeder: Vorlagen nicht auffindbar: {ex.Message}");
            return [];
        }
    }

    /// <summary>
    /// Fremde Pfade innerhalb von Garagen-JSONs erkennen (eine <c>file:///</c>-Adresse oder ein
    /// Laufwerkspfad unter Users, der „…Dorsatia\Garage\…“ enthält).
    /// </summary>
    private static readonly Regex FremderPfad = new(
        "(?<vor>file:///)?[A-Za-z]:[\\\\/]{1,2}Users[\\\\/]{1,2}[^\"]*?[\\\\/]{1,2}Dorsatia[\\\\/]{1,2}Garage[\\\\/]{1,2}",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Fremde Pfade in einer JSON auf den Garagenordner umschreiben (als Adresse oder als Pfad).
    /// </summary>
    internal static string PfadeUmschreiben(string json, string garagenOrdner)
    {
        // Trailing separators are trimmed so the replacement adds exactly one; "C:\G\" becomes
        // "C:\G".
        var alsPfad = garagenOrdner.TrimEnd('\\', '/');                     // C:\...\Garage
        var alsAdresse = "file:///" + alsPfad.Replace('\\', '/');           // file:///C:/.../Garage

        return FremderPfad.Replace(json, treffer => treffer.Groups["vor"].Success
            ? alsAdresse + "/"
            : alsPfad.Replace("\\", "\\\\") + "\\\\");
    }
}
