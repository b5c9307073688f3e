/*
 * Defines a point-of-interest entity stored through Entity Framework data annotations, with an
 * integer key, indexes on name and coordinates, and nullable links to a type and a category. Every
 * stored property's setter passes its backing field to the inherited SetProperty. Read-only
 * members derive display data from the stored values: whether the attachment is an image, which
 * text to show as infos, and which icon to show, fetched from POIIconManager by type first and by
 * category second. The IInfoProvider members expose the same data through the interface,
 * flattening type and category to their names.
 */
using GalaSoft.MvvmLight.Ioc;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;
using DorsaTia.Contracts;
using DorsaTia.Managers;
using DorsaTia.ViewModels;

namespace DorsaTia.DataModel
{
    /// <summary>
    /// Entity class whose IInfoProvider members are implemented explicitly further down, so they
    /// are reachable only through an interface reference.
    /// </summary>
    public class POI : EntityModelBase, IInfoProvider
    {
        /// <summary>
        /// Known type names, compared with POIType.Name; Infos checks TypePhoto to choose between
        /// EXIF data and the web site.
        /// </summary>
        public const string TypeBingMaps = "Bing Maps";
        public const string TypeHEREMaps = "HERE Maps";
        public const string TypeGoogleMaps = "Google Maps";
        public const string TypeGoogleStreetview = "Google Streetview";
        public const string TypeHotel = "Hotel";
        public const string TypePhoto = "Photo";
        public const string TypeALLANEX = "ALLANEX";
        public const string TypeContact = "Contact";
        public const string TypeWOMO = "WOMO";

        [Key]
        public int Id { get; set; }

        [Required]
        private string guid;
        public string GUID
        {
            get { return guid; }
            set { SetProperty(ref guid, value); }
        }

        [Required]
        private string identifier;
        public string Identifier
        {
            get { return identifier; }
            set { SetProperty(ref identifier, value); }
        }

        [Required]
        private string name;
        /// <summary>
        /// Non-unique index IDX_Name; MaxLength caps the column at 256 characters.
        /// </summary>
        [Index("IDX_Name", IsClustered = false, IsUnique = false, Order = 1)]
        [MaxLength(256)]
        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }

        private string address;
        public string Address
        {
            get { return address; }
            set { SetProperty(ref address, value); }
        }

        private int? poiTypeId;
        /// <summary>
        /// Nullable foreign key, so a POI may have no type; members reading POIType then fall back:
        /// Infos to WebSite, ThumbnailType to null, the interface Type to null.
        /// </summary>
        public int? POITypeId
        {
            get { return poiTypeId; }
            set { SetProperty(ref poiTypeId, value); }
        }

        /// <summary>
        /// Virtual so Entity Framework can substitute a proxy that loads the related type on first
        /// access when lazy loading is enabled.
        /// </summary>
        public virtual POIType POIType { get; set; }

        private int? poiCategoryId;
        public int? POICategoryId
        {
            get { return poiCategoryId; }
            set { SetProperty(ref poiCategoryId, value); }
        }

        public virtual POICategory POICategory { get; set; }

        private string description;
        public string Description
        {
            get { return description; }
            set { SetProperty(ref description, value); }
        }

        private string comment;
        public string Comment
        {
            get { return comment; }
            set { SetProperty(ref comment, value); }
        }

        private string phone;
        public string Phone
        {
            get { return phone; }
            set { SetProperty(ref phone, value); }
        }

        private string source;
        public string Source
        {
            get { return source; }
            set { SetProperty(ref source, value); }
        }

        private string webSite;
        public string WebSite
        {
            get { return webSite; }
            set { SetProperty(ref webSite, value); }
        }

        private string exifInfo;
        public string ExifInfo
        {
            get { return exifInfo; }
            set { SetProperty(ref exifInfo, value); }
        }

        private double? latitude;
        /// <summary>
        /// Latitude and Longitude carry separate non-unique indexes; both are nullable, so a POI
        /// can be stored without a position.
        /// </summary>
        [Index("IDX_Latitude", IsClustered = false, IsUnique = false, Order = 2)]
        public double? Latitude
        {
            get { return latitude; }
            set { SetProperty(ref latitude, value); }
        }

