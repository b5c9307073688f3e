/*
 * Wraps the client's calls to the cloud service: a cached reachability check, uploads and
 * downloads of tracks and routes, search, deletion, privacy and metadata updates, the handling of
 * their failures, and a local page for sharing a route with Scenic. Most operations take the same
 * path: read the license key from LicenseManager, or a free cloud license for searches and
 * downloads in the free edition. They then build a GpxItemRequest with an Action and the key
 * passed through GetSHA1, and post it through PostGpxItemRequestAsync to api/GpxItem/ under
 * MainViewModel.CloudBaseUrl. Uploads first obtain an ItemId and SasUri, push the file content
 * through AzureStorageHelper, and only then post the metadata under that ItemId. Failures are
 * logged with Trace and rethrown as CloudAccessException, which HandleException turns into a
 * message box. Shared state is limited to the lazily created singleton, a lazily created
 * HttpClient and the ping cache guarded by pingGate.
 */
using DorsaTia.Core.Gpx;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.DataModel;
using DorsaTia.Exceptions;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Routing;
using DorsaTia.ViewModels;
using DorsaTia.Views;

namespace DorsaTia.Managers
{
    /// <summary>
    /// Access to the cloud services
    /// </summary>
    public class CloudManager
    {
        /// <summary>
        /// Backing field for Current; stays null until the first read of Current creates the single
        /// instance.
        /// </summary>
        private static CloudManager current = null;
        /// <summary>
        /// Backing field for the HttpClient property, created on first read and then kept for the
        /// life of the process; PingCore is the method here that uses it.
        /// </summary>
        private static HttpClient httpClient = null;

        /// <summary>
        /// Last answer from PingCore; null means no cached answer, either because no ping ran yet
        /// or because InvalidatePing cleared it.
        /// </summary>
        private static bool? lastPingResult = null;
        /// <summary>
        /// UTC time when lastPingResult was stored; DateTime.MinValue makes the cached answer look
        /// infinitely old, so the age test in Ping fails even before lastPingResult is checked.
        /// </summary>
        private static DateTime lastPingUtc = DateTime.MinValue;
        /// <summary>
        /// How long a ping answer is reused: a result stored at 12:00:00 UTC is returned by calls
        /// up to 12:00:19.999, and a call at 12:00:20 goes back to the network.
        /// </summary>
        private static readonly TimeSpan PingCacheDuration = TimeSpan.FromSeconds(20);
        /// <summary>
        /// Lock object that keeps lastPingResult and lastPingUtc consistent with each other; every
        /// read or write of the pair happens inside lock on this object.
        /// </summary>
        private static readonly object pingGate = new object();

        /// <summary>
        /// Lazily created singleton; the constructor is private, so this property is the only way
        /// code outside the class reaches the instance methods.
        /// </summary>
        public static CloudManager Current
        {
            get
            {
                // The null check and assignment are not locked, so the instance is created on the
                // first read and returned unchanged on every later read once the field is set.
                if (current == null)
                    current = new CloudManager();

                return current;
            }
        }

        /// <summary>
        /// private constructor
        /// </summary>
        private CloudManager()
        { }

        // Shared HttpClient, created on first use
        public static HttpClient HttpClient
        {
            get
            {
                // Created on first use and reused afterwards; PingCore goes through this property,
                // while PostGpxItemRequestAsync constructs its own client per request.
                if (httpClient == null)
                {
                    httpClient = new HttpClient();
                }
                return httpClient;
            }
        }

