namespace DorsaTia.Core.Teilen;

using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Die Befehle, mit denen die E-Mail geoeffnet wird, je Plattform in der Reihenfolge,
/// in der sie versucht werden.
/// <para>
/// Windows oeffnet die EML ueber die Shell; macOS versucht zuerst Mail per AppleScript, dann
/// <c>open</c>; Linux versucht zuerst <c>xdg-email</c>, dann <c>xdg-open</c>.
/// </para>
/// </summary>
public static class MailVersandPlan
{
    /// <param name="plattform">Plattform, auf der das Programm laeuft.</param>
    /// <param name="emlPfad">Pfad der EML-Datei.</param>
    /// <param name="betreff">Betreff der E-Mail.</param>
    /// <param name="text">Text der E-Mail.</param>
    /// <param name="anhaenge">Pfade der Anhaenge.</param>
    public static IReadOnlyList<MailVersuch> Erstelle(
        MailPlattform plattform, string emlPfad, string betreff, string text,
        IReadOnlyList<string> anhaenge)
    {
        // An unknown platform gets an empty list, meaning there is nothing to try.
        var v = new List<MailVersuch>();
        switch (plattform)
        {
            case MailPlattform.Windows:
                // On Windows the EML path itself is the program, opened through the shell with its
                // associated mail app.
                v.Add(new MailVersuch(emlPfad, Array.Empty<string>(), true));
                break;
            case MailPlattform.MacOs:
                // The script goes in as one argument after -e, so no shell quoting is involved;
                // only AppleScript escaping matters.
                v.Add(new MailVersuch("osascript", new[] { "-e", AppleScript(betreff, text, anhaenge) }, false));
                // Fallback if the script fails: open hands the EML to the default app, without
                // subject or text of its own.
                v.Add(new MailVersuch("open", new[] { emlPfad }, false));
                break;
            case MailPlattform.Linux:
                // Each value is its own argument, so spaces in subject or body need no quoting.
                var linux = new List<string> { "--subject", betreff, "--body", text };
                // Each attachment needs its own --attach before the path.
                foreach (var a in anhaenge) { linux.Add("--attach"); linux.Add(a); }
                v.Add(new MailVersuch("xdg-email", linux, false));
                v.Add(new MailVersuch("xdg-open", new[] { emlPfad }, false));
                break;
        }
        return v;
    }

    /// <summary>
    /// Das AppleScript, das in Mail eine neue Nachricht mit Betreff, Text und Anhaengen oeffnet.
    /// </summary>
    public static string AppleScript(string betreff, string text, IReadOnlyList<string> anhaenge)
    {
        var sb = new StringBuilder();
        sb.Append("tell application \"Mail\"\n");
        // Every value goes through AppleText; braces are doubled because this is an interpolated
        // C# string.
        sb.Append($"set m to make new outgoing message with properties {{subject:{AppleText(betreff)}, content:{AppleText(text)}, visible:true}}\n");
        sb.Append("tell m\n");
        foreach (var a in anhaenge)
            sb.Append($"make new attachment with properties {{file name:(POSIX file {AppleText(a)})}} at after the last paragraph\n");
        sb.Append("end tell\n");
        // Brings Mail to the front once the draft is built.
        sb.Append("activate\n");
        sb.Append("end tell");
        return sb.ToString();
    }

    /// <summary>Ein AppleScript-Stringliteral: Backslash und Anfuehrungszeichen maskiert, Zeilenenden als LF.</summary>
    public static string AppleText(string s)
        => "\"" + s
            .Replace("\\", "\\\\")
            .Replace("\"", "\\\"")
            .Replace("\r\n", "\n") + "\"";

    /// <summary>Eine <c>mailto:</c>-Adresse mit kodiertem Betreff und Text.</summary>
    public static string MailtoUrl(string betreff, string text)
        => "mailto:?subject=" + Uri.EscapeDataString(betreff) + "&body=" + Uri.EscapeDataString(text);
}

/// <summary>Ein Versuch, die E-Mail zu oeffnen.</summary>
/// <param name="Programm">Programm oder Datei, die gestartet wird.</param>
/// <param name="Argumente">ihre Parameter, in Reihenfolge.</param>
/// <param name="ShellOeffnen">ob ueber die Shell geoeffnet wird.</param>
public sealed record MailVersuch(string Programm, IReadOnlyList<string> Argumente, bool ShellOeffnen);
