/*
 * Turns coordinates and search text into locations, names, addresses, nearby stations and
 * road-snapped points by calling HERE, Azure Maps and Google Roads REST endpoints, and maps their
 * JSON into BingMapsRESTToolkit Location objects or GPX points. Public entry points choose a
 * provider from Settings.Default flags and delegate to private request helpers. Each helper
 * creates its own HttpClient, maps 404 to null, shows a dialog and throws NotAuthorizedException
 * on 401, and logs other statuses. The static IsOfflineModeActive switch is checked at the start
 * of many methods. Batch loops share the ProgressInfoManager.Current dialog: they open it,
 * increment it per item, poll it for cancellation and close it in finally. Most methods trace
 * exceptions and return null or a list instead of propagating them.
 */
using DorsaTia;
using BingMapsRESTToolkit;
using DorsaTia.Core.Gpx;
using Newtonsoft.Json;
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using DorsaTia.AzureMaps.Api;
using DorsaTia.Contracts;
using DorsaTia.Exceptions;
using DorsaTia.Extensions;
using DorsaTia.GoogleMaps.Api;
using DorsaTia.Helpers;
using DorsaTia.HERE.Api;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.DataModel;
using DorsaTia.ViewModels;
using DorsaTia.Views;
using SnappedPoint = DorsaTia.Models.SnappedPoint;
using AddressData = DorsaTia.AzureMaps.Api.AddressData;
using Location = BingMapsRESTToolkit.Location;
using Point = BingMapsRESTToolkit.Point;
using Address = BingMapsRESTToolkit.Address;

namespace DorsaTia.Routing
{
    /// <summary>
    /// Static entry points and instance methods are mixed here. The static helpers such as
    /// TryGetLocationName and ValidatePointAsync create a new WayPointResolver for each call. The
    /// class declares no instance fields, so nothing carries over between calls on the same
    /// instance.
    /// </summary>
    public class WayPointResolver
    {
        /// <summary>
        /// https://developers.google.com/maps/documentation/roads/snap#max-distance
        /// </summary>
        public const double SnapToRoadMaxDistance = 2.5;

        /// <summary>
        /// The pattern matches whole words only, and the E, A, M and I- forms need digits, so road
        /// numbers such as "A1" or "I-95", or the words "Highway" or "Hwy", count as a highway.
        /// For example, "Main Street" does not match.
        /// </summary>
        private static Regex IsHighwayRegex = new Regex(@"\b(?:E[\d]+|A[\d]+|M[\d]+|I-[\d]+|Highway|Hwy)\b");

        /// <summary>
        /// Test-Switch to deactivate all remote-service usage.
        /// Use if no service could be used for network reasons.
        /// </summary>
        public static bool IsOfflineModeActive { get; set; } = true;

        #region HereMaps

        #region Sync

        /// <summary>
        /// Sucheine Position mit HereMaps. Die genauste wird zurückgegeben
        /// </summary>
        /// <param name="latitude"></param>
        /// <param name="longitude"></param>
        /// <returns></returns>
        public static Location TryFindLocationHereMaps(double latitude, double longitude)
        {
            // Any exception from building the location, the lookup or the selection is traced and
            // turns into a null result.
            try
            {
                // IsValid is applied to each double separately. If either value fails, the method
                // returns null before any map location or request is built.
                if (!latitude.IsValid() || !longitude.IsValid())
                {
                    return null;
                }
                // Wraps the pair in the WPF map control Location, which is the type the lookup
                // overloads take.
                Microsoft.Maps.MapControl.WPF.Location mapLocation = new Microsoft.Maps.MapControl.WPF.Location
                {
                    Latitude = latitude,
                    Longitude = longitude
                };

                // Synchronous path: AutoSuggestLocations blocks on the HERE request with .Result.
                // This is why TryFindLocationCoreAsync runs this method inside Task.Run.
                var locations = TryFindLocationsHereMaps(mapLocation);
                // Null (offline, invalid input, no items, failed request) and an empty list both
                // fall through to the final return null.
                if (!locations.IsNullOrEmpty())
                {
                    return locations.OrderBy(l => mapLocation.DistanceFrom(mapLocation)).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"WayPointResolver.TryFindLocationAzureMaps failed: {ex}", "Error");
            }
            return null;
        }

        /// <summary>
        /// Coordinate overload. It validates both values, wraps them and forwards to the Location
        /// overload. It returns null for invalid input, offline mode, no usable items, or an
        /// exception.
        /// </summary>
        public static List<Location> TryFindLocationsHereMaps(double latitude, double longitude)
        {
            try
            {
                if (!latitude.IsValid() || !longitude.IsValid())
                {
                    return null;
                }
                var mapLocation = new Microsoft.Maps.MapControl.WPF.Location
                {
                    Latitude = latitude,
                    Longitude = longitude
                };

                return TryFindLocationsHereMaps(mapLocation);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"WayPointResolver.TryFindLocationsAzureMaps failed: {ex}", "Error");
            }
            return null;
        }

        /// <summary>
        /// Returns the HERE autosuggest candidates for the point. Null covers offline mode, an
        /// invalid location, a response without items, and a caught failure.
        /// </summary>
        public static List<Location> TryFindLocationsHereMaps(Microsoft.Maps.MapControl.WPF.Location location)
        {
            return AutoSuggestLocations(location);
        }

