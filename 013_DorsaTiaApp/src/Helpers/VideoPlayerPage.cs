using System;
using System.Globalization;
using System.IO;
using Avalonia.Controls;
using System.Text.Json;
using DorsaTia.Core.Models;

namespace DorsaTia.App.Helpers;

/// <summary>
/// Die Seite des Videospielers in der WebView: erzeugt das HTML mit dem
/// video-Element, die Skriptbefehle zu dessen Steuerung und liest seinen Zustand.
/// </summary>
public static class VideoPlayerPage
{

    /// <summary>
    /// Schlüssel der gespeicherten Lautstärke (0-100).
    /// </summary>
    public const string VolumeSettingKey = "VideoPlayerVolume";

    /// <summary>
    /// Schlüssel des zuletzt geöffneten Videoordners.
    /// </summary>
    public const string LastVideoFolderKey = "LastVideoFolder";

    /// <summary>
    /// Wiedergabe starten.
    /// </summary>
    public const string Play = "v.play();";

    /// <summary>
    /// Wiedergabe anhalten.
    /// </summary>
    public const string Pause = "v.pause();";

    /// <summary>
    /// Wiedergabe vom Anfang neu starten.
    /// </summary>
    public const string Repeat = "v.pause();v.currentTime=0;v.play();";

    /// <summary>
    /// Ton aus.
    /// </summary>
    public const string Mute = "v.muted=true;";

    /// <summary>
    /// Ton an.
    /// </summary>
    public const string UnMute = "v.muted=false;";

    /// <summary>
    /// Wiedergabe beenden und die Quelle lösen.
    /// </summary>
    public const string Close = "v.pause();v.removeAttribute('src');v.load();";

    /// <summary>
    /// Ein Doppelklick im Video setzt die Vollbild-Anforderung; dies setzt sie zurück.
    /// </summary>
    public const string ResetFullScreenRequest = "window.tdFull=false;";

    /// <summary>
    /// Fragt den Zustand als JSON ab; leer, solange die Seite noch nicht bereit ist.
    /// </summary>
    public const string QueryState = "window.tdState ? window.tdState() : ''";

    /// <summary>
    /// Die gespeicherte Lautstärke (0-100) als Wert 0-1; außerhalb davon 0,5.
    /// </summary>
    public static double VolumeFromSetting(double settingValue)
        => settingValue >= 0 && settingValue <= 100 && !double.IsNaN(settingValue)
            ? settingValue / 100
            : 0.5;

    /// <summary>
    /// Die Seite mit dem video-Element, der Startlautstärke und den Skriptfunktionen
    /// für Vollbild-Anforderung und Zustandsabfrage.
    /// </summary>
    public static string BuildHtml(string videoSource, double volume)
    {
        // The volume is clamped to 0-1 and written with at most three decimals and a dot, as the
        // script needs.
        var vol = Math.Clamp(volume, 0d, 1d).ToString("0.###", CultureInfo.InvariantCulture);
        return "<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\">\n" +
            "<style>html,body{margin:0;padding:0;width:100%;height:100%;background:#202020;overflow:hidden}" +
            $"video{{display:block;width:100%;height:100%;object-fit:contain;background:#202020;outline:none}}</style>\n" +
            $"</head><body>\n<video id=\"v\" preload=\"auto\" playsinline src=\"{videoSource}\"></video>\n<script>\n" +
            "var v=document.getElementById('v');\n" +
            $"v.volume={vol};\n" +
            "window.tdFull=false;v.addEventListener('dblclick',function(){window.tdFull=true;});\n" +
            "window.tdState=function(){return JSON.stringify({t:v.currentTime||0,d:(isFinite(v.duration)?v.duration:0),p:v.paused,m:v.muted,e:(v.error?v.error.code:0),f:window.tdFull});};\n" +
            "window.tdReady=true;\n</script></body></html>\n";
    }

    /// <summary>
    /// Entfernt übrig gebliebene Spielerseiten aus dem Ordner und liefert ihre Anzahl.
    /// </summary>
    public static int CleanupOrphanedPages(string folder)
    {
        int removed = 0;
        try
        {
            if (!Directory.Exists(folder))
            {
                return 0;
            }
            // Only files named after the player page pattern are deleted; other files in the
            // folder stay.
            foreach (var datei in Directory.EnumerateFiles(folder, "tdmac-videoplayer*.html"))
            {
                try
                {
                    File.Delete(datei);
                    removed++;
                }
                catch (IOException)
                {
                    // A locked or protected file is skipped and not counted, so removed counts
                    // only actual deletions.
                    continue;
                }
                catch (UnauthorizedAccessException)
                {
                    continue;
                }
            }
        }
        catch (Exception exc) when (exc is IOException or UnauthorizedAccessException)
        {
            // Ordner nicht lesbar: nichts entfernt
        }
        return removed;
    }

    /// <summary>
    /// Springt an die Position in Sekunden, auf Wunsch angehalten.
    /// </summary>
    public static string SetPosition(double seconds, bool pause = true)
    {
        // Negative positions become 0.
        var pos = Math.Max(0, seconds).ToString("0.###", CultureInfo.InvariantCulture);
        // With pause the video stops before the jump, so it stays at the new position.
        return (pause ? Pause : "") + $"v.currentTime={pos};";
    }

    /// <summary>
    /// Setzt die Lautstärke (0-1).
    /// </summary>
    public static string SetVolume(double volume)
        => "v.volume=" + Math.Clamp(volume, 0d, 1d).ToString("0.###", CultureInfo.InvariantCulture) + ";";

    /// <summary>
    /// Liest die Antwort auf QueryState, auch wenn sie als JSON-Zeichenfolge
    /// verpackt ist; null, wenn sie leer oder unlesbar ist.
    /// </summary>
    public static (VideoPlayerState State, bool Fullscreen)? ParseState(string raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
        {
            return null;
        }
        try
        {
            var text = raw.Trim();
            // The WebView can return the script result as a JSON string literal; it is decoded
            // once before the object is parsed.
            if (text.StartsWith('"'))
            {
                text = JsonSerializer.Deserialize<string>(text) ?? "";
            }
            // An empty answer or "null" means the page is not ready yet.
            if (string.IsNullOrWhiteSpace(text) || text == "null")
            {
                return null;
            }
            using var document = JsonDocument.Parse(text);
            var root = document.RootElement;
            // A missing or non-number property counts as 0, and a missing flag as false, so a
            // partial answer still gives a state.
            double Num(string name) => root.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.Number
                ? value.GetDouble() : 0;
            bool Flag(string name) => root.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.True;
            // The error code is truncated to an int; 0 means no error.
            return (new VideoPlayerState(Num("t"), Num("d"), Flag("p"), Flag("m"), (int)Num("e")), Flag("f"));
        }
        catch (JsonException)
        {
            return null;
        }
    }
}

/// <summary>
/// Zustand des video-Elements, wie ihn die Spielerseite meldet.
/// </summary>
public sealed record VideoPlayerState(
    double Position,
    double Duration,
    bool IsPaused,
    bool IsMuted,
    int ErrorCode);
