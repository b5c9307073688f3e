/*
 * Records that System.Text.Json fills from route-instruction JSON. Each property takes its value
 * from the JSON field named in its attribute, and nullable properties stay null when that field is
 * absent.
 */
using System.Net.Http;
using System.Text.Json;

namespace DorsaTia.Api.AzureMaps;

internal record RouteInstruction
{
	[System.Text.Json.Serialization.JsonPropertyName("message")]
	public string? Message { get; init; }

	[System.Text.Json.Serialization.JsonPropertyName("point")]
	public GeoPoint? Point { get; init; }

	/// <summary>
	/// The property name differs from its JSON field routeOffsetInMeters; deserialization goes by
	/// the attribute.
	/// </summary>
	[System.Text.Json.Serialization.JsonPropertyName("routeOffsetInMeters")]
	public double? RouteLegDistance { get; init; }

	[System.Text.Json.Serialization.JsonPropertyName("travelTimeInSeconds")]
	public int? TravelTimeInSeconds { get; init; }
}


internal record GeoPoint
{
	[System.Text.Json.Serialization.JsonPropertyName("latitude")]
	public double Latitude { get; init; }

	[System.Text.Json.Serialization.JsonPropertyName("longitude")]
	public double Longitude { get; init; }
}
