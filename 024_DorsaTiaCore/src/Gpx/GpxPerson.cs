namespace DorsaTia.Core.Gpx;

/// <summary>
/// A person or organisation (metadata author).
/// </summary>
public class GpxPerson
{
    public string Name { get; set; }
    public GpxEmail Email { get; set; }
    public GpxLink Link { get; set; }
}
