using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Routing;

/// <summary>
/// Value equality compares list references, not list contents, so two results with equal points
/// differ unless they share the same lists.
/// </summary>
public record RouteResult
{
    /// <summary>GPS-Punkte der ausgerechneten Route (WGS84).</summary>
    public required IReadOnlyList<GeoLocation> Points { get; init; }

    /// <summary>Gesamtlänge der Route in Metern.</summary>
    public double DistanceMeters { get; init; }

    /// <summary>Geschätzte Reisezeit.</summary>
    public TimeSpan Duration { get; init; }

    /// <summary>Geografische Bounding-Box der Route.</summary>
    public BoundingBox? Bounds { get; init; }

    /// <summary>
    /// Einzelne Manöver (Richtungswechsel) der Route, in Fahrtrichtung geordnet. Leer, wenn
    /// keine Manöver vorliegen.
    /// </summary>
    public IReadOnlyList<RouteManeuver> Maneuvers { get; init; } = [];

    /// <summary>
    /// Warnungen, die bei der Berechnung der Route angefallen sind.
    /// </summary>
    public IReadOnlyList<GpxWarning> Warnings { get; init; } = [];

    // Index in Points je Wegpunkt der Route. Leer, wenn keine Indizes vorliegen.
    public IReadOnlyList<int> WaypointIndices { get; init; } = [];

    /// <summary>
    /// Indizes in <see cref="Points"/>, an denen einzeln berechnete Teilstücke aneinanderstoßen.
    /// Leer, wenn die Route in einem Stück berechnet wurde.
    /// </summary>
    public IReadOnlyList<int> ChunkSeamIndices { get; init; } = [];
}
