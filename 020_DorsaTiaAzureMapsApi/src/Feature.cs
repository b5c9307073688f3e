using System.Collections.Generic;

namespace DorsaTia.AzureMaps.Api
{
  /// <summary>
  /// One result of a geocoding response: a point geometry and the properties describing it.
  /// </summary>
  public class Feature
  {
    public string type { get; set; }
    public Geometry geometry { get; set; }
    public Properties properties { get; set; }
  }

  /// <summary>
  /// GeoJSON point; coordinates are [longitude, latitude].
  /// </summary>
  public class Geometry
  {
    public string type { get; set; }
    public List<double> coordinates { get; set; }
  }
}
