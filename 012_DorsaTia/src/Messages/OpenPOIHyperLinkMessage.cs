/*
 * Request to open a POI's link at a URL, using the given browser mode.
 */
namespace DorsaTia.Messages
{
    public class OpenPOIHyperLinkMessage
    {
        #region Public Constructors

        public OpenPOIHyperLinkMessage(string url, WebBrowserMode browserMode)
        {
            Url = url;
            BrowserMode = browserMode;
        }

        #endregion Public Constructors

        #region Public Properties

        public string Url { get; }

        public WebBrowserMode BrowserMode { get; }

        #endregion Public Properties
    }
}
