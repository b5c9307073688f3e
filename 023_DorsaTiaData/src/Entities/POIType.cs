/*
 * Two lookup classes with the same shape, one for POI types and one for POI categories, each with
 * change-notifying Id, Name and ThumbnailName.
 */
namespace DorsaTia.Data.Entities
{
    public sealed class POIType : EntityModelBase
    {
        private int _id;
        private string _name;
        private string _thumbnailName;

        public int Id { get => _id; set => SetProperty(ref _id, value); }
        public string Name { get => _name; set => SetProperty(ref _name, value); }
        public string ThumbnailName { get => _thumbnailName; set => SetProperty(ref _thumbnailName, value); }

        public bool HasThumbnailName => !string.IsNullOrWhiteSpace(ThumbnailName);
        /// <summary>
        /// Both conditions must hold: Id 3 with Name "  " is invalid, and so is Id 0 with any name.
        /// </summary>
        public bool IsValid => Id > 0 && !string.IsNullOrWhiteSpace(Name);

        /// <summary>
        /// Returns an empty string rather than null when Name is unset, so display code never
        /// receives null.
        /// </summary>
        public override string ToString() => Name ?? string.Empty;
    }

    public sealed class POICategory : EntityModelBase
    {
        private int _id;
        private string _name;
        private string _thumbnailName;

        public int Id { get => _id; set => SetProperty(ref _id, value); }
        public string Name { get => _name; set => SetProperty(ref _name, value); }
        public string ThumbnailName { get => _thumbnailName; set => SetProperty(ref _thumbnailName, value); }

        public bool HasThumbnailName => !string.IsNullOrWhiteSpace(ThumbnailName);
        public bool IsValid => Id > 0 && !string.IsNullOrWhiteSpace(Name);

        public override string ToString() => Name ?? string.Empty;
    }
}
