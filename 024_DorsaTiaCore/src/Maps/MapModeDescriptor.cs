using DorsaTia.Core.Models;

namespace DorsaTia.Core.Maps;

/// <summary>
/// A selectable map mode: enum, label/hint, asset and enabled-, Pro-flags as well
/// as the uri-format, the base map mode and cache status.
/// </summary>
public class MapModeDescriptor
{
    /// <summary>
    /// This field backs the setter only. For offline modes the getter ignores it, so hiding an
    /// offline mode has no effect.
    /// </summary>
    private bool _isVisible = true;

    public required MapModeEnum Mode { get; init; }
    public required string DisplayName { get; init; }        // e.g. "World Topo Map"
    public required string Description { get; init; }        // long Hint/Tooltip
    public required string ThumbnailAsset { get; init; }     // e.g. "/Assets/OSMTopoMap.png"
    public bool IsAvailableInFreeEdition { get; init; }      // false = only available in the Pro edition; shown with a lock and Pro badge

    public bool ShowsProBadge => !IsAvailableInFreeEdition; // label only for modes that truly need the Pro license
    /// <summary>
    /// Any mode whose numeric enum value is above 2 counts as custom.
    /// </summary>
    public bool IsCustomMode => (int)Mode > 2;
    public bool IsPinnedTop => MapModeOrder.IsOffline(Mode);                // the mode is rendered across the top of its menu or dropdown (MapModeOrder)

    // Whether the mode is shown in the menu; offline modes are always visible.
    public bool IsVisible { get => IsPinnedTop || _isVisible; set => _isVisible = value; }

    /// <summary>Tile url of the mode.</summary>
    public required string TileUrl { get; init; }

    /// <summary>Base tile host (without label/quadkey placeholders).</summary>
    public string BaseTileUrl { get; init; } = string.Empty;

    /// <summary>Base-map mode whose layers or tiles provide the background.</summary>
    public BaseMapModeEnum BaseMapMode { get; init; }

    /// <summary>Defaults of the mode.</summary>
    public MapModeDefaults? Settings { get; init; }

    /// <summary>Caching mode from the defaults, 0 when there are none.</summary>
    public int CachingMode => Settings?.CachingMode ?? 0;

    /// <summary>User agent from the defaults.</summary>
    public string? UserAgent => Settings?.UserAgent;
    /// <summary>
    /// LabelsTileUrl, Opacity and CacheFolderName are set separately and are not read from
    /// Settings.
    /// </summary>
    public string LabelsTileUrl { get; init; } = string.Empty;
    public double Opacity { get; init; } = 1.0;
    public string CacheFolderName { get; init; } = string.Empty;
    /// <summary>
    /// Controls that display the descriptor through ToString show its DisplayName.
    /// </summary>
    public override string ToString() => DisplayName;
}
