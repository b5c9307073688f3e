using System.Collections.Generic;

namespace DorsaTia.AzureMaps.Api
{
  /// <summary>
  /// Header of a place search response: what was asked and how many results came back.
  /// </summary>
  public class Summary
  {
    public string query { get; set; }
    public string queryType { get; set; }
    public int queryTime { get; set; }
    public int numResults { get; set; }
    public int offset { get; set; }
    public int totalResults { get; set; }
    public int fuzzyLevel { get; set; }
    public GeoBias geoBias { get; set; }
  }

  /// <summary>
  /// One place of a place search response: the POI data, its address and its position in latitude and longitude.
  /// </summary>
  public class POISearchResult
  {
    public string type { get; set; }
    public string id { get; set; }
    public double score { get; set; }
    public double dist { get; set; }
    public POIData poi { get; set; }
    public AddressDetails address { get; set; }
    public POIPosition position { get; set; }
    public Viewport viewport { get; set; }
    public List<EntryPoint> entryPoints { get; set; }
  }
}
