/*
 * Immutable record that carries one route for export: its name, an optional description, the track
 * points, waypoints (empty by default), the distance in meters and the duration.
 */
using System;
using System.Collections.Generic;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Export;

public record ExportData
{
    public required string Name { get; init; }

    public string? Description { get; init; }

    public required IReadOnlyList<GeoLocation> Points { get; init; }

    public IReadOnlyList<GeoLocation> Waypoints { get; init; } = Array.Empty<GeoLocation>();

    public double DistanceMeters { get; init; }

    public TimeSpan Duration { get; init; }
}
