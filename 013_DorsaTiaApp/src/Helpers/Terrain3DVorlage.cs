using System;
using System.IO;
using System.Reflection;
using DorsaTia.App.Services;

namespace DorsaTia.App.Helpers;

/// <summary>
/// Die eingebettete Vorlage der interaktiven 3D-Geländeansicht: wird aus den
/// Ressourcen gelesen und als zusammengesetzte Seite in den Arbeitsordner
/// geschrieben, von wo die WebView sie lädt.
/// </summary>
public static class Terrain3DVorlage
{
    /// <summary>
    /// Manifest resource names are the default namespace plus the folder path with dots; moving or
    /// renaming the asset changes this name and makes Lies return null.
    /// </summary>
    private const string ResourceName = "DorsaTia.App.Assets.Terrain3D.3D-Terrain-Template.html";

    /// <summary>
    /// Unterordner des Arbeitsverzeichnisses, in den die zusammengesetzte Seite
    /// geschrieben wird.
    /// </summary>
    public static string Zielordner => Path.Combine(WelcomePage.TargetDirectory, "terrain3d");

    /// <summary>
    /// Die eingebettete, noch unzusammengesetzte Seite; null, wenn sie fehlt
    /// oder nicht gelesen werden kann.
    /// </summary>
    public static string Lies()
    {
        try
        {
            // A null stream means the resource is not embedded under this exact name, which is
            // logged and returned as null rather than thrown.
            using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(ResourceName);
            if (stream is null)
            {
                DebugLog.Write("Terrain3DVorlage: Die eingebettete Vorlage fehlt.");
                return null;
            }
            using var reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }
        catch (Exception exc)
        {
            DebugLog.Write($"Terrain3DVorlage.Lies fehlgeschlagen: {exc}");
            return null;
        }
    }

    /// <summary>
    /// Die zusammengesetzte Seite wird pro Erzeugung unter einem neuen Namen
    /// geschrieben: ohne eine andere Adresse würde der Browser die gezeigte Seite
    /// weiterverwenden. Die vorige Datei wird danach entfernt.
    /// </summary>
    public static string Schreibe(string html, ref string vorigeDatei)
    {
        try
        {
            Directory.CreateDirectory(Zielordner);
            // A fresh GUID file name per call gives the browser a new address, so it loads the new
            // page instead of reusing the one it shows; "N" gives 32 hex digits with no dashes.
            string datei = Path.Combine(Zielordner, $"3D-Terrain-{Guid.NewGuid():N}.html");
            File.WriteAllText(datei, html);
            // The old file is deleted only after the new one is written, so a failed write leaves
            // the previous page in place and vorigeDatei unchanged.
            if (!string.IsNullOrEmpty(vorigeDatei) && File.Exists(vorigeDatei))
            {
                // A failed delete is ignored; Aufraeumen later removes every file matching the
                // pattern.
                try { File.Delete(vorigeDatei); } catch { /* wird beim naechsten Lauf erneut versucht */ }
            }
            vorigeDatei = datei;
            return new Uri(datei).AbsoluteUri;
        }
        catch (Exception exc)
        {
            DebugLog.Write($"Terrain3DVorlage.Schreibe fehlgeschlagen: {exc}");
            return null;
        }
    }

    /// <summary>
    /// Entfernt alle bisher geschriebenen Seiten aus dem Zielordner.
    /// </summary>
    public static void Aufraeumen()
    {
        try
        {
            if (!Directory.Exists(Zielordner))
            {
                return;
            }
            // The pattern must match the name built in Schreibe, or the cleanup misses those
            // files.
            foreach (var datei in Directory.GetFiles(Zielordner, "3D-Terrain-*.html"))
            {
                // One locked file must not stop the others from being deleted.
                try { File.Delete(datei); } catch { /* laeuft noch oder ist gesperrt */ }
            }
        }
        catch (Exception exc)
        {
            DebugLog.Write("Terrain3DVorlage.Aufraeumen fehlgeschlagen: " + exc.Message);
        }
    }
}