        /// <summary>
        /// Clears the ping cache so that the next Ping call contacts the service instead of
        /// returning an answer up to 20 seconds old.
        /// </summary>
        internal void InvalidatePing()
        {
            lock (pingGate)
            {
                // Both fields are reset together under the lock, so Ping never sees a result
                // paired with a stale timestamp.
                lastPingResult = null;
                lastPingUtc    = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Ping cloud services
        /// </summary>
        /// <returns></returns>
        internal async Task<bool> Ping(bool showDebugOutput = true)
        {
            // The cache check runs under the lock, but the lock is released before the network
            // call because an await cannot occur inside a lock block.
            lock (pingGate)
            {
                // Both a cached true and a cached false are returned; a failed ping therefore
                // keeps reporting unreachable for up to 20 seconds unless InvalidatePing is
                // called.
                if (lastPingResult.HasValue && (DateTime.UtcNow - lastPingUtc) < PingCacheDuration)
                    return lastPingResult.Value;
            }

            // Runs outside the lock, so two callers that both miss the cache each send a request,
            // and whichever finishes last writes the cache.
            var result = await PingCore(showDebugOutput).ConfigureAwait(false);

            // Stores the fresh answer and its time together, restarting the 20-second window.
            lock (pingGate)
            {
                lastPingResult = result;
                lastPingUtc    = DateTime.UtcNow;
            }

            return result;
        }

        /// <summary>
        /// Performs the actual reachability test: a GET on api/Ping/ that counts as success only
        /// for a 2xx status with a body that is exactly the JSON string "Pong" including its
        /// quotes; showDebugOutput is accepted but not read here.
        /// </summary>
        private async Task<bool> PingCore(bool showDebugOutput)
        {
            try
            {
                // MainViewModel.CloudBaseUrl is used as a prefix with no separator added, so it
                // has to end with a slash for this path to resolve correctly.
                string uri = MainViewModel.CloudBaseUrl + "api/Ping/";

                // A five-second token bounds the request; when it fires, GetAsync throws an
                // OperationCanceledException, which the general catch below turns into false.
                using (var cancellation = new CancellationTokenSource(TimeSpan.FromSeconds(5)))
                {
                    // Uses the shared HttpClient from the property rather than a per-call client.
                    HttpResponseMessage response = await CloudManager.HttpClient.GetAsync(uri, cancellation.Token).ConfigureAwait(false);
                    // Any non-success status code counts as unreachable without reading the body.
                    if (!response.IsSuccessStatusCode)
                        return false;

                    string stringResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // The comparison is ordinal and exact, so a body with surrounding whitespace,
                    // different casing or no quotes yields false.
                    return stringResult == "\"Pong\""; // return true if expected string response is here
                }
            }
            catch (TimeoutException)
            {
            }
            catch (Exception)
            {
            }

            // Reached only from the catch blocks, so every exception, including timeouts and DNS
            // or socket failures, makes the ping report false instead of throwing.
            return false;
        }

        /// <summary>
        /// Async upload track to cloud services
        /// </summary>
        internal async Task UploadTrackAsync(TrackViewModel track, string comment, bool isPrivate)
        {
            // Public entry for uploading a track view model; the core method already wraps its
            // errors in CloudAccessException, and this catch wraps that again, so callers receive
            // a new CloudAccessException that carries only the message text.
            try
            {
                await UploadTrackCoreAsync(track, comment, isPrivate);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("CloudManager.UploadTrack failed: {0}", ex), "Error");
                // Rethrowing lets HandleException decide how to present the failure; the original
                // exception object is kept only in the trace output.
                throw new CloudAccessException(ex.Message);
            }
        }

        /// <summary>
        /// Uploads a database track by rereading its stored GPX attachment, copying the database's
        /// statistics onto the parsed track, and sending it as a private upload with no comment.
        /// </summary>
        internal async Task UploadTrackAsync(DorsaTia.DataModel.Track track)
        {
            try
            {
                // A null track, a missing or unresolvable attachment file, or a file with zero
                // tracks ends the method quietly, with no upload and no exception.
                if (track != null)
                {
                    // DatabaseFileHelper maps the Attachment value to a local path; an empty
                    // result or a path that does not exist skips the upload.
                    string filename = DatabaseFileHelper.ResolveTrackFile(track.Attachment);
                    if (!string.IsNullOrEmpty(filename) && File.Exists(filename))
                    {
                        // Parses the attachment into track view models; the result has to offer
                        // Any, Count and First, which the following checks rely on.
                        var tracksFound = await GpxHelper.ReadTracksFromGpxFileAsync(filename);
                        if (tracksFound.Any())
                        {
                            // Only a file with exactly one track is uploaded; a file holding two
                            // or more tracks is skipped without an error, because there would be
                            // no single track to attach the database statistics to.
                            if ((tracksFound.Count == 1))
                            {
                                // The parsed track becomes the upload object; the following
                                // assignments overwrite its computed values with those stored in
                                // the database record.
                                var gpxFilename = tracksFound.First();
                                if (gpxFilename != null)
                                {
                                    // Update attributes
                                    gpxFilename.Distance = track.Distance;
                                    gpxFilename.Duration = track.Duration;
                                    // A missing difficulty becomes DifficultyEnum.Unknown rather than
                                    // a null cast.
                                    gpxFilename.Difficulty = (track.Difficulty == null)
                                        ? DifficultyEnum.Unknown
                                        : (DifficultyEnum)track.Difficulty;

                                    // Elevation, speed and distance values come from the database
                                    // record, so the uploaded metadata matches what the user sees
                                    // locally rather than what recalculating from the file would
                                    // give.
                                    gpxFilename.ElevationDeltaDown = track.ElevationDeltaDown;
                                    gpxFilename.ElevationDeltaUp = track.ElevationDeltaUp;
                                    gpxFilename.ElevationDeltaTotal = track.ElevationDeltaTotal;
                                    gpxFilename.AverageSpeed = track.AverageSpeed;
                                    gpxFilename.TopSpeed = track.TopSpeed;

                                    gpxFilename.MaxElevation = track.ElevationMax;
                                    gpxFilename.ElevationDeltaUp = track.ElevationDeltaUp;
                                    gpxFilename.ElevationDeltaDown = track.ElevationDeltaDown;
                                    gpxFilename.ElevationDeltaTotal = track.ElevationDeltaTotal;

                                    // HashTags are copied as well, since UploadTrackCoreAsync
                                    // sends them both as request tags and as metadata keywords.
                                    gpxFilename.HashTags = track.HashTags;
                                    gpxFilename.AverageSpeed = track.AverageSpeed;

                                    // and upload to cloud!
                                    await UploadTrackCoreAsync(gpxFilename, null, true);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("CloudManager.UploadTrack failed: {0}", ex), "Error");
                throw new CloudAccessException(ex.Message);
            }
        }

        /// <summary>
        /// Uploads a route using content already written to filename, reporting the outcome as a
        /// bool instead of throwing, so a caller exporting to a device can continue when the cloud
        /// step fails.
        /// </summary>
        internal async Task<bool> UploadRouteFromFileAsync(RouteViewModel route, string filename, string targetDevice, ExportRouteSettings settings)
        {
            try
            {
                // Passes targetDevice and the export settings through, which lets
                // UploadRouteCoreAsync prefix the name and fill ExportFormat; the upload is always
                // private and uses no explicit comment, so settings.DisplayName becomes the
                // comment when settings is given.
                await UploadRouteCoreAsync(route, null, true, filename, targetDevice, settings);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("CloudManager.UploadRouteFromFileAsync failed: {0}", ex), "Error");
                // The exception is logged and swallowed here; only the false return value tells
                // the caller the upload failed.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Async upload route to cloud services
        /// </summary>
        internal async Task UploadRouteAsync(RouteViewModel route, string comment, bool isPrivate)
        {
            // Route counterpart of UploadTrackAsync(TrackViewModel, ...): failures from the core
            // are logged and rethrown as a new CloudAccessException carrying the message.
            try
            {
                await UploadRouteCoreAsync(route, comment, isPrivate);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("CloudManager.UploadRouteAsync failed: {0}", ex), "Error");
                throw new CloudAccessException(ex.Message);
            }
        }

        /// <summary>
        /// Uploads every route found in a database route's GPX attachment; unlike the track
        /// version, files containing several routes are accepted.
        /// </summary>
        internal async Task UploadRouteAsync(DorsaTia.DataModel.Route route)
        {
            try
            {
                if (route != null)
                {
                    // As with tracks, a null route, an empty resolved path or a missing file ends
                    // the method without uploading or throwing.
                    string filename = DatabaseFileHelper.ResolveRouteFile(route.Attachment);
                    if (!string.IsNullOrEmpty(filename) && File.Exists(filename))
                    {
                        // Parses the attachment into route view models that UploadRouteCoreAsync
                        // can send.
                        var routesFound = await GpxHelper.ReadRoutesFromGpxFileAsync(filename);
                        if (routesFound.Any())
                        {
                            // Routes are uploaded one after another and each becomes its own cloud
                            // item; a failure stops the loop, and routes already uploaded remain
                            // on the service.
                            foreach (var gpxFilename in routesFound)
                            {
                                // Each route goes up as private with no comment and default target
                                // device.
                                await UploadRouteCoreAsync(gpxFilename, null, true);
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("CloudManager.UploadRouteAsync failed: {0}", ex), "Error");
                throw new CloudAccessException(ex.Message);
            }
        }

        /// <summary>
        /// Asks the service to reserve a track item and returns the first TrackInfo, whose ItemId
        /// and SasUri the upload methods use for the storage upload and the follow-up metadata
        /// post.
        /// </summary>
        private async Task<TrackInfo> GetUploadUriTrackAsync(string licenseKey)
        {
            try
            {
                Uri uri = new Uri(MainViewModel.CloudBaseUrl + "api/GpxItem/");
                // Only the action and the key are sent; no track data is involved in this first
                // step.
                GpxItemRequest request = new GpxItemRequest { Action = GpxItemRequest.ActionEnum.GetSasUriTrack, Key = licenseKey.GetSHA1() };
                GpxItemResponse response = await PostGpxItemRequestAsync(uri, request);
                // A response flagged with an error is converted into an exception so it ends up in
                // the catch below; a null response would instead fail on the HasError access and
                // land in the same catch.
                if (response.HasError)
                    throw new Exception(response.Error);

                // Returns null when the service sends no TrackInfos or an empty list; callers
                // treat a null result or an empty ItemId or SasUri as failure.
                return response.TrackInfos?.FirstOrDefault();

            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("CloudManager.GetUploadUriTrackAsync failed: {0}", ex.Message), "Error");
                throw new CloudAccessException(ex.Message);
            }
        }

        /// <summary>
        /// Same reservation step as GetUploadUriTrackAsync but for a route item, returning the
        /// first RouteInfo.
        /// </summary>
        private async Task<RouteInfo> GetUploadUriRouteAsync(string licenseKey)
        {
            try
            {
                Uri uri = new Uri(MainViewModel.CloudBaseUrl + "api/GpxItem/");
                GpxItemRequest request = new GpxItemRequest { Action = GpxItemRequest.ActionEnum.GetSasUriRoute, Key = licenseKey.GetSHA1() };
                GpxItemResponse response = await PostGpxItemRequestAsync(uri, request);
                if (response.HasError)
                    throw new Exception(response.Error);

                // Null when RouteInfos is null or empty, which UploadRouteCoreAsync reports as a
                // failed reservation.
                return response.RouteInfos?.FirstOrDefault();

            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("CloudManager.GetUploadUriRouteAsync failed: {0}", ex.Message), "Error");
                throw new CloudAccessException(ex.Message);
            }
        }

        /// <summary>
        /// Reserves a route item through the Scenic-specific action; unlike the other two
        /// reservation methods this one is internal, so code outside the class can also request it.
        /// </summary>
        internal async Task<RouteInfo> GetUploadUriRouteScenicAsync(string licenseKey)
        {
            try
            {
                Uri uri = new Uri(MainViewModel.CloudBaseUrl + "api/GpxItem/");
                GpxItemRequest request = new GpxItemRequest { Action = GpxItemRequest.ActionEnum.GetSasUriScenicRoute, Key = licenseKey.GetSHA1() };
                GpxItemResponse response = await PostGpxItemRequestAsync(uri, request);
                if (response.HasError)
                    throw new Exception(response.Error);

                return response.RouteInfos?.FirstOrDefault();

            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("CloudManager.GetUploadUriRouteScenicAsync failed: {0}", ex.Message), "Error");
                throw new CloudAccessException(ex.Message);
            }
        }

        /// <summary>
        /// Uploads a route in three ordered steps: reserve an item, store the route content at the
        /// returned SasUri, then post the metadata with the reserved ItemId; the metadata post
        /// would refer to nothing if the storage upload had not succeeded first.
        /// </summary>
        private async Task UploadRouteCoreAsync(RouteViewModel route, string comment, bool isPrivate, string filename = null, string targetDevice = null, ExportRouteSettings settings = null)
        {
            try
            {
                // A missing target device defaults to the literal value "TD-Native";
                // UploadRouteFromFileAsync is the caller here that passes a real value.
                if (targetDevice == null)
                    targetDevice = "TD-Native";

                // Uploads require a full license; there is no free-edition fallback as in the
                // search and download methods.
                string licenseKey = LicenseManager.Current.GetLicenseKey();
                if (string.IsNullOrEmpty(licenseKey))
                    throw new InvalidOperationException("Invalid license");

                // The reservation is needed before anything is stored, since the SasUri returned
                // here is the only upload target the method uses.
                var info = await GetUploadUriRouteAsync(licenseKey);
                // Both ItemId and SasUri must be non-empty; either missing ends the upload before
                // any data is sent.
                if (info == null || string.IsNullOrEmpty(info.ItemId) || string.IsNullOrEmpty(info.SasUri))
                    throw new InvalidOperationException("GetUploadUriRouteAsync failed");

                // When filename is given, AzureStorageHelper receives it along with the route, as
                // used by UploadRouteFromFileAsync; a false result stops the method before the
                // metadata post, and nothing stored so far is removed by this method.
                var success = await AzureStorageHelper.UploadRouteAsync(route, info.SasUri, filename);
                if (!success)
                    throw new InvalidOperationException("UploadRouteAsync failed");

                // API entry point
                string url = MainViewModel.CloudBaseUrl + "api/GpxItem/";
                var uri = new System.Uri(url);

                // Get country
                WayPointResolver resolver = new WayPointResolver();
                // Resolves a country name from the route's start point; route.StartPoint must be
                // non-null here or the upload fails with a NullReferenceException wrapped as
                // CloudAccessException.
                string countryName = await resolver.GetCountryAsync(route.StartPoint.Latitude, route.StartPoint.Longitude);

                // Updatemethod
                GpxItemRequest request = new GpxItemRequest
                {
                    Action = GpxItemRequest.ActionEnum.UploadRoute,
                    Key = licenseKey.GetSHA1(),
                    ItemId = info.ItemId,
                    
                    Name = (settings != null) ? settings.ExportFilenamePrefix + route.Name : route.Name,
                    Description = route.Description,
                    Comment = comment ?? settings?.DisplayName,
                    HashTags = route.HashTags,
                    Country = countryName,
                    Latitude = route.StartPoint.Latitude,
                    Longitude = route.StartPoint.Longitude,
                    IsRoundtrip = route.IsRoundtrip,
                    IsMountainous = route.IsMountainous,
                    Distance = route.Distance,
                    TargetDevice = targetDevice,
                    ExportFormat = (settings == null) ? null : DorsaTia.Models.ExportRouteFormats.GetDisplayText(settings.ExportRouteFormat),
                                        
                    ItemInfo = new GpxItemInfo
                    {
                        // Route type
                        Type = GpxItemType.Route,

                        // Create metadata for this route
                        Metadata = new GpxMetadata()
                        {
                            Author = new GpxPerson
                            {
                                Name = Settings.Default.UserName
                            },
                            Time = DateTime.Now,
                            Keywords = route.HashTags,
                            Bounds = route.GetBounds()
                        }
                    },
                    IsPrivate = isPrivate,
                    ISOCode = UiCulture.CurrentCulture.ISOCode        // e.g. NL-nl
                };

                // Route Metrics. 
                if (route.HasRouteMetrics == false)
                    await RouteHelper.CalculateRouteMetricsAsync(route, calculateElevation: true);

                // Metrics are computed on demand just above, with elevation; if the calculation
                // still leaves HasRouteMetrics not true, the request is posted without the metric
                // fields below.
                if (route.HasRouteMetrics == true)
                {
                    // Save routemetrics to cloud
                    var metrics = route.RouteMetrics;
                    // Mountainousness is total elevation change divided by route distance, rounded
                    // to the nearest whole number with Math.Round's default banker's rounding; for
                    // example 1500 over 100 gives 15, and 250 over 100 gives 2.5, which rounds to
                    // 2; it stays null without an elevation total.
                    double? mountainousness = metrics.ElevationDeltaTotal.HasValue
                    ? Math.Round(metrics.ElevationDeltaTotal.Value / route.Distance)
                    : (double?)null;

                    // Duration is sent in hours, so 1 hour 30 minutes becomes 1.5; a route without
                    // a duration sends 0 rather than null.
                    double? duration = (route.Duration.HasValue) ? route.Duration.Value.TotalHours : 0;

                    // These two were already set in the initializer; setting them again keeps them
                    // in line with the route after the metrics calculation above.
                    request.IsRoundtrip = route.IsRoundtrip;
                    request.IsMountainous = route.IsMountainous;
                    request.Mountainousness = mountainousness;
                    request.Duration = duration;
                    // Difficulty is sent as its integer enum value, or 0 when the metrics have
                    // none.
                    request.Difficulty = metrics.Difficulty.HasValue ? (int)metrics.Difficulty.Value : 0;

                    // The distance from the metrics replaces route.Distance, which was set in the
                    // initializer, so the cloud receives the metrics' figure whenever metrics
                    // exist.
                    request.Distance = metrics.Distance;
                    request.AverageSpeed = metrics.AverageSpeed;
                    request.TopSpeed = metrics.TopSpeed;
                    request.CurvesTotal = metrics.CurvesTotal;
                    request.Curviness = metrics.Curviness;
                    request.MaxElevation = metrics.MaxElevation;
                    request.ElevationDeltaUp = metrics.ElevationDeltaUp;
                    request.ElevationDeltaDown = metrics.ElevationDeltaDown;
                    request.ElevationDeltaTotal = metrics.ElevationDeltaTotal;
                }

                // Posts the metadata under the reserved ItemId, completing the upload.
                GpxItemResponse response = await PostGpxItemRequestAsync(uri, request);
                // Only an explicit error response fails the upload here; a null response is
                // accepted without error, unlike the track upload methods, which treat null as a
                // failure.
                if (response != null && response.HasError)
                {
                    throw new InvalidOperationException("PostGpxItemRequestAsync failed: " + response?.Error);
                }
            }
            catch (Exception ex)
            {
                // Logs the message only, without the stack trace, before rethrowing as
                // CloudAccessException.
                Trace.WriteLine("CloudManager.GetUploadUriRouteAsync failed: " + ex.Message, "Error");
                throw new CloudAccessException(ex.Message);
            }
        }

        /// <summary>
        /// Uploads a route for use with Scenic and returns the reserved RouteInfo, whose SasUri is
        /// what ShareWithScenic writes into its page; the request carries only name, format and
        /// metadata, without the statistics the regular route upload sends.
        /// </summary>
        internal async Task<RouteInfo> UploadToScenicAsync(RouteViewModel route, string filename = null, ExportRouteSettings settings = null)
        {
            try
            {
                string licenseKey = LicenseManager.Current.GetLicenseKey();
                if (string.IsNullOrEmpty(licenseKey))
                    throw new InvalidOperationException("Invalid license");

                // Uses the Scenic reservation action, so the item is created separately from the
                // user's regular routes.
                var info = await GetUploadUriRouteScenicAsync(licenseKey);
                if (info == null || string.IsNullOrEmpty(info.ItemId) || string.IsNullOrEmpty(info.SasUri))
                    throw new InvalidOperationException("GetUploadUriRouteScenicAsync failed");

                // Stores the route content at the reserved SasUri the same way
                // UploadRouteCoreAsync does, using filename when given.
                var success = await AzureStorageHelper.UploadRouteAsync(route, info.SasUri, filename);
                if (!success)
                    throw new InvalidOperationException("UploadRouteAsync failed");

                // API entry point
                Uri uri = new Uri(MainViewModel.CloudBaseUrl + "api/GpxItem/");

                // Updatemethod
                GpxItemRequest request = new GpxItemRequest
                {
                    Action = GpxItemRequest.ActionEnum.UploadRouteToScenic,
                    Key = licenseKey.GetSHA1(),
                    ItemId = info.ItemId,
                    Name = (settings != null) ? settings.ExportFilenamePrefix + route.Name : route.Name,
                    ExportFormat = (settings == null) ? null : DorsaTia.Models.ExportRouteFormats.GetDisplayText(settings.ExportRouteFormat),

                    // Insert route metadata
                    ItemInfo = new GpxItemInfo
                    {
                        // Route type
                        Type = GpxItemType.Route,

                        // Create metadata for this route
                        Metadata = new GpxMetadata()
                        {
                            Author = new GpxPerson
                            {
                                Name = Settings.Default.UserName
                            },
                            Time = DateTime.Now,
                            Keywords = route.HashTags,
                            Bounds = route.GetBounds()
                        }
                    }
                };

                // Post
                GpxItemResponse response = await PostGpxItemRequestAsync(uri, request);
                if (response != null && response.HasError)
                {
                    throw new InvalidOperationException("PostGpxItemRequestAsync failed: " + response?.Error);
                }

                // The reservation info is returned only after the metadata post has succeeded, so
                // a caller receiving it can rely on both the storage upload and the post having
                // completed.
                return info;
            }
            catch (Exception ex)
            {
                // Logs the message and rethrows as CloudAccessException; on failure no RouteInfo
                // is returned.
                Trace.WriteLine("CloudManager.UploadToScenic failed: " + ex.Message, "Error");
                throw new CloudAccessException(ex.Message);
            }
        }

        /// <summary>
        /// For multi-segment tracks a archive file will be uploaded containing several track segments
        /// </summary>
        /// <param name="track"></param>
        /// <param name="filenameTrackSegments"></param>
        /// <returns></returns>
        public async Task UploadMultiSegmentTrackFromFileCoreAsync(TrackViewModel track, string filenameTrackSegments, bool isPrivate)
        {
            // Uploads a track whose segments were already packed into the file
            // filenameTrackSegments, sending that file as content and the track view model only as
            // the source of metadata; the comment is fixed to the multi-segment text resource.
            try
            {
                // Requires a full license, like the other upload paths.
                string licenseKey = LicenseManager.Current.GetLicenseKey();
                if (string.IsNullOrEmpty(licenseKey))
                    throw new InvalidOperationException("Invalid license");

                // Reserves a track item; the multi-segment file is stored under the same kind of
                // item as a single track.
                var info = await GetUploadUriTrackAsync(licenseKey);
                if (info == null || string.IsNullOrEmpty(info.ItemId) || string.IsNullOrEmpty(info.SasUri))
                    throw new InvalidOperationException("GetUploadUriTrackAsync failed");

                // The prepared file is uploaded unchanged through UploadGpxFileAsync instead of
                // being produced from the track, which is what distinguishes this path from
                // UploadTrackCoreAsync.
                var success = await AzureStorageHelper.UploadGpxFileAsync(filenameTrackSegments, info.SasUri);
                if (!success)
                    throw new InvalidOperationException("UploadGpxFileAsync failed");

                // API entry point
                string url = MainViewModel.CloudBaseUrl + "api/GpxItem/";
                var uri = new System.Uri(url);

                // Save track metrics first!
                GpxHelper.ExportTrackToCacheEx(track);

                // Get country
                WayPointResolver resolver = new WayPointResolver();
                // Country lookup uses the track's start point, which must be non-null.
                string countryName = await resolver.GetCountryAsync(track.StartPoint.Latitude, track.StartPoint.Longitude);

                // Calc mountainousness
                double? mountainousness = null;
                // Mountainousness is set only when both distance and total elevation change are
                // positive, so a zero or missing value leaves it null instead of dividing by zero;
                // for example 800 over 40 gives 20.
                if (track.Distance.HasValue)
                    if (track.Distance.Value > 0)
                        if (track.ElevationDeltaTotal.HasValue)
                            if (track.ElevationDeltaTotal.Value > 0)
                                mountainousness = Math.Round(track.ElevationDeltaTotal.Value / track.Distance.Value);

                // Hours as a decimal, e.g. 2 hours 15 minutes gives 2.25; no duration sends 0.
                double? duration = (track.Duration.HasValue) ? track.Duration.Value.TotalHours : 0;
                // Metrics are recalculated only when curve data is missing; mountainousness and
                // duration above were already taken from the values before this recalculation,
                // while curves, curviness and the other fields in the request are read afterwards.
                if (!track.CurvesTotal.HasValue || !track.Curviness.HasValue)
                    await track.CalculateMetrics();

                // Updatemethod
                GpxItemRequest request = new GpxItemRequest
                {
                    Action = GpxItemRequest.ActionEnum.UploadTrack,
                    Key = licenseKey.GetSHA1(),
                    ItemId = info.ItemId,
                    Name = track.Name,
                    Description = track.Description,
                    Comment = Resources.Text_MultiSegmentTrack,
                    HashTags = track.HashTags,
                    Country = countryName, 
                    Latitude = track.StartPoint.Latitude,
                    Longitude = track.StartPoint.Longitude,
                    IsRoundtrip = track.IsRoundtrip,
                    IsMountainous = track.IsMountainous,
                    Mountainousness = mountainousness,
                    Difficulty = (track.Difficulty == null) ? 0 : (int)track.Difficulty,
                    Distance = track.Distance,
                    Duration = duration,
                    AverageSpeed = track.AverageSpeed,
                    TopSpeed = track.TopSpeed,
                    CurvesTotal = track.CurvesTotal,
                    Curviness = track.Curviness,
                    MaxElevation = track.MaxElevation,
                    ElevationDeltaUp = track.ElevationDeltaUp,
                    ElevationDeltaDown = track.ElevationDeltaDown,
                    ElevationDeltaTotal = track.ElevationDeltaTotal,
                    TargetDevice = "Track",
                    ItemInfo = new GpxItemInfo
                    {
                        // Track has type
                        Type = GpxItemType.Track,

                        // Create metadata for this track
                        Metadata = new GpxMetadata()
                        {
                            Author = new GpxPerson
                            {
                                Name = Settings.Default.UserName
                            },
                            Time = DateTime.Now,
                            Keywords = track.HashTags,
                            Bounds = track.GetBounds()
                        }
                    },
                    IsPrivate = isPrivate,
                    ISOCode = UiCulture.CurrentCulture.ISOCode        // e.g. NL-nl
                };

                // Metadata
                GpxItemResponse response = await PostGpxItemRequestAsync(uri, request);
                // Unlike the route uploads, a null response also counts as a failure here.
                if (response == null || response.HasError)
                {
                    throw new InvalidOperationException("PostGpxItemRequestAsync failed: " + response?.Error);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("CloudManager.UploadMultiSegmentTrackFromFileCoreAsync failed: " + ex.Message, "Error");
                throw new CloudAccessException(ex.Message);
            }
        }

        /// <summary>
        /// Uploads a single track: reserve an item, store the track content through
        /// AzureStorageHelper.UploadTrackAsync, then post the metadata with the caller's comment
        /// and privacy flag; both UploadTrackAsync overloads end here.
        /// </summary>
        private async Task UploadTrackCoreAsync(TrackViewModel track, string comment, bool isPrivate)
        {
            try
            {
                string licenseKey = LicenseManager.Current.GetLicenseKey();
                if (string.IsNullOrEmpty(licenseKey))
                    throw new InvalidOperationException("Invalid license");

                var info = await GetUploadUriTrackAsync(licenseKey);
                if (info == null || string.IsNullOrEmpty(info.ItemId) || string.IsNullOrEmpty(info.SasUri))
                    throw new InvalidOperationException("GetUploadUriTrackAsync failed");

                // The track content goes to the reserved SasUri; a false result stops the method
                // before any metadata is posted.
                var success = await AzureStorageHelper.UploadTrackAsync(track, info.SasUri);
                if (!success)
                    throw new InvalidOperationException("UploadTrackAsync failed");

                // API entry point
                string url = MainViewModel.CloudBaseUrl + "api/GpxItem/";
                var uri = new System.Uri(url);

                // Save track metrics first!
                GpxHelper.ExportTrackToCacheEx(track);

                // Get country
                WayPointResolver resolver = new WayPointResolver();
                // Country lookup needs track.StartPoint to be non-null, otherwise the exception is
                // wrapped as CloudAccessException.
                string countryName = await resolver.GetCountryAsync(track.StartPoint.Latitude, track.StartPoint.Longitude);

                // Calc mountainousness
                double? mountainousness = null;
                // Same guard as the multi-segment upload: both distance and elevation total must
                // be positive, otherwise mountainousness stays null; 1200 over 60 gives 20.
                if (track.Distance.HasValue)
                    if (track.Distance.Value > 0)
                        if (track.ElevationDeltaTotal.HasValue)
                            if (track.ElevationDeltaTotal.Value > 0)
                                mountainousness = Math.Round(track.ElevationDeltaTotal.Value / track.Distance.Value);

                // Sent in hours, or 0 when the track has no duration.
                double? duration = (track.Duration.HasValue) ? track.Duration.Value.TotalHours : 0;
                // Fills in curve data when it is missing; values read earlier for mountainousness
                // and duration are not recomputed after this call.
                if (!track.CurvesTotal.HasValue || !track.Curviness.HasValue)
                    await track.CalculateMetrics();

                // Updatemethod
                GpxItemRequest request = new GpxItemRequest
                {
                    Action = GpxItemRequest.ActionEnum.UploadTrack,
                    Key = licenseKey.GetSHA1(),
                    ItemId = info.ItemId,
                    Name = track.Name,
                    Description = track.Description,
                    Comment = comment,
                    HashTags = track.HashTags,
                    Country = countryName, 
                    Latitude = track.StartPoint.Latitude,
                    Longitude = track.StartPoint.Longitude,
                    IsRoundtrip = track.IsRoundtrip,
                    IsMountainous = track.IsMountainous,
                    Mountainousness = mountainousness,
                    Difficulty = (track.Difficulty == null) ? 0 : (int)track.Difficulty,
                    Distance = track.Distance,
                    Duration = duration,
                    AverageSpeed = track.AverageSpeed,
                    TopSpeed = track.TopSpeed,
                    CurvesTotal = track.CurvesTotal,
                    Curviness = track.Curviness,
                    MaxElevation = track.MaxElevation,
                    ElevationDeltaUp = track.ElevationDeltaUp,
                    ElevationDeltaDown = track.ElevationDeltaDown,
                    ElevationDeltaTotal = track.ElevationDeltaTotal,
                    TargetDevice = "Track",
                    ItemInfo = new GpxItemInfo
                    {
                        // Track has type
                        Type = GpxItemType.Track,

                        // Create metadata for this track
                        Metadata = new GpxMetadata()
                        {
                            Author = new GpxPerson
                            {
                                Name = Settings.Default.UserName
                            },
                            Time = DateTime.Now,
                            Keywords = track.HashTags,
                            Bounds = track.GetBounds()
                        }
                    },
                    IsPrivate = isPrivate,
                    ISOCode = UiCulture.CurrentCulture.ISOCode        // e.g. NL-nl
                };

                // Metadata
                GpxItemResponse response = await PostGpxItemRequestAsync(uri, request);
                // A null response or one flagged with an error fails the upload, and the message,
                // possibly empty, is carried into the exception.
                if (response == null || response.HasError)
                {
                    throw new InvalidOperationException("PostGpxItemRequestAsync failed: " + response?.Error);
                }
            }
            catch (Exception ex)
            {
                // Logs the message only and rethrows; the public wrapper then wraps this
                // CloudAccessException in another one.
                Trace.WriteLine("CloudManager.UploadTrackCoreAsync failed: " + ex.Message, "Error");
                throw new CloudAccessException(ex.Message);
            }
        }

        /// <summary>
        /// Async get search metadata from cloud
        /// </summary>
        /// <returns></returns>
        internal async Task<SearchMetaData> GetSearchMetaData()
        {
            try
            {
                // Search metadata is available without a full license: in the free edition the
                // free cloud license is sent as KeyFreeEdition, while licenseKey, possibly empty,
                // is still passed through GetSHA1 for Key.
                string licenseKey = LicenseManager.Current.GetLicenseKey();
                string freeKey = null;
                // Without a license key, only the free edition may continue, and only if it has a
                // free cloud license; any other case throws and becomes a CloudAccessException.
                if (string.IsNullOrEmpty(licenseKey))
                {
                    if (MainViewModel.IsFreeEdition)
                    {
                        freeKey = LicenseManager.Current.GetFreeCloudLicense();
                        if (string.IsNullOrEmpty(freeKey))
                            throw new InvalidOperationException("Invalid cloud license");
                    }
                    else
                        throw new InvalidOperationException("Invalid license");
                }

                // API entry point
                string url = MainViewModel.CloudBaseUrl + "api/GpxItem/";
                Uri uri = new Uri(url);

                // Updatemethod
                GpxItemRequest request = new GpxItemRequest
                {
                    Action = GpxItemRequest.ActionEnum.GetSearchMetaData,
                    Key = licenseKey.GetSHA1(),
                    KeyFreeEdition = freeKey
                };

                GpxItemResponse response = await PostGpxItemRequestAsync(uri, request);
                // An error response or a null response does not throw here; both fall through to
                // the null return after the try block.
                if (response != null)
                {
                    // Success
                    if (!response.HasError)
                       return response.SearchMetaData;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("CloudManager.RunSearchAsync failed: " + ex.Message, "Error");
                throw new CloudAccessException(ex.Message);
            }
            // Null signals that the service answered with an error or with nothing, as opposed to
            // the CloudAccessException thrown for local or transport failures.
            return null;
        }

        /// <summary>
        /// Async search cloud
        /// </summary>
        /// <returns></returns>
        internal async Task<GpxItemResponse> RunSearchAsync(SearchParameters searchParameters)
        {
            // Same license rules as GetSearchMetaData: a full license, or the free cloud license
            // in the free edition.
            try
            {
                string licenseKey = LicenseManager.Current.GetLicenseKey();
                string freeKey = null;
                if (string.IsNullOrEmpty(licenseKey))
                {
                    if (MainViewModel.IsFreeEdition)
                    {
                        freeKey = LicenseManager.Current.GetFreeCloudLicense();
                        if (string.IsNullOrEmpty(freeKey))
                            throw new InvalidOperationException("Invalid cloud license");
                    }
                    else
                        throw new InvalidOperationException("Invalid license");
                }

                // API entry point
                string url = MainViewModel.CloudBaseUrl + "api/GpxItem/";
                Uri uri = new Uri(url);

                // Updatemethod
                GpxItemRequest request = new GpxItemRequest
                {
                    Action = GpxItemRequest.ActionEnum.RunSearch,
                    SearchType = searchParameters.SearchType,
                    SearchParameters = searchParameters,
                    Key = licenseKey.GetSHA1(),
                    KeyFreeEdition = freeKey
                };

                // SearchType is copied out of the parameters in addition to sending the whole
                // SearchParameters object; the full response is returned so the caller reads the
                // result lists itself.
                GpxItemResponse response = await PostGpxItemRequestAsync(uri, request);
                if (response != null)
                {
                    // Success
                    if (!response.HasError)
                        return response;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("CloudManager.RunSearchAsync failed: " + ex.Message, "Error");
                throw new CloudAccessException(ex.Message);
            }
            // Null means the service reported an error or returned nothing; exceptions are
            // reserved for failures before or during the request.
            return null;
        }

        /// <summary>
        /// Execute a GpxItemRequest
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        private async Task<GpxItemResponse> PostGpxItemRequestAsync(Uri uri, GpxItemRequest request)
        {
            // Builds a new HttpClient for each request instead of using the shared one, so none of
            // these requests shares a client with PingCore.
            HttpClient client = new HttpClient();
            // The request is serialized with Newtonsoft.Json, so its attributes and settings
            // decide the field names in the JSON.
            string json = JsonConvert.SerializeObject(request);

            // Too large?
            if (string.IsNullOrEmpty(json))
                throw new InvalidDataException("Request is too large");

            // PostAsJsonAsync serializes its argument again, so the body is a JSON string literal
            // whose content is the serialized request rather than a JSON object; no timeout or
            // cancellation token is passed.
            HttpResponseMessage response = await client.PostAsJsonAsync(uri, json);
            // The status code is not consulted; whatever body comes back is handed to the
            // deserializer.
            using (var stream = await response.Content.ReadAsStreamAsync())
            {
                // Responses are read with DataContractJsonSerializer, so GpxItemResponse's
                // data-contract attributes decide the mapping, independent of the Newtonsoft
                // settings used for the request.
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(GpxItemResponse));
                // A body that is not valid for GpxItemResponse makes ReadObject throw, which each
                // caller's catch turns into CloudAccessException.
                return ser.ReadObject(stream) as GpxItemResponse;
            }
        }

        /// <summary>
        /// Async my tracks from cloud services
        /// </summary>
        internal async Task<GpxItemResponse> GetMyTracksAsync()
        {
            // Lists the current license's tracks; requires a full license, with no free-edition
            // fallback.
            try
            {
                string licenseKey = LicenseManager.Current.GetLicenseKey();
                if (string.IsNullOrEmpty(licenseKey))
                    throw new InvalidOperationException("Invalid license");

                // API entry point
                string url = MainViewModel.CloudBaseUrl + "api/GpxItem/";
                Uri uri = new Uri(url);

                // Updatemethod
                GpxItemRequest request = new GpxItemRequest
                {
                    Action = GpxItemRequest.ActionEnum.GetMyTracks,
                    Key = licenseKey.GetSHA1()
                };

                // The full response is returned on success so the caller can read its track list.
                GpxItemResponse response = await PostGpxItemRequestAsync(uri, request);
                if (response != null)
                {
                    // Success
                    if (!response.HasError)
                        return response;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("CloudManager.GetMyTracksAsync failed: " + ex.Message, "Error");
                throw new CloudAccessException(ex.Message);
            }
            // Null means the service reported an error or gave no response.
            return null;
        }

        /// <summary>
        /// Fetches one of the user's tracks by its cloud ItemId; same license requirement and
        /// null-on-error behavior as GetMyTracksAsync.
        /// </summary>
        internal async Task<GpxItemResponse> GetMyTrackByItemIdAsync(string itemId)
        {
            try
            {
                // A missing license throws and is reported as CloudAccessException instead of
                // returning null.
                string licenseKey = LicenseManager.Current.GetLicenseKey();
                if (string.IsNullOrEmpty(licenseKey))
                    throw new InvalidOperationException("Invalid license");

                // API entry point
                string url = MainViewModel.CloudBaseUrl + "api/GpxItem/";
                Uri uri = new Uri(url);

                // Updatemethod
                GpxItemRequest request = new GpxItemRequest
                {
                    Action = GpxItemRequest.ActionEnum.GetMyTrackByItemId,
                    Key = licenseKey.GetSHA1(),
                    ItemId = itemId
                };

                // The ItemId is passed as given; an unknown id shows up only as an error response,
                // and thus as a null return.
                GpxItemResponse response = await PostGpxItemRequestAsync(uri, request);
                if (response != null)
                {
                    // Success
                    if (!response.HasError)
                        return response;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("CloudManager.GetTrackByItemIdAsync failed: " + ex.Message, "Error");
                throw new CloudAccessException(ex.Message);
            }
            // Null covers both an error flag and a missing response.
            return null;
        }

        /// <summary>
        /// Async my routes from cloud services
        /// </summary>
        internal async Task<GpxItemResponse> GetMyRoutesAsync()
        {
            // Route counterpart of GetMyTracksAsync, listing the current license's routes.
            try
            {
                string licenseKey = LicenseManager.Current.GetLicenseKey();
                if (string.IsNullOrEmpty(licenseKey))
                    throw new InvalidOperationException("Invalid license");

                // API entry point
                string url = MainViewModel.CloudBaseUrl + "api/GpxItem/";
                Uri uri = new Uri(url);

                // Updatemethod
                GpxItemRequest request = new GpxItemRequest
                {
                    Action = GpxItemRequest.ActionEnum.GetMyRoutes,
                    Key = licenseKey.GetSHA1()
                };

                // On success the whole response is returned for the caller to read its route list.
                GpxItemResponse response = await PostGpxItemRequestAsync(uri, request);
                if (response != null)
                {
                    // Success
                    if (!response.HasError)
                        return response;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("CloudManager.GetMyRoutesAsync failed: " + ex.Message, "Error");
                throw new CloudAccessException(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Fetches one of the user's routes by ItemId, returning null when the service reports an
        /// error.
        /// </summary>
        internal async Task<GpxItemResponse> GetMyRouteByItemIdAsync(string itemId)
        {
            try
            {
                string licenseKey = LicenseManager.Current.GetLicenseKey();
                if (string.IsNullOrEmpty(licenseKey))
                    throw new InvalidOperationException("Invalid license");

                // API entry point
                string url = MainViewModel.CloudBaseUrl + "api/GpxItem/";
                Uri uri = new Uri(url);

                // Updatemethod
                GpxItemRequest request = new GpxItemRequest
                {
                    Action = GpxItemRequest.ActionEnum.GetMyRouteByItemId,
                    Key = licenseKey.GetSHA1(),
                    ItemId = itemId
                };

                // As with the track lookup, the ItemId is not checked locally; the service decides
                // whether it exists.
                GpxItemResponse response = await PostGpxItemRequestAsync(uri, request);
                if (response != null)
                {
                    // Success
                    if (!response.HasError)
                        return response;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("CloudManager.GetRouteByItemIdAsync failed: " + ex.Message, "Error");
                throw new CloudAccessException(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Async delete track from cloud
        /// </summary>
        internal async Task<bool> DeleteTrackAsync(OnlineTrackViewModel track)
        {
            // Deletes one cloud track identified by the view model's ItemId; true means the
            // service accepted the request, false that it answered with an error or nothing.
            try
            {
                string licenseKey = LicenseManager.Current.GetLicenseKey();
                if (string.IsNullOrEmpty(licenseKey))
                    throw new InvalidOperationException("Invalid license");

                // API entry point
                string url = MainViewModel.CloudBaseUrl + "api/GpxItem/";
                Uri uri = new Uri(url);

                // Updatemethod
                GpxItemRequest request = new GpxItemRequest
                {
                    Action = GpxItemRequest.ActionEnum.DeleteTrack,
                    ItemId = track.ItemId,
                    Key = licenseKey.GetSHA1()
                };

                // track must be non-null; a null track fails on ItemId and surfaces as
                // CloudAccessException rather than false.
                GpxItemResponse response = await PostGpxItemRequestAsync(uri, request);
                if (response != null)
                {
                    // Success
                    if (!response.HasError)
                        return true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("CloudManager.DeleteTrackAsync failed: " + ex.Message, "Error");
                throw new CloudAccessException(ex.Message);
            }
            // False is returned only for an error response or no response; local and transport
            // failures throw instead.
            return false;
        }

        /// <summary>
        /// Async delete route from cloud
        /// </summary>
        internal async Task<bool> DeleteRouteAsync(OnlineRouteViewModel route)
        {
            // Route counterpart of DeleteTrackAsync, with the same true, false or exception
            // outcomes.
            try
            {
                string licenseKey = LicenseManager.Current.GetLicenseKey();
                if (string.IsNullOrEmpty(licenseKey))
                    throw new InvalidOperationException("Invalid license");

                // API entry point
                string url = MainViewModel.CloudBaseUrl + "api/GpxItem/";
                Uri uri = new Uri(url);

                // Updatemethod
                GpxItemRequest request = new GpxItemRequest
                {
                    Action = GpxItemRequest.ActionEnum.DeleteRoute,
                    ItemId = route.ItemId,
                    Key = licenseKey.GetSHA1()
                };

                // The route is identified only by ItemId; no other route data is sent.
                GpxItemResponse response = await PostGpxItemRequestAsync(uri, request);
                if (response != null)
                {
                    // Success
                    if (!response.HasError)
                        return true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("CloudManager.DeleteRouteAsync failed: " + ex.Message, "Error");
                throw new CloudAccessException(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Async delete all tracks from cloud
        /// </summary>
        internal async Task<bool> DeleteAllTracksAsync()
        {
            // Removes all tracks of the current license in a single request; the request carries
            // no ItemId, only the action and key.
            try
            {
                string licenseKey = LicenseManager.Current.GetLicenseKey();
                if (string.IsNullOrEmpty(licenseKey))
                    throw new InvalidOperationException("Invalid license");

                // API entry point
                string url = MainViewModel.CloudBaseUrl + "api/GpxItem/";
                Uri uri = new Uri(url);

                // Updatemethod
                GpxItemRequest request = new GpxItemRequest
                {
                    Action = GpxItemRequest.ActionEnum.DeleteAllTracks,
                    Key = licenseKey.GetSHA1()
                };

                // True only when the service answered without an error flag.
                GpxItemResponse response = await PostGpxItemRequestAsync(uri, request);
                if (response != null)
                {
                    // Success
                    if (!response.HasError)
                        return true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("CloudManager.DeleteAllTracksAsync failed: " + ex.Message, "Error");
                throw new CloudAccessException(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Async delete all routes from cloud
        /// </summary>
        internal async Task<bool> DeleteAllRoutesAsync()
        {
            // Removes all routes of the current license in one request, with the same outcome
            // rules as DeleteAllTracksAsync.
            try
            {
                string licenseKey = LicenseManager.Current.GetLicenseKey();
                if (string.IsNullOrEmpty(licenseKey))
                    throw new InvalidOperationException("Invalid license");

                // API entry point
                string url = MainViewModel.CloudBaseUrl + "api/GpxItem/";
                Uri uri = new Uri(url);

                // Updatemethod
                GpxItemRequest request = new GpxItemRequest
                {
                    Action = GpxItemRequest.ActionEnum.DeleteAllRoutes,
                    Key = licenseKey.GetSHA1()
                };

                // A null response or an error flag falls through to the false return.
                GpxItemResponse response = await PostGpxItemRequestAsync(uri, request);
                if (response != null)
                {
                    // Success
                    if (!response.HasError)
                        return true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("CloudManager.DeleteAllRoutesAsync failed: " + ex.Message, "Error");
                throw new CloudAccessException(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Get the first of a selection of TrackInfo object(s) to download a gpx file from the cloud
        /// </summary>
        /// <returns></returns>
        internal async Task<TrackInfo> GetDownloadTrackInfo(OnlineTrackViewModel track)
        {
            // Requests download info for an online track; like search, this works with a free
            // cloud license in the free edition.
            try
            {
                string licenseKey = LicenseManager.Current.GetLicenseKey();

                string freeKey = null;
                // The license decision matches RunSearchAsync: a full license, otherwise the free
                // edition's free cloud license, otherwise an exception.
                if (string.IsNullOrEmpty(licenseKey))
                {
                    if (MainViewModel.IsFreeEdition)
                    {
                        freeKey = LicenseManager.Current.GetFreeCloudLicense();
                        if (string.IsNullOrEmpty(freeKey))
                            throw new InvalidOperationException("Invalid cloud license");
                    }
                    else
                        throw new InvalidOperationException("Invalid license");
                }

                // API entry point
                string url = MainViewModel.CloudBaseUrl + "api/GpxItem/";
                Uri uri = new Uri(url);

                // Updatemethod
                GpxItemRequest request = new GpxItemRequest
                {
                    Action = GpxItemRequest.ActionEnum.GetSasUriDownloadTrack,
                    ItemId = track.ItemId,
                    Key = licenseKey.GetSHA1(),
                    KeyFreeEdition = freeKey
                };

                // The returned TrackInfo carries the SasUri the caller uses to fetch the GPX file.
                GpxItemResponse response = await PostGpxItemRequestAsync(uri, request);
                // Only the first TrackInfo is used; TrackInfos is read without a null check, so a
                // success response without a list throws and is reported as CloudAccessException,
                // while an empty list gives null.
                if (response != null)
                {
                    // Success
                    if (!response.HasError)
                        return response.TrackInfos.FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("CloudManager.GetDownloadTrackInfo failed: " + ex.Message, "Error");
                throw new CloudAccessException(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Get the first of a selection of RouteInfo object(s) to download a gpx file from the cloud
        /// </summary>
        /// <returns></returns>
        internal async Task<RouteInfo> GetDownloadRouteInfo(OnlineRouteViewModel route)
        {
            // Route counterpart of GetDownloadTrackInfo, with the same license fallback for the
            // free edition.
            try
            {
                string licenseKey = LicenseManager.Current.GetLicenseKey();
                string freeKey = null;

                if (string.IsNullOrEmpty(licenseKey))
                {
                    if (MainViewModel.IsFreeEdition)
                    {
                        freeKey = LicenseManager.Current.GetFreeCloudLicense();
                        if (string.IsNullOrEmpty(freeKey))
                            throw new InvalidOperationException("Invalid cloud license");
                    }
                    else
                        throw new InvalidOperationException("Invalid license");
                }

                // API entry point
                string url = MainViewModel.CloudBaseUrl + "api/GpxItem/";
                Uri uri = new Uri(url);

                // Updatemethod
                GpxItemRequest request = new GpxItemRequest
                {
                    Action = GpxItemRequest.ActionEnum.GetSasUriDownloadRoute,
                    ItemId = route.ItemId,
                    Key = licenseKey.GetSHA1(),
                    KeyFreeEdition = freeKey
                };

                // On success the first RouteInfo is returned; a success response without a
                // RouteInfos list throws, and an empty list gives null.
                GpxItemResponse response = await PostGpxItemRequestAsync(uri, request);
                if (response != null)
                {
                    // Success
                    if (!response.HasError)
                        return response.RouteInfos.FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("CloudManager.GetDownloadRouteInfo failed: " + ex.Message, "Error");
                throw new CloudAccessException(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Update privacy state for all tracks
        /// A boolean is returned to indicate success or failure
        /// </summary>
        /// <returns></returns>
        internal async Task<bool> UpdateAllTracksPrivacy(bool isPrivate)
        {
            // Sets the privacy flag for all of the license's tracks in one request; no ItemId is
            // sent.
            try
            {
                string licenseKey = LicenseManager.Current.GetLicenseKey();
                if (string.IsNullOrEmpty(licenseKey))
                    throw new InvalidOperationException("Invalid license");

                // API entry point
                string url = MainViewModel.CloudBaseUrl + "api/GpxItem/";
                Uri uri = new Uri(url);

                // Updatemethod
                GpxItemRequest request = new GpxItemRequest
                {
                    Action = GpxItemRequest.ActionEnum.UpdateAllTracksPrivacy,
                    IsPrivate = isPrivate,
                    Key = licenseKey.GetSHA1()
                };

                // True only for a response without an error flag; false for an error response or
                // none.
                GpxItemResponse response = await PostGpxItemRequestAsync(uri, request);
                if (response != null)
                {
                    // Success
                    if (!response.HasError)
                        return true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("CloudManager.UpdateAllTracksPrivacy failed: " + ex.Message, "Error");
                throw new CloudAccessException(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Update privacy state for a single track
        /// A boolean is returned to indicate success or failure
        /// </summary>
        /// <returns></returns>
        internal async Task<bool> UpdateTrackPrivacy(OnlineTrackViewModel track, bool isPrivate)
        {
            // Sets the privacy flag of a single track identified by its ItemId; track must be
            // non-null.
            try
            {
                string licenseKey = LicenseManager.Current.GetLicenseKey();
                if (string.IsNullOrEmpty(licenseKey))
                    throw new InvalidOperationException("Invalid license");

                // API entry point
                string url = MainViewModel.CloudBaseUrl + "api/GpxItem/";
                Uri uri = new Uri(url);

                // Updatemethod
                GpxItemRequest request = new GpxItemRequest
                {
                    Action = GpxItemRequest.ActionEnum.UpdateTrackPrivacy,
                    ItemId = track.ItemId,
                    IsPrivate = isPrivate,
                    Key = licenseKey.GetSHA1()
                };

                // The outcome follows the same rule as the other update methods: true on success,
                // false on an error or missing response.
                GpxItemResponse response = await PostGpxItemRequestAsync(uri, request);
                if (response != null)
                {
                    // Success
                    if (!response.HasError)
                        return true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("CloudManager.UpdateTrackPrivacy failed: " + ex.Message, "Error");
                throw new CloudAccessException(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Update privacy state for all routes
        /// A boolean is returned to indicate success or failure
        /// </summary>
        /// <returns></returns>
        internal async Task<bool> UpdateAllRoutesPrivacy(bool isPrivate)
        {
            // Sets the privacy flag for all of the license's routes in one request.
            try
            {
                string licenseKey = LicenseManager.Current.GetLicenseKey();
                if (string.IsNullOrEmpty(licenseKey))
                    throw new InvalidOperationException("Invalid license");

                // API entry point
                string url = MainViewModel.CloudBaseUrl + "api/GpxItem/";
                Uri uri = new Uri(url);

                // Updatemethod
                GpxItemRequest request = new GpxItemRequest
                {
                    Action = GpxItemRequest.ActionEnum.UpdateAllRoutesPrivacy,
                    IsPrivate = isPrivate,
                    Key = licenseKey.GetSHA1()
                };

                GpxItemResponse response = await PostGpxItemRequestAsync(uri, request);
                if (response != null)
                {
                    // Success
                    if (!response.HasError)
                        return true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("CloudManager.UpdateAllRoutesPrivacy failed: " + ex.Message, "Error");
                throw new CloudAccessException(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Update privacy state for a single route
        /// A boolean is returned to indicate success or failure
        /// </summary>
        /// <returns></returns>
        internal async Task<bool> UpdateRoutePrivacy(OnlineRouteViewModel route, bool isPrivate)
        {
            // Sets the privacy flag of a single route identified by its ItemId.
            try
            {
                string licenseKey = LicenseManager.Current.GetLicenseKey();
                if (string.IsNullOrEmpty(licenseKey))
                    throw new InvalidOperationException("Invalid license");

                // API entry point
                string url = MainViewModel.CloudBaseUrl + "api/GpxItem/";
                Uri uri = new Uri(url);

                // Updatemethod
                GpxItemRequest request = new GpxItemRequest
                {
                    Action = GpxItemRequest.ActionEnum.UpdateRoutePrivacy,
                    ItemId = route.ItemId,
                    IsPrivate = isPrivate,
                    Key = licenseKey.GetSHA1()
                };

                GpxItemResponse response = await PostGpxItemRequestAsync(uri, request);
                if (response != null)
                {
                    // Success
                    if (!response.HasError)
                        return true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("CloudManager.UpdateRoutePrivacy failed: " + ex.Message, "Error");
                throw new CloudAccessException(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Update track name, description and hashtags
        /// </summary>
        /// <returns></returns>
        internal async Task<bool> UpdateTrackAsync(OnlineTrackViewModel track)
        {
            // Sends the track's current name, description and hashtags as they are; the service
            // replaces its stored values with them, so the view model must already hold the edited
            // values.
            try
            {
                string licenseKey = LicenseManager.Current.GetLicenseKey();
                if (string.IsNullOrEmpty(licenseKey))
                    throw new InvalidOperationException("Invalid license");

                // API entry point
                string url = MainViewModel.CloudBaseUrl + "api/GpxItem/";
                Uri uri = new Uri(url);

                // Updatemethod
                GpxItemRequest request = new GpxItemRequest
                {
                    Action = GpxItemRequest.ActionEnum.UpdateTrackNameDescriptionHashTags,
                    ItemId = track.ItemId,
                    Key = licenseKey.GetSHA1(),
                    Name = track.Name,
                    Description = track.Description,
                    HashTags = track.HashTags
                };

                // Returns true when the service accepts the update; nothing local is changed by
                // this method.
                GpxItemResponse response = await PostGpxItemRequestAsync(uri, request);
                if (response != null)
                {
                    // Success
                    if (!response.HasError)
                        return true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("CloudManager.UpdateTrackAsync failed: " + ex.Message, "Error");
                throw new CloudAccessException(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Update route name, description and hashtags
        /// </summary>
        /// <returns></returns>
        internal async Task<bool> UpdateRouteAsync(OnlineRouteViewModel route)
        {
            // Route counterpart of UpdateTrackAsync, sending name, description and hashtags for
            // the given ItemId.
            try
            {
                string licenseKey = LicenseManager.Current.GetLicenseKey();
                if (string.IsNullOrEmpty(licenseKey))
                    throw new InvalidOperationException("Invalid license");

                // API entry point
                string url = MainViewModel.CloudBaseUrl + "api/GpxItem/";
                Uri uri = new Uri(url);

                // Updatemethod
                GpxItemRequest request = new GpxItemRequest
                {
                    Action = GpxItemRequest.ActionEnum.UpdateRouteNameDescriptionHashTags,
                    ItemId = route.ItemId,
                    Key = licenseKey.GetSHA1(),
                    Name = route.Name,
                    Description = route.Description,
                    HashTags = route.HashTags
                };

                // True on an accepted update, false on an error or missing response.
                GpxItemResponse response = await PostGpxItemRequestAsync(uri, request);
                if (response != null)
                {
                    // Success
                    if (!response.HasError)
                        return true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("CloudManager.UpdateRouteAsync failed: " + ex.Message, "Error");
                throw new CloudAccessException(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Handle or display exception
        /// </summary>
        /// <param name="cex"></param>
        internal async void HandleException(Window parent, CloudAccessException cex)
        {
            // Being async void, the method cannot be awaited, and an exception from it, including
            // this one, is raised on the synchronization context rather than to the caller.
            if (parent == null)
                throw new ArgumentNullException(nameof(parent));

            // Cases are tested in a fixed order: an exceeded upload limit first, then an invalid
            // license, and only then a connectivity check for anything else.
            if (cex.IsUploadLimitExceeded)
                MessageBoxEx.Show(parent, Resources.Error_UploadLimitExceeded, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            else if (cex.IsInvalid)
            {
                // For an invalid license the user is asked a yes/no question; only Yes opens
                // license management.
                var result = MessageBoxEx.Show(parent, Resources.Exception_LicenseInvalid, Resources.Text_Error, MessageBoxButton.YesNo, MessageBoxImage.Hand);
                // Passes the current license key, possibly empty, to the license dialog so the
                // user can correct or replace it.
                if (result == MessageBoxResult.Yes) await LicenseManager.Current.ManageLicenseCore(parent, LicenseManager.Current.GetLicenseKey());
            }
            else
            {
                // Distinguishes an unreachable service from a service-side error; Ping's 20-second
                // cache means a recent ping answer is reused instead of a new request.
                bool connected = await CloudManager.Current.Ping();
                if (!connected)
                    MessageBoxEx.Show(parent, Resources.Error_ServicesNotAvailable, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                else 
                    MessageBoxEx.Show(parent, Resources.Error_AnErrorOccured + " " + cex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Share with Scenic
        /// Creates a local temporary html file.
        /// When opening this file Scenic navigation app directly opens to navigate
        /// </summary>
        /// <param name="routeInfo"></param>
        internal void ShareWithScenic(RouteInfo routeInfo)
        {
            // Writes a local HTML page built from the ShareWithScenic.html template with the
            // route's SasUri inserted, then shows it in SendToScenicDialog; any failure is only
            // traced, so the caller gets no error.
            try
            {
                // ReadAllText throws when the template is missing, which lands in the catch and is
                // only logged.
                string html = System.IO.File.ReadAllText(Path.Combine(PathHelper.GetAssetsFolder(), "ShareWithScenic.html"));
                if (!string.IsNullOrEmpty(html))
                {
                    // A template without the @SASURI@ placeholder, or an empty one, ends the
                    // method silently with no file and no dialog.
                    if (html.Contains("@SASURI@"))
                    {
                        // Replace substitutes every occurrence of the placeholder; routeInfo must
                        // be non-null or the resulting exception is only logged.
                        html = html.Replace("@SASURI@", routeInfo.SasUri);
                        // A new GUID-named file is written on each call, so repeated shares never
                        // overwrite each other; this method never deletes these files.
                        string filename = Path.Combine(CachedFileHelper.GetCachePath(), String.Format("{0}.html", Guid.NewGuid()));
                        System.IO.File.WriteAllText(filename, html);
                        // Converting the path to a Uri produces a file URI, whose AbsoluteUri is
                        // the form handed to the dialog.
                        Uri uri = new System.Uri(filename);

                        // The dialog is shown modally over the main window rather than a
                        // caller-supplied one.
                        SendToScenicDialog.ShowDialog(MainViewModel.GetMainWindow(), uri.AbsoluteUri);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged without the stack trace and not rethrown.
                Trace.WriteLine("CloudManager.ShareWithScenic failed: " + ex.Message, "Error");
            }
        }
    }
}
