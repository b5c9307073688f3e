namespace DorsaTia.Contracts;

/// <summary>
/// Marks a tile layer that draws the map itself (road, satellite ...), as opposed to overlays;
/// the map view looks the layer up through it.
/// </summary>
public interface IForegroundTileLayer
{
}
