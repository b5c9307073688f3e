using System;
using System.Linq;
using System.IO;
using System.IO.Compression;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Licensing;

namespace DorsaTia.Core.Contracts
{
    /// <summary>
    /// Removes characters that are not valid in paths or file names; other characters are kept in
    /// their original order.
    /// </summary>
    internal static class FilenameHelper
    {
        public static string RemoveInvalidCharactersFromPath(string path)
        {
            // Adds separators and punctuation to the platform list so the result does not depend
            // on the OS.
            var invalidChars = Path.GetInvalidPathChars().ToList();
            invalidChars.Add('/');
            invalidChars.Add(':');
            invalidChars.Add(';');
            invalidChars.Add('?');
            invalidChars.Add(',');
            if (!string.IsNullOrEmpty(path))
            {
                // Replacing only when a match exists skips one pass per character for clean input.
                bool retVal = path.Any(c => invalidChars.Contains(c));
                if (retVal)
                {
                    foreach (var c in invalidChars)
                    {
                        string s1 = c.ToString();
                        path = path.Replace(s1, "");
                    }
                }
                return path;
            }
            else
            {
                // Null or empty input throws. A string made entirely of invalid characters does
                // not throw here and comes back empty.
                throw new ArgumentOutOfRangeException("Path not valid: " + path);
            }
        }
        public static string RemoveInvalidCharactersFromFilename(string filename)
        {
            var invalidChars = Path.GetInvalidFileNameChars().ToList();
            invalidChars.Add('/');
            // The backslash is added as well, because Linux does not list it as invalid in file
            // names.
            invalidChars.Add('\\');
            invalidChars.Add(':');
            invalidChars.Add(';');
            invalidChars.Add('?');
            invalidChars.Add(',');
            if (!string.IsNullOrEmpty(filename))
            {
                bool retVal = filename.Any(c => invalidChars.Contains(c));
                if (retVal)
                {
                    foreach (var c in invalidChars)
                    {
                        string s1 = c.ToString();
                        filename = filename.Replace(s1, "");
                    }
                }
                return filename;
            }
            else
            {
                throw new ArgumentOutOfRangeException("Filename not valid: " + filename);
            }
        }
    }
    /// <summary>
    /// Type and metadata of an uploaded GPX item.
    /// </summary>
    public class GpxItemInfo
    {
        public GpxItemType Type { get; set; }
        public GpxMetadata Metadata { get; set; }
        public GpxItemInfo()
        {
        }
    }
    /// <summary>
    /// One request type for every GPX item action; which fields matter depends on Action.
    /// </summary>
    public class GpxItemRequest
    {
        public enum ActionEnum
        {
            Undefined = 0,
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
        public string ItemId { get; set; }
        public bool IsPrivate { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string SharingToken { get; set; }
        public string Comment { get; set; }
        public GpxItemInfo ItemInfo { get; set; }
        /// <summary>
        /// Toc goes with uploads; null is allowed for other actions.
        /// </summary>
        public string[] Toc { get; set; }
        public string ISOCode { get; set; }
        public string HashTags { get; set; }
        public string Country { get; set; }
        /// <summary>
        /// Not nullable, so an unset position arrives as 0,0.
        /// </summary>
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public SearchTypesEnum SearchType { get; set; }
        public SearchParameters SearchParameters { get; set; }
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
        public GpxItemRequest()
        {
        }
    }
    public class GpxItemResponse
    {
        public string InfoText { get; set; }
        public bool HasInfoText => !string.IsNullOrEmpty(InfoText);
        public string Error { get; set; }
        public bool HasError => !string.IsNullOrEmpty(Error);
        public string Url { get; set; }
        public bool HasUrl => !string.IsNullOrEmpty(Url);
        public TrackInfo[] TrackInfos { get; set; }
        public RouteInfo[] RouteInfos { get; set; }
        public SearchMetaData SearchMetaData { get; set; }
        public GpxItemResponse()
        {
        }
    }
#if LIZENZ_DTO_WIEDERHOLUNG // Wiederholung von LicenseInfo, LicenseRequest, LicenseResponse aus DorsaTia.Core.Licensing (dort gebaut, von LicenseManager, CloudLicenseService und 013 benutzt); bleibt aus dem Build.
    /// <summary>
    /// License record. Dates are kept as strings and parsed when they are read.
    /// </summary>
    public class LicenseInfo
    {
        public int Serial { get; set; }
        public string CreatedAt { get; set; }
        public string InstalledAt { get; set; }
        public string LicenseKey { get; set; }
        public string SHA1 { get; set; }
        public string WindowsUserName { get; set; }
        public string Machine { get; set; }
        public string MacAddress { get; set; }
        public string IPAddress { get; set; }
        public string TDVersion { get; set; }
        public int ValidDays { get; set; }
        public int? UploadLimit { get; set; }
        /// <summary>
        /// Days left = ValidDays minus the whole days since installation. Example: 30 valid days,
        /// installed 12 days ago, gives 18. Null if the license was never installed. An unparsable
        /// date throws FormatException.
        /// </summary>
        public int? RemainingDays
        {
            get
            {
                int? retVal = null;
                if (!string.IsNullOrEmpty(InstalledAt))
                {
                    DateTime final = DateTime.Parse(InstalledAt);
                    // The cast drops fractional days, and the result goes negative once the
                    // license is past its end.
                    retVal = ValidDays - (int)(DateTime.Today - final).TotalDays;
                }
                return retVal;
            }
        }
        /// <summary>
        /// Both flags are false, never null, when RemainingDays is null, so a license that was
        /// never installed is neither valid nor expired.
        /// </summary>
        public bool? IsValid => RemainingDays.HasValue && RemainingDays.Value > 0;
        public bool? HasExpired => RemainingDays.HasValue && RemainingDays.Value <= 0;
        public LicenseInfo()
        {
        }
    }
    public class LicenseRequest
    {
        public enum ActionEnum
        {
            Undefined = 0,
            Check,
            Add,
            Delete,
            Update,
            Invalidate,
            Activate,
            Login,
            Restore,
            CheckV7,
            Credentials,
            RegistrationDate
        }
        public ActionEnum Action { get; set; }
        public string Culture { get; set; }
        public UserInfo UserInfo { get; set; }
        public LicenseInfo LicenseInfo { get; set; }
        public LicenseRequest()
        {
        }
    }
    public class LicenseResponse
    {
        public string InfoText { get; set; }
        public bool HasInfoText => !string.IsNullOrEmpty(InfoText);
        public string Error { get; set; }
        public bool HasError => !string.IsNullOrEmpty(Error);
        public LicenseInfo LicenseInfo { get; set; }
        public UserInfo UserInfo { get; set; }
        public LicenseResponse()
        {
        }
    }
#endif
    public class RouteInfo
    {
        public bool IsPrivate { get; set; }
        public string ItemId { get; set; }
        public string UserName { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Comment { get; set; }
        public string HashTags { get; set; }
        public string Metrics { get; set; }
        public string SharingToken { get; set; }
        public string CreatedAt { get; set; }
        public string SasUri { get; set; }
        public int? Difficulty { get; set; }
        public double? Distance { get; set; }
        public double? Duration { get; set; }
        public double? Curviness { get; set; }
        public double? Mountainousness { get; set; }
        public bool? IsRoundTrip { get; set; }
        public bool? IsMountainous { get; set; }
        public string TargetDevice { get; set; }
        public string ExportFormat { get; set; }
        /// <summary>
        /// Storage name derived from ItemId only; null until the item has an id.
        /// </summary>
        public string Filename
        {
            get
            {
                if (!string.IsNullOrEmpty(ItemId))
                {
                    return "Route-" + ItemId + ".gpx";
                }
                else
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Used for downloads. Null or empty inputs throw, and invalid characters are stripped from
        /// the whole result, including the name.
        /// </summary>
        public static string GetDownloadFilename(string name, string token)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }
            if (string.IsNullOrEmpty(token))
            {
                throw new ArgumentNullException("token");
            }
            return FilenameHelper.RemoveInvalidCharactersFromFilename($"Route-{name}-{token}.gpx");
        }
        public RouteInfo()
        {
        }
    }
    public class SearchMetaData
    {
        public CountryMetaData[] Countries { get; set; }
        public string[] HashTags { get; set; }
        public SearchMetaData()
        {
        }
    }
    /// <summary>
    /// Filter set for searching shared routes and tracks.
    /// </summary>
    public class SearchParameters
    {
        public SearchTypesEnum SearchType { get; set; }
        public string Name { get; set; }
        public string HashTag { get; set; }
        public string SharingToken { get; set; }
        public string UserName { get; set; }
        public string Country { get; set; }
        public int? Difficulty { get; set; }
        public double? DistanceLowerBound { get; set; }
        public double? DistanceUpperBound { get; set; }
        public GpxBounds MapBounds { get; set; }
        public bool? IsMountainous { get; set; }
        public bool? IsRoundTrip { get; set; }
        /// <summary>
        /// Valid only when a search type is set and at least one criterion is given. Example: only
        /// a lower distance bound gives false. A Difficulty of zero does not count as a criterion.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (SearchType != 0)
                {
                    if (!(string.IsNullOrEmpty(Name) && string.IsNullOrEmpty(HashTag) && string.IsNullOrEmpty(SharingToken) && string.IsNullOrEmpty(UserName) && string.IsNullOrEmpty(Country)) || (Difficulty.HasValue && Difficulty.Value > 0) || MapBounds != null || IsMountainous.HasValue || IsRoundTrip.HasValue)
                    {
                        return true;
                    }
                    // A distance filter counts only when both bounds are set.
                    return DistanceLowerBound.HasValue && DistanceUpperBound.HasValue;
                }
                return false;
            }
        }
        public SearchParameters()
        {
        }
    }
    public class TrackInfo
    {
        public bool IsPrivate { get; set; }
        public string ItemId { get; set; }
        public string UserName { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Comment { get; set; }
        public string HashTags { get; set; }
        public string Metrics { get; set; }
        public string SharingToken { get; set; }
        public string CreatedAt { get; set; }
        public string SasUri { get; set; }
        public int? Difficulty { get; set; }
        public double? Distance { get; set; }
        public double? Duration { get; set; }
        public double? Curviness { get; set; }
        public double? Mountainousness { get; set; }
        public bool? IsRoundTrip { get; set; }
        public bool? IsMountainous { get; set; }
        public string TargetDevice { get; set; }
        /// <summary>
        /// Built the same way as the route file name but with a "Track-" prefix, so route and track
        /// files never share a name.
        /// </summary>
        public string Filename
        {
            get
            {
                if (!string.IsNullOrEmpty(ItemId))
                {
                    return "Track-" + ItemId + ".gpx";
                }
                else
                {
                    return null;
                }
            }
        }
        public static string GetDownloadFilename(string name, string token)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }
            if (string.IsNullOrEmpty(token))
            {
                throw new ArgumentNullException("token");
            }
            return FilenameHelper.RemoveInvalidCharactersFromFilename($"Track-{name}-{token}.gpx");
        }
        public TrackInfo()
        {
        }
    }
    public class UsageRequest
    {
        public enum ActionEnum
        {
            Undefined = 0,
            ApplicationStart,
            ApplicationStop
        }
        public ActionEnum Action { get; set; }
        public UserInfo UserInfo { get; set; }
        public LicenseInfo LicenseInfo { get; set; }
        public UsageRequest()
        {
        }
    }
    public class UsageResponse
    {
        public string InfoText { get; set; }
        public bool HasInfoText => !string.IsNullOrEmpty(InfoText);
        public string Error { get; set; }
        public bool HasError => !string.IsNullOrEmpty(Error);
        public LicenseInfo LicenseInfo { get; set; }
        public UserInfo UserInfo { get; set; }
        public UsageResponse()
        {
        }
    }
#if LIZENZ_DTO_WIEDERHOLUNG // Wiederholung von UserInfo, UserRequest, UserResponse aus DorsaTia.Core.Licensing (dort gebaut, von LicenseManager, CloudLicenseService und 013 benutzt); bleibt aus dem Build.
    public class UserInfo
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public string PWH { get; set; }
        public string License { get; set; }
        public string CreatedAt { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Valid needs name, email and password hash; the plain Password property is not checked.
        /// </summary>
        public bool IsValid => !string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(Email) && !string.IsNullOrEmpty(PWH);
        /// <summary>
        /// Uses the current culture and gives null instead of throwing when CreatedAt cannot be
        /// parsed.
        /// </summary>
        public DateTime? CreatedAtDateTime
        {
            get
            {
                if (DateTime.TryParse(CreatedAt, out var result))
                {
                    return result;
                }
                return null;
            }
        }
        public UserInfo()
        {
        }
    }
    public class UserRequest
    {
        public enum ActionEnum
        {
            Undefined = 0,
            Read,
            Check,
            Add,
            Delete,
            UpdateUserName,
            UpdateEmail,
            UpdatePassword,
            CheckUserData
        }
        public ActionEnum Action { get; set; }
        public UserInfo UserInfo { get; set; }
        public UserRequest()
        {
        }
    }
    public class UserResponse
    {
        public string InfoText { get; set; }
        public bool HasInfoText => !string.IsNullOrEmpty(InfoText);
        public string Error { get; set; }
        public bool HasError => !string.IsNullOrEmpty(Error);
        public UserInfo UserInfo { get; set; }
        public UserResponse()
        {
        }
    }
#endif
}
