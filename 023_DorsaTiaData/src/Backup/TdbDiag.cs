using System;
using System.Diagnostics;

namespace DorsaTia.Data.Backup;

/// <summary>
/// Diagnose fuer die Sicherung. Der Aufrufer kann <see cref="Logger"/> auf seine eigene
/// Protokollierung setzen. Unabhaengig davon landet der Text ueber Trace.WriteLine
/// in der Trace-Ausgabe.
/// </summary>
public static class TdbDiag
{
    public static Action<string>? Logger { get; set; }

    public static void Write(string message)
    {
        // Logger failures are swallowed; Trace output is still written afterwards.
        try { Logger?.Invoke(message); }
        catch {/* Diagnose darf den Datenpfad nie abbrechen */ }
        Trace.WriteLine(message);
    }
}
