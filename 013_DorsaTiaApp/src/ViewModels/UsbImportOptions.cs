// The USB import period is the import period of the core (value = day count, 0 = all).
global using UsbImportPeriod = DorsaTia.Core.Models.ImportPeriodEnum;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Was der USB-Import übernimmt, die Daten des USB-Empfängers.
/// Ein USB-Stick hält Tracks, Routen und Points of
/// Interest, stets vollständig; aus dem Signalton fällt
/// die Automatik, der Assistent fragt: was er übernimmt, und ob
/// jeder Eintrag den Anhang der Datei trägt (Zeitraum).
/// </summary>
/// <param name="ImportTracks">Vorhandene Tracks übernehmen.</param>
/// <param name="ImportRoutes">Vorhandene Routen übernehmen.</param>
/// <param name="ImportPois">Vorhandene Points of Interest übernehmen.</param>
/// <param name="Period">Der Zeitraum des Imports: jeder Eintrag trägt den Anhang der Datei.</param>
public readonly record struct UsbImportOptions(
    bool ImportTracks,
    bool ImportRoutes,
    bool ImportPois,
    UsbImportPeriod Period)
{
    /// <summary>Ist nichts ausgewählt, bricht der Import ab.</summary>
    public bool IsEmpty => !this.ImportTracks && !this.ImportRoutes && !this.ImportPois;
}
