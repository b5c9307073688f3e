/*
 * Assigns a road surface type to each point of a GPS track using tagged ways from OpenStreetMap
 * data fetched through the Overpass API. ResolveAsync cuts the track area into grid tiles or
 * per-segment boxes and fetches each one through QueryOverpassWithMirrorsAsync, which tries a file
 * cache, a tile service and then the mirrors in turn, under a global throttle and per-mirror
 * locks. The parsed ways go into a coarse grid index, and each point takes the surface of the
 * nearest way within 40 m. Consecutive equal surfaces are then grouped into runs, short runs are
 * folded into the run before them, and the result is written back onto the points. The HttpClient,
 * cache folder and mirror list are static and shared, while the semaphores live for one call only.
 */
using DorsaTia.Core.Gpx;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DorsaTia.Controls.Models;
using OsmPoint = DorsaTia.Core.Maps.OsmPoint;
using OsmRoot = DorsaTia.Core.Maps.OsmRoot;
using OsmWay = DorsaTia.Core.Maps.OsmWay;

namespace DorsaTia.Controls.Helpers
{
    public static class SurfaceResolver
    {
        // Overpass API endpoints (mirrors) to improve robustness and reduce per-endpoint load
        private static readonly string[] OverpassMirrors = new[]
        {
            "https://overpass.kumi.systems/api/interpreter",
            "https://overpass.openstreetmap.fr/api/interpreter",
            "https://overpass-api.de/api/interpreter"
        };

        /// <summary>
        /// Computed once on first use of the class; every cache file, positive or negative, is
        /// stored directly in this folder under a name built from its bounds.
        /// </summary>
        private static readonly string CacheFolder = PathHelper.GetSurfaceDataFolder();

        /// <summary>
        /// One client is reused by every request of every call; the linked tokens around each
        /// request add their own shorter or equal limits.
        /// </summary>
        private static readonly HttpClient client = new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(30)
        };

        // Defaults tuned for typical GPX route density
        private const double DefaultTileSize = 0.5; // degrees (~55 km)
        /// <summary>
        /// Caps how many tile downloads run at once in one call; requests to each mirror are
        /// serialised separately by their own lock.
        /// </summary>
        private const int DefaultMaxParallelRequests = 3;
        /// <summary>
        /// Applied while holding the mirror lock, so with the default each mirror gets at most one
        /// request per 1.5 s plus the request time.
        /// </summary>
        private const int DefaultPerMirrorDelayMs = 1500; // delay before sending a request to a mirror
        /// <summary>
        /// Only the grid path checks this cap; the segment-box path can produce any number of
        /// boxes.
        /// </summary>
        private const int DefaultMaxTiles = 25; // cap total tiles to avoid explosion
        /// <summary>
        /// A failure marker younger than this makes a box return null without any network call.
        /// </summary>
        private const int NegativeCacheSeconds = 60; // remember negative results for this long

        static SurfaceResolver()
        {
            // The static constructor runs before any static member is used, so every request
            // carries this user agent.
            client.DefaultRequestHeaders.UserAgent.ParseAdd("DorsaTia/1.0");
            // This is a process-wide setting and also affects other HTTP code in the process.
            ServicePointManager.DefaultConnectionLimit = 100;
        }

        /// <summary>
        /// Compute bounding boxes for each GPX segment (centerline between consecutive points).
        /// This yields many small bounding boxes following the track shape.
        /// </summary>
        private static IEnumerable<(double minLat, double minLon, double maxLat, double maxLon)> BuildSegmentBBoxes(List<GpxPoint> points, double bufferDegrees)
        {
            // Fewer than two points give no pair, so the sequence is empty and nothing is
            // downloaded.
            if (points.Count < 2)
                yield break;

            for (int i = 0; i < points.Count - 1; i++)
            {
                var a = points[i];
                var b = points[i + 1];

                // Example with buffer 0.01: points (45.00, 7.00) and (45.02, 6.99) give the box
                // (44.99, 6.98, 45.03, 7.01); the boxes of neighbouring pairs overlap around their
                // shared point.
                double minLat = Math.Min(a.Latitude, b.Latitude) - bufferDegrees;
                double maxLat = Math.Max(a.Latitude, b.Latitude) + bufferDegrees;
                double minLon = Math.Min(a.Longitude, b.Longitude) - bufferDegrees;
                double maxLon = Math.Max(a.Longitude, b.Longitude) + bufferDegrees;

                yield return (minLat, minLon, maxLat, maxLon);
            }
        }

        /// <summary>
        /// Min and Max throw on an empty list, so the caller must pass at least one point;
        /// ResolveAsync checks this first.
        /// </summary>
        private static (double minLat, double minLon, double maxLat, double maxLon) GetBoundingBox(List<GpxPoint> points)
        {
            double minLat = points.Min(p => p.Latitude);
            double maxLat = points.Max(p => p.Latitude);
            double minLon = points.Min(p => p.Longitude);
            double maxLon = points.Max(p => p.Longitude);
            return (minLat, minLon, maxLat, maxLon);
        }

