namespace DorsaTia.Elevation;

/// <summary>
/// Paths are recomputed on each access, so a file downloaded while running is picked up without
/// restart.
/// </summary>
public static class ElevationDataConfiguration
{
    public static string LocalFolderName => "ElevationData";
    public static string LocalFileName => "ETOPO1_Ice_g_geotiff.tif";

    // Pre-signed SAS-Download-URL für den Cloud-Host (kein x-ms-date).
    // Zugriff: Read only, https-only, gültig bis 2050-02-02.
    public static string DownloadURL { get; } =
        "https://elevation-data.example/etopo/"
        + LocalFileName
        + "?sv=2025-07-05&spr=https&st=2026-02-01T12%3A38%3A46Z"
        + "&se=2050-02-02T12%3A38%3A00Z&sr=f&sp=r"
        + "&sig=<SAS_SIGNATURE>";

    // Fallback auf UserProfile bzw. $HOME, wenn MyDocuments leer ist.
    private static string Documents
    {
        // On platforms where MyDocuments resolves to an empty string, the path falls back to
        // UserProfile, then HOME, then a relative "Documents".
        get
        {
            var docs = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            if (!String.IsNullOrEmpty(docs)) return docs;
            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            // If HOME is unset too, the result is the relative "Documents", resolved against the
            // current working directory.
            var effectiveHome = !String.IsNullOrEmpty(home) ? home : Environment.GetEnvironmentVariable("HOME") ?? "";
            return Path.Combine(effectiveHome, "Documents");
        }
    }

    public static string ElevationDataFolder => Path.Combine(Documents, "Dorsatia", LocalFolderName);
    public static string ElevationDataFilePath => Path.Combine(ElevationDataFolder, LocalFileName);

    // Location of the elevation data in the legacy "CalleLin" folder.
    public static string LegacyElevationDataFilePath =>
        Path.Combine(Documents, "CalleLin", LocalFolderName, LocalFileName);

    /// <summary>
    /// Only existence is checked; a truncated or unreadable file still counts as valid and fails
    /// later in the reader.
    /// </summary>
    public static bool IsElevationDataValid
    {
        get
        {
            // Fehler beim Dateizugriff gelten als "keine lokalen Daten".
            try { return File.Exists(ElevationDataFilePath); }
            catch { return false; }
        }
    }
}
