using System;
using System.IO;
using DorsaTia.App.Services;

namespace DorsaTia.App.Helpers;

/// <summary>
/// Die 3D-Karte ist eine HTML-Seite, die in einer OS-WebView läuft.
/// </summary>
public static class Karte3DSeite
{
    /// <summary>
    /// Resource names are this prefix plus the file name, so the three entries below must be
    /// embedded under exactly these names.
    /// </summary>
    private const string ResourcePrefix = "DorsaTia.App.Assets.Map3D.";

    private static readonly string[] Dateien = { "Map3D.html", "maplibre-gl.js", "maplibre-gl.css" };

    public static string Zielordner => Path.Combine(WelcomePage.TargetDirectory, "map3d");

    /// <summary>
    /// Legt die Seite aus den eingebetteten Ressourcen im Zielordner ab und gibt
    /// ihre Adresse zurück. MapLibre liegt dabei *neben* der HTML-Datei.
    /// </summary>
    public static string? Adresse()
    {
        try
        {
            var ordner = Zielordner;
            // Creates the folder if needed; if it already exists, it is left as it is.
            Directory.CreateDirectory(ordner);

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            foreach (var name in Dateien)
            {
                // Each call overwrites the files, so the folder always matches the copy embedded
                // in the assembly.
                using var quelle = assembly.GetManifestResourceStream(ResourcePrefix + name);
                if (quelle is null)
                {
                    DebugLog.Write($"Karte3DSeite: Die eingebettete Datei '{name}' fehlt.");
                    // A missing resource aborts with null; files written earlier in this loop stay
                    // on disk.
                    return null;
                }
                using var ziel = File.Create(Path.Combine(ordner, name));
                quelle.CopyTo(ziel);
            }

            return new Uri(Path.Combine(ordner, "Map3D.html")).AbsoluteUri;
        }
        catch (Exception ex)
        {
            DebugLog.Write($"Karte3DSeite.Adresse fehlgeschlagen: {ex}");
            // Any I/O failure also ends in null, so callers must handle a page that is not
            // available.
            return null;
        }
    }
}
