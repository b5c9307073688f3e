/*
 * Request body types for the snap-to-road service, serialized with Newtonsoft.Json: a GeoJSON
 * FeatureCollection of point features with coordinates and properties, plus travel mode and
 * speed-limit options.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.Serialization.Json;

namespace DorsaTia.AzureMaps.Api.SnapToRoadRequest
{
  public class Feature
  {
    [JsonProperty("geometry")]
    public Geometry Geometry;

    [JsonProperty("properties")]
    public Properties Properties;

    [JsonProperty("type")]
    public string Type = "Feature";
  }

  public class Geometry
  {
    [JsonProperty("coordinates")]
    public List<double> Coordinates;

    [JsonProperty("type")]
    public string Type = "Point";
  }

  public class Properties
  {
    [JsonProperty("inputIndex")]
    public int InputIndex;

    [JsonProperty("isInterpolated")]
    public bool IsInterpolated;

    [JsonProperty("name")]
    public string Name;

    [JsonProperty("speedLimitInKilometersPerHour")]
    public int SpeedLimitInKilometersPerHour;
  }

  public class Request
  {
    [JsonProperty("features")]
    public List<Feature> Features;

    /// <summary>
    /// Nullable: left unset, it is written as null, since Newtonsoft includes null values unless
    /// told otherwise.
    /// </summary>
    [JsonProperty("includeSpeedLimit")]
    public bool? IncludeSpeedLimit;

    [JsonProperty("travelMode")]
    public string TravelMode;

    [JsonProperty("type")]
    public string Type = "FeatureCollection";
  }
}
