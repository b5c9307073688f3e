namespace DorsaTia.Core.Gpx;

/// <summary>
/// A link element (href attribute, text and type children).
/// </summary>
public class GpxLink
{
    public string Href { get; set; }
    public string Text { get; set; }
    public string MimeType { get; set; }

    public GpxLink() { }

    public GpxLink(string href, string text = null)
    {
        Href = href;
        Text = text;
    }

    /// <summary>
    /// The href as an absolute Uri; null when it is missing or not absolute.
    /// </summary>
    public Uri Uri => Uri.TryCreate(Href, UriKind.Absolute, out var uri) ? uri : null;
}
