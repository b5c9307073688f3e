/*
 * Supports lets a caller match an implementation to a device before Upload, ListGpxFiles or
 * Download. ListGpxFiles accepts an optional folder override.
 */
namespace CalleLin.Core.Services;

public interface IDeviceFileTransfer
{
    bool Supports(DetectedDevice device);
    void Upload(DetectedDevice device, string localFilePath);
    IReadOnlyList<DeviceFile> ListGpxFiles(DetectedDevice device, string? folderOverride = null);
    void Download(DetectedDevice device, DeviceFile file, string localTargetPath);
}
