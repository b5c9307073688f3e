/*
 * Describes one stored GPX track as returned in listings: identity, owner, texts, metrics, sharing
 * token and the SAS URI for the file. Filename builds the storage name from ItemId, and
 * GetDownloadFilename builds a cleaned download name from a display name and token, as RouteInfo
 * does, but with the "Track-" prefix.
 */
using System;

namespace DorsaTia.Contracts
{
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

        /// <summary>
        /// True when the entry names both the file (ItemId) and the address to fetch it from (SasUri).
        /// </summary>
        public bool IsValid => !String.IsNullOrEmpty(ItemId) && !String.IsNullOrEmpty(SasUri);

        public int? Difficulty { get; set; }
        public double? Distance { get; set; }
        public double? Duration { get; set; }
        public double? Curviness { get; set; }
        public double? Mountainousness { get; set; }
        public bool? IsRoundTrip { get; set; }
        public bool? IsMountainous { get; set; }

        public string TargetDevice { get; set; }

        /// <summary>
        /// Example: ItemId "7" gives "Track-7.gpx". An empty ItemId gives null.
        /// </summary>
        public string Filename
        {
            get
            {
                if(!String.IsNullOrEmpty(ItemId))
                {
                    return $"Track-{ItemId}.gpx";
                }

                return null;
            }
        }

        /// <summary>
        /// Both arguments must be non-empty or ArgumentNullException is thrown. Example: name
        /// "Run/Loop?" and token "t1" give "Track-RunLoop-t1.gpx". The cleaning applies to the
        /// whole name, so a token containing a comma, colon or slash loses those characters too.
        /// </summary>
        public static string GetDownloadFilename(string name, string token)
        {
            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }
            
            if (String.IsNullOrEmpty(token))
            {
                throw new ArgumentNullException(nameof(token));
            }

            return FilenameHelper.RemoveInvalidCharactersFromFilename($"Track-{name}-{token}.gpx");
        }
    }
}
