using DorsaTia.Core.Teilen;

namespace DorsaTia.App.Services.Teilen;

/// <summary>Plattformerkennung und Uebergabe des Mail-Entwurfs: die Versuche des Plans werden der Reihe nach gestartet,
/// bis einer gelingt.</summary>
public static class MailVersand
{
    /// <summary>
    /// Every platform that is neither Windows nor macOS is treated as Linux.
    /// </summary>
    public static MailPlattform AktuellePlattform => OperatingSystem.IsWindows() ? MailPlattform.Windows
        : OperatingSystem.IsMacOS() ? MailPlattform.MacOs : MailPlattform.Linux;

    public static bool Uebergib(MailPlattform plattform, string emlPfad, string betreff, string text,
        IReadOnlyList<string> anhaenge, IProzessStarter starter)
        => MailVersandPlan.Erstelle(plattform, emlPfad, betreff, text, anhaenge).Any(starter.Starte);
}