        private static IEnumerable<(double minLat, double minLon, double maxLat, double maxLon)> SplitBoundingBox(
            double minLat, double minLon, double maxLat, double maxLon, double tileSize)
        {
            // Snapping the start down to a multiple of tileSize puts tiles on a fixed global grid,
            // which lets the cache key recognise default cells. Example: minLat 45.2 with size 0.5
            // gives floor(90.4) * 0.5 = 45.0.
            double latStart = Math.Floor(minLat / tileSize) * tileSize;
            double lonStart = Math.Floor(minLon / tileSize) * tileSize;

            // A row is emitted while its lower edge is below the maximum, so a maximum of 46.1
            // gives rows at 45.0, 45.5 and 46.0. If every point lies exactly on one grid line in
            // latitude or longitude, no tiles are produced.
            for (double lat = latStart; lat < maxLat; lat += tileSize)
            {
                for (double lon = lonStart; lon < maxLon; lon += tileSize)
                {
                    // Tiles are whole cells, so their edges can reach beyond the track's own
                    // bounds.
                    yield return (lat, lon, lat + tileSize, lon + tileSize);
                }
            }
        }

        /// <summary>
        /// Backwards-compatible wrapper with defaults
        /// </summary>
        public static Task<List<SurfacePoint>> ResolveAsync(
            IEnumerable<GpxPoint> points,
            Action<int, int> progressCallback = null)
        {
            // Defaults: 0.5° grid tiles, 3 parallel requests, 1.5 s spacing per mirror, grid mode,
            // and no cancellation.
            return ResolveAsync(points, DefaultTileSize, DefaultMaxParallelRequests, DefaultPerMirrorDelayMs, false, CancellationToken.None, progressCallback);
        }

        public static Task<List<SurfacePoint>> ResolveAsync(
            IEnumerable<GpxPoint> points,
            CancellationToken cancellationToken,
            Action<int, int> progressCallback = null)
        {
            // Same defaults as above, but the caller's token is honoured.
            return ResolveAsync(points, DefaultTileSize, DefaultMaxParallelRequests, DefaultPerMirrorDelayMs, false, cancellationToken, progressCallback);
        }

