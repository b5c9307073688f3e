/*
 * Records that System.Text.Json fills from an Azure Maps route directions JSON reply. A response
 * holds routes, each route holds legs and a summary with its north-east and south-west corners,
 * and each leg holds points, a length and time summary and guidance instructions. Every list and
 * nested object is nullable, so a missing key leaves null.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace DorsaTia.Api.AzureMaps;

internal record AzureResponse
{
    [JsonPropertyName("routes")]
    public List<AzureRoute>? Routes { get; init; }
}

internal record AzureRoute
{
    [JsonPropertyName("legs")]
    public List<AzureLeg>? Legs { get; init; }

    [JsonPropertyName("summary")]
    public AzureRouteSummary? Summary { get; init; }
}

internal record AzureRouteSummary
{
    /// <summary>
    /// Both corners must be present for a bounding box to be built from them.
    /// </summary>
    [JsonPropertyName("northEast")]
    public GeoPoint? NorthEast { get; init; }
    [JsonPropertyName("southWest")]
    public GeoPoint? SouthWest { get; init; }
}

internal record AzureLeg
{
    [JsonPropertyName("points")]
    public List<GeoPoint>? Points { get; init; }
    [JsonPropertyName("summary")]
    public AzureLegSummary? Summary { get; init; }
    /// <summary>Turn-by-turn guidance.</summary>
    [JsonPropertyName("guidance")]
    public AzureGuidance? Guidance { get; init; }
}

internal record AzureGuidance
{
    [JsonPropertyName("instructions")]
    public List<RouteInstruction>? Instructions { get; init; }
}

internal record AzureLegSummary
{
    [JsonPropertyName("lengthInMeters")]
    public double LengthInMeters { get; init; }
    [JsonPropertyName("travelTimeInSeconds")]
    public int TravelTimeInSeconds { get; init; }
}
