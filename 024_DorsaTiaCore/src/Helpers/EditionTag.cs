using System.Runtime.InteropServices;

namespace DorsaTia.Core.Helpers;

/// <summary>Die Kennung der Ausgabe: Programmversion zusammen mit Betriebssystem und
/// Prozessorarchitektur.</summary>
public static class EditionTag
{
    public const string Praefix = "TD";

    /// <summary>Kennung aus Betriebssystem (A = Windows, M = macOS, L = Linux, ? = sonst) und
    /// Prozessorarchitektur des laufenden Prozesses.</summary>
    public static string Kennung => Bilde(
        OperatingSystem.IsWindows() ? 'A'
        : OperatingSystem.IsMacOS() ? 'M'
        : OperatingSystem.IsLinux() ? 'L'
        : '?',
        RuntimeInformation.ProcessArchitecture);

    /// <summary>Version mit Kennung, z. B. "TD-8.2.2-AI".</summary>
    public static string TdVersion(Version version) => TdVersion(version, Kennung);

    /// <summary>
    /// A null version gives "0.0.0". Build is -1 when the Version was created without one, so it is
    /// clamped to 0; the revision is never shown.
    /// </summary>
    public static string TdVersion(Version version, string kennung)
    {
        var v = version == null ? "0.0.0" : $"{version.Major}.{version.Minor}.{Math.Max(0, version.Build)}";
        return $"{Praefix}-{v}-{kennung}";
    }

    /// <summary>Haengt an die Betriebssystemkennung 'I' fuer x64, 'A' fuer Arm64 und sonst 'X'.</summary>
    public static string Bilde(char familie, Architecture prozessor) => $"{familie}{
        prozessor switch
        {
            Architecture.X64 => 'I',
            Architecture.Arm64 => 'A',
            _ => 'X',
        }}";
}
