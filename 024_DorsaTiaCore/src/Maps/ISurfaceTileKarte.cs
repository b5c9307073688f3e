
namespace DorsaTia.Core.Maps;

/// <summary>
/// Die Farbflächen-Verbindung einer Karte: die kleine Oberfläche, die die
/// oberste Ebene der Unterlage über <c>DrawingImage</c> anbindet. Sie ist bewusst
/// von <see cref="ISlippyMapHost"/> getrennt — eine vektoreigene Karte, die
/// bereits selbst zeichnet, braucht sie nicht.
/// </summary>
public interface ISurfaceTileKarte
{
    (double minLat, double minLon, double maxLat, double maxLon)?
        SichtbarerAusschnitt();

    /// <summary>
    /// Creates the layers the tiles are drawn into, so it runs before any block is drawn.
    /// </summary>
    Task EbenenSicherstellenAsync();

    void NurKachelnEntfernen();

    /// <summary>
    /// Draws one block of tiles; the token stops the drawing when the visible area changes.
    /// </summary>
    Task BlockZeichnenAsync(
        IReadOnlyList<SurfaceTile> kacheln, CancellationToken abbruch);

    Task AllesEntfernenAsync();
}
