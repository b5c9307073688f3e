/*
 * Immutable holder pairing a URL with its display text and a UI culture name, all fixed once by
 * the constructor.
 */
namespace DorsaTia.Core.Models
{
    public class BrowserFavorite
    {
        public string Url { get; }
        public string DisplayText { get; }
        public string UiCulture { get; }

        public BrowserFavorite(string url, string displayText, string uiCulture)
        {
            this.Url = url;
            this.DisplayText = displayText;
            this.UiCulture = uiCulture;
        }
    }
}
