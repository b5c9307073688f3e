using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace DorsaTia.App.Services;

/// <summary>
/// Der echte <see cref="IProzessSpaeher"/> über <c>System.Diagnostics.Process</c>.
///
/// <para>Auf macOS macht der Wirt den Prozessnamen zu <c>dotnet</c>; dort findet die
/// Namenssuche keine andere Instanz, und die Erkennung übernimmt der Mutex
/// (<see cref="MutexSperre"/>).</para>
/// </summary>
public sealed class EchterProzessSpaeher : IProzessSpaeher
{
    public ProzessAngabe Eigener()
    {
        using var prozess = Process.GetCurrentProcess();
        return new ProzessAngabe(prozess.Id, prozess.ProcessName);
    }

    public IReadOnlyList<ProzessAngabe> Suche(string prozessName)
    {
        if (string.IsNullOrWhiteSpace(prozessName))
            return Array.Empty<ProzessAngabe>();

        var gefunden = new List<ProzessAngabe>();
        try
        {
            // Each returned Process is disposed in finally, even when reading its properties
            // fails.
            foreach (var prozess in Process.GetProcessesByName(prozessName))
            {
                try
                {
                    gefunden.Add(new ProzessAngabe(prozess.Id, prozess.ProcessName));
                }
                catch
                {
                    // Der Prozess ist schon weg, ehe wir ihn fragen konnten — kein Treffer mehr.
                }
                finally
                {
                    prozess.Dispose();
                }
            }
        }
        catch (Exception ex)
        {
            // Plattform ohne Prozesssuche (eingeschränkte Laufzeit o. Ä.)
            DebugLog.Write($"[Einzelinstanz] Prozesssuche '{prozessName}' fehlgeschlagen: {ex.Message}");
        }
        // A failed search gives a partial or empty list, never an exception.
        return gefunden;
    }

    // Win32-Aufrufe, um das Fenster einer anderen Instanz nach vorn zu holen.
    private const int SW_RESTORE = 9;

    [DllImport("user32.dll")]
    private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(IntPtr hWnd);

    public bool HoleNachVorn(int prozessId)
    {
        // Outside Windows this always returns false, so the caller only skips the log line.
        if (!OperatingSystem.IsWindows())
            return false;
        try
        {
            using var prozess = Process.GetProcessById(prozessId);
            var handle = prozess.MainWindowHandle;
            // A zero handle means there is no main window to restore, for example a hidden one.
            if (handle == IntPtr.Zero)
                return false;
            // SW_RESTORE stellt ein minimiertes Fenster wieder her.
            ShowWindow(handle, SW_RESTORE);
            return SetForegroundWindow(handle);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"[Einzelinstanz] Nach-vorn-Holen von {prozessId} fehlgeschlagen: {ex.Message}");
            return false;
        }
    }

    public string? Produktname(int prozessId)
    {
        try
        {
            using var prozess = Process.GetProcessById(prozessId);
            // Reading MainModule can fail for processes that cannot be inspected; any failure
            // gives null.
            return prozess.MainModule?.FileVersionInfo.ProductName;
        }
        catch
        {
            return null;
        }
    }

    public bool Beende(int prozessId, TimeSpan wartezeit)
    {
        try
        {
            using var prozess = Process.GetProcessById(prozessId);
            if (prozess.HasExited)
                return true;
            prozess.Kill();
            // The wait is passed as whole milliseconds, so 5 s becomes 5000. False means the
            // process still ran after that time.
            return prozess.WaitForExit((int)wartezeit.TotalMilliseconds);
        }
        catch (ArgumentException)
        {
            return true; // der Prozess läuft schon nicht mehr
        }
        catch (Exception ex)
        {
            DebugLog.Write($"[Einzelinstanz] Beenden von {prozessId} fehlgeschlagen: {ex.Message}");
            return false;
        }
    }
}
