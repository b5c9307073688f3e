namespace DorsaTia.Api.Valhalla;

using System;

/// <summary>Thrown when the native Valhalla library or the routing map is unavailable.</summary>
public sealed class ValhallaEngineUnavailableException : InvalidOperationException
{
    /// <summary>
    /// Derives from InvalidOperationException, like its siblings, so one catch of that type handles
    /// every routing failure.
    /// </summary>
    public ValhallaEngineUnavailableException()
        : base("The local Valhalla routing engine is not available on this device (native engine/map missing).")
    {
    }
}

/// <summary>Thrown when the engine cannot produce a route for the requested waypoints.</summary>
public sealed class ValhallaNoRouteException : InvalidOperationException
{
    public ValhallaNoRouteException()
        : base("No route could be calculated for these waypoints with the active offline map (region likely not covered).")
    {
    }
}

/// <summary>Thrown when more waypoints are requested than a non-Pro (free tier) response allows.</summary>
public sealed class ValhallaWaypointLimitException : InvalidOperationException
{
    /// <summary>
    /// Both counts only feed the message and properties; nothing here checks that waypointCount
    /// exceeds limit, so the caller decides when the limit applies.
    /// </summary>
    public ValhallaWaypointLimitException(int waypointCount, int limit)
        : base($"Without a Pro licence, integrated routing calculates up to {limit} waypoints; this route has {waypointCount}.")
    {
        this.WaypointCount = waypointCount;
        this.Limit = limit;
    }

    /// <summary>
    /// Kept alongside Limit so callers can report the overage without parsing the message.
    /// </summary>
    public int WaypointCount { get; }

    public int Limit { get; }
}
