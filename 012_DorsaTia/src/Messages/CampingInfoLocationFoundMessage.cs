/*
 * Notice that a camping site location was found, with its name, address, page URL, map location
 * and sender.
 */
namespace DorsaTia.Messages;

public class CampingInfoLocationFoundMessage
{
    #region Public Constructors

    public CampingInfoLocationFoundMessage(object sender, string name, string address, string url,
        Microsoft.Maps.MapControl.WPF.Location location)
    {
        Sender = sender;
        Name = name;
        Address = address;
        Url = url;
        Location = location;
    }

    #endregion Public Constructors

    #region Public Properties

    public string Name { get; }

    /// <summary>
    /// Unlike the other properties this one is settable, so a receiver can replace the address
    /// after construction.
    /// </summary>
    public string Address { get; set; }

    public string Url { get; }

    public Microsoft.Maps.MapControl.WPF.Location Location { get; }

    public object Sender { get; }

    #endregion Public Properties
}
