using Avalonia.Threading;
using System;
using System.Collections.Generic;
using DorsaTia.App.Localization;

namespace DorsaTia.App.Services.Garmin;

/// <summary>
/// Zeigt den USB-Hinweis mit dem Geraetemodell und den betroffenen Karten,
/// wenn zu einem Ziel passende Karten noch nicht aufs Geraet uebertragen sind.
/// Der Hinweis schliesst sich nach der Standzeit und bietet die Uebertragung
/// ueber das Export-Fenster an.
/// </summary>
public static class GarminNotification
{
    /// <summary>Wartezeit ohne Aktivitaet bis zum selbsttaetigen Schliessen.</summary>
    public static readonly TimeSpan Standzeit = TimeSpan.FromSeconds(25);

    /// <summary>
    /// Zeigt den Hinweis fuer ein Ziel. missingRegionNames sind die fuer
    /// dieses Ziel passenden, aber noch nicht aufs Geraet uebertragenen
    /// Kartenregionen; preselectRegion ist das Ziel selbst.
    /// </summary>
    public static void Show(string model, IList<string> missingRegionNames, string? preselectRegion)
    {
        // Any failure while building or showing the hint is only traced as a warning, so a missing
        // resource key or a bad format string never reaches the caller.
        try
        {
            Loc loc = Loc.Instance;
            // The owner is null, so the hint is not tied to a window. The transfer action passes
            // the destination on, so the export dialog opens with it preselected.
            Helpers.Hinweisfenster.Zeige(
                null,
                loc["GarminExport_HintTitle"],
                string.Format(loc["GarminExport_HintMessage"], model),
                string.Format(loc["GarminExport_HintDetails"], string.Join(", ", missingRegionNames)),
                new[]
                {
                    // Hauptaktion: Export-Fenster oeffnen, gewaehltes Ziel vorausgewaehlt
                    new Helpers.Hinweisfenster.Aktion(loc["GarminExport_HintTransfer"], true, () =>
                        GarminExportManager.Current.ShowDialog(null, preselectRegion)),
                    // Zweite Aktion: Hinweis unterdruecken
                    new Helpers.Hinweisfenster.Aktion(loc["GarminExport_HintNeverAgain"], false, GarminExportManager.DisableHint)
                },
                Standzeit,
                "USB-icon.png");
        }
        catch (Exception ex)
        {
            // The full exception, including its stack trace, is logged here, unlike the
            // message-only traces in the MTP code.
            System.Diagnostics.Trace.WriteLine($"GarminNotification.Show: {ex}", "Warning");
        }
    }
}
