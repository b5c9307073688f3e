namespace DorsaTia.Core.Gpx;

/// <summary>
/// Phone number of a point (Garmin gpxx:PhoneNumber, the category is its attribute).
/// </summary>
public class GpxPhone
{
    public string Number { get; set; }
    public string Category { get; set; }
}
