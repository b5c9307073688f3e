namespace DorsaTia.App.Helpers;

/// <summary>
/// Whether the points of a route are drawn as numbered pins. Beyond
/// <see cref="MaxNumberedPins"/> points the pins cover the line and cost too much to draw, so
/// only the line is shown.
/// </summary>
public static class RoutePinDisplayPolicy
{
    /// <summary>Largest number of route points that still get numbered pins.</summary>
    public const int MaxNumberedPins = 250;

    /// <summary>True for 1 to <see cref="MaxNumberedPins"/> points.</summary>
    public static bool ShouldDrawNumberedPins(int pointCount) => pointCount > 0 && pointCount <= MaxNumberedPins;
}
