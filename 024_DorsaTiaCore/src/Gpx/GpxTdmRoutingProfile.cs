namespace DorsaTia.Core.Gpx;

/// <summary>
/// The routing profile a TDM export carries with a route (name, provider and the routing options
/// as free text).
/// </summary>
public class GpxTdmRoutingProfile
{
    public string Name { get; set; }
    public string Provider { get; set; }
    public string TravelMode { get; set; }
    public string Optimization { get; set; }
    public string Preference { get; set; }
    public string Avoids { get; set; }

    /// <summary>True when all six text fields are null or empty.</summary>
    public bool IsEmpty =>
        string.IsNullOrEmpty(Name)
        && string.IsNullOrEmpty(Provider)
        && string.IsNullOrEmpty(TravelMode)
        && string.IsNullOrEmpty(Optimization)
        && string.IsNullOrEmpty(Preference)
        && string.IsNullOrEmpty(Avoids);
}
