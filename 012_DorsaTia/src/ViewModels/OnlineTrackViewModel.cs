/*
 * Holds the fields of one shared track as bindable properties, filled one by one or at once from a
 * TrackInfo object. Stored values go through SetProperty from ViewModelBase, while the display
 * text, file name, cache path, cache check and round-trip flags are derived on each read. It
 * mirrors the route view model except that it has no ExportFormat and its GPX file is prefixed
 * "Track-".
 */
using System;
using System.Collections.Generic;
using System.IO;

using DorsaTia.Contracts;
using DorsaTia.Helpers;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// SortingId is not filled from TrackInfo and stays 0 until a caller assigns it.
    /// </summary>
    public class OnlineTrackViewModel : ViewModelBase
    {
        private string itemId;
        private string userName;
        private string name;
        private string description;
        private string comment;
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

        public OnlineTrackViewModel()
        {
        }

        /// <summary>
        /// Copies each TrackInfo field into the property of the same name, so every assignment
        /// passes through its setter.
        /// </summary>
        public OnlineTrackViewModel(TrackInfo trackInfo)
        {
            ItemId = trackInfo.ItemId;
            UserName = trackInfo.UserName;
            Name = trackInfo.Name;
            Description = trackInfo.Description;
            Comment = trackInfo.Comment;
            HashTags = trackInfo.HashTags;
            SharingToken = trackInfo.SharingToken;
            // The creation time is parsed from text with DateTime.Parse under the current culture;
            // null or unparseable text throws, so no half-built instance is returned.
            CreatedAt = DateTime.Parse(trackInfo.CreatedAt);
            IsPrivate = trackInfo.IsPrivate;
            Metrics = trackInfo.Metrics;

            Difficulty = trackInfo.Difficulty;
            Distance = trackInfo.Distance;
            Duration = trackInfo.Duration;
            Curviness = trackInfo.Curviness;
            Mountainousness = trackInfo.Mountainousness;
            IsRoundTrip = trackInfo.IsRoundTrip;
            IsMountainous = trackInfo.IsMountainous;
            TargetDevice = trackInfo.TargetDevice;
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

        public string HashTags
        {
            get => hashTags;
            set => SetProperty(ref hashTags, value);
        }

        /// <summary>
        /// Computed on every read from HashTags; null or empty tags give null rather than an empty
        /// string.
        /// </summary>
        public string HashTagsDisplayText
        {
            get
            {
                if (string.IsNullOrEmpty(HashTags))
                    return null;
                // Newlines become spaces, then one pass collapses pairs of spaces; a run of four
                // spaces therefore ends as two, since Replace does not rescan its own output.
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
        /// With ItemId "7" this gives "Track-7.gpx", while a null ItemId gives "Track-.gpx".
        /// </summary>
        public string Filename => "Track-" + ItemId + ".gpx";

        public string CachedFilename => Path.Combine(CachedFileHelper.GetCachePath(), Filename);

        /// <summary>
        /// A blank ItemId short-circuits to false before any disk access. Otherwise every read
        /// calls File.Exists on the cached path, which answers false instead of throwing when the
        /// path cannot be checked.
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
        /// A missing IsRoundTrip counts as not a round trip, so OneWay is true for null; the two
        /// values are always opposites.
        /// </summary>
        public bool RoundTrip => IsRoundTrip.GetValueOrDefault();

        public bool OneWay => !IsRoundTrip.GetValueOrDefault();
    }
}
