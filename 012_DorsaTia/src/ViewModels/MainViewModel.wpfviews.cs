using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Models;

namespace DorsaTia.ViewModels
{
    public partial class MainViewModel
    {
        /// <summary>
        /// Track counterpart of UpdateRouteSorting: the position in the ordered sequence becomes the
        /// SortingId and the collection is sorted in place by it. IsTrackSortingActive is set while
        /// the collection moves, so Tracks_CollectionChanged writes no versions and no colours.
        /// </summary>
        private void UpdateTrackSorting(TrackSortingCriteriaEnum selectedTrackSorting, bool isAscending)
        {
            try
            {
                string hashTagFilter = HashTagFilter;

                IOrderedEnumerable<TrackViewModel> orderedTracks = null;
                switch (selectedTrackSorting)
                {
                    case TrackSortingCriteriaEnum.Name:
                        orderedTracks = isAscending ? Tracks.OrderBy(t => t.Name) : Tracks.OrderByDescending(t => t.Name); break;
                    case TrackSortingCriteriaEnum.DateTime:
                        orderedTracks = isAscending ? Tracks.OrderBy(t => t.Date) : Tracks.OrderByDescending(t => t.Date); break;
                    case TrackSortingCriteriaEnum.Duration:
                        orderedTracks = isAscending ? Tracks.OrderBy(t => t.Duration) : Tracks.OrderByDescending(t => t.Duration); break;
                    case TrackSortingCriteriaEnum.Distance:
                        orderedTracks = isAscending ? Tracks.OrderBy(t => t.Distance) : Tracks.OrderByDescending(t => t.Distance); break;
                    case TrackSortingCriteriaEnum.TopSpeed:
                        orderedTracks = isAscending ? Tracks.OrderBy(t => t.TopSpeed) : Tracks.OrderByDescending(t => t.TopSpeed); break;
                    case TrackSortingCriteriaEnum.MaxElevation:
                        orderedTracks = isAscending ? Tracks.OrderBy(t => t.MaxElevation) : Tracks.OrderByDescending(t => t.MaxElevation); break;
                }

                if (orderedTracks != null)
                {
                    int count = 0;
                    foreach (var track in orderedTracks.ToList())
                    {
                        track.SortingId = count++;
                    }

                    IsTrackSortingActive = true;
                    try
                    {
                        Tracks.Sort(t => t.SortingId, new CompareHelperInt());
                    }
                    finally
                    {
                        IsTrackSortingActive = false;
                    }
                }

                HashTagFilter = hashTagFilter;
            }
            catch (Exception ex)
            {
                Trace.Write(string.Format("MainViewModel.UpdateTrackSorting failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Saves a route to the database, given directly or looked up by GUID (the callers' form of
        /// saveRouteToDatabaseAsync, which does the work).
        /// </summary>
        internal Task AddRouteToDatabaseCoreAsync(string guid, RouteViewModel routeViewModel = null, AddRouteToDatabaseAction addRouteAction = null)
        {
            return saveRouteToDatabaseAsync(routeViewModel, guid, addRouteAction);
        }

        /// <summary>
        /// True when the current route has calculated legs; raised again when the route is redrawn.
        /// </summary>
        public bool HasCalculatedPoints => CurrentRoute?.HasCalculatedPoints == true;

        /// <summary>
        /// Remembers where the left button went down on the map, as LocationSearchViewModel does,
        /// so a release at another pixel can be told apart as a pan.
        /// </summary>
        private void OnMapMouseLeftButtonDown(MouseButtonEventArgs args)
        {
            MousePosition = Map != null ? args.GetPosition(Map) : null;
        }

        /// <summary>
        /// Opens the street view popup at the clicked location (map context menu), in the same form
        /// as InfoPopupViewModel opens the snapshot popup, but in normal mode and for no POI.
        /// </summary>
        private void OpenSteetviewPopup(Location location)
        {
            try
            {
                if (location == null)
                {
                    return;
                }

                string lat = location.Latitude.ToString("0,0.000000", CultureInfo.InvariantCulture);
                string lon = location.Longitude.ToString("0,0.000000", CultureInfo.InvariantCulture);
                string pos = lat + "," + lon;
                string url = "https://maps.google.com/?cbll=" + pos + $"&cbp=11,{0},0,0,0&layer=c";

                StreetviewPopupViewModel.POI = null;
                StreetviewPopupViewModel.IsSnapshotMode = false;
                StreetviewPopupViewModel.CurrentLocation = location;
                StreetviewPopupViewModel.StreetViewUrl = url;
                StreetviewPopupViewModel.IsOpen = true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.OpenStreetviewPopup failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// State shared by the frames of one animated video: the main view model that draws the map
        /// and the video helper that collects the frames (read by RenderFrameContext).
        /// </summary>
        private sealed class RenderContext
        {
            public MainViewModel viewModel;
            public VideoHelper videoHelper;
        }

        /// <summary>
        /// Position of the cockpit in the track video; the track worker hands it to
        /// CreateAndShowCockpit and DestroyCockpit. The cockpit is one panel of the main window,
        /// so there is only the one position 0.
        /// </summary>
        private int index = 0;

        /// <summary>
        /// Shows the cockpit for the track video, as the route worker does for routes: read the
        /// settings again and, when the cockpit is switched on, start it with the track length.
        /// </summary>
        private void CreateAndShowCockpit(int cockpitIndex)
        {
            Cockpit.Initialize();
            if (Cockpit.IsEnabled)
            {
                OnPropertyChanged(nameof(AnimationSymbol));
                Cockpit.Start(CurrentTrack != null ? CurrentTrack.Distance : 0);
            }
        }

        /// <summary>
        /// Hides the cockpit shown by CreateAndShowCockpit.
        /// </summary>
        private void DestroyCockpit(int cockpitIndex)
        {
            Cockpit.IsVisible = false;
        }

        /// <summary>
        /// A new, empty line for one segment of the track video; the worker sets colour and width
        /// and adds it to the map.
        /// </summary>
        private MapPolyline NewTrackLine()
        {
            var line = new MapPolyline();
            line.StrokeStartLineCap = System.Windows.Media.PenLineCap.Round;
            line.StrokeEndLineCap = System.Windows.Media.PenLineCap.Round;
            line.StrokeLineJoin = System.Windows.Media.PenLineJoin.Round;
            line.Locations = new LocationCollection();
            line.Tag = CurrentTrack?.GUID;

            return line;
        }

        /// <summary>
        /// Removes the lines the track video has drawn so far (on cancel).
        /// </summary>
        private void ClearCurrentTrackLines()
        {
            Map.ClearChildren<MapPolyline>();
        }
    }
}
