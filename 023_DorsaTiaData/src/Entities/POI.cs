/*
 * Model for a point of interest with optional coordinates, an attachment, and links to a type and
 * a category. Scalar fields raise PropertyChanged through SetProperty, while the POIType and
 * POICategory objects are plain properties with no notification. Display helpers read the linked
 * type's name to choose which text to show.
 */
using System;

namespace DorsaTia.Data.Entities
{
    public sealed class POI : EntityModelBase
    {
        /// <summary>
        /// Known type names. In this class, only TypePhoto is compared, against POIType.Name in
        /// Infos.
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

        private int _id;
        private string _guid;
        private string _identifier;
        private string _name;
        private string _address;
        private int? _poiTypeId;
        private int? _poiCategoryId;
        private string _description;
        private string _comment;
        private string _phone;
        private string _source;
        private string _webSite;
        private string _exifInfo;
        private double? _latitude;
        private double? _longitude;
        private double? _elevation;
        private string _originalPathname;
        private string _attachment;
        private int? _rating;
        private string _hashTags;

        #region Properties

        public int Id { get => _id; set => SetProperty(ref _id, value); }

        public string GUID { get => _guid; set => SetProperty(ref _guid, value); }

        public string Identifier { get => _identifier; set => SetProperty(ref _identifier, value); }

        public string Name { get => _name; set => SetProperty(ref _name, value); }

        public string Address { get => _address; set => SetProperty(ref _address, value); }

        /// <summary>
        /// The id and the POIType object below are set independently, and nothing here keeps them
        /// matching.
        /// </summary>
        public int? POITypeId { get => _poiTypeId; set => SetProperty(ref _poiTypeId, value); }

        public int? POICategoryId { get => _poiCategoryId; set => SetProperty(ref _poiCategoryId, value); }

        public string Description { get => _description; set => SetProperty(ref _description, value); }

        public string Comment { get => _comment; set => SetProperty(ref _comment, value); }

        public string Phone { get => _phone; set => SetProperty(ref _phone, value); }

        public string Source { get => _source; set => SetProperty(ref _source, value); }

        public string WebSite { get => _webSite; set => SetProperty(ref _webSite, value); }

        public string ExifInfo { get => _exifInfo; set => SetProperty(ref _exifInfo, value); }

        public double? Latitude { get => _latitude; set => SetProperty(ref _latitude, value); }

        public double? Longitude { get => _longitude; set => SetProperty(ref _longitude, value); }

        public double? Elevation { get => _elevation; set => SetProperty(ref _elevation, value); }

        public string OriginalPathname { get => _originalPathname; set => SetProperty(ref _originalPathname, value); }

        public string Attachment { get => _attachment; set => SetProperty(ref _attachment, value); }

        public int? Rating { get => _rating; set => SetProperty(ref _rating, value); }

        public string HashTags { get => _hashTags; set => SetProperty(ref _hashTags, value); }

        /// <summary>
        /// Setting this raises no PropertyChanged, so bindings to Infos are not told when the type
        /// object is swapped.
        /// </summary>
        public POIType POIType { get; set; }

        public POICategory POICategory { get; set; }

        /// <summary>
        /// Only a null coordinate fails this check, so 0,0 counts as a location.
        /// </summary>
        public bool HasLocation => Latitude.HasValue && Longitude.HasValue;

        public bool HasImage => DatabaseFileHelper.IsImageFile(Attachment);

        /// <summary>
        /// A type named Photo, in any letter case, shows the EXIF text, and any other type shows
        /// the website. When POIType is null, the name is null, the comparison is false, and
        /// WebSite is returned.
        /// </summary>
        public string Infos => string.Equals(POIType?.Name, TypePhoto, StringComparison.OrdinalIgnoreCase)
            ? ExifInfo
            : WebSite;

        /// <summary>
        /// Always resolves with the POI kind, unlike tracks and routes, whose kind comes from the
        /// subclass.
        /// </summary>
        public string AttachmentFullPath => DatabaseFileHelper.Resolve(DatabaseFileKind.POI, Attachment);

        #endregion

        /// <summary>
        /// Shallow copy: the clone shares the POIType and POICategory objects and also copies the
        /// PropertyChanged delegate. Handlers attached to the original are therefore invoked by the
        /// clone's setters too.
        /// </summary>
        public POI Clone() => (POI)MemberwiseClone();
    }
}
