/*
 * Data shapes for a point-of-interest search reply: a summary and a list of results, with
 * supporting types for brands, category ids, classifications, entry points, a bias point and a
 * viewport.
 */
using System.Collections.Generic;

namespace DorsaTia.AzureMaps.Api
{
  public class POISearchResponse
  {
    public Summary summary { get; set; }
    public List<POISearchResult> results { get; set; }
  }

  public class Brand
  {
    public string name { get; set; }
  }

  public class BtmRightPoint
  {
    public double lat { get; set; }
    public double lon { get; set; }
  }

  public class CategorySet
  {
    public int id { get; set; }
  }

  /// <summary>
  /// names holds the classification's name once per locale, told apart by nameLocale.
  /// </summary>
  public class Classification
  {
    public string code { get; set; }
    public List<Name> names { get; set; }
  }

  public class EntryPoint
  {
    public string type { get; set; }
    public Position position { get; set; }
  }

  public class GeoBias
  {
    public double lat { get; set; }
    public double lon { get; set; }
  }

  public class Name
  {
    public string nameLocale { get; set; }
    public string name { get; set; }
  }

  /// <summary>
  /// categorySet carries numeric category ids, while categories carries plain strings.
  /// </summary>
  public class POIData
  {
    public string name { get; set; }
    public string phone { get; set; }
    public List<CategorySet> categorySet { get; set; }
    public string url { get; set; }
    public List<string> categories { get; set; }
    public List<Classification> classifications { get; set; }
    public List<Brand> brands { get; set; }
  }

  public class POIPosition
  {
    public double lat { get; set; }
    public double lon { get; set; }
  }

  public class TopLeftPoint
  {
    public double lat { get; set; }
    public double lon { get; set; }
  }

  /// <summary>
  /// Bounding box of a result, given as two corner points, top-left and bottom-right, each a
  /// lat/lon pair.
  /// </summary>
  public class Viewport
  {
    public TopLeftPoint topLeftPoint { get; set; }
    public BtmRightPoint btmRightPoint { get; set; }
  }
}
