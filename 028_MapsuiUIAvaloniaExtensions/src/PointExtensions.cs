/*
 * Converts an Avalonia point into a Mapsui ScreenPosition, passing X and Y through unscaled.
 */
using Mapsui.Manipulations;

namespace Mapsui.UI.Avalonia.Extensions;

public static class PointExtensions
{
    public static ScreenPosition ToScreenPosition(this global::Avalonia.Point point)
    {
        return new ScreenPosition(point.X, point.Y);
    }
}
