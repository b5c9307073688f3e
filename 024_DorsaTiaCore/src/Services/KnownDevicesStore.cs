using System.Text.Json;

namespace DorsaTia.Core.Services;

/// <summary>
/// One known device with its detection properties (Model / Manufacturer /
/// SerialNumber) and the target folders detected on its volume.
/// </summary>
public class KnownDevice
{
    /// <summary>
    /// The upsert key; entries with a blank name are dropped on load and rejected on add.
    /// </summary>
    public string Name { get; set; } = "";
    public string? Model { get; set; }
    public string? Manufacturer { get; set; }
    public string? SerialNumber { get; set; }
    /// <summary>Last known device volume root (e.g. "F:\\"); a hint only — the device
    /// may be mounted under a different drive letter next time.</summary>
    public string? RootPath { get; set; }
    public string? GpxFolder { get; set; }
    public string? PoiFolder { get; set; }
    public string? ScreenshotFolder { get; set; }
    public string? MemoryCardFolder { get; set; }

    /// <summary>
    /// Shows the model in brackets only when one is set, e.g. "Edge (1040)".
    /// </summary>
    public override string ToString() =>
        string.IsNullOrEmpty(Model) ? Name : $"{Name} ({Model})";
}

/// <summary>
/// Persists the list of known devices as its own JSON file. Format: a JSON array of
/// <see cref="KnownDevice"/> objects, names compared case-insensitively, one entry per
/// name (upsert replaces).
/// </summary>
public class KnownDevicesStore
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    private readonly string _filePath;
    private readonly List<KnownDevice> _devices = [];

    public KnownDevicesStore(string filePath)
    {
        _filePath = filePath;
    }

    public IReadOnlyList<KnownDevice> Devices => _devices;

    /// <summary>Loads the list; a missing or unreadable file yields an empty list.</summary>
    public void Load()
    {
        // Cleared first so a missing or broken file yields an empty list rather than the previous
        // contents.
        _devices.Clear();
        if (!File.Exists(_filePath))
        {
            return;
        }

        try
        {
            var list = JsonSerializer.Deserialize<List<KnownDevice>>(File.ReadAllText(_filePath));
            if (list is not null)
            {
                // Duplicate names in the file are kept as they stand; only AddOrUpdate and Remove
                // enforce one entry per name.
                _devices.AddRange(list.Where(d => !string.IsNullOrWhiteSpace(d.Name)));
            }
        }
        catch
        {
            // Unreadable file: keep the empty list.
        }
    }

    public void Save()
    {
        var directory = Path.GetDirectoryName(_filePath);
        // A bare file name has no directory part, so nothing is created.
        if (!string.IsNullOrEmpty(directory))
        {
            Directory.CreateDirectory(directory);
        }

        File.WriteAllText(_filePath, JsonSerializer.Serialize(_devices, JsonOptions));
    }

    /// <summary>Upserts by <see cref="KnownDevice.Name"/> (case-insensitive) and persists.</summary>
    public void AddOrUpdate(KnownDevice device)
    {
        if (string.IsNullOrWhiteSpace(device.Name))
        {
            throw new ArgumentException("KnownDevice.Name darf nicht leer sein.", nameof(device));
        }

        // Replaces the whole object, so fields left null in the new device are lost from the
        // stored one.
        var index = _devices.FindIndex(d => NameEquals(d.Name, device.Name));
        if (index >= 0)
        {
            _devices[index] = device;
        }
        else
        {
            _devices.Add(device);
        }

        // Every change writes the full file immediately.
        Save();
    }

    /// <summary>Removes by name (case-insensitive) and persists; false when absent.</summary>
    public bool Remove(string name)
    {
        // Removes every entry whose name matches case-insensitively, duplicates included.
        var removed = _devices.RemoveAll(d => NameEquals(d.Name, name)) > 0;
        if (removed)
        {
            Save();
        }
        return removed;
    }

    /// <summary>Whether a device with this name (case-insensitive) is known.</summary>
    public bool Contains(string name) => _devices.Any(d => NameEquals(d.Name, name));

    private static bool NameEquals(string? a, string? b) =>
        string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
}
