using System.Threading.Tasks;

namespace DorsaTia.Core.Services;

// === Ordner-Auswahl ==================================================================

public record DetectedDevice(string RootPath, string Label, string GpxFolder, string PoiFolder, string Kind)
{
    /// <summary>Hersteller des Geraets; kann leer bleiben.</summary>
    public string? Manufacturer { get; init; }

    /// <summary>Anzeigename des Geraetemodells; kann leer bleiben.</summary>
    public string? Model { get; init; }

    /// <summary>Seriennummer des Geraets; kann <c>null</c> bleiben.</summary>
    public string? SerialNumber { get; init; }
}

// =======================================================================================
// === Dateisuche im Geraet ==============================================================

public record DeviceFile(string Name, string FullPath, long SizeBytes);

// =============================================================================
// === OS-/Plattform-Abhaengigkeiten ===========================================

/// <summary>
/// Plattformeigene Shell-Aktionen (URL/Datei im Default-Programm oeffnen).
/// </summary>
public interface IPlatformService
{
    /// <summary>
    /// Platform implementations supply these folders and shell actions so the core stays free of OS
    /// calls.
    /// </summary>
    string GetAppDataFolder();
    string GetDocumentsFolder();
    string GetDownloadsFolder();
    void OpenUrl(string url);
    void OpenFile(string path);
    string GetOSDescription();
    /// <summary>
    /// Implementations report the display scale factor; the core only reads the value.
    /// </summary>
    double GetScalingFactor();
    /// <summary>Textdatei oeffnen; standardmaessig ueber <see cref="OpenFile"/>.</summary>
    void OpenTextFile(string path) => OpenFile(path);
}

/// <summary>
/// Liefert den Strassennamen zu Koordinaten.
/// Rueckgabe null wenn nicht aufloesbar.
/// </summary>
public interface IRoadNameResolver
{
    /// <summary>
    /// Null means no road name could be found; callers must handle it rather than expect an empty
    /// string.
    /// </summary>
    Task<string?> GetRoadNameAsync(double latitude, double longitude, string? language = null, System.Threading.CancellationToken ct = default);
}

/// <summary>Fallback wenn keine Implementierung verdrahtet ist (Tests, frueher Start).</summary>
public sealed class NullRoadNameResolver : IRoadNameResolver
{
    /// <summary>
    /// Always completes at once with null and never touches the coordinates, so code depending on
    /// road names works without a real resolver.
    /// </summary>
    public System.Threading.Tasks.Task<string?> GetRoadNameAsync(double latitude, double longitude, string? language = null, System.Threading.CancellationToken ct = default)
        => System.Threading.Tasks.Task.FromResult<string?>(null);
}

// ======================================================================================
// === Einstellungs-Eintrag =============================================================

public readonly record struct SettingEntry(string Name, string Kind, string Value);
