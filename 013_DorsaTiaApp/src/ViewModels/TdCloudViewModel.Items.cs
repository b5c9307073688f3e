/*
 * Wraps Cloud tracks and routes for a list view, along with the small option entries behind its
 * difficulty, distance and sort comboboxes and a holder for user-entered edit text. Each option
 * entry stores a language key rather than text, so its label is looked up through Loc.Instance on
 * every read. TdCloudItemViewModel is built from either a TrackInfo or a RouteInfo, turning null
 * strings into empty ones and parsing the creation date once. Its name, description, hashtags and
 * privacy are observable, so changing them after an edit raises notifications for the display
 * properties that depend on them. CanManage reads the parent view model's state on each access.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using DorsaTia.App;
using DorsaTia.App.Localization;
using DorsaTia.Core;

namespace DorsaTia.App.ViewModels
{
    /// <summary>Difficulty combobox entry.</summary>
    public sealed class DifficultyOption
    {
        /// <summary>
        /// Holds the key, not the text; Label resolves it on every read, so the text comes from
        /// whichever language Loc.Instance serves at that moment.
        /// </summary>
        private readonly string _labelKey;

        public DifficultyOption(int value, string labelKey)
        {
            _labelKey = labelKey;
            Value     = value;
        }

        public int Value { get; }

        public string Label => Loc.Instance[_labelKey];
    }

    /// <summary>
    /// Distance quick-filter option.
    /// </summary>
    public sealed class TdCloudDistanceOption
    {
        private readonly string _labelKey;
        private readonly string _fixedText;

        /// <summary>
        /// Either bound may be null; this class only stores them and leaves their meaning to
        /// whoever applies the filter.
        /// </summary>
        public TdCloudDistanceOption(double? lower, double? upper, string labelKey, string fixedText = null)
        {
            LowerBound = lower;
            UpperBound = upper;
            _labelKey  = labelKey;
            _fixedText = fixedText;
        }

        /// <summary>
        /// The Label below prefers fixed text over a lookup, and returns an empty string when both
        /// the fixed text and the key are null, so no lookup is made with a null key.
        /// </summary>
        public double? LowerBound { get; }

        public double? UpperBound { get; }

        /// <summary>Fixed text if set, otherwise the value of the language string.</summary>
        public string Label => _fixedText ?? (_labelKey == null ? string.Empty : Loc.Instance[_labelKey]);
    }

    /// <summary>Sortable combobox entry.</summary>
    public sealed class SortOption
    {
        private readonly string _labelKey;

        public SortOption(TdCloudViewModel.SortCriteria value, string labelKey)
        {
            _labelKey = labelKey;
            Value     = value;
        }

        public TdCloudViewModel.SortCriteria Value { get; }

        public string Label => Loc.Instance[_labelKey];
    }

    /// <summary>Name, description and hashtags as entered by the user.</summary>
    public sealed class EditItemData
    {
        /// <summary>
        /// isTrack defaults to true, so callers that leave it out describe a track.
        /// </summary>
        public EditItemData(string name, string description, string hashTags, bool isTrack = true)
        {
            Name        = name;
            Description = description;
            HashTags    = hashTags;
            IsTrack     = isTrack;
        }

        public string Name { get; }
        public string Description { get; }
        public string HashTags { get; }
        public bool IsTrack { get; }           // true => Track, false => Route
    }

    /// <summary>
    /// Wrapper class for track or route in the TdCloud list.
    /// Mutable fields updated locally after edit (rename / hashtags / visibility)
    /// so that they appear immediately without a reload.
    /// </summary>
    public partial class TdCloudItemViewModel : ObservableObject
    {
        /// <summary>
        /// Read by CanManage on every access to get the edition and search-panel state.
        /// </summary>
        private readonly TdCloudViewModel _parent;

        /// <summary>
        /// The generated public property raises change notifications, but the constructors assign
        /// these backing fields directly, so no notifications fire during construction.
        /// </summary>
        [ObservableProperty]
        private string _name;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasDescription))]
        private string _description;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HashTagsDisplayText))]
        [NotifyPropertyChangedFor(nameof(HasHashTags))]
        private string _hashTags;

        /// <summary>
        /// Setting IsPrivate also notifies PrivacyText and IsPublic, so privacy badges refresh
        /// after a local edit without a reload.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(PrivacyText))]
        [NotifyPropertyChangedFor(nameof(IsPublic))]
        private bool _isPrivate;

        /// <summary>
        /// An empty or null name becomes "—" and null strings become "". A missing filename is
        /// built from the id: ItemId "42" gives "Track-42.gpx". ExportFormat is always empty for
        /// tracks, so HasExportFormat is false.
        /// </summary>
        public TdCloudItemViewModel(TdCloudViewModel parent, Core.Contracts.TrackInfo info, bool isOwn)
        {
            _parent = parent;
            IsTrack = true;
            IsOwnItem = isOwn;

            ItemId       = info.ItemId ?? "";
            _name        = string.IsNullOrEmpty(info.Name) ? "—" : info.Name;
            _description = info.Description ?? "";
            UserName     = info.UserName ?? "";
            _hashTags    = info.HashTags ?? "";
            SharingToken = info.SharingToken ?? "";
            Filename     = info.Filename ?? ($"Track-{ItemId}.gpx");
            _isPrivate   = info.IsPrivate;

            Distance        = info.Distance;
            Duration        = info.Duration;
            Difficulty      = info.Difficulty;
            Curviness       = info.Curviness;
            Mountainousness = info.Mountainousness;
            IsRoundTrip     = info.IsRoundTrip;
            IsMountainous   = info.IsMountainous ?? false;
            TargetDevice    = info.TargetDevice ?? "";
            ExportFormat    = "";

            CreatedAt = ParseDate(info.CreatedAt);
        }

        /// <summary>
        /// Mirrors the track constructor, except for IsTrack false, the "Route-" filename prefix
        /// and ExportFormat taken from the info.
        /// </summary>
        public TdCloudItemViewModel(TdCloudViewModel parent, Core.Contracts.RouteInfo info, bool isOwn)
        {
            _parent = parent;
            IsTrack = false;
            IsOwnItem = isOwn;

            ItemId       = info.ItemId ?? "";
            _name        = string.IsNullOrEmpty(info.Name) ? "—" : info.Name;
            _description = info.Description ?? "";
            UserName     = info.UserName ?? "";
            _hashTags    = info.HashTags ?? "";
            SharingToken = info.SharingToken ?? "";
            Filename     = info.Filename ?? ($"Route-{ItemId}.gpx");
            _isPrivate   = info.IsPrivate;

            Distance        = info.Distance;
            Duration        = info.Duration;
            Difficulty      = info.Difficulty;
            Curviness       = info.Curviness;
            Mountainousness = info.Mountainousness;
            IsRoundTrip     = info.IsRoundTrip;
            IsMountainous   = info.IsMountainous ?? false;
            TargetDevice    = info.TargetDevice ?? "";
            ExportFormat    = info.ExportFormat ?? "";

            CreatedAt = ParseDate(info.CreatedAt);
        }

        /// <summary>
        /// A null or unparseable string yields DateTime.MinValue, which DateText treats as no date.
        /// </summary>
        private static DateTime ParseDate(string s)
        {
            if (!DateTime.TryParse(s, out var dt)) return DateTime.MinValue;
            return dt;
        }

        // ===== raw values =====

        public bool IsTrack { get; }
        public bool IsOwnItem { get; }
        public string ItemId { get; }
        public string UserName { get; }
        public string SharingToken { get; }
        public string Filename { get; }

        public double?  Distance        { get; }
        public double?  Duration        { get; }   // h
        public int?     Difficulty      { get; }
        public double?  Curviness       { get; }
        public double?  Mountainousness { get; }
        public bool?    IsRoundTrip     { get; }
        public bool     IsMountainous   { get; }

        public string TargetDevice { get; }
        public string ExportFormat { get; }
        public DateTime CreatedAt  { get; }

        // ===== badges =====
        public bool RoundTrip => IsRoundTrip == true;
        /// <summary>
        /// Because IsRoundTrip is nullable, a null value makes both RoundTrip and OneWay false, so
        /// neither badge appears.
        /// </summary>
        public bool OneWay    => IsRoundTrip == false;
        public bool IsPublic  => !IsPrivate;

        public bool HasTargetDevice => !string.IsNullOrEmpty(TargetDevice);
        public bool HasExportFormat => !string.IsNullOrEmpty(ExportFormat);

        // ===== display strings =====

        public string TypeLabel => IsTrack
                                    ? Loc.Instance["TdCloud_TypeTrack"]
                                    : Loc.Instance["TdCloud_TypeRoute"];

        public string PrivacyText => IsPrivate
                                    ? Loc.Instance["TdCloud_Private"]
                                    : Loc.Instance["TdCloud_Public"];

        /// <summary>
        /// A null, zero or negative distance gives an empty string. Otherwise formatting is
        /// delegated to Einheiten.Distanz.
        /// </summary>
        public string DistanceText
        {
            get => Distance.HasValue && Distance.Value > 0
                          ? Core.Helpers.Einheiten.Distanz(Distance.Value, 0)
                          : "";
        }

        /// <summary>
        /// Formats hours with two decimals in the current culture: 1.5 becomes "1.50 h". A null or
        /// non-positive duration shows nothing.
        /// </summary>
        public string DurationText
        {
            get => Duration.HasValue && Duration.Value > 0
                          ? $"{Duration.Value:0.00} h"
                          : "";
        }

        public string DateText
        {
            get => CreatedAt > DateTime.MinValue
                          ? Core.Helpers.Einheiten.Datum(CreatedAt)
                          : "";
        }

        /// <summary>
        /// The constructors never leave SharingToken null. A 12-character token is cut to its first
        /// 8 characters, and a token of 8 or fewer is returned whole.
        /// </summary>
        public string TokenShort => SharingToken.Length > 8
                                          ? SharingToken.Substring(0, 8)
                                          : SharingToken;

        // ===== UI helpers =====
        public bool HasDescription => !string.IsNullOrEmpty(Description);

        public bool HasHashTags => !string.IsNullOrEmpty(HashTags);

        /// <summary>
        /// Newlines become spaces, then one pass replaces double spaces: "#a", a newline, then "
        /// #b" becomes "#a  #b" and then "#a #b".
        /// </summary>
        public string HashTagsDisplayText => string.IsNullOrEmpty(HashTags)
                           ? ""
                           : HashTags.Replace(Environment.NewLine, " ").Replace("  ", " ");

        /// <summary>
        /// All three conditions must hold: the item is the user's own, the parent reports the pro
        /// edition, and the search panel is not visible.
        /// </summary>
        public bool CanManage => IsOwnItem && _parent.IsProEdition && !_parent.IsSearchVisible;
    }
}
