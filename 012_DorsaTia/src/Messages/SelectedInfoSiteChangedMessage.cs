/*
 * Carries one URL string, which is fixed at construction.
 */
namespace DorsaTia.Messages
{
    public class SelectedInfoSiteChangedMessage
    {
        public string URL { get; }

        public SelectedInfoSiteChangedMessage(string url)
        {
            URL = url;
        }
    }
}
