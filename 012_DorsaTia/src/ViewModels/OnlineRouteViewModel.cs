/*
 * Holds the fields of one shared route as bindable properties, filled either one by one or all at
 * once from a RouteInfo object. Every stored property writes its backing field through SetProperty
 * from ViewModelBase. HashTagsDisplayText, Filename, CachedFilename, IsCachedLocally, RoundTrip
 * and OneWay keep no state and are recomputed from the stored values on every read. The file
 * properties tie the route to a GPX file named after ItemId inside the directory returned by
 * CachedFileHelper.GetCachePath, and IsCachedLocally checks the disk each time it is read.
 */
using System;
using System.Collections.Generic;
using System.IO;

using DorsaTia.Contracts;
using DorsaTia.Helpers;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// Unlike the track view model, a route also carries an ExportFormat. SortingId is not filled
    /// from RouteInfo and stays 0 until a caller assigns it.
    /// </summary>
    public class OnlineRouteViewModel : ViewModelBase
    {
        private string itemId;
        private string userName;
        private string name;
        private string description;
        private string comment;
        private string exportFormat;
        private string hashTags;
        private string metrics;

        private string sharingToken;
        private DateTime? createdAt;

        private bool isPrivate;

        private int sortingId;

        private int? difficulty;
        private double? duration;
        private double? distance;
        private double? curviness;
        private double? mountainousness;

        private bool? isRoundTrip;
        private bool? isMountainous;

        private string targetDevice;

        /// <summary>
        /// Leaves every field at its default, so CreatedAt is null and all nullable metrics are
        /// null until set.
        /// </summary>
        public OnlineRouteViewModel()
        {
        }

        /// <summary>
        /// Copies each RouteInfo field into the property of the same name, so every assignment
        /// passes through its setter rather than writing the backing field directly.
        /// </summary>
        public OnlineRouteViewModel(RouteInfo routeInfo)
        {
            ItemId = routeInfo.ItemId;
            UserName = routeInfo.UserName;
            Name = routeInfo.Name;
            Description = routeInfo.Description;
            Comment = routeInfo.Comment;
            HashTags = routeInfo.HashTags;
            SharingToken = routeInfo.SharingToken;
            // CreatedAt arrives as text and is parsed with DateTime.Parse under the current
            // culture; null or unparseable text throws, which aborts the whole constructor.
            CreatedAt = DateTime.Parse(routeInfo.CreatedAt);
            IsPrivate = routeInfo.IsPrivate;
            Metrics = routeInfo.Metrics;

            Difficulty = routeInfo.Difficulty;
            Distance = routeInfo.Distance;
            Duration = routeInfo.Duration;
            Curviness = routeInfo.Curviness;
            Mountainousness = routeInfo.Mountainousness;
            IsRoundTrip = routeInfo.IsRoundTrip;
            IsMountainous = routeInfo.IsMountainous;
            TargetDevice = routeInfo.TargetDevice;
            ExportFormat = routeInfo.ExportFormat;
        }

        public string ItemId
        {
            get => itemId;
            set => SetProperty(ref itemId, value);
        }

        public string UserName
        {
            get => userName;
            set => SetProperty(ref userName, value);
        }

        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }

        public string Description
        {
            get => description;
            set => SetProperty(ref description, value);
        }

        public string Comment
        {
            get => comment;
            set => SetProperty(ref comment, value);
        }

        public string ExportFormat
        {
            get => exportFormat;
            set => SetProperty(ref exportFormat, value);
        }

        public string HashTags
        {
            get => hashTags;
            set => SetProperty(ref hashTags, value);
        }

        /// <summary>
        /// Derived from HashTags on every read and not stored, so it always reflects the current
        /// HashTags value.
        /// </summary>
        public string HashTagsDisplayText
        {
            get {
                if (string.IsNullOrEmpty(HashTags))
                    return null;
                // Newlines become spaces, then a single pass collapses double spaces; e.g. on a
                // platform whose NewLine is "\n", "#a\n\n#b" becomes "#a  #b" and then "#a #b".
                // Only Environment.NewLine is matched, so on Windows a lone "\n" is left
                // unchanged.
                return HashTags.Replace(Environment.NewLine, " ").Replace("  ", " ");
            }
        }

        public string Metrics
        {
            get => metrics;
            set => SetProperty(ref metrics, value);
        }

        public string SharingToken
        {
            get => sharingToken;
            set => SetProperty(ref sharingToken, value);
        }

        public DateTime? CreatedAt
        {
            get => createdAt;
            set => SetProperty(ref createdAt, value);
        }

        public bool IsPrivate
        {
            get => isPrivate;
            set => SetProperty(ref isPrivate, value);
        }

        /// <summary>
        /// With ItemId "42" this gives "Route-42.gpx"; a null or empty ItemId gives "Route-.gpx",
        /// because string concatenation treats null as empty.
        /// </summary>
        public string Filename => "Route-" + ItemId + ".gpx";

        /// <summary>
        /// Joins the cache directory with Filename, so it changes whenever ItemId changes.
        /// </summary>
        public string CachedFilename => Path.Combine(CachedFileHelper.GetCachePath(), Filename);

        /// <summary>
        /// The ItemId test runs first so that a blank id never probes the shared "Route-.gpx" name.
        /// Otherwise File.Exists is called on every read, and it answers false rather than throwing
        /// when the path cannot be checked.
        /// </summary>
        public bool IsCachedLocally => !string.IsNullOrEmpty(ItemId) && File.Exists(CachedFilename);

        public int SortingId
        {
            get => sortingId;
            set => SetProperty(ref sortingId, value);
        }

        public int? Difficulty
        {
            get => difficulty;
            set => SetProperty(ref difficulty, value);
        }

        public double? Duration
        {
            get => duration;
            set => SetProperty(ref duration, value);
        }

        public double? Distance
        {
            get => distance;
            set => SetProperty(ref distance, value);
        }

        public double? Curviness
        {
            get => curviness;
            set => SetProperty(ref curviness, value);
        }

        public double? Mountainousness
        {
            get => mountainousness;
            set => SetProperty(ref mountainousness, value);
        }

        public bool? IsRoundTrip
        {
            get => isRoundTrip;
            set => SetProperty(ref isRoundTrip, value);
        }

        public bool? IsMountainous
        {
            get => isMountainous;
            set => SetProperty(ref isMountainous, value);
        }

        public string TargetDevice
        {
            get => targetDevice;
            set => SetProperty(ref targetDevice, value);
        }

        /// <summary>
        /// A null IsRoundTrip reads as false here and as true in OneWay, so a route of unknown kind
        /// is treated as one-way. The two properties are always opposites.
        /// </summary>
        public bool RoundTrip => IsRoundTrip.GetValueOrDefault();

        public bool OneWay => !IsRoundTrip.GetValueOrDefault();
    }
}
