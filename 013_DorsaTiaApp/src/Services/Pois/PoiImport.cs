using System;
using System.Diagnostics;

using DorsaTia.Core.Gpx;
using DorsaTia.Data;
using DorsaTia.Data.Entities;
using DorsaTia.GPIWriterReader;

namespace DorsaTia.App.Services.Pois
{
    /// <summary>
    /// One POI as it comes out of a file, before it has been turned into a <see cref="POI"/> row.
    /// <para/>
    /// Keeping an intermediate shape lets the import dialog show, count and un-tick candidates
    /// without touching the database — and lets the same parsing serve both "show me what is
    /// in this file" and "put it in the database".
    /// </summary>
    public sealed class PoiImportItem
    {
        /// <summary>The unique id of the imported item.</summary>
        public string Guid { get; set; }

        /// <summary>
        /// Each item gets a fresh id at creation, which the POI it turns into keeps as its GUID.
        /// </summary>
        public PoiImportItem()
        {
            Guid = System.Guid.NewGuid().ToString();
        }

        public string? Name { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Elevation { get; set; }
        public string? Address { get; set; }
        public string? Description { get; set; }
        public string? Comment { get; set; }
        public string? Phone { get; set; }
        public string? WebSite { get; set; }
        public string? HashTags { get; set; }
        public string? Source { get; set; }
        public string? TypeName { get; set; }
        public string? CategoryName { get; set; }
        public string? Attachment { get; set; }
        public int? ProximityMeters { get; set; }
        public byte[]? ImageJpeg { get; set; }
        /// <summary>The file this item came from — lets the dialog group the list by file.</summary>
        public string? SourceFile { get; set; }
        /// <summary>The POI's <see cref="POIType"/> icon, when resolvable.</summary>
        public string? IconPath { get; set; }

        /// <summary>
        /// Whether this item has usable coordinates.
        /// <para/>
        /// A <c>0,0</c> point is treated as missing too: a GPX waypoint with no position is
        /// legal and reads as <c>0,0</c>, and a row that cannot be placed on the map would be
        /// a row the user cannot find or edit.
        /// </summary>
        public bool HasLocation
        {
            get
            {
                // Exactly 0,0 counts as no position, since an unpositioned GPX waypoint reads as
                // 0,0; a real point there is excluded too.
                return !double.IsNaN(Latitude)
                       && !double.IsNaN(Longitude)
                       && !(Latitude == 0.0 && Longitude == 0.0);
            }
        }

        /// <summary>
        /// Whether this item carries a Street-Side panorama as a Data-Files-stored
        /// attachment plus the POI's StreetSide source URL.
        /// </summary>
        public bool HasStreetSideImage
        {
            get
            {
                try
                {
                    // The Attachment null check runs first, so the file lookup is never asked
                    // about an empty name.
                    return !string.IsNullOrEmpty(Attachment)
                        && StreetViewImageMarker.IsStreetViewUrl(WebSite)
                        && DatabaseFileHelper.Exists(DatabaseFileKind.POI, Attachment!);
                }
                catch (Exception ex) { Trace.WriteLine($"PoiImportItem.HasStreetSideImage failed: {ex}", "Error"); return false; }
            }
        }

        /// <summary>The on-disk path of the Data-Files attachment, or an empty string.</summary>
        public string AttachmentFullPath
        {
            get { return string.IsNullOrEmpty(Attachment) ? string.Empty : DatabaseFileHelper.Resolve(DatabaseFileKind.POI, Attachment!); }
        }

        /// <summary>The name to show for an unnamed point.</summary>
        public string DisplayName
        {
            // Unnamed points show their coordinates to five decimals, like "47.12345, 8.54321".
            get { return string.IsNullOrWhiteSpace(Name) ? $"{Latitude:F5}, {Longitude:F5}" : Name!; }
        }

        /// <summary>
        /// The <see cref="POI"/> this item becomes, sharing address, description, phone,
        /// extensions and so on. Detached — the caller decides which database it lands in
        /// and when.
        /// </summary>
        public POI ToDetachedPoi()
        {
            var poi = new POI
            {
                GUID = Guid,
                Name = Name,
                Latitude = Latitude,
                Longitude = Longitude,
                Elevation = Elevation,
                Address = Address,
                Description = Description,
                Comment = Comment,
                Phone = Phone,
                WebSite = WebSite,
                HashTags = HashTags,
                Source = Source,
                Attachment = Attachment,
            };
            // The type and category are attached by name only.
            if (!string.IsNullOrWhiteSpace(TypeName)) poi.POIType = new POIType { Name = TypeName };
            // These are new name-only objects, not looked up rows; matching to stored types and
            // categories is left to the caller.
            if (!string.IsNullOrWhiteSpace(CategoryName)) poi.POICategory = new POICategory { Name = CategoryName };
            return poi;
        }
    }

    /// <summary>
    /// How an import files and tags its points.
    /// </summary>
    public sealed class PoiImportOptions
    {
        /// <summary>Copy each POI's file name into its hashtags.</summary>
        public bool CopyFilenameToHashtags { get; set; }

        /// <summary>Add these hashtags to every import.</summary>
        public string? CustomHashtags { get; set; }

        /// <summary>The POI type a file's points are given when they carry none.</summary>
        public string? DefaultTypeName { get; set; }

        /// <summary>The POI category a file's points are filed under when they carry none.</summary>
        public string? DefaultCategoryName { get; set; }
        /// <summary>
        /// Duplicate skipping is on unless an import turns it off.
        /// </summary>
        public bool SkipDuplicates { get; set; } = true;
    }
}
