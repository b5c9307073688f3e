using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace DorsaTia.Core.Maps.Styles;

/// <summary>
/// Merkt für einen eigenen Stil, mit welcher Version und welchem Inhalt er zuletzt mit der Cloud abgeglichen wurde.
/// </summary>
public sealed class OfflineStyleCloudLink
{
    /// <summary>Die Version des Stils beim letzten Abgleich.</summary>
    public int Version { get; set; }

    /// <summary>Der Zeitpunkt des letzten Abgleichs in UTC.</summary>
    public DateTime SyncedUtc { get; set; }

    /// <summary>
    /// Prüfwert des Stilinhalts beim letzten Abgleich.
    /// </summary>
    public string Hash { get; set; } = "";
}

/// <summary>
/// Verwaltet die Cloud-Verknüpfungen aller eigenen Stile in einer JSON-Datei im Stilordner.
/// </summary>
public sealed class OfflineStyleCloudLinks
{
    /// <summary>Der Dateiname der Verknüpfungsdatei.</summary>
    public const string FileName = "cloud-links.json";

    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };

    public OfflineStyleCloudLinks(string folder)
    {
        Folder = folder ?? throw new ArgumentNullException(nameof(folder));
    }

    public string Folder { get; }

    private string PathName => Path.Combine(Folder, FileName);

    public Dictionary<string, OfflineStyleCloudLink> Load() => Load(false);

    private Dictionary<string, OfflineStyleCloudLink> Load(bool strict)
    {
        try
        {
            if (File.Exists(PathName))
            {
                // Unless strict, any read or parse error ends in an empty dictionary. Set and Remove
                // load strictly, so they never write over links they could not read.
                var loaded = JsonSerializer.Deserialize<Dictionary<string, OfflineStyleCloudLink>>(
                    File.ReadAllText(PathName, Encoding.UTF8), Options);
                if (loaded != null)
                    return new Dictionary<string, OfflineStyleCloudLink>(loaded, StringComparer.Ordinal);
            }
        }
        catch (Exception ex) when (!strict)
        {
            System.Diagnostics.Trace.WriteLine($"OfflineStyleCloudLinks: {PathName} nicht lesbar: {ex.Message}",
                "Warning");
        }
        return new Dictionary<string, OfflineStyleCloudLink>(StringComparer.Ordinal);
    }

    public OfflineStyleCloudLink? Get(string id)
    {
        // Reads the file on every call. A null id is looked up as "".
        return Load().TryGetValue(id ?? "", out var link) ? link : null;
    }

    public void Set(string id, int version, OfflineMapStyle style, DateTime utcNow)
    {
        // Load, modify and write run without synchronization. Two concurrent writers can lose one
        // another's entry.
        var all = Load(true);
        all[id] = new OfflineStyleCloudLink { Version = version, Hash = HashOf(style), SyncedUtc = utcNow };
        Write(all);
    }

    public void Remove(string id)
    {
        var all = Load(true);
        if (all.Remove(id ?? ""))
            Write(all);
    }

    /// <summary>
    /// Meldet, ob der Stil seit dem letzten Abgleich geändert wurde oder noch nie abgeglichen war.
    /// </summary>
    public bool IsChangedSinceSync(OfflineMapStyle style)
    {
        var link = Get(style.Id);
        // A style never synced counts as changed.
        if (link == null)
            return true;
        return !string.Equals(link.Hash, HashOf(style), StringComparison.Ordinal);
    }

    /// <summary>
    /// Prüfwert des Stilinhalts: SHA-256 über die serialisierte Kopie ohne Kennung und Werkskennzeichen,
    /// gekürzt auf die ersten 12 Bytes in Hexadezimalschreibweise.
    /// </summary>
    public static string HashOf(OfflineMapStyle style)
    {
        // Id and IsFactory are cleared so that copies that differ only in these fields hash
        // equally.
        var copy = style.Clone();
        copy.Id = "";
        copy.IsFactory = false;
        using (var sha = SHA256.Create())
        {
            var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(OfflineStyleStore.Serialize(copy)));
            var sb = new StringBuilder();
            // The first 12 bytes give a 24-character hex string.
            for (var i = 0; i < 12; i++)
                sb.Append(hash[i].ToString("x2"));
            return sb.ToString();
        }
    }

    private void Write(Dictionary<string, OfflineStyleCloudLink> all)
    {
        Directory.CreateDirectory(Folder);
        // Writing to a temp file first means an interrupted write leaves the old file intact.
        var temp = PathName + ".tmp";
        File.WriteAllText(temp, JsonSerializer.Serialize(all, Options), new UTF8Encoding(false));
        // File.Replace needs an existing target, so the first write moves the temp file instead.
        if (File.Exists(PathName))
            File.Replace(temp, PathName, null);
        else
            File.Move(temp, PathName);
    }
}
