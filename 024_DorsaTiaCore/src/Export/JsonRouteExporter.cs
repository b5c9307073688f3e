/*
 * Serializes a route to indented JSON. Export copies each input location into private records
 * whose attributes set the JSON key names, adds the name, a fixed creator string and the current
 * UTC time, rounds the distance and elevation figures, and writes the result to the caller's
 * stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Export;

/// <summary>
/// Exports routes to JSON format.
/// </summary>
public static class JsonRouteExporter
{
    private record JsonWaypoint
    {
        [JsonPropertyName("lat")]
        public double Latitude { get; init; }

        [JsonPropertyName("lon")]
        public double Longitude { get; init; }

        /// <summary>
        /// Nullable, so when the value is null the "altitude" key is left out, because the options
        /// set WhenWritingNull.
        /// </summary>
        [JsonPropertyName("altitude")]
        public double? Altitude { get; init; }
    }

    private record JsonRoute
    {
        [JsonPropertyName("name")]
        public string Name { get; init; } = "";

        [JsonPropertyName("createdBy")]
        public string CreatedBy { get; init; } = "";

        [JsonPropertyName("createdAt")]
        public DateTime CreatedAt { get; init; }

        [JsonPropertyName("distanceKm")]
        public double DistanceKm { get; init; }

        [JsonPropertyName("elevationGainM")]
        public double ElevationGainM { get; init; }

        [JsonPropertyName("points")]
        public List<JsonWaypoint> Points { get; init; } = new();
        
        [JsonPropertyName("waypoints")]
        public List<JsonWaypoint> Waypoints { get; init; } = new();
    }

    /// <summary>
    /// Distance is rounded to 0.01 km and elevation gain to whole metres. A null waypoint list is
    /// written as an empty array.
    /// </summary>
    public static void Export(Stream stream, string name, IReadOnlyList<GeoLocation> points, IReadOnlyList<GeoLocation>? waypoints = null, double distanceKm = 0, double elevationGainM = 0)
    {
        // Math.Round rounds exact midpoints to even, so 12.345 km becomes 12.34 and 2.5 m becomes
        // 2. CreatedAt comes from the clock, so two exports of the same route differ in that
        // field.
        var jsonRoute = new JsonRoute
        {
            Name = name,
            CreatedBy = "CalleLin Avalonia",
            CreatedAt = DateTime.UtcNow,
            DistanceKm = Math.Round(distanceKm, 2),
            ElevationGainM = Math.Round(elevationGainM, 0),
            Points = points.Select(p => new JsonWaypoint
            {
                Latitude = p.Latitude,
                Longitude = p.Longitude,
                Altitude = p.Altitude
            }).ToList(),
            Waypoints = waypoints?.Select(p => new JsonWaypoint
            {
                Latitude = p.Latitude,
                Longitude = p.Longitude,
                Altitude = p.Altitude
            }).ToList() ?? new List<JsonWaypoint>()
        };

        var options = new JsonSerializerOptions
        {
            WriteIndented = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
        };

        // Serialize writes UTF-8 JSON directly to the stream and leaves it open, so the caller
        // still owns and disposes it.
        JsonSerializer.Serialize(stream, jsonRoute, options);
    }
}
