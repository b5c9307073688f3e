using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using DorsaTia.Controls;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.ViewModels;
using DorsaTia.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;



namespace DorsaTia.Helpers
{
    public partial class GpxHelper
    {
        /// <summary>
        /// Reads the GPX file asynchronous.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="gpxDataTypeEnum">The GPX data type enum.</param>
        /// <param name="tracks">The tracks.</param>
        /// <param name="routes">The routes.</param>
        /// <param name="db">The database.</param>
        public static async Task ReadGpxFileAsync(string filename, ObservableCollection<TrackViewModel> tracks, ObservableCollection<RouteViewModel> routes, GpxDataTypeEnum gpxDataTypeEnum, GpxDataModel db = null)
        {
            // von Options lesen:
            var waypointOption = (WayPointImportOptionEnum)Settings.Default.WayPointImportOption;

            var nTracksReadCount = 0;
            var nRoutesReadCount = 0;
            var nPOIsReadCount = 0;

            try
            {
                TdmImportHelper.BeginneImport();

                var tracksCollection = new List<TrackViewModel>();      // Liste der eingelesenen Tracks
                var nGpxElementsCount = 0;

                // Read GPX-file completely (load it onto memory), then process all elements
                var nResult = GpxReader.GetNumberOfElements(filename, ref nGpxElementsCount);
                // Returning here still runs the finally block, so Close is called even though Open
                // has not run yet.
                if (nResult == 0) // no items
                    return;

                // The progress range is 0 to nResult + 1. Each imported track segment and each
                // route adds one step.
                ProgressInfoManager.Current.Open(ViewModels.MainViewModel.GetMainWindow(), 0, nResult + 1, 1, DorsaTia.Properties.Resources.Progress_GPXImportActive, null, "ReadGpxFileAsync");

                // Liste durchgehen und alle WayPoints sammeln, so dass die zu Tracks/Routen gewandelt werden können:
                var wayPointContainerTrack = new List<TrackViewModel>();
                TrackViewModel wayPointContainerRoute = null;
                string creator = null;

                byte[] fileBytes = File.ReadAllBytes(filename);
                using (var stream = new MemoryStream(fileBytes))
                {
                    var reader = new GpxReader(stream);

                    while (true)
                    {
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                            break;

                        reader.Read();

                        // Creator is taken on every read, before the end check. This way the route
                        // branch below always sees the file's creator when deciding how to import.
                        creator = reader.Attributes?.Creator;

                        if (reader.ObjectType == GpxObjectType.None)
                            break; // EOF

                        if (reader.ObjectType == GpxObjectType.Track && (gpxDataTypeEnum == GpxDataTypeEnum.Track || gpxDataTypeEnum == GpxDataTypeEnum.Undefined))
                        {
                            MainViewModel.Current.ClearTrackAndRouteSelection();

                            // A track ends the current waypoint run. Waypoints that come after it
                            // start a new container, so waypoints separated by a track become
                            // separate tracks or routes.
                            wayPointContainerRoute = null;

                            var tmpList = new List<GpxTrackSegment>();

                            // Only segments with at least two points are kept, so empty or
                            // single-point segments never become tracks. The copy in tmpList keeps
                            // them alive after the track's own list is cleared below.
                            tmpList.AddRange(reader.Track.Segments.Where(s => s.TrackPoints != null && s.TrackPoints.Count > 1));
                            reader.Track.Segments.Clear();
                            foreach (var segment in tmpList)
                            {
                                var firstPoint = segment.TrackPoints.First();

                                // Fehlt der Time-Wert des ersten Track-Points, wird DateTime.Now verwendet.
                                var trackDatum = firstPoint.Time is null ? DateTime.Now : firstPoint.Time.Value;

                                // The colour and the id both use the running position across
                                // existing and pending tracks. For example, 3 tracks already
                                // loaded and 2 read so far give index 5.
                                var color = ColorHelper.GetColor(tracks.Count + tracksCollection.Count);

                                var metadata = new GpxMetadata();
                                metadata.Link = new GpxLink();
                                metadata.Link.Text = "www.route-journal.example";
                                metadata.Link.Href = "https://www.route-journal.example";
                                metadata.Copyright = new GpxCopyright();
                                metadata.Copyright.Author = "Jane Doe";
                                metadata.Copyright.Year = DateTime.Today.Year;

                                var ViewModel = new TrackViewModel(tracks.Count + tracksCollection.Count, trackDatum, metadata, segment, reader.Track, color, filename);

                                tracksCollection.Add(ViewModel);

                                nTracksReadCount++;

                                // DisplayColorHex aus GPX-File interpretieren, wenn nicht leer:
                                if (!String.IsNullOrEmpty(reader.Track.DisplayColorHex) && Settings.Default.IsTrackColoringEnabled == 0)
                                    ViewModel.SetDisplayColorHex(reader.Track.DisplayColorHex);

                                ViewModel.Name.MaxFirstChars(32);

                                // Prozessanzeige
                                ProgressInfoManager.Current.IncrementProgress("ReadGpxFileAsync");

                                // A cancel here returns before the pending tracks in
                                // tracksCollection are added to tracks. Only routes and waypoint
                                // containers handled earlier remain.
                                if (ProgressInfoManager.Current.IsCancellationRequested)
                                    return;

                                if (!ViewModel.HasTrackMetrics)
                                {
                                    // Metrics are computed only when the segment did not already
                                    // supply them. Listeners are told once the values exist.
                                    await ViewModel.CalculateMetrics();
                                    Messenger.Default.Send(new TrackMetricsChangedMessage(ViewModel));
                                }

                                ViewModel = null;
                            }
                        }
                        else if (reader.ObjectType == GpxObjectType.Route && (gpxDataTypeEnum == GpxDataTypeEnum.Route || gpxDataTypeEnum == GpxDataTypeEnum.Undefined))
                        {
                            // The same applies to a route: waypoints after it go into a fresh
                            // container.
                            wayPointContainerRoute = null;

                            // routing overlays are not imported:
                            if (reader.Route.IsRoutingOverlay == false)
                            {
                                MainViewModel.Current.ClearTrackAndRouteSelection();

                                // Routes with more than 256 points from any other creator go
                                // through ImportLongRoute. Routes this program wrote itself, or
                                // short ones, are built directly.
                                if (!GpxWriter.IsCreatorDorsaTia(creator) && reader.Route?.RoutePoints?.Count > 256)
                                {
                                    var route = ImportLongRoute(reader.Route, filename, creator);

                                    if (route != null)
                                    {
                                        // The new route sorts one above the highest existing
                                        // SortingId, and its colour follows that id.
                                        route.SortingId = routes.Count > 0 ? routes.Select(r => r.SortingId).Max() + 1 : 0;
                                        route.Color = ColorHelper.GetColor(route.SortingId);
                                        route.IsSelected = true;
                                        routes.Add(route);
                                    }
                                }
                                else
                                {
                                    var routeViewModel = new RouteViewModel(routes.Count, reader.Route, filename, creator);

                                    if (routeViewModel is not null)
                                    {
                                        routeViewModel.IsSelected = true;
                                        routes.Add(routeViewModel);
                                    }
                                }

                                // Routes are counted and advance the progress even when
                                // ImportLongRoute returns null.
                                nRoutesReadCount++;
                                ProgressInfoManager.Current.IncrementProgress("ReadGpxFileAsync");

                                if (ProgressInfoManager.Current.IsCancellationRequested)
                                    return;
                            }
                        }
                        else if (reader.ObjectType == GpxObjectType.WayPoint && (gpxDataTypeEnum == GpxDataTypeEnum.WayPoint || gpxDataTypeEnum == GpxDataTypeEnum.Undefined))
                        {
                            if (waypointOption == WayPointImportOptionEnum.TreatAsPOIs)
                            {
                                // The running POI count goes in and comes back updated, so it adds
                                // up across every waypoint in the file.
                                nPOIsReadCount = GpxHelper.ImportPOIs(filename, db, reader, nPOIsReadCount, nResult, false);

                                // The icon, type and category managers are refreshed after each
                                // waypoint so that newly created POI kinds show up.
                                POIIconManager.Current.RefreshAllIcons(); POITypeManager.Current.Refresh(); POICategoryManager.Current.Refresh();
                            }
                            else if (waypointOption != WayPointImportOptionEnum.Ignore)
                            {
                                // The first waypoint after the start or after a track or route
                                // opens a new container. Later waypoints are appended to it.
                                if (wayPointContainerRoute == null)
                                {
                                    wayPointContainerRoute = new TrackViewModel();
                                    wayPointContainerRoute.Name = "Track " + DateTime.Today.ToString("dd.MM.yyyy");
                                    wayPointContainerTrack.Add(wayPointContainerRoute);
                                }

                                // construct a FakeTrack from all WayPoints
                                wayPointContainerRoute.Segment.TrackPoints.Add(GpxTrackPoint.FromWayPoint(reader.WayPoint));

                                // ask the user to merge points
                                if (waypointOption == WayPointImportOptionEnum.AskUser)
                                    Messenger.Default.Send(new EmbeddedWayPointsFoundMessage(wayPointContainerRoute.GUID, reader.WayPoint));
                            }
                        }
                    }

                    // The database view is refreshed only if at least one POI was imported.
                    if (nPOIsReadCount > 0)
                        Messenger.Default.Send(new RefreshDatabaseViewMessage());

                    // By default, "select" our first track
                    if (tracksCollection != null)
                    {
                        ViewModels.MainViewModel.Current.ClearTrackAndRouteSelection();

                        foreach (var t in tracksCollection)
                        {
                            // With more than one track from the file, the tracks are cut loose
                            // from the source path, so deleting one of them leaves the GPX file in
                            // place.
                            if (nTracksReadCount > 1)
                                t.GpxSourceFilePath = null; // if we import multiple tracks, if the user deletes one of those, we dont delete the GPX-File itself.

                            // Every track is added unselected first, then only the first one is
                            // selected. This keeps the selection to a single track.
                            t.IsSelected = false;
                            tracks.Add(t);
                        }
                        if (tracksCollection?.Any() == true)
                            tracksCollection.First().IsSelected = true;
                    }

                    // Containers are turned into tracks or routes only for these two options.
                    // AskUser leaves the decision to whoever handles the messages.
                    if (waypointOption == WayPointImportOptionEnum.TreatAsTracks ||
                        waypointOption == WayPointImportOptionEnum.TreatAsRoutes)
                    {
                        if (wayPointContainerTrack.Any())
                        {
                            foreach (var t in wayPointContainerTrack)
                            {
                                if (waypointOption == WayPointImportOptionEnum.TreatAsTracks)
                                { 
                                    // The colour index is tracks.Count taken before the add, so
                                    // each container gets the next colour.
                                    t.Color = ColorHelper.GetColor(tracks.Count);
                                    tracks.Add(t);
                                }
                                else if (waypointOption == WayPointImportOptionEnum.TreatAsRoutes)
                                {
                                    var temp = RoutingHelper.ConvertTrackToRoute(t, 0, 29);

                                    if (temp != null)
                                    {
                                        temp.Name = "Route " + DateTime.Today.ToString("dd.MM.yyyy");
                                        routes.Add(temp);
                                    }
                                }
                            }
                        }
                    }

                    reader = null;
                }
                // Embedded details are taken over from the raw bytes whenever the routes
                // collection holds any routes, not only routes from this file.
                if (routes != null && routes.Count > 0)
                    TdmImportHelper.UebernehmeEingebetteteAngaben(fileBytes);

                tracksCollection = null;
                wayPointContainerTrack = null;
                wayPointContainerRoute = null;
                fileBytes = null;
            }
            catch (FormatException ex)
            {
                // File is Invalid (Untrusted)
                throw new FormatException(
                    "GPX file contains invalid elements: " + filename + " Element: " + ex.Message, ex
                );
            }
            catch (Exception ex)
            {
                // All other errors are only logged and the import ends quietly. Whatever was added
                // to tracks or routes before the error stays there.
                Trace.WriteLine($"ReadGpxFile failed: Filename: {filename} Error: {ex}");
            }
            finally
            {
                // The progress window is closed on every path, including the early returns and
                // both exceptions.
                ProgressInfoManager.Current.Close(false, "ReadGpxFileAsync");
            }
        }
    }   // **/ readGpxFile

