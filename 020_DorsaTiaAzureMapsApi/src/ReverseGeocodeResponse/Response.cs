using System.Collections.Generic;

namespace DorsaTia.AzureMaps.Api.ReverseGeocodeResponse
{
  /// <summary>
  /// Response of the reverse geocoding service (GeoJSON feature collection); property names match the
  /// JSON keys as written, so it can be read by name. The features share the geocoding response classes.
  /// </summary>
  public class Response
  {
    public string type { get; set; }
    public List<Feature> features { get; set; }
  }
}
