/*
 * Notice that a location was found, with its name, page URL, map location and sender; unlike the
 * camping notice it carries no address.
 */
namespace DorsaTia.Messages;

public class StellplatzInfoLocationFoundMessage
{
    #region Public Constructors

    public StellplatzInfoLocationFoundMessage(object sender, string name, string url, Microsoft.Maps.MapControl.WPF.Location location)
    {
        Sender = sender;
        Name = name;
        Url = url;
        Location = location;
    }

    #endregion Public Constructors

    #region Public Properties

    public string Name { get; }

    public string Url { get; }

    public Microsoft.Maps.MapControl.WPF.Location Location { get; }

    public object Sender { get; }

    #endregion Public Properties
}
