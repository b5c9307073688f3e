using System;
using System.Diagnostics;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;

using DorsaTia.App.Services;

namespace DorsaTia.App.Helpers;

/// <summary>
/// Startet dasselbe Programm frisch neu.
/// </summary>
public static class Neustart
{
    /// <summary>Anwendungskennung innerhalb des Pakets.</summary>
    public const string PaketAnwendungsId = "DorsaTiaAvalonia";

    /// <summary>Beendet die Anwendung und startet sie frisch. Beendet nur, wenn der Neustart gestartet wurde.</summary>
    public static void Anwendung(string grund)
    {
        // Shutting down only after a successful launch keeps a failed restart from leaving the
        // user with no running instance.
        if (!Starte(grund))
            return;
        // A failed shutdown is only logged; the new instance has already been started either way.
        try {
            (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.Shutdown();
        } catch (Exception ex) {
            DebugLog.Write($"[Neustart] Beenden nach '{grund}' fehlgeschlagen: {ex.Message}");
        }
    }

    /// <summary>Startet die Anwendung frisch, ohne sie zu beenden.</summary>
    public static bool Starte(string grund)
    {
        try {
            // Verpackt: der Neustart geht ueber die Anwendungskennung des Pakets.
            string aumid = StoreUpdateCheck.EigenesPaket().Item2;
            if (!string.IsNullOrEmpty(aumid)) {
                // A packaged app has to be launched through the shell's AppsFolder with "package
                // id!app id"; starting the executable path directly would bypass the package.
                Process.Start(new ProcessStartInfo($"shell:AppsFolder\\{aumid}!{PaketAnwendungsId}") { UseShellExecute = true });
                DebugLog.Write($"[Neustart] '{grund}': verpackt ueber AUMID {aumid}!{PaketAnwendungsId}");
                return true;
            }
            // Unverpackt: den Prozesspfad direkt neu starten.
            string pfad = Environment.ProcessPath;
            // ProcessPath can be null or empty, for example when the host does not report it; then
            // no restart is attempted and the caller keeps running.
            if (string.IsNullOrEmpty(pfad)) {
                DebugLog.Write($"[Neustart] '{grund}': kein Prozesspfad bekannt.");
                return false;
            }
            // UseShellExecute lets the shell start the new process, so it is not a child of the
            // instance that is about to exit.
            Process.Start(new ProcessStartInfo(pfad) { UseShellExecute = true });
            DebugLog.Write($"[Neustart] '{grund}': unverpackt ueber {pfad}");
            return true;
        } catch (Exception ex) {
            // Any launch error is reported as false, so Anwendung does not shut down.
            DebugLog.Write($"[Neustart] '{grund}' fehlgeschlagen: {ex.Message}");
            return false;
        }
    }
}
