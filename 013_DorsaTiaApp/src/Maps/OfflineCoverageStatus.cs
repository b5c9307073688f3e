namespace DorsaTia.App.Maps;

/// <summary>
/// Statuslogik der Offline-Karten: Zustand, Beschriftung und Rahmenfarbe.
/// </summary>
public static class OfflineCoverageStatus
{
    /// <summary>
    /// This frame is used for both Active and InstalledInactive. Downloading gets its own orange
    /// even for an installed map, because Resolve checks downloading first: (true, true, true)
    /// gives Downloading.
    /// </summary>
    public const string InstalledColorHex = "#E23A2E";
    /// <summary>
    /// This grey is also the frame for any value outside the four states. StatusLocKey likewise
    /// falls back to the download key, and IsActionable is false for Active and Downloading.
    /// </summary>
    public const string NotInstalledColorHex = "#5A5A5A";

    /// <summary>Das Orange für laufende Downloads.</summary>
    public const string DownloadingColorHex = "#E8820A";

    /// <summary>Ein laufender Download geht allem anderen vor.</summary>
    public static CoverageStatus Resolve(bool installed, bool active, bool downloading) =>
        downloading ? CoverageStatus.Downloading : Resolve(installed, active);

    /// <summary>Der Zustand einer Karte aus Installation und Aktivierung.</summary>
    public static CoverageStatus Resolve(bool installed, bool active) =>
        !installed ? CoverageStatus.NotInstalled : active ? CoverageStatus.Active : CoverageStatus.InstalledInactive;

    /// <summary>Der Lokalisierungsschlüssel des Zustands.</summary>
    public static string StatusLocKey(CoverageStatus status) => status switch
    {
        CoverageStatus.Active => "OfflineMaps_Active",
        CoverageStatus.InstalledInactive => "OfflineMaps_Activate",
        CoverageStatus.Downloading => "OfflineMaps_Downloading",
        _ => "OfflineMaps_Download",
    };

    /// <summary>Die Rahmenfarbe des Zustands.</summary>
    public static string FrameColorHex(CoverageStatus status) =>
        status == CoverageStatus.Downloading ? DownloadingColorHex :
        IsInstalledFrame(status) ? InstalledColorHex : NotInstalledColorHex;

    /// <summary>Ob der Rahmen als installiert gezeichnet wird.</summary>
    public static bool IsInstalledFrame(CoverageStatus status) => status is CoverageStatus.InstalledInactive or CoverageStatus.Active;

    /// <summary>Ob der Nutzer mit dieser Karte etwas tun kann (herunterladen oder aktivieren).</summary>
    public static bool IsActionable(CoverageStatus status) => status is CoverageStatus.NotInstalled or CoverageStatus.InstalledInactive;

    /// <summary>Die Beschriftung aus Name und lokalisiertem Zustand.</summary>
    public static string BuildLabel(string name, CoverageStatus status, Func<string, string> loc) =>
        $"{name} – {loc(StatusLocKey(status))}";
}
