using Newtonsoft.Json;
using System.Collections.Generic;

namespace DorsaTia.AzureMaps.Api.RouteResponse
{
  /// <summary>
  /// A calculated route; each leg runs between two consecutive waypoints.
  /// </summary>
  public class Route
  {
    [JsonProperty("legs")]
    public List<RouteLeg> Legs { get; set; }
  }

  /// <summary>
  /// The points of one leg, in driving order.
  /// </summary>
  public class RouteLeg
  {
    [JsonProperty("points")]
    public List<LatLongPair> Points { get; set; }
  }

  public class LatLongPair
  {
    [JsonProperty("latitude")]
    public double Latitude { get; set; }

    [JsonProperty("longitude")]
    public double Longitude { get; set; }
  }
}
