namespace DorsaTia.App.Services;

/// <summary>
/// The two user folders the offline-region scan needs, split out as testable
/// values: Documents and AppData. Case handling is separate because
/// Windows and macOS paths compare case-insensitively while Linux paths do
/// not.
/// </summary>
public sealed record OfflinePlatformFolders(
    string Documents,
    string AppData,
    bool CaseInsensitivePaths)
{
    /// <summary>
    /// Folders of the host this code runs on, with fallbacks below the home folder.
    /// </summary>
    public static OfflinePlatformFolders Current()
    {
        var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        // Falls back to HOME, then to the temp folder, so that home is never empty.
        if (string.IsNullOrEmpty(home))
            home = Environment.GetEnvironmentVariable("HOME") ?? Path.GetTempPath();

        var documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        if (string.IsNullOrEmpty(documents))
            documents = Path.Combine(home, "Documents");

        var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        if (string.IsNullOrEmpty(appData))
            appData = Path.Combine(home, ".config");

        // Every platform except Linux is treated as case-insensitive.
        return new OfflinePlatformFolders(documents, appData, !OperatingSystem.IsLinux());
    }

    /// <summary>
    /// Folder layout of another host, rooted at a home folder: Windows keeps
    /// AppData under AppData\Roaming, macOS already has it as ~/.config,
    /// Linux paths are case-sensitive.
    /// </summary>
    public static OfflinePlatformFolders For(OfflinePlatform platform, string home) => platform switch
    {
        OfflinePlatform.Windows => new OfflinePlatformFolders(
            Path.Combine(home, "Documents"),
            Path.Combine(home, "AppData", "Roaming"),
            CaseInsensitivePaths: true),
        OfflinePlatform.MacOS => new OfflinePlatformFolders(
            Path.Combine(home, "Documents"),
            Path.Combine(home, ".config"),
            CaseInsensitivePaths: true),
        _ => new OfflinePlatformFolders(
            Path.Combine(home, "Documents"),
            Path.Combine(home, ".config"),
            CaseInsensitivePaths: false)
    };
}
