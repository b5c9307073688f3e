/*
 * Finds GPS devices mounted as mass storage by classifying candidate root folders by their layout.
 * DetectConnectedDevices takes roots from an injectable provider (by default removable drives on
 * Windows and mount folders on Linux and macOS), passes each one with the label provider to Probe,
 * and keeps every non-null result. Probe checks for a Garmin folder first and a root-level GPX
 * folder second. Probe and DefaultRootPaths are static, so a single path can be checked without an
 * instance.
 */
using System.IO;
using System.Runtime.InteropServices;
using DorsaTia.Core.Helpers;

namespace DorsaTia.Core.Services;

/// <summary>
/// Erkennung von GPS-Geräten, die als Massenspeicher (USB) eingebunden sind – Garmin
/// (Wurzel mit <c>Garmin</c>-Ordner) und generische GPX-Geräte
/// (ein <c>GPX</c>-Ordner direkt in der Wurzel).
/// </summary>
public class MassStorageDeviceProvider : IDeviceDetectionService
{
    /// <summary>
    /// Invoked afresh on every DetectConnectedDevices call, so volumes mounted between calls are
    /// picked up.
    /// </summary>
    private readonly Func<IEnumerable<string>> _rootProvider;
    private readonly Func<string, string> _labelProvider;

    /// <param name="rootProvider">Liefert die zu prüfenden Wurzel-/Mount-Pfade.</param>
    /// <param name="labelProvider">Liefert ein Anzeigelabel für einen Pfad (Volume-Label o. Ä.).</param>
    public MassStorageDeviceProvider(
        Func<IEnumerable<string>>? rootProvider = null,
        Func<string, string>? labelProvider = null)
    {
        _rootProvider = rootProvider ?? DefaultRoots;
        _labelProvider = labelProvider ?? DefaultLabel;
    }

    public IReadOnlyList<DetectedDevice> DetectConnectedDevices()
    {
        var list = new List<DetectedDevice>();
        foreach (var root in _rootProvider())
        {
            try
            {
                var device = Probe(root, _labelProvider);
                if (device != null)
                {
                    list.Add(device);
                }
            }
            catch
            {
                // eine defekte/ nicht lesbare Wurzel soll die übrige Erkennung nicht stören
            }
        }

        return list;
    }

    /// <summary>
    /// Prüft einen einzelnen Pfad auf ein unterstütztes Gerät.
    /// </summary>
    public static DetectedDevice? Probe(string root, Func<string, string>? labelProvider = null)
    {
        // Null, empty or missing paths return null before the label provider runs, so it is only
        // asked about existing directories.
        if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
        {
            return null;
        }

        labelProvider ??= DefaultLabel;
        var label = labelProvider(root);

        // Garmin: Wurzel enthält einen "Garmin"-Ordner.
        var garminDir = Path.Combine(root, "Garmin");
        // Garmin is checked first: a root holding both Garmin and GPX folders, e.g. E:\Garmin and
        // E:\GPX, is reported as Garmin.
        if (Directory.Exists(garminDir))
        {
            var gpx = Path.Combine(garminDir, "GPX");
            var poi = Path.Combine(garminDir, "POI");
            // Missing subfolders degrade instead of failing: without Garmin\GPX the Garmin folder
            // itself becomes the GPX target, without Garmin\POI the POI folder is null, and an
            // empty label becomes "Garmin".
            return new DetectedDevice(
                root,
                string.IsNullOrEmpty(label) ? "Garmin" : label,
                Directory.Exists(gpx) ? gpx : garminDir,
                Directory.Exists(poi) ? poi : null,
                "Garmin");
        }

        // Generisches GPX-Gerät: Wurzel enthält einen "GPX"-Ordner.
        var genericGpx = Path.Combine(root, "GPX");
        if (Directory.Exists(genericGpx))
        {
            return new DetectedDevice(root, label, genericGpx, null, "GenericGpx");
        }

        return null;
    }

    /// <summary>
    /// Standard-Wurzelpfade: Windows → herausnehmbare Laufwerke; Linux → <c>/media/&lt;user&gt;/&lt;disk&gt;</c>,
    /// <c>/run/media/&lt;user&gt;/&lt;disk&gt;</c> und <c>/mnt/&lt;disk&gt;</c>; macOS → <c>/Volumes/&lt;disk&gt;</c>.
    /// </summary>
    public static IEnumerable<string> DefaultRootPaths() => DefaultRoots();

    /// <summary>
    /// Written as an iterator, so drives and mount folders are read only while the caller
    /// enumerates the result.
    /// </summary>
    private static IEnumerable<string> DefaultRoots()
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            foreach (var drive in SafeGetDrives())
            {
                // Only removable drives count, and a drive with no medium reports IsReady false
                // and is skipped.
                if (drive.DriveType == DriveType.Removable && drive.IsReady)
                {
                    yield return drive.RootDirectory.FullName;
                }
            }

            yield break;
        }

        // Unix-artig (Linux/macOS): Mount-Eltern ermitteln und deren Unterordner bzw. Kindordner zurückgeben.
        string[] parents = RuntimeInformation.IsOSPlatform(OSPlatform.OSX)
            ? new[] { "/Volumes" }
            : new[] { "/media", "/run/media", "/mnt" };

        foreach (var parent in parents)
        {
            if (!Directory.Exists(parent))
            {
                continue;
            }

            IEnumerable<string> subdirs;
            // A parent that cannot be listed is skipped instead of ending the whole sequence.
            try
            {
                subdirs = Directory.EnumerateDirectories(parent);
            }
            catch
            {
                continue;
            }

            foreach (var sub in subdirs)
            {
                // /media/<user>/<disk> → eine weitere Ebene tiefer gehen
                if (parent is "/media" or "/run/media")
                {
                    IEnumerable<string> deeper;
                    try
                    {
                        // Under /media and /run/media the first level is treated as a user folder,
                        // so /media/user/STICK is yielded but /media/user itself never is; an
                        // unlistable user folder is skipped.
                        deeper = Directory.EnumerateDirectories(sub);
                    }
                    catch
                    {
                        continue;
                    }

                    foreach (var d in deeper)
                    {
                        yield return d;
                    }
                }
                else
                {
                    yield return sub;
                }
            }
        }
    }

    /// <summary>
    /// A failure while listing drives gives an empty array, so the Windows branch then yields no
    /// roots instead of throwing.
    /// </summary>
    private static DriveInfo[] SafeGetDrives()
    {
        try
        {
            return DriveInfo.GetDrives();
        }
        catch
        {
            return Array.Empty<DriveInfo>();
        }
    }

    private static string DefaultLabel(string root)
    {
        try
        {
            // The volume label is only queried on Windows; an unready drive, a blank label or an
            // exception falls through to the directory name.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                var drive = new DriveInfo(root);
                if (drive.IsReady && !string.IsNullOrWhiteSpace(drive.VolumeLabel))
                {
                    return drive.VolumeLabel;
                }
            }
        }
        catch
        {
        }

        var name = new DirectoryInfo(root).Name;
        // Elsewhere the last path segment is the label, e.g. /run/media/user/GARMIN gives GARMIN;
        // an empty name falls back to the full root.
        return string.IsNullOrEmpty(name) ? root : name;
    }
}
