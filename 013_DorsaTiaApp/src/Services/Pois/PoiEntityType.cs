/*
 * Holds one POI class entry; the attributes fix its JSON keys, so renaming a C# property leaves
 * the serialized names unchanged.
 */
using System.Text.Json.Serialization;

namespace DorsaTia.App.Services.Pois;

/// <summary>One POI class: id, category name and display text.</summary>
public sealed class PoiEntityType
{
    [JsonPropertyName("CategoryId")]
    public string CategoryId { get; set; } = string.Empty;

    [JsonPropertyName("CategoryName")]
    public string CategoryName { get; set; } = string.Empty;

    [JsonPropertyName("DisplayText")]
    public string DisplayText { get; set; } = string.Empty;

    [JsonPropertyName("Description")]
    public string? Description { get; set; }

    /// <summary>
    /// Formatting this object as text yields DisplayText, which stays empty unless set.
    /// </summary>
    public override string ToString() => DisplayText;
}
