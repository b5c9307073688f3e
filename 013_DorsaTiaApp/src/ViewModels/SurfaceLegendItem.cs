using Avalonia.Media;
using DorsaTia.Core.Maps;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Immutable legend entry; surface and brush are fixed at construction.
/// </summary>
public sealed class SurfaceLegendItem
{
    /// <summary>
    /// The brush is passed in, normally from SurfaceBarViewModel.SurfaceColor, so legend and bar
    /// colours match.
    /// </summary>
    public SurfaceLegendItem(SurfaceEnum surface, IBrush color)
    {
        Surface = surface;
        Color = color;
    }

    public SurfaceEnum Surface { get; }

    // Rohname für den Enum-Wert (z. B. "Paved") – für Bindung oder Debug
    public string Name => Surface.ToString();

    // Bereits fertig aufgelöste Beschriftung aus SurfaceBarViewModel.Beschriftung,
    // verwende dies im View, damit das Ug-Fallback angewendet wird.
    public string NameLocalized => SurfaceBarViewModel.Beschriftung(Surface);

    public IBrush Color { get; }
}
