/*
 * Finds points of interest through several online services, converts their answers into
 * PoiViewModel objects, and moves POIs between files, the database, the map and a connected
 * device. Each search builds a request URL and fetches it synchronously with a GetResponse method,
 * which catches every error and returns null or default. The result then goes to a
 * ProcessEntityElements method that maps each entry through a GetPOIFrom method and drops entries
 * that fail. RunPowerSearch, RunPowerSearchHERE and FindPOIByRadius pick a provider from the
 * current map family and the settings, and speed cameras are queried through Overpass. Imports
 * read a file, optionally enrich each POI and store it through ImportPOI; exports write CSV or GPI
 * files directly or run GPSBabel with a six-second limit. Shared state lives in the type, category
 * and icon managers, the database context passed in, and a static default GPI icon that is loaded
 * once.
 */
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using Microsoft.WindowsAPICodePack.Dialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Device.Location;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;
using System.Windows.Controls;
using System.Threading.Tasks;
using DorsaTia.MapRendering;
using DorsaTia.AzureMaps.Api;
using DorsaTia.CustomControls;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.GoogleMaps.Api;
using DorsaTia.GPIWriterReader;
using DorsaTia.HERE.Api;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Routing;
using DorsaTia.ViewModels;
using DorsaTia.Views;
using DorsaTia.Controls;
using DorsaTia.Valhalla;

