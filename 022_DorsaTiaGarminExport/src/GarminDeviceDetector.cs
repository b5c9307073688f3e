using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DorsaTia.GarminExport;

/// <summary>
/// Erkennt Garmin-Geraete, die als Datentraeger eingehaengt sind: jede Wurzel mit einem Ordner
/// Garmin. Die Modellangabe kommt aus Garmin\GarminDevice.xml.
/// </summary>
public static class GarminDeviceDetector
{
    /// <summary>Eingehaengte Datentraeger mit einem Ordner Garmin.</summary>
    public static IReadOnlyList<string> CandidateRoots()
    {
        var roots = new List<string>();
        foreach (var root in MountedRoots())
        {
            try
            {
                if (new FolderGarminStorage(root, root, false).GarminFolder() != null) roots.Add(root);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                // unreadable volume - not a candidate
            }
        }
        return roots;
    }

    /// <summary>
    /// Ein Geraet je Wurzel. Eine Wurzel ohne GarminDevice.xml gilt als Speicherkarte; der
    /// Geraetename ist das Modell, ersatzweise der Name des Datentraegers.
    /// </summary>
    public static IReadOnlyList<GarminDevice> Detect()
    {
        var devices = new List<GarminDevice>();
        foreach (var root in CandidateRoots())
        {
            var probe = new FolderGarminStorage(root, root, false);
            var folder = probe.GarminFolder();
            var xml = folder == null ? null : Path.Combine(folder, "GarminDevice.xml");
            var info = xml != null && File.Exists(xml) ? GarminDeviceInfo.TryParse(xml) : null;
            var label = VolumeName(root);
            var name = string.IsNullOrEmpty(info?.Model) ? label : info!.Model;
            var storage = new FolderGarminStorage(root, root, info == null, name);
            devices.Add(new GarminDevice(name, new IGarminStorage[] { storage }, info, GarminConnectionKind.Folder));
        }
        return devices;
    }

    /// <summary>
    /// Removable drives on Windows; the folders below /Volumes on macOS and below
    /// /media/$USER and /run/media/$USER on Linux.
    /// </summary>
    internal static IEnumerable<string> MountedRoots()
    {
        if (OperatingSystem.IsWindows())
        {
            return DriveInfo.GetDrives()
                .Where(d => d.DriveType == DriveType.Removable && d.IsReady)
                .Select(d => d.RootDirectory.FullName)
                .ToList();
        }
        var parents = OperatingSystem.IsMacOS()
            ? new[] { "/Volumes" }
            : new[] { Path.Combine("/media", Environment.UserName), Path.Combine("/run/media", Environment.UserName) };
        var roots = new List<string>();
        foreach (var parent in parents.Where(Directory.Exists))
        {
            try { roots.AddRange(Directory.GetDirectories(parent).OrderBy(d => d, StringComparer.Ordinal)); }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) { }
        }
        return roots;
    }

    private static string VolumeName(string root)
    {
        if (OperatingSystem.IsWindows())
        {
            try
            {
                var label = new DriveInfo(root).VolumeLabel;
                if (!string.IsNullOrWhiteSpace(label)) return label;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) { }
            return root;
        }
        // A mount point is named after its volume.
        var name = Path.GetFileName(root.TrimEnd('/'));
        return string.IsNullOrEmpty(name) ? root : name;
    }
}