    /// <summary>
    /// Lazy GPX file reader in support of Export / ToGeoJson and other features that require a single GPX element from
    /// a file potentially containing hundreds or thousands of them.
    /// All failures are swallowed and logged - these are intentionally best-effort reads.
    /// </summary>
    public static class LazyGpxLoader
    {
        /// <summary>
        /// Lazy reader for a track element only.
        /// </summary>
        /// <param name="filename">Absolute path to the GPX file.</param>
        /// <param name="index">Zero-based index among usable track segments.</param>
        /// <param name="name">Expected track name; takes priority over index when not empty.</param>
        /// <returns>
        /// Bundled result of the chosen track and one of its usable segments; null when the file
        /// could not be read or no track is usable.
        /// </returns>
        public static GpxTrackReadResult ReadTrack(string filename, int index, string name)
        {
            // A missing file yields null without attempting a read.
            if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
                return null;

            var candidates = new List<GpxTrackReadResult>();

            // Every track in the file is scanned. The callback never stops early, because a name
            // match may appear after the index position.
            ReadCore(filename, reader =>
            {
                if (reader.ObjectType != GpxObjectType.Track || reader.Track == null)
                    return true; // keep reading, no usable track here

                var gpxTrack = reader.Track;
                // The index counts usable segments across all tracks in file order. For example,
                // track A with 2 usable segments and track B with 1 give B's segment index 2. A
                // track with several segments adds one candidate per segment, each carrying the
                // same track.
                foreach (var segment in gpxTrack.Segments.Where(s => s.TrackPoints != null && s.TrackPoints.Count > 1).ToList())
                    candidates.Add(new GpxTrackReadResult(gpxTrack, segment));

                return true;
            });

            // Name beats index.
            return Select(candidates, index, name, r => r.Track.Name);
        }

