/*
 * Wraps one track, route or POI of a smart folder for display and opening. The constructor stores
 * the type, id and entity separately, and the typed accessors cast the entity. The display
 * properties for name, tags, position and summary take the first non-null value among the three
 * casts. OpenItem hands tracks and routes to the GPX database's open routine, then sets the main
 * window's hashtag filter to the owning folder's name. POIs are instead drawn straight onto the
 * map and centred.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.Core.Helpers;
using DorsaTia.Data;
using GpxItemType = DorsaTia.Data.GpxItemType;
using DorsaTia.Data.Entities;

namespace DorsaTia.App.ViewModels.SmartFolders
{
    /// <summary>
    /// One row of a smart folder's membership list: a track, route or POI that can be
    /// opened from here.
    /// </summary>
    public partial class SmartFolderItemViewModel : ViewModelBase
    {
        private readonly MainWindowViewModel _main;
        /// <summary>
        /// Owning folder; only its Name is read, when a track or route is opened.
        /// </summary>
        private readonly SmartFolderViewModel _parent;

        public SmartFolderItemViewModel(
            MainWindowViewModel main,
            SmartFolderViewModel parent,
            GpxItemType itemType,
            int id,
            object item)
        {
            _main = main;
            _parent = parent;
            ItemType = itemType;
            Id = id;
            Item = item;
        }

        public int Id { get; }
        public GpxItemType ItemType { get; }

        /// <summary>The wrapped entity: Track, Route or POI.</summary>
        public object Item { get; }

        /// <summary>
        /// Each accessor casts with as, so an entity of another type gives null instead of
        /// throwing.
        /// </summary>
        public Track Track => Item as Track;
        public Route Route => Item as Route;
        public POI Poi => Item as POI;

        /// <summary>
        /// These flags follow the ItemType argument, while Name, Latitude, ItemInfo and OpenItem
        /// follow the runtime type of Item.
        /// </summary>
        public bool IsTrack => ItemType == GpxItemType.Track;
        public bool IsRoute => ItemType == GpxItemType.Route;
        public bool IsPOI => ItemType == GpxItemType.POI;

        /// <summary>
        /// Name falls back to an empty string, whereas HashTags and GUID stay null when no entity
        /// matches or its value is null.
        /// </summary>
        public string Name => Track?.Name ?? Route?.Name ?? Poi?.Name ?? string.Empty;

        public string HashTags => Track?.HashTags ?? Route?.HashTags ?? Poi?.HashTags;

        public string GUID => Track?.GUID ?? Route?.GUID ?? Poi?.GUID;

        public string ItemTypeText => ItemType switch
        {
            GpxItemType.Track => Loc.Instance["Ht_Track"],
            GpxItemType.Route => Loc.Instance["Ht_Route"],
            _ => Loc.Instance["Ht_POI"]
        };

        /// <summary>
        /// A POI supplies its own position; a track or route supplies its start point.
        /// </summary>
        public double? Latitude => Poi?.Latitude ?? Track?.StartLatitude ?? Route?.StartLatitude;
        public double? Longitude => Poi?.Longitude ?? Track?.StartLongitude ?? Route?.StartLongitude;

        public string ItemInfo
        {
            get
            {
                // Route is cast to the shared base GpxItemEntity so both ?? operands have one
                // type; any track or route takes this branch.
                if ((Track ?? (GpxItemEntity)Route) is { } item)
                {
                    // Duration is shown only when known, rounded to two places, so 1.2345 h shows
                    // as 1.23 h; a missing distance leaves that field empty.
                    if (item.DurationHours.HasValue)
                    {
                        return $"{Loc.Instance["Suite_Points"]}: {item.PointCount}  -  "
                            + $"{Loc.Instance["Suite_Distance"]}: {(item.Distance.HasValue ? Einheiten.DistanzGerundet(item.Distance.Value, 1) : "")}  -  "
                            + $"{Loc.Instance["Suite_Duration"]}: {Math.Round(item.DurationHours.Value, 2)} h  -  "
                            + $"{Loc.Instance["Suite_Difficulty"]}: {item.DifficultyDisplayText}";
                    }

                    return $"{Loc.Instance["Suite_Points"]}: {item.PointCount}  -  "
                        + $"{Loc.Instance["Suite_Distance"]}: {(item.Distance.HasValue ? Einheiten.DistanzGerundet(item.Distance.Value, 1) : "")}  -  "
                        + $"{Loc.Instance["Suite_Difficulty"]}: {item.DifficultyDisplayText}";
                }

                // POIs show address and elevation; a missing elevation leaves that field empty.
                if (Poi is { } poi)
                {
                    return $"{Loc.Instance["Suite_Address"]}: {poi.Address}  -  "
                        + $"{Loc.Instance["Suite_Elevation"]}: {(poi.Elevation.HasValue ? Einheiten.Hoehe(poi.Elevation.Value, 0) : "")}";
                }

                // Reached only when Item is none of the three entity types.
                return string.Empty;
            }
        }

        /// <summary>
        /// Tracks and routes are opened through the GPX tab; POIs are drawn on the map as normal
        /// database POIs.
        /// </summary>
        [RelayCommand]
        private async Task OpenItem()
        {
            try
            {
                // A missing GPX database and a failed open give the same warning, but the filter
                // is still set and the method returns either way.
                if ((Track ?? (GpxItemEntity)Route) is { } gpx)
                {
                    if (_main.GpxDatabase == null || !_main.GpxDatabase.OpenInMainWindow(_main, gpx))
                    {
                        await _main.RequestMessageAsync(
                            Loc.Instance["Sf_GpxFileMissing"],
                            Loc.Instance["Sf_Title"],
                            MessageBoxIcon.Warning);
                    }

                    // The GPX tab draws the preview route; the smart folder filter must keep
                    // showing this folder's own other items.
                    _main.HashTagFilter = _parent.Name;
                    return;
                }

                if (Poi is { } poi)
                {
                    // After clearing preview POIs, this POI is added as a regular one (isPreview
                    // false) and centred with the two-argument call.
                    _main.RemovePreviewPoisFromMap();
                    _main.AddPoisToMap(new[] { poi }, isPreview: false);
                    if (poi.HasLocation)
                        _main.CenterMapAt(poi.Latitude.Value, poi.Longitude.Value);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and also reported to the user with the exception message.
                DebugLog.Write($"SmartFolderItemViewModel.OpenItem failed: {ex}");
                await _main.RequestMessageAsync(ex.Message, Loc.Instance["Ht_Error"], MessageBoxIcon.Error);
            }
        }
    }
}
