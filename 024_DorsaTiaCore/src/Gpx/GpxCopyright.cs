namespace DorsaTia.Core.Gpx;

/// <summary>
/// Copyright holder, year and licence of the file.
/// </summary>
public class GpxCopyright
{
    public string Author { get; set; }
    public int? Year { get; set; }
    public string Licence { get; set; }
}
