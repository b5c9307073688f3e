/*
 * Holds one map mode's default values; properties missing from the JSON keep their initializers:
 * opacity 1.0, enabled, empty cache folder.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DorsaTia.Core.Maps;

/// <summary>
/// Defaults of a map mode as loaded from a mode JSON file.
/// </summary>
public class MapModeDefaults
{
    public int MapModeEnum { get; set; }
    public string? UriFormat { get; set; }
    public string? BackgroundColor { get; set; }
    public int BaseMapMode { get; set; }
    public string CacheFolderName { get; set; } = string.Empty;
    public int CachingMode { get; set; }
    public double MapLayerOpacity { get; set; } = 1.0;
    public string? UserAgent { get; set; }
    public string? ApiKey { get; set; }
    public bool IsEnabled { get; set; } = true;

    [JsonPropertyName("IsMapLayerLabelsEnabled")]
    public bool IsMapLayerLabelsEnabled { get; set; }
    /// <summary>
    /// The copy is shallow, but every member is a value type or a string, so changing the copy
    /// leaves the original untouched.
    /// </summary>
    public MapModeDefaults Clone() => (MapModeDefaults)MemberwiseClone();
}
