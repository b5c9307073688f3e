/*
 * Asks whether ffmpeg and ffprobe may be downloaded and installs them into
 * MainWindowViewModel.FfmpegZielordner, returning whether that succeeded. Outside Windows it only
 * shows a localized warning that names this folder and returns false. On Windows both files are
 * first downloaded into temporary files through one shared HttpClient, and only after both
 * downloads succeed are they moved into the folder. Any exception along the way is logged, shown
 * to the user and turned into false.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Helpers;

/// <summary>The optional ffmpeg/ffprobe download fallback.</summary>
public static class FfmpegInstallation
{
    public const string FfmpegDownloadUrl = "https://www.tools-vendor.example/downloads/ffmpeg.exe";
    public const string FfprobeDownloadUrl = "https://www.tools-vendor.example/downloads/ffprobe.exe";

    /// <summary>
    /// Fragt, ob ffmpeg/ffprobe heruntergeladen werden dürfen, und legt sie im
    /// konfigurierten Ordner ab. <c>true</c> bei Erfolg. Außerhalb von Windows
    /// erscheint nur ein Hinweis auf die fehlende Komponente.
    /// </summary>
    public static async Task<bool> FrageUndInstalliereAsync(
        Avalonia.Controls.Window? owner, string frage, string titel)
    {
        var l = Loc.Instance;
        string ziel = MainWindowViewModel.FfmpegZielordner;

        if (!OperatingSystem.IsWindows())
        {
            await MessageBox.ShowAsync(owner, string.Format(l["Vid_Message_FfmpegMissing"], ziel),
                l["Vid_Message_ComponentMissing"], MessageBoxIcon.Warning);
            return false;
        }
        // A declined confirmation returns before any temporary file is created.
        if (!await MessageBox.ConfirmAsync(owner, frage, titel, MessageBoxIcon.Question))
            return false;

        // GetTempFileName already creates an empty file, which LadeAsync later overwrites through
        // File.Create.
        string tmpMpeg = Path.GetTempFileName();
        string tmpProbe = Path.GetTempFileName();
        try
        {
            using var http = new HttpClient { Timeout = TimeSpan.FromMinutes(15) };
            await LadeAsync(http, FfmpegDownloadUrl, tmpMpeg);
            await LadeAsync(http, FfprobeDownloadUrl, tmpProbe);
            // The folder is created only after both downloads have completed, so a failed download
            // leaves it untouched.
            Directory.CreateDirectory(ziel);
            // The overwrite flag replaces an ffmpeg.exe that is already in the folder instead of
            // throwing.
            File.Move(tmpMpeg, Path.Combine(ziel, "ffmpeg.exe"), overwrite: true);
            File.Move(tmpProbe, Path.Combine(ziel, "ffprobe.exe"), overwrite: true);
            return true;
        }
        catch (Exception ex)
        {
            DebugLog.Write("FfmpegInstallation failed: " + ex.Message);
            await MessageBox.ShowAsync(owner, Loc.Instance["Suite_FfmpegFailed"] + ": " + ex.Message,
                Loc.Instance["Suite_Error"], MessageBoxIcon.Error);
            return false;
        }
        finally
        {
            // Tempdateien immer aufräumen — bei Erfolg waren sie schon umbenannt.
            try { if (File.Exists(tmpMpeg)) File.Delete(tmpMpeg); } catch { }
            try { if (File.Exists(tmpProbe)) File.Delete(tmpProbe); } catch { }
        }
    }

    private static async Task LadeAsync(HttpClient http, string url, string datei)
    {
        // ResponseHeadersRead returns as soon as the headers arrive, so the body is streamed to
        // disk rather than buffered in memory.
        using var antwort = await http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
        // An error status throws here, and the caller's catch turns it into the error dialog.
        antwort.EnsureSuccessStatusCode();
        await using Stream quelle = await antwort.Content.ReadAsStreamAsync();
        await using FileStream senke = File.Create(datei);
        await quelle.CopyToAsync(senke);
    }
}
