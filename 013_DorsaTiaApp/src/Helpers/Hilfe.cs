using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace DorsaTia.App.Helpers;

/// <summary>
/// Öffnet die lokale Hilfe (Help\&lt;kapitel&gt;.&lt;sprache&gt;.html) im eigenen Hilfe-Fenster, sofern eine
/// Anzeige registriert ist, sonst extern. Die Seiten liegen im Ordner Help neben der Anwendung.
/// Alte Online-Hilfeadressen werden auf die ausgelieferten Kapitel umgebogen.
/// </summary>
public static class Hilfe
{
    /// <summary>
    /// Sprachen, in denen die Hilfe ausgeliefert wird.
    /// </summary>
    private static readonly HashSet<string> Sprachen = new(StringComparer.OrdinalIgnoreCase)
        { "en", "de", "fr", "es", "it", "pt", "nl" };

    /// <summary>
    /// Alte Online-Hilfeadressen → ausgelieferte Kapitel.
    /// </summary>
    private static readonly Dictionary<string, string> AlteAdressen =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["help-de"] = "index", ["help-en"] = "index", ["faqs"] = "index",

            ["routing-settings"] = "routing", ["quick-routing"] = "routing",
            ["routing-overlays"] = "routing", ["routing-profile"] = "routing",
            ["refine-route"] = "routen-erstellen", ["travelday-splitting"] = "routen-erstellen",

            ["export-parameter"] = "export", ["export-device"] = "export",
            ["export-format"] = "export", ["export-maxnumber"] = "export",
            ["export-route-prefix"] = "export", ["manage-export-settings"] = "export",
            ["routen-exportieren"] = "export", ["export-targets"] = "export-ziele",
            ["garmin-memory-card"] = "garmin",

            ["ai-routing"] = "ai-routen", ["aiden"] = "ai-routen",
            ["custom-maps"] = "karten-routing",
            ["lizenzen-verwalten"] = "lizenz", ["license-utility"] = "lizenz",
            ["offline-modus"] = "offline", ["regionen"] = "offline", ["regions"] = "offline",
            ["online-management"] = "cloud",
            ["poi-powersearch"] = "recherche", ["favorites"] = "pois",
            ["tastaturbefehle"] = "tastenkuerzel", ["video-options"] = "videos",
            ["datenbanken-migrieren"] = "datenbank", ["database-errors"] = "datenbank",
            ["garage"] = "index", ["route-exportieren"] = "export",
            ["knowhow-routing"] = "routing"
        };

    /// <summary>Öffnet die Startseite (Kapitelverzeichnis) in der eigenen Hilfe.</summary>
    public static void Startseite() => Kapitel("index");

    /// <summary>Öffnet eine ausgelieferte Kapitelseite in der eigenen Hilfe, Anker optional (#fragment).</summary>
    public static void Kapitel(string kapitel, string? anker = null)
    {
        // Null means neither the chapter nor any index page in the current language exists
        // locally.
        var adresse = KapitelAdresse(kapitel, anker);
        if (adresse == null)
        {
            Trace.WriteLine($"Hilfe: Kapitel '{kapitel}' nicht mitgeliefert — Ausweich auf Online.");
            // When no local page exists at all, the online FAQ opens in the external browser.
            Extern("https://www.dorsatia.example/FAQs");
        }
        else if (Anzeigen != null)
            Anzeigen(adresse);        // der Fensterteil zeigt im gleichen Fenster
        else
            Extern(adresse);          // Fallback (z. B. in Tests oder vor App-Aufbau)
    }

    /// <summary>
    /// Fensteranzeige für Hilfeseiten. Bis sie gesetzt ist, öffnen Oeffne()/Kapitel() extern.
    /// </summary>
    public static Action<string>? Anzeigen { get; set; }

    /// <summary>Adresse einer alten Online-Hilfeseite → ausgeliefertes Kapitel; sonst false.</summary>
    public static bool KapitelFuerAlteAdresse(string? url, out string kapitel)
    {
        kapitel = string.Empty;
        // The host text check is a cheap prefilter before the URI is parsed.
        if (string.IsNullOrEmpty(url) ||
            url.IndexOf("dorsatia.example", StringComparison.OrdinalIgnoreCase) < 0)
            return false;

        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)) return false;

        var pfad = uri.AbsolutePath.Trim('/');
        // English pages live under "en/" on the old site and map to the same chapter as the root
        // path.
        if (pfad.StartsWith("en/", StringComparison.OrdinalIgnoreCase)) pfad = pfad[3..];
        if (AlteAdressen.TryGetValue(pfad, out var ziel))
        {
            kapitel = ziel;
            return true;
        }
        return false;
    }

    /// <summary>Vom aktuellen UI-Kultur 2-Buchstaben-Code → ausgelieferte Hilfesprache (sonst en).</summary>
    public static string Sprache(CultureInfo? kultur = null)
    {
        var sprache = (kultur ?? CultureInfo.CurrentUICulture).TwoLetterISOLanguageName;
        // Unsupported languages fall back to English, so the result is always one of the shipped
        // codes.
        return Sprachen.Contains(sprache) ? sprache.ToLowerInvariant() : "en";
    }

    /// <summary>
    /// Kapitelseite → Help/&lt;kapitel&gt;.&lt;sprache&gt;.html (Fallback en, dann index.&lt;sprache&gt;)
    /// als file://-Adresse (Fragment optional).
    /// </summary>
    public static string? KapitelAdresse(string kapitel, string? anker = null, string? ordner = null,
        CultureInfo? kultur = null)
    {
        ordner ??= Ordner;
        if (string.IsNullOrEmpty(kapitel)) kapitel = "index";
        var sprache = Sprache(kultur);
        var pfad = Path.Combine(ordner, $"{kapitel}.{sprache}.html");
        // Lookup order: chapter in the UI language, chapter in English, then the index in the UI
        // language; e.g. "garmin" in French tries garmin.fr, garmin.en, index.fr.
        if (!File.Exists(pfad)) pfad = Path.Combine(ordner, $"{kapitel}.en.html");   // Kapitel nicht übersetzt
        if (!File.Exists(pfad)) pfad = Path.Combine(ordner, $"index.{sprache}.html"); // Kapitel fehlt ganz
        if (!File.Exists(pfad)) return null;

        var adresse = new Uri(pfad).AbsoluteUri;
        return string.IsNullOrEmpty(anker) ? adresse : $"{adresse}#{anker}";
    }

    /// <summary>Ordner der lokalen Hilfe (neben der Anwendungsdatei).</summary>
    public static string Ordner => Path.Combine(AppContext.BaseDirectory, "Help");

    /// <summary>true, wenn die Hilfe im Hilfeordner liegt (index.en.html vorhanden).</summary>
    public static bool IstVorhanden => File.Exists(Path.Combine(Ordner, "index.en.html"));

    /// <summary>Öffnet eine Hilfe-Adresse; alte Online-Adressen ausgelieferter Kapitel lokal, sonst extern.</summary>
    public static void Oeffne(string url)
    {
        // Alte Online-Adresse eines schon ausgelieferten Kapitels → lokal (sonst bleibt es online).
        if (KapitelFuerAlteAdresse(url, out var kapitel) && KapitelAdresse(kapitel) != null)
        {
            Kapitel(kapitel);
            return;
        }
        Extern(url);
    }

    private static void Extern(string url)
    {
        // UseShellExecute lets the operating system pick the default handler for the address;
        // failures are only traced.
        try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
        catch (Exception ex)
        {
            Trace.WriteLine($"Hilfe.Extern '{url}' fehlgeschlagen: {ex.Message}");
        }
    }
}
