/*
 * Notice that the Street View URL changed, carrying the new URL.
 */
namespace DorsaTia.Messages;
public class StreetviewUrlChangedMessage
{
    #region Public Constructors

    public StreetviewUrlChangedMessage(string streetViewUrl)
    {
        StreetViewUrl = streetViewUrl;
    }

    #endregion Public Constructors

    #region Public Properties

    public string StreetViewUrl { get; }

    #endregion Public Properties
}
