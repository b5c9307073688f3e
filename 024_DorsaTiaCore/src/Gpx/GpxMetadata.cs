namespace DorsaTia.Core.Gpx;

/// <summary>
/// The metadata element of a GPX file.
/// </summary>
public class GpxMetadata
{
    public string Name { get; set; }
    public string Description { get; set; }
    public GpxPerson Author { get; set; }
    public GpxCopyright Copyright { get; set; }
    public GpxLink Link { get; set; }
    public DateTime? Time { get; set; }
    public string Keywords { get; set; }
    public GpxBounds Bounds { get; set; }

    /// <summary>
    /// A deep copy: author, copyright, link and bounds are copied too.
    /// </summary>
    public GpxMetadata Clone()
    {
        return new GpxMetadata
        {
            Name = Name,
            Description = Description,
            Author = Author == null ? null : new GpxPerson
            {
                Name = Author.Name,
                Email = Author.Email == null ? null : new GpxEmail { Id = Author.Email.Id, Domain = Author.Email.Domain },
                Link = CloneLink(Author.Link)
            },
            Copyright = Copyright == null ? null : new GpxCopyright { Author = Copyright.Author, Year = Copyright.Year, Licence = Copyright.Licence },
            Link = CloneLink(Link),
            Time = Time,
            Keywords = Keywords,
            Bounds = Bounds == null ? null : new GpxBounds
            {
                MinLatitude = Bounds.MinLatitude,
                MinLongitude = Bounds.MinLongitude,
                MaxLatitude = Bounds.MaxLatitude,
                MaxLongitude = Bounds.MaxLongitude
            }
        };
    }

    /// <summary>
    /// Used for both the metadata link and the author's link. MimeType is set after construction
    /// because the constructor takes only href and text.
    /// </summary>
    private static GpxLink CloneLink(GpxLink link) =>
        link == null ? null : new GpxLink(link.Href, link.Text) { MimeType = link.MimeType };
}