using static DorsaTia.DataModel.GpxDataModel;
using POIEntityType = DorsaTia.Models.POIEntityType;
using Process = System.Diagnostics.Process;
using Action = System.Action;
using DorsaTia.Contracts;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Provides methods to manage POIs.
    /// </summary>
    [Localizable(true)]
    public class POIHelper
    {
        /// <summary>
        /// Queries the Azure Maps nearby search around the location and maps the results. The
        /// radius is multiplied by 1000 for the radius parameter, so 0.05 becomes 50. Coordinates
        /// are printed with six decimals in the invariant culture, so a UI culture that writes
        /// decimal commas cannot corrupt the query. The language comes from the UI culture, and the
        /// temporary flag is passed on to the type and category managers.
        /// </summary>
        private static List<PoiViewModel> FindPOIsByRadiusAzureMaps(MainViewModel mainViewModel, Location location, double radius, int maxItems, bool isTemporaryTypeAndCategoryEnabled = false)
        {
            return ProcessEntityElementsAzureMaps(POIHelper.GetResponseAzureMaps<POISearchResponse>($"https://atlas.microsoft.com/search/nearby/json?api-version=1.0&lat={location.Latitude.ToString("0.000000", CultureInfo.InvariantCulture)}&lon={location.Longitude.ToString("0.000000", CultureInfo.InvariantCulture)}" + string.Format("&radius={0}", radius * 1000) + string.Format("&limit={0}", maxItems) + $"&language={UiCulture.CurrentCulture.ISOCode}&subscription-key={ApiKeyManager.Current.GetApiKeyByType(ApiKeyType.AzureMaps)}"), isTemporaryTypeAndCategoryEnabled);
        }

        /// <summary>
        /// Gets the response content from specific Azure requests.
        /// </summary>
        /// <typeparam name="T">Type of an object that represents the specific response.</typeparam>
        /// <param name="requestUrl">Request-Url and Request-Parameters.</param>
        /// <returns></returns>
        public static T GetResponseAzureMaps<T>(string requestUrl)
        {
            // Issues a blocking GET, reads the whole body as UTF-8 and deserializes it into T with
            // Json.NET. Any failure on the way is only traced: a network error, a non-success
            // status (which GetResponse raises as WebException) or malformed JSON. The method then
            // returns default(T), which is null for the response classes used here, so callers
            // test for null instead of catching exceptions.
            try
            {
                Stream stream = ((HttpWebRequest)WebRequest.Create(requestUrl)).GetResponse().GetResponseStream();
                if (stream != null && stream.CanRead)
                {
                    using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        string content = reader.ReadToEnd();
                        // An empty body also yields default(T) rather than a deserialized object.
                        if (!string.IsNullOrEmpty(content))
                        {
                            return JsonConvert.DeserializeObject<T>(content);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("POIHelperGoogleMaps.GetResponseGoogleMaps failed: {0}", ex), "Error");
            }
            return default;
        }

        /// <summary>
        /// Converts each Azure result into a PoiViewModel and drops results whose mapping returns
        /// null. A null response, such as after a failed request, gives an empty list rather than
        /// null. An exception while iterating, for example over a null results collection, is
        /// traced, and the items collected so far are returned.
        /// </summary>
        private static List<PoiViewModel> ProcessEntityElementsAzureMaps(POISearchResponse response, bool isTemporaryTypeAndCategoryEnabled)
        {
            List<PoiViewModel> items = new List<PoiViewModel>();

            if (response == null)
            {
                return items;
            }

            try
            {
                foreach (POISearchResult item in response.results.ToList())
                {
                    PoiViewModel poi = GetPOIFromDiscoverItem(item, isTemporaryTypeAndCategoryEnabled);
                    if (poi != null)
                    {
                        items.Add(poi);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("POIHelper.ProcessEntityElements failed: {0}", ex), "Error");
            }

            return items;
        }

        /// <summary>
        /// Maps one Azure result to a new POI with a fresh GUID. The name, phone and URL come from
        /// the poi part, the coordinates from position and the address from the free-form address.
        /// A missing part, such as a null poi object, raises inside the try, and the method returns
        /// null for that result.
        /// </summary>
        private static PoiViewModel GetPOIFromDiscoverItem(AzureMaps.Api.POISearchResult item, bool isTemporaryTypeAndCategoryEnabled)
        {
            try
            {
                PoiViewModel poi = new PoiViewModel
                {
                    GUID = Guid.NewGuid().ToString(),
                    Name = item.poi.name,
                    Location = new Location()
                    {
                        Latitude = item.position.lat,
                        Longitude = item.position.lon
                    },
                    Address = item.address.freeformAddress
                };

                // Website values that already start with http are kept; the comparison is in lower
                // case, so HTTP and https match too. Any other non-empty value gets the https
                // scheme prefixed, so a bare host name becomes a usable link.
                if (!string.IsNullOrEmpty(item.poi.url))
                {
                    if (item.poi.url.ToLowerInvariant().StartsWith("http"))
                    {
                        poi.WebSite = item.poi.url;
                    }
                    else
                    {
                        poi.WebSite = "https://" + item.poi.url;
                    }
                }

                poi.Phone = item.poi.phone;

                // Every Azure POI gets the type named Azure Maps, which is created if missing. The
                // temporary flag is forwarded to the manager together with the name.
                poi.POIType = POITypeManager.Current.GetItemAddIfNotExists("Azure Maps", isTemporaryTypeAndCategoryEnabled);

                if (!item.poi.categorySet.IsNullOrEmpty())
                {
                    // The Azure category list is opened on first need with the Azure key and the
                    // UI language. The call waits synchronously through Wait, so the first result
                    // that has categories blocks the calling thread until the list is loaded;
                    // later results reuse the open manager.
                    if (!POICategoryManagerAzure.Current.IsOpen)
                    {
                        POICategoryManagerAzure.Current.Open(ApiKeyManager.Current.GetApiKeyByType(ApiKeyType.AzureMaps), UiCulture.CurrentCulture.ISOCode).Wait();
                    }
                    // Only the first category of the set is used. Its id is translated into a
                    // name, and that name becomes the POI category, created if missing. When no
                    // name is found, the POI keeps no category.
                    var categoryId = item.poi.categorySet.FirstOrDefault()?.id;
                    if (categoryId != null)
                    {
                        string categoryName = POICategoryManagerAzure.Current.TryFindCategoryNameById(categoryId.Value);
                        if (!string.IsNullOrEmpty(categoryName))
                        {
                            poi.POICategory = POICategoryManager.Current.GetItemAddIfNotExists(categoryName, isTemporaryTypeAndCategoryEnabled);
                        }
                    }
                }

                return poi;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("GetPOIFromDiscoverItem failed: {0}", ex), "Error");
            }

            return null;
        }

        /// <summary>
        /// Runs a Google Places nearby search with the entity name as keyword. The location is
        /// written with %2C, the URL-encoded comma, between latitude and longitude, and the radius
        /// is multiplied by 1000. The requested count is sent as pageSize and is also enforced
        /// locally by ProcessEntityElementsGoogleMaps, which stops once that many POIs have been
        /// mapped.
        /// </summary>
        private static List<PoiViewModel> FindPOIsByRadiusGoogleMaps(MainViewModel mainViewModel, POIEntityType poiEntityType, Location location, double radius, int maxNumberOfSearchResults)
        {
            return ProcessEntityElementsGoogleMaps(POIHelper.GetResponseGoogleMaps<NearbySearchResponse>($"https://maps.googleapis.com/maps/api/place/nearbysearch/json?location={LocationExtensions.ToFormattedString(location, "%2C")}&keyword={poiEntityType.EntityName}" + string.Format("&pageSize={0}", maxNumberOfSearchResults) + string.Format("&radius={0}", radius * 1000) + $"&key={ApiKeyManager.Current.GetApiKeyByType(ApiKeyType.GoogleMaps)}"), maxNumberOfSearchResults);
        }

        /// <summary>
        /// Variant without keyword or limit, used by FindPOIByRadius. Mouse.OverrideCursor applies
        /// to the whole application, so the wait cursor shows during the blocking request and its
        /// place lookups and is reset to the arrow in finally, even after an error. Unlike the
        /// other search methods, this one returns null instead of an empty list when an exception
        /// escapes.
        /// </summary>
        private static List<PoiViewModel> FindPOIsByRadiusGoogleMaps(MainViewModel mainViewModel, Location location, double radius)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                return ProcessEntityElementsGoogleMaps(POIHelper.GetResponseGoogleMaps<NearbySearchResponse>($"https://maps.googleapis.com/maps/api/place/nearbysearch/json?location={LocationExtensions.ToFormattedString(location, "%2C")}" + string.Format("&radius={0}", radius * 1000) + $"&key={ApiKeyManager.Current.GetApiKeyByType(ApiKeyType.GoogleMaps)}"));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("POIHelperGoogleMaps.FindPOIsByRadiusGoogleMaps failed: {0}", ex), "Error");
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }

            return null;
        }

        /// <summary>
        /// Gets the response content from specific Google requests.
        /// </summary>
        /// <typeparam name="T">Type of an object that represents the specific response.</typeparam>
        /// <param name="requestUrl">Request-Url and Request-Parameters.</param>
        /// <returns>The content of the response.</returns>
        public static T GetResponseGoogleMaps<T>(string requestUrl)
        {
            // Same fetch-and-deserialize path as GetResponseAzureMaps: a blocking GET, a UTF-8
            // body and Json.NET into T. It returns default(T) on an empty body or after any
            // exception, which is only traced.
            try
            {
                Stream stream = ((HttpWebRequest)WebRequest.Create(requestUrl)).GetResponse().GetResponseStream();
                if (stream != null && stream.CanRead)
                {
                    using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        string content = reader.ReadToEnd();
                        if (!string.IsNullOrEmpty(content))
                        {
                            return JsonConvert.DeserializeObject<T>(content);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("POIHelperGoogleMaps.GetResponseGoogleMaps failed: {0}", ex), "Error");
            }
            return default;
        }

        /// <summary>
        /// Process the containing POI Element from the specific Google-Response.
        /// </summary>
        /// <param name="response">A <see cref="NearbySearchResponse"/> that represents the response.</param>
        /// <param name="maxNumberOfSearchResults">The maximum number of POIs to return.</param>
        private static List<PoiViewModel> ProcessEntityElementsGoogleMaps(NearbySearchResponse response, int? maxNumberOfSearchResults = null)
        {
            List<PoiViewModel> items = new List<PoiViewModel>();

            if (response == null)
            {
                return items;
            }

            try
            {
                // When at least one result carries the point_of_interest type, only those results
                // are mapped, so plain addresses or areas are left out. When no result carries it,
                // every result is mapped, so the search still returns something.
                if (response.results.Any(r => r.types.Contains("point_of_interest")))
                {
                    foreach (SearchResult item in response.results
                         .Where(r => r.types.Contains("point_of_interest")).ToList())
                    {
                        PoiViewModel poi = GetPOIFromDiscoverItem(item);
                        if (poi != null)
                        {
                            items.Add(poi);
                            // The limit counts successfully mapped POIs only. With a limit of 1,
                            // the first result that maps is returned at once, and no later result
                            // is mapped or triggers its place-detail request.
                            if (maxNumberOfSearchResults != null && items.Count >= maxNumberOfSearchResults.Value)
                            {
                                return items;
                            }
                        }
                    }
                }
                else
                {
                    foreach (SearchResult item in response.results)
                    {
                        PoiViewModel poi = GetPOIFromDiscoverItem(item);
                        if (poi != null)
                        {
                            items.Add(poi);
                            if (maxNumberOfSearchResults != null && items.Count >= maxNumberOfSearchResults.Value)
                            {
                                return items;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("POIHelper.ProcessEntityElements failed: {0}", ex), "Error");
            }

            return items;
        }

        /// <summary>
        /// Maps one nearby-search result. The nearby answer gives only the name, geometry, types
        /// and place id here, so address, phone and website come from a separate place-details
        /// request for each result that has a place id. A search with ten such results therefore
        /// makes up to ten further requests.
        /// </summary>
        private static PoiViewModel GetPOIFromDiscoverItem(SearchResult item)
        {
            try
            {
                PoiViewModel poi = new PoiViewModel
                {
                    GUID = Guid.NewGuid().ToString(),
                    Name = item.name,
                    Location = new Location()
                    {
                        Latitude = item.geometry.location.Latitude,
                        Longitude = item.geometry.location.Longitude
                    }
                };

                if (!string.IsNullOrEmpty(item.place_id))
                {
                    NearbySearchPlaceResponse placeResult = FindPlaceByPlaceId(item.place_id);
                    if (placeResult != null)
                    {
                        poi.Address = placeResult.formattedAddress;

                        // The international phone number is preferred. The national one is used
                        // only when the international one is empty, and it may itself be null.
                        if (!string.IsNullOrEmpty(placeResult.internationalPhoneNumber))
                        {
                            poi.Phone = placeResult.internationalPhoneNumber;
                        }
                        else
                        {
                            poi.Phone = placeResult.nationalPhoneNumber;
                        }

                        // The stored website is the Google Maps page of the place, as returned in
                        // googleMapsUri.
                        poi.WebSite = placeResult.googleMapsUri;
                    }
                }

                // All Google results share the type Google Maps. The category is derived from the
                // result's type list, with the user-defined category name passed as second
                // argument, and is created if missing.
                poi.POIType = POITypeManager.Current.GetItemAddIfNotExists("Google Maps");

                string category = POICategoryGoogle.TryFindCategory(item.types, Resources.POICategories_Items_User_defined);
                if (!string.IsNullOrEmpty(category))
                {
                    poi.POICategory = POICategoryManager.Current.GetItemAddIfNotExists(category);
                }

                return poi;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("GetPOIFromDiscoverItem failed: {0}", ex), "Error");
            }

            return null;
        }

        /// <summary>
        /// Requests the details of one place by id from the Places service and asks for all fields.
        /// The language code comes from UiCulture.GetHERECulture. Each call sends a new GUID as
        /// session token, so consecutive lookups share no session. An empty id returns null without
        /// a request.
        /// </summary>
        internal static NearbySearchPlaceResponse FindPlaceByPlaceId(string placeId)
        {
            try
            {
                if (string.IsNullOrEmpty(placeId))
                {
                    return null;
                }

                return POIHelper.GetResponseGoogleMaps<NearbySearchPlaceResponse>("https://places.googleapis.com/v1/places/" + placeId + "/?languageCode=" + Models.UiCulture.GetHERECulture() + "&fields=*" + string.Format("&sessionToken={0}", Guid.NewGuid()) + $"&key={ApiKeyManager.Current.GetApiKeyByType(ApiKeyType.GoogleMaps)}");
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("POIHelperGoogleMaps.FindPlaceByPlaceId failed: {0}", ex), "Error");
            }

            return null;
        }

        /// <summary>
        /// Run Power-Search.
        /// </summary>
        private static List<PoiViewModel> FindPOIsByRadiusHERE(MainViewModel mainViewModel, POIEntityType poiEntityType, Location location, double radius, int maxNumberOfSearchResults, bool isTemporaryTypeAndCategoryEnabled = false)
        {
            // Builds a HERE discover query for a circle whose r is the radius times 1000. The
            // category name becomes the free-text query, with spaces, underscores and hyphens
            // turned into plus signs, so Fueling Station becomes Fueling+Station. The entity type
            // is passed on so that GetPOIFromDiscoverItem can filter by category id.
            return ProcessEntityElements(POIHelper.GetResponseHERE($"https://discover.search.hereapi.com/v1/discover?in=circle:{location.ToFormattedString()};r={radius * 1000}" + $"&q={poiEntityType.CategoryName.Replace(" ", "+").Replace("_", "+").Replace("-", "+")}" + string.Format("&limit={0}", maxNumberOfSearchResults) + $"&apiKey={ApiKeyManager.Current.GetApiKeyByUrl("hereapi.com")}"), poiEntityType, isTemporaryTypeAndCategoryEnabled);
        }

        /// <summary>
        /// Browse variant around a point with no text query and no category filter. The request
        /// carries the position and the limit. The null entity type lets every item pass the
        /// category filter and files it under the category HERE POI.
        /// </summary>
        private static List<PoiViewModel> FindPOIsByRadiusHERE(MainViewModel mainViewModel, Location location, double radius, int maxNumberOfSearchResults, bool isTemporaryTypeAndCategoryEnabled = false)
        {
            return ProcessEntityElements(POIHelper.GetResponseHERE($"https://browse.search.hereapi.com/v1/browse?at={location.ToFormattedString()}" + string.Format("&limit={0}", maxNumberOfSearchResults) + $"&apiKey={ApiKeyManager.Current.GetApiKeyByUrl("hereapi.com")}"), null, isTemporaryTypeAndCategoryEnabled);
        }

        /// <summary>
        /// Gets the response content from specific HERE requests.
        /// </summary>
        /// <param name="requestUrl">Request-Url and Request-Parameters.</param>
        /// <returns></returns>
        public static DiscoverResponse GetResponseHERE(string requestUrl)
        {
            // Fetches and deserializes a HERE response in the same way as the other GetResponse
            // methods. It returns null on an empty body or after any traced exception.
            try
            {
                Stream stream = ((HttpWebRequest)WebRequest.Create(requestUrl)).GetResponse().GetResponseStream();
                if (stream != null && stream.CanRead)
                {
                    using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        string content = reader.ReadToEnd();
                        if (!string.IsNullOrEmpty(content))
                        {
                            return JsonConvert.DeserializeObject<DiscoverResponse>(content);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("POIHelper.GetResponseHERE failed: {0}", ex), "Error");
            }
            return null;
        }
        /// <summary>
        /// Process the containing POI Element from the specific Response.
        /// </summary>
        /// <param name="response">A <see cref="DiscoverResponse"/> that represents the response.</param>
        /// <param name="poiEntityType">The POI entity type.</param>
        private static List<PoiViewModel> ProcessEntityElements(DiscoverResponse response, POIEntityType poiEntityType, bool isTemporaryTypeAndCategoryEnabled)
        {
            // Maps every item. Items rejected by the category filter, and items that fail to map,
            // come back null and are skipped.
            List<PoiViewModel> items = new List<PoiViewModel>();

            if (response == null)
            {
                return items;
            }

            try
            {
                foreach (Item item in response.items)
                {
                    PoiViewModel poi = GetPOIFromDiscoverItem(item, poiEntityType, isTemporaryTypeAndCategoryEnabled);
                    if (poi != null)
                    {
                        items.Add(poi);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("POIHelper.ProcessEntityElements failed: {0}", ex), "Error");
            }

            return items;
        }

        private static PoiViewModel GetPOIFromDiscoverItem(Item item, POIEntityType poiEntityType, bool isTemporaryTypeAndCategoryEnabled)
        {
            try
            {
                // The id of the item's primary category drives the filter. If an item has no
                // primary category, or no categories at all, this line throws, the catch turns
                // that into a null result, and the item is dropped.
                var categoryId = item.categories.FirstOrDefault(i => i.primary).id;
                // The filter applies only when an entity type is given and its category id does
                // not end in -0000. The item's primary id must then equal it exactly, so a
                // requested id ending in -0001 rejects an item whose primary id ends in -0002. A
                // requested id ending in -0000 accepts any item the service returned.
                if (poiEntityType != null && !poiEntityType.CategoryId.EndsWith("-0000"))
                {
                    if (string.IsNullOrEmpty(categoryId) || (categoryId != poiEntityType.CategoryId))
                    {
                        return null;
                    }
                }

                // The address joins street, postal code, city and country name with single spaces.
                // Null parts become empty strings and only the outer spaces are trimmed, so a
                // missing middle part leaves a double space inside. Phone and website take the
                // first value of the first contact that has one, and the description holds the
                // first opening-hours text line. The type is HERE Maps; the category is the entity
                // type's display text, or HERE POI for browse results.
                PoiViewModel poi = new PoiViewModel
                {
                    GUID = Guid.NewGuid().ToString(),
                    Name = item.title,
                    Location = new Location(item.position.lat, item.position.lng),
                    Address = string.Concat(new string[] { item.address.street?.Trim(), " ", item.address.postalCode?.Trim(), " ", item.address.city?.Trim(), " ", item.address.countryName?.Trim() })?.Trim(),
                    Phone = item.contacts?.Where(i => !i.phone.IsNullOrEmpty())?.FirstOrDefault()?.phone?.FirstOrDefault()?.value,
                    WebSite = item.contacts?.Where(i => !i.www.IsNullOrEmpty())?.FirstOrDefault()?.www?.FirstOrDefault()?.value,
                    Description = item.openingHours?.Where(i => !i.text.IsNullOrEmpty())?.FirstOrDefault()?.text?.FirstOrDefault(),
                    POIType = POITypeManager.Current.GetItemAddIfNotExists("HERE Maps", isTemporaryTypeAndCategoryEnabled),
                    POICategory = POICategoryManager.Current.GetItemAddIfNotExists(poiEntityType?.DisplayText ?? "HERE POI", isTemporaryTypeAndCategoryEnabled)
                };

                return poi;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("GetPOIFromDiscoverItem failed: {0}", ex), "Error");
            }

            return null;
        }

        /// <summary>
        /// Run Power-Search based on Overpass API.
        /// </summary>
        public static List<PoiViewModel> RunPowerSearchOSM(MainViewModel mainViewModel, string searchParameter, LocationRect boundingBox, int maxNumberOfSearchResults)
        {
            // Overpass expects the bounding box as south, west, north, east, for example
            // 47.1,8.2,47.3,8.5, written here with twelve decimals in the invariant culture. The
            // query wraps the given filter with JSON output, a 25-second server timeout and out
            // geom, which asks the service to include the geometry of the matched elements.
            string bbox = boundingBox.South.ToString("0.000000000000", CultureInfo.InvariantCulture) + "," + boundingBox.West.ToString("0.000000000000", CultureInfo.InvariantCulture) + "," + boundingBox.North.ToString("0.000000000000", CultureInfo.InvariantCulture) + "," + boundingBox.East.ToString("0.000000000000", CultureInfo.InvariantCulture);
            // Uri.EscapeDataString leaves hyphens and dots as they are, so they are replaced with
            // %2D and %2E afterwards. The whole query is then sent in the data parameter.
            Uri requestUri = new Uri("https://overpass-api.de/api/interpreter?data=" + Uri.EscapeDataString("[out:json][timeout:25];" + searchParameter + "(" + bbox + ");out geom;").Replace("-", "%2D").Replace(".", "%2E"));
            return ProcessEntityElementsOSM(POIHelper.GetResponseOSM(requestUri.AbsoluteUri));
        }

        /// <summary>
        /// Gets the response content from specific OSM requests.
        /// </summary>
        /// <param name="requestUrl">Request-Url and Request-Parameters.</param>
        /// <returns></returns>
        public static OverpassQueryResponse GetResponseOSM(string requestUrl)
        {
            // Same blocking fetch as the other GetResponse methods, deserializing into
            // OverpassQueryResponse. It returns null on empty content or after any exception.
            try
            {
                Stream stream = ((HttpWebRequest)WebRequest.Create(requestUrl)).GetResponse().GetResponseStream();
                if (stream != null && stream.CanRead)
                {
                    using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        string content = reader.ReadToEnd();
                        if (!string.IsNullOrEmpty(content))
                        {
                            return JsonConvert.DeserializeObject<OverpassQueryResponse>(content);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("POIHelper.GetResponseHERE failed: {0}", ex), "Error");
            }
            return null;
        }

        /// <summary>
        /// Process the containing POI Element from the specific OSM-Response.
        /// </summary>
        /// <param name="response"></param>
        private static List<PoiViewModel> ProcessEntityElementsOSM(OverpassQueryResponse response)
        {
            // Each element's type tag becomes the POI type and its enforcement tag the category.
            // GetPOIFromOSMElement rejects elements that lack either, and a null response gives an
            // empty list.
            List<PoiViewModel> items = new List<PoiViewModel>();

            if (response == null)
            {
                return items;
            }

            try
            {
                foreach (Element element in response.elements)
                {
                    string type = element.tags.type;
                    string category = element.tags.enforcement;

                    PoiViewModel poi = GetPOIFromOSMElement(element, type, category);
                    if (poi != null)
                    {
                        poi.Description = element.tags.description;
                        // A maxspeed value accepted by IsDigit gets the localized km/h unit
                        // appended, so 50 gives the maximum-speed label, then 50 and the unit. Any
                        // other non-empty value, such as one with its own unit, is shown as it
                        // stands. Without maxspeed the comment stays empty.
                        if (element.tags.maxspeed.IsDigit())
                        {
                            poi.Comment = Resources.Text_MaximumSpeed + ": " + element.tags.maxspeed + " " + Resources.Text_KilometresPerHour;
                        }
                        else if (!string.IsNullOrEmpty(element.tags.maxspeed))
                        {
                            poi.Comment = Resources.Text_MaximumSpeed + ": " + element.tags.maxspeed;
                        }
                        items.Add(poi);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("POIHelper.ProcessEntityElements failed: {0}", ex), "Error");
            }

            return items;
        }

        /// <summary>
        /// Returns null when the tags, the type or the category are missing, and also when the
        /// position is unusable. Any exception is traced and gives null as well.
        /// </summary>
        private static PoiViewModel GetPOIFromOSMElement(Element element, string type, string category)
        {
            try
            {
                if ((element?.tags == null) || string.IsNullOrEmpty(type) || string.IsNullOrEmpty(category))
                {
                    return null;
                }

                PoiViewModel poi = new PoiViewModel();
                // Relations carry no coordinates of their own, so the POI takes the latitude and
                // longitude of the first member. Without a member the coordinates default to 0,0,
                // and the element is kept only if IsValid accepts that location.
                poi.Location = new Location(element.members.FirstOrDefault()?.lat ?? 0, element.members.FirstOrDefault()?.lon ?? 0);
                if (!poi.Location.IsValid())
                {
                    return null;
                }

                poi.GUID = Guid.NewGuid().ToString();
                poi.Name = element.tags?.name;
                // An unnamed enforcement relation gets the localized speed camera name; other
                // unnamed elements stay without a name. The address holds only the city tag.
                if (string.IsNullOrEmpty(poi.Name))
                {
                    if (element.tags?.type == "enforcement")
                    {
                        poi.Name = Resources.POIEntityType_SpeedCamera;
                    }
                }
                poi.Address = element.tags.addrcity;
                // Type and category are created if missing. Both are non-empty here because of the
                // guard at the start of the method.
                if (!string.IsNullOrEmpty(type))
                {
                    poi.POIType = POITypeManager.Current.GetItemAddIfNotExists(type);
                }
                if (!string.IsNullOrEmpty(category))
                {
                    poi.POICategory = POICategoryManager.Current.GetItemAddIfNotExists(category);
                }

                return poi;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("GetPOIFromOSMElement failed: {0}", ex), "Error");
            }

            return null;
        }

        /// <summary>
        /// Export the POIs to a CSV-File.
        /// </summary>
        /// <param name="pois">The POIs to export.</param>
        public static void ExportPOIsToCSV(MainWindow parent, List<PoiViewModel> pois, string filename)
        {
            // Nothing is written when the window, the list or the file name is missing, or the
            // list is empty. The target name is first passed through FileHelper.GetUniqueFilename,
            // and the name it returns is the one written.
            if (parent == null || pois == null || pois.Count == 0 || string.IsNullOrEmpty(filename))
            {
                return;
            }

            try
            {
                filename = FileHelper.GetUniqueFilename(filename);

                StringBuilder str = new StringBuilder();
                // Header and row layout: a running number starting at 1, latitude and longitude,
                // then the quoted name and description, the fixed symbol Waypoint and the quoted
                // address. Every row ends with a trailing comma.
                str.AppendLine("No,Latitude,Longitude,Name,Description,Symbol,City");
                int i = 1;
                foreach (PoiViewModel poi in pois)
                {
                    // The custom format 0,0.00000 has a group separator, at least two integer
                    // digits and five decimals. A latitude of 8.5 is written as 08.50000, and
                    // -122.4194 as -122.41940. Valid coordinates stay below 1000, so no group
                    // comma appears inside the number.
                    str.AppendLine($"{i++}," + poi.Location.Latitude.ToString("0,0.00000", CultureInfo.InvariantCulture) + "," + poi.Location.Longitude.ToString("0,0.00000", CultureInfo.InvariantCulture) + ",\"" + poi.Name + "\",\"" + poi.Description + "\",\"Waypoint\",\"" + poi.Address + "\",");
                }
                // All rows are built in memory first and written in one call. Errors are traced,
                // not thrown.
                File.WriteAllText(filename, str.ToString());
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("ExportPOIsToCSV the POI failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Convert GPX-File to a GPI-File.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="categoryName"></param>
        /// <param name="filenameGPX"></param>
        /// <param name="isAlarmEnabled"></param>
        /// <returns></returns>
        public static string ConvertGPXToGPI(MainWindow parent, string categoryName, string filenameGPX, bool isAlarmEnabled)
        {
            // Produces a .gpi file beside the GPX file through GPSBabel and returns its path. The
            // result is null only when the process had to be killed and left an empty file. The
            // path is also returned after a traced exception or a failed conversion, so a non-null
            // result does not prove the file exists.
            string filenameGPI = null;

            try
            {
                // Earlier output with the same name is deleted first, so a file found afterwards
                // comes from this run.
                filenameGPI = Path.Combine(Path.GetDirectoryName(filenameGPX), Path.GetFileNameWithoutExtension(filenameGPX) + ".gpi");
                if (File.Exists(filenameGPI))
                {
                    File.Delete(filenameGPI);
                }

                // Quotes and trailing backslashes would break out of the quoted command line argument
                string safeCategoryName = categoryName?.Replace("\"", string.Empty).TrimEnd('\\');

                Process gpsBabel = null;

                // When the category has an icon, the icon is saved as a 24x24 BMP named after the
                // category beside the GPX file and passed to GPSBabel through the bitmap option.
                // This BMP stays beside the GPX file after the conversion.
                BitmapImage categoryIcon = POIIconManager.Current.TryGetCategoryIcon(POICategoryManager.Current.GetItemByName(categoryName));
                if (categoryIcon != null)
                {
                    string categoryFilename = Path.Combine(Path.GetDirectoryName(filenameGPX), categoryName + ".bmp");
                    ImageHelper.SaveBitmapSourceToBMP(categoryIcon, categoryFilename, 24, 24);
                    string alerts = isAlarmEnabled ? "alerts=1," : "";
                    string images = $"bitmap=\"{categoryFilename}\"";
                    // With alarms on and the category Cafes the arguments read: -i gpx -f
                    // "C:\t\a.gpx" -o
                    // garmin_gpi,alerts=1,bitmap="C:\t\Cafes.bmp",cmt,notes,category="Cafes" -F
                    // "C:\t\a.gpi". The bitmap path uses the raw category name, while the category
                    // option uses the sanitized one.
                    string commandLine = "-i gpx -f \"" + filenameGPX + "\" -o garmin_gpi," + alerts + images + ",cmt,notes,category=\"" + safeCategoryName + "\" -F \"" + filenameGPI + "\"";

                    gpsBabel = Process.Start(MainViewModel.GetGpsBabelExecutable(), commandLine);
                }
                else
                {
                    string alerts = isAlarmEnabled ? "alerts=1," : "";
                    // The same command without the bitmap option. alerts=1 is inserted only when
                    // alarms are enabled.
                    string commandLine = "-i gpx -f \"" + filenameGPX + "\" -o garmin_gpi," + alerts + "cmt,notes,category=\"" + safeCategoryName + "\" -F \"" + filenameGPI + "\"";

                    gpsBabel = Process.Start(MainViewModel.GetGpsBabelExecutable(), commandLine);
                }

                // Polls every 100 ms for at most 6000 ms, which is up to 60 checks, then kills a
                // GPSBabel process that is still running. After a kill, an existing empty output
                // counts as failure and gives null. A missing or partly written file still returns
                // the path.
                int maxMilliseconds = 6000;
                while (maxMilliseconds > 0)
                {
                    Thread.Sleep(100);
                    if (gpsBabel.HasExited)
                    {
                        break;
                    }
                    maxMilliseconds -= 100;
                }
                if (!gpsBabel.HasExited)
                {
                    gpsBabel.Kill();
                    if (File.Exists(filenameGPI) && (new FileInfo(filenameGPI).Length == 0))
                    {
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("ConvertGPXToGPI the POI failed: {0}", ex), "Error");
            }

            return filenameGPI;
        }

        /// <summary>
        /// Cached 24-bit BMP bytes of the default POI icon, shared by all GPI exports of the
        /// process. It stays null when the asset is missing or loading failed.
        /// </summary>
        private static byte[] gpiDefaultIcon;
        /// <summary>
        /// Set before the first load attempt, so the default icon is tried once per process and a
        /// failure is not retried. Later calls return whatever gpiDefaultIcon holds.
        /// </summary>
        private static bool gpiDefaultIconTried;

        /// <summary>
        /// Dark grey background, RGB 32,32,32, used by every opaque 24-bit BMP conversion of the
        /// GPI export.
        /// </summary>
        private static readonly System.Windows.Media.Color GPICategoryIconBackground = System.Windows.Media.Color.FromRgb(32, 32, 32);

        /// <summary>
        /// Export the POIs to a GPI-File.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="categoryName"></param>
        /// <param name="pois"></param>
        /// <param name="filenameGPI"></param>
        /// <returns></returns>
        public static string ExportPOIsToGPIFile(MainWindow parent, string categoryName, List<PoiViewModel> pois, string filenameGPI)
        {
            // Writes the POIs into a GPI file directly with GpiWriter, without GPSBabel. It
            // returns the path only when the file exists after writing. It returns null for empty
            // input, when no POI has a location, or after a traced exception.
            try
            {
                if (pois == null || !pois.Any() || string.IsNullOrEmpty(filenameGPI))
                {
                    return null;
                }

                // The target folder is created when missing, so GpiWriter can write into it.
                string folder = Path.GetDirectoryName(filenameGPI);
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                // The GPI file stores its own file name, the Windows-1252 code page for text and
                // 128 waypoints per block.
                GpiFile gpiFile = new GpiFile
                {
                    FileName = Path.GetFileName(filenameGPI),
                    CodePage = 1252,
                    WaypointsPerBlock = 128
                };

                // All POIs go into one category named categoryName. The category bitmap comes from
                // GPISymbolRegel.Kategoriebild, given the category icon and the default icon. The
                // default icon is loaded even when a category icon exists.
                GpiCategory category = new GpiCategory(categoryName);
                gpiFile.Categories.Add(category);
                byte[] categoryIcon = TryGetGPICategoryIcon(categoryName, filenameGPI);
                byte[] fallbackIcon = TryGetGPIDefaultIcon(filenameGPI);
                category.BitmapBmp = GPISymbolRegel.Kategoriebild(categoryIcon, fallbackIcon);

                // One warning sound is shared by all alert POIs of the export
                GpiSoundFile sharedAlertSound = TryReadGPIWarningSound();

                // Point icons are cached per POI type, not per POI
                Dictionary<string, byte[]> punktbildSpeicher = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

                // POIs that are null or have no location are skipped, and the export carries on
                // with the rest.
                foreach (PoiViewModel poi in pois)
                {
                    if (poi == null || poi.Location == null)
                    {
                        continue;
                    }

                    GpiPoint gpiPoint = new GpiPoint
                    {
                        Latitude = poi.Location.Latitude,
                        Longitude = poi.Location.Longitude,
                        Name = poi.Name,
                        PhoneNumber = poi.Phone,
                        // The category icon takes precedence, otherwise the icon of the POI type
                        BitmapBmp = GPISymbolRegel.Punktbild(categoryIcon, categoryIcon != null ? null : TryGetGPIPointIcon(poi, punktbildSpeicher, filenameGPI))
                    };

                    // Description and comment are mapped like this. When both are present and
                    // different, the description is followed by a newline and the comment; for
                    // example Open daily and Parking behind end up on two lines. A description
                    // alone, or one equal to the comment, is written as Description only.
                    // Otherwise the comment, which may be null, goes to Comment.
                    if (!string.IsNullOrWhiteSpace(poi.Description) && !string.IsNullOrWhiteSpace(poi.Comment) && !poi.Description.Equals(poi.Comment, StringComparison.CurrentCulture))
                    {
                        gpiPoint.Description = poi.Description + "\n" + poi.Comment;
                    }
                    else if (!string.IsNullOrWhiteSpace(poi.Description))
                    {
                        gpiPoint.Description = poi.Description;
                    }
                    else
                    {
                        gpiPoint.Comment = poi.Comment;
                    }

                    // The whole address string is placed in the street field; it is not split into
                    // the other GPI address parts.
                    if (!string.IsNullOrWhiteSpace(poi.Address))
                    {
                        gpiPoint.Address = new GpiAddress { Street = poi.Address };
                    }

                    // A positive proximity becomes a proximity alert with the distance rounded to
                    // whole metres, so 99.6 becomes 100. Zero or negative values create no alert.
                    // All alerts share the single sound read before the loop, or have none if that
                    // read returned null.
                    if (poi.Proximity.HasValue && poi.Proximity.Value > 0)
                    {
                        gpiPoint.Alert = new GpiAlert
                        {
                            ProximityMeters = (int)Math.Round(poi.Proximity.Value),
                            AlertType = GpiAlertType.Proximity
                        };
                        if (sharedAlertSound != null)
                        {
                            gpiPoint.Alert.CustomSound = sharedAlertSound;
                        }
                    }

                    category.Points.Add(gpiPoint);
                }

                // An export in which every POI was skipped writes no file and returns null after a
                // warning.
                if (category.Points.Count == 0)
                {
                    System.Diagnostics.Trace.WriteLine("ExportPOIsToGPIFile: no POI with a location in category '" + categoryName + "'", "Warning");
                    return null;
                }

                GpiWriter.WriteFile(gpiFile, filenameGPI);
                return File.Exists(filenameGPI) ? filenameGPI : null;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("ExportPOIsToGPIFile failed: {0}", ex), "Error");
            }

            return null;
        }

        /// <summary>
        /// Gets the point bitmap of a single POI from the icon of its POI type, cached per thumbnail name.
        /// </summary>
        private static byte[] TryGetGPIPointIcon(PoiViewModel poi, Dictionary<string, byte[]> speicher, string filenameGPI)
        {
            // Returns the BMP bytes of the POI type's icon, reusing speicher per thumbnail name.
            // The caller created that dictionary with a case-insensitive comparer, so names
            // differing only in case share one entry. A type without a thumbnail name gets no
            // icon.
            string temporaryBmp = null;
            try
            {
                POIType type = poi?.POIType;
                if (type == null || string.IsNullOrEmpty(type.ThumbnailName))
                {
                    return null;
                }

                // TryGetValue also succeeds for a stored null, which is what makes a remembered
                // miss effective.
                if (speicher.TryGetValue(type.ThumbnailName, out byte[] cached))
                {
                    return cached;
                }

                BitmapImage typeIcon = POIIconManager.Current.TryGetTypeIcon(type);
                if (typeIcon == null)
                {
                    // Remembered as a miss, not retried on every POI.
                    speicher[type.ThumbnailName] = null;
                    return null;
                }

                // The temporary name joins the GPI base name and the sanitized thumbnail name,
                // such as export.Cafe.gpi.bmp, so each type gets its own file. The bytes read back
                // are cached; if no BMP was written, null is cached. An exception is not cached,
                // so the next POI of that type tries again.
                temporaryBmp = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(filenameGPI) + "." + MakeSafeFileName(type.ThumbnailName) + ".gpi.bmp");
                ImageHelper.SaveBitmapSourceToOpaqueBMP24(typeIcon, temporaryBmp, 24, 24, GPICategoryIconBackground);

                byte[] bytes = File.Exists(temporaryBmp) ? File.ReadAllBytes(temporaryBmp) : null;
                speicher[type.ThumbnailName] = bytes;
                return bytes;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("TryGetGPIPointIcon failed for '{0}': {1}", poi?.Name, ex), "Warning");
                return null;
            }
            finally
            {
                // The temporary BMP is deleted whether or not reading succeeded, and errors from
                // the delete are ignored.
                try
                {
                    if (temporaryBmp != null && File.Exists(temporaryBmp))
                    {
                        File.Delete(temporaryBmp);
                    }
                }
                catch
                {
                    // best effort
                }
            }
        }

        /// <summary>
        /// Gets the default bitmap for POIs without an own icon from the assets folder; it is loaded once.
        /// </summary>
        private static byte[] TryGetGPIDefaultIcon(string filenameGPI)
        {
            if (gpiDefaultIconTried)
            {
                return gpiDefaultIcon;
            }
            gpiDefaultIconTried = true;

            string temporaryBmp = null;
            try
            {
                // The default icon is the POI-Icons\POI.png asset. When it is missing, a warning
                // is traced and null stays cached for the rest of the process.
                string poiAssetFile = Path.Combine(PathHelper.GetAssetsFolder(), @"POI-Icons\POI.png");
                if (!File.Exists(poiAssetFile))
                {
                    System.Diagnostics.Trace.WriteLine("TryGetGPIDefaultIcon: '" + poiAssetFile + "' fehlt - POIs ohne eigenes Symbol bleiben ohne Bild.", "Warning");
                    return null;
                }

                // IgnoreImageCache forces a fresh decode of the file. OnLoad reads the whole image
                // during EndInit, so the PNG is not kept open afterwards. Freeze makes the bitmap
                // immutable, so any thread can use it.
                BitmapImage poiIcon = new BitmapImage();
                poiIcon.BeginInit();
                poiIcon.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                poiIcon.CacheOption = BitmapCacheOption.OnLoad;
                poiIcon.UriSource = new Uri(poiAssetFile);
                poiIcon.EndInit();
                poiIcon.Freeze();

                // The icon is rendered through a temporary .standard.gpi.bmp file in the temp
                // folder, whose bytes are then cached. The file is deleted in finally.
                temporaryBmp = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(filenameGPI) + ".standard.gpi.bmp");
                ImageHelper.SaveBitmapSourceToOpaqueBMP24(poiIcon, temporaryBmp, 24, 24, GPICategoryIconBackground);
                if (File.Exists(temporaryBmp))
                {
                    gpiDefaultIcon = File.ReadAllBytes(temporaryBmp);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("TryGetGPIDefaultIcon failed: {0}", ex), "Warning");
            }
            finally
            {
                try
                {
                    if (temporaryBmp != null && File.Exists(temporaryBmp))
                    {
                        File.Delete(temporaryBmp);
                    }
                }
                catch
                {
                    // best effort
                }
            }

            return gpiDefaultIcon;
        }

        /// <summary>
        /// Replaces every character listed by Path.GetInvalidFileNameChars with an underscore, so a
        /// colon or question mark in a name becomes _. A name with no such characters comes back
        /// unchanged.
        /// </summary>
        private static string MakeSafeFileName(string name)
        {
            foreach (char invalid in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(invalid, '_');
            }
            return name;
        }

        /// <summary>
        /// Looks up the category by name, asks the icon manager for its icon and renders it as an
        /// opaque 24x24 BMP through a temporary file named after the GPI file. It returns the
        /// bytes, or null when there is no icon or an error occurred. The temporary file is deleted
        /// in finally, and a failed delete is only traced.
        /// </summary>
        private static byte[] TryGetGPICategoryIcon(string categoryName, string filenameGPI)
        {
            string temporaryBmp = null;
            try
            {
                BitmapImage categoryIcon = POIIconManager.Current.TryGetCategoryIcon(POICategoryManager.Current.GetItemByName(categoryName));
                if (categoryIcon == null)
                {
                    return null;
                }
                temporaryBmp = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(filenameGPI) + ".gpi.bmp");
                ImageHelper.SaveBitmapSourceToOpaqueBMP24(categoryIcon, temporaryBmp, 24, 24, GPICategoryIconBackground);

                return File.Exists(temporaryBmp) ? File.ReadAllBytes(temporaryBmp) : null;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("TryGetGPICategoryIcon failed: {0}", ex), "Warning");
                return null;
            }
            finally
            {
                try
                {
                    if (temporaryBmp != null && File.Exists(temporaryBmp))
                    {
                        File.Delete(temporaryBmp);
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(string.Format("TryGetGPICategoryIcon could not delete '{0}': {1}", temporaryBmp, ex), "Warning");
                }
            }
        }

        /// <summary>
        /// Reads the globally selected warning sound once for an export. The format is
        /// detected by the file extension (.mp3 or .wav); other files give an alert without a sound.
        /// </summary>
        private static GpiSoundFile TryReadGPIWarningSound()
        {
            try
            {
                // The sound path comes from the POIExportWarningSound setting; an unset path or a
                // missing file means no custom sound. Extensions are compared ignoring case, so
                // .MP3 and .Wav are accepted too.
                string soundFile = Settings.Default.POIExportWarningSound;
                if (string.IsNullOrEmpty(soundFile) || !File.Exists(soundFile))
                {
                    return null;
                }
                string extension = Path.GetExtension(soundFile);
                if (string.IsNullOrEmpty(extension))
                {
                    return null;
                }
                if (extension.Equals(".mp3", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new GpiSoundFile(File.ReadAllBytes(soundFile), GpiSoundFormat.Mp3);
                }
                if (extension.Equals(".wav", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new GpiSoundFile(File.ReadAllBytes(soundFile), GpiSoundFormat.Wav);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("TryReadGPIWarningSound failed: {0}", ex), "Warning");
            }
            return null;
        }

        /// <summary>
        /// Convert GPX-File to Tom-Tom-File.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="filenameGPX"></param>
        /// <returns></returns>
        public static string ConvertGPXToOV2(MainWindow parent, string filenameGPX)
        {
            // Converts the GPX file through GPSBabel's tomtom output into a .ov2 file beside it.
            // The path-return and six-second kill rules are the same as in ConvertGPXToGPI.
            string filenameOV2 = null;

            try
            {
                filenameOV2 = Path.Combine(Path.GetDirectoryName(filenameGPX), Path.GetFileNameWithoutExtension(filenameGPX) + ".ov2");
                if (File.Exists(filenameOV2))
                {
                    File.Delete(filenameOV2);
                }

                // The asset poi.bmp is copied beside the output under the .ov2 base name, which
                // equals the GPX base name; a bitmap already there is kept. UploadGPXToDevice
                // uploads a bitmap with that base name when it finds one.
                string symbolFile = Path.Combine(PathHelper.GetAssetsFolder(), "poi.bmp");
                if (File.Exists(symbolFile))
                {
                    string symbolFileTarget = Path.Combine(Path.GetDirectoryName(filenameOV2), Path.GetFileNameWithoutExtension(filenameOV2) + ".bmp");
                    if (!File.Exists(symbolFileTarget))
                    {
                        File.Copy(symbolFile, symbolFileTarget);
                    }
                }
                string commandLine = "-i gpx -f \"" + filenameGPX + "\" -o tomtom -F \"" + filenameOV2 + "\"";

                Process gpsBabel = Process.Start(MainViewModel.GetGpsBabelExecutable(), commandLine);
                int maxMilliseconds = 6000;
                while (maxMilliseconds > 0)
                {
                    Thread.Sleep(100);
                    if (gpsBabel.HasExited)
                    {
                        break;
                    }
                    maxMilliseconds -= 100;
                }
                if (!gpsBabel.HasExited)
                {
                    gpsBabel.Kill();
                    if (File.Exists(filenameOV2) && (new FileInfo(filenameOV2).Length == 0))
                    {
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("ConvertGPXToOV2 the POI failed: {0}", ex), "Error");
            }

            return filenameOV2;
        }

        /// <summary>
        /// Convert GPI-File to a GPX-File.
        /// </summary>
        /// <param name="filenameGPI"></param>
        /// <param name="filenameGPX"></param>
        public static void TryConvertGPIToGPX(string filenameGPI, string filenameGPX)
        {
            // Returns quietly when no GPSBabel executable is configured. An existing GPX target is
            // deleted first, so the later validity check sees only this run's output.
            try
            {
                if (string.IsNullOrEmpty(MainViewModel.GetGpsBabelExecutable()))
                {
                    return;
                }

                if (File.Exists(filenameGPX))
                {
                    File.Delete(filenameGPX);
                }
                string commandLine = "-i garmin_gpi -f \"" + filenameGPI + "\" -o gpx -F \"" + filenameGPX + "\"";

                Process gpsBabel = Process.Start(MainViewModel.GetGpsBabelExecutable(), commandLine);
                // Waits in the same way as the other conversions: 100 ms steps for up to 6000 ms,
                // then the process is killed.
                int maxMilliseconds = 6000;
                while (maxMilliseconds > 0)
                {
                    Thread.Sleep(100);
                    if (gpsBabel.HasExited)
                    {
                        break;
                    }
                    maxMilliseconds -= 100;
                }
                if (!gpsBabel.HasExited)
                {
                    gpsBabel.Kill();
                    if (File.Exists(filenameGPI) && (new FileInfo(filenameGPI).Length == 0))
                    {
                        return;
                    }
                }
                // GPX output that GpxHelper.IsGpxFileValid rejects is deleted.
                if (!GpxHelper.IsGpxFileValid(filenameGPX))
                {
                    File.Delete(filenameGPX);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("TryConvertGPIToGPX failed: {0}", ex), "Error");
            }
            finally
            {
                // Paranoid check to make sure the GPSBabel processes exit correctly
                for (int i = 60; i > 0; i--)
                {
                    // Polls the process list up to 60 times, 100 ms apart, until no process whose
                    // name contains gpsbabel remains. This waits for any such process, not only
                    // the one started here, for at most about six seconds.
                    var processes = Process.GetProcesses();
                    if (!processes.Any(p => p.ProcessName.ToLowerInvariant().Contains("gpsbabel")))
                    {
                        break;
                    }
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Runs an async body on the UI dispatcher and waits for its completion.
        /// </summary>
        private static void RunOnDispatcherAndWait(MainWindow parent, Func<Task> body)
        {
            // Dispatcher.Invoke runs the body on the UI thread and returns the task it started.
            // The body runs synchronously up to its first await that has not completed. A null
            // task means nothing is pending.
            Task task = parent.Dispatcher.Invoke(() => body());
            if (task == null)
            {
                return;
            }
            if (!task.IsCompleted && parent.Dispatcher.CheckAccess())
            {
                // Bare task.Wait() on the dispatcher would deadlock (the awaited
                // continuations need this very thread); keep the dispatcher pumping
                // until the task is done instead.
                DispatcherFrame frame = new DispatcherFrame();
                // The continuation can run on any thread, so it posts the end of the nested frame
                // back through BeginInvoke. PushFrame returns once Continue is false.
                task.ContinueWith(_ => parent.Dispatcher.BeginInvoke(new Action(() => { frame.Continue = false; })));
                Dispatcher.PushFrame(frame);
            }
            // On the UI thread the task has completed by this point. On another thread, this call
            // blocks until the UI thread finishes the body. GetResult rethrows the body's
            // exception itself rather than wrapped in an AggregateException.
            task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Upload a GPI file to the device.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="filenameGPI"></param>
        public static void UploadGPIToDevice(MainWindow parent, string filenameGPI)
        {
            // Invalid arguments are traced and nothing else happens. Otherwise a progress window
            // keyed by this method's name surrounds the upload, and finally closes it, including
            // after errors, which are traced.
            if ((parent == null) || string.IsNullOrEmpty(filenameGPI) || !File.Exists(filenameGPI))
            {
                Trace.WriteLine($"UploadGPIToDevice failed due to invalid parameters: '{filenameGPI}'", "Error");
                return;
            }

            try
            {
                ProgressInfoManager.Current.Open(parent, 0, 1, 0, Resources.Progress_UploadingPOIsToDevice, true, nameof(UploadGPIToDevice));
                ProgressInfoManager.Current.ReportProgress(Resources.Progress_POIUpload + " " + Path.GetFileName(filenameGPI), nameof(UploadGPIToDevice));
                Thread.Sleep(100);

                UploadGPIToDeviceCore(parent, filenameGPI);

                ProgressInfoManager.Current.ReportProgress(Resources.Text_ExportFinished, nameof(UploadGPIToDevice));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("UploadGPIToDevice failed: {0}", ex), "Error");
            }
            finally
            {
                Thread.Sleep(100);
                ProgressInfoManager.Current.Close(false, nameof(UploadGPIToDevice));
            }
        }

        /// <summary>
        /// Runs the device work on the UI dispatcher and blocks until it has finished. Exceptions
        /// thrown inside the body come back through RunOnDispatcherAndWait and are traced here.
        /// </summary>
        private static void UploadGPIToDeviceCore(MainWindow parent, string filenameGPI)
        {
            try
            {
                RunOnDispatcherAndWait(parent, async () => {

            // Devices are tried in order. Each one is connected, and the first whose model,
            // description or manufacturer equals the SupportedDevice setting, ignoring case, is
            // chosen. A return inside this lambda ends only the lambda, after a message box
            // reporting that no device is connected.
            USBDeviceViewModel device = null;
            var devices = DeviceManager.Current.Devices;
            if (devices != null)
            {
                foreach (USBDeviceViewModel dev in devices.ToList())
                {
                    if (await DeviceManager.Current.ConnectDeviceAsync(dev))
                    {
                        if (dev.Model.Equals(Settings.Default.SupportedDevice, StringComparison.InvariantCultureIgnoreCase) || dev.Description.Equals(Settings.Default.SupportedDevice, StringComparison.InvariantCultureIgnoreCase) || dev.Manufacturer.Equals(Settings.Default.SupportedDevice, StringComparison.InvariantCultureIgnoreCase))
                        {
                            device = dev;
                            break;
                        }
                    }
                }
                if ((device == null) || !device.IsConnected)
                {
                    MessageBoxEx.Show(Resources.Text_NoDeviceConnected, new object[] { Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
                    return;
                }
            }
            else
            {
                MessageBoxEx.Show(Resources.Text_NoDeviceConnected, new object[] { Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
                return;
            }

            try
            {
                // The POI folder is derived from the GPX folder setting by lower-casing it and
                // replacing gpx with poi, so \Device\GPX becomes \device\poi. A missing folder on
                // the device is reported in a message box and ends the upload.
                string path = Settings.Default.SupportedDeviceGPXFolder.ToLowerInvariant().Replace("gpx", "poi");
                if (!device.DirectoryExists(path))
                {
                    MessageBoxEx.Show("Folder not found on target device: " + path, new object[] { Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
                    return;
                }
                var dir = device.GetDirectoryInfo(path);

                // A second, two-step progress window keyed by this method's name opens inside the
                // dispatcher body. The inner finally closes it together with the device
                // disconnect.
                ProgressInfoManager.Current.Open(parent, 0, 2, 0, Resources.Progress_ExportingPOIsToDevice, true, nameof(UploadGPIToDeviceCore));

                string filenameLocal = Path.GetFileName(filenameGPI);
                ProgressInfoManager.Current.ReportProgress(Resources.Progress_WritingFile + " " + filenameLocal, nameof(UploadGPIToDeviceCore));
                Thread.Sleep(100);

                if (File.Exists(filenameGPI))
                {
                    string filename = Path.Combine(dir.FullName, filenameLocal);
                    // When the file already exists on the device, the user decides. No keeps the
                    // old file and uploads under a unique name chosen by the device; Yes deletes
                    // the old file first.
                    if (device.FileExists(filename))
                    {
                        if (MessageBoxEx.Show(Resources.Text_OverwriteExistingPOIs, new object[] { Resources.Text_POIExport, MessageBoxButton.YesNo, MessageBoxImage.Question }) == MessageBoxResult.No)
                        {
                            filename = device.GetUniqueFilename(filename);
                        }
                        else
                        {
                            device.DeleteFile(filename);
                        }
                    }

                    // The whole local file is read into memory and uploaded, and then the local
                    // GPI file is deleted.
                    device.UploadFile(new MemoryStream(File.ReadAllBytes(filenameGPI)), filename);

                    // remove local GPI file
                    if (File.Exists(filenameGPI))
                    {
                        File.Delete(filenameGPI);
                    }
                }

                ProgressInfoManager.Current.ReportProgress(Resources.Text_ExportFinished, nameof(UploadGPIToDeviceCore));
            }
            finally
            {
                // The chosen device is disconnected even when an exception ends the upload.
                DeviceManager.Current.TryDisconnectDevice(device);
                ProgressInfoManager.Current.Close(false, nameof(UploadGPIToDeviceCore));
            }

                });
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("ExportPOIsToDevice failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Upload the GPX file to the device.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="filenameGPX"></param>
        /// <param name="supportedDeviceGPXFolder"></param>
        public static void UploadGPXToDevice(MainWindow parent, string filenameGPX, string supportedDeviceGPXFolder)
        {
            try
            {
                // Uses the same device selection, folder check and overwrite prompt as
                // UploadGPIToDeviceCore. The target folder is the SupportedDeviceGPXFolder
                // setting, used as written. The GPX file is deleted locally after the upload.
                RunOnDispatcherAndWait(parent, async () => {

            USBDeviceViewModel device = null;
            var devices = DeviceManager.Current.Devices;
            if (devices != null)
            {
                foreach (USBDeviceViewModel dev in devices.ToList())
                {
                    if (await DeviceManager.Current.ConnectDeviceAsync(dev))
                    {
                        if (dev.Model.Equals(Settings.Default.SupportedDevice, StringComparison.InvariantCultureIgnoreCase) || dev.Description.Equals(Settings.Default.SupportedDevice, StringComparison.InvariantCultureIgnoreCase) || dev.Manufacturer.Equals(Settings.Default.SupportedDevice, StringComparison.InvariantCultureIgnoreCase))
                        {
                            device = dev;
                            break;
                        }
                    }
                }
                if ((device == null) || !device.IsConnected)
                {
                    MessageBoxEx.Show(Resources.Text_NoDeviceConnected, new object[] { Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
                    return;
                }
            }
            else
            {
                MessageBoxEx.Show(Resources.Text_NoDeviceConnected, new object[] { Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
                return;
            }

            try
            {
                if (!device.DirectoryExists(Settings.Default.SupportedDeviceGPXFolder))
                {
                    MessageBoxEx.Show("Folder not found on target device: " + Settings.Default.SupportedDeviceGPXFolder, new object[] { Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
                    return;
                }
                var dir = device.GetDirectoryInfo(Settings.Default.SupportedDeviceGPXFolder);

                ProgressInfoManager.Current.Open(parent, 0, 2, 0, Resources.Progress_ExportingPOIsToDevice, true, nameof(UploadGPXToDevice));

                string filenameLocal = Path.GetFileName(filenameGPX);
                ProgressInfoManager.Current.ReportProgress(Resources.Progress_WritingFile + " " + filenameLocal, nameof(UploadGPXToDevice));
                Thread.Sleep(100);

                if (File.Exists(filenameGPX))
                {
                    string filename = Path.Combine(dir.FullName, filenameLocal);
                    if (device.FileExists(filename))
                    {
                        if (MessageBoxEx.Show(Resources.Text_OverwriteExistingPOIs, new object[] { Resources.Text_POIExport, MessageBoxButton.YesNo, MessageBoxImage.Question }) == MessageBoxResult.No)
                        {
                            filename = device.GetUniqueFilename(filename);
                        }
                        else
                        {
                            device.DeleteFile(filename);
                        }
                    }

                    device.UploadFile(new MemoryStream(File.ReadAllBytes(filenameGPX)), filename);

                    // remove local GPX file
                    if (File.Exists(filenameGPX))
                    {
                        File.Delete(filenameGPX);
                    }
                }

                // A bitmap with the GPX base name in the same local folder, such as the one
                // ConvertGPXToOV2 copies there, is uploaded beside it. There is no overwrite
                // prompt for it, and it is not deleted locally.
                string filenameBMPLocal = Path.GetFileNameWithoutExtension(filenameGPX) + ".bmp";
                string filenameBMPFull = Path.Combine(Path.GetDirectoryName(filenameGPX), filenameBMPLocal);
                if (File.Exists(filenameBMPFull))
                {
                    string filenameBMP = Path.Combine(dir.FullName, filenameBMPLocal);
                    device.UploadFile(new MemoryStream(File.ReadAllBytes(filenameBMPFull)), filenameBMP);
                }

                ProgressInfoManager.Current.ReportProgress(Resources.Text_ExportFinished, nameof(UploadGPXToDevice));
            }
            finally
            {
                DeviceManager.Current.TryDisconnectDevice(device);
                ProgressInfoManager.Current.Close(false, nameof(UploadGPXToDevice));
            }

                });
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("UploadGPXToDevice failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Converts one GeoJSON feature into a POI and accepts only Point geometries. Two property
        /// layouts are read. One has a capitalised Location object plus Title, Published and Google
        /// Maps URL; the other has a lower-case location object plus name, date and
        /// google_maps_url. Features with neither layout still become a POI from the point alone.
        /// </summary>
        public static PoiViewModel GetPOIFromGeoJSON(GeoJSON.Net.Feature.Feature feature, string poiType, string poiCategory, bool isValidateAddressEnabled)
        {
            if (feature == null)
            {
                return null;
            }

            if (feature.Geometry.Type != GeoJSON.Net.GeoJSONObjectType.Point)
            {
                return null;
            }

            PoiViewModel poi = null;
            GeoJSON.Net.Geometry.Point geoJson = (GeoJSON.Net.Geometry.Point)feature.Geometry;
            IDictionary<string, object> properties = feature.Properties;
            if (properties != null)
            {
                // Capitalised layout: the business name becomes the description, and the address
                // text is followed by the country code, so Main Street 1 with DE gives Main Street
                // 1 DE. The casts need Title, Published and Google Maps URL to be present, with
                // Published deserialized as a DateTime. Otherwise the exception leaves this
                // method, because this block is outside the try.
                if (properties.ContainsKey("Location"))
                {
                    JObject location = properties["Location"] as JObject;
                    if (location != null)
                    {
                        JToken address = location.GetValue("Address");
                        JToken businessName = location.GetValue("Business Name");
                        JToken countryCode = location.GetValue("Country Code");
                        poi = new PoiViewModel()
                        {
                            Location = new Location(geoJson.Coordinates.Latitude, geoJson.Coordinates.Longitude),
                            Elevation = geoJson.Coordinates.Altitude,
                            Name = (string)feature.Properties["Title"],
                            Comment = ((DateTime)feature.Properties["Published"]).ToString(),
                            Description = (string)businessName,
                            Address = string.Format("{0} {1}", address, countryCode),
                            Type = poiType,
                            WebSite = (string)feature.Properties["Google Maps URL"],
                            Category = poiCategory
                        };
                    }
                }
                // Name of the location
                else if (properties.ContainsKey("location"))
                {
                    // Lower-case layout: each key is read only when present, so a missing key
                    // gives null instead of an exception. The place name becomes the description.
                    JObject location = properties["location"] as JObject;
                    if (location != null)
                    {
                        JToken address = location.ContainsKey("address") ? location.GetValue("address") : null;
                        JToken name = location.ContainsKey("name") ? location.GetValue("name") : null;
                        JToken countryCode = location.ContainsKey("country_code") ? location.GetValue("country_code") : null;
                        poi = new PoiViewModel()
                        {
                            Location = new Location(geoJson.Coordinates.Latitude, geoJson.Coordinates.Longitude),
                            Elevation = geoJson.Coordinates.Altitude,
                            Name = feature.Properties.ContainsKey("name") ? (string)feature.Properties["name"] : null,
                            Comment = feature.Properties.ContainsKey("date") ? ((DateTime)feature.Properties["date"]).ToString() : null,
                            Description = (string)name,
                            Address = string.Format("{0} {1}", address, countryCode),
                            Type = poiType,
                            WebSite = feature.Properties.ContainsKey("google_maps_url") ? (string)feature.Properties["google_maps_url"] : null,
                            Category = poiCategory
                        };
                    }
                }
            }

            try
            {
                // Features without a usable location object get a POI built from the coordinates,
                // name, date and Maps URL. An exception here, such as a date value that is not a
                // DateTime, is traced and leaves poi null.
                if (poi == null)
                {
                    poi = new PoiViewModel()
                    {
                        Location = new Location(geoJson.Coordinates.Latitude, geoJson.Coordinates.Longitude),
                        Elevation = geoJson.Coordinates.Altitude,
                        Name = feature.Properties.ContainsKey("name") ? (string)feature.Properties["name"] : null,
                        Comment = feature.Properties.ContainsKey("date") ? ((DateTime)feature.Properties["date"]).ToString() : null,
                        Type = poiType,
                        WebSite = feature.Properties.ContainsKey("google_maps_url") ? (string)feature.Properties["google_maps_url"] : null,
                        Category = poiCategory
                    };
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("POIHelper.GetPOIFromGeoJSON failed: {0}", ex), "Error");
            }
            // The last fallback skips the date and URL lookups, and the name defaults to Google
            // Maps POI when the feature has none.
            if (poi == null)
            {
                poi = new PoiViewModel()
                {
                    Location = new Location(geoJson.Coordinates.Latitude, geoJson.Coordinates.Longitude),
                    Elevation = geoJson.Coordinates.Altitude,
                    Name = feature.Properties.ContainsKey("name") ? (string)feature.Properties["name"] : "Google Maps POI",
                    Type = poiType,
                    Category = poiCategory
                };
            }
            if (poi != null)
            {
                // The POI is returned only with a valid location whose latitude and longitude are
                // both non-zero. A point exactly on the equator or on the prime meridian is
                // therefore dropped, just like 0,0. An unnamed POI takes its description as name,
                // or else the date text.
                if (poi.Location.IsValid() && (poi.Location.Latitude != 0) && (poi.Location.Longitude != 0))
                {
                    if (string.IsNullOrEmpty(poi.Name))
                    {
                        if (poi.HasDescription)
                        {
                            poi.Name = poi.Description;
                        }
                        else if (properties.ContainsKey("date"))
                        {
                            poi.Name = ((DateTime)feature.Properties["date"]).ToString();
                        }
                    }

                    return poi;
                }
            }

            return null;
        }

        /// <summary>
        /// Import POIs from a GeoJSON-File.
        /// </summary>
        public static async Task ImportPOIsFromGeoJSONFile(MainViewModel mainViewModel, string filename, string poiType, string poiCategory, bool isValidateAddressEnabled, bool isValidateElevationEnabled, bool isValidateRoadEnabled, bool isFindStreetSideImagesEnabled, bool isCopyFilenamesToHashtagsEnabled, string customHashtags)
        {
            // A missing or empty file throws ArgumentOutOfRangeException before any progress
            // window opens. Without a category the file name without extension is used, so
            // Cafes.json gives Cafes.
            if (!File.Exists(filename))
            {
                throw new ArgumentOutOfRangeException("File not found: " + filename);
            }
            if (string.IsNullOrEmpty(poiCategory))
            {
                poiCategory = Path.GetFileNameWithoutExtension(filename);
            }
            string content = File.ReadAllText(filename);
            if (string.IsNullOrEmpty(content))
            {
                throw new ArgumentOutOfRangeException("File seems to be empty: " + filename);
            }

            try
            {
                Trace.WriteLine("POIHelper.ImportGeoJSON: " + filename, "Info");

                // The whole file is read as one FeatureCollection. Each feature is converted,
                // given the default type and category where it has none, enriched by
                // AddAdditionalPOIInformation and stored through ImportPOI, one at a time.
                GeoJSON.Net.Feature.FeatureCollection fc = JsonConvert.DeserializeObject<GeoJSON.Net.Feature.FeatureCollection>(content);

                WayPointResolver wayPointResolver = new WayPointResolver();

                int total = fc.Features.Count();
                int current = 1; // start at 1 for Progress
                ProgressInfoManager.Current.Open(mainViewModel.Parent, 0, fc.Features.Count(), 0, Resources.Progress_ImportingPOIs, true, nameof(ImportPOIsFromGeoJSONFile));
                foreach (GeoJSON.Net.Feature.Feature feature in fc.Features)
                {
                    // Progress is reported before the cancellation check, so the text for the POI
                    // that is then skipped is still shown. Cancelling keeps every POI stored so
                    // far.
                    ProgressInfoManager.Current.ReportProgress(string.Format("{0} {1}/{2}", Resources.Progress_ImportingPOI, current++, total), nameof(ImportPOIsFromGeoJSONFile));
                    if (ProgressInfoManager.Current.IsCancellationRequested)
                    {
                        break;
                    }

                    PoiViewModel poi = POIHelper.GetPOIFromGeoJSON(feature, poiType, poiCategory, isValidateAddressEnabled);
                    if (poi != null)
                    {
                        if (string.IsNullOrEmpty(poi.Type))
                        {
                            poi.Type = poiType;
                        }
                        if (string.IsNullOrEmpty(poi.Category))
                        {
                            poi.Category = poiCategory;
                        }

                        await AddAdditionalPOIInformation(filename, wayPointResolver, poi, isValidateAddressEnabled, isValidateElevationEnabled, isValidateRoadEnabled, isFindStreetSideImagesEnabled, isCopyFilenamesToHashtagsEnabled, customHashtags);

                        ImportPOI(poi, mainViewModel.DB);
                    }
                }
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(ImportPOIsFromGeoJSONFile));
            }
        }

        /// <summary>
        /// Validate or fill type and category.
        /// </summary>
        /// <param name="poi"></param>
        /// <param name="type"></param>
        /// <param name="category"></param>
        /// <param name="filename"></param>
        public static void TryFillTypeAndCategory(PoiViewModel poi, string type, string category, CsvColumnSelectorViewModel csvColumnSelectorViewModel, CsvRecordViewModel csvRecordViewModel, string filename)
        {
            // Resolves POIType and POICategory against the managers. An explicit type or category
            // that is found by name replaces the current one, and an empty argument clears it. A
            // non-empty name that is not found leaves the current value as it is.
            if (poi == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(type))
            {
                POIType poiType = POITypeManager.Current.GetItem(type);
                if (poiType != null)
                {
                    poi.POIType = poiType;
                }
            }
            else
            {
                poi.POIType = null;
            }

            if (!string.IsNullOrEmpty(category))
            {
                POICategory poiCateogry = POICategoryManager.Current.GetItemByName(category);
                if (poiCateogry != null)
                {
                    poi.POICategory = poiCateogry;
                }
            }
            else
            {
                poi.POICategory = null;
            }

            // Check if selected POI type is an index
            if ((poi.POIType != null) && !string.IsNullOrEmpty(poi.POIType.Name))
            {
                // The fallbacks then run in order, each one only while the type is still null.
                // They try the current type's name again, then poi.Type, the type argument, the
                // CSV type column of the record, an existing type named after the file, and
                // finally a new type created from the file name. With nothing else set, importing
                // Cafes.csv gives the type Cafes, created if needed.
                poi.POIType = POITypeManager.Current.GetItem(poi.POIType.Name);
            }
            if (poi.POIType == null && !string.IsNullOrEmpty(poi.Type))
            {
                poi.POIType = POITypeManager.Current.GetItem(poi.Type);
            }
            if ((poi.POIType == null) && !string.IsNullOrEmpty(type))
            {
                poi.POIType = POITypeManager.Current.GetItem(type);
            }
            if ((poi.POIType == null) && (csvColumnSelectorViewModel != null))
            {
                var pt = csvColumnSelectorViewModel.GetPoiType(csvRecordViewModel);
                poi.POIType = POITypeManager.Current.GetItem(pt);
            }
            if (poi.POIType == null && !string.IsNullOrEmpty(filename))
            {
                poi.POIType = POITypeManager.Current.GetItem(Path.GetFileNameWithoutExtension(filename));
            }
            if (poi.POIType == null  && !string.IsNullOrEmpty(filename))
            {
                poi.POIType = POITypeManager.Current.GetItemAddIfNotExists(Path.GetFileNameWithoutExtension(filename));
            }

            // Check if selected POI category is an index
            if ((poi.POICategory != null) && !string.IsNullOrEmpty(poi.POICategory.Name))
            {
                // Categories follow the same chain with lookups by name: the current name,
                // poi.Category, the category argument, the CSV category column, the file name, and
                // then a new category created from the file name.
                poi.POICategory = POICategoryManager.Current.GetItemByName(poi.POICategory.Name);
            }
            if (poi.POICategory == null && !string.IsNullOrEmpty(poi.Category))
            {
                poi.POICategory = POICategoryManager.Current.GetItemByName(poi.Category);
            }
            if (poi.POICategory == null && !string.IsNullOrEmpty(category))
            {
                poi.POICategory = POICategoryManager.Current.GetItemByName(category);
            }
            if ((poi.POICategory == null) && (csvColumnSelectorViewModel != null))
            {
                var pt = csvColumnSelectorViewModel.GetPoiCategory(csvRecordViewModel);
                poi.POICategory = POICategoryManager.Current.GetItemByName(pt);
            }
            if (poi.POICategory == null && !string.IsNullOrEmpty(filename))
            {
                poi.POICategory = POICategoryManager.Current.GetItemByName(Path.GetFileNameWithoutExtension(filename));
            }
            if (poi.POICategory == null && !string.IsNullOrEmpty(filename))
            {
                poi.POICategory = POICategoryManager.Current.GetItemAddIfNotExists(Path.GetFileNameWithoutExtension(filename));
            }
        }

        /// <summary>
        /// Import location from file.
        /// </summary>
        /// <param name="mainViewModel"></param>
        /// <param name="file"></param>
        public static void ImportPOIsFromFile(MainViewModel mainViewModel, string file)
        {
            // Shortcut for a single file, which still goes through the extension routing of
            // ImportPOIsFromFiles.
            ImportPOIsFromFiles(mainViewModel, new string[] { file });
        }

        /// <summary>
        /// Import location from file(s).
        /// </summary>
        /// <param name="mainViewModel"></param>
        /// <param name="files"></param>
        public static void ImportPOIsFromFiles(MainViewModel mainViewModel, string[] files)
        {
            try
            {
                // Files are grouped by extension, ignoring case, and only existing files count.
                // Each non-empty group opens its own modal import dialog in this fixed order: CSV,
                // GeoJSON (.json), KAK, GPX, KML with KMZ, then GPI. Each dialog appears after the
                // previous one closes. Other extensions are ignored, and a null array opens
                // nothing.
                string[] csvFiles = files?.Where(f => f.EndsWith(".csv", StringComparison.InvariantCultureIgnoreCase) && File.Exists(f)).ToArray();
                if ((csvFiles != null) && csvFiles.Any())
                {
                    POIImportView window = new POIImportView
                    {
                        Owner = mainViewModel.Parent,
                        DataContext = new POIImportViewModel(mainViewModel, csvFiles, POIImportFileTypeEnum.CSV)
                    };
                    window.ShowDialog();
                }

                string[] geoJsonFiles = files?.Where(f => f.EndsWith(".json", StringComparison.InvariantCultureIgnoreCase) && File.Exists(f)).ToArray();
                if ((geoJsonFiles != null) && geoJsonFiles.Any())
                {
                    POIImportView window = new POIImportView
                    {
                        Owner = mainViewModel.Parent,
                        DataContext = new POIImportViewModel(mainViewModel, geoJsonFiles, POIImportFileTypeEnum.GeoJSON)
                    };
                    window.ShowDialog();
                }

                string[] tplFiles = files?.Where(f => f.EndsWith(".kak", StringComparison.InvariantCultureIgnoreCase) && File.Exists(f)).ToArray();
                if ((tplFiles != null) && tplFiles.Any())
                {
                    POIImportView window = new POIImportView
                    {
                        Owner = mainViewModel.Parent,
                        DataContext = new POIImportViewModel(mainViewModel, tplFiles, POIImportFileTypeEnum.KAK)
                    };
                    window.ShowDialog();
                }

                string[] gpxFiles = files?.Where(f => f.EndsWith(".gpx", StringComparison.InvariantCultureIgnoreCase) && File.Exists(f)).ToArray();
                if ((gpxFiles != null) && gpxFiles.Any())
                {
                    POIImportView window = new POIImportView
                    {
                        Owner = mainViewModel.Parent,
                        DataContext = new POIImportViewModel(mainViewModel, gpxFiles, POIImportFileTypeEnum.GPX)
                    };
                    window.ShowDialog();
                }

                // KML and KMZ files share one dialog with the KML import type.
                string[] kmlFiles = files?.Where(f => (f.EndsWith(".kml", StringComparison.InvariantCultureIgnoreCase) && File.Exists(f)) || (f.EndsWith(".kmz", StringComparison.InvariantCultureIgnoreCase) && File.Exists(f))).ToArray();
                if ((kmlFiles != null) && kmlFiles.Any())
                {
                    POIImportView window = new POIImportView
                    {
                        Owner = mainViewModel.Parent,
                        DataContext = new POIImportViewModel(mainViewModel, kmlFiles, POIImportFileTypeEnum.KML)
                    };
                    window.ShowDialog();
                }

                string[] gpiFiles = files?.Where(f => f.EndsWith(".gpi", StringComparison.InvariantCultureIgnoreCase) && File.Exists(f)).ToArray();
                if ((gpiFiles != null) && gpiFiles.Any())
                {
                    POIImportView window = new POIImportView
                    {
                        Owner = mainViewModel.Parent,
                        DataContext = new POIImportViewModel(mainViewModel, gpiFiles, POIImportFileTypeEnum.GPI)
                    };
                    window.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("POIHelper.ImportPOIsFromFiles failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Import POIs from a KAK file.
        /// </summary>
        /// <param name="mainViewModel">The view model.</param>
        /// <param name="filename">The KAK-file.</param>
        /// <param name="poiType">POI type used for all POIs.</param>
        /// <param name="poiCategory">POI category used for all POIs.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException">If the file does not exist.</exception>
        public static async Task ImportPOIsFromAllanexFile(MainViewModel mainViewModel, string filename, string poiType, string poiCategory, bool isValidateAddressEnabled, bool isValidateElevationEnabled, bool isValidateRoadEnabled, bool isFindStreetSideImagesEnabled, bool isCopyFilenamesToHashtagsEnabled, string customHashtags)
        {
            // Reads the file with the GPX reader, without the hashtag options that
            // ImportPOIsFromGPXFile passes. It then fills empty types and categories, enriches
            // each POI and stores it like the other importers. A missing file throws before any
            // progress window opens.
            if (!File.Exists(filename))
            {
                throw new ArgumentOutOfRangeException("File not found: " + filename);
            }
            if (string.IsNullOrEmpty(poiCategory))
            {
                poiCategory = Path.GetFileNameWithoutExtension(filename);
            }

            try
            {
                Trace.WriteLine("POIHelper.ImportPOIsFromAllanexFile: " + filename, "Info");

                List<PoiViewModel> pois = GpxHelper.ReadPOIsFromGpxFile(filename);
                ProgressInfoManager.Current.Open(mainViewModel.Parent, 0, pois.Count(), 0, Resources.Progress_ImportingPOIs, true, nameof(ImportPOIsFromAllanexFile));

                WayPointResolver wayPointResolver = new WayPointResolver();

                int current = 0;
                int total = pois.Count;
                foreach (PoiViewModel poi in pois)
                {
                    // Counting starts at 0 here, so the first report reads 0/total.
                    ProgressInfoManager.Current.ReportProgress(string.Format("{0} {1}/{2}", Resources.Progress_ImportingPOI, current++, total), nameof(ImportPOIsFromAllanexFile));
                    if (ProgressInfoManager.Current.IsCancellationRequested)
                    {
                        break;
                    }
                    if (string.IsNullOrEmpty(poi.Type))
                    {
                        poi.Type = poiType;
                    }
                    if (string.IsNullOrEmpty(poi.Category))
                    {
                        poi.Category = poiCategory;
                    }

                    await AddAdditionalPOIInformation(filename, wayPointResolver, poi, isValidateAddressEnabled, isValidateElevationEnabled, isValidateRoadEnabled, isFindStreetSideImagesEnabled, isCopyFilenamesToHashtagsEnabled, customHashtags);

                    ImportPOI(poi, mainViewModel.DB);
                }
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(ImportPOIsFromAllanexFile));
            }
        }
        /// <summary>
        /// Import POIs from a GPX file.
        /// </summary>
        /// <param name="mainViewModel">The view model.</param>
        /// <param name="filename">The GPX-file.</param>
        /// <param name="poiType">POI type used for all POIs.</param>
        /// <param name="poiCategory">POI category used for all POIs.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException">If the file does not exist.</exception>
        public static async Task ImportPOIsFromGPXFile(MainViewModel mainViewModel, string filename, string poiType, string poiCategory, bool isValidateAddressEnabled, bool isValidateElevationEnabled, bool isValidateRoadEnabled, bool isFindStreetSideImagesEnabled, bool isCopyFilenamesToHashtagsEnabled, string customHashtags)
        {
            if (!File.Exists(filename))
            {
                throw new ArgumentOutOfRangeException("File not found: " + filename);
            }
            if (string.IsNullOrEmpty(poiCategory))
            {
                poiCategory = Path.GetFileNameWithoutExtension(filename);
            }

            try
            {
                Trace.WriteLine("POIHelper.ImportPOIsFromGPXFile: " + filename, "Info");

                // Whether POI types and categories are copied into hashtags is taken from the
                // settings and handed to the GPX reader.
                List<PoiViewModel> pois = GpxHelper.ReadPOIsFromGpxFile(filename, Settings.Default.IsCopyPOITypesToHashtagsEnabled, Settings.Default.IsCopyPOICategoriesToHashtagsEnabled);
                ProgressInfoManager.Current.Open(mainViewModel.Parent, 0, pois.Count(), 0, Resources.Progress_ImportingPOIs, true, nameof(ImportPOIsFromGPXFile));

                WayPointResolver wayPointResolver = new WayPointResolver();

                int current = 0;
                int total = pois.Count;
                foreach (PoiViewModel poi in pois)
                {
                    ProgressInfoManager.Current.ReportProgress(string.Format("{0} {1}/{2}", Resources.Progress_ImportingPOI, current++, total), nameof(ImportPOIsFromGPXFile));
                    if (ProgressInfoManager.Current.IsCancellationRequested)
                    {
                        break;
                    }

                    if (string.IsNullOrEmpty(poi.Type))
                    {
                        poi.Type = poiType;
                    }
                    if (string.IsNullOrEmpty(poi.Category))
                    {
                        poi.Category = poiCategory;
                    }

                    await AddAdditionalPOIInformation(filename, wayPointResolver, poi, isValidateAddressEnabled, isValidateElevationEnabled, isValidateRoadEnabled, isFindStreetSideImagesEnabled, isCopyFilenamesToHashtagsEnabled, customHashtags);

                    ImportPOI(poi, mainViewModel.DB);
                }
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(ImportPOIsFromGPXFile));
            }
        }

        /// <summary>
        /// Import POIs from a GPI file.
        /// </summary>
        /// <param name="mainViewModel">The view model.</param>
        /// <param name="filename">The GPI-file.</param>
        /// <param name="poiType">POI type used for all POIs.</param>
        /// <param name="poiCategory">POI category used for all POIs.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException">If the file does not exist.</exception>
        public static async Task ImportPOIsFromGPIFile(MainViewModel mainViewModel, string filename, string poiType, string poiCategory, bool isValidateAddressEnabled, bool isValidateElevationEnabled, bool isValidateRoadEnabled, bool isFindStreetSideImagesEnabled, bool isCopyFilenamesToHashtagsEnabled, string customHashtags)
        {
            // For GPI files it is the type argument, not the category, that falls back to the file
            // name, and every POI gets that type, replacing the one read. A given category
            // argument overrides the GPI category. Otherwise the category stored in the file is
            // kept, and only a POI without one gets the file name.
            if (!File.Exists(filename))
            {
                throw new ArgumentOutOfRangeException("File not found: " + filename);
            }
            if (string.IsNullOrEmpty(poiType))
            {
                poiType = Path.GetFileNameWithoutExtension(filename);
            }
            try
            {
                Trace.WriteLine("POIHelper.ImportPOIsFromGPIFile: " + filename, "Info");

                List<PoiViewModel> pois = ReadPOIsFromGPIFile(filename);
                ProgressInfoManager.Current.Open(mainViewModel.Parent, 0, pois.Count(), 0, Resources.Progress_ImportingPOIs, true, nameof(ImportPOIsFromGPIFile));

                WayPointResolver wayPointResolver = new WayPointResolver();

                int current = 0;
                int total = pois.Count;
                foreach (PoiViewModel poi in pois)
                {
                    ProgressInfoManager.Current.ReportProgress(string.Format("{0} {1}/{2}", Resources.Progress_ImportingPOI, current++, total), nameof(ImportPOIsFromGPIFile));
                    if (ProgressInfoManager.Current.IsCancellationRequested)
                    {
                        break;
                    }

                    poi.Type = poiType;
                    if (!string.IsNullOrEmpty(poiCategory))
                    {
                        poi.Category = poiCategory;
                    }
                    else if (string.IsNullOrEmpty(poi.Category))
                    {
                        poi.Category = Path.GetFileNameWithoutExtension(filename);
                    }

                    await AddAdditionalPOIInformation(filename, wayPointResolver, poi, isValidateAddressEnabled, isValidateElevationEnabled, isValidateRoadEnabled, isFindStreetSideImagesEnabled, isCopyFilenamesToHashtagsEnabled, customHashtags);

                    ImportPOI(poi, mainViewModel.DB);
                }
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(ImportPOIsFromGPIFile));
            }
        }

        /// <summary>
        /// Read POIs from a GPI file.
        /// </summary>
        /// <param name="filename">The GPI file to be read</param>
        public static List<PoiViewModel> ReadPOIsFromGPIFile(string filename)
        {
            // Returns an empty list for a missing file, and whatever was collected before an
            // exception. A damaged file that GpiReader reads only in part is traced together with
            // its problems, and the readable points are still returned.
            List<PoiViewModel> pois = new List<PoiViewModel>();
            if (!File.Exists(filename))
            {
                return pois;
            }

            try
            {
                GpiFile gpiFile = GpiReader.ReadFile(filename, true);
                if (!gpiFile.IsComplete)
                {
                    Trace.WriteLine("ReadPOIsFromGPIFile: '" + filename + "' is damaged, only part of it could be read: " + string.Join(" | ", gpiFile.Problems), "Warning");
                }

                foreach (GpiCategory category in gpiFile.Categories)
                {
                    foreach (GpiPoint point in category.Points)
                    {
                        PoiViewModel poi = new PoiViewModel
                        {
                            Location = new Location(point.Latitude, point.Longitude),
                            Name = point.Name,
                            Phone = point.PhoneNumber,
                            Category = category.Name
                        };

                        // The GPI description is preferred as the description, with the comment as
                        // fallback. The comment is kept separately only when both are present, so
                        // a point with only a comment gets that text as its description.
                        poi.Description = !string.IsNullOrEmpty(point.Description) ? point.Description : point.Comment;
                        if (!string.IsNullOrEmpty(point.Description) && !string.IsNullOrEmpty(point.Comment))
                        {
                            poi.Comment = point.Comment;
                        }
                        // The address parts are joined by FormatGPIAddress. A proximity alert with
                        // a positive distance becomes the POI's proximity in metres.
                        poi.Address = FormatGPIAddress(point.Address);

                        if (point.Alert != null && point.Alert.ProximityMeters > 0)
                        {
                            poi.Proximity = point.Alert.ProximityMeters;
                        }

                        pois.Add(poi);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("ReadPOIsFromGPIFile failed: Filename: {0} Error: {1}", filename, ex), "Error");
            }
            return pois;
        }

        /// <summary>
        /// Joins the non-blank parts with a comma and a space: street, then postal code and city as
        /// one part, then state and country. Street Main Street 1, postal code 12345, city
        /// Sampletown and country DE give Main Street 1, 12345 Sampletown, DE. A null or empty
        /// address, or one whose parts are all blank, gives null.
        /// </summary>
        private static string FormatGPIAddress(GpiAddress address)
        {
            if (address == null || address.IsEmpty)
            {
                return null;
            }

            List<string> components = new List<string>();
            if (!string.IsNullOrWhiteSpace(address.Street))
            {
                components.Add(address.Street.Trim());
            }
            // Postal code and city are joined before trimming, so if one of them is missing the
            // other remains without stray spaces.
            string cityLine = (address.PostalCode + " " + address.City).Trim();
            if (!string.IsNullOrWhiteSpace(cityLine))
            {
                components.Add(cityLine);
            }
            if (!string.IsNullOrWhiteSpace(address.State))
            {
                components.Add(address.State.Trim());
            }
            if (!string.IsNullOrWhiteSpace(address.Country))
            {
                components.Add(address.Country.Trim());
            }

            return components.Any() ? string.Join(", ", components) : null;
        }

        /// <summary>
        /// Add additional information to POI, like elevation, raod/navigable.
        /// </summary>
        /// <param name="wayPointResolver"></param>
        /// <param name="poi"></param>
        /// <param name="isValidateRoadEnabled"></param>
        /// <param name="isFindStreetSideImagesEnabled"></param>
        public static async Task AddAdditionalPOIInformation(string filename, WayPointResolver wayPointResolver, PoiViewModel poi, bool isValidateAddressEnabled, bool isValidateElevationEnabled, bool isValidateRoadEnabled, bool isFindStreetSideImagesEnabled, bool isCopyFilenamesToHashtagsEnabled, string customHashtags)
        {
            // Enriches the POI in place in a fixed order: reverse-geocoded address, elevation,
            // road snapping, street-side image, then hashtags. Each step runs only when its flag
            // is set and awaits its lookup, so an import waits for these calls one POI at a time.
            // An empty address result keeps the existing address.
            if (isValidateAddressEnabled)
            {
                string address = await wayPointResolver.TryFindLocationAddressAsync(poi.Location.Latitude, poi.Location.Longitude);
                if (!string.IsNullOrEmpty(address))
                {
                    poi.Address = address;
                }
            }
            if (isValidateElevationEnabled)
            {
                // The elevation is overwritten with whatever the resolver returns.
                poi.Elevation = await ElevationResolver.GetElevationDataAsync(poi.Location.Latitude, poi.Location.Longitude);
            }
            if (isValidateRoadEnabled)
            {
                // The snapped result and the POI are both handed to
                // POIImportViewModel.ProcessSnappedPoint.
                POIImportViewModel.ProcessSnappedPoint(await WayPointResolver.SnapPointToRoadAsync(poi.Location), poi);
            }

            if (isFindStreetSideImagesEnabled)
            {
                // An image is searched only when the POI has no existing attachment file. The
                // image is saved under the POI's GUID with .jpg. When that file appears, it
                // becomes the attachment and the website is replaced by the value returned from
                // the image lookup. When it does not, the website is cleared.
                if (!DatabaseFileHelper.Exists(DatabaseFileKind.POI, poi.Attachment))
                {
                    string fileName = DatabaseFileHelper.GetPathForNewFile(DatabaseFileKind.POI, poi.GUID + ".jpg");
                    string webSite = StreetSideImageHelper.TryFindStreetSideImage(poi.Location, fileName, 1, 0, 0);
                    if (File.Exists(fileName))
                    {
                        poi.Attachment = DatabaseFileHelper.ToAttachmentValue(fileName);
                        poi.WebSite = webSite ?? null;
                    }
                    else
                    {
                        poi.WebSite = null;
                    }
                }
            }

            if (isCopyFilenamesToHashtagsEnabled)
            {
                // The file name becomes a hashtag with spaces and # removed, so My Trip #1.gpx
                // appends #MyTrip1 after a space.
                string filenameWithoutExtension = Path.GetFileNameWithoutExtension(filename);
                filenameWithoutExtension = filenameWithoutExtension?.Replace(" ", "")?.Replace("#", "");
                if (!string.IsNullOrEmpty(filenameWithoutExtension))
                {
                    poi.HashTags = poi.HashTags + " #" + filenameWithoutExtension;
                }
            }

            if (!string.IsNullOrEmpty(customHashtags))
            {
                // Custom hashtags are parsed and appended after a space, in the form produced by
                // GetHashTagsString.
                List<string> hashTags = customHashtags.ParseHashTags();
                if ((hashTags != null) && hashTags.Any())
                {
                    poi.HashTags = poi.HashTags + " " + hashTags.GetHashTagsString();
                }
            }
        }

        /// <summary>
        /// Import POIs from KML-File.
        /// </summary>
        /// <param name="mainViewModel">The view model.</param>
        /// <param name="filename">The KML file.</param>
        /// <param name="poiType">POI type used for all POIs.</param>
        /// <param name="poiCategory">POI category used for all POIs.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException">If the file does not exist.</exception>
        public static void ImportPOIsFromKMLFile(MainViewModel mainViewModel, string filename, string poiType, string poiCategory)
        {
            // Imports KML or KMZ without any enrichment. Empty types and categories are filled,
            // and each POI goes straight to ImportPOI. The method runs synchronously and throws
            // for a missing file.
            if (!File.Exists(filename))
            {
                throw new ArgumentOutOfRangeException("File not found: " + filename);
            }
            if (string.IsNullOrEmpty(poiCategory))
            {
                poiCategory = Path.GetFileNameWithoutExtension(filename);
            }

            try
            {
                Trace.WriteLine("POIHelper.ImportPOIsFromKMLFile: " + filename, "Info");

                List<PoiViewModel> pois = GpxHelper.ReadPOIsFromKMLFile(filename);
                ProgressInfoManager.Current.Open(mainViewModel.Parent, 0, pois.Count(), 0, Resources.Progress_ImportingPOIs, true, nameof(ImportPOIsFromKMLFile));

                int current = 0;
                int total = pois.Count;
                foreach (PoiViewModel poi in pois)
                {
                    ProgressInfoManager.Current.ReportProgress(string.Format("{0} {1}/{2}", Resources.Progress_ImportingPOI, current++, total), nameof(ImportPOIsFromKMLFile));
                    if (ProgressInfoManager.Current.IsCancellationRequested)
                    {
                        break;
                    }
                    if (string.IsNullOrEmpty(poi.Type))
                    {
                        poi.Type = poiType;
                    }
                    if (string.IsNullOrEmpty(poi.Category))
                    {
                        poi.Category = poiCategory;
                    }

                    ImportPOI(poi, mainViewModel.DB);
                }
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(ImportPOIsFromKMLFile));
            }
        }

        /// <summary>
        /// Import a POI into the database.
        /// </summary>
        /// <param name="poi">The POI.</param>
        /// <param name="db">Database context.</param>
        public static void ImportPOI(PoiViewModel poi, GpxDataModel db)
        {
            // Writes one POI into the database context. With the duplicate-skip setting on, a
            // record counts as the same POI when name, address and description are equal and both
            // coordinates differ by less than 0.0001 degrees; that record is updated instead of
            // adding a new one. So 48.13710 and 48.13715 match, while 48.1371 and 48.1373 do not.
            // Errors, including failed saves, are traced and not rethrown.
            try
            {
                bool exists = false;
                if (Settings.Default.IsSkipDuplicatePOIsEnabled)
                {
                    exists = db.POIs.Any(p => (p.Name == poi.Name) && (p.Address == poi.Address) && (p.Description == poi.Description) && (Math.Abs((double)p.Latitude - poi.Location.Latitude) < 0.0001) && (Math.Abs((double)p.Longitude - poi.Location.Longitude) < 0.0001));
                }
                if (!exists)
                {
                    POI p = db.POIs.Create();
                    db.POIs.Add(p);
                    // A POI without a GUID gets a new one, and that GUID is what the change
                    // message carries.
                    p.GUID = poi.GUID != null ? poi.GUID : Guid.NewGuid().ToString();
                    p.Name = poi.Name;
                    p.Description = poi.Description;
                    p.Comment = poi.Comment;
                    p.Latitude = poi.Location.Latitude;
                    p.Longitude = poi.Location.Longitude;
                    p.Elevation = poi.Elevation;
                    p.Address = poi.Address;
                    p.WebSite = poi.WebSite;
                    p.Phone = poi.Phone;
                    p.HashTags = poi.HashTags;
                    // New records store only the attachment's file name.
                    p.Attachment = Path.GetFileName(poi.Attachment);
                    // Fill POIType and POICategory
                    ValidatePoiTypeAndName(poi, db, p);

                    // Save POI
                    try
                    {
                        db.SaveChanges();
                    }
                    catch
                    {
                        // A failed save detaches the new entity, so it does not stay pending in
                        // the shared context and get saved again by the next SaveChanges. The
                        // rethrow is caught and traced by the outer handler.
                        db.Entry(p).State = EntityState.Detached;
                        throw;
                    }

                    // Listeners learn about the stored POI through the messenger, which sends its
                    // GUID.
                    Messenger.Default.Send(new POIDatabaseItemChangedMessage(p.GUID));
                }
                else
                {
                    // The record to update is found by the same criteria as the duplicate check. If
                    // none matches, nothing is saved.
                    POI p = db.POIs.FirstOrDefault(x => (x.Name == poi.Name) && (x.Address == poi.Address) && (x.Description == poi.Description) && (Math.Abs((double)x.Latitude - poi.Location.Latitude) < 0.0001) && (Math.Abs((double)x.Longitude - poi.Location.Longitude) < 0.0001));
                    // The view model takes over the existing record's GUID, so the message and
                    // later lookups refer to that record. On this path the attachment goes through
                    // DatabaseFileHelper.ToAttachmentValue.
                    if (p != null)
                    {
                        poi.GUID = p.GUID;
                        p.Name = poi.Name;
                        p.Description = poi.Description;
                        p.Comment = poi.Comment;
                        p.Latitude = poi.Location.Latitude;
                        p.Longitude = poi.Location.Longitude;
                        p.Elevation = poi.Elevation;
                        p.Address = poi.Address;
                        p.WebSite = poi.WebSite;
                        p.Phone = poi.Phone;
                        p.HashTags = poi.HashTags;
                        p.Attachment = DatabaseFileHelper.ToAttachmentValue(poi.Attachment);
                        // Fill POIType and POICategory
                        ValidatePoiTypeAndName(poi, db, p);

                        // Save POI
                        db.SaveChanges();

                        Messenger.Default.Send(new POIDatabaseItemChangedMessage(poi.GUID));
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("POIHelper.ImportPOI failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Picks the entity's type and category. A valid type on the view model is used as it is.
        /// Otherwise the database is searched for a type whose name equals poiViewModel.Type, and
        /// when none matches the manager returns or creates one with that name. Categories follow
        /// the same rule with poiViewModel.Category.
        /// </summary>
        private static void ValidatePoiTypeAndName(PoiViewModel poiViewModel, GpxDataModel db, POI poi)
        {
            if (poiViewModel.POIType == null || !poiViewModel.POIType.IsValid)
            {
                poi.POIType = db.POITypes.FirstOrDefault(t => t.Name == poiViewModel.Type);
                if ((poi.POIType == null) || (string.IsNullOrEmpty(poiViewModel.Type) && !poiViewModel.POIType.IsValid))
                {
                    poi.POIType = POITypeManager.Current.GetItemAddIfNotExists(poiViewModel.Type);
                }
            }
            else
            {
                poi.POIType = poiViewModel.POIType;
            }

            if (poiViewModel.POICategory == null || !poiViewModel.POICategory.IsValid)
            {
                poi.POICategory = db.POICategories.FirstOrDefault(t => t.Name == poiViewModel.Category);
                if ((poi.POICategory == null) || (string.IsNullOrEmpty(poiViewModel.Category) && !poiViewModel.POICategory.IsValid))
                {
                    poi.POICategory = POICategoryManager.Current.GetItemAddIfNotExists(poiViewModel.Category);
                }
            }
            else
            {
                poi.POICategory = poiViewModel.POICategory;
            }
        }

        /// <summary>
        /// Run Power-Search.
        /// </summary>
        public static List<PoiViewModel> RunPowerSearch(MainViewModel mainViewModel, DorsaTia.Models.POIEntityType poiEntityType, Location location, double radius, int maxNumberOfSearchResults)
        {
            // Speed cameras are searched with Overpass. Any other type goes to the provider of the
            // current map family when that provider is enabled, and otherwise to Google. After an
            // exception the result is null.
            try
            {
                if (poiEntityType.CategoryId == "SpeedCamera")
                {
                    // Converts the radius into a bounding box. The distance covered by one degree
                    // of latitude and of longitude at this location turns 2 × radius into degrees.
                    // With radius 2 and about 111 per degree of latitude, the box is about 0.036
                    // degrees high. The longitude span widens towards the poles, where a degree of
                    // longitude is shorter.
                    double kmPerDegreeLatitude = LocationExtensions.DistanceFrom(location, new Location(location.Latitude + 1, location.Longitude));
                    double kmPerDegreeLongitude = LocationExtensions.DistanceFrom(location, new Location(location.Latitude, location.Longitude + 1));
                    LocationRect mapBoundingRectangle = new LocationRect(location, 2 * radius / kmPerDegreeLongitude, 2 * radius / kmPerDegreeLatitude);
                    List<PoiViewModel> pois = RunPowerSearchOSM(mainViewModel, "relation[\"type\"=\"enforcement\"][\"enforcement\"=\"maxspeed\"]", mapBoundingRectangle, maxNumberOfSearchResults);
                    // The box includes its corners, which lie farther away than the radius, so
                    // results outside the circle are removed afterwards. Looping over the copy
                    // made by ToList allows removing from pois during the loop.
                    foreach (PoiViewModel poi in pois.ToList())
                    {
                        if (LocationExtensions.DistanceFrom(poi.Location, location) > radius)
                        {
                            pois.Remove(poi);
                        }
                    }
                    return pois;
                }

                if ((MainViewModel.Current.MapFamily == MapFamilyEnum.GoogleMaps) && Settings.Default.IsGoogleMapsEnabled)
                {
                    return POIHelper.FindPOIsByRadiusGoogleMaps(mainViewModel, poiEntityType, location, radius, maxNumberOfSearchResults);
                }
                else if ((MainViewModel.Current.MapFamily == MapFamilyEnum.HereMaps) && Settings.Default.IsHEREMapsEnabled)
                {
                    return POIHelper.FindPOIsByRadiusHERE(mainViewModel, poiEntityType, location, radius, maxNumberOfSearchResults);
                }
                else
                {
                    return POIHelper.FindPOIsByRadiusGoogleMaps(mainViewModel, poiEntityType, location, radius, maxNumberOfSearchResults);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("POIHelper.RunPOISearch failed: {0}", ex), "Error");
            }

            return null;
        }
        /// <summary>
        /// Run Power-Search with HERE.
        /// </summary>
        public static List<PoiViewModel> RunPowerSearchHERE(MainViewModel mainViewModel, DorsaTia.Models.POIEntityType poiEntityType, LocationRect mapBoundingRectangle, int maxNumberOfSearchResults, bool isTemporaryTypeAndCategoryEnabled)
        {
            // Speed cameras come from Overpass for the given box and are all filed under the type
            // OSM and the speed camera category. Other entity types use a HERE circle search
            // around the box centre.
            try
            {
                if (poiEntityType.CategoryId == "SpeedCamera")
                {
                    List<PoiViewModel> pois = POIHelper.RunPowerSearchOSM(mainViewModel, "relation[\"type\"=\"enforcement\"][\"enforcement\"=\"maxspeed\"]", mapBoundingRectangle, maxNumberOfSearchResults);
                    if (!pois.IsNullOrEmpty())
                    {
                        POIType type = POITypeManager.Current.GetItemAddIfNotExists("OSM");
                        POICategory category = POICategoryManager.Current.GetItemAddIfNotExists(Resources.POIEntityType_SpeedCamera);
                        foreach (PoiViewModel poi in pois)
                        {
                            poi.POIType = type;
                            poi.POICategory = category;
                        }
                    }
                    return pois;
                }
                else
                {
                    // The radius is half the length of the box's west edge, rounded up. An edge of
                    // 7.3 gives 3.65 and then 4, which the HERE request multiplies by 1000 to
                    // 4000. The circle spans the box height but does not reach the corners.
                    double radius = Math.Ceiling(mapBoundingRectangle.Northwest.DistanceFrom(mapBoundingRectangle.Southwest) / 2);
                    return FindPOIsByRadiusHERE(mainViewModel, poiEntityType, mapBoundingRectangle.Center, radius, maxNumberOfSearchResults, isTemporaryTypeAndCategoryEnabled);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("POIHelper.RunPowerSearchHERE failed: {0}", ex), "Error");
            }

            return null;
        }

        public static async Task<PoiViewModel> TryFindPOIAsync(MainViewModel mainViewModel, Location location)
        {
            // In offline mode nothing is looked up and null is returned. Otherwise the nearest
            // provider POI is used if one is found. Failing that, a reverse-geocoded name and
            // address build a user-defined POI, and failing that, a user-defined POI with the
            // generic POI name is returned. Null comes back only in offline mode or after an
            // exception.
            if (mainViewModel.IsOfflineModeActive)
            {
                return null;
            }

            try
            {
                PoiViewModel poi = POIHelper.FindPOIByRadius(mainViewModel, location, 0.05, 1, 0.025);
                if (poi != null)
                {
                    return poi;
                }
                if (poi == null)
                {
                    WayPointResolver waypointResolver = new WayPointResolver();
                    string name = await waypointResolver.TryFindLocationNameAsync(location.Latitude, location.Longitude);
                    if (!string.IsNullOrEmpty(name))
                    {
                        string address = await waypointResolver.TryFindLocationAddressAsync(location.Latitude, location.Longitude);
                        // When the resolver's name is just the address, the generic POI name is
                        // used instead.
                        if (name == address)
                        {
                            name = Resources.Text_POI;
                        }
                        return new PoiViewModel(MainViewModel.GetMainWindow(), location, name, address, Resources.POICategories_Items_User_defined, null);
                    }
                }
                return new PoiViewModel(MainViewModel.GetMainWindow(), location, Resources.Text_POI, null, Resources.POICategories_Items_User_defined, null);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("POIHelper.TryFindPOI failed: {0}", ex), "Error");
            }

            return null;
        }

        /// <summary>
        /// Tries the providers in turn and returns the first hit. Google, when it is the map family
        /// and enabled, searches within 0.05 of the point and returns the nearest result. HERE,
        /// under the same condition, browses up to ten results and returns the nearest. Azure Maps
        /// is then asked for one result within radius.
        /// </summary>
        public static PoiViewModel FindPOIByRadius(MainViewModel mainViewModel, Location location, double radius, int maxNumberOfSearchResults, double maxDistance)
        {
            if ((MainViewModel.Current.MapFamily == MapFamilyEnum.GoogleMaps) && Settings.Default.IsGoogleMapsEnabled)
            {
                List<PoiViewModel> pois = FindPOIsByRadiusGoogleMaps(mainViewModel, location, 0.05);
                if (!pois.IsNullOrEmpty())
                {
                    PoiViewModel poi = pois.OrderBy(p => p.Location.DistanceFrom(location)).FirstOrDefault();
                    if (poi != null)
                    {
                        return poi;
                    }
                }
            }

            if ((MainViewModel.Current.MapFamily == MapFamilyEnum.HereMaps) && Settings.Default.IsHEREMapsEnabled)
            {
                List<PoiViewModel> pois = POIHelper.FindPOIsByRadiusHERE(mainViewModel, location, radius, 10);
                if (!pois.IsNullOrEmpty())
                {
                    PoiViewModel poi = pois.OrderBy(p => p.Location.DistanceFrom(location)).FirstOrDefault();
                    if (poi != null)
                    {
                        return poi;
                    }
                }
            }

            // Azure is the last attempt for every map family, and its single result is returned
            // without a distance check.
            List<DorsaTia.ViewModels.PoiViewModel> poisAzure = FindPOIsByRadiusAzureMaps(mainViewModel, location, radius, 1);
            if (!poisAzure.IsNullOrEmpty())
            {
                return poisAzure.FirstOrDefault();
            }

            return null;
        }

        /// <summary>
        /// Returns null, not an empty list, when Azure finds no POIs.
        /// </summary>
        public static List<PoiViewModel> FindPOIsByRadiusAzure(MainViewModel mainViewModel, Location location, double radius, int maxItems)
        {
            List<PoiViewModel> pois = POIHelper.FindPOIsByRadiusAzureMaps(mainViewModel, location, radius, maxItems);
            if (!pois.IsNullOrEmpty())
            {
                return pois;
            }

            return null;
        }

        /// <summary>
        /// Orders the Azure results by distance to the location and returns the nearest one, or
        /// null when there are none.
        /// </summary>
        public static PoiViewModel FindClosestPOIByRadiusAzure(MainViewModel mainViewModel, Location location, double radius, int maxItems)
        {
            List<PoiViewModel> pois = POIHelper.FindPOIsByRadiusAzure(mainViewModel, location, radius, maxItems);
            if (!pois.IsNullOrEmpty())
            {
                return pois.OrderBy(p => p.Location.DistanceFrom(location)).FirstOrDefault();
            }

            return null;
        }

        /// <summary>
        /// Gets the response content from an Xml request.
        /// </summary>
        /// <param name="requestUrl">The Url and Request-Parameters.</param>
        /// <returns>The content of the response.</returns>
        public static XmlDocument GetXmlResponse(string requestUrl)
        {
            // Loads the body of a blocking GET as XML. XmlResolver is set to null, so external
            // references such as a DTD are not fetched while loading. Any failure is traced and
            // gives null.
            try
            {
                HttpWebResponse response = (WebRequest.Create(requestUrl) as HttpWebRequest).GetResponse() as HttpWebResponse;

                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(response.GetResponseStream());
                return xmlDocument;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("POIHelper.GetXmlResponse failed: {0}", ex), "Error");
            }
            return null;
        }

        /// <summary>
        /// Maps every entry element with GetPOIFromXmlElement. An exception stops the loop, and the
        /// POIs mapped so far are returned.
        /// </summary>
        private static List<PoiViewModel> ProcessEntityElements(XmlDocument response, POIEntityType poiEntityType)
        {
            List<PoiViewModel> items = new List<PoiViewModel>();

            if (response == null)
            {
                return items;
            }

            try
            {
                XmlNodeList elements = response.GetElementsByTagName("entry");
                for (int index = 0; index <= elements.Count - 1; index++)
                {
                    PoiViewModel poi = GetPOIFromXmlElement(elements[index] as XmlElement);
                    if (poi != null)
                    {
                        items.Add(poi);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("POIHelper.ProcessEntityElements failed: {0}", ex), "Error");
            }

            return items;
        }

        /// <summary>
        /// Reads the d:__Distance property of each entry. Entries without one, or whose value does
        /// not parse as a plain decimal with an optional sign, are skipped. When at least one
        /// distance is within maxDistance, the entry with the smallest distance overall is mapped,
        /// which is then within the limit as well. Distances 0.4, 0.02 and 0.1 with a limit of
        /// 0.025 select the second entry.
        /// </summary>
        private static PoiViewModel TryGetClosestPOI(XmlDocument response, double maxDistance)
        {
            if (response == null)
            {
                return null;
            }

            try
            {
                XmlNodeList entries = response.GetElementsByTagName("entry");
                Dictionary<int, double> distances = new Dictionary<int, double>();
                if (entries.Count > 0)
                {
                    for (int index = 0; index <= entries.Count - 1; index++)
                    {
                        XmlNode distance = ((XmlElement)((XmlElement)((XmlElement)entries[index]).GetElementsByTagName("content")[0]).GetElementsByTagName("m:properties")[0]).GetElementsByTagName("d:__Distance")[0];
                        if (distance == null)
                        {
                            Trace.WriteLine(string.Format("POIHelper.ProcessEntityElements failed: '__Distance not found' "), "Error");
                        }
                        else if (double.TryParse(distance.InnerText, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out double distanceValue))
                        {
                            distances.Add(index, distanceValue);
                        }
                    }
                    if (distances.Any(d => d.Value <= maxDistance))
                    {
                        int index = distances.OrderBy(d => d.Value).FirstOrDefault().Key;
                        PoiViewModel poi = GetPOIFromXmlElement(entries[index] as XmlElement);
                        if (poi != null)
                        {
                            return poi;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("POIHelper.ProcessEntityElement failed: {0}", ex), "Error");
            }

            return null;
        }

        private static PoiViewModel GetPOIFromXmlElement(XmlElement element)
        {
            // Reads the d:-prefixed properties inside content and m:properties, and traces any
            // missing one by name. Coordinates are parsed in the invariant culture, and the
            // address joins address line, postal code, locality and country region with spaces.
            XmlElement properties = (XmlElement)((XmlElement)element.GetElementsByTagName("content")[0]).GetElementsByTagName("m:properties")[0];
            XmlNode displayName = properties.GetElementsByTagName("d:DisplayName")[0];
            if (displayName == null)
            {
                Trace.WriteLine(string.Format("POIHelper.ProcessEntityElements failed: 'DisplayName not found' "), "Error");
            }
            XmlNode addressLine = properties.GetElementsByTagName("d:AddressLine")[0];
            if (addressLine == null)
            {
                Trace.WriteLine(string.Format("POIHelper.ProcessEntityElements failed: 'AddressLine not found' "), "Error");
            }
            XmlNode postalCode = properties.GetElementsByTagName("d:PostalCode")[0];
            if (postalCode == null)
            {
                Trace.WriteLine(string.Format("POIHelper.ProcessEntityElements failed: 'PostalCode not found' "), "Error");
            }
            XmlNode locality = properties.GetElementsByTagName("d:Locality")[0];
            if (locality == null)
            {
                Trace.WriteLine(string.Format("POIHelper.ProcessEntityElements failed: 'Locality not found' "), "Error");
            }
            XmlNode countryRegion = properties.GetElementsByTagName("d:CountryRegion")[0];
            if (countryRegion == null)
            {
                Trace.WriteLine(string.Format("POIHelper.ProcessEntityElements failed: 'CountryRegion not found' "), "Error");
            }
            XmlNode phone = properties.GetElementsByTagName("d:Phone")[0];
            if (phone == null)
            {
                Trace.WriteLine(string.Format("POIHelper.ProcessEntityElements failed: 'Phone not found' "), "Error");
            }
            XmlNode latitude = properties.GetElementsByTagName("d:Latitude")[0];
            if (latitude == null)
            {
                Trace.WriteLine(string.Format("POIHelper.ProcessEntityElements failed: 'Latitude not found' "), "Error");
            }
            XmlNode longitude = properties.GetElementsByTagName("d:Longitude")[0];
            if (longitude == null)
            {
                Trace.WriteLine(string.Format("POIHelper.ProcessEntityElements failed: 'Longitude not found' "), "Error");
            }
            double lat = double.Parse(latitude.InnerText, CultureInfo.InvariantCulture);
            double lon = double.Parse(longitude.InnerText, CultureInfo.InvariantCulture);
            PoiViewModel poi = new PoiViewModel
            {
                GUID = Guid.NewGuid().ToString(),
                Name = displayName.InnerText?.Trim(),
                Location = new Location(lat, lon),
                Address = (addressLine.InnerText?.Trim() + " " + postalCode.InnerText?.Trim() + " " + locality.InnerText?.Trim() + " " + countryRegion.InnerText?.Trim())?.Trim(),
                Phone = phone.InnerText?.Trim()
            };
            return poi;
        }

        /// <summary>
        /// Create POI snapshot.
        /// </summary>
        /// <param name="route"></param>
        /// <param name="pois"></param>
        /// <returns></returns>
        public static bool CreatePOISnapshot(MainViewModel mainViewModel, RouteViewModel route, IEnumerable<PoiViewModel> pois)
        {
            // Stores the POIs as an indented JSON array in the snapshot folder under the route's
            // snapshot file name, replacing any earlier snapshot. UpdateIdentifier is called
            // before the file name is read. Returns true only when content was written.
            try
            {
                route.UpdateIdentifier();
                string filename = Path.Combine(PathHelper.GetPOISnapshotFolder(), route.POISnapshotFilename);
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }

                string content = JsonConvert.SerializeObject(pois.ToList(), Newtonsoft.Json.Formatting.Indented);
                if (!string.IsNullOrEmpty(content))
                {
                    File.WriteAllText(filename, content);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("POIHelper.CreatePOISnapshot failed: {0}", ex), "Error");
            }

            return false;
        }

        /// <summary>
        /// Read POI snapshot.
        /// </summary>
        /// <param name="mainViewModel"></param>
        /// <param name="route"></param>
        public static void ReadPOISnapshot(MainViewModel mainViewModel, RouteViewModel route)
        {
            // Loads the route's snapshot. When it does not exist, the user picks a JSON file from
            // the snapshot folder, and cancelling the dialog ends the method. A non-empty snapshot
            // replaces the POIs currently shown on the map.
            try
            {
                route.UpdateIdentifier();
                string filename = Path.Combine(PathHelper.GetPOISnapshotFolder(), route.POISnapshotFilename);
                if (!File.Exists(filename))
                {
                    CommonOpenFileDialog openFileDialog = new CommonOpenFileDialog
                    {
                        Title = Resources.Title_SelectPOISnapshot,
                        IsFolderPicker = false,
                        Multiselect = false,
                        EnsureFileExists = true,
                        EnsurePathExists = true,
                        DefaultExtension = "json",
                        InitialDirectory = PathHelper.GetPOISnapshotFolder()
                    };
                    if (CommonDialogHelper.ShowDialog(openFileDialog) == CommonFileDialogResult.Ok)
                    {
                        filename = openFileDialog.FileName;
                    }
                    else
                    {
                        return;
                    }
                }

                if (File.Exists(filename))
                {
                    // The progress window starts with 10 steps and is resized to the POI count
                    // plus two once the list is known.
                    ProgressInfoManager.Current.Open(mainViewModel.Parent, 0, 10, 1, Resources.Progress_ReadingPOISnapshot, null, nameof(ReadPOISnapshot));

                    string content = File.ReadAllText(filename);
                    List<PoiViewModel> pois = JsonConvert.DeserializeObject<List<PoiViewModel>>(content);
                    if ((pois != null) && pois.Any())
                    {
                        // Force visibility of POIs
                        mainViewModel.IsPOIsVisible = true;
                        ProgressInfoManager.Current.IncrementProgress(nameof(ReadPOISnapshot));

                        // Remove all POIs
                        foreach (PoiViewModel poi in mainViewModel.POIs.ToList())
                        {
                            // Every displayed POI is removed by its GUID before the snapshot's
                            // POIs are added.
                            mainViewModel.Map.TryRemovePOIByGUID(poi.GUID);
                        }

                        ProgressInfoManager.Current.SetMaximum(pois.Count + 2, 2, nameof(ReadPOISnapshot));
                        foreach (PoiViewModel poi in pois)
                        {
                            ProgressInfoManager.Current.IncrementProgress(nameof(ReadPOISnapshot));
                            // Cancelling stops before the next POI, and the POIs already shown
                            // stay on the map.
                            if (ProgressInfoManager.Current.IsCancellationRequested)
                            {
                                break;
                            }

                            // Import POI
                            if (!mainViewModel.DB.POIs.Any(p => p.GUID == poi.GUID))
                            {
                                // Only POIs whose GUID is not yet in the database go through
                                // ImportPOI. Every snapshot POI then gets a pushpin and is shown,
                                // whether or not it was stored here.
                                ImportPOI(poi, mainViewModel.DB);
                            }
                            poi.CreatePushPin();

                            // Show POI
                            mainViewModel.Map.TryAddOrReplacePOI(poi);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("POIHelper.ReadPOISnapshot failed: {0}", ex), "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(ReadPOISnapshot));
            }
        }

        /// <summary>
        /// Find Gas-Stations along the route and add them as POIs.
        /// </summary>
        /// <param name="mainViewModel"></param>
        /// <param name="route"></param>
        /// <param name="vehicle"></param>
        /// <param name="isQuickRoutingPOI"></param>
        public static async void FindGasStations(MainViewModel mainViewModel, MapPolyline route, VehicleViewModel vehicle, bool isQuickRoutingPOI = false)
        {
            // Searches fuel stations along a route polyline and puts them on the map, after
            // removing those from an earlier search with the same quick-routing flag. As an async
            // void method it returns to the caller at its first await, cannot be awaited, and
            // traces its errors itself.
            try
            {
                DeleteGasStationPOIs(mainViewModel, isQuickRoutingPOI);

                if ((route == null) || (route.Locations.Count < 2))
                {
                    return;
                }

                List<PoiViewModel> poisAlongTheRoute = new List<PoiViewModel>();
                try
                {
                    // Power-Search
                    DorsaTia.Models.POIEntityType poiEntityType = new DorsaTia.Models.POIEntityType("700-7600-0000", "Fueling Station", "Fueling Station");
                    // Sample points are taken about every 50 km of route, and each is searched
                    // with a 2 km radius for one result. The step in route points is count /
                    // (distance / 50), rounded up. With 1000 points over 200 km that is 1000 / 4 =
                    // 250, so every 250th point is used, plus the last point when GetNth did not
                    // include it.
                    double searchRadius = 2; // In kilometres
                    double distance = route.GetDistance();
                    double searchDistance = 50; // In kilometres
                    double everyNthSegment = Math.Ceiling(route.Locations.Count() / (distance / searchDistance));
                    List<Location> locations = route.Locations.GetNth((int)everyNthSegment).ToList();
                    if ((locations == null) || !locations.Any())
                    {
                        return;
                    }
                    if (!locations.Contains(route.Locations.Last()))
                    {
                        locations.Add(route.Locations.Last());
                    }

                    // Two progress steps are counted per sample point, one before its search and
                    // one after.
                    ProgressInfoManager.Current.Open(mainViewModel.Parent, 0, locations.Count * 2, 0, Resources.Progress_SearchingPOIsAlongTheRoute, null, nameof(FindGasStations));

                    // Wait for all
                    List<Task> tasks = new List<Task>();
                    GpxPointCollection<GpxRoutePoint> gpxPoints = new GpxPointCollection<GpxRoutePoint>();
                    gpxPoints.AddRange(locations.Select(p => new GpxRoutePoint(p.Latitude, p.Longitude)));
                    // Distances from the start let the fallback search move forward along the
                    // route. A point without a computed distance counts as 0.
                    RoutePointHelper.CalculateDistanceFromStart(gpxPoints);
                    foreach (GpxRoutePoint point in gpxPoints)
                    {
                        if (!point.DistanceFromStart.HasValue)
                        {
                            point.DistanceFromStart = 0;
                        }
                        // Each task only passes its work back to the UI thread with
                        // Dispatcher.Invoke. The searches therefore run on the UI thread one after
                        // another, and poisAlongTheRoute is changed only there; WhenAll waits for
                        // all of the tasks.
                        Task t = new Task(() =>
                        {
                            mainViewModel.Parent.Dispatcher.Invoke(new Action(() =>
                            {
                                ProgressInfoManager.Current.IncrementProgress(nameof(FindGasStations));

                                List<PoiViewModel> pois = RunPowerSearch(mainViewModel, poiEntityType, point.GetLocation(), searchRadius, 1);
                                if ((pois != null) && pois.Any())
                                {
                                    poisAlongTheRoute.AddRange(pois);
                                }
                                else
                                {
                                    // When a point yields nothing, the search steps forward in 4
                                    // km increments, twice the radius. There are at most 50 / 4 =
                                    // 12.5, so 13, attempts, each using the first sample point at
                                    // least that far beyond the current one. The first hit is
                                    // marked as a fallback item and ends the loop, as does running
                                    // out of points.
                                    double maxSearchDistance = searchDistance / (searchRadius * 2);
                                    var searchDelta = 0d;
                                    for (int fallback = 0; fallback < maxSearchDistance; fallback++)
                                    {
                                        searchDelta = searchDelta + (searchRadius * 2); // kms
                                        GpxRoutePoint nextPoint = gpxPoints.FirstOrDefault(p => p.DistanceFromStart.HasValue && (p.DistanceFromStart >= point.DistanceFromStart + searchDelta));
                                        if (nextPoint == null)
                                        {
                                            break;
                                        }
                                        pois = RunPowerSearch(mainViewModel, poiEntityType, nextPoint.GetLocation(), searchRadius, 1);
                                        if ((pois != null) && pois.Any())
                                        {
                                            pois.ForEach(p => p.IsPowerSearchFallbackItem = true);
                                            poisAlongTheRoute.AddRange(pois);
                                            break;
                                        }
                                    }
                                }

                                ProgressInfoManager.Current.IncrementProgress(nameof(FindGasStations));
                            }));
                        });
                        tasks.Add(t);
                        t.Start();
                    }
                    await Task.WhenAll(tasks);
                }
                finally
                {
                    ProgressInfoManager.Current.Close(false, nameof(FindGasStations));
                }

                // Every station found gets the type Bing Maps and the gas-station category, which
                // DeleteGasStationPOIs matches on. It also gets the quick-routing flag and a
                // pushpin before being added to the map.
                if ((poisAlongTheRoute != null) && poisAlongTheRoute.Any())
                {
                    // Add POIs
                    foreach (PoiViewModel poi in poisAlongTheRoute)
                    {
                        poi.POIType = POITypeManager.Current.GetItemAddIfNotExists("Bing Maps");
                        poi.POICategory = POICategoryManager.Current.GetItemAddIfNotExists(Resources.POICategories_Items_Gas_Station);
                        poi.IsQuickRoutingPOI = isQuickRoutingPOI;
                        poi.CreatePushPin();
                        mainViewModel.Map.TryAddPOI(poi);
                    }
                }

            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("POIHelper.FindGasStations failed: {0}", ex), "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(FindGasStations));
            }
        }

        /// <summary>
        /// Remove all Gas-Stations POIs
        /// </summary>
        /// <param name="mainViewModel"></param>
        public static void DeleteGasStationPOIs(MainViewModel mainViewModel, bool isQuickRoutingPOI)
        {
            // Finds map pushpins whose POI has the given quick-routing flag, the gas-station
            // category and the type Bing Maps, as set by FindGasStations. For each one, database
            // records with the same GUID are deleted together with their images and the change is
            // saved; then the pushpin's POI is removed from the map.
            try
            {
                List<Pushpin> pushpins = mainViewModel.Map.Children.OfType<Pushpin>().Where(p =>
                {
                    PoiViewModel poi = p.DataContext as PoiViewModel;
                    if (poi == null)
                    {
                        return false;
                    }
                    return (poi.IsQuickRoutingPOI == isQuickRoutingPOI)
                        && (poi.POICategory?.Name == Resources.POICategories_Items_Gas_Station)
                        && (poi.POIType?.Name == "Bing Maps");
                }).ToList();
                if (pushpins.Any())
                {
                    foreach (Pushpin pushpin in pushpins)
                    {
                        string guid = (((PoiViewModel)pushpin.DataContext).GUID);
                        if (mainViewModel.DB.POIs.Any(p => p.GUID == guid))
                        {
                            List<POI> pois = mainViewModel.DB.POIs.Where(p => p.GUID == guid).ToList();
                            if (pois.Any())
                            {
                                foreach (POI p in pois)
                                {
                                    DatabaseFileHelper.DeletePoiImages(p.Attachment, p.GUID);
                                }
                                mainViewModel.DB.POIs.RemoveRange(pois);
                                mainViewModel.DB.SaveChanges();
                            }
                        }
                        mainViewModel.Map.TryRemovePOI(pushpin.DataContext as PoiViewModel);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("POIHelper.RemoveGasStationPOIs failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Commit all Gas-Stations POIs
        /// </summary>
        /// <param name="mainViewModel"></param>
        public static void CommitGastStationPOIs(MainViewModel mainViewModel, bool isQuickRoutingPOI)
        {
            // Handles every pushpin that carries a PoiViewModel, not only gas stations. A POI that
            // matches a database record by name and exact coordinates takes over that record's
            // GUID; any other goes through ImportPOI and its duplicate rules. Either way it is
            // added to the main POI list when no entry with its GUID is there yet.
            try
            {
                List<Pushpin> pushpins = mainViewModel.Map.Children.OfType<Pushpin>().Where(p => p.DataContext is PoiViewModel).ToList();
                if (pushpins.Any())
                {
                    foreach (Pushpin pushpin in pushpins)
                    {
                        PoiViewModel poi = pushpin.DataContext as PoiViewModel;
                        if (poi != null)
                        {
                            if (mainViewModel.DB.POIs.Any(p => (p.Name == poi.Name) && (p.Latitude == poi.Location.Latitude) && (p.Longitude == poi.Location.Longitude)))
                            {
                                POI p = mainViewModel.DB.POIs.First(x => (x.Name == poi.Name) && (x.Latitude == poi.Location.Latitude) && (x.Longitude == poi.Location.Longitude));
                                poi.GUID = p.GUID;
                            }
                            else
                            {
                                ImportPOI(poi, mainViewModel.DB);
                            }

                            if (!mainViewModel.POIs.Any(p => p.GUID == poi.GUID))
                            {
                                mainViewModel.POIs.Add(poi);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("POIHelper.CommitGastStationPOIs failed: {0}", ex), "Error");
            }
        }
    }
}
