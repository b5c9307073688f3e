/*
 * Data shapes for a reverse address search reply: a summary with query time and result count, plus
 * one entry per matched address holding its id, position string and details.
 */
using System.Collections.Generic;

namespace DorsaTia.AzureMaps.Api
{
  public class AddressReverseSearchResponse
  {
    public AddressReverseSearchSummary summary { get; set; }
    public List<AddressData> addresses { get; set; }
  }

  public class AddressReverseSearchSummary
  {
    public int queryTime { get; set; }
    public int numResults { get; set; }
  }

  public class AddressData
  {
    public string id { get; set; }
    public string position { get; set; }
    public AddressDetails address { get; set; }
  }
}
