/*
 * Copies GPX files to and from an MTP device on Windows and lists the GPX files it holds. Each
 * operation looks the device up again by matching a MediaDevices DeviceId against the RootPath of
 * the DetectedDevice. It then connects, does its work and disconnects in a finally block, so no
 * connection survives between calls. Upload and Download throw when the platform is not Windows or
 * the device is gone, while ListGpxFiles returns an empty list in those cases. Supports tells
 * callers whether this transfer applies to a device at all.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MediaDevices;
using DorsaTia.Core;
using DorsaTia.Core.Services;

namespace DorsaTia.App.Platform
{
    /// <summary>
    /// IDeviceFileTransfer für MTP-Geräte (nur unter Windows). Nutzt MediaDevices; für jeden
    /// Vorgang wird das Gerät kurz verbunden und danach wieder getrennt.
    /// </summary>
    public sealed class MtpFileTransfer : IDeviceFileTransfer
    {
        /// <summary>
        /// A device qualifies only when its Kind equals "Mtp" exactly (ordinal, case-sensitive) and
        /// the process runs on Windows, which the MediaDevices calls below need.
        /// </summary>
        public bool Supports(DetectedDevice device) =>
            device.Kind == "Mtp" && OperatingSystem.IsWindows();

        /// <summary>
        /// All preconditions are checked before any device is touched: Windows, an existing local
        /// file and a non-empty GpxFolder.
        /// </summary>
        public void Upload(DetectedDevice device, string localFilePath)
        {
            if (!OperatingSystem.IsWindows())
                throw new PlatformNotSupportedException(CoreLocalization.TrOr("Suite_MtpWindowsOnly", "MTP-Upload ist nur unter Windows verfügbar."));
            if (!File.Exists(localFilePath))
                throw new FileNotFoundException(CoreLocalization.TrOr("Suite_SourceFileMissing", "Quelldatei nicht gefunden."), localFilePath);
            if (string.IsNullOrEmpty(device.GpxFolder))
                throw new InvalidOperationException(CoreLocalization.TrOr("Suite_DeviceNoGpxFolder", "Gerät hat keinen GPX-Zielordner."));

            // Devices are enumerated fresh on every call, so a device unplugged since detection
            // has no match and the call fails with the "disconnected" message.
            var mtpDevice = MediaDevice.GetDevices().FirstOrDefault(d => d.DeviceId == device.RootPath)
                ?? throw new InvalidOperationException(CoreLocalization.TrOr("Suite_DeviceDisconnected", "Gerät nicht mehr verbunden."));

            mtpDevice.Connect();
            try
            {
                // A missing target folder is created, so the first upload to a device still lands
                // in GpxFolder.
                if (!mtpDevice.DirectoryExists(device.GpxFolder))
                    mtpDevice.CreateDirectory(device.GpxFolder);
                string targetPath = Path.Combine(device.GpxFolder, Path.GetFileName(localFilePath));
                // Existing files are not replaced while a free name exists: if "track.gpx" is
                // taken, the loop tries "track(1).gpx", "track(2).gpx" and so on, up to 999, and
                // takes the first free one; if all are taken, targetPath keeps the original name.
                if (mtpDevice.FileExists(targetPath))
                {
                    string baseName = Path.GetFileNameWithoutExtension(localFilePath);
                    string ext = Path.GetExtension(localFilePath);
                    for (int i = 1; i < 1000; i++)
                    {
                        string candidate = Path.Combine(device.GpxFolder, $"{baseName}({i}){ext}");
                        if (!mtpDevice.FileExists(candidate))
                        {
                            targetPath = candidate;
                            break;
                        }
                    }
                }
                // The local file is opened only after the target name is settled, and it is
                // disposed when the try block ends, before the finally disconnects.
                using var src = File.OpenRead(localFilePath);
                mtpDevice.UploadFile(src, targetPath);
            }
            finally
            {
                // Errors from Disconnect are swallowed so they cannot replace an exception thrown
                // during the upload.
                try { mtpDevice.Disconnect(); } catch { /* Verbindung evtl. bereits von außen getrennt */ }
            }
        }

        /// <summary>
        /// A non-empty folderOverride replaces the device's GpxFolder as the search root; with no
        /// root, or on another platform, the result is empty.
        /// </summary>
        public IReadOnlyList<DeviceFile> ListGpxFiles(DetectedDevice device, string folderOverride = null)
        {
            if (!OperatingSystem.IsWindows()) return Array.Empty<DeviceFile>();
            string root = string.IsNullOrEmpty(folderOverride) ? device.GpxFolder : folderOverride;
            if (string.IsNullOrEmpty(root)) return Array.Empty<DeviceFile>();
            var src = new List<DeviceFile>();
            var mtpDevice = MediaDevice.GetDevices().FirstOrDefault(d => d.DeviceId == device.RootPath);
            // A device that is no longer present gives an empty list here rather than an
            // exception.
            if (mtpDevice == null) return src;
            mtpDevice.Connect();
            try
            {
                if (!mtpDevice.DirectoryExists(root)) return src;
                IEnumerable<string> found;
                // The recursive "*.gpx" search is tried first; if it throws, GetFiles on the root
                // folder alone is used, and if that throws too, nothing is listed.
                try { found = mtpDevice.EnumerateFiles(root, "*.gpx", SearchOption.AllDirectories); }
                catch
                {
                    try { found = mtpDevice.GetFiles(root); }
                    catch { found = Array.Empty<string>(); }
                }
                foreach (var fullPath in found)
                {
                    // The extension is checked again because the GetFiles fallback returns every
                    // file; case is ignored, so "TRACK.GPX" is kept.
                    if (!Path.GetExtension(fullPath).Equals(".gpx", StringComparison.OrdinalIgnoreCase)) continue;
                    long size = 0;
                    // A failing size query leaves the size at 0 instead of dropping the file.
                    try { var info = mtpDevice.GetFileInfo(fullPath); size = (long)info.Length; }
                    catch { /* Größe ist nur eine Zusatzinformation */ }
                    // A trailing backslash is removed before taking the name; if no name remains,
                    // the full path is used as the name.
                    string name = Path.GetFileName(fullPath.TrimEnd('\\'));
                    if (string.IsNullOrEmpty(name)) name = fullPath;
                    src.Add(new DeviceFile(name, fullPath, size));
                    // Collection stops at 1000 entries, so no more than 1000 files are ever
                    // returned.
                    if (src.Count >= 1000) break;
                }
            }
            finally
            {
                try { mtpDevice.Disconnect(); } catch { /* Verbindung evtl. bereits extern getrennt */ }
            }
            return src;
        }

        public void Download(DetectedDevice device, DeviceFile file, string localTargetPath)
        {
            if (!OperatingSystem.IsWindows())
                throw new PlatformNotSupportedException(CoreLocalization.TrOr("Suite_MtpWindowsOnly", "MTP-Download ist nur unter Windows verfügbar."));
            // The local folder is created before the device is looked up.
            string? targetFolder = Path.GetDirectoryName(localTargetPath);
            if (!string.IsNullOrEmpty(targetFolder)) Directory.CreateDirectory(targetFolder);
            var mtpDevice = MediaDevice.GetDevices().FirstOrDefault(d => d.DeviceId == device.RootPath)
                ?? throw new InvalidOperationException(CoreLocalization.TrOr("Suite_DeviceDisconnected", "Gerät nicht mehr verbunden."));
            mtpDevice.Connect();
            try
            {
                // FileMode.CreateNew throws if localTargetPath already exists, so an existing
                // local file is never overwritten; the finally still disconnects.
                using var dest = new FileStream(localTargetPath, FileMode.CreateNew, FileAccess.Write);
                mtpDevice.DownloadFile(file.FullPath, dest);
            }
            finally
            {
                try { mtpDevice.Disconnect(); } catch { /* Verbindung evtl. bereits von außen getrennt */ }
            }
        }
    }
}