        /// <summary>
        /// The result holds one SurfacePoint per input point, in input order. Null or empty input,
        /// cancellation or any exception all give an empty list, so callers cannot tell a failure
        /// from empty input.
        /// </summary>
        public static async Task<List<SurfacePoint>> ResolveAsync(
            IEnumerable<GpxPoint> points,
            double tileSize,
            int maxParallelRequests,
            int perMirrorDelayMs,
            bool useSegmentBBoxes,
            CancellationToken cancellationToken,
            Action<int, int> progressCallback = null)
        {
            if (points == null) return new List<SurfacePoint>();

            // Materialised once because the points are enumerated several times below.
            var pointList = points.ToList();
            if (!pointList.Any()) return new List<SurfacePoint>();

            try
            {
                // Build grid by fixed tile size (default: 0.5 degrees)
                var bboxes = new List<(double minLat, double minLon, double maxLat, double maxLon)>();

                if (useSegmentBBoxes)
                {
                    // Build bounding boxes following each track segment (centerline boxes)
                    const double segmentBuffer = 0.01; // ~1 km buffer expressed in degrees (approx)
                    // This makes one overlapping box per consecutive point pair, with no tile cap.
                    // Each box gets its own cache key from its bounds.
                    bboxes = BuildSegmentBBoxes(pointList, segmentBuffer).ToList();
                }
                else
                {
                    var globalBBox = GetBoundingBox(pointList);
                    // Grid mode covers the whole bounding box of the track, including cells the
                    // track never crosses.
                    bboxes = SplitBoundingBox(globalBBox.minLat, globalBBox.minLon, globalBBox.maxLat, globalBBox.maxLon, tileSize).ToList();

                    // Safety: if too many tiles, increase tile size to avoid explosion
                    if (bboxes.Count > DefaultMaxTiles)
                    {
                        // The tile count falls roughly with the square of the factor. Example: 100
                        // tiles against the cap of 25 give ceil(sqrt(4)) = 2, so 1.0° tiles bring
                        // the count to about 25; 26 tiles also give factor 2. The new list is not
                        // checked against the cap again.
                        double factor = Math.Ceiling(Math.Sqrt((double)bboxes.Count / DefaultMaxTiles));
                        double robustTileSize = tileSize * factor;
                        // The resplit uses the same snapped start, so enlarged tiles align to
                        // multiples of the new size.
                        bboxes = SplitBoundingBox(globalBBox.minLat, globalBBox.minLon, globalBBox.maxLat, globalBBox.maxLon, robustTileSize).ToList();
                    }
                }

                // Per-mirror semaphores
                var mirrorLocks = OverpassMirrors.Select(_ => new SemaphoreSlim(1, 1)).ToArray();

                // AllWays bag
                var allWays = new ConcurrentBag<OsmWay>();

                // Progress bookkeeping
                int tilesTotal = bboxes.Count();
                // Counts tiles that have taken a throttler slot, not finished ones, and later the
                // post-processing steps; tile tasks share it, so it is changed only through
                // Interlocked. Example with 4 tiles: the callback sees (1..4, 9) during downloads,
                // then (5, 10), (6, 10) and (7, 10).
                int tilesDone = 0;
                // total steps = tiles + post-processing steps
                int progressTotal = tilesTotal + 5;

                // Global throttler limiting total in-flight tile requests
                var throttler = new SemaphoreSlim(Math.Max(1, maxParallelRequests));

                // Task.WhenAll returns only after every tile task has ended, so the throttler is
                // disposed after the last Release.
                try
                {
                    // ToList starts all tile tasks at once; each then waits on the throttler, so
                    // at most maxParallelRequests (at least 1) run together, and the shared mirror
                    // locks queue them again per mirror.
                    var tiles = bboxes.Select(async bbox =>
                    {
                        var sw = new Stopwatch();
                        sw.Start();

                        // wait to respect global parallelism
                        await throttler.WaitAsync(cancellationToken);
                        try
                        {
                            // Reported as soon as a slot is taken, before the download starts.
                            Interlocked.Increment(ref tilesDone);
                            progressCallback?.Invoke(tilesDone, progressTotal);

                            // The caller's tileSize is passed on. Only boxes that match a default
                            // grid cell use the shared cell cache and the tile service.
                            var tileJson = await QueryOverpassWithMirrorsAsync(bbox.minLat, bbox.minLon, bbox.maxLat, bbox.maxLon, tileSize, mirrorLocks, perMirrorDelayMs, cancellationToken);

                            // A null result (failed box or fresh negative marker) adds no ways, so
                            // points in that area can only match ways from other tiles.
                            if (!string.IsNullOrEmpty(tileJson))
                            {
                                // Malformed JSON becomes an empty list inside ParseWays, so one
                                // broken tile does not end the run.
                                var tileWays = ParseWays(tileJson);
                                if (tileWays != null)
                                {
                                    // A way crossing several tiles arrives once per tile; the
                                    // copies carry the same geometry and tags, so whichever copy
                                    // wins the nearest search gives the same surface.
                                    foreach (var w in tileWays) allWays.Add(w);
                                }
                            }
                        }
                        finally
                        {
                            // Released even when the query throws, so a failing tile does not take
                            // a slot from the others.
                            throttler.Release();
                            sw.Stop();
                        }
                    }).ToList();

                    // If a tile task throws, WhenAll rethrows after all have finished, and the
                    // outer catch turns that into an empty result.
                    await Task.WhenAll(tiles);
                }
                finally
                {
                    throttler.Dispose();
                }

                // After downloads, progress steps: building index, segments, smoothing
                Interlocked.Increment(ref tilesDone);
                progressCallback?.Invoke(tilesDone, progressTotal + 1);

                // The bag's order is unspecified; it matters only when two ways are at exactly the
                // same distance.
                var ways = allWays.ToList();

                // Each point gets its raw matched surface here, before grouping and smoothing.
                var surfacePoints = BuildSurfacePoints(pointList, ways);
                Interlocked.Increment(ref tilesDone);
                progressCallback?.Invoke(tilesDone, progressTotal + 1);

                // Groups consecutive equal surfaces into runs that index into surfacePoints.
                var segments = BuildSegments(surfacePoints);
                Interlocked.Increment(ref tilesDone);
                progressCallback?.Invoke(tilesDone, progressTotal + 1);

                // The minimum run length passed on is one fifth of the run count, but at least 10.
                // Example: 120 runs give 24; 30 runs give 6, raised to 10. SmoothSegments' own
                // default of 80 is not used on this path.
                var minLen = segments.Count / 5;
                segments = SmoothSegments(segments, minLen > 10 ? minLen : 10);

                // Rewrites each point from the smoothed runs, so points of an absorbed short run
                // take the surface of the run before it.
                ApplySegmentsToPoints(surfacePoints, segments);

                return surfacePoints;
            }
            catch (OperationCanceledException)
            {
                // Any OperationCanceledException that reaches here ends the whole call with an
                // empty list and an info trace.
                Trace.WriteLine("SurfaceResolver.ResolveAsync cancelled.", "Info");
                return new List<SurfacePoint>();
            }
            catch (Exception ex)
            {
                // Other failures are traced with the full exception and also give an empty list
                // instead of propagating.
                Trace.WriteLine($"SurfaceResolver.ResolveAsync failed: {ex}", "Error");
                return new List<SurfacePoint>();
            }
        }


