using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using DorsaTia.App.Services;
using DorsaTia.Core.Services;

namespace DorsaTia.App.Platform;

/// <summary>
/// Desktop-Umsetzung von <see cref="IPlatformService"/>: Ordner des Nutzers und Shell-Aufrufe
/// (Adresse oder Datei mit dem zugeordneten Programm öffnen) unter Windows, macOS und Linux.
/// </summary>
public sealed class DesktopPlatformService : IPlatformService
{
    /// <summary>Name des Programmordners unter dem Anwendungsdatenordner.</summary>
    public const string AppFolderName = "DorsaTia-Mac";

    /// <summary>Name des Ordners der Oberflächendaten unter dem Programmordner.</summary>
    public const string SurfaceDataFolderName = "SurfaceData";

    public string GetAppDataFolder()
    {
        // Create: where the user's configuration folder does not exist yet (a new account), .NET
        // would answer an empty path and the folder would land in the working directory.
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), AppFolderName);
        Directory.CreateDirectory(folder);
        return folder;
    }

    public string GetDocumentsFolder()
    {
        var documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        // Where no documents folder is defined (some Linux set-ups), the home folder stands in.
        return string.IsNullOrEmpty(documents)
            ? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)
            : documents;
    }

    public string GetDownloadsFolder()
    {
        var downloads = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        return Directory.Exists(downloads) ? downloads : GetDocumentsFolder();
    }

    public void OpenUrl(string url) => ShellOpen(url);

    public void OpenFile(string path) => ShellOpen(path);

    public string GetOSDescription() => RuntimeInformation.OSDescription;

    public double GetScalingFactor() => 1.0;

    /// <summary>
    /// Ordner der Oberflächendaten unter <paramref name="appDataFolder"/>; mit
    /// <paramref name="create"/> wird er angelegt, falls er fehlt.
    /// </summary>
    public static string SurfaceDataFolderOf(string appDataFolder, bool create)
    {
        var folder = Path.Combine(appDataFolder, SurfaceDataFolderName);
        if (create) Directory.CreateDirectory(folder);
        return folder;
    }

    private static void ShellOpen(string target)
    {
        if (string.IsNullOrWhiteSpace(target)) return;
        try
        {
            if (OperatingSystem.IsWindows())
            {
                Process.Start(new ProcessStartInfo(target) { UseShellExecute = true });
            }
            else
            {
                var psi = new ProcessStartInfo(OperatingSystem.IsMacOS() ? "open" : "xdg-open") { UseShellExecute = false };
                psi.ArgumentList.Add(target);
                Process.Start(psi)?.Dispose();
            }
        }
        catch (Exception ex)
        {
            DebugLog.Write($"[Plattform] {target} nicht geöffnet: {ex.Message}");
        }
    }
}
