/*
 * Models a point-of-interest type: a keyed, named entity that holds its POIs and an optional icon.
 * The icon is fetched lazily with POIIconManager.Current.TryGetTypeIcon when Thumbnail is read,
 * the cached field is empty, and ThumbnailName is non-empty. RefreshThumbnail empties the cache
 * and raises a change for Thumbnail so a later read fetches it again.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using DorsaTia.DataModel;
using DorsaTia.Managers;
using DorsaTia.ViewModels;

namespace DorsaTia.DataModel
{
    public class POIType : EntityModelBase 
    {
        /// <summary>
        /// JsonIgnore leaves the navigation collection out of JSON, so serializing a type does not
        /// include its POIs.
        /// </summary>
        [JsonIgnore]
        public virtual ICollection<POI> POIs { get; set; }

        [Key]
        public int Id { get; set; }

        [Required]
        string name;
        public string Name
        {
            get { return name; }
            set
            {
                // Name, ThumbnailName and Thumbnail all write through SetProperty of
                // EntityModelBase. Id and POIs are plain auto-properties.
                SetProperty(ref name, value);
            }
        }

        string thumbnailName;
        public string ThumbnailName
        {
            get { return thumbnailName; }
            set
            {
                SetProperty(ref thumbnailName, value);
            }
        }
        public bool HasThumbnailName
        {
            get
            {
                return !string.IsNullOrEmpty(thumbnailName);
            }
        }

        BitmapImage thumbnail;
        [JsonIgnore]
        [NotMapped]
        public BitmapImage Thumbnail
        {
            get
            {
                // A lookup that returns null is not remembered, so the next read repeats it. A new
                // ThumbnailName needs RefreshThumbnail before a cached icon is replaced.
                if ((thumbnail == null) && (!string.IsNullOrEmpty(this.ThumbnailName)))
                {
                    thumbnail = POIIconManager.Current.TryGetTypeIcon(this);
                }
                return thumbnail;
            }
            set
            {
                SetProperty(ref thumbnail, value);
            }
        }

        public void RefreshThumbnail()
        {
            thumbnail = null;
            OnPropertyChanged("Thumbnail");
        }

        public POIType()
        {
            // Starting with an empty set means code can add POIs to a new type without a null
            // check.
            POIs = new HashSet<POI>();
        }

        public override string ToString()
        {
            return $"ID: {this.Id}  Name:{this.Name}  ThumbnailName:{this.ThumbnailName}";
        }

        [JsonIgnore]
        public bool IsValid
        {
            get
            {
                // Both conditions must hold. Id 0 with any name, or Id 3 with a null or empty
                // name, gives false.
                return this.Id != 0 && !string.IsNullOrEmpty(this.Name);
            }
        }

        [JsonIgnore]
        public static POIType Empty
        {
            get
            {
                // A fresh placeholder on every read. It has Id 0, so IsValid is false.
                return new POIType() { Id = 0, Name = string.Empty };
            }
        }
        /// <summary>
        /// Static and shared by all types. It is null until assigned.
        /// </summary>
        [NotMapped]
        public static POIType Default;
    }
}