        /// <summary>
        /// The way index is built once for the whole track and each point is matched on its own;
        /// Index keeps the point's position in the input list, which segment start and end indices
        /// refer to.
        /// </summary>
        private static List<SurfacePoint> BuildSurfacePoints(
            List<GpxPoint> points,
            List<OsmWay> ways)
        {
            // Builds a 50 by 50 grid over the extent of all way geometry.
            var index = BuildWaySpatialIndex(ways, gridSize: 50);

            var result = new List<SurfacePoint>(points.Count);
            for (int i = 0; i < points.Count; i++)
            {
                var p = points[i];
                var surface = MatchSurface(p, ways, index);
                result.Add(new SurfacePoint
                {
                    Index = i,
                    Latitude = p.Latitude,
                    Longitude = p.Longitude,
                    Surface = surface
                });
            }
            return result;
        }

        /// <summary>
        /// A run ends where a surface differs from the first point of the current run; runs are
        /// contiguous, ordered and cover every point once. Example: surfaces A A B B B A give runs
        /// 0..1, 2..4 and 5..5.
        /// </summary>
        private static List<SurfaceSegment> BuildSegments(List<SurfacePoint> points)
        {
            var segs = new List<SurfaceSegment>();
            if (points.Count == 0) return segs;

            int start = 0;
            for (int i = 1; i < points.Count; i++)
            {
                if (points[i].Surface != points[start].Surface)
                {
                    segs.Add(CreateSegment(points, start, i - 1));
                    start = i;
                }
            }
            // Closes the last open run, so a non-empty list always gives at least one run.
            segs.Add(CreateSegment(points, start, points.Count - 1));
            return segs;
        }

        private static SurfaceSegment CreateSegment(List<SurfacePoint> pts, int start, int end)
        {
            // A run of one point has length 0, which is always below the smoothing threshold.
            double length = ComputeSegmentLength(pts, start, end);
            return new SurfaceSegment
            {
                Surface = pts[start].Surface,
                StartIndex = start,
                EndIndex = end,
                LengthMeters = length
            };
        }

        /// <summary>
        /// Sums great-circle distances in meters between consecutive points from start to end;
        /// equal start and end give 0.
        /// </summary>
        private static double ComputeSegmentLength(List<SurfacePoint> pts, int start, int end)
        {
            double length = 0;
            for (int i = start; i < end; i++)
            {
                length += Haversine(pts[i].Latitude, pts[i].Longitude, pts[i + 1].Latitude, pts[i + 1].Longitude);
            }
            return length;
        }

        /// <summary>
        /// Runs from BuildSegments and SmoothSegments do not overlap, so each point is written
        /// exactly once.
        /// </summary>
        private static void ApplySegmentsToPoints(List<SurfacePoint> points, List<SurfaceSegment> segs)
        {
            foreach (var seg in segs)
            {
                for (int i = seg.StartIndex; i <= seg.EndIndex; i++)
                {
                    points[i].Surface = seg.Surface;
                }
            }
        }

