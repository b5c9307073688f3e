/*
 * Reports ad clicks to the cloud service in the background so the caller never waits on the
 * network. A single lazily created instance is reached through Current. ProcessAdClick checks the
 * offline flag on the main view model and, when online, hands the work to ProcessAdClickCore on a
 * thread-pool task. That method builds the endpoint from MainViewModel.CloudBaseUrl, fills a click
 * request with the ad URL, key and current UI culture ISO code, and awaits
 * PostAdClickRequestAsync. Every exception along the way is caught and dropped, so a click report
 * never raises to the UI.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using DorsaTia.Contracts;
using DorsaTia.Models;
using DorsaTia.ViewModels;
using AdClickRequest = DorsaTia.Contracts.AdClickRequest;

namespace DorsaTia.Managers
{
    /// <summary>
    /// Manage tracking data that we use 
    /// to calculate and present data for our Ad hoster programs "Affiliate dashboard"
    /// </summary>
    public class AdManager
    {
        private static AdManager current;
        public static AdManager Current
        {
            get
            {
                if (current == null)
                {
                    current = new AdManager();
                }

                return current;
            }
        }
        
        private AdManager()
        {                  
        }

        /// <summary>
        /// Returns at once: the task started here is not awaited, so exceptions inside it surface
        /// only in ProcessAdClickCore's own handler.
        /// </summary>
        internal void ProcessAdClick(string adUrl, string key)
        {
            try
            {
                if (MainViewModel.Current.IsOfflineModeActive == false)
                {
                    Task.Run(() => ProcessAdClickCore(adUrl, key));
                }
            }
            catch (Exception)
            {
            }
        }

        private async void ProcessAdClickCore(string adUrl, string key)
        {
            try
            {
                // Built by plain string concatenation, so the path is only well formed if
                // CloudBaseUrl ends with '/'.
                var url = MainViewModel.CloudBaseUrl + "api/adclick/";
                var uri = new Uri(url);
                
                var request = new AdClickRequest()
                {
                    Action = AdClickRequest.ActionEnum.Click,
                    Url = adUrl,
                    Key = key,
                    ISOCode = UiCulture.CurrentCulture.ISOCode,
                };

                var response = await PostAdClickRequestAsync(uri, request);

                if (response != null)
                {
                    var error = response.HasError;
                }
            }
            catch (Exception)
            {
            }
        }

        private async Task<DorsaTia.Contracts.AdClickResponse> PostAdClickRequestAsync(Uri uri, DorsaTia.Contracts.AdClickRequest request)
        {
            HttpClient client = new HttpClient();

            var requestJson = Newtonsoft.Json.JsonConvert.SerializeObject(request);

            var response = await client.PostAsJsonAsync(uri, requestJson);

            // The body is read whatever the status code. A body DataContractJsonSerializer cannot
            // parse throws, and the 'as' cast yields null for a non-matching object; the caller
            // handles both.
            using (var stream = await response.Content.ReadAsStreamAsync())
            {
                DataContractJsonSerializer deserializer = new DataContractJsonSerializer(typeof(DorsaTia.Contracts.AdClickResponse));
                var responseObject = deserializer.ReadObject(stream) as DorsaTia.Contracts.AdClickResponse;

                return responseObject;
            }
        }
    }
}
