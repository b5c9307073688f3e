/*
 * Request to open a website at the given URL, which is stored exactly as passed.
 */
namespace DorsaTia.Messages
{
    public class OpenWebsiteMessage
    {
        #region Public Constructors

        public OpenWebsiteMessage(string url)
        {
            Url = url;
        }

        #endregion Public Constructors

        #region Public Properties

        public string Url { get; }

        #endregion Public Properties
    }
}
