/*
 * Builds a list entry for one cached GPX file. The constructor reads the file's metadata, then
 * parses the whole file once with GpxReader to count tracks, plain routes, routing overlays and
 * waypoints. Those counts drive the type flags, the localized display texts, the optional
 * breakdown into sub-entries, and the names used for text search. All of this is filled during
 * construction; the search and type-filter methods only read it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;

namespace DorsaTia.App.ViewModels.CacheExplorer;

public class CacheItemViewModel : ViewModelBase
{
    /// <summary>
    /// Holds one entry per track and per plain route, plus one combined waypoint entry, and is
    /// filled only when the file holds more than one item.
    /// </summary>
    public ObservableCollection<CacheSubItemInfo> SubItems { get; } = [];
    /// <summary>
    /// Holds the strings a text search is matched against: the file name first, then every
    /// non-empty track, route (overlays included) and waypoint name.
    /// </summary>
    public List<string> SearchReferences { get; } = [];

    public CacheItemViewModel(FileInfo fileInfo)
    {
        FileName = fileInfo.Name;
        FullName = fileInfo.FullName;
        CreationTime = fileInfo.CreationTime.ToLocalTime();
        LengthBytes = fileInfo.Length;

        // Integer division truncates, so 1536 bytes shows "1 KB", 1048575 shows "1023 KB" and
        // 5000000 shows "4 MB".
        FileSize = LengthBytes < 1024
            ? $"{LengthBytes} Bytes"
            : LengthBytes < 1048576
                ? $"{LengthBytes / 1024} KB"
                : $"{LengthBytes / 1048576} MB";

        // Runs last because the analysis opens the file through FullName and seeds
        // SearchReferences with FileName, so both must already be set.
        AnalyzeGpxFileContent();
    }

    public string FileName { get; }
    public string FullName { get; }
    public DateTime CreationTime { get; }
    public long LengthBytes { get; }
    public string FileSize { get; }

    public string CreationTimeText => Einheiten.DatumZeitLang(CreationTime);

    public bool IsTrack { get; private set; }
    public bool IsRoute { get; private set; }
    public bool IsWayPoints { get; private set; }
    public bool IsRoutingOverlay { get; private set; }
    public bool IsMixed { get; private set; }
    public int NumberOfTracks { get; private set; }
    public int NumberOfRoutes { get; private set; }
    public int NumberOfRoutingOverlays { get; private set; }
    public int NumberOfWayPoints { get; private set; }

    public string NumberOfTracksDisplayText =>
        NumberOfTracks > 0 ? $"{Loc.Instance["Ht_Tracks"]}: {NumberOfTracks}" : string.Empty;

    public string NumberOfRoutesDisplayText =>
        NumberOfRoutes > 0 ? $"{Loc.Instance["Ht_Routes"]}: {NumberOfRoutes}" : string.Empty;

    public string NumberOfWayPointsDisplayText =>
        NumberOfWayPoints > 0 ? $"{Loc.Instance["Ce_WayPoints"]}: {NumberOfWayPoints}" : string.Empty;

    public string NumberOfRoutingOverlaysDisplayText =>
        NumberOfRoutingOverlays > 0 ? $"{Loc.Instance["Ce_RoutingOverlays"]}: {NumberOfRoutingOverlays}" : string.Empty;

    /// <summary>
    /// The checks run in priority order, so an overlay-only file shows the overlay label, and a
    /// file with nothing counted falls through to the empty label.
    /// </summary>
    public string TypeDisplayName
    {
        get
        {
            if (IsRoutingOverlay) return Loc.Instance["Ce_RoutingOverlays"];
            if (IsMixed) return Loc.Instance["Ce_Mixed"];
            if (IsTrack) return Loc.Instance["Ht_Track"];
            if (IsRoute) return Loc.Instance["Ht_Route"];
            if (IsWayPoints) return Loc.Instance["Ce_WayPoints"];
            return Loc.Instance["Ce_Empty"];
        }
    }

    /// <summary>
    /// Routing overlays are not counted: one track plus one waypoint gives 2 and true, while a file
    /// of three overlays gives 0 and false.
    /// </summary>
    public bool HasMultipleItems => NumberOfTracks + NumberOfRoutes + NumberOfWayPoints > 1;

    private void AnalyzeGpxFileContent()
    {
        try
        {
            var tracks = new List<GpxTrack>();
            var routes = new List<GpxRoute>();
            var waypoints = new List<GpxWayPoint>();

            using var stream = File.OpenRead(FullName);
            using var reader = new GpxReader(stream);
            while (reader.Read())
            {
                switch (reader.ObjectType)
                {
                    // The when guards skip objects the reader reports without a populated
                    // instance, so such objects are counted nowhere.
                    case GpxObjectType.Track when reader.Track is not null:
                        tracks.Add(reader.Track);
                        break;
                    case GpxObjectType.Route when reader.Route is not null:
                        routes.Add(reader.Route);
                        break;
                    case GpxObjectType.WayPoint when reader.WayPoint is not null:
                        waypoints.Add(reader.WayPoint);
                        break;
                }
            }

            NumberOfTracks = tracks.Count;
            // A null IsRoutingOverlay counts as a plain route, because only an explicit true marks
            // an overlay.
            NumberOfRoutes = routes.Count(r => r.IsRoutingOverlay != true);
            NumberOfRoutingOverlays = routes.Count(r => r.IsRoutingOverlay == true);
            NumberOfWayPoints = waypoints.Count;

            // A file is mixed when at least two of tracks, plain routes and waypoints are present;
            // overlays never make a file mixed.
            IsMixed = (NumberOfTracks > 0 && NumberOfRoutes > 0)
                      || (NumberOfTracks > 0 && NumberOfWayPoints > 0)
                      || (NumberOfRoutes > 0 && NumberOfWayPoints > 0);
            // At most one of these three flags can be true. A track plus an overlay gives IsTrack
            // true, because overlays are ignored here.
            IsTrack = !IsMixed && NumberOfTracks >= 1 && NumberOfRoutes == 0 && NumberOfWayPoints == 0;
            IsRoute = !IsMixed && NumberOfTracks == 0 && NumberOfRoutes >= 1 && NumberOfWayPoints == 0;
            IsWayPoints = !IsMixed && NumberOfTracks == 0 && NumberOfRoutes == 0 && NumberOfWayPoints >= 1;
            // This is true only when overlays are the sole content, which also keeps IsMixed false
            // for the display name.
            IsRoutingOverlay = NumberOfTracks == 0 && NumberOfRoutes == 0 && NumberOfWayPoints == 0 && NumberOfRoutingOverlays >= 1;
            if (IsRoutingOverlay) IsMixed = false;

            if (HasMultipleItems)
            {
                foreach (var t in tracks)
                {
                    // The point count sums track points over all segments, treating missing
                    // segments or point lists as zero.
                    SubItems.Add(new CacheSubItemInfo
                    {
                        FileName = FileName,
                        FullName = FullName,
                        Name = t.Name ?? string.Empty,
                        Type = CacheSubItemInfo.TypeEnum.Track,
                        TypeDisplayName = Loc.Instance["Ht_Track"],
                        PointCount = t.Segments?.Sum(s => s.TrackPoints?.Count ?? 0) ?? 0
                    });
                }

                // Overlays get no sub-entry of their own.
                foreach (var r in routes.Where(r => r.IsRoutingOverlay != true))
                {
                    SubItems.Add(new CacheSubItemInfo
                    {
                        FileName = FileName,
                        FullName = FullName,
                        Name = r.Name ?? string.Empty,
                        Type = CacheSubItemInfo.TypeEnum.Route,
                        TypeDisplayName = Loc.Instance["Ht_Route"],
                        PointCount = r.RoutePoints?.Count ?? 0
                    });
                }

                // Waypoints are collapsed into one entry, whose name and point count both carry
                // the waypoint total.
                if (NumberOfWayPoints > 0)
                {
                    SubItems.Add(new CacheSubItemInfo
                    {
                        FileName = FileName,
                        FullName = FullName,
                        Name = $"{Loc.Instance["Ce_WayPoints"]}: {NumberOfWayPoints}",
                        Type = CacheSubItemInfo.TypeEnum.WayPoint,
                        TypeDisplayName = Loc.Instance["Ce_WayPoints"],
                        PointCount = NumberOfWayPoints
                    });
                }
            }

            SearchReferences.Add(FileName);
            SearchReferences.AddRange(tracks.Where(i => !string.IsNullOrEmpty(i.Name)).Select(i => i.Name!));
            // Every route is added here, so overlay names stay searchable even though overlays
            // have no sub-entry.
            SearchReferences.AddRange(routes.Where(i => !string.IsNullOrEmpty(i.Name)).Select(i => i.Name!));
            SearchReferences.AddRange(waypoints.Where(i => !string.IsNullOrEmpty(i.Name)).Select(i => i.Name!));
        }
        catch (Exception ex)
        {
            // A failure while reading leaves all counts at zero, so the type reads as empty and
            // the entry can still match a search by its file name.
            DebugLog.Write($"CacheItemViewModel: analysing {FullName} failed: {ex.Message}");
            SearchReferences.Add(FileName);
        }
    }

    public bool MatchesSearchParameters(string searchParameters)
    {
        // A blank or whitespace query matches every entry. Otherwise the entry matches if any
        // reference contains the untrimmed query, ignoring case: "alp" matches "Alpen Tour", but "
        // alp" does not.
        if (string.IsNullOrWhiteSpace(searchParameters)) return true;
        return SearchReferences.Any(i => i.Contains(searchParameters, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// The filters test counts rather than the exclusive flags, so a mixed file containing a track
    /// passes the Track filter. The Route filter ignores overlays, and All or any other value
    /// passes everything.
    /// </summary>
    public bool MatchesTypeFilter(CacheItemTypeFilter filter) => filter switch
    {
        CacheItemTypeFilter.Track => NumberOfTracks > 0,
        CacheItemTypeFilter.Route => NumberOfRoutes > 0,
        CacheItemTypeFilter.Waypoint => NumberOfWayPoints > 0,
        CacheItemTypeFilter.RoutingOverlay => NumberOfRoutingOverlays > 0,
        _ => true
    };
}
