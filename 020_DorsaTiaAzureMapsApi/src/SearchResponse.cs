/*
 * Data shapes for a geocoding search reply: a typed list of features whose properties carry the
 * match type, a confidence string, geocode points and the structured address.
 */
using System.Collections.Generic;

namespace DorsaTia.AzureMaps.Api
{
  public class SearchResponse
  {
    public string type { get; set; }
    public List<Feature> features { get; set; }
  }

  public class Address
  {
    public string locality { get; set; }
    public CountryRegion countryRegion { get; set; }
    public List<AdminDistrict> adminDistricts { get; set; }
    public string formattedAddress { get; set; }
    public string neighborhood { get; set; }
  }

  /// <summary>
  /// Only the short name of each administrative district is kept.
  /// </summary>
  public class AdminDistrict
  {
    public string shortName { get; set; }
  }

  public class CountryRegion
  {
    public string name { get; set; }
    public string ISO { get; set; }
  }

  /// <summary>
  /// Each geocode point pairs a geometry with how it was calculated and the usage types it serves.
  /// </summary>
  public class GeocodePoint
  {
    public string calculationMethod { get; set; }
    public List<string> usageTypes { get; set; }
    public Geometry geometry { get; set; }
  }

  public class Properties
  {
    public string type { get; set; }
    public string confidence { get; set; }
    public List<GeocodePoint> geocodePoints { get; set; }
    public Address address { get; set; }
  }
}
