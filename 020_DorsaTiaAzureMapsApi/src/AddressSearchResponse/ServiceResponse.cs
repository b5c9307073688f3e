using Newtonsoft.Json;
using System.Collections.Generic;

namespace DorsaTia.AzureMaps.Api.AddressSearchResponse
{
  /// <summary>
  /// Response of the address and POI search services: a summary and the results ranked by the service.
  /// </summary>
  public class ServiceResponse
  {
    [JsonProperty("summary")]
    public Summary Summary { get; set; }

    [JsonProperty("results")]
    public List<Result> Results { get; set; }
  }

  public class Summary
  {
    [JsonProperty("query")]
    public string Query { get; set; }

    [JsonProperty("numResults")]
    public int NumResults { get; set; }

    [JsonProperty("totalResults")]
    public int TotalResults { get; set; }
  }

  /// <summary>
  /// One search result. Type is e.g. "POI", "Street", "Point Address"; Score is relative within one result set.
  /// RoutablePoints is absent from most responses, then the position is used.
  /// </summary>
  public class Result
  {
    [JsonProperty("type")]
    public string Type { get; set; }

    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("score")]
    public double Score { get; set; }

    [JsonProperty("matchConfidence")]
    public MatchConfidence MatchConfidence { get; set; }

    [JsonProperty("address")]
    public Address Address { get; set; }

    [JsonProperty("position")]
    public LatLon Position { get; set; }

    [JsonProperty("routablePoints")]
    public List<LatLon> RoutablePoints { get; set; }

    [JsonProperty("entryPoints")]
    public List<EntryPoint> EntryPoints { get; set; }
  }

  public class MatchConfidence
  {
    [JsonProperty("score")]
    public double Score { get; set; }
  }

  /// <summary>
  /// Address of a result; FreeformAddress is the full single-line form.
  /// </summary>
  public class Address
  {
    [JsonProperty("streetNumber")]
    public string StreetNumber { get; set; }

    [JsonProperty("streetName")]
    public string StreetName { get; set; }

    [JsonProperty("municipality")]
    public string Municipality { get; set; }

    [JsonProperty("postalCode")]
    public string PostalCode { get; set; }

    [JsonProperty("countryCode")]
    public string CountryCode { get; set; }

    [JsonProperty("country")]
    public string Country { get; set; }

    [JsonProperty("freeformAddress")]
    public string FreeformAddress { get; set; }
  }

  public class LatLon
  {
    [JsonProperty("lat")]
    public double Lat { get; set; }

    [JsonProperty("lon")]
    public double Lon { get; set; }
  }

  public class EntryPoint
  {
    [JsonProperty("type")]
    public string Type { get; set; }

    [JsonProperty("position")]
    public LatLon Position { get; set; }
  }
}
