namespace DorsaTia.Core.Gpx;

/// <summary>
/// Attributes of the gpx root element.
/// </summary>
public class GpxAttributes
{
    public string Version { get; set; }
    public string Creator { get; set; }
}
