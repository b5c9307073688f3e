using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DorsaTia.Core.Gpx;
using DorsaTia.DataModel;
using DorsaTia.Diagnostics;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

namespace DorsaTia.Helpers
{
    public partial class GpxHelper
    {
        public const string UnkownCreator = "unknown";
        public const string PositionGpxFilename = "Position.gpx";

        public static Dictionary<string, string> GetCreators(string[] filenames)
        {
            // Maps each distinct filename to its creator attribute, falling back to UnkownCreator
            // when the attribute is null or empty. A filename that appears twice keeps its first
            // entry. A file that cannot be read (for example a missing one, which GetCreator
            // rejects) is logged and left out of the result, so the dictionary can have fewer keys
            // than the input. The array itself must not be null, because the foreach sits outside
            // the try.
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (string filename in filenames)
            {
                try
                {
                    string creator = GetCreator(filename);
                    if (!result.Any(f => f.Key == filename))
                    {
                        if (!string.IsNullOrEmpty(creator))
                        {
                            result.Add(filename, creator);
                        }
                        else
                        {
                            result.Add(filename, UnkownCreator);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("GpxHelper.GetCreators failed: " + ex.Message, "Error");
                }
            }

            return result;
        }

        public static string GetCreator(string filename)
        {
            // Checking first turns a missing file into an ArgumentException with the path, instead
            // of the FileStream constructor's own exception.
            if (!File.Exists(filename))
            {
                throw new ArgumentException("File not found: " + filename);
            }
            string creator = null;

            using (FileStream inputStream = new FileStream(filename, FileMode.Open))
            {
                GpxReader gpxReader = new GpxReader(inputStream);
                // Returns null when the reader exposes no attributes or no creator; GetCreators
                // turns that null into UnkownCreator.
                creator = gpxReader?.Attributes?.Creator;
                gpxReader.Dispose();                                          
            }
            return creator;
        }

        public static async Task ReadGpxFilesAsync(string[] filenames, ObservableCollection<TrackViewModel> tracks, ObservableCollection<RouteViewModel> routes, GpxDataTypeEnum gpxDataTypeEnum, GpxDataModel db = null)
        {
            // A null or empty list returns before the progress dialog opens, so Close in the
            // finally block is only reached after Open has run.
            if (filenames.IsNullOrEmpty())
            {
                return;
            }

            try
            {
                var filesCount = filenames.Count();
                var filesIndex = 1;
                // The progress range is 0..filesCount. The instance name passed here must match
                // the one used in ReportProgress and Close.
                ProgressInfoManager.Current.Open(MainViewModel.GetMainWindow(), 0, filesCount, 0, Resources.Progress_ImportActive, instanceName: "ReadGpxFilesAsync");
                foreach (var filename in filenames)
                {
                    try
                    {
                        // filesIndex is post-incremented, so the first file is reported as 1/N and
                        // the last as N/N.
                        ProgressInfoManager.Current.ReportProgress(string.Format("{0} {1}/{2}", Resources.Progress_ReadingGPXFile, filesIndex++, filesCount), "ReadGpxFilesAsync");
                        // Cancellation is checked after the report and before the read. Breaking
                        // stops all remaining files, and the finally block still closes the
                        // progress dialog.
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                        {
                            break;
                        }
                        // The stopwatch keeps running after readMs is taken, so the timing mark
                        // splits the total into read time and selection time. For example, if the
                        // total is 130 ms and the read took 120 ms, selection took 10 ms.
                        var fileWatch = Stopwatch.StartNew();

                        await ReadGpxFileAsync(filename, tracks, routes, gpxDataTypeEnum, db);
                        var readMs = fileWatch.ElapsedMilliseconds;
                        // After each file, every track is deselected and only the last one in the
                        // shared collection is selected. When the loop ends, the selection is
                        // therefore on the most recently added track.
                        if (!tracks.IsNullOrEmpty())
                        {
                            tracks.ToList().ForEach(track => track.IsSelected = false);
                            tracks.Last().IsSelected = true;
                        }
                        fileWatch.Stop();
                        StartupTiming.Mark($"GPX gelesen: {Path.GetFileName(filename)} - lesen {readMs} ms, Auswahl {fileWatch.ElapsedMilliseconds - readMs} ms");
                    }
                    catch (Exception ex)
                    {
                        // A failing file is only logged, and the loop goes on with the next
                        // filename.
                        Trace.WriteLine("Error in ReadGpxFiles: " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ReadGpxFile failed: {ex} Error: {ex}");
            }
            finally
            {
                ProgressInfoManager.Current.Close(instanceName: "ReadGpxFilesAsync");
            }
        }

        public static async Task<List<TrackViewModel>> ReadTracksFromGpxFileAsync(string filename)
        {
            ObservableCollection<TrackViewModel> tracks = new ObservableCollection<TrackViewModel>();
            ObservableCollection<RouteViewModel> routes = new ObservableCollection<RouteViewModel>();

            // Uses fresh local collections, so only what this one file contributes is returned.
            // The routes collection is passed only because the reader needs it.
            await ReadGpxFileAsync(filename, tracks, routes, GpxDataTypeEnum.Track);
            if (tracks != null && tracks.Count > 0)
            {
                return tracks.ToList();
            }

            // Returns null rather than an empty list when the file yields no tracks, so callers
            // must check for null.
            return null;
        }

        public static async Task<List<RouteViewModel>> ReadRoutesFromGpxFileAsync(string filename)
        {
            ObservableCollection<TrackViewModel> tracks = new ObservableCollection<TrackViewModel>();
            ObservableCollection<RouteViewModel> routes = new ObservableCollection<RouteViewModel>();

            await ReadGpxFileAsync(filename, tracks, routes, GpxDataTypeEnum.Route);
            if (routes != null && routes.Count > 0)
            {
                return routes.ToList();
            }

            // As with tracks, an empty result is reported as null rather than an empty list.
            return null;
        }

        public static List<TrackViewModel> ReadPreviewTracksFromGpxFileAsync(string filename)
        {
            List<TrackViewModel> trackViewModels = new List<TrackViewModel>();
            // ReadGpxTracksFromGpxFile returns a list even when reading fails (possibly empty), so
            // Any() here never sees null. A FormatException from it is not caught and reaches the
            // caller.
            List<GpxTrack> trackList = ReadGpxTracksFromGpxFile(filename);

            if (trackList.Any())
            {
                foreach (var track in trackList)
                {
                    trackViewModels.Add(new TrackViewModel(track));
                }
            }

            return trackViewModels;
        }

        public static void ReduceTrackPoints(List<TrackViewModel> trackViewModels, int amount = 2)
        {
            foreach (var trackViewModel in trackViewModels)
            {
                ReduceTrackPoints(trackViewModel, amount);
            }
        }

        public static void ReduceTrackPoints(TrackViewModel trackViewModel, int amount = 2)
        {
            // Only segments with more than 10 * amount points are thinned. With the default amount
            // of 2, a segment needs at least 21 points, and shorter segments are left untouched.
            foreach (var segment in trackViewModel.Track.Segments.Where(s => s.TrackPoints.Count > (10 * amount)))
            {
                var nth = segment.TrackPoints.ToList().GetNth(amount).ToList();
                // The final point is appended after the GetNth selection so the thinned segment
                // still ends where the original ended.
                nth.Add(segment.TrackPoints.Last());
                // The list is materialized with ToList before Clear, so the selection survives the
                // clearing of the source collection.
                segment.TrackPoints.Clear();
                segment.TrackPoints.AddRange(nth);
            }
        }

        public static void ReduceRoutePoints(List<RouteViewModel> routeViewModels, int amount = 2)
        {
            foreach (var routeViewModel in routeViewModels)
            {
                ReduceRoutePoints(routeViewModel, amount);
            }
        }

        public static void ReduceRoutePoints(RouteViewModel routeViewModel, int amount = 2)
        {
            // Thinning applies per route point, to its calculated route, using the same 10 *
            // amount threshold as for tracks. Route points without a calculated route are skipped.
            foreach (var segment in routeViewModel.RoutePoints.Where(r => r.CurrentCalculatedRoute != null && r.CurrentCalculatedRoute.RoutePoints.Count > 10 * amount))
            {
                var nth = segment.CurrentCalculatedRoute.RoutePoints.ToList().GetNth(amount).ToList();
                // As for tracks, the last calculated point is kept explicitly so the leg still
                // reaches its end.
                nth.Add(segment.CurrentCalculatedRoute.RoutePoints.Last());
                segment.CurrentCalculatedRoute.RoutePoints.Clear();
                segment.CurrentCalculatedRoute.RoutePoints.AddRange(nth);
            }
        }
        public static List<RouteViewModel> ReadPreviewRoutesFromGpxFileAsync(string filename)
        {
            List<RouteViewModel> routeViewModels = new List<RouteViewModel>();
            List<GpxRoute> routeList = ReadGpxRoutesFromGpxFile(filename);

            if (routeList.Any())
            {
                foreach (var route in routeList)
                {
                    routeViewModels.Add(new RouteViewModel(route));
                }
            }

            return routeViewModels;
        }

        private static RouteViewModel ImportLongRoute(GpxRoute route, string filename, string creator)
        {
            try
            {
                // A route with no points cannot be converted, so null is returned. The exception
                // path below also ends in null.
                if (route == null || route.RoutePoints.IsNullOrEmpty())
                {
                    // no waypoints found
                    return null;
                }

                // Only latitude and longitude are carried over into the track points. Any other
                // route point data does not reach the converted track.
                IEnumerable<GpxTrackPoint> trackPoints = route.RoutePoints.Select(p => new GpxTrackPoint() { Latitude = p.Latitude, Longitude = p.Longitude });
                // All route points go into a single segment, so the conversion sees one continuous
                // line.
                var newTrack = new GpxTrack { Segments = { new GpxTrackSegment() } };
                newTrack.Segments.First().TrackPoints.AddRange(trackPoints);

                newTrack.Name = route.Name;
                newTrack.Description = route.Description;
                newTrack.Comment = route.Comment;
                newTrack.HashTags = route.HashTags;
                var trackViewModel = new TrackViewModel(newTrack);
                // The track is turned back into a route with waypoints placed by RoutingHelper.
                // The third argument, read from settings, is passed through from
                // TrackConversionWayPointNumber.
                return RoutingHelper.ConvertTrackToRoute(trackViewModel, 0, Settings.Default.TrackConversionWayPointNumber);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"GpxHelper.ImportLongRoute failed: Filename: {filename} Error: {ex}");
            }

            return null;
        }

        public static List<GpxTrack> ReadGpxTracksFromGpxFile(string filename)
        {
            var gpxTracks = new List<GpxTrack>();

            try
            {
                // Read the file into memory to avoid locking
                using (var memoryStream = new MemoryStream(File.ReadAllBytes(filename)))
                {
                    // Read is called until ObjectType becomes None, which marks the end of the
                    // file. Objects of other types are passed over.
                    GpxReader reader = new GpxReader(memoryStream);

                    while (true)
                    {
                        reader.Read();
                        if (reader.ObjectType == GpxObjectType.None)
                        {
                            break;
                        }

                        if (reader.ObjectType == GpxObjectType.Track)
                        {
                            gpxTracks.Add(reader.Track);
                        }
                    }
                }
            }
            catch (FormatException ex)
            {
                // A FormatException is rethrown with the filename added, so malformed GPX reaches
                // the caller. Any other exception is only logged, and the tracks read so far are
                // returned.
                throw new FormatException("GPX file contains invalid elements: " + filename + " Element: " + ex.Message, ex);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ReadTracksFromGpxFile failed: Filename: {filename} Error: {ex}");
            }

            return gpxTracks;
        }

        public static List<GpxRoute> ReadGpxRoutesFromGpxFile(string filename)
        {
            List<GpxRoute> gpxRoutes = new List<GpxRoute>();

            try
            {
                // Read the file into memory to avoid locking
                using (var memoryStream = new MemoryStream(File.ReadAllBytes(filename)))
                {
                    // Same read loop as for tracks, but it collects only Route objects.
                    GpxReader reader = new GpxReader(memoryStream);
                    while (true)
                    {
                        reader.Read();
                        if (reader.ObjectType == GpxObjectType.None)
                        {
                            break;
                        }

                        if (reader.ObjectType == GpxObjectType.Route)
                        {
                            gpxRoutes.Add(reader.Route);
                        }
                    }
                }
            }
            catch (FormatException ex)
            {
                // Malformed content is rethrown with the filename. Other errors are logged, and
                // the routes read before the failure are still returned.
                throw new FormatException("GPX file contains invalid elements: " + filename + " Element: " + ex.Message, ex);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ReadGpxRoutesFromGpxFile failed: Filename: {filename} Error: {ex}");
            }

            return gpxRoutes;
        }

        public static List<GpxWayPoint> ReadGpxWayPointsFromGpxFile(string filename)
        {
            var result = new List<GpxWayPoint>();
            try
            {
                // Read the file into memory to avoid locking
                using (var memoryStream = new MemoryStream(File.ReadAllBytes(filename)))
                {
                    // Same read loop, this time collecting only WayPoint objects.
                    GpxReader reader = new GpxReader(memoryStream);
                    while (true)
                    {
                        reader.Read();
                        if (reader.ObjectType == GpxObjectType.None)
                        {
                            break;
                        }

                        if (reader.ObjectType == GpxObjectType.WayPoint)
                        {
                            result.Add(reader.WayPoint);
                        }
                    }
                }
            }
            catch (FormatException ex)
            {
                // Malformed content is rethrown with the filename. Other errors are logged, and
                // the partial list of waypoints is returned.
                throw new FormatException("GPX file contains invalid elements: " + filename + " Element: " + ex.Message, ex);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ReadGpxWayPointsFromGpxFile failed: Filename: {filename} Error: {ex}");
            }

            return result;
        }

        private static int ImportPOIs(string filename, GpxDataModel db, GpxReader reader, int poisRead, int numberOfElements, bool skipExistingPOIs = false)
        {
            // Returns poisRead and increments it once when the waypoint is newly added or matched.
            // The reader must already be positioned on a waypoint. Without a database the count
            // comes back unchanged.
            if (db != null)
            {
                try
                {
                    GpxWayPoint wayPoint = reader.WayPoint;
                    POI poi = null;
                    // A POI counts as existing when it has the same name and its coordinates
                    // differ by less than 1e-7 degrees, which is roughly 1 cm of latitude. POIs
                    // without coordinates never match.
                    if (!db.POIs.Any(p => p.Name == wayPoint.Name && p.Latitude != null && p.Longitude != null && Math.Abs(p.Latitude.Value - wayPoint.Latitude) < 0.0000001 && Math.Abs(p.Longitude.Value - wayPoint.Longitude) < 0.0000001))
                    {
                        poi = db.POIs.Create();
                        poi.GUID = Guid.NewGuid().ToString();
                        db.POIs.Add(poi);
                        ProcessPOI(filename, db, wayPoint, poi);
                        // Changes are saved per waypoint, so each imported POI is committed before
                        // the next one is read.
                        db.SaveChanges();
                        poisRead++;
                    }
                    else if (db.POIs.Any(p => p.Name == wayPoint.Name && p.Latitude != null && p.Longitude != null && Math.Abs(p.Latitude.Value - wayPoint.Latitude) < 0.0000001 && Math.Abs(p.Longitude.Value - wayPoint.Longitude) < 0.0000001))
                    {
                        // With skipExistingPOIs set, a matching POI is left untouched but is still
                        // counted as read.
                        if (!skipExistingPOIs)
                        {
                            poi = db.POIs.First(p => p.Name == wayPoint.Name && p.Latitude != null && p.Longitude != null && Math.Abs(p.Latitude.Value - wayPoint.Latitude) < 0.0000001 && Math.Abs(p.Longitude.Value - wayPoint.Longitude) < 0.0000001);
                            ProcessPOI(filename, db, wayPoint, poi);
                            db.SaveChanges();
                        }

                        poisRead++;
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"Importing waypoint failed: {ex}", "Error");
                    // On failure the count from before this waypoint is returned, so a waypoint
                    // that failed is not counted.
                    return poisRead;
                }
            }
            return poisRead;
        }

        public static void ProcessPOI(string filename, GpxDataModel db, GpxWayPoint wayPoint, POI poi)
        {
            // The POI's core fields are always overwritten from the waypoint, including on
            // re-import of an existing POI.
            poi.Latitude = wayPoint.Latitude;
            poi.Longitude = wayPoint.Longitude;
            poi.Elevation = wayPoint.Elevation;
            poi.Name = wayPoint.Name;
            poi.Description = wayPoint.Description;
            poi.Comment = wayPoint.Comment;
            poi.Address = wayPoint.Address?.StreetAddress;
            // Takes the first structured phone number and falls back to TdmrPhone when none is
            // present.
            poi.Phone = wayPoint.Phones.FirstOrDefault()?.Number ?? wayPoint.TdmrPhone;
            // Uses the absolute URI of the first link that has a Uri.
            poi.WebSite = wayPoint.Links.FirstOrDefault(l => l.Uri != null)?.Uri?.AbsoluteUri;
            poi.HashTags = wayPoint.HashTags;

            // The type is set only when the POI has none yet. An unknown type name creates a new
            // POIType in the context, which is stored by the caller's SaveChanges.
            if (poi.POIType == null && !string.IsNullOrEmpty(wayPoint.Type))
            {
                POIType poiType = db.POITypes.FirstOrDefault(c => c.Name == wayPoint.Type);
                if (poiType == null)
                {
                    poiType = db.POITypes.Create();
                    db.POITypes.Add(poiType);
                    poiType.Name = wayPoint.Type;
                }

                poi.POIType = poiType;
            }

            // If no POI category is available try to copy the file thumbnail to the category
            string thumbnail = TryCopyPOICategoryIcon(filename);
            // Only the first category of the waypoint is used.
            string categoryName = wayPoint.Categories?.FirstOrDefault();

            // As with the type, an existing category on the POI is kept. The file thumbnail is
            // applied only when the category is newly created here.
            if (poi.POICategory == null && !string.IsNullOrEmpty(categoryName))
            {
                POICategory poiCategory = db.POICategories.FirstOrDefault(c => c.Name == categoryName);
                if (poiCategory == null)
                {
                    poiCategory = db.POICategories.Create();
                    db.POICategories.Add(poiCategory);
                    poiCategory.Name = categoryName;
                    if (!string.IsNullOrEmpty(thumbnail))
                    {
                        poiCategory.ThumbnailName = Path.GetFileName(thumbnail);
                    }
                }

                // When the category still has no thumbnail, an embedded Base64 symbol is written
                // to an icon file, and that file's name is used if writing succeeded.
                if (string.IsNullOrEmpty(poiCategory.ThumbnailName) && !string.IsNullOrEmpty(wayPoint.TdmrSymbolBase64))
                {
                    string iconFile = PoiIconImportHelper.SchreibeIconDatei(wayPoint.TdmrSymbolBase64);
                    if (!string.IsNullOrEmpty(iconFile))
                    {
                        poiCategory.ThumbnailName = iconFile;
                    }
                }

                poi.POICategory = poiCategory;
            }

            if (string.IsNullOrEmpty(poi.Name))
            {
                // A POI without a name takes the GPX file name without its extension.
                poi.Name = Path.GetFileNameWithoutExtension(filename);
            }

            // Fehlender Typ: Dateiname bis 8 Zeichen ist ein POI-Typ (Bezeichner = Name),
            // sonst der Standard-Typ "POI".
            if (string.IsNullOrEmpty(wayPoint.Type))
            {
                string fileName = Path.GetFileNameWithoutExtension(filename);
                // For example, "Cafe.gpx" gives "Cafe" (4 characters), so the type named "Cafe" is
                // used. "Restaurants.gpx" (11 characters) falls back to "POI". If no type with
                // that name exists, POIType becomes null, even when it was set earlier.
                if (!string.IsNullOrEmpty(fileName) && fileName.Length <= 8)
                {
                    string typeName = Path.GetFileNameWithoutExtension(filename);
                    poi.POIType = db.POITypes.FirstOrDefault(t => t.Name == typeName);
                }
                else
                {
                    poi.POIType = db.POITypes.FirstOrDefault(t => t.Name == "POI");
                }
            }

            // Only the file name part of the attachment is kept, so any directory in the waypoint
            // is dropped.
            poi.Attachment = !string.IsNullOrEmpty(wayPoint.Attachment) ? Path.GetFileName(wayPoint.Attachment) : null;

            if (!string.IsNullOrEmpty(poi.Attachment))
            {
                TryCopyAttachment(filename, poi);
            }
        }

        private static void TryCopyAttachment(string filename, POI poi)
        {
            try
            {
                if (poi != null && !string.IsNullOrEmpty(poi.Attachment))
                {
                    // The source is looked up next to the GPX file, and the target path comes from
                    // the POI area of the database file store.
                    string attachmentPathname = Path.Combine(Path.GetDirectoryName(filename), Path.GetFileName(poi.Attachment));
                    string attachmentFilename = DatabaseFileHelper.GetPathForNewFile(DatabaseFileKind.POI, poi.Attachment);
                    // The file is copied only when the source exists and the store does not
                    // already hold it. When both exist, the stored file and the attachment name
                    // are left as they are.
                    if (File.Exists(attachmentPathname) && !DatabaseFileHelper.Exists(DatabaseFileKind.POI, poi.Attachment))
                    {
                        File.Copy(attachmentPathname, attachmentFilename, true);
                    }
                    else if (!File.Exists(attachmentPathname))
                    {
                        // When the source file is missing, the attachment reference is cleared, so
                        // the POI does not point at a file that was never stored.
                        poi.Attachment = null;
                    }
                }
            }
            catch (Exception ex)
            {
                // Copy errors are only logged, and the attachment name set by ProcessPOI stays on
                // the POI.
                Trace.WriteLine($"GpxHelper.TryCopyAttachment failed: Attachment: {poi.Attachment} Error: {ex} ", "Error");
            }
        }
    }
}
