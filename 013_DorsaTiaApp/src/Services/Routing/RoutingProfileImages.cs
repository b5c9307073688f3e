using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace DorsaTia.App.Services.Routing;

/// <summary>
/// Lädt die Bilder für Routenprofile (Icons, Barrieren) aus den gepackten App-Assets.
/// Quelle wie bei den Map-Provider-Logos: <c>avares://…/Assets/…</c>.
/// </summary>
public static class RoutingProfileImages
{
    /// <summary>
    /// Optionaler Ordner fuer anwenderseitige Icons (Pfad voll). Wenn gesetzt, werden zuerst
    /// vorhandene Dateien darin genutzt, sonst die eingebauten Assets. Das Routing-Profil
    /// speichert den Dateinamen, der Pfad ergibt sich daraus.
    /// </summary>
    public static string? CustomIconFolder { get; set; }

    /// <summary>Icon eines Transportprofils, Aufruf für Routing-Profil-Felder; nimmt zuerst eine eigene Datei aus dem Vorgabe-Ordner.</summary>
    public static Bitmap? Icon(string file)
    {
        // A user file wins over the built-in asset with the same name; if it cannot be decoded,
        // the asset is used instead.
        var eigen = CustomIconPath(file);
        if (eigen != null)
        {
            try { return new Bitmap(eigen); }
            catch { /* nutzt sonst die eingebaute Datei */ }
        }
        return Load("avares://DorsaTia.App/Assets/RoutingProfiles/Icons/" + file);
    }

    /// <summary>Barriere (Maut, Fähre, Zollstation …) aus den eingebauten Assets.</summary>
    public static Bitmap? Avoid(string file) =>
        Load("avares://DorsaTia.App/Assets/RoutingProfiles/Avoids/" + file);

    /// <summary>
    /// Die vorhandenen Dateinamen im Vorgabe-Ordner, fuer das Anhaengen am Drop-Down.
    /// Leere Liste wenn der Ordner nicht gesetzt ist oder nicht existiert.
    /// </summary>
    public static IEnumerable<string> CustomIconFiles()
    {
        // Both an unset folder and a missing folder give an empty result, not an exception.
        if (string.IsNullOrEmpty(CustomIconFolder) || !Directory.Exists(CustomIconFolder))
            return Array.Empty<string>();
        try
        {
            // Enumeration is lazy, so errors raised while the caller iterates are not caught by
            // this try; only errors from starting the enumeration are.
            return Directory.EnumerateFiles(CustomIconFolder)
                .Where(f => f.EndsWith(".png", StringComparison.OrdinalIgnoreCase)
                         || f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase)
                         || f.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase))
                .Select(Path.GetFileName)!;
        }
        catch
        {
            return Array.Empty<string>();
        }
    }

    private static string? CustomIconPath(string file)
    {
        if (string.IsNullOrEmpty(CustomIconFolder) || string.IsNullOrEmpty(file)) return null;
        // Path.Combine returns file unchanged when file is rooted, so an absolute name bypasses
        // the folder.
        var p = Path.Combine(CustomIconFolder, file);
        return File.Exists(p) ? p : null;
    }

    private static Bitmap? Load(string uri)
    {
        try
        {
            var u = new Uri(uri);
            // Checking first gives null for a missing asset instead of an exception; any other
            // failure, such as a bad URI or undecodable image, also gives null.
            if (!AssetLoader.Exists(u)) return null;
            // The stream can be disposed here because the Bitmap constructor reads the image fully
            // when it is built.
            using var stream = AssetLoader.Open(u);
            return new Bitmap(stream);
        }
        catch
        {
            return null;
        }
    }
}
