/*
 * Opens a TripAdvisor search for the place at the given coordinates in a browser window owned by
 * the main window. The coordinates are first resolved to an address through WayPointResolver, and
 * the URL-encoded locality and country or region form the search query. Missing coordinates or no
 * address end silently, and any exception is only traced.
 */
using BingMapsRESTToolkit;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using DorsaTia.Models;
using DorsaTia.Routing;
using DorsaTia.ViewModels;
using DorsaTia.Views;

namespace DorsaTia.Helpers
{
    class TripAdvisorHelper
    {
        public static async Task TryGetInfosAsync(double? longitude, double? latitude)
        {
            try
            {
                if (longitude.HasValue &&
                    latitude.HasValue)
                {
                    WayPointResolver wpr = new WayPointResolver();

                    var res = await wpr.TryFindAddressAsync((double)longitude, (double)latitude);
                    if (res != null)
                    {
                        // A null Locality or CountryRegion encodes to null and concatenates as
                        // empty, leaving that side of the "+" blank in the query.
                        var reqLocality = HttpUtility.UrlEncode(res.Locality);
                        var reqRegion = HttpUtility.UrlEncode(res.CountryRegion);
                        var url = "https://www.tripadvisor.com/Search?q=" + reqLocality + "+" + reqRegion;
                        var browser = new ModalBrowserView2("TripAdvisor");
                        browser.Title = "Trip Advisor";
                        browser.Owner = MainViewModel.GetMainWindow();
                        browser.Url = url;
                        browser.Show();
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("TripAdvisorHelper.TryGetInfos failed: {0}", ex), "Error");
            }
        }
    }
}
