/*
 * Looks up the Wikipedia article for the locality at a map position and opens it in a browser
 * window owned by the main window. TryGetWikipediaInfosAsync reverse-geocodes the coordinates to
 * an address and passes its Locality to TryFindWikipediaPage. That method queries the MediaWiki
 * API by title and turns the first page id found into an article URL. Both methods log and swallow
 * every exception, so a failure at any step means no window and no error for the caller.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DorsaTia.Routing;
using DorsaTia.ViewModels;

namespace DorsaTia.Helpers
{
    public class WikipediaHelper
    {
        /// <summary>
        /// Does nothing when either coordinate is null, when no address is resolved, or when no
        /// page is found for the locality.
        /// </summary>
        public static async Task TryGetWikipediaInfosAsync(double? longitude, double? latitude)
        {
            try
            {
                if (longitude != null && latitude != null)
                {
                    var resolver = new WayPointResolver();
                    var address = await resolver.TryFindAddressAsync(longitude.Value, latitude.Value);
                    if (address != null)
                    {
                        var wikipediaUrl = TryFindWikipediaPage(address.Locality);
                        if (wikipediaUrl != null)
                        {
                            var browser = new Views.ModalBrowserView2("WikipediaView")
                            {
                                Url = wikipediaUrl.AbsoluteUri,
                                Owner = (Window)MainViewModel.GetMainWindow(),
                                Title = "Wikipedia",
                            };
                            browser.Show();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"WikipediaHelper.TryGetWikipediaInfos failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Returns null for an empty search term, an empty or unparsable response, no page carrying
        /// a pageid, or any failure. The download is synchronous, so the calling thread waits for
        /// the whole HTTP round trip.
        /// </summary>
        public static Uri TryFindWikipediaPage(string searchItem)
        {
            try
            {
                if (string.IsNullOrEmpty(searchItem))
                {
                    return null;
                }
                // Only spaces are rewritten, to underscores as in article titles; for example "New
                // York" is sent as New_York.
                string query = $"https://en.wikipedia.org/w/api.php?format=json&action=query&titles={searchItem.Replace(" " , "_")}";
                string result = null;
                using (var webClient = new System.Net.WebClient())
                {
                    // wikimedia foundation needs a proper user agent, see https://w.wiki/4wJS
                    webClient.Headers.Add("User-Agent", "Dorsatia/7.x (https://routeplanner.example; contact@routeplanner.example)");
                    result = webClient.DownloadString(query);
                }
                if (!string.IsNullOrEmpty(result))
                {
                    string wikipediaPageId = null;
                    //pages.523384.title:"Mars"
                    dynamic json = JsonConvert.DeserializeObject(result);
                    if (json is JObject)
                    {
                        // The pages object is keyed by page id, each key holding an object with
                        // that page's fields. The null-conditional calls give null when query or
                        // pages is absent.
                        var pages = ((JObject)json).SelectToken("query")?.SelectToken("pages");
                        if (pages != null)
                        {
                            var pageChildren = pages.Children();
                            foreach (var pageChild in pageChildren)
                            {
                                if (pageChild.Children().Any())
                                {
                                    foreach (var pageProperty in pageChild.Children())
                                    {
                                        if (pageProperty.HasValues)
                                        {
                                            // A title with no article comes back under a negative
                                            // key without a pageid, so the empty check skips it
                                            // and the loop moves on. The first id found, for
                                            // example 523384, becomes a curid URL carrying 523384.
                                            wikipediaPageId = pageProperty.SelectToken("pageid")?.ToString();
                                            if (!string.IsNullOrEmpty(wikipediaPageId))
                                            {
                                                return new Uri($"https://en.wikipedia.org/?curid={wikipediaPageId}");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"WikipediaHelper.TryFindWikipediaPage failed: {ex}", "Error");
            }

            return null;
        }
    }
}
