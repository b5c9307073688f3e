/*
 * Builds the list of tracks, routes and POIs whose HashTags column is null or blank, and lets the
 * user tag, delete or preview the selected ones. The view pushes grid selections in through
 * SetSelection, which fills one of three entity lists. The active tab index then decides which
 * list the commands read, through CurrentType and CurrentSelectionIds. Refresh rebuilds all three
 * row collections from the database and empties every selection; it runs after each successful tag
 * or delete, followed by the parent's Refresh. NotifyCommands re-evaluates command availability
 * whenever the selection, the tab or the hashtag choice changes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.Services.HashTags;
using DorsaTia.App.ViewModels.Database;
using DorsaTia.App.ViewModels.HashTags;
using DorsaTia.Data;
using GpxItemType = DorsaTia.Data.GpxItemType;
using DorsaTia.Data.Entities;

namespace DorsaTia.App.ViewModels.SmartFolders
{
    /// <summary>
    /// Right hand side of the Smart Folders tab: the full catalogue of items that are
    /// NOT yet assigned to any smart folder, with a filterable hashtag selector and a
    /// button that adds the selected hashtag to every selected item.
    /// </summary>
    public partial class SmartFolderDatabaseViewModel : ViewModelBase
    {
        /// <summary>
        /// Supplies the database, map and dialogs; Database may be null, which Refresh and the two
        /// database commands check before using it.
        /// </summary>
        private readonly MainWindowViewModel _main;
        /// <summary>
        /// Refreshed after a successful tag or delete, so the folder side reflects the change too.
        /// </summary>
        private readonly SmartFoldersViewModel _parent;

        /// <summary>
        /// Index 0 maps to tracks, 1 to routes and any other value to POIs, as CurrentType shows; a
        /// change re-evaluates every command.
        /// </summary>
        [ObservableProperty]
        private int _selectedTabIndex;

        /// <summary>
        /// Row wrappers bound to the grids, holding only items with null or blank HashTags; Refresh
        /// rebuilds them from scratch.
        /// </summary>
        public ObservableCollection<GpxItemRow> Tracks { get; } = new();
        public ObservableCollection<GpxItemRow> Routes { get; } = new();
        public ObservableCollection<PoiRow> Pois { get; } = new();

        /// <summary>Current selection of the tracks grid.</summary>
        public List<Track> SelectedTracks { get; } = new();

        /// <summary>Current selection of the routes grid.</summary>
        public List<Route> SelectedRoutes { get; } = new();

        /// <summary>Current selection of the POI grid.</summary>
        public List<POI> SelectedPois { get; } = new();

        public SmartFolderDatabaseViewModel(MainWindowViewModel main, SmartFoldersViewModel parent)
        {
            _main = main;
            _parent = parent;
            HashTagSelector = new HashTagSelectorViewModel(main.Database);
            // Only the move command depends on the hashtag choice, so it is the only one
            // re-evaluated when that choice changes.
            HashTagSelector.SelectionChanged += () => MoveToSmartFolderCommand.NotifyCanExecuteChanged();
        }

        public HashTagSelectorViewModel HashTagSelector { get; }

        partial void OnSelectedTabIndexChanged(int value) => NotifyCommands();

        /// <summary>Called by the view whenever a grid's selection changes.</summary>
        public void SetSelection(GpxItemType type, IEnumerable<object> items)
        {
            // Each item is unwrapped from its row, and OfType drops anything not of the expected
            // entity type, so a mixed list keeps only the matching kind.
            var list = items.ToList();
            // Any type other than Track or Route falls to the default branch and fills the POI
            // list.
            switch (type)
            {
                case GpxItemType.Track:
                    SelectedTracks.Clear();
                    SelectedTracks.AddRange(list.Select(Unwrap).OfType<Track>());
                    // The last selected track or route centres the map at once; POI selections are
                    // previewed only through the command.
                    if (SelectedTracks.Count > 0)
                        PreviewGpxItem(SelectedTracks[^1]);
                    break;
                case GpxItemType.Route:
                    SelectedRoutes.Clear();
                    SelectedRoutes.AddRange(list.Select(Unwrap).OfType<Route>());
                    if (SelectedRoutes.Count > 0)
                        PreviewGpxItem(SelectedRoutes[^1]);
                    break;
                default:
                    SelectedPois.Clear();
                    SelectedPois.AddRange(list.Select(Unwrap).OfType<POI>());
                    break;
            }

            NotifyCommands();
        }

        /// <summary>
        /// Returns the entity inside a GpxItemRow or PoiRow, or the object itself when it is
        /// neither wrapper.
        /// </summary>
        private static object Unwrap(object item)
            => item is GpxItemRow row ? row.Item
                : item is PoiRow pr ? pr.Poi
                : item;

        public void NotifyCommands()
        {
            MoveToSmartFolderCommand.NotifyCanExecuteChanged();
            DeleteSelectedDatabaseElementsCommand.NotifyCanExecuteChanged();
            PreviewItemCommand.NotifyCanExecuteChanged();
        }

        private GpxItemType CurrentType => SelectedTabIndex switch
        {
            0 => GpxItemType.Track,
            1 => GpxItemType.Route,
            _ => GpxItemType.POI
        };

        /// <summary>
        /// Built fresh on every read from the active tab's list, not from the grid that changed
        /// last. With three tracks selected and the routes tab open, this yields the route ids,
        /// possibly none.
        /// </summary>
        private List<int> CurrentSelectionIds => CurrentType switch
        {
            GpxItemType.Track => SelectedTracks.Select(t => t.Id).ToList(),
            GpxItemType.Route => SelectedRoutes.Select(r => r.Id).ToList(),
            _ => SelectedPois.Select(p => p.Id).ToList()
        };

        /// <summary>
        /// Rows and selections are cleared before the null check, so without a database the grids
        /// stay empty and every command becomes unavailable.
        /// </summary>
        public void Refresh()
        {
            var db = _main.Database;
            Tracks.Clear();
            Routes.Clear();
            Pois.Clear();
            SelectedTracks.Clear();
            SelectedRoutes.Clear();
            SelectedPois.Clear();
            if (db == null) return;

            // Filter text for each Query: an item counts as outside every smart folder when
            // HashTags is null or empty after TRIM.
            const string noSmartFolder = "HashTags IS NULL OR TRIM(HashTags) = ''";

            // Each list is ordered by name without regard to case.
            foreach (var track in db.Tracks.Query(noSmartFolder, null, orderBy: "Name COLLATE NOCASE"))
                Tracks.Add(new GpxItemRow(track));

            foreach (var route in db.Routes.Query(noSmartFolder, null, orderBy: "Name COLLATE NOCASE"))
                Routes.Add(new GpxItemRow(route));

            foreach (var poi in db.Pois.Query(noSmartFolder, null, orderBy: "Name COLLATE NOCASE"))
                Pois.Add(new PoiRow(poi));

            // The selections were emptied above, so this disables the selection-based commands.
            NotifyCommands();
        }

        // ---------------------------------------------------------------- commands

        private bool CanMoveToSmartFolder()
            => HashTagSelector.HasSelection && CurrentSelectionIds.Count > 0;

        /// <summary>
        /// CanMoveToSmartFolder allows the command only when a hashtag is chosen and the active tab
        /// has at least one selected item.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanMoveToSmartFolder))]
        private async Task MoveToSmartFolder()
        {
            var db = _main.Database;
            if (db == null) return;

            try
            {
                // Tags the active tab's selected ids with the chosen hashtags using
                // HashTagAction.Modify. Once tagged, the items no longer match the blank-HashTags
                // filter, so the Refresh below drops them from this list.
                HashTagUpdateService.ApplyToDatabase(
                    db,
                    CurrentType,
                    CurrentSelectionIds,
                    HashTagAction.Modify,
                    HashTagSelector.SelectedHashTagList,
                    null,
                    _main);

                // Both tabs change: this one because the items leave, the left one because a
                // folder gets fuller.
                Refresh();
                _parent.Refresh();
            }
            catch (System.Exception ex)
            {
                // On failure the full exception is logged, only its message is shown, and neither
                // view is refreshed.
                DebugLog.Write($"SmartFolderDatabaseViewModel.MoveToSmartFolder failed: {ex}");
                await _main.RequestMessageAsync(ex.Message, Loc.Instance["Ht_Error"], MessageBoxIcon.Error);
            }
        }

        private bool CanDeleteSelected() => CurrentSelectionIds.Count > 0;

        [RelayCommand(CanExecute = nameof(CanDeleteSelected))]
        private async Task DeleteSelectedDatabaseElements()
        {
            var db = _main.Database;
            if (db == null) return;

            // Ids are captured once, so the count in the confirmation matches the set that is
            // deleted.
            var ids = CurrentSelectionIds;
            var question = Loc.Instance.Format("Sf_QuestionDeleteElements", ids.Count);
            // Declining the confirmation leaves the database untouched.
            if (!await _main.RequestConfirmAsync(question, Loc.Instance["Ht_Warning"]))
                return;

            try
            {
                switch (CurrentType)
                {
                    case GpxItemType.Track:
                        // Tracks and routes are deleted together with their attachments.
                        db.Tracks.DeleteMany(ids, deleteAttachments: true);
                        break;
                    case GpxItemType.Route:
                        db.Routes.DeleteMany(ids, deleteAttachments: true);
                        break;
                    default:
                        // Deletes the selected POIs, passing true as the second argument, then
                        // reloads the map's POIs from the database.
                        db.Pois.DeleteMany(ids, true);
                        _main.RefreshPoisOnMapFromDatabase();
                        break;
                }
                Refresh();
                _parent.Refresh();
            }
            catch (System.Exception ex)
            {
                DebugLog.Write($"SmartFolderDatabaseViewModel.DeleteSelected failed: {ex}");
                await _main.RequestMessageAsync(ex.Message, Loc.Instance["Ht_Error"], MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Same condition as delete: at least one item selected on the active tab.
        /// </summary>
        private bool CanPreviewItem() => CurrentSelectionIds.Count > 0;

        [RelayCommand(CanExecute = nameof(CanPreviewItem))]
        private void PreviewItem()
        {
            // Failures here are only logged, with no message to the user, unlike the other two
            // commands.
            try
            {
                switch (CurrentType)
                {
                    case GpxItemType.Track:
                        if (SelectedTracks.Count > 0)
                            PreviewGpxItem(SelectedTracks[^1]);
                        break;
                    case GpxItemType.Route:
                        if (SelectedRoutes.Count > 0)
                            PreviewGpxItem(SelectedRoutes[^1]);
                        break;
                    case GpxItemType.POI:
                        if (SelectedPois.Count > 0)
                        {
                            // Draw only this POI as a preview, then centre the map on it.
                            var poi = SelectedPois[^1];
                            // Earlier preview POIs are removed before this one is added as a
                            // preview; centring passes a third argument of 7, which PreviewGpxItem
                            // does not.
                            _main.RemovePreviewPoisFromMap();
                            _main.AddPoisToMap(new[] { poi }, isPreview: true);
                            if (poi.HasLocation)
                                _main.CenterMapAt(poi.Latitude.Value, poi.Longitude.Value, 7);
                        }
                        break;
                }
            }
            catch (System.Exception ex)
            {
                DebugLog.Write($"SmartFolderDatabaseViewModel.PreviewItem failed: {ex}");
            }
        }

        /// <summary>
        /// Centres the map on the item's start point; an item lacking either start coordinate
        /// leaves the map where it is.
        /// </summary>
        private void PreviewGpxItem(GpxItemEntity item)
        {
            if (item.StartLatitude.HasValue && item.StartLongitude.HasValue)
                _main.CenterMapAt(item.StartLatitude.Value, item.StartLongitude.Value);
        }
    }
}
