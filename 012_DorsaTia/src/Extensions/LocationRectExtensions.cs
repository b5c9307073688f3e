/*
 * Copies a GpxBounds' latitude and longitude extremes onto a map rectangle's South, North, West
 * and East edges. Null bounds leave the rectangle untouched.
 */
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;

namespace DorsaTia.Extensions;

public static class LocationRectExtensions
{
    public static void FromGpxBounds(this LocationRect rect, GpxBounds bounds)
    {
        if (bounds == null)
            return;

        rect ??= new LocationRect();

        rect.South = bounds.MinLatitude;
        rect.North = bounds.MaxLatitude;
        rect.West = bounds.MinLongitude;
        rect.East = bounds.MaxLongitude;
    }
}