        /// <summary>
        /// Lazy reader for a route element only.
        /// </summary>
        /// <param name="filename">Absolute path to the GPX file.</param>
        /// <param name="index">Zero-based index among usable routes.</param>
        /// <param name="name">Expected route name; takes priority over index when not empty.</param>
        /// <returns>The matching route or null when the file could not be read / no route is usable.</returns>
        public static GpxRoute ReadRoute(string filename, int index, string name)
        {
            if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
                return null;

            var candidates = new List<GpxRoute>();

            ReadCore(filename, reader =>
            {
                // Routing overlays are skipped, so the index counts only non-overlay routes.
                if (reader.ObjectType == GpxObjectType.Route && reader.Route != null &&
                    reader.Route.IsRoutingOverlay == false)
                {
                    candidates.Add(reader.Route);
                }

                return true;
            });

            // Routes match on their own name. Tracks match on the track name, so several segments
            // of one track share that name and the first of them wins.
            return Select(candidates, index, name, r => r.Name);
        }

        /// <summary>
        /// Lazy reader for the GPX Creator (Signature) attribute only.
        /// </summary>
        /// <param name="filename">Absolute path to the GPX file.</param>
        /// <returns>
        /// Creator signature when one is present; null on file-read failure or when the file
        /// has no signature.
        /// </returns>
        public static string ReadCreator(string filename)
        {
            if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
                return null;

            try
            {
                // No Read call is made. The creator comes from the root attributes available right
                // after the reader is built.
                var fileBytes = File.ReadAllBytes(filename);
                using var stream = new MemoryStream(fileBytes);
                using var reader = new GpxReader(stream);

                return reader.Attributes?.Creator;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("LazyGpxLoader.ReadCreator failed: {0}: {1}", filename, ex), "Error");
            }

