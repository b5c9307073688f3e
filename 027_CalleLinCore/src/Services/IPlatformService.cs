/*
 * Platform hooks for standard folder paths, opening a URL or file, the OS description and the
 * display scaling factor.
 */
namespace CalleLin.Core.Services;

public interface IPlatformService
{
    string GetAppDataFolder();
    string GetDocumentsFolder();
    string GetDownloadsFolder();
    void OpenUrl(string url);
    void OpenFile(string path);
    string GetOSDescription();
    double GetScalingFactor();
}
