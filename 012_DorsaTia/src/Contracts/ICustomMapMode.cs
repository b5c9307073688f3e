using DorsaTia.CustomControls;
using DorsaTia.Models;

namespace DorsaTia.Contracts;


/// <summary>
/// DeActivate receives no map, so an implementation must keep the one passed to Activate.
/// </summary>
public interface ICustomMapMode
{
    void Activate(CustomMap map);
    void DeActivate();

    /// <summary>
    /// Gets or sets the TileLayer used in the current map.
    /// </summary>
    ITileLayer TileLayer { get; set; }

    string CacheFolderPath { get; }

    /// <summary>
    /// Uri format used to get a tile.
    /// </summary>
    string UriFormat { get; set; }

    CustomMapSettings Settings { get; set; }


}
