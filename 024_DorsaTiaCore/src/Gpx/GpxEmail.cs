namespace DorsaTia.Core.Gpx;

/// <summary>
/// An email element, split into id and domain as GPX 1.1 writes it.
/// </summary>
public class GpxEmail
{
    public string Id { get; set; }
    public string Domain { get; set; }
}
