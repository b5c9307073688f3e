/*
 * Runs ffmpeg over a folder of frames to produce a video file, reporting progress as it goes. The
 * arguments come from VideoRegeln and are added one by one. Standard output lines are parsed into
 * progress values, while standard error is kept as a rolling tail of about 4000 characters for
 * error messages. On cancellation the process tree is killed, the partial output is deleted, and
 * the cancellation is rethrown. Otherwise success requires exit code 0 and a non-empty target file
 * that can be opened, after which 100 is reported.
 */
using System.Diagnostics;
using System.Text;
using DorsaTia.Core.Video;

namespace DorsaTia.App.Services.Video;

/// <summary>Der eigentliche Encoder-Prozess: ffmpeg startet, FORTSCHRITT wird gelesen, bei Abbruch sauber beendet, bei Fehler die
/// letzten Zeilen der Meldung mitgegeben.</summary>
public static class FfmpegKodierer
{
    /// <summary>
    /// Meldung is empty on success. On failure it holds the error tail or an exception message.
    /// </summary>
    public sealed record Ergebnis(bool Erfolg, string Zieldatei, string Meldung);

    public static async Task<Ergebnis> KodiereAsync(string ffmpeg, string bildOrdner, string zieldatei, VideoEinstellungen e, int bilderGesamt, IProgress<int> fortschritt, CancellationToken abbruch)
    {
        var startInfo = new ProcessStartInfo(ffmpeg)
        {
            UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, CreateNoWindow = true,
        };
        foreach (var argument in VideoRegeln.FfmpegArgumente(bildOrdner, zieldatei, e, mitFortschritt: true))
        {
            startInfo.ArgumentList.Add(argument);
        }

        var fehler = new StringBuilder();
        using var prozess = new Process { StartInfo = startInfo, EnableRaisingEvents = true };
        prozess.OutputDataReceived += (_, d) =>
        {
            // Lines without a progress value yield null and are skipped, and fortschritt itself
            // may be null.
            var schritt = VideoRegeln.FortschrittAusZeile(d.Data, bilderGesamt);
            if (schritt is { } s) fortschritt?.Report(s);
        };
        prozess.ErrorDataReceived += (_, d) =>
        {
            if (d.Data is null) return;
            // This handler runs on another thread than the read after exit, so both sides take
            // this lock.
            lock (fehler)
            {
                fehler.AppendLine(d.Data);
                // At a length of 4100, the first 100 characters are removed, leaving the newest
                // 4000.
                if (fehler.Length > 4000) fehler.Remove(0, fehler.Length - 4000);
            }
        };

        DebugLog.Write($"[Video] FFMPEG: {ffmpeg} {VideoRegeln.FfmpegBefehlszeile(bildOrdner, zieldatei, e)}");

        if (!prozess.Start()) return new Ergebnis(false, zieldatei, "FFMPEG start failed");
        // Both streams are drained asynchronously after Start, so ffmpeg does not stall on a full
        // pipe.
        prozess.BeginOutputReadLine();
        prozess.BeginErrorReadLine();

        try
        {
            await prozess.WaitForExitAsync(abbruch);
        }
        catch (OperationCanceledException)
        {
            // The whole tree is killed so that no child process keeps writing the target.
            try { if (!prozess.HasExited) prozess.Kill(entireProcessTree: true); }
            catch (Exception ex) { DebugLog.Write($"[Video] FFMPEG liess sich nicht beenden: {ex.Message}"); }
            try { if (File.Exists(zieldatei)) File.Delete(zieldatei); } catch { /* Zieldatei halbfertig — egal */ }
            throw;
        }

        string meldung; lock (fehler) meldung = fehler.ToString();
        // An empty target file counts as failure even when the exit code is 0.
        if (prozess.ExitCode != 0 || !File.Exists(zieldatei) || new FileInfo(zieldatei).Length == 0)
        {
            DebugLog.Write($"[Video] FFMPEG Ende {prozess.ExitCode}: {Letzte(meldung, 600)}");
            return new Ergebnis(false, zieldatei, Letzte(meldung, 600));
        }
        // Opening the file for reading confirms it is accessible, and if that fails, the exception
        // message is returned.
        try { using var _ = File.OpenRead(zieldatei); } catch (Exception ex) { return new Ergebnis(false, zieldatei, ex.Message); }

        fortschritt?.Report(100);
        return new Ergebnis(true, zieldatei, string.Empty);
    }

    /// <summary>
    /// For a 1000-character text and a length of 600, this keeps the last 600 characters, trimmed.
    /// </summary>
    private static string Letzte(string text, int laenge) => text.Length > laenge ? text[^laenge..].Trim() : text.Trim();
}
