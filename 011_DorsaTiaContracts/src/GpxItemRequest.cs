/*
 * One request type for every GPX track and route operation: upload, SAS URI lookup, delete,
 * listing, updates of name, hashtags or privacy, and search. Action chooses the operation, and
 * only the properties that operation needs are filled in. The rest keep their defaults: null for
 * references and nullable values, false for IsPrivate and 0 for the coordinates.
 */
using System;

namespace DorsaTia.Contracts
{
    public class GpxItemRequest
    {
        /// <summary>
        /// Undefined is the zero value, so a request built without setting Action carries
        /// Undefined.
        /// </summary>
        public enum ActionEnum
        {
            Undefined,
            UploadTrack,
            UploadRoute,
            GetSasUriTrack,
            GetSasUriRoute,
            GetSasUriDownloadTrack,
            GetSasUriDownloadRoute,
            DeleteTrack,
            DeleteRoute,
            DeleteAllTracks,
            DeleteAllRoutes,
            GetMyTracks,
            GetMyRoutes,
            GetMyTrackByItemId,
            GetMyRouteByItemId,
            UpdateRouteNameDescriptionHashTags,
            UpdateTrackNameDescriptionHashTags,
            UpdateRoutePrivacy,
            UpdateTrackPrivacy,
            UpdateAllRoutesPrivacy,
            UpdateAllTracksPrivacy,
            RunSearch,
            GetSearchMetaData,
            GetSasUriScenicRoute,
            UploadRouteToScenic
        }

        public ActionEnum Action { get; set; }
        public string Key { get; set; }
        public string KeyFreeEdition { get; set; }
        public string ItemId { get; set; }
        /// <summary>
        /// Items default to public unless a caller sets this to true.
        /// </summary>
        public bool IsPrivate { get; set; } = false;
        public string Name { get; set; }
        public string Description { get; set; }
        public string SharingToken { get; set; }
        public string Comment { get; set; }
        public GpxItemInfo ItemInfo { get; set; }
        public string[] Toc { get; set; }
        public string ISOCode { get; set; }
        public string HashTags { get; set; }
        public string Country { get; set; }
        /// <summary>
        /// Latitude and Longitude are not nullable, so a request without coordinates sends 0 for
        /// both.
        /// </summary>
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        /// <summary>
        /// This sits beside SearchParameters.SearchType, and both can be set on the same request.
        /// </summary>
        public SearchTypesEnum SearchType { get; set; }
        public SearchParameters SearchParameters { get; set; }
        /// <summary>
        /// The metrics are nullable, so null means not given, which differs from an explicit zero
        /// distance or difficulty.
        /// </summary>
        public bool? IsRoundtrip { get; set; }
        public bool? IsMountainous { get; set; }
        public int? Difficulty { get; set; }
        public double? Distance { get; set; }
        public double? Duration { get; set; }
        public double? ElevationDeltaUp { get; set; }
        public double? ElevationDeltaDown { get; set; }
        public double? ElevationDeltaTotal { get; set; }
        public double? MaxElevation { get; set; }
        public double? AverageSpeed { get; set; }
        public double? TopSpeed { get; set; }
        public double? CurvesTotal { get; set; }
        public double? Curviness { get; set; }
        public double? Mountainousness { get; set; }

        public string TargetDevice { get; set; }
        public string ExportFormat { get; set; }
    }
}
