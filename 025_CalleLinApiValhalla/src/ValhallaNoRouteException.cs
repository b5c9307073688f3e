using System;

namespace CalleLin.Api.Valhalla;

/// <summary>
/// Thrown when the Valhalla call could not return any route (e.g. the
/// requested waypoints are outside the coverage of the active offline map).
/// </summary>
public sealed class ValhallaNoRouteException : InvalidOperationException
{
    /// <summary>
    /// Fixed message with no inner exception. Sharing the InvalidOperationException base means
    /// handlers must catch this type before the base to tell it apart.
    /// </summary>
    public ValhallaNoRouteException()
        : base("No route could be calculated for these waypoints with the active offline map (region likely not covered).")
    {
    }
}
