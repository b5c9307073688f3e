/*
 * Builds a list entry for one cached GPX file on disk: the constructor records the file's name,
 * path, creation time and a rounded size text, then reads the file's tracks, routes and way points
 * through GpxHelper. From those counts it sets exactly one type flag or the mixed flag, fills
 * SubItems when the file holds more than one item, and gathers names into SearchReferences.
 * MatchesSearchParameters then filters entries by searching those collected names. A read failure
 * is only traced, so the entry keeps whatever counts were set before the error.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;

using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Models;

using FileInfo = System.IO.FileInfo;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// ViewModel for displaying a cached GPX file
    /// </summary>
    public class CacheItemViewModel : ViewModelBase
    {
        #region Private Fields

        private string fileName;
        private bool isTrack;
        private bool isRoute;
        private bool isWayPoints;
        private bool isRoutingOverlay;
        private bool isMixed;
        private string fullName;
        private DateTime creationTime;
        private string fileSize;
        private int numberOfTracks;
        private int numberOfRoutes;
        private int numberOfRoutingOverlays;
        private int numberOfWayPoints;
        private List<string> searchReferences;
        private ObservableCollection<CacheSubItemInfo> subItems;

        #endregion Private Fields

        #region Public Properties

        public string FileName
        {
            get => fileName;
            set => SetProperty(ref fileName, value);
        }

        public bool IsTrack
        {
            get => isTrack;
            set => SetProperty(ref isTrack, value);
        }

        public bool IsRoute
        {
            get => isRoute;
            set => SetProperty(ref isRoute, value);
        }

        public bool IsWayPoints
        {
            get => isWayPoints;
            set => SetProperty(ref isWayPoints, value);
        }

        public bool IsRoutingOverlay
        {
            get => isRoutingOverlay;
            set => SetProperty(ref isRoutingOverlay, value);
        }

        public bool IsMixed
        {
            get => isMixed;
            set => SetProperty(ref isMixed, value);
        }

        public string FullName
        {
            get => fullName;
            set => SetProperty(ref fullName, value);
        }

        public DateTime CreationTime
        {
            // Converts on read: a local-kind value such as FileInfo.CreationTime comes back
            // unchanged, while a UTC value would be shifted to local time.
            get => creationTime.ToLocalTime();
            set => SetProperty(ref creationTime, value);
        }
        public string FileSize
        {
            get => fileSize;
            set => SetProperty(ref fileSize, value);
        }

        public int NumberOfTracks
        {
            get => numberOfTracks;
            set
            {
                SetProperty(ref numberOfTracks, value);
                OnPropertyChanged(nameof(NumberOfTracksDisplayText));
            }
        }
        /// <summary>
        /// Yields null rather than "Tracks: 0", so a binding can hide the line when the file has no
        /// tracks; the sibling display texts follow the same rule.
        /// </summary>
        public string NumberOfTracksDisplayText
        {
            get
            {
                if (NumberOfTracks > 0)
                {
                    return $"{Properties.Resources.Text_Tracks}: {NumberOfTracks}";
                }

                // Return nothing
                return null;
            }
        }

        public int NumberOfRoutes
        {
            get => numberOfRoutes;
            set
            {
                SetProperty(ref numberOfRoutes, value);
                OnPropertyChanged(nameof(NumberOfRoutesDisplayText));
            }
        }
        public string NumberOfRoutesDisplayText
        {
            get
            {
                if (NumberOfRoutes > 0)
                {
                    return $"{Properties.Resources.Text_Routes}: {NumberOfRoutes}";
                }

                // Return nothing
                return null;
            }
        }

        public int NumberOfRoutingOverlays
        {
            get => numberOfRoutingOverlays;
            set
            {
                SetProperty(ref numberOfRoutingOverlays, value);
                OnPropertyChanged(nameof(NumberOfRoutesDisplayText));
            }
        }
        public string NumberOfRoutingOverlaysDisplayText
        {
            get
            {
                if (NumberOfRoutingOverlays > 0)
                {
                    return $"{Properties.Resources.Text_RoutingOverlays}: {NumberOfRoutingOverlays}";
                }

                // Return nothing
                return null;
            }
        }

        public int NumberOfWayPoints
        {
            get => numberOfWayPoints;
            set
            {
                SetProperty(ref numberOfWayPoints, value);
                OnPropertyChanged(nameof(NumberOfWayPointsDisplayText));
            }
        }
        public string NumberOfWayPointsDisplayText
        {
            get
            {
                if (NumberOfWayPoints > 0)
                {
                    return $"{Properties.Resources.Text_WayPoints}: {NumberOfWayPoints}";
                }

                // Return nothing
                return null;
            }
        }

        /// <summary>
        /// Routing overlays are not counted, so a file with one track and one routing overlay gives
        /// 1 and gets no sub items.
        /// </summary>
        public bool HasMultipleItems => NumberOfTracks + NumberOfRoutes + NumberOfWayPoints > 1;


        /// <summary>
        /// Created on first access, so callers never see a null list.
        /// </summary>
        public List<string> SearchReferences => searchReferences ?? (searchReferences = new List<string>());

        #endregion Public Properties

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fileInfo"></param>
        public CacheItemViewModel(FileInfo fileInfo)
        {
            FileName = fileInfo.Name;
            FullName = fileInfo.FullName;
            CreationTime = fileInfo.CreationTime;

            // Size
            if (fileInfo.Length < 1024)
            {
                FileSize = $"{fileInfo.Length} Bytes";
            }
            else if (fileInfo.Length >= 1024 && fileInfo.Length < 1048576)
            {
                FileSize = $"{fileInfo.Length / 1024} KB";
            }
            else
            {
                FileSize = $"{fileInfo.Length / 1048576} MB";
            }

            // Runs last because the analysis reads FullName and FileName, which must already be
            // set.
            AnalizeGpxFileContent();
        }

        /// <summary>
        /// Analizes the GPX file for containing data
        /// </summary>
        private void AnalizeGpxFileContent()
        {
            try
            {
                // Tracks
                var tracks = GpxHelper.ReadGpxTracksFromGpxFile(FullName);
                NumberOfTracks = tracks.Count;

                // Routes
                var routes = GpxHelper.ReadGpxRoutesFromGpxFile(FullName);
                // Each route is counted exactly once, either as a plain route or as a routing
                // overlay, so the two counts add up to routes.Count.
                NumberOfRoutes = routes.Count(r => r.IsRoutingOverlay == false);
                NumberOfRoutingOverlays = routes.Count(r => r.IsRoutingOverlay == true);

                // Way Points
                var wayPoints = GpxHelper.ReadPOIsFromGpxFile(FullName);
                NumberOfWayPoints = wayPoints.Count;

                // Is Mixed?
                IsMixed = (NumberOfTracks > 0 && NumberOfRoutes > 0) ||
                      (NumberOfTracks > 0 && NumberOfWayPoints > 0) ||
                      (NumberOfRoutes > 0 && NumberOfWayPoints > 0);

                // Decision
                IsTrack = IsMixed != true && NumberOfTracks >= 1 && NumberOfRoutes == 0 && NumberOfWayPoints == 0;
                IsRoute = IsMixed != true && NumberOfTracks == 0 && NumberOfRoutes >= 1 && NumberOfWayPoints == 0;
                IsWayPoints = IsMixed != true && NumberOfTracks == 0 && NumberOfRoutes == 0 && NumberOfWayPoints >= 1;
                // Set only when the file holds routing overlays and nothing else, so it never
                // coincides with IsTrack, IsRoute or IsWayPoints.
                IsRoutingOverlay = NumberOfTracks == 0 && NumberOfRoutes == 0 && NumberOfWayPoints == 0 && NumberOfRoutingOverlays >= 1;

                if (IsRoutingOverlay == true)
                {
                    IsMixed = false; // Should not be displayed as mixed with its type icon
                }

                // Do we have sub items?
                if (HasMultipleItems == true)
                {
                    // Create track sub items
                    foreach (var track in tracks)
                    {
                        // One sub item per track, even when the track has no name.
                        SubItems.Add(new CacheSubItemInfo
                        {
                            FileName = FileName,
                            Name = track.Name,
                            Type = CacheSubItemInfo.TypeEnum.Track,
                            TypeDisplayName = Properties.Resources.Text_Track
                        });
                    }

                    // Create route sub items
                    foreach (var route in routes)
                    {
                        // Iterates the full route list, so routing overlays also appear here as
                        // route sub items whenever the file has multiple items.
                        SubItems.Add(new CacheSubItemInfo
                        {
                            FileName = FileName,
                            Name = route.Name,
                            Type = CacheSubItemInfo.TypeEnum.Route,
                            TypeDisplayName = Properties.Resources.Text_Route
                        });
                    }

                    // Create way point sub items
                    if (numberOfWayPoints > 0)
                    {
                        // All way points share a single summary sub item carrying their count,
                        // instead of one entry each.
                        SubItems.Add(new CacheSubItemInfo
                        {
                            FileName = FileName,
                            Name = $"{Properties.Resources.Text_WayPoints}: {NumberOfWayPoints}",
                            Type = CacheSubItemInfo.TypeEnum.WayPoint,
                            TypeDisplayName = Properties.Resources.Text_WayPoints
                        });
                    }
                }

                // Search References
                if (tracks.Any() == true)
                {
                    // Empty and null names are skipped so they cannot match a search.
                    SearchReferences.AddRange(tracks
                        .Where(i => string.IsNullOrEmpty(i.Name) == false)
                        .Select(i => i.Name));
                }
                if (routes.Any() == true)
                {
                    SearchReferences.AddRange(routes
                        .Where(i => string.IsNullOrEmpty(i.Name) == false)
                        .Select(i => i.Name));
                }
                if (wayPoints.Any() == true)
                {
                    SearchReferences.AddRange(wayPoints
                        .Where(i => string.IsNullOrEmpty(i.Name) == false)
                        .Select(i => i.Name));
                }
                if (IsRoutingOverlay == true)
                {
                    SearchReferences.AddRange(routes
                        .Where(i => string.IsNullOrEmpty(i.Name) == false)
                        .Select(i => i.Name));
                }
                if (SubItems.Any() == true)
                {
                    // Runs after SubItems is filled, so track and route names can enter the list
                    // again, together with the way point summary text.
                    SearchReferences.AddRange(SubItems
                        .Where(i => string.IsNullOrEmpty(i.Name) == false)
                        .Select(i => i.Name));
                }

                // Cleanup
                tracks.Clear();
                tracks = null;
                routes.Clear();
                routes = null;
                wayPoints.Clear();
                wayPoints = null;
            }
            catch (Exception ex)
            {
                // Swallows the error, so the constructor still finishes and the entry stays usable
                // with default or partly set counts.
                Trace.WriteLine($"CacheItemViewModel.AnalizeGpxFileContent failed: {ex}", "Error");
            }
        }

        #endregion Constructor

        #region Bindings

        public ObservableCollection<CacheSubItemInfo> SubItems => subItems ?? (subItems = new ObservableCollection<CacheSubItemInfo>());

        #endregion Bindings

        #region Public Methods

        /// <summary>
        /// Analizes the file content for keywords
        /// </summary>
        /// <param name="searchParameters"></param>
        /// <returns></returns>
        public bool MatchesSearchParameters(string searchParameters)
        {
            // Anything to search?
            if (SearchReferences.IsNullOrEmpty() || string.IsNullOrEmpty(searchParameters))
            {
                // Nope
                return false;
            }

            // Try to find match
            return SearchReferences.Any(i => i.ToLowerInvariant().Contains(searchParameters.ToLowerInvariant()));
        }

        #endregion Public Methods

    }
}
