/*
 * Supplies API keys for the map, routing and address services the app calls, preferring a key the
 * user has entered in application settings and falling back to a built-in key otherwise. Callers
 * reach the single lazily created instance through Current and ask by service type, by request
 * URL, or through ApiKeyCesium. Open and Close toggle IsOpen and reset an in-memory KeyStore
 * collection, which Refresh empties or recreates. GetGoogleMapsSessionKey uses the Google Maps key
 * to request a map tile session and returns the parsed response or null.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using System.Runtime.Serialization.Json;
using System.Diagnostics;
using System.Net.Http;
using System.Text.Json;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Contracts;

namespace DorsaTia.Managers
{
    public class ApiKeyManager
    {
        private static ApiKeyManager current;
        public ApiKey SessionKey { get; private set; }
        /// <summary>
        /// Each session key flag is a plain null check, so an empty string still counts as present.
        /// </summary>
        public bool HasSessionKey { get { return (SessionKey != null); } }
        public string SessionKeyGoogleMapsRoad { get; private set; }
        public string SessionKeyGoogleMapsTerrain { get; private set; }
        public string SessionKeyGoogleMapsHybrid { get; private set; }
        public bool HasSessionKeyGoogleMapsRoad { get { return (SessionKeyGoogleMapsRoad != null); } }

        public bool HasSessionKeyGoogleMapsTerrain { get { return (SessionKeyGoogleMapsTerrain != null); } }
        public bool HasSessionKeyGoogleMapsHybrid { get { return (SessionKeyGoogleMapsHybrid != null); } }
        /// <summary>
        /// Null after Close until Refresh, directly or through Open, recreates it.
        /// </summary>
        private ObservableCollection<ApiKey> KeyStore { get; set; }
        public bool IsOpen { get; set; }
        public static ApiKeyManager Current
        {
            get
            {
                if (current == null)
                {
                    current = new ApiKeyManager();
                }

                return current;
            }
        }

        /// <summary>
        /// Built-in fallback values, returned only when the matching personal setting is null or
        /// empty.
        /// </summary>
        private string CesiumAccessToken = "YOUR_CESIUM_ACCESS_TOKEN";

        private string ApiKeyAzureMaps = "YOUR_AZURE_MAPS_API_KEY";
        private string ApiKeyHereMaps = "YOUR_HERE_MAPS_API_KEY";
        private string ApiKeyGoogleMaps = "YOUR_GOOGLE_MAPS_API_KEY";
        private string ApiKeyGraphHopper = "YOUR_GRAPHHOPPER_API_KEY";
        private string ApiKeyWhatThereWords = "YOUR_WHAT3WORDS_API_KEY";

        private ApiKeyManager()
        {
            KeyStore = new ObservableCollection<ApiKey>();
            IsOpen = false;
        }

        /// <summary>
        /// Only the first call after construction or Close runs Refresh; later calls just return
        /// true.
        /// </summary>
        public bool Open()
        {
            if (IsOpen == false)
            {                                
                Refresh();
                IsOpen = true;
            }

            return IsOpen;
        }

        /// <summary>
        /// Leaves KeyStore null, so Refresh must recreate it before use; Open does this through
        /// Refresh.
        /// </summary>
        public void Close()
        {
            IsOpen = false;
            this.KeyStore.Clear();
            this.KeyStore = null;
        }

        internal void Refresh()
        {
            if (this.KeyStore == null)
            {
                this.KeyStore = new ObservableCollection<ApiKey>();
            }

            this.KeyStore.Clear();
        }               

        /// <summary>
        /// Synchronous: blocks the calling thread on the POST and on reading the response. Returns
        /// null for a null request or on any exception, which is written to the trace under the
        /// "Error" category.
        /// </summary>
        private DorsaTia.GoogleMaps.Api.CreateSessionResponse GetGoogleMapsSessionKey(DorsaTia.GoogleMaps.Api.CreateSessionRequest request)
        {
            try
            {
                if (request == null)
                {
                    return null;
                }

                // The key goes in the query string and comes from GetApiKeyByType, so a personal
                // Google Maps key overrides the built-in one.
                var url = "https://tile.googleapis.com/v1/createSession?key=" + ApiKeyManager.Current.GetApiKeyByType(ApiKeyType.GoogleMaps);
                var uri = new Uri(url);

                var json = Newtonsoft.Json.JsonConvert.SerializeObject(request, Newtonsoft.Json.Formatting.None);

                HttpClient client = new HttpClient();
                var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                
                // The body is parsed regardless of status code. Anything that does not deserialize
                // to CreateSessionResponse either throws into the catch below or yields null from
                // the 'as' cast.
                using (var stream = client.PostAsync(uri, content).Result.Content.ReadAsStreamAsync().Result)
                {
                    DataContractJsonSerializer deserializer = new DataContractJsonSerializer(typeof(DorsaTia.GoogleMaps.Api.CreateSessionResponse));
                    var responseObject = deserializer.ReadObject(stream) as DorsaTia.GoogleMaps.Api.CreateSessionResponse;

                    return responseObject;
                }                
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("GetGoogleMapsSessionKey failed: {0}", ex), "Error");
            }

            return null;
        }

        /// <summary>
        /// A whitespace-only personal token is not empty and is therefore returned as the key.
        /// </summary>
        public string ApiKeyCesium
        {
            get
            {
                if (!string.IsNullOrEmpty(Settings.Default.PersonalCesiumAccessToken))
                {
                    return Settings.Default.PersonalCesiumAccessToken;
                }
                else
                {
                    return this.CesiumAccessToken;
                }
            }
        }

        internal string GetApiKeyByUrl(string url)
        {
            try
            {
                if (string.IsNullOrEmpty(url))
                {
                    return string.Empty;
                }

                if (url.ToLowerInvariant().Contains("hereapi.com"))
                {
                    if (!string.IsNullOrEmpty(Settings.Default.PersonalHereMapsApiKey))
                    {
                        return Settings.Default.PersonalHereMapsApiKey;
                    }
                    else
                    {
                        return ApiKeyHereMaps;
                    }
                }

                if (url.ToLowerInvariant().Contains("atlas.microsoft.com"))
                {
                    if (!string.IsNullOrEmpty(Settings.Default.PersonalAzureMapsApiKey))
                    {
                        return Settings.Default.PersonalAzureMapsApiKey;
                    }
                    else
                    {
                        return ApiKeyAzureMaps;
                    }
                }

                if (url.ToLowerInvariant().Contains("graphhopper.com"))
                {
                    if (!string.IsNullOrEmpty(Settings.Default.PersonalGraphHopperMapsApiKey))
                    {
                        return Settings.Default.PersonalGraphHopperMapsApiKey;
                    }
                    else
                    {
                        return ApiKeyGraphHopper;
                    }
                }                
            }
            catch (Exception ex)
            {
                Trace.WriteLine("GetApiKeyByUrl failed: " + ex.Message, "Error");
            }

            return string.Empty;
        }

        /// <summary>
        /// Follows the same personal-over-built-in rule as GetApiKeyByUrl, selected by enum value.
        /// A value with no case returns an empty string.
        /// </summary>
        internal string GetApiKeyByType(ApiKeyType type)
        {
            try
            {
                switch (type)
                {
                    case ApiKeyType.AzureMaps:

                        if (!string.IsNullOrEmpty(Settings.Default.PersonalAzureMapsApiKey))
                        {
                            return Settings.Default.PersonalAzureMapsApiKey;
                        }
                        else
                        {
                            return ApiKeyAzureMaps;
                        }

                    case ApiKeyType.HereMaps:

                        if (!string.IsNullOrEmpty(Settings.Default.PersonalHereMapsApiKey))
                        {
                            return Settings.Default.PersonalHereMapsApiKey;
                        }
                        else
                        {
                            return ApiKeyHereMaps;
                        }

                    case ApiKeyType.GoogleMaps:

                        if (!string.IsNullOrEmpty(Settings.Default.PersonalGoogleMapsApiKey))
                        {
                            return Settings.Default.PersonalGoogleMapsApiKey;
                        }
                        else
                        {
                            return ApiKeyGoogleMaps;
                        }

                    case ApiKeyType.GraphHopper:
                        if (!string.IsNullOrEmpty(Settings.Default.PersonalGraphHopperMapsApiKey))
                        {
                            return Settings.Default.PersonalGraphHopperMapsApiKey;
                        }
                        else
                        {
                            return ApiKeyGraphHopper;
                        }

                    // No settings override exists for this service, so the built-in key is always
                    // returned.
                    case ApiKeyType.WhatThreeWords:
                        
                        return ApiKeyWhatThereWords;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("GetApiKeyByType failed: " + ex.Message, "Error");                
            }

            return string.Empty;
        }
    }
}