        /// <summary>
        /// https://www.here.com/docs/bundle/geocoding-and-search-api-developer-guide/page/topics/endpoint-autocomplete-brief.html
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        public static List<Location> AutoSuggestLocations(Microsoft.Maps.MapControl.WPF.Location location)
        {
            try
            {
                // This is checked before the location is validated, so offline mode returns null
                // here for every input.
                if (IsOfflineModeActive)
                {
                    return null;
                }
                if (location.IsValid())
                {
                    // The key is fetched from ApiKeyManager on every call rather than kept in a
                    // field.
                    string apiKey = ApiKeyManager.Current.GetApiKeyByType(ApiKeyType.HereMaps);

                    // The request asks for at most 10 suggestions for the generic term place near
                    // the point. ToLatitudeLongitudeString with a comma separator puts latitude
                    // first.
                    Uri uri = new Uri($@"https://autosuggest.search.hereapi.com/v1/autosuggest?at={location.ToLatitudeLongitudeString(",")}&limit=10&q=place&apiKey=" + apiKey);

                    // TimeoutAfter is given 5 seconds while the inner HttpClient allows 10.
                    // .Result blocks the calling thread until the task ends. Anything the task
                    // raises, wrapped by .Result in an AggregateException, is caught below.
                    var response = GetResponseAsyncHereMaps(uri).TimeoutAfter(TimeSpan.FromSeconds(5)).Result;
                    if (response != null)
                    {
                        // Items?.IsNullOrEmpty() == false holds only for a non-null, non-empty
                        // array. A null Items yields null, which is not equal to false, so that
                        // case ends in the final null.
                        if (response.Items?.IsNullOrEmpty() == false)
                        {
                            List<Location> locations = new List<Location>();
                            // Items without Access entries are skipped, so the list can be shorter
                            // than the response or even empty.
                            foreach (HERE.Api.AutoSuggestResponse.Item item in response.Items.Where(i => i.Access != null))
                            {
                                // The coordinate comes from the first access entry, in latitude,
                                // longitude order. If Access is empty, or a value is missing, that
                                // part becomes 0.
                                Point[] geocodePoint = new Point[]
                                {
                                new Point
                                {
                                        Coordinates = new double[]
                                        {
                                            item.Access?.FirstOrDefault()?.Lat ?? 0,
                                            item.Access?.FirstOrDefault()?.Lng ?? 0
                                        }
                                }
                                };

                                // Label fills both FormattedAddress and AddressLine. If an item's
                                // Address is null, the dereference throws. The catch then logs it
                                // and the method returns null, dropping the entries already built.
                                Address address = new Address
                                {
                                    FormattedAddress = item.Address.Label,
                                    AddressLine = item.Address.Label,
                                    CountryRegion = item.Address.CountryCode,
                                    Locality = item.Address.City,
                                };

                                // HERE results are shaped as BingMapsRESTToolkit Locations, like
                                // the Azure results, so callers can treat both providers alike.
                                // Point and GeocodePoints hold the same single point.
                                Location location1 = new Location
                                {
                                    Name = item.Address.Label,
                                    EntityType = EntityType.Address.ToString(),
                                    Address = address,
                                    Point = geocodePoint.FirstOrDefault(),
                                    GeocodePoints = geocodePoint
                                };

                                locations.Add(location1);
                            }

                            // Returned even when every item was filtered out, so a caller can get
                            // an empty list here instead of null.
                            return locations;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"WayPointResolver.TryFindLocationsHereMaps failed: {ex}", "Error");
            }
            return null;
        }


        #endregion

        #region Async

        /// <summary>
        /// Converts the track points to GpxPoint with Cast and delegates to the
        /// List&lt;GpxPoint&gt; overload. The overload for route points below does the same.
        /// </summary>
        public static async Task<List<GpxPoint>> TryFindAccessibleLocations(List<GpxTrackPoint> points)
        {
            return await TryFindAccessibleLocations(points.Cast<GpxPoint>().ToList());
        }

        public static async Task<List<GpxPoint>> TryFindAccessibleLocations(List<GpxRoutePoint> points)
        {
            return await TryFindAccessibleLocations(points.Cast<GpxPoint>().ToList());
        }

        /// <summary>
        /// Findet den jeweils nächstliegenden Punkt mit Zugriff zu einem Strassentyp mit HereMaps, der die angegebenen Punkte verwendet.
        /// Kann Liste HereMaps-Locations enthalten!
        /// </summary>
        /// <param name="points"> Gpx viewModel points</param>
        /// <returns>Liste mit </returns> HereMaps-Locations
        public static async Task<List<GpxPoint>> TryFindAccessibleLocations(List<GpxPoint> points)
        {
            // The progress dialog is sized to points.Count. It is closed in finally on every exit,
            // including cancellation, the early return and exceptions.
            try
            {
                MainWindow mainWindow = MainViewModel.GetMainWindow();
                // The same nameof key is passed to Open, IncrementProgress and Close, which ties
                // the three calls to this operation.
                ProgressInfoManager.Current.Open(mainWindow, 0, points.Count, 0, Resources.Progress_AIIsCollectingInformation, null, nameof(TryFindAccessibleLocations));

                List<GpxPoint> accessLocations = new List<GpxPoint>();
                foreach (GpxPoint point in points)
                {
                    // Progress advances before the point is processed, so the bar is full when the
                    // last point starts, not when it ends.
                    ProgressInfoManager.Current.IncrementProgress(nameof(TryFindAccessibleLocations));
                    // Cancellation returns null rather than the partial list, so stations already
                    // found are discarded.
                    if (ProgressInfoManager.Current.IsCancellationRequested)
                    {
                        return null;
                    }

                    // Points are handled one after another, and each can wait up to 5 seconds for
                    // HERE. In offline mode each call returns null, so the method returns an empty
                    // list.
                    GpxPoint accessLocation = await TryFindAccessibleLocation(point);
                    // A null result is dropped, so the output can be shorter than the input and
                    // its indexes no longer match the input points.
                    if (accessLocation != null)
                    {
                        accessLocations.Add(accessLocation);
                    }
                }
                return accessLocations;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"WayPointResolver.TryFindAccessibleLocations failed: {ex}", "Error");
            }
            finally
            {
                // The false argument is passed to every Close call in this class. The dialog is
                // released here whether the loop finished, was cancelled or threw.
                ProgressInfoManager.Current.Close(false, nameof(TryFindAccessibleLocations));
            }
            // Reached only after an exception; the finally block has already closed the dialog by
            // then.
            return null;
        }
        #endregion

        /// <summary>
        /// Sucht mit HereMaps im Umkreis von 5 km die nächstgelegene Tankstelle mit Zufahrt.
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public static async Task<GpxPoint> TryFindAccessibleLocation(GpxPoint point)
        {
            try
            {
                // Offline returns null, whereas a miss or a failure further down returns the input
                // point.
                if (IsOfflineModeActive)
                {
                    return null;
                }

                string apiKey = ApiKeyManager.Current.GetApiKeyByType(ApiKeyType.HereMaps);
                // The in=circle parameter takes the centre as latitude,longitude, followed by
                // r=5000 after a semicolon. limit=10 caps the number of suggestions.
                Uri uri = new Uri($@"https://autosuggest.search.hereapi.com/v1/autosuggest?in=circle:{point.GetLocation().ToLatitudeLongitudeString(",")};r=5000&limit=10&q=petrol_station&apiKey=" + apiKey);
                // The request is awaited here, not blocked on with .Result as in
                // AutoSuggestLocations.
                HERE.Api.AutoSuggestResponse.Reponse response = await GetResponseAsyncHereMaps(uri).TimeoutAfter(TimeSpan.FromSeconds(5));
                if (response != null)
                {
                    HERE.Api.AutoSuggestResponse.Item[] items = response.Items;
                    // Requires at least one item with Access before the list is built, so the
                    // OrderBy below always has a candidate.
                    if (items?.Any(i => i.Access != null) == true)
                    {
                        List<GpxPoint> gpxPoints = new List<GpxPoint>();

                        List<HERE.Api.AutoSuggestResponse.Item> itemsWithAccces = response.Items?.Where(i => i.Access != null)?.ToList();
                        foreach (HERE.Api.AutoSuggestResponse.Item item in itemsWithAccces)
                        {
                            // Each station becomes a GpxPoint at its first access position, named
                            // by its title. A missing latitude or longitude becomes 0.
                            gpxPoints.Add(new GpxPoint
                            {
                                Name = item.Title,
                                Latitude = item.Access?.FirstOrDefault()?.Lat ?? 0,
                                Longitude = item.Access?.FirstOrDefault()?.Lng ?? 0
                            });
                        }
                        // Picks the station closest to the input point by GetDistanceFrom. For
                        // example, stations at distances 1.2 and 3.4 give the one at 1.2.
                        return gpxPoints.OrderBy(c => c.GetDistanceFrom(point)).FirstOrDefault();
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"WayPointResolver.TryFindAccessLocations failed: {ex}", "Error");
            }
            // Reached when the response is null, no item has Access, or an exception occurred. The
            // caller gets the unchanged input point back, so a non-null result does not by itself
            // mean a station was found.
            return point;
        }

        /// <summary>
        /// Request helper for HERE. It returns the parsed autosuggest response on 200. It returns
        /// null when offline, on an HttpClient timeout, on 404 and on any other non-401 status. On
        /// 401 it throws NotAuthorizedException after showing a dialog.
        /// </summary>
        private static async Task<HERE.Api.AutoSuggestResponse.Reponse> GetResponseAsyncHereMaps(Uri uri)
        {
            if (IsOfflineModeActive)
            {
                return null;
            }
            try
            {
                // A new HttpClient per request, with a 10 second timeout. Every caller wraps the
                // task in a 5 second TimeoutAfter, so that shorter limit is reached first.
                using (HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
                {
                    HttpResponseMessage response;
                    try
                    {
                        // ConfigureAwait(false) lets the code after this line run on a pool
                        // thread. That is why the dialog below is sent through the window's
                        // Dispatcher.
                        response = await client.GetAsync(uri).ConfigureAwait(false);
                    }
                    catch (TaskCanceledException ex)
                    {
                        // HttpClient reports its own timeout as TaskCanceledException. It is
                        // logged as a warning and becomes null instead of propagating.
                        Trace.WriteLine("Abfrage abgebrochen (Zeitgrenze): " + ex.Message, "Warning");
                        return null;
                    }

                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        // The whole body is read into a string and passed to the FromJson parser
                        // of the response type.
                        using (Stream responseStream = await response.Content.ReadAsStreamAsync())
                        {
                            var text = new System.IO.StreamReader(responseStream).ReadToEnd();
                            var resultResponse = HERE.Api.AutoSuggestResponse.Reponse.FromJson(text);
                            return resultResponse;
                        }
                    }
                    else if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        // A 404 is treated as no result and is not logged.
                        return null;
                    }
                    else
                    {
                        // Every status other than 200 and 404 is traced with its reason phrase
                        // before the 401 and 400 cases are told apart.
                        Trace.WriteLine($"GetResponse failed: {response.StatusCode} - {response.ReasonPhrase}");
                        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            // Dispatcher.Invoke runs the dialog on the main window's thread and
                            // waits for that delegate to return before the exception is thrown.
                            var mainWindow = MainViewModel.GetMainWindow();
                            mainWindow.Dispatcher.Invoke(delegate
                            {
                                MessageDialog.Show(Resources.RoutingResult_NoAutorized);
                            });
                            // NotAuthorizedException goes through the outer catch, which traces
                            // and rethrows it. The calling method's own catch then decides what
                            // happens next.
                            throw new NotAuthorizedException();
                        }
                        else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                        {
                            // 400 is only logged with the request message. It then falls through
                            // to the null return like any other unexpected status.
                            Trace.WriteLine($"WayPointResolver.GetResponseAsync returned status code 'BadRequest'. Request-Message: {response.RequestMessage}", "Warning");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"GetResponseAsync failed: {ex}", "Error");
                // throw; keeps the original stack trace. The TaskCanceledException from GetAsync
                // is the only exception this helper handles itself.
                throw;
            }
            return null;
        }
        #endregion



        #region AzureMaps

        #region Async
        /// <summary>
        /// Azure counterpart of TryFindLocationHereMaps. Invalid coordinates, offline mode, no
        /// candidates or any exception give null.
        /// </summary>
        public async Task<Location> TryFindLocationAzureMapsAsync(double latitude, double longitude)
        {
            try
            {
                if (!latitude.IsValid() || !longitude.IsValid())
                {
                    return null;
                }
                Microsoft.Maps.MapControl.WPF.Location mapLocation = new Microsoft.Maps.MapControl.WPF.Location
                {
                    Latitude = latitude,
                    Longitude = longitude
                };

                // With ConfigureAwait(false), the rest of this method may continue on a pool
                // thread.
                var locations = await TryFindLocationsAzureMapsAsync(mapLocation).ConfigureAwait(false);
                // A null list and an empty list both end in the null return below.
                if (!locations.IsNullOrEmpty())
                {
                    return locations.OrderBy(l => mapLocation.DistanceFrom(mapLocation)).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"WayPointResolver.TryFindLocationAzureMaps failed: {ex}", "Error");
            }
            return null;
        }

        /// <summary>
        /// Validates the coordinates and returns the full candidate list from the reverse lookup.
        /// It returns null for invalid input, offline mode, no features or a caught exception.
        /// </summary>
        public async Task<List<Location>> TryFindLocationsAzureMaps(double latitude, double longitude)
        {
            try
            {
                if (!latitude.IsValid() || !longitude.IsValid())
                {
                    return null;
                }
                Microsoft.Maps.MapControl.WPF.Location mapLocation = new Microsoft.Maps.MapControl.WPF.Location
                {
                    Latitude = latitude,
                    Longitude = longitude
                };

                return await TryFindLocationsAzureMapsAsync(mapLocation).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"WayPointResolver.TryFindLocationsAzureMaps failed: {ex}", "Error");
            }
            return null;
        }

        /// <summary>
        /// Reverse-geocodes one point with Azure Maps. The offline and validity checks sit outside
        /// the try, so only request and mapping failures reach the catch.
        /// </summary>
        public async Task<List<Location>> TryFindLocationsAzureMapsAsync(Microsoft.Maps.MapControl.WPF.Location location)
        {
            if (IsOfflineModeActive)
            {
                return null;
            }
            if (!location.IsValid())
            {
                return null;
            }
            try
            {
                var apiKey = ApiKeyManager.Current.GetApiKeyByType(ApiKeyType.AzureMaps);
                // The coordinates parameter gets longitude first, the same GeoJSON order the
                // response coordinates are read in below.
                Uri uri = new Uri($@"https://atlas.microsoft.com/reverseGeocode?api-version=2023-06-01&coordinates={location.ToLongitudeLatitudeString(",")}&subscription-key=" + apiKey);
                // TimeoutAfter gets 5 seconds while the HttpClient in GetResponseAsyncAzureMaps
                // allows 10.
                var searchResponse = await GetResponseAsyncAzureMaps(uri).TimeoutAfter(TimeSpan.FromSeconds(5)).ConfigureAwait(false);
                // A response without features gives null rather than an empty list.
                if (searchResponse != null && !searchResponse.features.IsNullOrEmpty())
                {
                    List<Location> locations = new List<Location>();
                    // Features without an address are skipped. If all are skipped, the method
                    // returns an empty list.
                    foreach (var feature in searchResponse.features.Where(f => f.properties?.address != null))
                    {
                        // GeoJSON positions are [longitude, latitude], so index 1 is put first to
                        // get the latitude, longitude order of the Bing Point. For example, [8.54,
                        // 47.37] becomes {47.37, 8.54}. ElementAtOrDefault gives 0 for a missing
                        // index.
                        Point[] geocodePoint = new Point[]
                                {
                                new Point
                                {
                                        Coordinates = new double[]
                                        {
                                            feature.geometry.coordinates.ElementAtOrDefault(1),
                                            feature.geometry.coordinates.ElementAtOrDefault(0)
                                        }
                                }
                                };

                        Address address = new Address
                        {
                            FormattedAddress = feature.properties?.address?.formattedAddress,
                            CountryRegion = feature.properties?.address?.countryRegion?.name,
                        };
                        // The first admin district fills AdminDistrict and the second fills
                        // AdminDistrict2. The count checks avoid an index exception when fewer
                        // arrive. A null list makes Count null, and null >= 1 is false.
                        if (feature.properties?.address?.adminDistricts?.Count >= 1)
                        {
                            address.AdminDistrict = feature.properties?.address?.adminDistricts[0]?.shortName;
                        }
                        if (feature.properties?.address?.adminDistricts?.Count >= 2)
                        {
                            address.AdminDistrict2 = feature.properties?.address?.adminDistricts[1]?.shortName;
                        }
                        address.Locality = feature.properties?.address?.locality;

                        // The Where filter above guarantees that properties and address are
                        // non-null, so the unguarded access to formattedAddress cannot fail on
                        // them.
                        Location bingMapsLocation = new Location
                        {
                            Name = feature.properties.address.formattedAddress,
                            EntityType = EntityType.Address.ToString(),
                            Address = address,
                            Point = geocodePoint.FirstOrDefault(),
                            GeocodePoints = geocodePoint
                        };

                        locations.Add(bingMapsLocation);
                    }

                    // Contains one entry per feature that has an address, in response order.
                    return locations;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"WayPointResolver.TryFindLocationCoreAzureMaps failed: {ex}", "Error");
            }
            // Reached for offline-free failures: a null response, no features, or an exception
            // logged above.
            return null;
        }

        /// <summary>
        /// Sucht mit dem angegebenen Suchkriterium mit AzureMaps die genauste Postion. Weitere Postionen können
        /// ausgegeben werden, aber eine nur wenig abweichende Antwort wird heraus gefiltert.
        /// </summary>
        /// <param name="searchParameters">Achtung! Die Suche hängt stark davon ab, welche Einstellungen das Benutzerkonto gesetzt hat. Ist das Land beispielsweise auf Deutschland gesetzt, dann
        /// kann die Suche mit Orten im Ausland nicht erfolgreich sein. VORSICHT: Parameter nach denen gesucht wird, dürfen sich nicht überschneiden!! Eine Suche ist beispielsweise:
        ///          1) Straße Nr. 1, Stadt, Region, Land,
        ///          2) Straße Nr. 1, Stadt, Region, Land,, Postleitzahl
        ///          3) Stadt Straße Nr. 1 
        ///                       -> Hier wird Straße Nr. 1 eine Mal in Zeile 1 und eins Mal in Zeile 2 erwartet!
        ///                            Gesucht wird nach Region -> Stadt -> ... -> Straße Nr. 1 und auch nach Stadt -> Regeion -> ... -> Straße Nr. 1
        /// Wird das nicht berücksicht, führt dies zwar nicht zu einem Fehler - AzureMaps bekommt aber einen ungültigen Response!
        /// </param>
        public async Task<List<Location>> TryFindLocationAzureMapsAsync(string searchParameters, int maxResults = 4)
        {
            // Forward geocoding by free text. The doc comment above describes how the query must
            // be composed.
            if (IsOfflineModeActive)
            {
                return null;
            }
            // Null, empty or whitespace-only input returns null before any request is made.
            if (string.IsNullOrEmpty(searchParameters) || string.IsNullOrWhiteSpace(searchParameters))
            {
                return null;
            }
            // UrlHelper strips reserved characters before the text is concatenated into the query.
            // Spaces and other characters are left for the Uri constructor to escape.
            searchParameters = UrlHelper.RemoveReservedCharacters(searchParameters);
            // Created before the try, so the catch path returns what was collected so far,
            // possibly an empty list. The result is null only when offline or for blank input.
            List<Location> locations = new List<Location>();
            try
            {
                var apiKey = ApiKeyManager.Current.GetApiKeyByType(ApiKeyType.AzureMaps);
                // Uses the forward geocode endpoint with the language code of the current UI
                // culture.
                Uri uri = new Uri(@"https://atlas.microsoft.com/geocode?api-version=2023-06-01&query=" + searchParameters.Trim() +
                 $"&language={UiCulture.CurrentCulture.ISOCode}" +
                 $"&subscription-key={apiKey}");
                var searchResponse = await GetResponseAsyncAzureMaps(uri).TimeoutAfter(TimeSpan.FromSeconds(5)).ConfigureAwait(false);
                // features is enumerated without a null check. A response with a null features
                // list throws, and the catch then returns the current list.
                if (searchResponse != null)
                {
                    foreach (DorsaTia.AzureMaps.Api.Feature feature in searchResponse.features.Where(f => f.properties?.address != null))
                    {
                        // Same swap from [longitude, latitude] to latitude, longitude as in the
                        // reverse lookup.
                        Point[] geocodePoint =
                        [
                           new Point
                           {
                              Coordinates = [
                                feature.geometry.coordinates.ElementAtOrDefault(1),
                                feature.geometry.coordinates.ElementAtOrDefault(0)]
                           }
                        ];

                        Address address = new Address
                        {
                            FormattedAddress = feature.properties?.address?.formattedAddress,
                            CountryRegion = feature.properties?.address?.countryRegion?.name,
                        };
                        // IsNullOrEmpty() == false holds only for a non-null list with entries.
                        // The first entry fills AdminDistrict; a second, if present, fills
                        // AdminDistrict2.
                        if (feature.properties?.address?.adminDistricts?.IsNullOrEmpty() == false)
                        {

                            address.AdminDistrict = feature.properties?.address?.adminDistricts[0]?.shortName;

                            if (feature.properties?.address?.adminDistricts.Count >= 2)
                            {
                                address.AdminDistrict2 = feature.properties?.address?.adminDistricts[1]?.shortName;
                            }
                        }
                        address.Locality = feature.properties?.address?.locality;
                        // If no formatted address came back and a country name exists, locality
                        // and country name are joined with a space. For example, Bern and
                        // Switzerland give "Bern Switzerland". A null locality leaves a leading
                        // space.
                        if (string.IsNullOrEmpty(address.FormattedAddress))
                        {
                            if (feature.properties?.address?.countryRegion?.name != null)
                            {
                                address.FormattedAddress = feature.properties.address.locality + " " + feature.properties.address.countryRegion.name;
                            }
                        }

                        // Name takes the raw formattedAddress, not the fallback built above, so it
                        // can still be empty here.
                        Location bingMapsLocation = new Location
                        {
                            Name = feature.properties.address.formattedAddress,
                            EntityType = EntityType.Address.ToString(),
                            Address = address,
                            Point = geocodePoint.FirstOrDefault(),
                            GeocodePoints = geocodePoint
                        };
                        // Name fallbacks run in order: formatted address, then locality, then all
                        // admin district short names, each followed by a space. For example,
                        // districts BE and Bern-Mittelland give "BE Bern-Mittelland ".
                        if (string.IsNullOrEmpty(bingMapsLocation.Name))
                        {
                            bingMapsLocation.Name = feature.properties.address.locality;
                        }
                        if (string.IsNullOrEmpty(bingMapsLocation.Name))
                        {
                            if (feature.properties?.address?.adminDistricts?.Any() == true)
                            {
                                foreach (var adminDistrict in feature.properties.address.adminDistricts)
                                {
                                    bingMapsLocation.Name = bingMapsLocation.Name + adminDistrict.shortName + " ";
                                }
                            }
                        }
                        // Only entries with both a name and a formatted address are kept. A later
                        // entry whose formatted address equals an earlier one is dropped, so
                        // repeated answers collapse to the first.
                        if (bingMapsLocation.Name != null && bingMapsLocation.Address.FormattedAddress != null)
                        {
                            if (!locations.Any(l => l.Address.FormattedAddress == bingMapsLocation.Address.FormattedAddress))
                            {
                                locations.Add(bingMapsLocation);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"WayPointResolver.TryFindLocationAzureMaps failed: {ex}");
            }
            return locations;
        }

        /// <summary>
        /// Free-text POI search. maxResults goes into the query as limit. The response's position
        /// holds lat and lon as named fields, so no index swap is needed.
        /// </summary>
        public async Task<List<Location>> TryFindPoiAzureMapsAsync(string searchParameters, int maxResults = 4)
        {
            if (IsOfflineModeActive)
            {
                return null;
            }
            if (string.IsNullOrWhiteSpace(searchParameters))
            {
                return null;
            }
            // Same reserved-character removal as the geocode search, before the text is placed in
            // the URL.
            searchParameters = UrlHelper.RemoveReservedCharacters(searchParameters);
            List<Location> locations = new List<Location>();
            try
            {
                var apiKey = ApiKeyManager.Current.GetApiKeyByType(ApiKeyType.AzureMaps);
                var uri = new Uri(@"https://atlas.microsoft.com/search/poi/json?api-version=1.0&query=" + searchParameters.Trim() +
                 $"&limit={maxResults}" +
                 $"&language={UiCulture.CurrentCulture.ISOCode}" +
                 $"&subscription-key={apiKey}");

                // TimeoutAfter gets 5 seconds; the HttpClient inside TryFindPoisInAzureMaps allows
                // 10.
                var response = await TryFindPoisInAzureMaps(uri).TimeoutAfter(TimeSpan.FromSeconds(5));
                // A null response or null results leaves the empty list.
                if (response?.results != null)
                {
                    foreach (var result in response.results)
                    {
                        // A missing position becomes 0 for each missing part.
                        var point = new BingMapsRESTToolkit.Point
                        {
                            Coordinates = new double[] { result.position?.lat ?? 0, result.position?.lon ?? 0 }
                        };

                        var address = new Address
                        {
                            FormattedAddress = result.address?.freeformAddress,
                            CountryRegion = result.address?.country,
                            Locality = result.address?.municipality
                        };

                        // Name prefers the POI name and falls back to the free-form address. These
                        // entries are tagged PopulatedPlace, whereas geocode results are tagged
                        // Address.
                        var location = new Location
                        {
                            Name = result.poi?.name ?? result.address?.freeformAddress,
                            EntityType = EntityType.PopulatedPlace.ToString(),
                            Address = address,
                            Point = point,
                            GeocodePoints = new[] { point }
                        };

                        // Deduplicates by exact coordinate equality. Two POIs at the same position
                        // keep only the first, and all POIs without a position collapse into one
                        // at 0,0.
                        if (!locations.Any(l => l.Point.Coordinates[0] == location.Point.Coordinates[0] && l.Point.Coordinates[1] == location.Point.Coordinates[1]))
                        {
                            locations.Add(location);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"WayPointResolver.TryFindPoiAzureMaps failed: {ex}");
            }
            return locations;
        }

        /// <summary>
        /// Forward geocoding for way point search. It keeps features with both a locality and a
        /// formatted address and deduplicates them by formatted address. If nothing survives, it
        /// falls back to the combined geocode and POI search.
        /// </summary>
        public async Task<List<Location>> GetWayPointsAzureMapsAsync(string searchCriteria, int maxResults = 4)
        {
            if (IsOfflineModeActive)
            {
                return null;
            }
            searchCriteria = UrlHelper.RemoveReservedCharacters(searchCriteria);
            List<Location> results = new List<Location>();
            try
            {
                string apiKey = ApiKeyManager.Current.GetApiKeyByType(ApiKeyType.AzureMaps);
                // Same query shape as the free-text geocode search, built in one interpolated
                // string.
                Uri uri = new Uri($@"https://atlas.microsoft.com/geocode?api-version=2023-06-01&query={searchCriteria.Trim()}&language={UiCulture.CurrentCulture.ISOCode}&subscription-key={apiKey}");
                SearchResponse searchResponse = await GetResponseAsyncAzureMaps(uri).TimeoutAfter(TimeSpan.FromSeconds(5)).ConfigureAwait(false);
                if (searchResponse != null)
                {
                    // The stricter filter drops any feature whose locality or formatted address is
                    // missing or empty. For example, a hit with a formatted address but no
                    // locality does not count here.
                    List<Feature> features = searchResponse.features.Where(f => !string.IsNullOrEmpty(f.properties?.address?.locality) && !string.IsNullOrEmpty(f.properties?.address?.formattedAddress)).ToList();
                    foreach (Feature feature in features)
                    {
                        Point[] geocodePoint =
                        [
                           new Point
                           {
                                Coordinates = [
                                feature.geometry.coordinates.ElementAtOrDefault(1),
                                feature.geometry.coordinates.ElementAtOrDefault(0)]
                           }
                        ];
                        Address address = new Address
                        {
                            FormattedAddress = feature.properties?.address?.formattedAddress,
                            CountryRegion = feature.properties?.address?.countryRegion?.name,
                        };
                        if (feature.properties?.address?.adminDistricts?.IsNullOrEmpty() == false)
                        {
                            address.AdminDistrict = feature.properties?.address?.adminDistricts[0]?.shortName;

                            if (feature.properties?.address?.adminDistricts.Count >= 2)
                            {
                                address.AdminDistrict2 = feature.properties?.address?.adminDistricts[1]?.shortName;
                            }
                        }
                        address.Locality = feature.properties?.address?.locality;

                        Location bingMapsLocation = new Location
                        {
                            Name = feature.properties.address.formattedAddress,
                            EntityType = EntityType.Address.ToString(),
                            Address = address,
                            Point = geocodePoint.FirstOrDefault(),
                            GeocodePoints = geocodePoint
                        };
                        // The first entry with a given formatted address wins; later duplicates
                        // are skipped.
                        if (!results.Any(l => l.Address.FormattedAddress == bingMapsLocation.Address.FormattedAddress))
                        {
                            results.Add(bingMapsLocation);
                        }
                    }
                    // Only an empty result after filtering triggers the fallback. A null response
                    // skips it and returns the empty list.
                    if (results.Count == 0)
                    {
                        // TryFindLocationAsync sends the geocode request again and then a POI
                        // request, so an empty filtered answer costs two more requests.
                        return await TryFindLocationAsync(searchCriteria, maxResults);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"WayPointResolver.GetWayPointsAzureMaps failed: {ex}");
            }
            return results;
        }
        #endregion
        #endregion
        /// <summary>
        /// Request helper for the geocode endpoints, with the same status handling as the HERE
        /// helper. The body is deserialized into SearchResponse with DataContractJsonSerializer,
        /// and the as cast yields null if the object is of another type.
        /// </summary>
        private static async Task<AzureMaps.Api.SearchResponse> GetResponseAsyncAzureMaps(Uri uri)
        {
            if (IsOfflineModeActive)
            {
                return null;
            }
            try
            {
                using (HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
                {
                    HttpResponseMessage response;

                    try
                    {
                        response = await client.GetAsync(uri).ConfigureAwait(false);
                    }
                    catch (TaskCanceledException ex)
                    {
                        Trace.WriteLine("Abfrage abgebrochen (Zeitgrenze): " + ex.Message, "Warning");
                        return null;
                    }

                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        using (Stream responseStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                        {
                            // The serializer maps JSON member names onto the data contract, which
                            // is why the response types use lower-case names such as features and
                            // properties.
                            System.Runtime.Serialization.Json.DataContractJsonSerializer ser = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(AzureMaps.Api.SearchResponse));
                            //deserialize to your class using the corresponding json property name
                            var objResponse = ser.ReadObject(responseStream) as AzureMaps.Api.SearchResponse;
                            return objResponse;
                        }
                    }
                    else if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        return null;
                    }
                    else
                    {
                        Trace.WriteLine($"GetResponseAsyncAzureMaps failed: {response.StatusCode} - {response.ReasonPhrase}");
                        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            var mainWindow = MainViewModel.GetMainWindow();
                            mainWindow.Dispatcher.Invoke(delegate
                            {
                                MessageDialog.Show(Resources.RoutingResult_NoAutorized);
                            });
                            throw new NotAuthorizedException();
                        }
                        else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                        {
                            Trace.WriteLine($"WayPointResolver.GetResponseAsyncAzureMaps returned status code 'BadRequest'. Request-Message: {response.RequestMessage}", "Warning");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"GetResponseAsyncAzureMaps failed: {ex}", "Error");
                throw;
            }
            return null;
        }

        /// <summary>
        /// Request helper for the POI endpoint. It follows the same timeout, status and rethrow
        /// rules as GetResponseAsyncAzureMaps but deserializes into POISearchResponse.
        /// </summary>
        private static async Task<POISearchResponse> TryFindPoisInAzureMaps(Uri uri)
        {
            if (IsOfflineModeActive)
            {
                return null;
            }
            try
            {
                using (HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
                {
                    HttpResponseMessage response;

                    try
                    {
                        response = await client.GetAsync(uri).ConfigureAwait(false);
                    }
                    catch (TaskCanceledException ex)
                    {
                        Trace.WriteLine("Abfrage abgebrochen (Zeitgrenze): " + ex.Message, "Warning");
                        return null;
                    }

                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        using (Stream responseStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                        {
                            System.Runtime.Serialization.Json.DataContractJsonSerializer ser = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(AzureMaps.Api.POISearchResponse));
                            //deserialize to your class using the corresponding json property name
                            var objResponse = ser.ReadObject(responseStream) as AzureMaps.Api.POISearchResponse;
                            return objResponse;
                        }
                    }
                    else if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        return null;
                    }
                    else
                    {
                        Trace.WriteLine($"TryFindPoisInAzureMaps failed: {response.StatusCode} - {response.ReasonPhrase}");
                        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            var mainWindow = MainViewModel.GetMainWindow();
                            mainWindow.Dispatcher.Invoke(delegate
                            {
                                MessageDialog.Show(Resources.RoutingResult_NoAutorized);
                            });
                            throw new NotAuthorizedException();
                        }
                        else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                        {
                            Trace.WriteLine($"WayPointResolver.TryFindPoisInAzureMaps returned status code 'BadRequest'. Request-Message: {response.RequestMessage}", "Warning");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"TryFindPoisInAzureMaps failed: {ex}", "Error");
                throw;
            }
            return null;
        }

        /// <summary>
        /// This function calls AzureMaps REST-Api to find missing RoutePointNames
        /// </summary>
        private async void GetMissingRoutePointNamesCoreAzureMaps(List<EditGpxRoutePointViewModel> pointsToValidate)
        {
            // async void: callers cannot await this method or see its exceptions. Work after the
            // first await continues after GetMissingRoutePointNames has moved on.
            if (IsOfflineModeActive)
            {
                return;
            }
            try
            {
                // GetMaxDistance returns null for fewer than two points. Null, or a gap above
                // SnapToRoadMaxDistance, switches to per-point reverse lookups. For example, gaps
                // 1.0 and 3.0 give 3.0, which exceeds 2.5.
                double? maxDistance = GetMaxDistance(pointsToValidate);

                if (maxDistance == null || maxDistance > SnapToRoadMaxDistance)
                {
                    GetMissingRoutePointNamesCoreSinglePointsAzureMaps(pointsToValidate);
                    return;
                }

                // Builds the supportingPoints value as latitude,longitude pairs joined by colons.
                // Invariant culture keeps the decimal point a dot. For example, two points give
                // "47.1,8.2:47.3,8.4:" before the trailing colon is cut.
                var pointsBuilder = new StringBuilder();
                foreach (var point in pointsToValidate)
                {
                    Microsoft.Maps.MapControl.WPF.Location location = point.GetLocation();
                    pointsBuilder.Append(location.Latitude.ToString(CultureInfo.InvariantCulture) + "," + location.Longitude.ToString(CultureInfo.InvariantCulture) + ":");
                }
                // Drops the trailing colon. At least two points reach this line, because fewer
                // make maxDistance null.
                pointsBuilder.Length--;

                // The route runs from the first to the last point, with every point, those two
                // included, as a supporting point. computeBestOrder=false keeps the given order.
                Microsoft.Maps.MapControl.WPF.Location first = pointsToValidate.First().GetLocation();
                Microsoft.Maps.MapControl.WPF.Location last = pointsToValidate.Last().GetLocation();
                string apiKeyItem = ApiKeyManager.Current.GetApiKeyByType(ApiKeyType.AzureMaps);
                string requestString = "https://atlas.microsoft.com/route/directions/json?api-version=1.0&query="
                                       + first.Latitude.ToString(CultureInfo.InvariantCulture) + "," + first.Longitude.ToString(CultureInfo.InvariantCulture) + ":"
                                       + last.Latitude.ToString(CultureInfo.InvariantCulture) + "," + last.Longitude.ToString(CultureInfo.InvariantCulture)
                                       + string.Format("&supportingPoints={0}", pointsBuilder)
                                       + "&routeRepresentation=polyline&computeBestOrder=false&travelMode=car&subscription-key="
                                       + apiKeyItem;

                Uri requestUri = new Uri(requestString);
                AzureMaps.Api.RouteResponse.ServiceResponse routeResponse = null;
                // The request runs on the thread pool. routeResponse is captured by the lambda and
                // is read only after the awaited task has finished.
                await Task.Run(async () =>
                {
                    routeResponse = await GetAzureMapsRouteResponseAsync(requestUri);
                });

                if (routeResponse != null && routeResponse.Routes != null && routeResponse.Routes.Any())
                {
                    // Only the first leg of the first route is read. Its points are paired with
                    // the inputs by index until either list ends.
                    var routePoints = routeResponse.Routes[0].Legs[0].Points;
                    for (int i = 0; i < routePoints.Count && i < pointsToValidate.Count; i++)
                    {
                        var originalPoint = pointsToValidate[i];
                        var calculatedPoint = routePoints[i];
                        // The name becomes the paired route point's coordinates with five
                        // decimals. For example, 47.123456 and 8.5 give "47.12346,8.50000". F5
                        // formats with the current culture, so the decimal separator follows it.
                        originalPoint.Name = $"{calculatedPoint.Latitude:F5},{calculatedPoint.Longitude:F5}";
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"WayPointResolver.GetMissingRoutePointNamesCoreAzureMaps failed: {ex}");
            }
        }

        /// <summary>
        /// GetStringAsync throws HttpRequestException on a non-success status. That exception
        /// reaches the catch in GetMissingRoutePointNamesCoreAzureMaps, which traces it. This
        /// response type is parsed with Newtonsoft.Json.
        /// </summary>
        private async Task<AzureMaps.Api.RouteResponse.ServiceResponse> GetAzureMapsRouteResponseAsync(Uri uri)
        {
            using (HttpClient client = new HttpClient())
            {
                var json = await client.GetStringAsync(uri);
                return Newtonsoft.Json.JsonConvert.DeserializeObject<AzureMaps.Api.RouteResponse.ServiceResponse>(json);
            }
        }

        /// <summary>
        /// Slower - but much safer
        /// </summary>
        /// <param name="pointsToValidate"></param>
        /// 
        #region DEPRECATED
        private void GetMissingRoutePointNamesCoreSinglePointsAzureMaps(List<EditGpxRoutePointViewModel> pointsToValidate)
        {
            // Reached from the route-based path when points are far apart or too few. It runs
            // without await, so the calling thread is held for up to 5 seconds per point.
            if (IsOfflineModeActive)
            {
                return;
            }
            try
            {
                MainWindow mainWindow = MainViewModel.GetMainWindow();
                // One progress step per point. The dialog is closed in finally, also after
                // cancellation or an exception.
                ProgressInfoManager.Current.Open(mainWindow, 0, pointsToValidate.Count, 0, Resources.Progress_RetrievingRoadNames, null, nameof(GetMissingRoutePointNamesCoreSinglePointsAzureMaps));

                foreach (EditGpxRoutePointViewModel routePoint in pointsToValidate)
                {
                    ProgressInfoManager.Current.IncrementProgress(nameof(GetMissingRoutePointNamesCoreSinglePointsAzureMaps));
                    if (ProgressInfoManager.Current.IsCancellationRequested)
                    {
                        // Names already set before cancellation stay on their points.
                        return;
                    }

                    var apiKey = ApiKeyManager.Current.GetApiKeyByType(ApiKeyType.AzureMaps);
                    // One reverse search per point, with the UI language code and the location
                    // from ToFormattedString.
                    string requestString = $"https://atlas.microsoft.com/search/address/reverse/json?api-version=1.0&subscription-key={apiKey}&language={UiCulture.CurrentCulture.ISOCode}&query={routePoint.GetLocation().ToFormattedString()}";
                    Uri geoCodeRequest = new Uri(requestString);
                    AzureMaps.Api.AddressReverseSearchResponse response = null;

                    // Wait(5000) blocks at most 5 seconds. If the request takes longer, the loop
                    // moves on with response still null, and a late result lands in a variable no
                    // longer read. If the task fails within the wait, Wait throws an
                    // AggregateException and the outer catch ends the whole loop.
                    Task.Run(async () =>
                    {
                        response = await GetResponseReverseSearchAsync(geoCodeRequest);
                    }).Wait(5000);

                    if (response != null)
                    {
                        // A route number wins over the street name. For example, routeNumbers
                        // ["A1"] with street "Hauptstrasse" names the point A1. With neither, the
                        // name stays as it was.
                        if (response?.addresses?.FirstOrDefault()?.address?.routeNumbers?.FirstOrDefault() != null)
                        {
                            routePoint.Name = response.addresses.First().address.routeNumbers.First();
                        }
                        else if (response?.addresses?.FirstOrDefault()?.address?.street != null)
                        {
                            routePoint.Name = response.addresses.FirstOrDefault().address.street;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"WayPointResolver.GetMissingRoutePointNamesCoreSinglePoints failed: {ex}");
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(GetMissingRoutePointNamesCoreSinglePointsAzureMaps));
            }
        }

        /// <summary>
        /// Request helper for the reverse address search, with the same timeout, status and rethrow
        /// rules as the other Azure helpers; it parses into AddressReverseSearchResponse.
        /// </summary>
        private static async Task<AzureMaps.Api.AddressReverseSearchResponse> GetResponseReverseSearchAsync(Uri uri)
        {
            if (IsOfflineModeActive)
            {
                return null;
            }
            try
            {
                using (HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
                {
                    HttpResponseMessage response;

                    try
                    {
                        response = await client.GetAsync(uri).ConfigureAwait(false);
                    }
                    catch (TaskCanceledException ex)
                    {
                        Trace.WriteLine("Abfrage abgebrochen (Zeitgrenze): " + ex.Message, "Warning");
                        return null;
                    }

                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        using (Stream responseStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                        {
                            System.Runtime.Serialization.Json.DataContractJsonSerializer ser = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(AzureMaps.Api.AddressReverseSearchResponse));
                            //deserialize to your class using the corresponding json property name
                            var objResponse = ser.ReadObject(responseStream) as AzureMaps.Api.AddressReverseSearchResponse;
                            return objResponse;
                        }
                    }
                    else if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        return null;
                    }
                    else
                    {
                        Trace.WriteLine($"GetResponseReverseSearchAsync failed: {response.StatusCode} - {response.ReasonPhrase}");
                        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            var mainWindow = MainViewModel.GetMainWindow();
                            mainWindow.Dispatcher.Invoke(delegate
                            {
                                MessageDialog.Show(Resources.RoutingResult_NoAutorized);
                            });
                            throw new NotAuthorizedException();
                        }
                        else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                        {
                            Trace.WriteLine($"WayPointResolver.GetResponseReverseSearchAsync returned status code 'BadRequest'. Request-Message: {response.RequestMessage}", "Warning");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"GetResponseReverseSearchAsync failed: {ex}", "Error");
                throw;
            }
            return null;
        }
        #endregion
        /// <summary>
        /// With Azure Maps disabled this returns an empty list, never null. With it enabled,
        /// offline mode returns null through GetWayPointsAzureMapsAsync.
        /// </summary>
        public async Task<List<Location>> GetWayPointsAsync(string searchCriteria, int maxResults = 4)
        {
            if (Settings.Default.IsAzureMapsEnabled)
            {
                return await GetWayPointsAzureMapsAsync(searchCriteria, maxResults);
            }
            else
            {
                return new List<Location>();
            }
        }

        /// <summary>
        /// The reverse lookup by coordinates always goes to Azure Maps, whatever IsAzureMapsEnabled
        /// says. Validation happens in TryFindLocationsAzureMapsAsync, which returns null for an
        /// invalid point.
        /// </summary>
        public async Task<List<Location>> GetWayPointsAsync(double latitude, double longitude, int maxResults = 4)
        {
            if (IsOfflineModeActive)
            {
                return null;
            }
            Microsoft.Maps.MapControl.WPF.Location location = new Microsoft.Maps.MapControl.WPF.Location
            {
                Latitude = latitude,
                Longitude = longitude
            };
            return await TryFindLocationsAzureMapsAsync(location);
        }


        /// <summary>
        /// Geocode hits come first and POI hits second. A POI is added only if no earlier entry has
        /// exactly the same coordinates, so address results win over POIs at the same spot.
        /// Offline, both calls return null and the result is an empty list.
        /// </summary>
        public async Task<List<Location>> TryFindLocationAsync(string searchParameters, int maxResults = 4)
        {
            List<Location> results = new List<Location>();
            List<Location> locations = await TryFindLocationAzureMapsAsync(searchParameters, maxResults).ConfigureAwait(false);
            if (locations != null)
            {
                results.AddRange(locations);
            }
            var pois = await TryFindPoiAzureMapsAsync(searchParameters, maxResults);
            if (pois != null)
            {
                foreach (var poi in pois)
                {
                    if (!results.Any(r => r.Point.Coordinates[0] == poi.Point.Coordinates[0] && r.Point.Coordinates[1] == poi.Point.Coordinates[1]))
                    {
                        results.Add(poi);
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Replaces a point with the geocoder's own position for it. The answer is accepted only
        /// when exactly one feature comes back, and then that feature's first geocode point is
        /// used.
        /// </summary>
        public static async Task<GpxRoutePoint> TryGetLocationByPointAsync(Microsoft.Maps.MapControl.WPF.Location location)
        {
            if (IsOfflineModeActive)
            {
                return null;
            }
            // Both invalid and default locations are rejected before any request is built.
            if (!location.IsValid() || location.IsDefault())
            {
                return null;
            }
            try
            {
                string apiKey = ApiKeyManager.Current.GetApiKeyByType(ApiKeyType.AzureMaps);
                // Make a request and get a response.
                Uri uri = new Uri("https://atlas.microsoft.com/reverseGeocode?api-version=2023-06-01" +
                    $"&coordinates={location.GetLonLatString()}" +
                    "&subscription-key=" + apiKey);

                // GetResponseAsync sets its HttpClient timeout to 5 seconds, the same as this
                // outer TimeoutAfter.
                var response = await GetResponseAsync(uri).TimeoutAfter(TimeSpan.FromSeconds(5));
                if (response != null)
                {
                    // Count() on null features gives null, and null == 1 is false, so a missing
                    // list counts like zero features. Two or more features also lead to null.
                    if (response.features?.Count() == 1)
                    {
                        var geocodePoints = response.features?.FirstOrDefault()?.properties?.geocodePoints;
                        if (!geocodePoints.IsNullOrEmpty())
                        {
                            // GeoJSON order again: index 1 is the latitude and index 0 the
                            // longitude.
                            double latitude = geocodePoints.FirstOrDefault().geometry.coordinates[1];
                            double longitude = geocodePoints.FirstOrDefault().geometry.coordinates[0];

                            return new GpxRoutePoint(latitude, longitude);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"WayPointResolver.TryGetRoutePoint failed: {ex}");
            }
            return null;
        }

        /// <summary>
        /// Sucheine Position und gibt den Namen zurück
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        public static async Task<string> TryGetLocationName(Microsoft.Maps.MapControl.WPF.Location location)
        {
            try
            {
                if (IsOfflineModeActive)
                {
                    return null;
                }
                if (!location.IsValid())
                {
                    return null;
                }
                // A new instance is created because the name lookup is an instance method; it
                // holds no state.
                WayPointResolver wayResolver = new WayPointResolver();
                return await wayResolver.TryFindLocationNameAsync(location.Latitude, location.Longitude);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"WayPointResolver.TryGetLocationName failed: {ex}", "Error");
            }
            // An exception yields string.Empty, while offline mode and an invalid location yield
            // null, so both null and empty mean no name.
            return string.Empty;
        }

        public async Task<string> TryFindLocationNameAsync(double latitude, double longitude)
        {
            if (IsOfflineModeActive)
            {
                return null;
            }
            // With Azure Maps enabled this asks Azure directly. Otherwise it goes through
            // TryFindLocationCoreAsync, which branches on the same flag and therefore uses HERE.
            if (Settings.Default.IsAzureMapsEnabled)
            {
                var azureMapLocation = await TryFindLocationAzureMapsAsync(latitude, longitude).ConfigureAwait(false);
                if (azureMapLocation != null)
                {
                    return azureMapLocation.Name;
                }
            }
            else
            {
                var location = await TryFindLocationCoreAsync(latitude, longitude).ConfigureAwait(false);
                if (location != null)
                {
                    return location.Name;
                }
            }
            return null;
        }

        public async Task<string> TryFindLocationAddressAsync(double latitude, double longitude)
        {
            if (IsOfflineModeActive)
            {
                return null;
            }
            // Same provider choice as the name lookup. In the HERE branch Address is never null,
            // because AutoSuggestLocations always sets it.
            if (Settings.Default.IsAzureMapsEnabled)
            {
                var location = await TryFindLocationAzureMapsAsync(latitude, longitude).ConfigureAwait(false);
                if (location != null)
                {
                    return location.Address?.FormattedAddress;
                }
            }
            else
            {
                var location = await TryFindLocationCoreAsync(latitude, longitude).ConfigureAwait(false);
                if (location != null)
                {
                    return location.Address.FormattedAddress;
                }
            }
            return null;
        }

        public async Task<Address> TryFindAddressAsync(double latitude, double longitude)
        {
            if (IsOfflineModeActive)
            {
                return null;
            }
            // TryFindLocationCoreAsync applies the provider choice itself, so this gives the same
            // result as the overload that takes a map location.
            var location = await TryFindLocationCoreAsync(latitude, longitude).ConfigureAwait(false);
            return location?.Address;
        }

        public async Task<Address> TryFindAddressAsync(Microsoft.Maps.MapControl.WPF.Location mapLocation)
        {
            if (IsOfflineModeActive)
            {
                return null;
            }
            if (Settings.Default.IsAzureMapsEnabled)
            {
                var location = await TryFindLocationAzureMapsAsync(mapLocation.Latitude, mapLocation.Longitude).ConfigureAwait(false);
                if (location != null)
                {
                    return location.Address;
                }
            }
            else
            {
                var location = await TryFindLocationCoreAsync(mapLocation.Latitude, mapLocation.Longitude).ConfigureAwait(false);
                if (location != null)
                {
                    return location.Address;
                }
            }
            return null;
        }

        public async Task<Location> TryFindLocationCoreAsync(double latitude, double longitude)
        {
            try
            {
                // Uses Azure when enabled, otherwise HERE. There is no switch to the other
                // provider when the chosen one returns null.
                if (Settings.Default.IsAzureMapsEnabled)
                {
                    var locationAzureMaps = await TryFindLocationAzureMapsAsync(latitude, longitude).ConfigureAwait(false);
                    if (locationAzureMaps != null)
                    {
                        return locationAzureMaps;
                    }
                }
                else
                {
                    // The HERE lookup blocks on .Result internally, so it runs on a pool thread
                    // through Task.Run.
                    var location = await Task.Run(() => TryFindLocationHereMaps(latitude, longitude)).ConfigureAwait(false);
                    if (location != null)
                    {
                        return location;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"WayPointResolver.TryFindLocationCore failed: {ex}", "Error");
            }
            return null;
        }

        /// <summary>
        /// https://docs.microsoft.com/en-us/azure/azure-maps/how-to-dev-guide-csharp-sdk <br/>
        /// https://docs.microsoft.com/de-de/azure/azure-maps/how-to-create-template <br/>
        /// https://docs.microsoft.com/en-us/rest/api/maps/search <br/> <br/>
        /// https://docs.microsoft.com/en-us/rest/api/maps/search/getsearchaddress#searchaddressresult <br/>
        /// </summary>
        /// <param name="uri"></param>
        private static async Task<AzureMaps.Api.ReverseGeocodeResponse.Response> GetResponseAsync(Uri uri)
        {
            // Reverse geocode helper used only by TryGetLocationByPointAsync, with the same status
            // and rethrow rules as the other helpers and a 5 second HttpClient timeout.
            if (IsOfflineModeActive)
            {
                return null;
            }
            try
            {
                // Send the request and get response.
                using (HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) })
                {
                    HttpResponseMessage response;

                    try
                    {
                        response = await client.GetAsync(uri).ConfigureAwait(false);
                    }
                    catch (TaskCanceledException ex)
                    {
                        Trace.WriteLine("Abfrage abgebrochen (Zeitgrenze): " + ex.Message, "Warning");
                        return null;
                    }

                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        using (Stream responseStream = await response.Content.ReadAsStreamAsync())
                        {
                            System.Runtime.Serialization.Json.DataContractJsonSerializer ser = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(AzureMaps.Api.ReverseGeocodeResponse.Response));
                            //deserialize to your class using the corresponding json property name
                            var objResponse = ser.ReadObject(responseStream) as AzureMaps.Api.ReverseGeocodeResponse.Response;
                            return objResponse;
                        }
                    }
                    else if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        return null;
                    }
                    else
                    {
                        Trace.WriteLine($"GetResponse failed: {response.StatusCode} - {response.ReasonPhrase}");
                        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            var mainWindow = MainViewModel.GetMainWindow();
                            mainWindow.Dispatcher.Invoke(delegate
                            {
                                MessageDialog.Show(Resources.RoutingResult_NoAutorized);
                            });
                            throw new NotAuthorizedException();
                        }
                        else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                        {
                            Trace.WriteLine($"WayPointResolver.GetResponseAsync returned status code 'BadRequest'. Request-Message: {response.RequestMessage}", "Warning");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"GetResponseAsync failed: {ex}", "Error");
                throw;
            }
            return null;
        }

        #region RoadCalculation

        /// <summary>
        /// Calculates missing RoutePointNames collected from GpxPoints
        /// <paramref name="route"/>
        /// </summary>
        public static async Task ValidateRoutePointsAsync(ObservableCollection<EditGpxRoutePointViewModel> routePoints)
        {
            try
            {
                if (IsOfflineModeActive)
                {
                    return;
                }
                if (routePoints == null || routePoints.Count == 0)
                {
                    return;
                }

                // Each point is moved onto its first reverse-geocode candidate, one request per
                // point in sequence. A point with no candidate keeps its coordinates.
                WayPointResolver wayPointResolver = new WayPointResolver();
                foreach (EditGpxRoutePointViewModel routePoint in routePoints)
                {
                    List<Location> locations = await wayPointResolver.GetWayPointsAsync(routePoint.Latitude, routePoint.Longitude, 1);
                    if (locations != null && locations.Count >= 1)
                    {
                        // GetCoordinate converts the candidate's Point into a coordinate with
                        // Latitude and Longitude.
                        routePoint.Latitude = locations.First().Point.GetCoordinate().Latitude;
                        routePoint.Longitude = locations.First().Point.GetCoordinate().Longitude;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"WayPointResolver.ValidateRoutePointsAsync failed: {ex}", "Error");
                // Unlike most methods here, the exception is rethrown after tracing, so callers
                // must handle it.
                throw ex;
            }
        }

        /// <summary>
        /// Ensures that the coordinates of geo-point are valid. TeleAtlasCountries <paramref name="point"/>
        /// </summary>
        public static async Task<Location> ValidatePointAsync(GpxPoint point)
        {
            if (IsOfflineModeActive)
            {
                return null;
            }
            if (point == null)
            {
                return null;
            }
            // Returns the first reverse-geocode candidate, or null when offline, for a null point,
            // or when nothing is found.
            WayPointResolver wayPointResolver = new WayPointResolver();
            var result = await wayPointResolver.GetWayPointsAsync(point.Latitude, point.Longitude, 1);
            return result?.FirstOrDefault();
        }

        /// <summary>
        /// Ensures that the coordinates of geo-point are valid. TeleAtlasCountries <paramref name="location"/>
        /// </summary>
        public static async Task<Location> ValidateLocationAsync(Microsoft.Maps.MapControl.WPF.Location location)
        {
            if (IsOfflineModeActive)
            {
                return null;
            }
            if (location == null)
            {
                return null;
            }
            // Same lookup as ValidatePointAsync, starting from a map location.
            WayPointResolver wayPointResolver = new WayPointResolver();
            var result = await wayPointResolver.GetWayPointsAsync(location.Latitude, location.Longitude, 1);
            return result?.FirstOrDefault();
        }

        /// <summary>
        /// Checks if the given location is on a highway using the Google Roads API.
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        public static async Task<bool?> IsLocationOnHighway(Microsoft.Maps.MapControl.WPF.Location location)
        {
            if (IsOfflineModeActive)
            {
                return null;
            }
            try
            {
                var apiKey = ApiKeyManager.Current.GetApiKeyByType(ApiKeyType.GoogleMaps);
                // Google Roads nearestRoads request. The point is formatted with %2C, an encoded
                // comma, between its parts.
                var response = await SnapToRoadHelperGoogleMaps.GetResponseAsyncGoogleMaps(new Uri("https://roads.googleapis.com/v1/nearestRoads?&points=" + location.ToFormattedString("%2C") + "&key=" + apiKey)).TimeoutAfter(TimeSpan.FromSeconds(5));
                if (response != null)
                {
                    // Only the first snapped point's place id is resolved through
                    // POIHelper.FindPlaceByPlaceId. An empty snappedPoints list makes
                    // FirstOrDefault return null, the .placeId access throws, and the catch
                    // returns null.
                    var findPlaceResult = POIHelper.FindPlaceByPlaceId(response.snappedPoints.FirstOrDefault().placeId);
                    if (findPlaceResult != null)
                    {
                        // For example, a display name "Autobahn A3" matches because A3 stands as a
                        // whole word. Regex.IsMatch throws on a null name, which the catch turns
                        // into null.
                        return IsHighwayRegex.IsMatch(findPlaceResult.displayName?.text);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"WayPointResolver.IsLocationOnHighway failed: {ex}");
            }
            return null;
        }

        /// <summary>
        /// Checks if the given road is a highway.
        /// </summary>
        public static bool? IsRoadAHighway(string roadName)
        {
            // Null or empty names give null rather than false, so callers can tell a missing name
            // from a road that is not a highway.
            if (string.IsNullOrEmpty(roadName))
            {
                return null;
            }
            // For example, "Hwy 7" and "M25 London" give true, while "Route 66" gives false.
            return IsHighwayRegex.IsMatch(roadName);
        }

        /// <summary>
        /// Gets the road name for the given route point using the Google Roads API.
        /// </summary>
        public static async Task<string> GetRoadName(EditGpxRoutePointViewModel routePoint)
        {
            // Offline mode, a missing point or location, and a default or invalid location all
            // give null without a request.
            if (IsOfflineModeActive || routePoint == null || routePoint.Location == null || routePoint.Location.IsDefault() || !routePoint.Location.IsValid())
            {
                return null;
            }
            try
            {
                var apiKey = ApiKeyManager.Current.GetApiKeyByType(ApiKeyType.GoogleMaps);
                var response = await SnapToRoadHelperGoogleMaps.GetResponseAsyncGoogleMaps(new Uri("https://roads.googleapis.com/v1/nearestRoads?&points=" + routePoint.Location.ToFormattedString("%2C") + "&key=" + apiKey)).TimeoutAfter(TimeSpan.FromSeconds(5));
                // Unlike IsLocationOnHighway, this checks that snappedPoints has entries first.
                // The display text is returned as is and may be null.
                if (response != null && !response.snappedPoints.IsNullOrEmpty())
                {
                    var findPlaceResult = POIHelper.FindPlaceByPlaceId(response.snappedPoints.FirstOrDefault().placeId);
                    if (findPlaceResult != null)
                    {
                        return findPlaceResult.displayName?.text;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"WayPointResolver.GetRoadName failed: {ex}");
            }
            return null;
        }

        /// <summary>
        /// Determines if the given route point is on a highway.
        /// </summary>
        public static async Task<bool?> IsRoutePointOnHighway(EditGpxRoutePointViewModel routePoint)
        {
            if (IsOfflineModeActive)
            {
                return null;
            }
            try
            {
                // A null routePoint throws here and the catch returns null.
                return await IsLocationOnHighway(routePoint.Location);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"WayPointResolver.IsRoutePointOnHighway failed: {ex}");
            }
            return null;
        }

        /// <summary>
        /// Generates a list of locations around the given route point based on the specified distance and bearing.
        /// </summary>
        private static List<Microsoft.Maps.MapControl.WPF.Location> GetLocationNeighbours(EditGpxRoutePointViewModel routePoint, double distance)
        {
            // Returns five locations on the line through the point along its bearing, from one
            // full distance behind to one full distance ahead. For example, distance 100 gives
            // offsets -100, -50, 0, 50 and 100. A null Bearing throws at .Value.
            if (IsOfflineModeActive)
            {
                return null;
            }
            var neighbours = new List<Microsoft.Maps.MapControl.WPF.Location>();
            // Berechne die Positionen der benachbarten Punkte
            var firstNeighbourLocation = RoutingHelper.GetDestination(routePoint.Location, routePoint.Bearing.Value, distance * -1);
            var secondNeighbourLocation = RoutingHelper.GetDestination(routePoint.Location, routePoint.Bearing.Value, distance * 0.5 * -1);
            var thirdNeighbourLocation = RoutingHelper.GetDestination(routePoint.Location, routePoint.Bearing.Value, distance * 0.5);
            var fourthNeighbourLocation = RoutingHelper.GetDestination(routePoint.Location, routePoint.Bearing.Value, distance);

            // Füge die vier benachbarten Punkte in die Liste ein
            neighbours.Add(firstNeighbourLocation);
            neighbours.Add(secondNeighbourLocation);
            neighbours.Add(routePoint.Location);
            neighbours.Add(thirdNeighbourLocation);
            neighbours.Add(fourthNeighbourLocation);

            return neighbours;
        }

        public async Task SnapPointsToRoadsAsync(List<EditGpxRoutePointViewModel> routePoints, RoutingProfileViewModel routingProfile)
        {
            // Valhalla is used when the profile asks for it or when offline, but only if
            // SnapToRoadHelperValhalla.IsAvailable. Online with a Valhalla profile but no
            // Valhalla, the call falls through to Google.
            bool useValhalla = routingProfile != null && routingProfile.RoutingType == RoutingTypeEnum.Valhalla;

            if ((IsOfflineModeActive || useValhalla) && SnapToRoadHelperValhalla.IsAvailable)
            {
                await SnapToRoadHelperValhalla.SnapPointsToRoadsValhalla(routePoints, routingProfile);
                return;
            }

            if (IsOfflineModeActive)
            {
                // Offline ohne lokale Kartendaten: es gibt keinen kartenbasierten Abgleich - die Wegpunkte bleiben unveraendert.
                Trace.WriteLine("WayPointResolver.SnapPointsToRoadsAsync: Kein Netz und kein Offline-Kartenabgleich moeglich - die Wegpunkte bleiben unveraendert.", "Info");
                return;
            }

            // Online with any other routing type, points are snapped through Google Maps.
            await SnapToRoadHelperGoogleMaps.SnapPointsToRoadsGoogleMaps(routePoints);
        }

        /// <summary>
        /// Calculates missing RoutePointNames collected from GpxPoints
        /// <paramref name="route"/>
        /// </summary>
        public void GetMissingRoutePointNames(RouteViewModel route)
        {
            if (IsOfflineModeActive)
            {
                return;
            }
            try
            {
                if (route == null || route.RoutePoints == null || !route.RoutePoints.Any())
                {
                    return;
                }

                // A point needs a name when it has none or still shows its watermark text.
                List<EditGpxRoutePointViewModel> pointsToValidate =
                    route.RoutePoints.Where(p => string.IsNullOrEmpty(p.Name) || p.Name == p.WaterMarkDisplayText).ToList();

                if (pointsToValidate == null || !pointsToValidate.Any())
                {
                    return;
                }

                // Azure Maps allows a maximum of 80 waypoints for the calculation of missing name
                //https://docs.microsoft.com/en-us/rest/api/maps/route/post-route-directions-batch#direction-request-limit
                foreach (IEnumerable<EditGpxRoutePointViewModel> splitPoints in pointsToValidate.BatchWithTail(80))
                {
                    // Each batch starts async void work. The route-request path continues in the
                    // background after its first await. The per-point path runs to completion
                    // before the next batch starts.
                    GetMissingRoutePointNamesCore(splitPoints.ToList());
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("WayPointResolver.GetMissingRoutePointNames failed: " + ex);
            }
        }

        private void GetMissingRoutePointNamesCore(List<EditGpxRoutePointViewModel> pointsToValidate)
        {
            // Names are filled only when Azure Maps is enabled; otherwise the points stay unnamed.
            if (Settings.Default.IsAzureMapsEnabled)
            {
                GetMissingRoutePointNamesCoreAzureMaps(pointsToValidate);
            }
        }

        /// <summary>
        /// Geocodes each route point's address with LocationResolverAzureMaps, passing the current
        /// coordinates as well. There is no offline check here.
        /// </summary>
        internal async Task ResolveLocationsAsync(RouteViewModel route)
        {
            if (route == null || route.RoutePoints.IsNullOrEmpty())
            {
                return;
            }
            try
            {
                MainWindow mainWindow = MainViewModel.GetMainWindow();
                ProgressInfoManager.Current.Open(mainWindow, 0, route.RoutePoints.Count, 0, Resources.Progress_AIIsCollectingInformation, null, nameof(ResolveLocationsAsync));
                LocationResolverAzureMaps locationResolver = new LocationResolverAzureMaps();
                foreach (EditGpxRoutePointViewModel routePoint in route.RoutePoints)
                {
                    ProgressInfoManager.Current.IncrementProgress(nameof(ResolveLocationsAsync));
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                        {
                            // Points already updated before cancellation keep their new
                            // coordinates.
                            return;
                        }
                        // Item1 is written as latitude and Item2 as longitude. A null result
                        // leaves the point unchanged.
                        Tuple<double, double> resolveResult = await locationResolver.ResolveAsync(routePoint.Address, routePoint.Latitude, routePoint.Longitude);
                    if (resolveResult != null)
                    {
                        routePoint.Latitude = resolveResult.Item1;
                        routePoint.Longitude = resolveResult.Item2;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"WayPointResolver.ResolveLocationsAsync failed: {ex}", "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(ResolveLocationsAsync));
            }
        }

        #region SplitPoint

        /// <summary>
        /// Measures the gap between each point and its predecessor and returns the largest. For
        /// example, gaps 0.8, 2.9 and 1.1 give 2.9. Zero or one point gives null.
        /// </summary>
        public static double? GetMaxDistance(List<EditGpxRoutePointViewModel> points)
        {
            List<double> distances = new List<double>();
            foreach (var point in points.SkipFirst())
            {
                var previous = points.GetPrevious(point);
                distances.Add(point.GetDistanceFrom(previous));
            }

            return distances.Any() ? distances.Max() : null;
        }
        #endregion

        public static async Task<List<SnappedPoint>> SnapPOIsToRoads(IEnumerable<POI> pois)
        {
            if (IsOfflineModeActive)
            {
                return null;
            }
            // A null or empty sequence gives null rather than an empty list.
            if (pois != null && pois.Any())
            {
                return await SnapPointsToRoadsAsync(pois.Select(p => p.GetLocation()).ToList());
            }
            return null;
        }

        public static async Task AddSnappedPointsToPOIs(Window window, List<PoiViewModel> pois)
        {
            if (IsOfflineModeActive)
            {
                return;
            }
            // Each POI is snapped in its own try, so one failure is logged and the loop goes on.
            // Close in finally also runs when the list was empty and the dialog was never opened.
            try
            {
                if (pois != null && pois.Any())
                {
                    ProgressInfoManager.Current.Open(window, 0, pois.Count, 0, Resources.Progress_ProcessingSnapToRoad, null, nameof(AddSnappedPointsToPOIs));

                    foreach (PoiViewModel poi in pois)
                    {
                        ProgressInfoManager.Current.IncrementProgress(nameof(AddSnappedPointsToPOIs));
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                        {
                            return;
                        }

                        try
                        {
                            // A null result from the snap call overwrites any earlier
                            // SnappedPoint.
                            poi.SnappedPoint = await SnapPointToRoadAsync(poi.Location);
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine("SnapToRoad failed: POI:" + poi.Name + " Error:" + ex.Message, "Warning");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"WayPointResolver.AddSnappedPointsToPOIs failed: {ex}", "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(AddSnappedPointsToPOIs));
            }
        }

        public static async Task AddSnappedPointsToRoutePoints(Window window, List<EditGpxRoutePointViewModel> routePoints)
        {
            if (IsOfflineModeActive)
            {
                return;
            }
            // Same pattern as AddSnappedPointsToPOIs, applied to route points.
            try
            {
                if (routePoints != null && routePoints.Any())
                {
                    ProgressInfoManager.Current.Open(window, 0, routePoints.Count, 0, Resources.Progress_ProcessingSnapToRoad, null, nameof(AddSnappedPointsToRoutePoints));

                    foreach (var point in routePoints)
                    {
                        ProgressInfoManager.Current.IncrementProgress(nameof(AddSnappedPointsToRoutePoints));
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                        {
                            return;
                        }

                        try
                        {
                            point.SnappedPoint = await SnapPointToRoadAsync(point.Location);
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine("SnapToRoad failed: RoutePoint:" + point.Name + " Error:" + ex.Message, "Warning");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"WayPointResolver.AddSnappedPointsToRoutePoints failed: {ex}", "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(AddSnappedPointsToRoutePoints));
            }
        }

        /// <summary>
        /// Snap a single location to the nearest roads using Google Maps API or Azure Maps API based on the application settings.
        /// </summary>
        public static async Task<SnappedPoint> SnapPointToRoadAsync(Microsoft.Maps.MapControl.WPF.Location location)
        {
            if (IsOfflineModeActive)
            {
                return null;
            }

            // Snap the location to the nearest roads
            var result = await SnapPointsToRoadsAsync(new List<Microsoft.Maps.MapControl.WPF.Location> { location });
            // The one-element list gives the snapped point, or null if the snap returned null or
            // nothing.
            return result?.FirstOrDefault();
        }

        /// <summary>
        /// Tries to find the name of the road at the given location by snapping it to the nearest roads.
        /// </summary>
        public static async Task<string> TryFindRoadName(Microsoft.Maps.MapControl.WPF.Location location)
        {
            if (IsOfflineModeActive)
            {
                return null;
            }
            // Snapping runs only when Google Maps is disabled. With it enabled, this returns
            // string.Empty without a request. Offline gives null and a failed snap gives
            // string.Empty.
            if (!Settings.Default.IsGoogleMapsEnabled)
            {
                // Versuche, den Standort an die nächstgelegenen Straßen zu binden und den Straßennamen zu ermitteln
                var snappedPoint = await SnapPointsToRoadsAsync(new List<Microsoft.Maps.MapControl.WPF.Location> { location });
                // Wenn die Anpassung erfolgreich war, gibt es mindestens ein SnappedPoint, aus der wir den Straßennamen extrahieren können
                if (snappedPoint != null && snappedPoint.Any())
                {
                    return snappedPoint.First().Name;
                }
            }
            // Wenn die Anpassung nicht erfolgreich war oder keine Straße gefunden wurde, geben wir einen leeren String zurück
            return string.Empty;
        }

        /// <summary>
        /// Dynamically selects the snapping method based on app settings (Google Maps API).
        /// </summary>
        public static async Task<List<SnappedPoint>> SnapPointsToRoadsAsync(List<Microsoft.Maps.MapControl.WPF.Location> locations)
        {
            // Uses Azure with the selected routing profile from MainViewModel.Current when
            // enabled, otherwise Google. This method has no offline check; the callers in this
            // class test the switch before calling it.
            if (Settings.Default.IsAzureMapsEnabled)
            {
                return await SnapToRoadHelperAzureMaps.SnapLocationsToRoadsCoreAsync(locations, MainViewModel.Current.RoutingOptionsViewModel.SelectedRoutingProfile);
            }

            return await SnapToRoadHelperGoogleMaps.SnapPointsToRoadsGoogleMapsAsync(locations);
        }

        /// <summary>
        /// Dynamically selects the snapping method based on app settings (Google Maps API).
        /// </summary>
        public static async Task<List<SnappedPoint>> SnapPointsToRoadsAsync(List<GpxPoint> points)
        {
            // Same choice for GPX points, converted to map locations first.
            if (Settings.Default.IsAzureMapsEnabled)
            {
                return await SnapToRoadHelperAzureMaps.SnapLocationsToRoadsCoreAsync(points.Select(p => p.GetLocation()).ToList(), MainViewModel.Current.RoutingOptionsViewModel.SelectedRoutingProfile);
            }

            return await SnapToRoadHelperGoogleMaps.SnapPointsToRoadsGoogleMapsAsync(points.Select(p => p.GetLocation()).ToList());
        }

        public async Task<string> GetCountryAsync(double latitude, double longitude)
        {
            if (IsOfflineModeActive)
            {
                return null;
            }
            try
            {
                Location mapResult = await TryFindLocationCoreAsync(latitude, longitude).ConfigureAwait(false);
                // After ?., Address is read with a plain dot. A result without an Address throws,
                // and the catch returns null.
                return mapResult?.Address.CountryRegion;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"WayPointResolver.GetCountry failed: {ex}");
            }
            return null;
        }

        public async Task<PoiViewModel> TryFindPOILocationAsync(double latitude, double longitude)
        {
            try
            {
                var location = new Microsoft.Maps.MapControl.WPF.Location
                {
                    Latitude = latitude,
                    Longitude = longitude
                };

                // Delegates to POIHelper.TryFindPOIAsync with the current main view model. There
                // is no offline check here.
                var poi = await POIHelper.TryFindPOIAsync(MainViewModel.Current, location);
                return poi;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"WayPointResolver.TryFindPOILocation failed: {ex}");
            }
            return null;
        }
        #endregion
    }
}