            return null;
        }

        /// <summary>
        /// Selection order: an exact, case-sensitive name match; then an in-range index; then the
        /// first candidate. For example, name "X" not found with index 5 and 3 candidates returns
        /// candidates[0]. The result is null only when there are no candidates.
        /// </summary>
        private static T Select<T>(List<T> candidates, int index, string name, Func<T, string> nameOf)
            where T : class
        {
            if (candidates.Count == 0)
                return null;

            if (!string.IsNullOrEmpty(name))
            {
                var byName = candidates.FirstOrDefault(c => string.Equals(nameOf(c), name, StringComparison.Ordinal));
                if (byName != null)
                    return byName;
            }

            if (index >= 0 && index < candidates.Count)
                return candidates[index];

            return candidates[0];
        }

        private static void ReadCore(string filename, Func<GpxReader, bool> onObject)
        {
            try
            {
                var fileBytes = File.ReadAllBytes(filename);
                using var stream = new MemoryStream(fileBytes);
                using var reader = new GpxReader(stream);

                // Reading stops at the reader's end, at an object of type None, or when the
                // callback returns false.
                while (reader.Read())
                {
                    if (reader.ObjectType == GpxObjectType.None)
                        break;

                    if (!onObject(reader))
                        break;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("LazyGpxLoader.ReadCore failed: {0}: {1}", filename, ex), "Error");
            }
        }
    }   // **/ LazyGpxLoader

    /// <summary>
    /// Pairs a track with one of its usable segments.
    /// </summary>
    public class GpxTrackReadResult
    {
        /// <param name="track">The matching <see cref="DorsaTia.Core.Gpx.GpxTrack"/>.</param>
        /// <param name="segment">A segment of <paramref name="track"/> that has displayable points.</param>
        public GpxTrackReadResult(GpxTrack track, GpxTrackSegment segment)
        {
            Track = track;
            Segment = segment;
        }

        /// <summary>The track loaded.</summary>
        public GpxTrack Track { get; }

        /// <summary>The displayable segment of the track.</summary>
        public GpxTrackSegment Segment { get; }
    }   // **/ GpxTrackReadResult
}   // **/ namespace
