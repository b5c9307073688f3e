/*
 * Response types for the snap-to-road service, read with Newtonsoft.Json through JsonProperty
 * names: a GeoJSON-style collection of point features, each with an inputIndex, road name and
 * speed limit, plus an error member.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;

namespace DorsaTia.AzureMaps.Api.SnapToRoadReponse
{
  public class Feature
  {
    [JsonProperty("type")]
    public string Type;

    [JsonProperty("geometry")]
    public Geometry Geometry;

    [JsonProperty("properties")]
    public Properties Properties;
  }

  public class Geometry
  {
    /// <summary>
    /// In GeoJSON position order, longitude first and latitude second.
    /// </summary>
    [JsonProperty("coordinates")]
    public List<double> Coordinates;

    [JsonProperty("type")]
    public string Type;
  }

  public class Properties
  {
    [JsonProperty("inputIndex")]
    public int InputIndex;

    [JsonProperty("name")]
    public string Name;

    /// <summary>
    /// A plain int, so a feature without this key reads as 0, not null.
    /// </summary>
    [JsonProperty("speedLimitInKilometersPerHour")]
    public int SpeedLimitInKilometersPerHour;
  }

  public class Error
  {
    [JsonProperty("code")]
    public string Code;

    [JsonProperty("message")]
    public string Message;
  }

  public class ServiceResponse
  {
    [JsonProperty("type")]
    public string Type;

    [JsonProperty("features")]
    public List<Feature> Features;

    /// <summary>
    /// Sits beside Features so that a reply carrying an error object deserializes into the same
    /// type.
    /// </summary>
    [JsonProperty("error")]
    public Error Error;
  }
}
