/*
 * Finds Garmin devices attached over MTP on macOS and wraps each of their storages as an
 * IGarminStorage whose file operations are handed to MacMtpHelper. Detect lists the devices and
 * keeps only storages that report a Garmin folder. It tries to read GarminDevice.xml from those
 * storages, non-removable ones first, and the storage that supplies the file counts as internal.
 * BuildStorages then marks memory cards and puts them at the front. Writes and deletes go through
 * CheckOwnName, so they can only touch files that GarminMapNaming accepts as own map files.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using DorsaTia.GarminExport;

namespace DorsaTia.App.Services.Garmin;

/// <summary>
/// Speicher eines Garmin-Geraets ueber MTP auf macOS: Geraet plus Speicher
/// (z.B. interner Speicher, GARMIN-microSD). Dateioperationen laufen synchron
/// ueber MacMtpHelper.
/// </summary>
public sealed class MacMtpGarminStorage : IGarminStorage
{
    private readonly string deviceName;

    private long? lastFree;

    internal MacMtpGarminStorage(string deviceId, string deviceName, MacMtpStorageInfo info,
        bool? isMemoryCard = null)
    {
        DeviceId = deviceId;
        this.deviceName = deviceName;
        StorageId = info.Id;
        // Without a description the id is shown in eight-digit hex, e.g. Id 65537 becomes
        // "0x00010001".
        StorageName = string.IsNullOrWhiteSpace(info.Description)
            ? "0x" + info.Id.ToString("x8", CultureInfo.InvariantCulture)
            : info.Description!;
        // An explicit isMemoryCard overrides the storage's own removable flag; BuildStorages
        // always passes one.
        IsMemoryCard = isMemoryCard ?? info.IsRemovable;
        // Seeds the cache so FreeBytes has a value even if its first query fails.
        lastFree = info.FreeBytes;
    }

    /// <summary>Geraete-Kennung fuer MacMtpHelper (siehe MacMtpDeviceInfo.Id).</summary>
    public string DeviceId { get; }

    /// <summary>Speicher-Kennung innerhalb des Geraets.</summary>
    public uint StorageId { get; }

    public string DisplayName => deviceName + " – " + StorageName;

    public string StorageName { get; }

    public bool IsMemoryCard { get; }

    /// <summary>
    /// Freier Platz in Byte, bei jedem Abruf neu ermittelt; schlaegt das fehl,
    /// gilt der zuletzt bekannte Wert.
    /// </summary>
    public long? FreeBytes
    {
        get
        {
            try
            {
                // Every read makes a new MTP query for all storages of the device; if this storage
                // is no longer listed, the previous value stays.
                MacMtpStorageInfo? info = MacMtpHelper.Storages(DeviceId).FirstOrDefault(x => x.Id == StorageId);
                if (info is not null)
                {
                    lastFree = info.FreeBytes;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"MacMtpGarminStorage.FreeBytes: {ex.Message}", "Warning");
            }
            return lastFree;
        }
    }

    public IReadOnlyList<GarminFileEntry> ListFiles(int maxDepth)
    {
        // Depth is clamped to at least 1, so 0 or -3 become 1; entries are sorted by ordinal path.
        List<GarminFileEntry> entries = [.. MacMtpHelper.List(DeviceId, StorageId, Math.Max(1, maxDepth))];
        entries.Sort((a, b) => string.CompareOrdinal(a.RelativePath, b.RelativePath));
        return entries;
    }

    public IReadOnlyList<GarminFileEntry> ListGarminFolder()
    {
        // Keeps files whose path has at most one backslash, since IndexOf equals LastIndexOf only
        // for zero or one, e.g. "Garmin\\a.img" stays and "Garmin\\Sub\\b.img" is dropped.
        return MacMtpHelper.List(DeviceId, StorageId, 1)
            .Where(e => !e.IsFolder && e.RelativePath.IndexOf('\\') == e.RelativePath.LastIndexOf('\\'))
            .OrderBy(e => e.RelativePath, StringComparer.Ordinal)
            .ToList();
    }

    public void CopyToGarminFolder(string localPath, string targetName, IProgress<long>? bytesCopied,
        CancellationToken cancellationToken)
    {
        // The name is checked before any transfer starts, so a rejected name never reaches the
        // device.
        CheckOwnName(targetName);
        MacMtpHelper.Put(DeviceId, StorageId, localPath, targetName, bytesCopied, cancellationToken);
    }

    public void DeleteFromGarminFolder(string name, CancellationToken cancellationToken)
    {
        CheckOwnName(name);
        // The token is checked once here and is not passed to the delete call itself.
        cancellationToken.ThrowIfCancellationRequested();
        MacMtpHelper.Delete(DeviceId, StorageId, name);
    }

    public bool TryReadGarminFile(string name, string localTargetPath)
    {
        // Reading uses the same path checks as CheckOwnName but not the own-map-file rule, and it
        // throws ArgumentException rather than GarminExportException.
        if (string.IsNullOrEmpty(name) || name.IndexOfAny(['\\', '/', ':']) >= 0 || name.Contains(".."))
        {
            throw new ArgumentException("Ungueltiger Dateiname: " + name, nameof(name));
        }
        return MacMtpHelper.Get(DeviceId, StorageId, name, localTargetPath);
    }

    /// <summary>Schreibschutz: nur eigene Kartendateien.</summary>
    internal static void CheckOwnName(string name)
    {
        // Separators, colons and ".." are rejected first; the name must then also pass
        // IsOwnMapFile.
        if (string.IsNullOrEmpty(name) || name.IndexOfAny(['\\', '/', ':']) >= 0 || name.Contains("..")
            || !GarminMapNaming.IsOwnMapFile(name))
        {
            throw new GarminExportException(GarminExportError.ForbiddenFileName, "Keine TD-Kartendatei, Zugriff verweigert: " + name);
        }
    }

    public override string ToString() => DisplayName;
}

/// <summary>Ein Speicher eines MTP-Geraets.</summary>
internal sealed record MacMtpStorageInfo(uint Id, int Type, long MaxBytes, long FreeBytes, string? Description,
    string? Label, bool HasGarminFolder)
{
    /// <summary>Wechselbarer Speicher (PTP-Speichertyp RemovableROM oder RemovableRAM).</summary>
    public bool IsRemovable => Type == 2 || Type == 4;
}

/// <summary>Ein angeschlossenes MTP-Geraet.</summary>
internal sealed record MacMtpDeviceInfo(string Id, int Vendor, int Product, string Name, string? Serial);

/// <summary>
/// Erkennt Garmin-Geraete, die ueber MTP auf macOS angeschlossen sind.
/// </summary>
internal static class MacMtpGarminDetector
{
    /// <summary>MTP-Geraete mit Garmin-Geraeteinformation (GarminDevice.xml im Root).</summary>
    public static IReadOnlyList<GarminDevice> Detect()
    {
        List<GarminDevice> devices = [];
        // Returns an empty list when not on macOS or when the helper is not available.
        if (!OperatingSystem.IsMacOS() || !MacMtpHelper.IsAvailable)
        {
            return devices;
        }
        IReadOnlyList<MacMtpDeviceInfo> found;
        try
        {
            // If listing fails, the error is logged and an empty list is returned.
            found = MacMtpHelper.ListDevices();
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"MacMtpGarminDetector: {ex.Message}", "Warning");
            return devices;
        }
        foreach (MacMtpDeviceInfo dev in found)
        {
            try
            {
                // Devices with no storage that has a Garmin folder are skipped entirely.
                List<MacMtpStorageInfo> mounted = MacMtpHelper.Storages(dev.Id)
                    .Where(s => s.HasGarminFolder)
                    .ToList();
                if (mounted.Count == 0)
                {
                    continue;
                }
                GarminDeviceInfo? info = null;
                uint? internalId = null;
                // Ordering by IsRemovable tries non-removable storages first. The first successful
                // Get ends the search and sets internalId even if TryParse yields null.
                foreach (MacMtpStorageInfo s in mounted.OrderBy(s => s.IsRemovable))
                {
                    // Each attempt uses its own temp file, which the finally block deletes whether
                    // or not the read succeeded.
                    string tmp = Path.Combine(Path.GetTempPath(), "td-garmindevice-" + Guid.NewGuid().ToString("N") + ".xml");
                    try
                    {
                        if (MacMtpHelper.Get(dev.Id, s.Id, "GarminDevice.xml", tmp))
                        {
                            info = GarminDeviceInfo.TryParse(tmp);
                            internalId = s.Id;
                            break;
                        }
                    }
                    catch (Exception)
                    {
                        // Speicher ohne lesbare GarminDevice.xml, naechsten versuchen
                    }
                    finally
                    {
                        try { File.Delete(tmp); } catch (Exception) { }
                    }
                }
                IReadOnlyList<IGarminStorage> storages = BuildStorages(dev, mounted, internalId);
                devices.Add(new GarminDevice(dev.Name, storages, info, GarminConnectionKind.Mtp));
            }
            catch (Exception ex)
            {
                // A failure on one device is logged, and detection goes on with the others.
                System.Diagnostics.Trace.WriteLine($"MacMtpGarminDetector: {dev.Id}: {ex.Message}", "Warning");
            }
        }
        return devices;
    }

    /// <summary>
    /// Baut die Speicherliste. Als Speicherkarte gilt jeder wechselbare Speicher
    /// ausser dem internen; meldet sich keiner als wechselbar, bei genau zwei
    /// Speichern der nicht-interne. Speicherkarten stehen vorn.
    /// </summary>
    internal static IReadOnlyList<IGarminStorage> BuildStorages(MacMtpDeviceInfo dev,
        IReadOnlyList<MacMtpStorageInfo> infos, uint? internalId)
    {
        // The internal storage is left out, so a removable internal storage does not count here.
        bool anyRemovable = infos.Any(s => s.IsRemovable && s.Id != internalId);
        List<IGarminStorage> list = [.. infos.Select(s =>
        {
            // Example: two storages, neither removable, internalId 1, so storage 2 becomes the
            // memory card. With three such storages, or with internalId null, only removable ones
            // qualify.
            bool mem = s.Id != internalId
                && (s.IsRemovable || (!anyRemovable && infos.Count == 2 && internalId.HasValue));
            return (IGarminStorage)new MacMtpGarminStorage(dev.Id, dev.Name, s, mem);
        })];
        // Sorts descending on the bool, so memory cards come first; order among equal entries is
        // not guaranteed.
        list.Sort((a, b) => b.IsMemoryCard.CompareTo(a.IsMemoryCard));
        return list;
    }
}
