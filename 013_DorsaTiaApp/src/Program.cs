using System;
using System.IO;
using System.Linq;
using Avalonia;

namespace DorsaTia.App;

/// <summary>
/// Einstieg des Programms: liest die Befehlszeile und startet Avalonia mit dem klassischen
/// Desktop-Lebenszyklus.
/// </summary>
public static class Program
{
    /// <summary>
    /// Sprache aus der Befehlszeile (--lang de / --lang=de); null, wenn keine angegeben ist.
    /// App.OnFrameworkInitializationCompleted zieht sie der gespeicherten Einstellung vor.
    /// </summary>
    public static string? LanguageOverride { get; private set; }

    /// <summary>
    /// Beim Start übergebene Dateien (z. B. Doppelklick auf eine GPX-Datei); MainWindow lädt sie,
    /// sobald das Fenster geöffnet ist.
    /// </summary>
    public static string[] StartupFiles { get; private set; } = Array.Empty<string>();

    [STAThread]
    public static void Main(string[] args)
    {
        ReadCommandLine(args);
        BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
    }

    /// <summary>Auch vom Designer und von Headless-Tests verwendet.</summary>
    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace();

    private static void ReadCommandLine(string[] args)
    {
        var files = new System.Collections.Generic.List<string>();
        for (var i = 0; i < args.Length; i++)
        {
            var arg = args[i];
            if (arg.StartsWith("--lang=", StringComparison.OrdinalIgnoreCase))
            {
                LanguageOverride = arg.Substring("--lang=".Length);
            }
            else if (string.Equals(arg, "--lang", StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
            {
                LanguageOverride = args[++i];
            }
            else if (File.Exists(arg))
            {
                files.Add(Path.GetFullPath(arg));
            }
        }
        if (string.IsNullOrWhiteSpace(LanguageOverride)) LanguageOverride = null;
        StartupFiles = files.ToArray();
    }
}
