/*
 * Types that System.Text.Json fills from the traffic incident response. A TrafficIncidentsResponse
 * holds a TrafficModel, whose list of Poi entries each describe one incident with a Position and
 * coded fields. The enums name coded values, but no shown code converts to them.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

// ReSharper disable InconsistentNaming

namespace DorsaTia.Api.AzureMaps;

/// <summary>
/// Members take implicit values from Unknown = 0 up to BrokenDownVehicle = 14.
/// </summary>
public enum CategoryEnum
{
	Unknown,
	Accident,
	Fog,
	DangerousConditions,
	Rain,
	Ice,
	Jam,
	LaneClosed,
	RoadClosed,
	RoadWorks,
	Wind,
	Flooding,
	Detour,
	Cluster,
	BrokenDownVehicle
}

/// <summary>
/// Values run from Unknown = 0 to Indefinite = 4; Poi.DelayMagnitude stays a raw int.
/// </summary>
public enum DelayMagnitudeEnum
{
	Unknown,
	Minor,
	Moderate,
	Major,
	Indefinite
}

public class TrafficIncidentsResponse
{
	[JsonPropertyName("tm")]
	public TrafficModel? Model { get; set; }
}

/// <summary>
/// BuildUrl writes Y before X for each corner of the bounding box.
/// </summary>
public class Position
{
	[JsonPropertyName("x")]
	public double X { get; set; }

	[JsonPropertyName("y")]
	public double Y { get; set; }
}

public class Poi
{
	[JsonPropertyName("id")]
	public string? Id { get; set; }

	[JsonPropertyName("p")]
	public Position? Location { get; set; }

	[JsonPropertyName("ic")]
	public int IconCode { get; set; }

	[JsonPropertyName("ty")]
	public int Kind { get; set; }

	[JsonPropertyName("cs")]
	public int Severity { get; set; }

	[JsonPropertyName("d")]
	public string? Description { get; set; }

	[JsonPropertyName("dl")]
	public int DelayMagnitude { get; set; }

	[JsonPropertyName("sd")]
	public string? StartTime { get; set; }

	[JsonPropertyName("ed")]
	public string? EndTime { get; set; }

	[JsonPropertyName("c")]
	public string? Cause { get; set; }

	[JsonPropertyName("f")]
	public string? From { get; set; }

	[JsonPropertyName("t")]
	public string? To { get; set; }

	/// <summary>
	/// A non-integer JSON value here makes deserialization throw, which GetTrafficIncidentsAsync
	/// catches and turns into null.
	/// </summary>
	[JsonPropertyName("l")]
	public int Length { get; set; }

	[JsonPropertyName("r")]
	public string? RoadNumber { get; set; }
}

public class TrafficModel
{
	[JsonPropertyName("@id")]
	public string? Id { get; set; }

	[JsonPropertyName("poi")]
	public List<Poi>? Poi { get; set; }
}
