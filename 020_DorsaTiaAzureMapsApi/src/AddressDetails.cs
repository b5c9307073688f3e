using System.Collections.Generic;

namespace DorsaTia.AzureMaps.Api
{
  /// <summary>
  /// Address of a search or reverse lookup result; freeformAddress is the full single-line form.
  /// </summary>
  public class AddressDetails
  {
    public string streetNumber { get; set; }
    public string streetName { get; set; }
    public string street { get; set; }
    public List<string> routeNumbers { get; set; }
    public string municipalitySubdivision { get; set; }
    public string municipality { get; set; }
    public string countrySecondarySubdivision { get; set; }
    public string countrySubdivision { get; set; }
    public string postalCode { get; set; }
    public string countryCode { get; set; }
    public string country { get; set; }
    public string countryCodeISO3 { get; set; }
    public string freeformAddress { get; set; }
    public string localName { get; set; }
  }
}
