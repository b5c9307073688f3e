/*
 * Holds an archive's manifest and converts it to and from indented JSON. Components are matched by
 * their Key string. FromJson drops entries whose key names no TdbComponent, so the computed
 * Component property can be parsed for every entry it returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DorsaTia.Data.Backup;

/// <summary>
/// Inhalt eines TOTDBACKUP-Archivs (manifest.json).
/// </summary>
public sealed class TdbManifest
{
    public int FormatVersion { get; set; } = CurrentFormatVersion;
    public const int CurrentFormatVersion = 2;
    public string AppVersion { get; set; } = "";
    public DateTime CreatedUtc { get; set; }
    public string MachineName { get; set; } = "";
    public string UserName { get; set; } = "";
    public int SchemaVersion { get; set; }
    public List<TdbComponentInfo> Components { get; set; } = new();

    /// <summary>
    /// Returns the first entry whose Key equals the enum name, ignoring case, or null if there is
    /// none.
    /// </summary>
    public TdbComponentInfo? Find(TdbComponent component)
    {
        var key = component.ToString();
        return Components.FirstOrDefault(c => string.Equals(c.Key, key, StringComparison.OrdinalIgnoreCase));
    }

    public bool Contains(TdbComponent component) => Find(component) is not null;

    public string ToJson() => JsonSerializer.Serialize(this, JsonOptions);

    public static TdbManifest FromJson(string json)
    {
        var m = JsonSerializer.Deserialize<TdbManifest>(json)
            ?? throw new InvalidDataException("manifest.json ist leer oder unlesbar.");
        // Covers a manifest whose JSON sets Components to null.
        m.Components ??= new List<TdbComponentInfo>();
        // Unbekannte Schluessel verwerfen, sonst scheitert TdbComponentInfo.Component beim Parsen.
        var known = Enum.GetNames<TdbComponent>();
        // For example, with keys tracks and Photos, tracks is kept and Photos is dropped if
        // TdbComponent has no member by that name.
        m.Components = m.Components.Where(c => c is not null && c.Key is not null
            && known.Contains(c.Key, StringComparer.OrdinalIgnoreCase)).ToList();
        return m;
    }

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
    };
}

/// <summary>Was im Archiv vorhanden ist (Vollvorschau vor einem Export bzw. Ergebnis nach einem Import).</summary>
public sealed class TdbComponentInfo
{
    public string Key { get; set; } = "";
    public int RowCount { get; set; }
    public int TypeCount { get; set; }
    public int CategoryCount { get; set; }
    public int FileCount { get; set; }
    public long Bytes { get; set; }

    /// <summary>
    /// This property is not serialized. It throws for a Key that is not an enum name, which
    /// FromJson prevents for loaded manifests.
    /// </summary>
    [JsonIgnore]
    public TdbComponent Component => Enum.Parse<TdbComponent>(Key, ignoreCase: true);

    public static TdbComponentInfo For(TdbComponent component) => new() { Key = component.ToString() };
}
