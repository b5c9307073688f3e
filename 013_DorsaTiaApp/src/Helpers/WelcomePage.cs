using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using DorsaTia.App.Services;
using DorsaTia.Core.Licensing;

namespace DorsaTia.App.Helpers;

/// <summary>
/// Die Seite „Editionen und Kosten“: eine eingebettete HTML-Seite, die in den Arbeitsordner
/// geschrieben und im internen Browser geöffnet wird. Der Arbeitsordner nimmt auch die übrigen
/// lokal erzeugten Seiten auf (3D-Karte, 3D-Gelände).
/// </summary>
public static class WelcomePage
{
    /// <summary>
    /// Resource names are this prefix plus "Welcome.html" or "Welcome.{language}.html".
    /// </summary>
    private const string ResourcePrefix = "DorsaTia.App.Assets.Welcome.";

    /// <summary>Arbeitsordner der lokal erzeugten Seiten.</summary>
    public static string TargetDirectory => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        Platform.DesktopPlatformService.AppFolderName,
        "Pages");

    /// <summary>
    /// Beim Start erscheint die Seite nur in der freien Edition und nur, wenn sie bereitgestellt
    /// werden kann.
    /// </summary>
    public static bool ShouldShowAtStartup()
    {
        if (ProFeatures.IsProValid)
        {
            return false;
        }
        return FindeRessource(null) is not null;
    }

    /// <summary>
    /// Legt die Seite in der gewünschten Sprache (null: die Sprache der Oberfläche, sonst die
    /// sprachneutrale Fassung) im Arbeitsordner ab und gibt ihre Adresse zurück; null, wenn die
    /// eingebettete Seite fehlt oder nicht geschrieben werden kann.
    /// </summary>
    public static string? GetFileUri(string? sprache)
    {
        try
        {
            var name = FindeRessource(sprache);
            if (name is null)
            {
                DebugLog.Write("WelcomePage: Die eingebettete Seite fehlt.");
                return null;
            }
            Directory.CreateDirectory(TargetDirectory);
            var ziel = Path.Combine(TargetDirectory, "Welcome.html");
            using (var quelle = Assembly.GetExecutingAssembly().GetManifestResourceStream(name)!)
            using (var datei = File.Create(ziel))
            {
                quelle.CopyTo(datei);
            }
            return new Uri(ziel).AbsoluteUri;
        }
        catch (Exception ex)
        {
            DebugLog.Write($"WelcomePage.GetFileUri fehlgeschlagen: {ex}");
            return null;
        }
    }

    /// <summary>Name der eingebetteten Seite in der Sprache oder ihrer neutralen Fassung.</summary>
    private static string? FindeRessource(string? sprache)
    {
        var assembly = Assembly.GetExecutingAssembly();
        var namen = assembly.GetManifestResourceNames();
        sprache ??= CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        foreach (var kandidat in new[] { $"{ResourcePrefix}Welcome.{sprache}.html", $"{ResourcePrefix}Welcome.html" })
        {
            if (Array.IndexOf(namen, kandidat) >= 0)
            {
                return kandidat;
            }
        }
        return null;
    }
}
