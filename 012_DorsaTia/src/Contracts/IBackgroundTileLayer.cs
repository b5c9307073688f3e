namespace DorsaTia.Contracts;

/// <summary>
/// Marks the tile layer that lies under every other layer (the custom background).
/// </summary>
public interface IBackgroundTileLayer
{
}
