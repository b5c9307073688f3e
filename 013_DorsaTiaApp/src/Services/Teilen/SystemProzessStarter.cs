using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using DorsaTia.Core.Teilen;

namespace DorsaTia.App.Services.Teilen;

/// <summary>Startet einen Mail-Versuch: die Argumente gehen einzeln ueber <see cref="ProcessStartInfo.ArgumentList"/>,
/// ohne Aufbau einer Befehlszeile.</summary>
public sealed class SystemProzessStarter : IProzessStarter
{
    [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
    private static extern int AssocQueryString(int flags, int str, string pszAssoc, string? pszExtra, StringBuilder pszOut, ref uint pcchOut);

    /// <summary>
    /// Returns false so the caller can move on to the next attempt; exceptions are logged and also
    /// become false.
    /// </summary>
    public bool Starte(MailVersuch versuch)
    {
        try
        {
            if (versuch.ShellOeffnen)
            {
                // Ohne Zuordnung fuer die Endung oeffnet Windows nur die Frage "Wie möchten Sie diese Datei öffnen?" statt des
                // Mail-Entwurfs. Der Shell-Schritt entfaellt dann, der Lauf faellt auf den naechsten Versuch zurueck.
                if (OperatingSystem.IsWindows() && File.Exists(versuch.Programm) && !HatDateizuordnung(Path.GetExtension(versuch.Programm)))
                {
                    DebugLog.Write($"[Teilen] Keine Zuordnung fuer {Path.GetExtension(versuch.Programm)} — Ausweg mailto:.");
                    return false;
                }
                // Shell open only hands the file to its associated program; no exit code is
                // awaited.
                Process.Start(new ProcessStartInfo(versuch.Programm) { UseShellExecute = true });
                return true;
            }

            var startInfo = new ProcessStartInfo(versuch.Programm) { UseShellExecute = false };
            foreach (var argument in versuch.Argumente) startInfo.ArgumentList.Add(argument);
            using var prozess = Process.Start(startInfo);
            if (prozess is null) return false;
            // A process still running after 15 seconds is taken as an open mail client and counts
            // as success.
            if (!prozess.WaitForExit(15000)) return true;          // geoeffnet, die App blockiert nicht
            return prozess.ExitCode == 0;                          // sonst: Aussteiger -> naechster Versuch
        }
        catch (Exception ex)
        {
            DebugLog.Write($"[Teilen] {versuch.Programm} nicht gestartet: {ex.Message}");
            return false;
        }
    }

    /// <summary><c>shlwapi.AssocQueryString</c> mit dem Verb <c>open</c>.</summary>
    internal static bool HatDateizuordnung(string endung)
    {
        // Where the check is impossible it reports an association, so the shell attempt still
        // proceeds.
        if (!OperatingSystem.IsWindows() || string.IsNullOrEmpty(endung)) return true;   // ohne Pruefmoeglichkeit: wie bisher
        try
        {
            // The buffer length is passed by reference; the call may write the needed size back
            // into it.
            var laenge = 1024u;
            var puffer = new StringBuilder((int)laenge);
            const int ASSOCF_NONE = 0;
            const int ASSOCSTR_EXECUTABLE = 2;
            var ergebnis = AssocQueryString(ASSOCF_NONE, ASSOCSTR_EXECUTABLE, endung, "open", puffer, ref laenge);
            var befehl = puffer.ToString();
            // OpenWith.exe ist nur die Auswahlfrage, keine Zuordnung.
            return ergebnis == 0 && befehl.Length > 0 && !befehl.EndsWith("OpenWith.exe", StringComparison.OrdinalIgnoreCase);
        }
        catch { return true; }                                               // Fehler nicht als fehlende Zuordnung werten
    }
}
