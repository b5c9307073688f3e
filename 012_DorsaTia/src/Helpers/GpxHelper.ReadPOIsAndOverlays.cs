/*
 * Imports points of interest into the data model and reads routes, tracks and points of interest
 * from GPX, KAK and KML/KMZ files. The import methods count waypoints first. They then stream each
 * file through GpxReader and pass each waypoint to ImportPOIs with a running count. At the end
 * they refresh the icon, type and category managers. The read methods return view-model lists or a
 * single route, logging errors to Trace. ReadGpxFilesSplittedAsync pools track points from all
 * files, then rebuilds one track per calendar day and source file, reporting progress through the
 * shared ProgressInfoManager.Current.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Device.Location;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using SharpKml.Base;
using SharpKml.Dom;
using SharpKml.Engine;
using DorsaTia.Commands;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Views;
using DorsaTia.ViewModels;
using Placemark = SharpKml.Dom.Placemark;

namespace DorsaTia.Helpers
{
    public partial class GpxHelper
    {
        /// <summary>
        /// Returns the running count that ImportPOIs hands back, or 0 when no usable file remains
        /// or any exception escapes. skipExistingElememts is passed through unchanged to ImportPOIs
        /// for every waypoint.
        /// </summary>
        public static int ImportPOIsFromGpxFiles(Window parent, List<string> filenames, GpxDataModel db,
            bool skipExistingElememts = false)
        {
            try
            {
                // Empty names, names not ending in ".gpx" and paths that do not exist are dropped
                // silently. The extension test ignores case, so "Trip.GPX" passes.
                var files = filenames
                    .Where(f =>
                        !string.IsNullOrEmpty(f) && f.EndsWith(".gpx", StringComparison.InvariantCultureIgnoreCase) &&
                        File.Exists(f)).ToList();
                // Returning here still runs the finally block, so Close is called even though no
                // progress window was opened.
                if (files == null || !files.Any())
                {
                    Trace.WriteLine("GpxHelper.ImportPOIsFromGpxFiles failed: No GPX files found.",
                        TraceLevel.Warning.ToString());
                    return 0;
                }

                var types = new List<GpxObjectType>() { GpxObjectType.WayPoint };
                // Total waypoint count across all files, passed to ImportPOIs on every call.
                var progressMax = 0;

                foreach (var file in files)
                {
                    progressMax += GpxReader.GetNumberOfElements(file, types);
                }

                // The range is one step per file plus the four steps after the loop. For example,
                // three files give a maximum of 7.
                ProgressInfoManager.Current.Open(parent, 0, files.Count + 4, 0, Resources.Progress_ProcessingPOIs,
                    instanceName: "ImportPOIsFromGpxFiles");

                var pins = 0;

                foreach (var file in files)
                {
                    ProgressInfoManager.Current.IncrementProgress("ImportPOIsFromGpxFiles");
                    // The whole file is loaded into memory before GpxReader parses it.
                    using (var ms = new MemoryStream(File.ReadAllBytes(file)))
                    {
                        var reader = new GpxReader(ms);

                        while (true)
                        {
                            // Checked before every Read, so a cancel stops in the middle of a
                            // file.
                            if (ProgressInfoManager.Current.IsCancellationRequested)
                            {
                                break;
                            }

                            reader.Read();

                            if (reader.ObjectType == GpxObjectType.None)
                            {
                                break;
                            }
                            else if (reader.ObjectType == GpxObjectType.WayPoint)
                            {
                                // ImportPOIs takes the running count and returns the new one, so
                                // the total carries across files.
                                pins = ImportPOIs(file, db, reader, pins, progressMax, skipExistingElememts);
                            }
                        }
                    }

                    // The inner break only leaves the reader loop. This second check stops the
                    // remaining files from being opened.
                    if (ProgressInfoManager.Current.IsCancellationRequested)
                    {
                        break;
                    }
                }

                // The managers are refreshed after all files are read so they pick up what
                // ImportPOIs wrote. Each refresh is bracketed by a progress step.
                ProgressInfoManager.Current.IncrementProgress("ImportPOIsFromGpxFiles");
                POIIconManager.Current.RefreshAllIcons();
                ProgressInfoManager.Current.IncrementProgress("ImportPOIsFromGpxFiles");
                POITypeManager.Current.Refresh();
                ProgressInfoManager.Current.IncrementProgress("ImportPOIsFromGpxFiles");
                POICategoryManager.Current.Refresh();
                ProgressInfoManager.Current.IncrementProgress("ImportPOIsFromGpxFiles");
                if (pins > 0)
                {
                    Messenger.Default.Send(new RefreshDatabaseViewMessage());
                }

                return pins;
            }
            catch (Exception ex)
            {
                // Counts from files already processed are lost here, because the method falls
                // through to return 0.
                Trace.WriteLine($"GpxHelper.ImportPOIsFromGpxFiles failed: {ex}", TraceLevel.Error.ToString());
            }
            finally
            {
                // Runs on every path, including early returns and exceptions, so the named
                // progress instance is always closed.
                ProgressInfoManager.Current.Close(false, "ImportPOIsFromGpxFiles");
            }

            return 0;
        }

        /// <summary>
        /// Same flow as the GPX import, but for ".kak" files, which are also parsed with GpxReader.
        /// Returns the running count from ImportPOIs, or 0 on no files or any exception.
        /// </summary>
        public static int ImportPOIsFromKAKFiles(Window parent, List<string> filenames, GpxDataModel db,
            bool skipExistingElememts = false)
        {
            try
            {
                var files = filenames
                    .Where(f =>
                        !string.IsNullOrEmpty(f) && f.EndsWith(".kak", StringComparison.InvariantCultureIgnoreCase) &&
                        File.Exists(f)).ToList();
                if (files == null || !files.Any())
                {
                    Trace.WriteLine("GpxHelper.ImportPOIsFromGpxFiles failed: No GPX files found.",
                        TraceLevel.Warning.ToString());
                    return 0;
                }

                var types = new List<GpxObjectType>() { GpxObjectType.WayPoint };
                var progressMax = 0;

                foreach (var file in files)
                {
                    progressMax += GpxReader.GetNumberOfElements(file, types);
                }

                // Here the progress range is the total waypoint count rather than the file count.
                // For example, files with 10 and 5 waypoints give a maximum of 15. This method
                // makes no progress increments of its own.
                ProgressInfoManager.Current.Open(parent, 0, progressMax, 0, Resources.Progress_ProcessingPOIs,
                    instanceName: "ImportPOIsFromKAKFiles");

                var pins = 0;

                foreach (var file in files)
                {
                    using (var ms = new MemoryStream(File.ReadAllBytes(file)))
                    {
                        var reader = new GpxReader(ms);

                        while (true)
                        {
                            if (ProgressInfoManager.Current.IsCancellationRequested)
                            {
                                break;
                            }

                            reader.Read();

                            if (reader.ObjectType == GpxObjectType.None)
                            {
                                break;
                            }
                            else if (reader.ObjectType == GpxObjectType.WayPoint)
                            {
                                pins = ImportPOIs(file, db, reader, pins, progressMax, skipExistingElememts);
                            }
                        }
                    }

                    // Stops the remaining files after a cancel seen inside the reader loop.
                    if (ProgressInfoManager.Current.IsCancellationRequested)
                    {
                        break;
                    }
                }

                // The refresh runs without progress steps, unlike the GPX import.
                POIIconManager.Current.RefreshAllIcons();
                POITypeManager.Current.Refresh();
                POICategoryManager.Current.Refresh();
                if (pins > 0)
                {
                    Messenger.Default.Send(new RefreshDatabaseViewMessage());
                }

                return pins;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"GpxHelper.ImportPOIsFromGpxFiles failed: {ex}", TraceLevel.Error.ToString());
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, "ImportPOIsFromKAKFiles");
            }

            return 0;
        }

        /// <summary>
        /// Looks for a bitmap with the same base name beside the given file and copies it into the
        /// POI icon cache. For example, "C:\data\food.gpx" leads to "C:\data\food.bmp", which is
        /// copied to "food.bmp" in the icon path. Returns the cached path or null, and logs any
        /// failure.
        /// </summary>
        private static string TryCopyPOICategoryIcon(string filename)
        {
            try
            {
                var directory = Path.GetDirectoryName(filename);
                var name = Path.GetFileNameWithoutExtension(filename);
                var bmpFilename = Path.Combine(directory, name + ".bmp");
                var destFilename =
                    Path.Combine(CachedFileHelper.GetPOIIconPath(), Path.GetFileName(bmpFilename));

                // A file already in the cache is left as it is, so an existing icon with that name
                // is never replaced here.
                if (File.Exists(bmpFilename) && !File.Exists(destFilename))
                {
                    File.Copy(bmpFilename, destFilename, true);
                }

                // The cached path is returned even when no source bitmap exists, as long as an
                // earlier copy is present.
                if (File.Exists(destFilename))
                {
                    return destFilename;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"GpxHelper.TryCopyPOICategoryIcon failed: {ex}", TraceLevel.Error.ToString());
            }

            return null;
        }

        /// <summary>
        /// Builds one PoiViewModel for each waypoint in file order. Because the list is created
        /// outside the try, a parse error returns the entries read before the failure rather than
        /// an empty list.
        /// </summary>
        public static List<PoiViewModel> ReadPOIsFromGpxFile(string filename)
        {
            var list = new List<PoiViewModel>();

            try
            {
                using (var ms = new MemoryStream(File.ReadAllBytes(filename)))
                {
                    var reader = new GpxReader(ms);

                    while (true)
                    {
                        reader.Read();

                        if (reader.ObjectType == GpxObjectType.None)
                        {
                            break;
                        }
                        else if (reader.ObjectType == GpxObjectType.WayPoint)
                        {
                            list.Add(new PoiViewModel(reader.WayPoint));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("ReadPOIsFromGpxFile failed: Filename: {0} Error: {1}", filename, ex));
            }

            return list;
        }

        /// <summary>
        /// Same as the overload above, but passes the two hashtag flags to each PoiViewModel
        /// constructor.
        /// </summary>
        public static List<PoiViewModel> ReadPOIsFromGpxFile(string filename, bool isCopyPOITypesToHashtagsEnabled,
            bool isCopyPOICategoriesToHashtagsEnabled)
        {
            var list = new List<PoiViewModel>();

            try
            {
                using (var ms = new MemoryStream(File.ReadAllBytes(filename)))
                {
                    var reader = new GpxReader(ms);

                    while (true)
                    {
                        reader.Read();

                        if (reader.ObjectType == GpxObjectType.None)
                        {
                            break;
                        }
                        else if (reader.ObjectType == GpxObjectType.WayPoint)
                        {
                            list.Add(new PoiViewModel(reader.WayPoint, isCopyPOITypesToHashtagsEnabled,
                                isCopyPOICategoriesToHashtagsEnabled));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("ReadPOIsFromGpxFile failed: Filename: {0} Error: {1}", filename, ex));
            }

            return list;
        }

        /// <summary>
        /// Reads every placemark in a KML or KMZ file as a PoiViewModel. A missing file gives an
        /// empty list, and errors are logged while keeping the entries collected so far.
        /// </summary>
        public static List<PoiViewModel> ReadPOIsFromKMLFile(string filename)
        {
            var list = new List<PoiViewModel>();

            if (!File.Exists(filename))
            {
                return list;
            }

            // The extension decides the format. ".KMZ" also counts, because the extension is
            // lowered before the compare.
            var isCompressed = Path.GetExtension(filename).ToLowerInvariant() == ".kmz";

            try
            {
                using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    KmlFile kml = null;

                    if (isCompressed)
                    {
                        // For a KMZ archive, only its default KML document is read.
                        kml = KmzFile.Open(stream).GetDefaultKmlFile();
                    }
                    else
                    {
                        kml = KmlFile.Load(stream);
                    }

                    // The cast yields null when the root element is not a kml element, and then
                    // the list stays empty.
                    var kmlElement = kml.Root as Kml;

                    if (kmlElement != null)
                    {
                        // Flatten walks all descendants, so placemarks nested inside folders and
                        // documents are included.
                        foreach (var element in from element in kmlElement.Flatten()
                                 where element is Placemark
                                 select element)
                        {
                            var pin = new PoiViewModel(element as Placemark);
                            // Placemarks for which the view model produced no Location are
                            // skipped.
                            if (pin.Location != null)
                            {
                                list.Add(pin);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("ReadPOIsFromKMLFile failed: Filename: {0} Error: {1}", filename, ex));
            }

            return list;
        }

        /// <summary>
        /// Returns true as soon as the first track, route or waypoint is read, and false for a
        /// missing file or a file with none of these. There is no catch, so reader or IO exceptions
        /// reach the caller.
        /// </summary>
        public static bool IsGpxFileValid(string filenameGPX)
        {
            var result = false;
            if (!File.Exists(filenameGPX))
            {
                return result;
            }

            using (var fs = new FileStream(filenameGPX, FileMode.Open, FileAccess.Read))
            {
                using (var reader = new GpxReader(fs))
                {
                    // A do-while loop, so at least one Read happens before ObjectType is tested
                    // against None.
                    do
                    {
                        reader.Read();

                        if (reader.ObjectType == GpxObjectType.Track || reader.ObjectType == GpxObjectType.Route ||
                            reader.ObjectType == GpxObjectType.WayPoint)
                        {
                            result = true;
                            break;
                        }
                    } while (reader.ObjectType != GpxObjectType.None);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the first route in the file. A missing file, a file without routes, or any error
        /// gives null, and errors are logged.
        /// </summary>
        public static GpxRoute ReadRoutingOverlayRoute(string filename)
        {
            try
            {
                if (!File.Exists(filename))
                {
                    return null;
                }

                using (var ms = new MemoryStream(File.ReadAllBytes(filename)))
                {
                    var reader = new GpxReader(ms);

                    while (true)
                    {
                        reader.Read();

                        if (reader.ObjectType == GpxObjectType.None)
                        {
                            break;
                        }
                        else if (reader.ObjectType == GpxObjectType.Route)
                        {
                            {
                                return reader.Route;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"GpxHelper.ReadRoutingOverlayRoute failed: {ex}", TraceLevel.Error.ToString());
            }

            return null;
        }


        /// <summary>
        /// Builds a RoutingOverlayViewModel from the file's routes. Every route read replaces the
        /// previous result, so the last route that constructs successfully wins.
        /// </summary>
        public static RoutingOverlayViewModel ReadRoutingOverlay(string filename)
        {
            RoutingOverlayViewModel result = null;

            try
            {
                if (!File.Exists(filename))
                {
                    return null;
                }

                using (var ms = new MemoryStream(File.ReadAllBytes(filename)))
                {
                    var reader = new GpxReader(ms);

                    while (true)
                    {
                        reader.Read();

                        if (reader.ObjectType == GpxObjectType.None)
                        {
                            break;
                        }
                        else if (reader.ObjectType == GpxObjectType.Route)
                        {
                            if (reader.ObjectType == GpxObjectType.Route)
                            {
                                try
                                {
                                    // A constructor failure is logged and reading continues, so
                                    // the result from an earlier route is kept.
                                    result = new RoutingOverlayViewModel(reader.Route, filename, true);
                                }
                                catch (Exception ex)
                                {
                                    Trace.WriteLine($"GpxHelper.ReadRoutingOverlay failed: {ex}",
                                        TraceLevel.Error.ToString());
                                }
                            }
                        }
                    }
                }
            }
            catch (FormatException ex)
            {
                // Reader format errors are the only exceptions that reach the caller; they are
                // rethrown with the file name added. Format errors from the constructor are
                // already caught by the inner handler.
                throw new FormatException(
                    "GPX file contains invalid elements: " + filename + " Element: " + ex.Message, ex);
            }
            catch (Exception ex)
            {
                // Other errors are logged, and whatever result was built so far is returned.
                Trace.WriteLine(string.Format("ReadRoutingOverlay failed: Filename: {0} Error: {1}", filename, ex));
            }

            return result;
        }

        /// <summary>
        /// Pools timed track points from all files, then adds one TrackViewModel per day per file
        /// to tracks. Routes with two or more points are added directly to routes.
        /// </summary>
        public static async Task ReadGpxFilesSplittedAsync(string[] filenames,
            ObservableCollection<TrackViewModel> tracks, ObservableCollection<RouteViewModel> routes,
            GpxDataTypeEnum gpxDataTypeEnum, bool isImportTracksEnabled = true,
            bool isImportRoutesEnabled = true, bool isImportPOIsEnabled = true)
        {
            // A null or empty array returns before the progress window opens.
            if (filenames.IsNullOrEmpty())
            {
                return;
            }

            try
            {
                // One progress step per file name, taken at the start of each iteration.
                ProgressInfoManager.Current.Open(MainViewModel.GetMainWindow(), 0, filenames.Count(), 0,
                    Resources.Progress_GPXImportActive, instanceName: "ReadGpxFilesSplittedAsync");
                // Maps an original track's start time to its name. It is used later to give
                // rebuilt tracks their original names.
                var trackNamesByStartDate = new Dictionary<DateTime, string>();
                var points = new List<GpxPoint>();
                // Counts the files that were read to the end without an exception. The value is
                // stored in each point's Source so later grouping can separate files. For example,
                // with files A (ok), B (missing) and C (ok), A's points get "0" and C's points get
                // "1".
                var colorindex = 0;

                foreach (var filename in filenames)
                {
                    var fn = Path.GetFileName(filename).MaxFirstChars(16);
                    ProgressInfoManager.Current.IncrementProgress(
                        Resources.Progress_ReadingGPXFile + " " + fn + "...");

                    if (ProgressInfoManager.Current.IsCancellationRequested)
                    {
                        break;
                    }

                    if (!File.Exists(filename))
                    {
                        continue;
                    }

                    try
                    {
                        using (var ms = new MemoryStream(File.ReadAllBytes(filename)))
                        {
                            var reader = new GpxReader(ms);

                            while (true)
                            {
                                reader.Read();

                                if (reader.ObjectType == GpxObjectType.None)
                                {
                                    break;
                                }
                                else if (reader.ObjectType == GpxObjectType.Track && isImportTracksEnabled)
                                {
                                    // Only named tracks with a start date are recorded. The Any
                                    // check keeps the first name for a given start time and stops
                                    // Dictionary.Add from throwing on a duplicate key.
                                    if (!string.IsNullOrEmpty(reader.Track.Name) && reader.Track.HasStartDate() &&
                                        !trackNamesByStartDate.Any(i => i.Key == reader.Track.GetStartDate().Value))
                                    {
                                        trackNamesByStartDate.Add(reader.Track.GetStartDate().Value, reader.Track.Name);
                                    }

                                    // Segments are flattened into one pool, so segment boundaries
                                    // in the source are not kept.
                                    foreach (var segment in reader.Track.Segments)
                                    {
                                        foreach (var point in segment.TrackPoints)
                                        {
                                            point.Source = colorindex.ToString();
                                            points.Add(point);
                                        }
                                    }
                                }
                                else if (reader.ObjectType == GpxObjectType.Route && isImportRoutesEnabled)
                                {
                                    // Single-point routes are dropped. A kept route's index is the
                                    // collection count before it is added.
                                    if (reader.Route?.RoutePoints != null)
                                    {
                                        if (reader.Route?.RoutePoints?.Count > 1)
                                        {
                                            var newRoute = new RouteViewModel(routes.Count, reader.Route);
                                            routes.Add(newRoute);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failing file is logged and skipped without advancing colorindex.
                        // Points it added before the failure stay in the pool.
                        Trace.WriteLine("Reading GPX file " + filename + " failed: " + ex.Message);
                        continue;
                    }

                    colorindex++;
                }

                // If no pooled point has a time, including when no points were pooled at all, the
                // work is handed to ReadGpxFilesAsync for all files. The finally block still
                // closes progress after that await.
                if (!points.Any(p => p.Time != null))
                {
                    await ReadGpxFilesAsync(filenames, tracks, routes, gpxDataTypeEnum, null);
                    return;
                }

                ProgressInfoManager.Current.ReportProgress(Resources.Progress_Processing, instanceName: "ReadGpxFilesSplittedAsync");

                // Points are grouped by calendar date, year included. Points from, say, 5 March of
                // two different years fall into separate groups.
                var daygroups = points.Where(p => p.Time != null).OrderBy(p => p.Time).GroupBy(p => p.Time.Value.Date)
                    .ToList();

                // Days with fewer than three timed points in total are ignored. For example, a day
                // with two points yields no track.
                foreach (var daygroup in daygroups.Where(d => d.Count() > 2))
                {
                    // Splits each day by source file so every file contributes its own track for
                    // that day.
                    var sourcegroups = daygroup.GroupBy(d => d.Source).ToList();

                    foreach (var day in sourcegroups)
                    {

                        ProgressInfoManager.Current.ReportProgress(
                            Resources.Progress_Processing + ": " + day.First().Time.Value.ToShortDateString(), instanceName: "ReadGpxFilesSplittedAsync");
                        // This break only leaves the current day. Later days enter this loop and
                        // stop at the same check, so no further tracks are built.
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                        {
                            break;
                        }

                        var writer = new GpxWriter(new MemoryStream());

                        var metadata = new GpxMetadata();
                        metadata.Link = new GpxLink();
                        metadata.Link.Text = "www.dorsatia.example";
                        metadata.Link.Href = "https://www.dorsatia.example";
                        metadata.Copyright = new GpxCopyright();
                        metadata.Copyright.Author = "Sample Author";
                        metadata.Copyright.Year = DateTime.Today.Year;

                        writer.WriteMetadata(metadata);
                        var segment = new GpxTrackSegment();
                        // lastpoint is updated even for skipped points, so each point is compared
                        // with its immediate predecessor rather than with the last point kept.
                        GpxPoint lastpoint = null;
                        foreach (var point in day.OrderBy(p => p.Time))
                        {
                            // Drops a point that is closer than 0.0001 to the previous point, as
                            // measured by GetDistanceFrom, or that is not later in time. For
                            // example, times 10:00, 10:00 and 10:01 keep the first and third
                            // points.
                            if (lastpoint != null && (point.GetDistanceFrom(lastpoint) < 0.0001 ||
                                                      (point.Time <= lastpoint.Time)))
                            {
                                lastpoint = point;
                                continue;
                            }

                            // Only position, elevation and time are copied into the new track
                            // point.
                            var gpxpoint = new GpxTrackPoint
                            {
                                Latitude = point.Latitude,
                                Longitude = point.Longitude,
                                Elevation = point.Elevation,
                                Time = point.Time
                            };
                            segment.TrackPoints.Add(gpxpoint);

                            lastpoint = point;
                        }

                        var track = new GpxTrack();
                        track.Number = 1;
                        track.Segments.Add(segment);

                        // The first point of each group is always kept, so the segment is never
                        // empty when the start date is matched against recorded start times. A
                        // rebuilt track gets an original name only on an exact start-time match.
                        if (trackNamesByStartDate.Any(i => i.Key == track.GetStartDate().Value))
                        {
                            track.Name = trackNamesByStartDate.First(i => i.Key == track.GetStartDate().Value).Value;
                        }
                        else
                        {
                            track.Name = "Track: " + day.First().Time.Value.ToShortDateString();
                        }

                        writer.WriteTrack(track);
                        writer.Dispose();

                        // The colour index is the position the new track would take in the
                        // collection.
                        var color = ColorHelper.GetColor(tracks.Count);

                        // A day that already has a track in the collection, judged by year and day
                        // of year, gets no new one. When two files cover the same day, only the
                        // first file's track is added.
                        if (!tracks.Any(t =>
                                t.Date.Value.Year == day.First().Time.Value.Year && t.Date.Value.DayOfYear ==
                                day.First().Time.Value.DayOfYear))
                        {
                            var newTrack = new TrackViewModel(tracks.Count, day.First().Time.Value,
                                metadata, segment, track, color);

                            // Missing metrics are computed and announced before the track is added
                            // to the collection.
                            if (!newTrack.HasTrackMetrics)
                            {
                                await newTrack.CalculateMetrics();
                                Messenger.Default.Send(new TrackMetricsChangedMessage(newTrack));
                            }

                            tracks.Add(newTrack);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An error ends processing, but the tracks and routes added so far stay in the
                // collections.
                Trace.WriteLine(string.Format("GpxHelper.ReadGpxFilesSplitted failed: {0}", ex), "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, "ReadGpxFilesSplittedAsync");
            }
        }
    }
}
