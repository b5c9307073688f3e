/*
 * Moves GPX files between the local disk and a mass-storage device using plain file system copies.
 * Upload copies a file into the device's GPX folder, ListGpxFiles collects the .gpx files found
 * below a folder, and Download copies one listed file to a local path.
 */
using System.IO;
using DorsaTia.Core.Helpers;

namespace DorsaTia.Core.Services;

/// <summary>
/// Datei-Transfer für Massenspeicher-Geräte (Garmin, generisches GPX): Senden = Kopieren einer
/// Datei in <see cref="DetectedDevice.GpxFolder"/>; Lesen = Auflisten der
/// dort liegenden <c>*.gpx</c> und Kopieren auf einen lokalen Pfad.
/// </summary>
public sealed class MassStorageFileTransfer : IDeviceFileTransfer
{
    /// <summary>
    /// Matches the Kind values MassStorageDeviceProvider.Probe assigns, so only those devices are
    /// handled here.
    /// </summary>
    public bool Supports(DetectedDevice device) =>
        device.Kind is "Garmin" or "GenericGpx";

    public void Upload(DetectedDevice device, string localFilePath)
    {
        if (!File.Exists(localFilePath))
        {
            throw new FileNotFoundException(CoreLocalization.Tr("Dev_SourceFileNotFound"), localFilePath);
        }

        if (string.IsNullOrEmpty(device.GpxFolder))
        {
            throw new InvalidOperationException(CoreLocalization.Tr("Dev_NoGpxTargetFolder"));
        }

        // Recreates the target folder if it is gone; File.Copy below does not overwrite, so the
        // name first goes through FileHelper.GetUniqueFilename.
        Directory.CreateDirectory(device.GpxFolder);
        var targetPath = FileHelper.GetUniqueFilename(Path.Combine(device.GpxFolder, Path.GetFileName(localFilePath)));
        File.Copy(localFilePath, targetPath);
    }

    public IReadOnlyList<DeviceFile> ListGpxFiles(DetectedDevice device, string? folderOverride = null)
    {
        var folder = string.IsNullOrEmpty(folderOverride) ? device.GpxFolder : folderOverride!;
        if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
        {
            return Array.Empty<DeviceFile>();
        }

        var list = new List<DeviceFile>();
        // An enumeration error stops the listing and returns the files collected so far.
        try
        {
            // Searches all subfolders and compares the extension case-insensitively, so
            // Tracks/DAY1.GPX is listed too.
            foreach (var path in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
            {
                if (!Path.GetExtension(path).Equals(".gpx", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // A file whose length cannot be read is still listed, with size 0.
                long size = 0;
                try
                {
                    size = new FileInfo(path).Length;
                }
                catch
                {
                }

                list.Add(new DeviceFile(Path.GetFileName(path), path, size));
            }
        }
        catch
        {
            // nicht lesbarer Ordner
        }

        return list;
    }

    public void Download(DetectedDevice device, DeviceFile file, string localTargetPath)
    {
        if (!File.Exists(file.FullPath))
        {
            throw new FileNotFoundException(CoreLocalization.Tr("Dev_SourceFileNotFound"), file.FullPath);
        }

        var dir = Path.GetDirectoryName(localTargetPath);
        if (!string.IsNullOrEmpty(dir))
        {
            Directory.CreateDirectory(dir);
        }

        // An existing local file is not replaced; File.Copy throws instead.
        File.Copy(file.FullPath, localTargetPath, overwrite: false);
    }
}
