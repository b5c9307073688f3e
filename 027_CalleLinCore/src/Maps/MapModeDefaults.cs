/*
 * Holds one map mode's default settings as a plain serializable object, with the mode, base map
 * and caching mode stored as ints.
 */
using System.Text.Json.Serialization;

namespace CalleLin.Core.Maps;

/// <summary>
/// Standardeinstellungen eines Kartenmodus (URL, Darstellung, Cache, API-Key).
/// </summary>
public class MapModeDefaults
{
    public int    MapModeEnum      { get; set; }
    public string UriFormat        { get; set; }
    public string BackgroundColor  { get; set; }
    public int    BaseMapMode      { get; set; }
    public string CacheFolderName  { get; set; } = string.Empty;
    public int    CachingMode      { get; set; }
    public string UserAgent        { get; set; }
    public string ApiKey           { get; set; }
    [JsonPropertyName("IsMapLayerLabelsEnabled")]
    public bool   IsMapLayerLabelsEnabled { get; set; }
    /// <summary>
    /// New instances start enabled and fully opaque at 1.0, and CacheFolderName starts empty while
    /// the other strings stay null until set.
    /// </summary>
    public bool   IsEnabled        { get; set; } = true;
    public double MapLayerOpacity  { get; set; } = 1.0;
}