        /// <summary>
        /// Returns Overpass-style JSON for one box, or null. Lookup order: fresh negative marker,
        /// cached file, tile service (default cells only), then each mirror in list order with up
        /// to three attempts each.
        /// </summary>
        private static async Task<string> QueryOverpassWithMirrorsAsync(
            double minLat,
            double minLon,
            double maxLat,
            double maxLon,
            double tileSize,
            SemaphoreSlim[] mirrorLocks,
            int perMirrorDelayMs,
            CancellationToken cancellationToken)
        {
            // compute tile indices on the default grid
            int latIndex = (int)Math.Floor(minLat / DefaultTileSize);
            // Grid numbers are negative south of the equator or west of the prime meridian; floor
            // puts -0.25 into cell -1.
            int lonIndex = (int)Math.Floor(minLon / DefaultTileSize);

            // Exact equality holds for boxes from SplitBoundingBox at 0.5°, because multiples of
            // 0.5 are exact in binary; enlarged tiles and segment boxes fail it and get a bbox
            // key. Example: (45.0, 7.5, 45.5, 8.0) gives indices 90 and 15 and the key
            // tile_90_15.json.
            bool isDefaultCell = minLat == latIndex * DefaultTileSize && minLon == lonIndex * DefaultTileSize
                && maxLat == minLat + DefaultTileSize && maxLon == minLon + DefaultTileSize;

            // The round-trip format with invariant culture reproduces the same doubles in every
            // locale, so a repeated query for the same box reaches the same file.
            string cacheFile = isDefaultCell
                ? $"tile_{latIndex}_{lonIndex}.json"
                : string.Format(System.Globalization.CultureInfo.InvariantCulture, "bbox_{0:R}_{1:R}_{2:R}_{3:R}.json", minLat, minLon, maxLat, maxLon);

            // Ensure cache folder exists
            if (!Directory.Exists(CacheFolder))
            {
                // CreateDirectory does not throw if another tile task created the folder in
                // between.
                Directory.CreateDirectory(CacheFolder);
            }

            string cachePath = Path.Combine(CacheFolder, cacheFile);
            // The marker sits next to the positive cache file; its write time, not its content,
            // carries the meaning.
            string negativeCachePath = cachePath + ".neg";

            // check negative cache first
            if (File.Exists(negativeCachePath))
            {
                try
                {
                    var fi = new FileInfo(negativeCachePath);
                    // Example: a marker written 20 s ago returns null at once; one 90 s old is
                    // deleted and the box is fetched again. IO errors here are swallowed and the
                    // lookup goes on.
                    if ((DateTime.UtcNow - fi.LastWriteTimeUtc).TotalSeconds < NegativeCacheSeconds)
                        return null; // cached negative

                    // expired negative cache; remove
                    File.Delete(negativeCachePath);
                }
                catch { }
            }

            // return cached positive if present
            if (File.Exists(cachePath))
            {
                // Positive cache files have no expiry here and are returned whatever their age,
                // without checking their content.
                try
                {
                    // The token only stops the read from starting; a failed read deletes the file
                    // and falls through to downloading.
                    return await Task.Run(() => File.ReadAllText(cachePath), cancellationToken);
                }
                catch
                {
                    // If cache is corrupt, remove it and continue
                    try { File.Delete(cachePath); } catch { }
                }
            }

            // Attempt to download precomputed tile first
            var tileFromServer = isDefaultCell ? await TryDownloadFromTileServiceAsync(latIndex, lonIndex, cachePath, cancellationToken) : null;
            // A tile from the tile service is used as it is and Overpass is not asked. The service
            // is queried by the default-grid indices only, so it is asked only when the bbox is
            // exactly that cell.
            if (!string.IsNullOrEmpty(tileFromServer))
            {
                // This body was already written to the cache inside
                // TryDownloadFromTileServiceAsync.
                return tileFromServer;
            }

            // Build an Overpass query for this bbox
            var sb = new StringBuilder();
            // Overpass QL asking for ways that carry both a surface and a highway tag inside
            // (south, west, north, east), with full geometry so ParseWays gets coordinates without
            // looking up nodes; the server limit of 25 s is below the client's 30 s.
            sb.AppendLine("[out:json][timeout:25];");
            sb.AppendLine("way");
            sb.AppendLine("  [\"surface\"]");
            sb.AppendLine("  [\"highway\"]");
            // Invariant culture keeps a decimal point in every locale; a comma would change the
            // query syntax.
            sb.AppendLine("  (" + minLat.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",");
            sb.AppendLine("   " + minLon.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",");
            sb.AppendLine("   " + maxLat.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",");
            sb.AppendLine("   " + maxLon.ToString(System.Globalization.CultureInfo.InvariantCulture) + ");");
            sb.AppendLine("out geom;");

            // The same query text is sent to every mirror and on every attempt.
            string query = sb.ToString();

            // Try each mirror with a small per-mirror concurrency and retries
            for (int mirrorIndex = 0; mirrorIndex < OverpassMirrors.Length; mirrorIndex++)
            {
                // Mirrors are tried in list order, so the first one takes all traffic while it
                // keeps answering.
                var mirror = OverpassMirrors[mirrorIndex];
                var mirrorLock = mirrorLocks[mirrorIndex];

                int attempt = 0;
                // Up to three attempts per mirror; only exceptions loop back for another attempt,
                // while success returns and transient status codes leave for the next mirror.
                while (attempt < 3)
                {
                    // Checked before each attempt; a cancelled tile service call returns null, and
                    // cancellation surfaces here instead.
                    cancellationToken.ThrowIfCancellationRequested();

                    try
                    {
                        // Each mirror serves one request at a time for all tile tasks of this
                        // call, delay included, so other tiles queue behind it.
                        await mirrorLock.WaitAsync(cancellationToken);
                        try
                        {
                            // Per-mirror spacing: ensure we don't hammer a mirror
                            await Task.Delay(perMirrorDelayMs, cancellationToken);

                            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                            {
                                // Caps a single post at 30 s while still following the caller's
                                // token.
                                cts.CancelAfter(TimeSpan.FromSeconds(30));

                                var content = new StringContent(query, Encoding.UTF8, "text/plain");
                                var response = await client.PostAsync(mirror, content, cts.Token);
                                var responseBody = await response.Content.ReadAsStringAsync();

                                // A blank body, one starting with "<", or one containing "OSM3S
                                // Response" counts as non-JSON: with 403, 429 or any 5xx the code
                                // moves to the next mirror without retrying, and with any other
                                // status, 200 included, it throws and the attempt is retried.
                                var body = responseBody;

                                // validate body
                                if (string.IsNullOrWhiteSpace(body) || body.TrimStart().StartsWith("<") || body.Contains("OSM3S Response"))
                                {
                                    // treat non-json as error for this mirror
                                    if (response.StatusCode == HttpStatusCode.Forbidden || response.StatusCode == (HttpStatusCode)429 || (int)response.StatusCode >= 500)
                                    {
                                        // transient - try the next mirror
                                        break;
                                    }
                                    else
                                    {
                                        // non-json unexpected
                                        throw new Exception("Overpass returned non-json response");
                                    }
                                }

                                // Only a success status with a body that passed the check reaches
                                // the cache write.
                                if (response.IsSuccessStatusCode)
                                {
                                    // write cache asynchronously (best-effort)
                                    try
                                    {
                                        // A failed write is ignored and the body is still
                                        // returned.
                                        await Task.Run(() => File.WriteAllText(cachePath, body), cancellationToken);
                                    }
                                    catch { }

                                    return body;
                                }

                                // handle transient codes
                                switch ((int)response.StatusCode)
                                {
                                    // 403, 429 and 5xx are treated as transient: move on to the next mirror
                                    case 403:
                                    case 429:
                                        // This break only leaves the switch; the break after the
                                        // switch leaves the attempt loop.
                                        break;
                                    default:
                                        if ((int)response.StatusCode >= 500)
                                        {
                                            break;
                                        }
                                        // other codes - throw to outer catch
                                        response.EnsureSuccessStatusCode();
                                        // EnsureSuccessStatusCode throws for these codes, which
                                        // sends control to the retry catch; a 400, for example, is
                                        // tried three times on each mirror.
                                        break;
                                }

                                // Reached for 403, 429 and 5xx with a JSON body: ends the attempts
                                // on this mirror without writing a negative marker.
                                break;
                            }
                        }
                        finally
                        {
                            // Released on every path, including the return and any exception.
                            mirrorLock.Release();
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation is rethrown, not retried, and goes up to ResolveAsync.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // will retry
                        _ = ex;
                        // The third failure on this mirror writes the negative marker, so lookups
                        // of this box in the next NegativeCacheSeconds return null, and then moves
                        // to the next mirror.
                        if (attempt == 2)
                        {
                            // last attempt failed on this mirror; write negative cache so repeated runs don't
                            // hammer the mirror and get stuck waiting for it.
                            try
                            {
                                File.WriteAllText(negativeCachePath, "error");
                            }
                            catch { }

                            break;
                        }
                        // Backoff is 300 ms after the first failure and 600 ms after the second.
                        await Task.Delay(300 * (attempt + 1), cancellationToken);
                    }

                    attempt++;
                }

                // try next mirror

            }

            // All mirrors failed - return null so the caller can handle the missing tile.
            return null;
        }

        /// <summary>
        /// Try to download a precomputed tile from the tile service. Returns the tile JSON (Overpass-like)
        /// when available and writes it to the local cache. Returns null when not available or on error.
        /// </summary>
        private static async Task<string> TryDownloadFromTileServiceAsync(
            int latIndex,
            int lonIndex,
            string cachePath,
            CancellationToken cancellationToken)
        {
            // Base URL of the tile server. Expected format: {base}/{latIndex}/{lonIndex}
            const string tileServiceBase = "https://surfacetiles.example/tiles";

            // The indices are default 0.5° grid numbers, e.g. /90/15 for the cell at 45.0, 7.5.
            string url = $"{tileServiceBase}/{latIndex}/{lonIndex}";

            try
            {
                using (var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                {
                    // Caps this optional source at 10 s, so a slow service delays the fallback to
                    // Overpass by at most that.
                    cts.CancelAfter(TimeSpan.FromSeconds(10));

                    var response = await client.GetAsync(url, cts.Token);

                    // Any non-success status, such as 404, means the tile is absent.
                    if (!response.IsSuccessStatusCode)
                    {
                        // server doesn't have this tile
                        return null;
                    }

                    var body = await response.Content.ReadAsStringAsync();

                    // A blank body counts as absent and is not cached.
                    if (string.IsNullOrWhiteSpace(body))
                        return null;

                    // The body is cached as received and returned; a failed write lands in the
                    // catch, so the tile counts as unavailable although it was downloaded.
                    // Cancellation of the caller's token also ends in that catch and gives null.
                    await Task.Run(() => File.WriteAllText(cachePath, body), cancellationToken);

                    return body;
                }
            }
            catch
            {
                // network/timeouts/cache errors - treat as not available and let caller fall back to Overpass mirrors
                return null;
            }
        }

        /// <summary>
        /// Keeps only elements whose type is "way"; blank input, a null root, null elements or a
        /// deserialisation error all give an empty list, not null.
        /// </summary>
        private static List<OsmWay> ParseWays(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return new List<OsmWay>();
            }

            try
            {
                var root = JsonConvert.DeserializeObject<OsmRoot>(json);
                return root?.Elements?.Where(e => e.Type == "way").ToList() ?? new List<OsmWay>();
            }
            catch (Exception)
            {
                return new List<OsmWay>();
            }
        }

        /// <summary>
        /// One cell of the way index: its bounds and every way whose bounding box overlaps it; a
        /// way can be listed in many cells.
        /// </summary>
        private class WayBucketIndex
        {
            public double MinLat;
            public double MinLon;
            public double MaxLat;
            public double MaxLon;
            public List<OsmWay> Ways = new List<OsmWay>();
        }

        /// <summary>
        /// The grid is fitted to the extent of all way points. Example: ways spanning latitudes
        /// 45.0 to 45.5 give latStep 0.01, so a way from 45.013 to 45.027 is placed in rows 1 and
        /// 2. Only cells that receive a way are stored.
        /// </summary>
        private static List<WayBucketIndex> BuildWaySpatialIndex(List<OsmWay> ways, int gridSize = 50)
        {
            var buckets = new List<WayBucketIndex>();
            if (ways == null || ways.Count == 0)
                return buckets;

            var allPoints = ways.SelectMany(w => w.Geometry ?? new List<OsmPoint>()).ToList();
            if (!allPoints.Any())
                return buckets;

            double minLat = allPoints.Min(p => p.Lat);
            double maxLat = allPoints.Max(p => p.Lat);
            double minLon = allPoints.Min(p => p.Lon);
            double maxLon = allPoints.Max(p => p.Lon);

            // The 0.0001° floor keeps the step above zero when all points share a latitude or
            // longitude, which would otherwise divide by zero below.
            double latStep = Math.Max(0.0001, (maxLat - minLat) / gridSize);
            double lonStep = Math.Max(0.0001, (maxLon - minLon) / gridSize);

            var dict = new Dictionary<(int, int), WayBucketIndex>();

            foreach (var way in ways)
            {
                // Ways without geometry are left out of the index and are also skipped during
                // matching.
                if (way.Geometry == null || way.Geometry.Count == 0)
                    continue;

                // bbox of way
                double wayMinLat = way.Geometry.Min(p => p.Lat);
                double wayMaxLat = way.Geometry.Max(p => p.Lat);
                double wayMinLon = way.Geometry.Min(p => p.Lon);
                double wayMaxLon = way.Geometry.Max(p => p.Lon);

                // Cells are chosen from the way's bounding box, not its actual line, so a diagonal
                // way is listed in cells it does not cross. A way touching the maximum edge gets
                // index gridSize; cells are created on demand, so that extra cell simply exists.
                int latStart = (int)Math.Floor((wayMinLat - minLat) / latStep);
                int latEnd = (int)Math.Floor((wayMaxLat - minLat) / latStep);
                int lonStart = (int)Math.Floor((wayMinLon - minLon) / lonStep);
                int lonEnd = (int)Math.Floor((wayMaxLon - minLon) / lonStep);

                for (int latIndex = latStart; latIndex <= latEnd; latIndex++)
                {
                    for (int lonIndex = lonStart; lonIndex <= lonEnd; lonIndex++)
                    {
                        var key = (latIndex, lonIndex);
                        if (!dict.TryGetValue(key, out var bucket))
                        {
                            bucket = new WayBucketIndex
                            {
                                MinLat = minLat + latIndex * latStep,
                                MaxLat = minLat + (latIndex + 1) * latStep,
                                MinLon = minLon + lonIndex * lonStep,
                                MaxLon = minLon + (lonIndex + 1) * lonStep
                            };
                            dict[key] = bucket;
                        }
                        bucket.Ways.Add(way);
                    }
                }
            }

            // The keys are dropped; MatchSurface scans this list linearly.
            return dict.Values.ToList();
        }

        /// <summary>
        /// Returns the surface of the way whose nearest segment is under 40 m away and that has a
        /// surface tag; otherwise Unknown.
        /// </summary>
        private static SurfaceEnum MatchSurface(GpxPoint point, List<OsmWay> ways, List<WayBucketIndex> index)
        {
            OsmWay matched = null;
            double minDist = double.MaxValue;

            // use index if available to avoid scanning all ways
            IEnumerable<OsmWay> candidates = ways;
            // With a non-empty index only ways in cells within 0.01° of the point are checked, so
            // a point far from every cell gets no candidates and Unknown; an empty index scans the
            // full way list.
            if (index != null && index.Count > 0)
            {
                // find index tiles containing the point
                const double bufferDegrees = 0.01; // ~1.1 km
                var relevant = index.Where(b => point.Latitude >= b.MinLat - bufferDegrees && point.Latitude <= b.MaxLat + bufferDegrees && point.Longitude >= b.MinLon - bufferDegrees && point.Longitude <= b.MaxLon + bufferDegrees);
                // Distinct drops the same way object reached through several cells.
                candidates = relevant.SelectMany(b => b.Ways).Distinct();
            }

            foreach (var w in candidates)
            {
                // Ways with fewer than two points form no segment.
                if (w.Geometry == null || w.Geometry.Count < 2)
                    continue;

                for (int i = 0; i < w.Geometry.Count - 1; i++)
                {
                    var p1 = w.Geometry[i];
                    var p2 = w.Geometry[i + 1];

                    double d = DistancePointToSegment(
                        point.Latitude, point.Longitude,
                        p1.Lat, p1.Lon,
                        p2.Lat, p2.Lon);

                    // Only a strictly smaller distance replaces the match, so on a tie the way met
                    // first keeps it.
                    if (d < minDist)
                    {
                        minDist = d;
                        matched = w;
                    }
                }
            }

            // Example: nearest segment 25 m away with surface "gravel" gives Gravel; 45 m away, or
            // no surface tag, gives Unknown.
            if (matched != null && minDist < 40 && matched.Tags != null && matched.Tags.TryGetValue("surface", out var raw))
            {
                return MapSurface(raw);
            }

            return SurfaceEnum.Unknown;
        }

        /// <summary>
        /// One forward pass: a run shorter than minLength is absorbed into the last kept run,
        /// extending its end and length but keeping its surface; the first run is always kept.
        /// Example with minimum 10: A 50 m, B 5 m, A 30 m give A 55 m then A 30 m, and equal
        /// neighbours are not joined afterwards.
        /// </summary>
        private static List<SurfaceSegment> SmoothSegments(List<SurfaceSegment> segs, double minLength = 80)
        {
            var result = new List<SurfaceSegment>();

            foreach (var seg in segs)
            {
                // Several short runs in a row all fold into the same kept run.
                if (seg.LengthMeters < minLength && result.Count > 0)
                {
                    // merge into previous
                    var prev = result.Last();
                    prev.EndIndex = seg.EndIndex;
                    prev.LengthMeters += seg.LengthMeters;
                    continue;
                }

                result.Add(seg);
            }

            return result;
        }

        /// <summary>
        /// Matches tag values exactly, case included; any value not listed maps to Unknown.
        /// </summary>
        private static SurfaceEnum MapSurface(string surface)
        {
            switch (surface)
            {
                case "asphalt": return SurfaceEnum.Asphalt;
                case "paved": return SurfaceEnum.Paved;
                case "unpaved": return SurfaceEnum.Unpaved;
                case "gravel": return SurfaceEnum.Gravel;
                case "ground": return SurfaceEnum.Ground;
                case "dirt": return SurfaceEnum.Dirt;
                case "sand": return SurfaceEnum.Sand;
                case "rock": return SurfaceEnum.Rock;
                case "pebblestone": return SurfaceEnum.Pebblestone;
                case "grass": return SurfaceEnum.Grass;
                case "mud": return SurfaceEnum.Mud;
                case "wood": return SurfaceEnum.Wood;
                case "metal": return SurfaceEnum.Metal;
                case "cobblestone": return SurfaceEnum.Cobblestone;
                case "sett": return SurfaceEnum.Sett;
                case "paving_stones": return SurfaceEnum.PavingStones;
                case "compacted": return SurfaceEnum.Compacted;
                case "fine_gravel": return SurfaceEnum.FineGravel;
                case "ice": return SurfaceEnum.Ice;
                case "snow": return SurfaceEnum.Snow;
                default: return SurfaceEnum.Unknown;
            }
        }
        /// <summary>
        /// Distance in meters from a point to a segment, from a triangle of great-circle sides: a
        /// to the first end, b to the second end, c along the segment.
        /// </summary>
        private static double DistancePointToSegment(
            double lat, double lon,
            double lat1, double lon1,
            double lat2, double lon2)
        {
            double a = Haversine(lat, lon, lat1, lon1);
            double b = Haversine(lat, lon, lat2, lon2);
            double c = Haversine(lat1, lon1, lat2, lon2);

            // A segment shorter than 0.1 mm is treated as a single point.
            if (c < 0.0001) return a;

            // If the angle at either end is obtuse, the nearest point is that end.
            if (b * b > a * a + c * c) return a;
            // Example: a = 60, b = 30, c = 40 gives 3600 > 900 + 1600, so the second end is
            // nearest and 30 is returned.
            if (a * a > b * b + c * c) return b;

            // Heron's formula for height of triangle
            double s = (a + b + c) / 2.0;
            // Rounding on nearly flat triangles can make the product slightly negative; clamping
            // to 0 keeps Sqrt from returning NaN.
            double area = Math.Sqrt(Math.Max(s * (s - a) * (s - b) * (s - c), 0));
            // Height of the triangle over base c is 2*area/c. Points beyond either end were handled
            // above, so this is the distance to the segment itself. Example: sides 30, 40 and 50 m
            // give s = 60, area = 600 and a height of 24
            // m.
            return (2 * area) / c;
        }

        /// <summary>
        /// Great-circle distance in meters on a sphere of radius 6371 km. Example: 0.01° of
        /// latitude gives about 1112 m.
        /// </summary>
        private static double Haversine(double lat1, double lon1, double lat2, double lon2)
        {
            const double R = 6371000; // meters
            double dLat = (lat2 - lat1) * Math.PI / 180.0;
            double dLon = (lon2 - lon1) * Math.PI / 180.0;

            double a =
                Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                Math.Cos(lat1 * Math.PI / 180.0) *
                Math.Cos(lat2 * Math.PI / 180.0) *
                Math.Sin(dLon / 2) * Math.Sin(dLon / 2);

            // The Atan2 form stays numerically stable for very small and very large separations.
            return R * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }
    }
}
