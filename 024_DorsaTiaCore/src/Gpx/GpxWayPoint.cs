namespace DorsaTia.Core.Gpx;

/// <summary>
/// A wpt element.
/// </summary>
public class GpxWayPoint : GpxPoint
{
    /// <summary>Postal address (gpxx:Address).</summary>
    public GpxAddress Address { get; set; }

    /// <summary>Phone of the TDM POI extension (tdmr:Poi/Phone); read only.</summary>
    public string TdmrPhone { get; set; }

    /// <summary>Base64 PNG of the POI's own symbol from the TDM symbol catalog; read only.</summary>
    public string TdmrSymbolBase64 { get; set; }

    public GpxWayPoint() { }

    public GpxWayPoint(double latitude, double longitude) : base(latitude, longitude) { }

    public new GpxWayPoint Clone()
    {
        var copy = new GpxWayPoint();
        CopyTo(copy);
        copy.Address = Address;
        copy.TdmrPhone = TdmrPhone;
        copy.TdmrSymbolBase64 = TdmrSymbolBase64;
        return copy;
    }
}
