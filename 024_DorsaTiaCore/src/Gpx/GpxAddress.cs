namespace DorsaTia.Core.Gpx;

/// <summary>
/// Postal address of a point (Garmin gpxx:Address).
/// </summary>
public class GpxAddress
{
    public string StreetAddress { get; set; }
    public string City { get; set; }
    public string State { get; set; }
    public string Country { get; set; }
    public string PostalCode { get; set; }
}
