/*
 * Fetches traffic incidents inside a rectangle from the Azure Maps traffic incident detail service
 * and deserializes them with Newtonsoft.Json. GetTrafficIncidents builds the bounding box and URI,
 * then GetIncidentsAsync downloads and parses the body. The inner method logs and rethrows, while
 * the outer one logs and turns every failure into a null result. The response types mirror the
 * service's compact JSON field names.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;

namespace DorsaTia.AzureMaps.Api
{
  public class TrafficApi
  {
    public static async Task<TrafficIncidentsResponse> GetTrafficIncidents(Position p1, Position p2, int zoom, string language, string key)
    {
      try
      {
        // Each value is written with seven decimals in invariant culture, so a decimal comma from
        // the current locale never reaches the query. The order is p1.y, p1.x, p2.y, p2.x: a p1
        // with x 13.4 and y 52.5 starts the box as 52.5000000,13.4000000.
        var boundingBox = $"{p1.y.ToString("0.0000000", CultureInfo.InvariantCulture)},{p1.x.ToString("0.0000000", CultureInfo.InvariantCulture)},{p2.y.ToString("0.0000000", CultureInfo.InvariantCulture)},{p2.x.ToString("0.0000000", CultureInfo.InvariantCulture)}";

        // zoom goes in as boundingZoom; style, projection and trafficmodelid are fixed for every
        // call.
        var dataUri = new Uri($"https://atlas.microsoft.com/traffic/incident/detail/json?api-version=1.0&style=s3&boundingbox={boundingBox}&boundingZoom={zoom}&projection=EPSG4326&trafficmodelid=-1&language={language}&subscription-key={key}");

        return await GetIncidentsAsync(dataUri);
      }
      catch (Exception ex)
      {
        System.Diagnostics.Trace.WriteLine($"TrafficApi.GetTrafficIncidents failed: {ex}", "Error");
      }

      // Reached only after a caught exception, so a null result means the request or parsing
      // failed, or the body itself deserialized to null.
      return null;
    }

    private static async Task<TrafficIncidentsResponse> GetIncidentsAsync(Uri uri)
    {
      try
      {
        var client = new HttpClient();

        // Blocks on Result for the response and throws on a non-success HTTP status.
        var response = client.GetAsync(uri).Result;
        response.EnsureSuccessStatusCode();
        var json = await response.Content.ReadAsStringAsync();
        return JsonConvert.DeserializeObject<TrafficIncidentsResponse>(json);
      }
      catch (Exception ex)
      {
        System.Diagnostics.Trace.WriteLine($"TrafficApi.GetIncidentsAsync failed: {ex}", "Error");
        throw;
      }
    }
  }

  public class TrafficIncidentsResponse
  {
    public TrafficModel tm { get; set; }
  }

  /// <summary>
  /// Both coordinates of each corner go into the bounding box in y-then-x order.
  /// </summary>
  public class Position
  {
    public double x { get; set; }
    public double y { get; set; }
  }

  public class Poi
  {
    public string id { get; set; }
    public Position p { get; set; }
    public int ic { get; set; }
    public int ty { get; set; }
    public int cs { get; set; }
    public string d { get; set; }
    public int dl { get; set; }
    public string sd { get; set; }
    public string ed { get; set; }
    public string c { get; set; }
    public string f { get; set; }
    public string t { get; set; }
    public int l { get; set; }
    public string r { get; set; }
  }

  public class TrafficModel
  {
    [JsonProperty("@id")]
    public string id { get; set; }
    public List<Poi> poi { get; set; }
  }

}
