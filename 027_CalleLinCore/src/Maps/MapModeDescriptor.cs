using System.Text.Json.Serialization;

namespace CalleLin.Core.Maps;

/// <summary>
/// Ein auswählbarer Kartenmodus mit URLs, Cache- und Darstellungsparametern.
/// </summary>
public class MapModeDescriptor
{
    /// <summary>Kartenmodus.</summary>
    public required MapModeEnum Mode { get; init; }

    /// <summary>Anzeige-Name in der ComboBox.</summary>
    public required string DisplayName { get; init; }

    /// <summary>Freier Beschreibungstext.</summary>
    public required string Description { get; init; }

    /// <summary>Pfad bzw. URI der Thumbnail-Miniatur im Karten-Picker.</summary>
    public required string ThumbnailAsset { get; init; }

    /// <summary>Gibt an, ob der Modus in der Free-Edition verfügbar ist.</summary>
    public bool IsAvailableInFreeEdition { get; init; }
    /// <summary>
    /// Mode values above 2 count as custom; reordering or renumbering MapModeEnum changes this
    /// result.
    /// </summary>
    public bool IsCustomMode => (int)Mode > 2;

    /// <summary>Tile-URL-Template des Modus.</summary>
    public required string TileUrl    { get; init; }
    /// <summary>
    /// Empty when the mode has no separate base layer under TileUrl.
    /// </summary>
    public string         BaseTileUrl { get; init; } = string.Empty;
    public BaseMapModeEnum BaseMapMode { get; init; }
    public double         Opacity      { get; init; } = 1.0;
    public string         CacheFolderName { get; init; } = string.Empty;

    /// <summary>Anzeige im UI-Dropdown.</summary>
    public override string ToString() => DisplayName;
}