        private double? longitude;
        [Index("IDX_Longitude", IsClustered = false, IsUnique = false, Order = 3)]
        public double? Longitude
        {
            get { return longitude; }
            set { SetProperty(ref longitude, value); }
        }

        private double? elevation;
        public double? Elevation
        {
            get { return elevation; }
            set { SetProperty(ref elevation, value); }
        }

        private string originalPathname;
        public string OriginalPathname
        {
            get { return originalPathname; }
            set { SetProperty(ref originalPathname, value); }
        }

        private string attachment;
        public string Attachment
        {
            get { return attachment; }
            set { SetProperty(ref attachment, value); }
        }

        public bool HasImage
        {
            // Case-insensitive extension test: "Trip/IMG_01.JPG" lowers to "trip/img_01.jpg" and
            // yields true, "map.gif" yields false, and null or empty yields false before any
            // lowering runs.
            get { return !string.IsNullOrEmpty(Attachment) && (Attachment.ToLowerInvariant().EndsWith(".jpg") || Attachment.ToLowerInvariant().EndsWith(".jpeg") || Attachment.ToLowerInvariant().EndsWith(".png") || Attachment.ToLowerInvariant().EndsWith(".bmp") || Attachment.ToLowerInvariant().EndsWith(".heic")); }
        }

        private int? rating;
        public int? Rating
        {
            get { return rating; }
            set { SetProperty(ref rating, value); }
        }

        private string hashTags;
        public string HashTags
        {
            get { return hashTags; }
            set { SetProperty(ref hashTags, value); }
        }

        public string Infos
        {
            get
            {
                // With no POIType the null-conditional gives null, which is not equal to "Photo",
                // so WebSite is returned.
                if (POIType?.Name == TypePhoto)
                    return ExifInfo;
                else
                    return WebSite;
            }
        }

        public BitmapImage ThumbnailType
        {
            get
            {
                // The icon manager is asked only when the type names a thumbnail; its
                // TryGetTypeIcon result is returned unchanged.
                if (!string.IsNullOrEmpty(POIType?.ThumbnailName))
                {
                    return POIIconManager.Current.TryGetTypeIcon(POIType);
                }
                return null;
            }
        }

        public BitmapImage ThumbnailCategory
        {
            get
            {
                // Same rule for the category, through TryGetCategoryIcon.
                if (!string.IsNullOrEmpty(POICategory?.ThumbnailName))
                {
                    return POIIconManager.Current.TryGetCategoryIcon(POICategory);
                }
                return null;
            }
        }

        public BitmapImage Thumbnail
        {
            get
            {
                // The type icon wins over the category icon. Each chosen getter runs twice, once
                // for the test and once for the return, so the icon manager is asked twice for the
                // image returned.
                if (ThumbnailType != null)
                    return ThumbnailType;
                if (ThumbnailCategory != null)
                    return ThumbnailCategory;
                return null;
            }
        }

        #region IInfoProvider

        /// <summary>
        /// NotMapped keeps these interface-only members out of the schema; Category and Type hand
        /// out the linked names, null when the link is unset.
        /// </summary>
        [NotMapped]
        string IInfoProvider.GUID => GUID;

        [NotMapped]
        string IInfoProvider.Category => POICategory?.Name;

        [NotMapped]
        string IInfoProvider.Type => POIType?.Name;

        [NotMapped]
        string IInfoProvider.Name => Name;

        [NotMapped]
        string IInfoProvider.Description => Description;

        [NotMapped]
        string IInfoProvider.Address => Address;

        [NotMapped]
        string IInfoProvider.WebSite => WebSite;

        [NotMapped]
        double? IInfoProvider.Latitude => Latitude;

        [NotMapped]
        double? IInfoProvider.Longitude => Longitude;

        [NotMapped]
        string IInfoProvider.HashTags => HashTags;

        #endregion IInfoProvider

    }
}
