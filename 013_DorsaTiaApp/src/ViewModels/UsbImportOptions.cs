// The USB import period is the import period of the core (value = day count, 0 = all).
global using UsbImportPeriod = DorsaTia.Core.Models.ImportPeriodEnum;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Was der USB-Import übernimmt, die Daten des USB-Empfängers (§ 615.3700,
/// § 53.10.3860, § 69.3600). Ein USB-Stick hält Tracks, Routen und Points of
/// Interest, stets vollständig (§ 53.10.3862, § 69.3660); aus dem Signalton fällt
/// die Automatik, der Assistent fragt (§ 69.3433): was er übernimmt, und ob
/// jeder Eintrag den Anhang der Datei trägt (Zeitraum).
/// </summary>
/// <param name="ImportTracks">Vorhandene Tracks übernehmen (§ 615.3701, § 69.3360).</param>
/// <param name="ImportRoutes">Vorhandene Routen übernehmen (§ 615.3702, § 61.5.5162, § 69.3361).</param>
/// <param name="ImportPois">Vorhandene Points of Interest übernehmen (§ 615.3703, § 53.10.3863, § 61.5.5161, § 69.3362).</param>
/// <param name="Period">Der Zeitraum des Imports (§ 615.3812, § 69.3490): jeder Eintrag trägt den Anhang der Datei.</param>
public readonly record struct UsbImportOptions(
    bool ImportTracks,
    bool ImportRoutes,
    bool ImportPois,
    UsbImportPeriod Period)
{
    /// <summary>Ist nichts ausgewählt, bricht der Import ab (§ 615.3810).</summary>
    public bool IsEmpty => !this.ImportTracks && !this.ImportRoutes && !this.ImportPois;
}
