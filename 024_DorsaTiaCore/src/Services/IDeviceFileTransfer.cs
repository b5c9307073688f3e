/*
 * Supports tests whether an implementation handles a given DetectedDevice; the other members take
 * that device plus file paths, and folderOverride defaults to null.
 */
using DorsaTia.Core.Models;
using System.Collections.Generic;

namespace DorsaTia.Core.Services
{
    /// <summary>
    /// Dateiübertragung zwischen Produkt und angeschlossenem Navigationsgerät.
    /// </summary>
    public interface IDeviceFileTransfer
    {
        bool Supports(DetectedDevice device);

        void Upload(DetectedDevice device, string localFilePath);
        IReadOnlyList<DeviceFile> ListGpxFiles(DetectedDevice device, string folderOverride = null);
        void Download(DetectedDevice device, DeviceFile file, string localTargetPath);
    }
}
