/*
 * Backs a three-tab database browser for tracks, routes and POIs: it queries the repositories of
 * the shared database into observable row collections, filters them by search text, sort order,
 * map section or location, and forwards row actions to the main window or to an interaction object
 * supplied by the view. Each command that writes to the database runs inside SuppressChanges, so
 * the database's Changed event does not trigger a second reload, and then refreshes the list
 * itself. Changes made elsewhere reach OnDatabaseChanged instead. They are either noted as dirty
 * while the view is hidden or merged into one debounced reload on the UI thread. Row selections
 * arrive from the view through SetSelection, drive map previews, and decide which commands are
 * enabled through UpdateCommandStates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Database;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;
using DorsaTia.Data;
using GpxItemType = DorsaTia.Data.GpxItemType;
using DorsaTia.Data.Entities;
using DorsaTia.Data.Repositories;
using DorsaTia.Data.Search;

namespace DorsaTia.App.ViewModels.Database
{
    /// <summary>
    /// Datenbank-Ansicht.
    /// Tabs "Tracks" / "Routen" / "POIs" mit Such-Box, Sortierung, Favoriten,
    /// Suchlauf, Kontextmenü-Aktionen, Drag&amp;Drop-Import, Laden/Löschen/Export.
    /// Öffnen/Editieren erreicht die View über <see cref="IDatabaseInteraction"/>.
    /// </summary>
    public partial class DatabaseViewModel : ViewModelBase
    {
        /// <summary>
        /// Each filter entry pairs a display label with its file patterns. The pairs are handed to
        /// the file pickers, and PictureFilter's single entry doubles as the default for saving a
        /// picture.
        /// </summary>
        private static readonly (string, string[])[] GpxFilter = { ("GPX", new[] { "*.gpx" }) };
        private static readonly (string, string[])[] PictureFilter = { ("Pictures", new[] { "*.jpg", "*.jpeg", "*.png", "*.bmp" }) };

        [ObservableProperty]
        private int _selectedTabIndex;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsSearchActive))]
        private string? _searchParameters;

        [ObservableProperty]
        private bool _hasDuplicatePois;

        [ObservableProperty]
        private bool _isBusy;

        [ObservableProperty]
        private int _recordsWithoutFile;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsCloseButtonEnabled), nameof(IsUndockButtonEnabled))]
        private bool _isUndocked;

        [ObservableProperty]
        private string _searchResultDisplayText = string.Empty;

        [ObservableProperty]
        private string _selectedItemsDisplayText = string.Empty;

        /// <summary>
        /// Backing field for SortOrder. Its OrderBy and Limit go into every repository query made
        /// by the three filter methods.
        /// </summary>
        private DatabaseSortOrder _sortOrder;
        private string? _selectedFavorite;
        /// <summary>
        /// Set by each filter method once a list has been filled. OnShown uses it to load the lists
        /// the first time the view appears.
        /// </summary>
        private bool _everLoaded;
        /// <summary>
        /// Set when the database changed while the view was not visible. RefreshView clears it, and
        /// OnShown reloads while it is set.
        /// </summary>
        private bool _dirty;
        /// <summary>
        /// Nesting depth of SuppressChanges scopes. Any value above zero makes OnDatabaseChanged
        /// ignore change events. For example, two open scopes give 2, and events count again only
        /// after both are disposed.
        /// </summary>
        private int _suppressChanges;
        /// <summary>
        /// Incremented for every change event handled while the view is active. A scheduled reload
        /// runs only if no newer event has bumped the number during the debounce wait.
        /// </summary>
        private int _refreshVersion;

        public MainWindowViewModel Main { get; }
        public TdDatabase Db { get; }
        public GpxDatabaseService Gpx { get; }
        public DatabaseExportImportService ExportImport { get; }
        public IDatabaseInteraction? Interaction { get; set; }

        /// <summary>Führt eine Aktion auf dem UI-Thread aus (direkt, wenn bereits dort).</summary>
        public Action<Action> UiPost { get; set; } = action =>
        {
            // When the caller already runs on the Avalonia UI thread, the action runs
            // synchronously. Otherwise it is queued on the dispatcher and runs later. Tests or
            // hosts can replace this delegate to control where refresh callbacks execute.
            if (Dispatcher.UIThread.CheckAccess())
            {
                action();
                return;
            }
            Dispatcher.UIThread.Post(action);
        };

        /// <summary>Wartezeit, mit der Datenbank-Änderungen zu einem Neuladen zusammengefasst werden.</summary>
        public int RefreshDebounceMilliseconds { get; set; } = 250;

        public ObservableCollection<GpxItemRow> Tracks { get; } = new ObservableCollection<GpxItemRow>();
        public ObservableCollection<GpxItemRow> Routes { get; } = new ObservableCollection<GpxItemRow>();
        public ObservableCollection<PoiRow> Pois { get; } = new ObservableCollection<PoiRow>();

        public List<GpxItemRow> SelectedTracks { get; private set; } = new List<GpxItemRow>();
        public List<GpxItemRow> SelectedRoutes { get; private set; } = new List<GpxItemRow>();
        public List<PoiRow> SelectedPois { get; private set; } = new List<PoiRow>();

        public ObservableCollection<string> Favorites { get; } = new ObservableCollection<string>();

        public DatabaseViewModel(MainWindowViewModel main)
        {
            Main = main;
            // A missing database is a hard precondition failure. The view model cannot be built
            // without it, while the GPX service falls back to a fresh instance over the same
            // database.
            Db = main.Database ?? throw new InvalidOperationException("Database not initialized");
            Gpx = main.GpxDatabase ?? new GpxDatabaseService(Db);
            ExportImport = new DatabaseExportImportService(Db, Gpx);
            SortOrders = DatabaseSortOrder.CreateValues();
            // The initial sort order is the first value from CreateValues. Because SortOrder's
            // setter compares references, later assignments must pass an element of this same list
            // to take effect.
            _sortOrder = SortOrders[0];
            // Favourites are read once at construction. Afterwards the in-memory collection is
            // rebuilt from DatabaseFavorites.Add on each non-empty search.
            foreach (var f in DatabaseFavorites.Read(null)) { Favorites.Add(f); }
            // From here on, every database change calls OnDatabaseChanged. Commands that write to
            // the database suppress this themselves, so they do not reload twice.
            Db.Changed += OnDatabaseChanged;
        }

        public bool HasSelectedTracks => SelectedTracks.Count > 0;
        public bool HasSelectedRoutes => SelectedRoutes.Count > 0;
        public bool HasSelectedPois => SelectedPois.Count > 0;

        /// <summary>
        /// Every category switch, including SelectItems and FilterByHashTag, goes through
        /// SelectedTabIndex, so OnSelectedTabIndexChanged runs for each of them.
        /// </summary>
        public DatabaseCategory SelectedCategory
        {
            // The tab index is clamped to 0..2 before the cast. An index of 7 reads as 2 and an
            // index of -1 as 0, so the enum value never falls outside that range.
            get => (DatabaseCategory)Math.Clamp(SelectedTabIndex, 0, 2);
            set => SelectedTabIndex = (int)value;
        }

        public bool IsSearchActive => !string.IsNullOrWhiteSpace(SearchParameters);
        public bool IsCloseButtonEnabled => !IsUndocked;
        public bool IsUndockButtonEnabled => !IsUndocked;

        /// <summary>Ob die Ansicht gerade sichtbar ist (ungedockt oder im Hauptfenster aktiv).</summary>
        public bool IsActive => IsUndocked || Main.IsDatabaseViewActive;

        public List<DatabaseSortOrder> SortOrders { get; }

        public DatabaseSortOrder SortOrder
        {
            get => _sortOrder;
            set
            {
                // Null is ignored, and so is assigning the instance already set, because the
                // comparison is by reference. A new order re-queries only while the view is
                // visible. A hidden view picks up the order at its next filter.
                if (value == null || ReferenceEquals(_sortOrder, value)) { return; }
                _sortOrder = value;
                OnPropertyChanged(nameof(SortOrder));
                OnPropertyChanged(nameof(SortOrderName));
                if (IsActive) { FilterCurrent(); }
            }
        }

        public string SortOrderName => SortOrder.Name;

        public string? SelectedFavorite
        {
            get => _selectedFavorite;
            set
            {
                // The favourite starts a search only when it differs from the current search text.
                // Choosing the entry that already matches the box does not query again.
                if (_selectedFavorite == value) { return; }
                _selectedFavorite = value;
                OnPropertyChanged(nameof(SelectedFavorite));
                if (!string.IsNullOrEmpty(value) && value != SearchParameters)
                {
                    SearchParameters = value;
                    StartSearch();
                }
            }
        }

        /// <summary>Baut den aktuellen Zustand der relevanten Befehle neu auf.</summary>
        private void UpdateCommandStates()
        {
            // Most CanExecute conditions read plain properties such as the selection lists and the
            // row counts, which raise no notifications. Every change to selection, category or
            // list contents must therefore end in this call, or buttons and menu items show stale
            // states.
            DeleteSelectedCommand.NotifyCanExecuteChanged();
            OpenSelectedCommand.NotifyCanExecuteChanged();
            EditSelectedCommand.NotifyCanExecuteChanged();
            ConvertSelectedItemsCommand.NotifyCanExecuteChanged();
            ChangeRatingCommand.NotifyCanExecuteChanged();
            ChangePoiTypeCommand.NotifyCanExecuteChanged();
            ChangePoiCategoryCommand.NotifyCanExecuteChanged();
            ValidatePoisCommand.NotifyCanExecuteChanged();
            DeleteSelectedTracksCommand.NotifyCanExecuteChanged();
            DeleteSelectedRoutesCommand.NotifyCanExecuteChanged();
            DeleteSelectedPoisCommand.NotifyCanExecuteChanged();
            DeleteAllOtherPoisCommand.NotifyCanExecuteChanged();
            DeleteAllTracksCommand.NotifyCanExecuteChanged();
            DeleteAllRoutesCommand.NotifyCanExecuteChanged();
            DeleteAllPoisCommand.NotifyCanExecuteChanged();
            FindDuplicatePoisCommand.NotifyCanExecuteChanged();
            DeleteOlderDuplicatePoisCommand.NotifyCanExecuteChanged();
            DeleteNewerDuplicatePoisCommand.NotifyCanExecuteChanged();
            ExportAllTracksCommand.NotifyCanExecuteChanged();
            ExportSelectedTracksCommand.NotifyCanExecuteChanged();
            ExportAllRoutesCommand.NotifyCanExecuteChanged();
            ExportSelectedRoutesCommand.NotifyCanExecuteChanged();
            ExportAllPoisCommand.NotifyCanExecuteChanged();
            ExportPoisCommand.NotifyCanExecuteChanged();
            ExportPoiPictureCommand.NotifyCanExecuteChanged();
            ExportPoiPicturesCommand.NotifyCanExecuteChanged();
            RenameTrackCommand.NotifyCanExecuteChanged();
            RenameRouteCommand.NotifyCanExecuteChanged();
            RenamePoiCommand.NotifyCanExecuteChanged();
            UploadSelectedTracksToCloudCommand.NotifyCanExecuteChanged();
            UploadSelectedRoutesToCloudCommand.NotifyCanExecuteChanged();
            UnDockCommand.NotifyCanExecuteChanged();   // deaktiviert bereits ungedockt
        }

        /// <summary>Ob in der ausgewählten Kategorie gerade etwas markiert ist –
        /// „Laden", „Editieren", „Löschen" und „Rating ändern" richten sich
        /// nach dieser kategorie-spezifischen Prüfung.</summary>
        private bool HasSelectionInCurrentCategory => SelectedCategory switch
        {
            DatabaseCategory.Tracks => HasSelectedTracks,
            DatabaseCategory.Routes => HasSelectedRoutes,
            DatabaseCategory.POIs => HasSelectedPois,
            _ => false
        };

        [RelayCommand]
        private void ClearSearch()
        {
            // With no search text there is nothing to undo, so the list is not reloaded.
            if (string.IsNullOrEmpty(SearchParameters)) { return; }
            SearchParameters = null;
            // The backing field is written directly and the change notice is raised by hand, so
            // the setter's search logic is bypassed.
            _selectedFavorite = null;
            OnPropertyChanged(nameof(SelectedFavorite));
            // RefreshView re-queries the current tab without a search. It does not check file
            // integrity or remove POI previews from the map, which RefreshViewCore would.
            RefreshView();
        }

        /// <summary>Startet den Suchlauf und merkt sich die Suche als Favorit — ist die
        /// Such-Box leer, wird die Ansicht vollständig neu geladen.</summary>
        [RelayCommand]
        private void StartSearch()
        {
            // A non-empty search is first stored as a favourite. The collection is then rebuilt
            // from the list that DatabaseFavorites.Add returns, and the current tab is filtered.
            // An empty box takes the full reload path, which also recounts missing files and
            // removes POI previews.
            try
            {
                if (!string.IsNullOrEmpty(SearchParameters))
                {
                    var neu = DatabaseFavorites.Add(Favorites, SearchParameters!);
                    Favorites.Clear();
                    foreach (var f in neu) { Favorites.Add(f); }
                    FilterCurrent();
                }
                else
                {
                    // Failures from both branches end in an error dialog with the command name as
                    // context, rather than escaping the command.
                    RefreshViewCore();
                }
            }
            catch (Exception ex) { _ = ShowErrorAsync(ex, nameof(StartSearch)); }
        }

        [RelayCommand(CanExecute = nameof(IsUndockButtonEnabled))]
        private void UnDock()
        {
            // IsUndocked changes first so that the close and undock buttons become disabled before
            // the view is asked to move to its own window.
            IsUndocked = true;
            Interaction?.RequestUndock();
            UpdateCommandStates();
        }

        [RelayCommand]
        private void Close()
        {
            // The selection is cleared and preview POIs are removed before the view is hidden or
            // docked back, so no stale preview stays on the map.
            ClearSelection();

            Main.RemovePreviewPoisFromMap();

            // An undocked view is returned to the main window. A docked view is hidden through the
            // main window.
            if (IsUndocked)
            {
                IsUndocked = false;
                Interaction?.RequestDock();
            }
            else
            {
                Main.HideDatabaseView();
            }
            UpdateCommandStates();
        }

        /// <summary>Lädt neu (ohne Suchlauf).</summary>
        [RelayCommand]
        private void Refresh() => RefreshViewCore();

        /// <summary>Filtert nach dem sichtbaren Kartenausschnitt, den
        /// <see cref="MainWindowViewModel.MapBoundsProvider"/> liefert – siehe
        /// <see cref="FilterByBounds"/>.</summary>
        [RelayCommand]
        private async Task FilterByBoundingBox()
        {
            try
            {
                // Without a bounds provider, or when the provider has no section to give, the user
                // gets a warning instead of a filter.
                var bounds = Main.MapBoundsProvider?.Invoke();
                if (bounds is null)
                {
                    if (Interaction != null)
                    {
                        await Interaction.ShowMessageAsync(
                            Loc.Instance["Td_NotYetAvailable"],
                            Loc.Instance["Db_X_FilterByMapSection"],
                            MessageBoxIcon.Warning);
                    }
                    return;
                }
                FilterByBounds(bounds.Value);
            }
            catch (Exception ex) { await ShowErrorAsync(ex, nameof(FilterByBoundingBox)); }
        }

        [RelayCommand]
        private void SwitchToSmartFolders() => Main.ShowSmartFoldersView();

        // ------------------------------------------------------------------
        // Kontextmenü "Anderes"
        // ------------------------------------------------------------------

        [RelayCommand(CanExecute = nameof(HasSelectionInCurrentCategory))]
        private async Task DeleteSelected()
        {
            try
            {
                // The suppression scope covers only the deletes. The explicit RefreshView after it
                // is the single reload for this command.
                using (SuppressChanges())
                {
                    switch (SelectedCategory)
                    {
                        case DatabaseCategory.Tracks:
                            Db.Tracks.DeleteMany(SelectedTracks.Select(r => r.Id), true);
                            break;
                        case DatabaseCategory.Routes:
                            Db.Routes.DeleteMany(SelectedRoutes.Select(r => r.Id), true);
                            break;
                        // The default branch covers the POI tab. It goes through DeletePoisCore so
                        // that the map markers are removed too.
                        default:
                            DeletePoisCore(SelectedPois.Select(r => r.Poi).ToList());
                            break;
                    }
                }
                // The selection is cleared before reloading, because the selected rows refer to
                // entries that no longer exist.
                ClearSelection();
                RefreshView();
            }
            catch (Exception ex) { await ShowErrorAsync(ex, nameof(DeleteSelected)); }
        }

        private void DeletePoisCore(List<POI> pois)
        {
            // Markers are removed one by one before the database delete. The map is then rebuilt
            // from what remains in the database.
            foreach (var poi in pois) { Main.RemovePoiFromMap(poi.Id); }
            Db.Pois.DeleteMany(pois.Select(p => p.Id), true);
            Main.RefreshPoisOnMapFromDatabase();
        }

        [RelayCommand(CanExecute = nameof(HasSelectionInCurrentCategory))]
        private async Task OpenSelected()
        {
            try
            {
                switch (SelectedCategory)
                {
                    case DatabaseCategory.Tracks:
                        // Items open one after another, each awaited. A missing file produces its
                        // own warning and does not stop the rest.
                        foreach (var row in SelectedTracks.ToList()) { await OpenGpxItemAsync(row.Item); }
                        break;
                    case DatabaseCategory.Routes:
                        foreach (var row in SelectedRoutes.ToList()) { await OpenGpxItemAsync(row.Item); }
                        break;
                    default:
                        // When no POI is selected, every POI shown in the list is put on the map.
                        // An empty list does nothing.
                        var pois = (SelectedPois.Count > 0 ? SelectedPois : (IEnumerable<PoiRow>)Pois).Select(r => r.Poi).ToList();
                        if (pois.Count == 0) { return; }
                        // These markers are added as permanent rather than preview markers, and
                        // POI visibility on the map is switched on.
                        Main.AddPoisToMap(pois, isPreview: false);
                        Main.ArePoisVisibleOnMap = true;
                        var first = pois.FirstOrDefault(p => p.HasLocation);
                        // The map centres on the first POI that has a location. Coordinates are
                        // read only after HasLocation has been checked.
                        if (first != null) { Main.CenterMapAt(first.Latitude!.Value, first.Longitude!.Value); }
                        break;
                }
            }
            catch (Exception ex) { await ShowErrorAsync(ex, nameof(OpenSelected)); }
        }

        private async Task<bool> OpenGpxItemAsync(GpxItemEntity item)
        {
            // If the main window can open the entry, the result is true. Otherwise the user is
            // warned with the entry's name and the result is false, which ConvertSelectedItems
            // uses to skip the conversion.
            if (Gpx.OpenInMainWindow(Main, item)) { return true; }
            if (Interaction != null)
            {
                await Interaction.ShowMessageAsync(
                    item.Name + ": " + Loc.Instance["Db_X_TrackFileNotFound"],
                    Loc.Instance["Db_Text_Error"],
                    MessageBoxIcon.Warning);
            }
            return false;
        }

        [RelayCommand(CanExecute = nameof(HasSelectionInCurrentCategory))]
        private async Task EditSelected()
        {
            try
            {
                switch (SelectedCategory)
                {
                    case DatabaseCategory.Tracks:
                        // Only the first selected track or route is opened, even when several are
                        // marked.
                        if (SelectedTracks.Count > 0) { await OpenGpxItemAsync(SelectedTracks[0].Item); }
                        break;
                    case DatabaseCategory.Routes:
                        if (SelectedRoutes.Count > 0) { await OpenGpxItemAsync(SelectedRoutes[0].Item); }
                        break;
                    default:
                        // A POI is edited only when one is selected, and the list reloads only if
                        // the editor reports a change.
                        var changed = SelectedPois.Count > 0 && await EditPoiAsync(SelectedPois[0].Poi);
                        if (changed) { RefreshView(); }
                        break;
                }
            }
            catch (Exception ex) { await ShowErrorAsync(ex, nameof(EditSelected)); }
        }

        private async Task<bool> EditPoiAsync(POI poi)
        {
            // Änderungen des Editors lösen kein eigenes Neuladen der Ansicht aus.
            bool changed;
            // The whole editor dialog runs inside a suppression scope. Saves made in the editor
            // therefore raise no reload here, and the map and list are refreshed once the dialog
            // returns.
            using (SuppressChanges())
            {
                // With an interaction object the view's editor is used. Otherwise the main window
                // is asked to edit the POI.
                changed = Interaction != null
                    ? await Interaction.EditPoiAsync(poi)
                    : await Main.RequestEditPoiAsync(poi);
            }
            if (changed) { Main.RefreshPoisOnMapFromDatabase(); }
            return changed;
        }

        /// <summary>True, wenn in der gerade aktiven Kategorie ein Typ-Wandel
        /// sinnvoll ist – nur Track- und Routen-Auswahl.</summary>
        private bool CanConvertSelectedItems =>
            (HasSelectedTracks && SelectedCategory == DatabaseCategory.Tracks) ||
            (HasSelectedRoutes && SelectedCategory == DatabaseCategory.Routes);

        /// <summary>Track↔Route umwandeln: die Datei wird wie beim „Laden" in die
        /// Hauptansicht geladen, dort markiert und über den Konvertier-Befehl des
        /// Hauptfensters umgewandelt.</summary>
        [RelayCommand(CanExecute = nameof(CanConvertSelectedItems))]
        private async Task ConvertSelectedItems()
        {
            try
            {
                if (SelectedCategory == DatabaseCategory.Tracks)
                {
                    foreach (var row in SelectedTracks.ToList())
                    {
                        // The file path is resolved before opening, so that the newly loaded list
                        // entry can be matched by its source path afterwards.
                        var file = GpxDatabaseService.ResolveGpxFile(row.Item);
                        if (await OpenGpxItemAsync(row.Item))
                        {
                            // The last entry whose path matches, ignoring case, is chosen. If the
                            // same file is loaded more than once, the most recently added entry is
                            // the one converted.
                            var item = Main.TrackList.Items.LastOrDefault(i =>
                                string.Equals(i.SourceFilePath, file, StringComparison.OrdinalIgnoreCase));
                            if (item != null)
                            {
                                Main.TrackList.SelectedItem = item;
                                // The main window's conversion runs only if its CanExecute allows
                                // it for the entry just selected. Otherwise the file stays loaded
                                // without conversion.
                                if (Main.ConvertTrackToRouteCommand.CanExecute(null))
                                {
                                    Main.ConvertTrackToRouteCommand.Execute(null);
                                }
                            }
                        }
                    }
                }
                else if (SelectedCategory == DatabaseCategory.Routes)
                {
                    foreach (var row in SelectedRoutes.ToList())
                    {
                        var file = GpxDatabaseService.ResolveGpxFile(row.Item);
                        if (await OpenGpxItemAsync(row.Item))
                        {
                            var item = Main.RoutesList.Items.LastOrDefault(i =>
                                string.Equals(i.SourceFilePath, file, StringComparison.OrdinalIgnoreCase));
                            if (item != null)
                            {
                                Main.RoutesList.SelectedItem = item;
                                if (Main.ConvertRouteToTrackCommand.CanExecute(null))
                                {
                                    // The route-to-track command is awaited, so each route
                                    // finishes converting before the next file is opened.
                                    await Main.ConvertRouteToTrackCommand.ExecuteAsync(null);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { await ShowErrorAsync(ex, nameof(ConvertSelectedItems)); }
        }

        /// <summary>„Rating ändern": jeder Klick erhöht die Bewertung der markierten
        /// Einträge um eine Stufe (0 → 1 → … → 5 → 0).</summary>
        [RelayCommand(CanExecute = nameof(HasSelectionInCurrentCategory))]
        private async Task ChangeRating()
        {
            try
            {
                using (SuppressChanges())
                {
                    switch (SelectedCategory)
                    {
                        case DatabaseCategory.Tracks:
                            foreach (var row in SelectedTracks)
                            {
                                // The new rating is written to the row's entity and saved by
                                // casting it to the repository's type. Each item is updated on its
                                // own.
                                row.Item.Rating = NextRating(row.Item.Rating);
                                Db.Tracks.Update((Track)row.Item);
                            }
                            break;
                        case DatabaseCategory.Routes:
                            foreach (var row in SelectedRoutes)
                            {
                                row.Item.Rating = NextRating(row.Item.Rating);
                                Db.Routes.Update((Route)row.Item);
                            }
                            break;
                        default:
                            foreach (var row in SelectedPois)
                            {
                                row.Poi.Rating = NextRating(row.Poi.Rating);
                                Db.Pois.Update(row.Poi);
                            }
                            // POI ratings can change how markers look, so the map is rebuilt from
                            // the database after the POI loop.
                            Main.RefreshPoisOnMapFromDatabase();
                            break;
                    }
                }
                // One reload after all updates keeps the list in step with the new ratings.
                RefreshView();
            }
            catch (Exception ex) { await ShowErrorAsync(ex, nameof(ChangeRating)); }
        }

        /// <summary>Die Stufen 1..5 rotieren zyklisch zurück zu 0 (kein Rating).</summary>
        internal static int NextRating(int? rating)
        {
            // A missing rating counts as 0. Null or 0 gives 1, 4 gives 5, and 5 wraps to 0. Any
            // value of 5 or more also gives 0, for example 7 becomes 8, which is above 5 and
            // returns 0.
            var next = (rating ?? 0) + 1;
            return next > 5 ? 0 : next;
        }

        /// <summary>Der selektierte POI, wenn genau einer markiert ist – sonst null.</summary>
        private POI? SingleSelectedPoi => SelectedPois.Count == 1 ? SelectedPois[0].Poi : null;

        /// <summary>POI-Typen bearbeiten; ist genau ein POI markiert, übernimmt er den
        /// gewählten Typ.</summary>
        [RelayCommand]
        private async Task EditPoiTypes()
        {
            // These dialogs exist only in the view, so without an interaction object the command
            // returns silently.
            if (Interaction == null) { return; }
            try
            {
                // The POI is taken only when exactly one is selected. Otherwise null goes to the
                // dialog, and no POI is reassigned afterwards.
                var poi = SingleSelectedPoi;
                (bool Changed, int? TypeId) result;
                using (SuppressChanges()) { result = await Interaction.EditPoiTypesAsync(poi); }
                if (result.Changed)
                {
                    // The chosen type is written only when a single POI was selected, the dialog
                    // returned a type, and that type differs from the POI's current one. The
                    // second suppression scope covers this write.
                    if (poi != null && result.TypeId != null && poi.POITypeId != result.TypeId)
                    {
                        using var suppress = SuppressChanges();
                        Db.Pois.SetType(new[] { poi.Id }, result.TypeId);
                    }
                    // The map and list are refreshed whenever the dialog reports a change, even if
                    // no POI was reassigned, because edited types can affect the shown POIs.
                    Main.RefreshPoisOnMapFromDatabase();
                    RefreshView();
                }
            }
            catch (Exception ex) { await ShowErrorAsync(ex, nameof(EditPoiTypes)); }
        }

        /// <summary>POI-Kategorien bearbeiten; ist genau ein POI markiert, übernimmt er
        /// die gewählte Kategorie.</summary>
        [RelayCommand]
        private async Task EditPoiCategories()
        {
            if (Interaction == null) { return; }
            try
            {
                var poi = SingleSelectedPoi;
                (bool Changed, int? CategoryId) result;
                using (SuppressChanges()) { result = await Interaction.EditPoiCategoriesAsync(poi); }
                if (result.Changed)
                {
                    // This mirrors the type case: a category is written only for a single selected
                    // POI whose category really differs.
                    if (poi != null && result.CategoryId != null && poi.POICategoryId != result.CategoryId)
                    {
                        using var suppress = SuppressChanges();
                        Db.Pois.SetCategory(new[] { poi.Id }, result.CategoryId);
                    }
                    Main.RefreshPoisOnMapFromDatabase();
                    RefreshView();
                }
            }
            catch (Exception ex) { await ShowErrorAsync(ex, nameof(EditPoiCategories)); }
        }

        /// <summary>Ob überhaupt POIs angezeigt werden – Grundlage der POI-Befehle.</summary>
        private bool HasPois => Pois.Count > 0;

        /// <summary>Typ aller selektierten POIs auf einmal ändern.</summary>
        [RelayCommand(CanExecute = nameof(HasPois))]
        private async Task ChangePoiType()
        {
            if (Interaction == null) { return; }
            try
            {
                // The selected POIs are copied to a list before the dialog opens. With no
                // selection the list passed on is empty.
                using (SuppressChanges()) { await Interaction.ChangePoiTypeAsync(SelectedPois.Select(r => r.Poi).ToList()); }
                Main.RefreshPoisOnMapFromDatabase();
                RefreshView();
            }
            catch (Exception ex) { await ShowErrorAsync(ex, nameof(ChangePoiType)); }
        }

        [RelayCommand(CanExecute = nameof(HasPois))]
        private async Task ChangePoiCategory()
        {
            if (Interaction == null) { return; }
            try
            {
                using (SuppressChanges()) { await Interaction.ChangePoiCategoryAsync(SelectedPois.Select(r => r.Poi).ToList()); }
                Main.RefreshPoisOnMapFromDatabase();
                RefreshView();
            }
            catch (Exception ex) { await ShowErrorAsync(ex, nameof(ChangePoiCategory)); }
        }

        /// <summary>Selektierte POIs über <see cref="IDatabaseInteraction.ValidatePoisAsync"/>
        /// prüfen; bei Änderungen wird neu geladen.</summary>
        [RelayCommand(CanExecute = nameof(HasPois))]
        private async Task ValidatePois()
        {
            if (Interaction == null) { return; }
            try
            {
                bool changed;
                // The list reloads only when validation reports a change.
                using (SuppressChanges()) { changed = await Interaction.ValidatePoisAsync(SelectedPois.Select(r => r.Poi).ToList()); }
                if (changed)
                {
                    Main.RefreshPoisOnMapFromDatabase();
                    RefreshView();
                }
            }
            catch (Exception ex) { await ShowErrorAsync(ex, nameof(ValidatePois)); }
        }

        /// <summary>Dateien wählen → Tracks einlesen/anlegen (mit Fortschritt).</summary>
        [RelayCommand]
        private async Task ImportTracks()
        {
            if (Interaction == null) { return; }
            try
            {
                // Multiple files may be picked. Cancelling or picking nothing ends the command
                // before any progress dialog opens.
                var files = await Interaction.PickFilesAsync(Loc.Instance["Db_Title_SelectTracksToImport"], GpxFilter, true);
                if (files.Count == 0) { return; }
                using (SuppressChanges())
                {
                    // The import gets a progress adapter bound to the interaction object. The
                    // progress dialog is closed afterwards, on success and in the catch block
                    // alike.
                    ExportImport.ImportGpxTracksAndRoutes(files, Progress, addTracks: true, addRoutes: false);
                }
                await CloseProgressAsync();
                RefreshView();
            }
            catch (Exception ex)
            {
                await CloseProgressAsync();
                await ShowErrorAsync(ex, nameof(ImportTracks));
            }
        }

        [RelayCommand]
        private async Task ImportRoutes()
        {
            if (Interaction == null) { return; }
            try
            {
                var files = await Interaction.PickFilesAsync(Loc.Instance["Db_Title_SelectRoutesToImport"], GpxFilter, true);
                if (files.Count == 0) { return; }
                using (SuppressChanges())
                {
                    ExportImport.ImportGpxTracksAndRoutes(files, Progress, addTracks: false, addRoutes: true);
                }
                await CloseProgressAsync();
                RefreshView();
            }
            catch (Exception ex)
            {
                await CloseProgressAsync();
                await ShowErrorAsync(ex, nameof(ImportRoutes));
            }
        }

        [RelayCommand]
        private async Task ImportPois()
        {
            try
            {
                // A POI import handler attached to the main window takes precedence. The file
                // picker here is only the fallback when no handler is attached.
                if (Main.ImportPoisHandler != null)
                {
                    // Import über den POI-Import des Hauptfensters.
                    using (SuppressChanges()) { await Main.RequestImportPoisAsync(null); }
                }
                else if (Interaction != null)
                {
                    var files = await Interaction.PickFilesAsync(Loc.Instance["Db_Title_SelectPOIsToImport"], GpxFilter, true);
                    if (files.Count == 0) { return; }
                    using (SuppressChanges()) { ExportImport.ImportGpxPois(files, Progress); }
                    await CloseProgressAsync();
                }
                // Both paths end in a full reload. When neither a handler nor an interaction
                // object exists, this reload is all that happens.
                RefreshViewCore();
            }
            catch (Exception ex)
            {
                await CloseProgressAsync();
                await ShowErrorAsync(ex, nameof(ImportPois));
            }
        }

        /// <summary>Drag&amp;Drop: GPX-Dateien werden als Tracks/Routen und POIs
        /// importiert. Garmin-BaseCamp-Datenbanken (GDB) werden getrennt davon
        /// eingelesen.</summary>
        public async Task DropFilesAsync(IEnumerable<string> files)
        {
            try
            {
                // Paths that do not exist are dropped first, so the later filters see only real
                // files.
                var list = files.Where(File.Exists).ToList();

                // BaseCamp-GDB = fremdes Format → eigener Import.
                var gdbFiles = list.Where(f => DorsaTia.App.Services.Import.BaseCampImportDienst.IstGdbDatei(f)).ToList();
                if (gdbFiles.Count > 0)
                {
                    using (SuppressChanges())
                    {
                        new DorsaTia.App.Services.Import.BaseCampImportDienst(Db, Gpx).Importiere(gdbFiles, Progress);
                    }
                }

                // GPX files are selected by extension, ignoring case. Dropping a.gdb, b.GPX and
                // c.txt imports a through the GDB path and b as GPX, and ignores c.
                var gpxFiles = list.Where(f => f.EndsWith(".gpx", StringComparison.OrdinalIgnoreCase)).ToList();
                if (gpxFiles.Count == 0)
                {
                    // When no GPX file remains, the list is refreshed only if GDB files were
                    // imported. A drop of only unknown files changes nothing.
                    if (gdbFiles.Count > 0) { await CloseProgressAsync(); RefreshView(); }
                    return;
                }
                using (SuppressChanges())
                {
                    ExportImport.ImportGpxTracksAndRoutes(gpxFiles, Progress, addTracks: true, addRoutes: true);
                    // POIs are read from the same files after tracks and routes, unless the user
                    // cancelled during the first pass.
                    if (!Progress.IsCancellationRequested) { ExportImport.ImportGpxPois(gpxFiles, Progress); }
                }
                await CloseProgressAsync();
                RefreshView();
            }
            catch (Exception ex)
            {
                await CloseProgressAsync();
                await ShowErrorAsync(ex, nameof(DropFilesAsync));
            }
        }

        [RelayCommand(CanExecute = nameof(HasSelectedTracks))]
        private async Task DeleteSelectedTracks()
        {
            try
            {
                using (SuppressChanges())
                {
                    Db.Tracks.DeleteMany(SelectedTracks.Select(r => r.Id), true);
                }
                ClearSelection();
                RefreshView();
            }
            catch (Exception ex) { await ShowErrorAsync(ex, nameof(DeleteSelectedTracks)); }
        }

        [RelayCommand(CanExecute = nameof(HasSelectedRoutes))]
        private async Task DeleteSelectedRoutes()
        {
            try
            {
                using (SuppressChanges())
                {
                    Db.Routes.DeleteMany(SelectedRoutes.Select(r => r.Id), true);
                }
                ClearSelection();
                RefreshView();
            }
            catch (Exception ex) { await ShowErrorAsync(ex, nameof(DeleteSelectedRoutes)); }
        }

        [RelayCommand(CanExecute = nameof(HasSelectedPois))]
        private async Task DeleteSelectedPois()
        {
            try
            {
                using (SuppressChanges())
                {
                    DeletePoisCore(SelectedPois.Select(r => r.Poi).ToList());
                }
                ClearSelection();
                RefreshView();
            }
            catch (Exception ex) { await ShowErrorAsync(ex, nameof(DeleteSelectedPois)); }
        }

        [RelayCommand(CanExecute = nameof(HasPois))]
        private async Task DeleteAllOtherPois()
        {
            try
            {
                if (Pois.Count == 0) { return; }
                // The POIs currently listed are kept and all others in the database are removed.
                // With 100 POIs stored and 30 shown, 70 are deleted.
                var keep = Pois.Select(r => r.Id).ToHashSet();
                // Query with no condition is used to fetch every POI so that those outside the
                // list can be found.
                var others = Db.Pois.Query(null, null).Where(p => !keep.Contains(p.Id)).ToList();
                if (others.Count == 0) { return; }
                // The progress dialog is opened with the number of POIs to delete.
                Interaction?.OpenProgress(Loc.Instance["Db_Progress_DeletingPOIs"], others.Count);
                using (SuppressChanges()) { DeletePoisCore(others); }
                await CloseProgressAsync();
                RefreshView();
            }
            catch (Exception ex)
            {
                await CloseProgressAsync();
                await ShowErrorAsync(ex, nameof(DeleteAllOtherPois));
            }
        }

        private bool HasTracks => Tracks.Count > 0;
        private bool HasRoutes => Routes.Count > 0;

        /// <summary>
        /// With no interaction object there is nobody to ask, so the confirmation counts as given.
        /// </summary>
        private async Task<bool> ConfirmDeleteAllAsync() =>
            Interaction == null || await Interaction.ConfirmAsync(
                Loc.Instance["Db_Warning_AllDatabaseItemsWillBeDeleted"],
                Loc.Instance["Db_Text_Caution"],
                MessageBoxIcon.Warning);

        [RelayCommand(CanExecute = nameof(HasTracks))]
        private async Task DeleteAllTracks()
        {
            try
            {
                if (!await ConfirmDeleteAllAsync()) { return; }
                using (SuppressChanges())
                {
                    // Only the tracks currently listed are deleted. When a search or filter is
                    // active, that is the filtered set rather than the whole table.
                    Db.Tracks.DeleteMany(Tracks.Select(r => r.Id), true);
                }
                ClearSelection();
                RefreshView();
            }
            catch (Exception ex) { await ShowErrorAsync(ex, nameof(DeleteAllTracks)); }
        }

        [RelayCommand(CanExecute = nameof(HasRoutes))]
        private async Task DeleteAllRoutes()
        {
            try
            {
                if (!await ConfirmDeleteAllAsync()) { return; }
                using (SuppressChanges())
                {
                    Db.Routes.DeleteMany(Routes.Select(r => r.Id), true);
                }
                ClearSelection();
                RefreshView();
            }
            catch (Exception ex) { await ShowErrorAsync(ex, nameof(DeleteAllRoutes)); }
        }

        [RelayCommand(CanExecute = nameof(HasPois))]
        private async Task DeleteAllPois()
        {
            try
            {
                if (!await ConfirmDeleteAllAsync()) { return; }
                // The POI rows are turned into POI objects so that DeletePoisCore can also remove
                // their markers.
                using (SuppressChanges()) { DeletePoisCore(Pois.Select(r => r.Poi).ToList()); }
                ClearSelection();
                RefreshView();
            }
            catch (Exception ex) { await ShowErrorAsync(ex, nameof(DeleteAllPois)); }
        }

        [RelayCommand(CanExecute = nameof(HasPois))]
        private async Task FindDuplicatePois()
        {
            try
            {
                // A message appears only when no duplicates were found. A successful search shows
                // its result in the list itself.
                if (!ShowDuplicates() && Interaction != null)
                {
                    await Interaction.ShowMessageAsync(
                        Loc.Instance["Db_Text_NoDuplicatesPOIsFound"],
                        Loc.Instance["Db_Text_Info"],
                        MessageBoxIcon.Information);
                }
            }
            catch (Exception ex) { await ShowErrorAsync(ex, nameof(FindDuplicatePois)); }
        }

        /// <summary>Sucht doppelte POIs und zeigt sie anstelle der bisherigen Liste an;
        /// <see cref="SearchResultDisplayText"/> und <see cref="HasDuplicatePois"/>
        /// kennzeichnen die Duplikat-Ansicht.</summary>
        private bool ShowDuplicates()
        {
            // The flag is reset first, so a search that finds nothing also turns the duplicate
            // view off.
            HasDuplicatePois = false;
            var grouped = Db.Pois.FindDuplicates();
            // With no duplicates the current list stays untouched, but command states are still
            // updated for the reset flag.
            if (grouped.Count == 0) { UpdateCommandStates(); return false; }
            Pois.Clear();
            // The groups are flattened in order, so members of one group appear next to each other
            // in the list.
            foreach (var poi in grouped.SelectMany(g => g)) { Pois.Add(new PoiRow(poi)); }
            SearchResultDisplayText = Pois.Count + " " + Loc.Instance["Db_Label_POIs"] + " (" +
                Loc.Instance["Db_X_Duplicates"] + ")";
            HasDuplicatePois = true;
            UpdateCommandStates();
            return true;
        }

        private bool CanDeleteDuplicates => HasPois && HasDuplicatePois;

        [RelayCommand(CanExecute = nameof(CanDeleteDuplicates))]
        private async Task DeleteOlderDuplicatePois()
        {
            try
            {
                // Each group loses all entries except its last. A group of 3 has its first 2
                // deleted, while a group of 1 keeps its only entry.
                var toRemove = Db.Pois.FindDuplicates().SelectMany(g => g.Take(g.Count - 1)).ToList();
                using (SuppressChanges()) { DeletePoisCore(toRemove); }
                ClearSelection();
                // After deleting, the duplicate search runs again. If nothing is left to show, the
                // ordinary list is reloaded instead.
                if (!ShowDuplicates()) { RefreshView(); }
            }
            catch (Exception ex) { await ShowErrorAsync(ex, nameof(DeleteOlderDuplicatePois)); }
        }

        [RelayCommand(CanExecute = nameof(CanDeleteDuplicates))]
        private async Task DeleteNewerDuplicatePois()
        {
            try
            {
                // Each group keeps its first entry and loses the rest, the reverse of the
                // older-duplicate deletion.
                var toRemove = Db.Pois.FindDuplicates().SelectMany(g => g.Skip(1)).ToList();
                using (SuppressChanges()) { DeletePoisCore(toRemove); }
                ClearSelection();
                if (!ShowDuplicates()) { RefreshView(); }
            }
            catch (Exception ex) { await ShowErrorAsync(ex, nameof(DeleteNewerDuplicatePois)); }
        }

        private async Task<string?> PickExportFolderAsync() =>
            Interaction == null ? null : await Interaction.PickFolderAsync(Loc.Instance["Db_Text_SelectFolder"]);

        private async Task ExportGpxItemsAsync(IEnumerable<GpxItemEntity> items, bool tracks)
        {
            var folder = await PickExportFolderAsync();
            // A cancelled folder choice, or a missing interaction object, ends the export without
            // touching progress.
            if (folder == null) { return; }
            int count;
            try
            {
                // OfType keeps only entities of the matching class, so a mixed sequence exports
                // only tracks or only routes.
                count = tracks
                    ? ExportImport.ExportTracks(items.OfType<Track>(), folder, Progress)
                    : ExportImport.ExportRoutes(items.OfType<Route>(), folder, Progress);
            }
            finally
            {
                // The progress dialog is closed even when the export throws. The exception then
                // reaches the calling command's error handler.
                await CloseProgressAsync();
            }
            var text = Loc.Instance["Db_Text_ExportFinished"] + ": " + count + " " +
                (tracks ? Loc.Instance["Db_Text_TracksExported"] : Loc.Instance["Db_Text_RoutesExported"]);
            if (Interaction != null)
            {
                await Interaction.ShowMessageAsync(text, Loc.Instance["Db_Text_Info"], MessageBoxIcon.Information);
            }
        }

        [RelayCommand(CanExecute = nameof(HasTracks))]
        private async Task ExportAllTracks()
        {
            try { await ExportGpxItemsAsync(Tracks.Select(r => r.Item), tracks: true); }
            catch (Exception ex) { await ShowErrorAsync(ex, nameof(ExportAllTracks)); }
        }

        [RelayCommand(CanExecute = nameof(HasSelectedTracks))]
        private async Task ExportSelectedTracks()
        {
            try { await ExportGpxItemsAsync(SelectedTracks.Select(r => r.Item), tracks: true); }
            catch (Exception ex) { await ShowErrorAsync(ex, nameof(ExportSelectedTracks)); }
        }

        [RelayCommand(CanExecute = nameof(HasRoutes))]
        private async Task ExportAllRoutes()
        {
            try { await ExportGpxItemsAsync(Routes.Select(r => r.Item), tracks: false); }
            catch (Exception ex) { await ShowErrorAsync(ex, nameof(ExportAllRoutes)); }
        }

        /// <summary>Markierte Tracks aus der Datenbank in die TdCloud hochladen.</summary>
        [RelayCommand(CanExecute = nameof(HasSelectedTracks))]
        private async Task UploadSelectedTracksToCloud()
        {
            try { await UploadToCloudAsync(SelectedTracks.Select(r => r.Item), tracks: true); }
            catch (Exception ex) { await ShowErrorAsync(ex, nameof(UploadSelectedTracksToCloud)); }
        }

        /// <summary>Markierte Routen aus der Datenbank in die TdCloud hochladen
        /// (wie <see cref="UploadSelectedTracksToCloud"/>, aber Routen).</summary>
        [RelayCommand(CanExecute = nameof(HasSelectedRoutes))]
        private async Task UploadSelectedRoutesToCloud()
        {
            try { await UploadToCloudAsync(SelectedRoutes.Select(r => r.Item), tracks: false); }
            catch (Exception ex) { await ShowErrorAsync(ex, nameof(UploadSelectedRoutesToCloud)); }
        }

        /// <summary>Gemeinsamer Upload-Ablauf für Track-/Routen-Einträge der Datenbank:
        /// je Eintrag wird die Datei über <see cref="GpxDatabaseService.ReadGpx"/> gelesen
        /// und jeder daraus gebildete <see cref="CloudUploadAuftrag"/>
        /// (<see cref="CloudUploadAuftraege.FuerZeile"/>) hochgeladen.</summary>
        private async Task UploadToCloudAsync(IEnumerable<GpxItemEntity> items, bool tracks)
        {
            // The free edition never uploads. It shows an informational message and returns before
            // any cloud service is looked up.
            if (DorsaTia.Core.Licensing.LicenseGate.IsFreeEdition)
            {
                if (Interaction != null)
                {
                    await Interaction.ShowMessageAsync(
                        Loc.Instance["TdCloud_GoProMessage"],
                        Loc.Instance["TdCloud_GoProTitle"],
                        MessageBoxIcon.Information);
                }
                return;
            }

            // The cloud service comes from the application's service provider. If it is not
            // registered, the upload quietly does nothing.
            var cloud = App.Services?.GetService(typeof(DorsaTia.Core.Services.CloudGpxService)) as DorsaTia.Core.Services.CloudGpxService;
            if (cloud is null) { return; }

            var liste = items.ToList();
            if (liste.Count == 0) { return; }

            int failed = 0;
            int index = 0, max = liste.Count;
            var progress = Progress;
            var laufText = Loc.Instance[tracks ? "TdCloud_UploadingTrack" : "TdCloud_UploadingRoute"];
            // The progress maximum is the number of entries, not the number of upload jobs. With 3
            // entries the text runs from 1/3 to 3/3.
            progress.Open(laufText, max);
            try
            {
                foreach (var item in liste)
                {
                    if (progress.IsCancellationRequested) { break; }
                    index++;
                    progress.Report($"{laufText} {index}/{max}", index);

                    // Each entry's file is read, and FuerZeile turns it into zero or more upload
                    // jobs, filtered by whether tracks or routes are being uploaded.
                    var (tracksRoh, routesRoh) = GpxDatabaseService.ReadGpx(item);
                    foreach (var a in CloudUploadAuftraege.FuerZeile(item, tracksRoh, routesRoh, tracks))
                    {
                        // Cancellation is checked before every job as well as every entry. It
                        // stops the inner loop, and the outer check then ends the outer loop.
                        if (progress.IsCancellationRequested) { break; }
                        bool ok = a.IstTrack
                            ? await cloud.UploadTrackAsync(a.Track!, a.Name, a.Beschreibung, a.HashTags, true, a.StartLatitude, a.StartLongitude, a.Metriken)
                            : await cloud.UploadRouteAsync(a.Route!, a.Name, a.Beschreibung, a.HashTags, true, a.StartLatitude, a.StartLongitude, a.Metriken);
                        // A false result counts as a failure without stopping the loop. With 3
                        // entries of which one has a failing job, failed ends at 1.
                        if (!ok) { failed++; }
                    }
                }
            }
            finally
            {
                await CloseProgressAsync();
            }

            // The cloud view is notified after the progress dialog closes, including when the user
            // cancelled part-way.
            await TdCloudViewModel.GpxItemsChangedAsync();   // TdCloud-Ansicht aktuell halten

            // The warning shows the diagnostics log path from the cloud service and appears only
            // if at least one upload failed.
            if (Interaction != null && failed > 0)
            {
                var logPath = DorsaTia.Core.Services.CloudGpxService.DiagnosticsLogPath;
                await Interaction.ShowMessageAsync(
                    string.Format(Loc.Instance["TdCloud_UploadFailedWithLog"], logPath),
                    Loc.Instance["TdCloud_Title"],
                    MessageBoxIcon.Warning);
            }
        }

        [RelayCommand(CanExecute = nameof(HasSelectedRoutes))]
        private async Task ExportSelectedRoutes()
        {
            try { await ExportGpxItemsAsync(SelectedRoutes.Select(r => r.Item), tracks: false); }
            catch (Exception ex) { await ShowErrorAsync(ex, nameof(ExportSelectedRoutes)); }
        }

        private async Task ExportPoisAsync(List<POI> pois)
        {
            // An empty list exports nothing and shows no dialog.
            if (pois.Count == 0) { return; }
            // Ist ein POI-Export des Hauptfensters angeschlossen, übernimmt dieser den Export.
            if (Main.ExportPoisHandler != null)
            {
                // An export handler attached to the main window takes over completely, and no
                // folder is chosen here.
                await Main.RequestExportPoisAsync(pois);
                return;
            }
            var folder = await PickExportFolderAsync();
            if (folder == null) { return; }
            int count;
            try { count = ExportImport.ExportPois(pois, folder, Progress); }
            finally { await CloseProgressAsync(); }
            if (Interaction != null)
            {
                await Interaction.ShowMessageAsync(
                    Loc.Instance["Db_Text_ExportFinished"] + ": " + count + " " + Loc.Instance["Db_Text_POIsExported"],
                    Loc.Instance["Db_Text_Info"],
                    MessageBoxIcon.Information);
            }
        }

        [RelayCommand(CanExecute = nameof(HasPois))]
        private async Task ExportAllPois()
        {
            // All POIs stored in the database are exported, not only the rows listed. The command
            // is enabled as soon as the list holds any POI.
            try { await ExportPoisAsync(Db.Pois.GetAll()); }
            catch (Exception ex)
            {
                await CloseProgressAsync();
                await ShowErrorAsync(ex, nameof(ExportAllPois));
            }
        }

        /// <summary>
        /// Only the marked POIs are exported, so the command is enabled while some are marked.
        /// </summary>
        private bool CanExportPois => HasSelectedPois;

        [RelayCommand(CanExecute = nameof(CanExportPois))]
        private async Task ExportPois()
        {
            try { await ExportPoisAsync(SelectedPois.Select(r => r.Poi).ToList()); }
            catch (Exception ex)
            {
                await CloseProgressAsync();
                await ShowErrorAsync(ex, nameof(ExportPois));
            }
        }

        /// <summary>
        /// Only rows with an image count. With three POIs selected, two of them with images, the
        /// plural command is enabled and this single-picture command is disabled.
        /// </summary>
        private bool CanExportPoiPicture => SelectedPois.Count(r => r.HasImage) == 1;
        private bool CanExportPoiPictures => SelectedPois.Count(r => r.HasImage) > 1;

        /// <summary>Bild eines POIs exportieren (Speichern unter).</summary>
        [RelayCommand(CanExecute = nameof(CanExportPoiPicture))]
        private async Task ExportPoiPicture()
        {
            if (Interaction == null) { return; }
            try
            {
                // The command is enabled only when exactly one selected row has an image, so this
                // First call finds that row.
                var poi = SelectedPois.First(r => r.HasImage).Poi;
                var source = poi.AttachmentFullPath;
                // The save dialog proposes the attachment's own file name and offers the picture
                // filter.
                var target = await Interaction.PickSaveFileAsync(
                    Loc.Instance["Db_Title_SavePicture"], Path.GetFileName(source), PictureFilter[0]);
                if (target == null) { return; }
                // An existing target file is overwritten.
                File.Copy(source, target, true);
            }
            catch (Exception ex) { await ShowErrorAsync(ex, nameof(ExportPoiPicture)); }
        }

        /// <summary>Bilder aller selektierten POIs in einen gewählten Ordner exportieren.</summary>
        [RelayCommand(CanExecute = nameof(CanExportPoiPictures))]
        private async Task ExportPoiPictures()
        {
            if (Interaction == null) { return; }
            try
            {
                var folder = await PickExportFolderAsync();
                if (folder == null) { return; }
                var exported = 0;
                foreach (var row in SelectedPois.Where(r => r.HasImage))
                {
                    try
                    {
                        // Each picture keeps its own file name in the chosen folder. A failed copy
                        // is logged and skipped, and the final count includes only successful
                        // copies.
                        File.Copy(row.Poi.AttachmentFullPath,
                            Path.Combine(folder, Path.GetFileName(row.Poi.AttachmentFullPath)), true);
                        exported++;
                    }
                    catch (Exception ex) { DebugLog.Write("DatabaseViewModel.ExportPoiPictures copy failed: " + ex.Message); }
                }
                await Interaction.ShowMessageAsync(
                    Loc.Instance["Db_Text_ExportFinished"] + ": " + exported + " " + Loc.Instance["Db_Text_FilesExported"],
                    Loc.Instance["Db_Text_Info"], MessageBoxIcon.Information);
            }
            catch (Exception ex) { await ShowErrorAsync(ex, nameof(ExportPoiPictures)); }
        }

        /// <summary>POI-Bild im eigenen Fenster groß anzeigen (Doppelklick).</summary>
        [RelayCommand]
        private void PreviewPoiImage(string? guid)
        {
            if (string.IsNullOrEmpty(guid) || Interaction == null) { return; }
            // The row is found by GUID, ignoring case. A row without an image opens no preview.
            var row = Pois.FirstOrDefault(r => string.Equals(r.GUID, guid, StringComparison.OrdinalIgnoreCase));
            if (row?.HasImage == true) { Interaction.ShowPoiImagePreview(row.Poi.AttachmentFullPath); }
        }

        /// <summary>Schlagworte der markierten Einträge pflegen: per
        /// <see cref="MainWindowViewModel.RequestManageHashTagsAsync"/> öffnet das
        /// Hauptfenster den Schlagworte-Dialog. DB-schreibend wie ein Editor →
        /// <c>SuppressChanges</c>; danach Anzeige auffrischen.</summary>
        [RelayCommand]
        private async Task ManageHashTagsTrack()
        {
            try
            {
                // The hashtag dialog writes to the database, so it runs inside a suppression
                // scope, and the list reloads once afterwards.
                using (SuppressChanges())
                {
                    await Main.RequestManageHashTagsAsync(GpxItemType.Track, SelectedTracks.Select(r => r.Id).ToList());
                }
                RefreshViewCore();
            }
            catch (Exception ex) { await ShowErrorAsync(ex, nameof(ManageHashTagsTrack)); }
        }

        // Gleich wie ManageHashTagsTrack, für Routen
        [RelayCommand]
        private async Task ManageHashTagsRoute()
        {
            try
            {
                using (SuppressChanges())
                {
                    await Main.RequestManageHashTagsAsync(GpxItemType.Route, SelectedRoutes.Select(r => r.Id).ToList());
                }
                RefreshViewCore();
            }
            catch (Exception ex) { await ShowErrorAsync(ex, nameof(ManageHashTagsRoute)); }
        }

        // Gleich wie ManageHashTagsTrack, für POIs; zusätzlich werden die
        // POIs auf der Karte aus der Datenbank aufgefrischt.
        [RelayCommand]
        private async Task ManageHashTagsPoi()
        {
            try
            {
                using (SuppressChanges())
                {
                    await Main.RequestManageHashTagsAsync(GpxItemType.POI,
                        SelectedPois.Select(r => r.Id).ToList());
                }
                // For POIs the map is rebuilt too, because marker data may include the edited
                // tags.
                Main.RefreshPoisOnMapFromDatabase();
                RefreshViewCore();
            }
            catch (Exception ex) { await ShowErrorAsync(ex, nameof(ManageHashTagsPoi)); }
        }

        // ------------------------------------------------------------------
        // Umbenennen
        // ------------------------------------------------------------------

        /// <summary>Umbenennen ist nur möglich, wenn genau ein Eintrag markiert ist.</summary>
        private bool CanRenameTrack => SelectedTracks.Count == 1;
        private bool CanRenameRoute => SelectedRoutes.Count == 1;
        private bool CanRenamePoi => SelectedPois.Count == 1;

        /// <summary>Markierten Track umbenennen.</summary>
        [RelayCommand(CanExecute = nameof(CanRenameTrack))]
        private async Task RenameTrack()
        {
            // The command is enabled only for exactly one selected track. FirstOrDefault also
            // covers a call with no selection, which RenameGpxItemAsync ignores.
            await RenameGpxItemAsync(SelectedTracks.FirstOrDefault()?.Item);
        }

        [RelayCommand(CanExecute = nameof(CanRenameRoute))]
        private async Task RenameRoute()
        {
            await RenameGpxItemAsync(SelectedRoutes.FirstOrDefault()?.Item);
        }

        private async Task RenameGpxItemAsync(GpxItemEntity? item)
        {
            if (item is null || Interaction == null) { return; }
            try
            {
                var neu = await Interaction.RenameAsync(Loc.Instance["Db_Menu_Rename"], item.Name ?? string.Empty);
                // A blank answer, or one equal to the current name, leaves the entry unchanged. A
                // real new name is trimmed before it is saved.
                if (string.IsNullOrWhiteSpace(neu) || neu == item.Name) { return; }
                using (SuppressChanges()) { Gpx.Rename(item, neu.Trim()); }
                RefreshView();
            }
            catch (Exception ex) { await ShowErrorAsync(ex, nameof(RenameGpxItemAsync)); }
        }

        /// <summary>Den einzigen selektierten POI umbenennen: ändert
        /// <see cref="POI.Name"/> in der DB und frischt Karte und Ansicht auf.</summary>
        [RelayCommand(CanExecute = nameof(CanRenamePoi))]
        private async Task RenamePoi()
        {
            // The count is checked again here because the command can run without its CanExecute
            // having been evaluated.
            if (Interaction == null || SelectedPois.Count != 1) { return; }
            try
            {
                var poi = SelectedPois[0].Poi;
                var neu = await Interaction.RenameAsync(Loc.Instance["Db_Title_RenamePOI"], poi.Name ?? string.Empty);
                if (string.IsNullOrWhiteSpace(neu) || neu == poi.Name) { return; }
                // The name is changed on the row's POI object before saving, so the list shows the
                // new name even before the reload.
                poi.Name = neu.Trim();
                using (SuppressChanges()) { Db.Pois.Update(poi); }
                Main.RefreshPoisOnMapFromDatabase();
                RefreshView();
            }
            catch (Exception ex) { await ShowErrorAsync(ex, nameof(RenamePoi)); }
        }

        // ------------------------------------------------------------------
        // Öffentliche Helfer für Aufrufer aus dem Hauptfenster
        // ------------------------------------------------------------------

        /// <summary>Wechselt auf die angeforderte Kategorie und zeigt genau die
        /// übergebenen Einträge; ein einzelner Eintrag wird über die Suche
        /// „id=…" gefiltert.</summary>
        public void SelectItems(GpxItemType type, IReadOnlyList<int> ids)
        {
            // The category is switched before filtering. The tab-change hook may already filter
            // the new tab, and the code below then sets the final content.
            SelectedCategory = type switch
            {
                GpxItemType.Track => DatabaseCategory.Tracks,
                GpxItemType.Route => DatabaseCategory.Routes,
                _ => DatabaseCategory.POIs
            };

            if (ids.Count == 1)
            {
                // A single id becomes the search text id=N, for example id=42, and goes through
                // the normal search parser.
                SearchParameters = "id=" + ids[0];
                FilterCurrent();
            }
            else
            {
                SearchParameters = null;
                switch (SelectedCategory)
                {
                    case DatabaseCategory.Tracks:
                        // Several ids are loaded directly from the repository with the search box
                        // emptied, so the list shows exactly those entries in the repository's
                        // order.
                        Replace(Tracks, Db.Tracks.GetByIds(ids).Select(t => new GpxItemRow(t)));
                        SearchResultDisplayText = Tracks.Count + " " + Loc.Instance["Db_Text_Tracks"];
                        break;
                    case DatabaseCategory.Routes:
                        Replace(Routes, Db.Routes.GetByIds(ids).Select(t => new GpxItemRow(t)));
                        SearchResultDisplayText = Routes.Count + " " + Loc.Instance["Db_Text_Routes"];
                        break;
                    default:
                        Replace(Pois, Db.Pois.GetByIds(ids).Select(t => new PoiRow(t)));
                        SearchResultDisplayText = Pois.Count + " " + Loc.Instance["Db_Label_POIs"];
                        break;
                }
            }
            UpdateCommandStates();
        }

        // ------------------------------------------------------------------
        // Schlagwort-Suche in der POI-Liste
        // ------------------------------------------------------------------
        public void FilterByHashTag(string hashTag)
        {
            // The category is switched to POIs first, so FilterPois runs on the POI tab's search.
            SelectedCategory = DatabaseCategory.POIs;
            SearchParameters = hashTag;
            FilterPois();
        }

        // ------------------------------------------------------------------
        // Selektion und Vorschau
        // ------------------------------------------------------------------

        public void SetSelection(DatabaseCategory category, IEnumerable<object> items)
        {
            var list = items.ToList();
            switch (category)
            {
                case DatabaseCategory.Tracks:
                    // OfType drops items of other types that the view passes in. The other
                    // categories' selections are left as they were.
                    SelectedTracks = list.OfType<GpxItemRow>().ToList();
                    SelectedItemsDisplayText = SelectedTracks.Count + " " + Loc.Instance["Db_Text_ItemsSelected"];
                    // The preview shows the last selected track, which is usually the one the user
                    // most recently added to the selection.
                    if (SelectedTracks.Count > 0) { PreviewGpxItem(SelectedTracks[SelectedTracks.Count - 1].Item); }
                    break;
                case DatabaseCategory.Routes:
                    SelectedRoutes = list.OfType<GpxItemRow>().ToList();
                    SelectedItemsDisplayText = SelectedRoutes.Count + " " + Loc.Instance["Db_Text_ItemsSelected"];
                    if (SelectedRoutes.Count > 0) { PreviewGpxItem(SelectedRoutes[SelectedRoutes.Count - 1].Item); }
                    break;
                default:
                    SelectedPois = list.OfType<PoiRow>().ToList();
                    SelectedItemsDisplayText = SelectedPois.Count + " " + Loc.Instance["Db_Text_ItemsSelected"];
                    // Every selected POI is shown as a preview marker, unlike tracks and routes,
                    // where only one is previewed.
                    if (SelectedPois.Count > 0) { PreviewPois(SelectedPois.Select(r => r.Poi).ToList()); }
                    break;
            }
            OnPropertyChanged(nameof(HasSelectedTracks));
            OnPropertyChanged(nameof(HasSelectedRoutes));
            OnPropertyChanged(nameof(HasSelectedPois));
            UpdateCommandStates();
        }

        public void ClearSelection()
        {
            // New empty lists replace the old ones instead of clearing them. Code that still holds
            // an old list, such as a loop over a snapshot, is not affected.
            SelectedTracks = new List<GpxItemRow>();
            SelectedRoutes = new List<GpxItemRow>();
            SelectedPois = new List<PoiRow>();
            SelectedItemsDisplayText = string.Empty;
            OnPropertyChanged(nameof(HasSelectedTracks));
            OnPropertyChanged(nameof(HasSelectedRoutes));
            OnPropertyChanged(nameof(HasSelectedPois));
            UpdateCommandStates();
        }

        /// <summary>Zeigt den markierten Track bzw. die markierte Route als Vorschau
        /// und zentriert die Karte auf den Startpunkt.</summary>
        private void PreviewGpxItem(GpxItemEntity item)
        {
            // Reading or preview errors are only logged, so a broken file never interrupts a
            // selection change.
            try
            {
                var file = item.AttachmentFullPath;
                if (!string.IsNullOrEmpty(file) && File.Exists(file))
                {
                    var (tracks, routes) = LiesTracksUndRouten(file);
                    var name = Path.GetFileName(file);
                    // A track entry previews the file's first track. Otherwise the first route
                    // that is not a routing overlay is preferred, falling back to the first route
                    // and finally to the first track.
                    if (item is Track && tracks.Count > 0)
                    {
                        Main.SetCloudPreview(tracks[0], null, name);
                    }
                    else if (routes.Count > 0)
                    {
                        Main.SetCloudPreview(null, routes.FirstOrDefault(r => !(r.IsRoutingOverlay ?? false)) ?? routes[0], name);
                    }
                    else if (tracks.Count > 0)
                    {
                        Main.SetCloudPreview(tracks[0], null, name);
                    }
                }
                // The map centres on the stored start point even when the file is missing, as long
                // as both coordinates are set.
                if (item.StartLatitude.HasValue && item.StartLongitude.HasValue)
                {
                    Main.CenterMapAt(item.StartLatitude.Value, item.StartLongitude.Value);
                }
            }
            catch (Exception ex) { DebugLog.Write("DatabaseViewModel.PreviewGpxItem failed: " + ex.Message); }
        }

        /// <summary>Liest alle Tracks und Routen einer GPX-Datei.</summary>
        internal static (List<GpxTrack>, List<GpxRoute>) LiesTracksUndRouten(string file)
        {
            // The file is read front to back. Tracks and routes are collected in file order, and
            // other object types are skipped.
            var tracks = new List<GpxTrack>();
            var routes = new List<GpxRoute>();
            using var stream = File.OpenRead(file);
            using var reader = new GpxReader(stream);
            while (reader.Read())
            {
                if (reader.ObjectType == GpxObjectType.Track && reader.Track != null)
                {
                    tracks.Add(reader.Track);
                }
                else if (reader.ObjectType == GpxObjectType.Route && reader.Route != null)
                {
                    routes.Add(reader.Route);
                }
            }
            return (tracks, routes);
        }

        private void PreviewPois(List<POI> pois)
        {
            try
            {
                Main.AddPoisToMap(pois, isPreview: true);
                // The map centres on the last POI with a location, while OpenSelected uses the
                // first.
                var last = pois.LastOrDefault(p => p.HasLocation);
                if (last != null) { Main.CenterMapAt(last.Latitude!.Value, last.Longitude!.Value); }
            }
            catch (Exception ex) { DebugLog.Write("DatabaseViewModel.PreviewPois failed: " + ex.Message); }
        }

        // ------------------------------------------------------------------
        // Laden und Filtern
        // ------------------------------------------------------------------

        public virtual void OnShown()
        {
            // A view that was hidden while changes happened reloads only when it is shown again.
            if (!_everLoaded || _dirty) { RefreshView(); }
        }

        public void FilterCurrent()
        {
            // The default branch covers the POI tab, because SelectedCategory's clamping leaves no
            // other value.
            switch (SelectedCategory)
            {
                case DatabaseCategory.Tracks:
                    FilterTracks();
                    return;
                case DatabaseCategory.Routes:
                    FilterRoutes();
                    return;
                default:
                    FilterPois();
                    return;
            }
        }

        public void FilterTracks()
        {
            try
            {
                // An empty parse result passes a null condition, so the query returns every track
                // up to the sort order's limit.
                var parsed = DatabaseSearchParser.Parse(DatabaseCategory.Tracks, SearchParameters, null, null);
                var result = Db.Tracks.Query(parsed.IsEmpty ? null : parsed.Where, parsed.Parameters, SortOrder.OrderBy, SortOrder.Limit);
                Replace(Tracks, result.Select(t => new GpxItemRow(t)));
            }
            catch (Exception ex)
            {
                DebugLog.Write("DatabaseViewModel.FilterTracks failed: " + ex);
                // On any failure the list is emptied. The count text in finally then reads 0, and
                // the error goes only to the debug log.
                Tracks.Clear();
            }
            finally
            {
                SearchResultDisplayText = Tracks.Count + " " + Loc.Instance["Db_Text_Tracks"];
                // The flag is set even after a failure, so OnShown does not keep retrying on every
                // show.
                _everLoaded = true;
                UpdateCommandStates();
            }
        }

        public void FilterRoutes()
        {
            try
            {
                var parsed = DatabaseSearchParser.Parse(DatabaseCategory.Routes, SearchParameters, null, null);
                var result = Db.Routes.Query(parsed.IsEmpty ? null : parsed.Where, parsed.Parameters, SortOrder.OrderBy, SortOrder.Limit);
                Replace(Routes, result.Select(r => new GpxItemRow(r)));
            }
            catch (Exception ex)
            {
                DebugLog.Write("DatabaseViewModel.FilterRoutes failed: " + ex);
                Routes.Clear();
            }
            finally
            {
                SearchResultDisplayText = Routes.Count + " " + Loc.Instance["Db_Text_Routes"];
                _everLoaded = true;
                UpdateCommandStates();
            }
        }

        public void FilterPois()
        {
            try
            {
                // A normal POI filter always leaves the duplicate view, which disables the
                // duplicate-deletion commands.
                HasDuplicatePois = false;
                // The POI parser also gets lookup tables from type and category names to ids, so
                // the search text can refer to those names.
                var parsed = DatabaseSearchParser.Parse(DatabaseCategory.POIs, SearchParameters, TypeIdsByName(), CategoryIdsByName());
                var result = Db.Pois.Query(parsed.IsEmpty ? null : parsed.Where, parsed.Parameters, SortOrder.OrderBy, SortOrder.Limit);
                Replace(Pois, result.Select(p => new PoiRow(p)));
            }
            catch (Exception ex)
            {
                DebugLog.Write("DatabaseViewModel.FilterPois failed: " + ex);
                Pois.Clear();
            }
            finally
            {
                SearchResultDisplayText = Pois.Count + " " + Loc.Instance["Db_Label_POIs"];
                _everLoaded = true;
                UpdateCommandStates();
            }
        }

        private Dictionary<string, int> TypeIdsByName()
        {
            var result = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (var type in Db.PoiTypes.GetAll())
            {
                // Names compare without regard to case, and the first id read for a name wins. If
                // both "Cafe" and "CAFE" exist, the later one is skipped by TryAdd.
                if (!string.IsNullOrWhiteSpace(type.Name)) { result.TryAdd(type.Name, type.Id); }
            }
            return result;
        }

        private Dictionary<string, int> CategoryIdsByName()
        {
            var result = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (var category in Db.PoiCategories.GetAll())
            {
                if (!string.IsNullOrWhiteSpace(category.Name)) { result.TryAdd(category.Name, category.Id); }
            }
            return result;
        }

        /// <summary>Zeigt die Einträge innerhalb des Kartenausschnitts; bei POIs mit aktiver
        /// Suche wird das Suchergebnis zusätzlich auf den Ausschnitt beschränkt.</summary>
        public void FilterByBounds(GeoBounds bounds)
        {
            switch (SelectedCategory)
            {
                case DatabaseCategory.Tracks:
                    // Tracks and routes replace the search with a plain bounds query, so the
                    // search box is emptied.
                    SearchParameters = null;
                    Replace(Tracks, Db.Tracks.GetInBounds(bounds).Select(t => new GpxItemRow(t)));
                    SearchResultDisplayText = Tracks.Count + " " + Loc.Instance["Db_Text_Tracks"];
                    break;
                case DatabaseCategory.Routes:
                    SearchParameters = null;
                    Replace(Routes, Db.Routes.GetInBounds(bounds).Select(r => new GpxItemRow(r)));
                    SearchResultDisplayText = Routes.Count + " " + Loc.Instance["Db_Text_Routes"];
                    break;
                default:
                    if (IsSearchActive)
                    {
                        // With an active POI search, the search result is loaded first and then
                        // narrowed to POIs with a location inside the bounds.
                        FilterPois();
                        // ToList materialises the matches before Replace clears the same
                        // collection. A lazy query would otherwise enumerate the emptied list and
                        // yield nothing.
                        var inBounds = Pois.Where(r => r.Poi.HasLocation && bounds.Contains(r.Poi.Latitude!.Value, r.Poi.Longitude!.Value)).ToList();
                        Replace(Pois, inBounds);
                    }
                    else
                    {
                        Replace(Pois, Db.Pois.GetInBounds(bounds).Select(p => new PoiRow(p)));
                    }
                    SearchResultDisplayText = Pois.Count + " " + Loc.Instance["Db_Label_POIs"];
                    break;
            }
            UpdateCommandStates();
        }

        /// <summary>Ortssuche: setzt den Suchtext und zeigt die Tracks bzw. Routen in der
        /// Ganzgrad-Zelle um den Ort.</summary>
        public void StartLocationSearch(GeoLocation location)
        {
            // The search box shows text derived from the location, while the list itself comes
            // from a bounds query over the whole-degree cell around it.
            SearchParameters = DorsaTia.Core.Helpers.OrtsSucheInDatenbank.Suchtext(location);
            var cell = DorsaTia.Core.Helpers.OrtsSucheInDatenbank.GanzgradZelle(location);
            var bounds = new GeoBounds(cell.SouthWest.Latitude, cell.SouthWest.Longitude, cell.NorthEast.Latitude, cell.NorthEast.Longitude);
            try
            {
                // For the POI tab no case applies, so only the search text changes and the list
                // stays as it was.
                switch (SelectedCategory)
                {
                    case DatabaseCategory.Tracks:
                        Replace(Tracks, Db.Tracks.GetInBounds(bounds).Select(t => new GpxItemRow(t)));
                        SearchResultDisplayText = Tracks.Count + " " + Loc.Instance["Db_Text_Tracks"];
                        break;
                    case DatabaseCategory.Routes:
                        Replace(Routes, Db.Routes.GetInBounds(bounds).Select(r => new GpxItemRow(r)));
                        SearchResultDisplayText = Routes.Count + " " + Loc.Instance["Db_Text_Routes"];
                        break;
                }
            }
            catch (Exception ex) { DebugLog.Write("DatabaseViewModel.StartLocationSearch failed: " + ex.Message); }
            UpdateCommandStates();
        }

        private static void Replace<T>(ObservableCollection<T> target, IEnumerable<T> items)
        {
            // Clearing and then adding one item at a time raises a notification per item.
            target.Clear();
            foreach (var item in items) { target.Add(item); }
        }

        public void RefreshView()
        {
            // The dirty flag is cleared before filtering, because this reload satisfies any
            // pending change.
            _dirty = false;
            FilterCurrent();
        }

        public void RefreshViewCore()
        {
            try
            {
                HasDuplicatePois = false;
                // File integrity is checked before the reload, so RecordsWithoutFile is current
                // when the list appears. Failures anywhere in this path are only logged.
                CheckDatabaseIntegrity();
                RefreshView();
                Main.RemovePreviewPoisFromMap();
            }
            catch (Exception ex) { DebugLog.Write("DatabaseViewModel.RefreshViewCore failed: " + ex); }
        }

        /// <summary>Zählt Track- und Routen-Einträge, deren Datei fehlt.</summary>
        public void CheckDatabaseIntegrity()
        {
            // Each track and route whose attachment file is missing adds one to the count, and the
            // entry is logged with its id and name.
            var missing = 0;
            foreach (var track in Db.Tracks.GetAll())
            {
                if (!DatabaseFileHelper.Exists(DatabaseFileKind.Track, track.Attachment))
                {
                    missing++;
                    DebugLog.Write($"DatabaseViewModel: Track #{track.Id} '{track.Name}' ohne Datei ({track.Attachment}).");
                }
            }
            foreach (var route in Db.Routes.GetAll())
            {
                if (!DatabaseFileHelper.Exists(DatabaseFileKind.Route, route.Attachment))
                {
                    missing++;
                    DebugLog.Write($"DatabaseViewModel: Route #{route.Id} '{route.Name}' ohne Datei ({route.Attachment}).");
                }
            }
            RecordsWithoutFile = missing;
        }

        /// <summary>Unterdrückt das automatische Neuladen bei eigenen Datenbank-Änderungen.</summary>
        private IDisposable SuppressChanges()
        {
            _suppressChanges++;
            // The returned object decrements the counter when disposed. A using scope therefore
            // restores the previous depth even when the body throws.
            return new Releaser(() => _suppressChanges--);
        }

        private void OnDatabaseChanged(DatabaseChange change)
        {
            // Suppressed events are dropped completely and do not mark the view as dirty, because
            // the suppressing command reloads on its own.
            if (_suppressChanges > 0) { return; }
            if (!IsActive)
            {
                _dirty = true;
                return;
            }
            // Debounce: three events in quick succession raise the version to, say, 5, 6 and 7.
            // Each schedules a reload, but after the 250 ms wait only the one holding 7 still
            // matches and refreshes.
            var version = ++_refreshVersion;
            UiPost(async () =>
            {
                // A delay of 0 or less skips the wait, and the reload runs as soon as the callback
                // runs.
                if (RefreshDebounceMilliseconds > 0) { await Task.Delay(RefreshDebounceMilliseconds); }
                if (version != _refreshVersion) { return; }
                try
                {
                    RefreshView();
                }
                catch (Exception ex) { DebugLog.Write("DatabaseViewModel.OnDatabaseChanged refresh failed: " + ex.Message); }
            });
        }

        private async Task ShowErrorAsync(Exception ex, string context)
        {
            // The full exception is logged, while the user sees only its message. Without an
            // interaction object nothing is shown.
            DebugLog.Write($"DatabaseViewModel.{context} failed: {ex}");
            if (Interaction != null)
            {
                await Interaction.ShowMessageAsync(ex.Message, Loc.Instance["Db_Text_Error"], MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Each access creates a new stateless adapter. All of them forward to the same interaction
        /// object, so the instance used does not matter.
        /// </summary>
        private IDatabaseProgress Progress => new ProgressAdapter(Interaction);

        private Task CloseProgressAsync() => Interaction?.CloseProgressAsync() ?? Task.CompletedTask;

        partial void OnSelectedTabIndexChanged(int value)
        {
            // Listeners of SelectedCategory are notified too, because that property is derived
            // from the tab index.
            OnPropertyChanged(nameof(SelectedCategory));
            SearchResultDisplayText = string.Empty;
            SelectedItemsDisplayText = string.Empty;
            // Both display texts are reset first. A visible view then re-queries the new tab,
            // while a hidden one keeps its lists until shown.
            if (IsActive) { FilterCurrent(); }
            UpdateCommandStates();
        }

        private sealed class Releaser : IDisposable
        {
            private readonly Action _action;

            public Releaser(Action action)
            {
                _action = action;
            }

            /// <summary>
            /// Each Dispose runs the release action.
            /// </summary>
            public void Dispose() => _action();
        }

        private sealed class ProgressAdapter : IDatabaseProgress
        {
            private readonly IDatabaseInteraction? _interaction;

            public ProgressAdapter(IDatabaseInteraction? interaction)
            {
                _interaction = interaction;
            }

            /// <summary>
            /// Without an interaction object every call does nothing, and cancellation is never
            /// reported.
            /// </summary>
            public void Open(string text, int maximum) => _interaction?.OpenProgress(text, maximum);

            public void Report(string text, int value) => _interaction?.ReportProgress(text, value);

            public bool IsCancellationRequested => _interaction?.IsProgressCancellationRequested ?? false;
        }
    }
}
