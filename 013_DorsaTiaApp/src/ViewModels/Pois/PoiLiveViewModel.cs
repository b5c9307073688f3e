/*
 * Keeps a live, filtered and sorted list of the POIs that are on the main map, and applies the
 * same category and search filter to each POI's IsVisible flag on the map. Refresh is the central
 * rebuild. It runs when the window becomes visible, and when the search text, sorting, sort order
 * or category checks change. It also runs when the map's POI collection or the map view changes,
 * but for those two only while the window is visible. Window options such as pin, sidebar, name
 * display, maximum distance and sorting are read from the settings service at construction and
 * saved each time they change. The commands remove POIs from the map, delete them from the
 * database after an optional confirmation, or hand a POI to Main for routing, editing, export or
 * centering.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Pois;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;
using DorsaTia.Core.Services;
using DorsaTia.Data.Entities;
using DorsaTia.Data.Repositories;

namespace DorsaTia.App.ViewModels.Pois
{
    /// <summary>ViewModel des nicht-modalen POI-Live-Fensters.</summary>
    public partial class PoiLiveViewModel : ViewModelBase
    {
        /// <summary>
        /// Taken from Main.PoiSettings; every persisted option below is written with Set and then
        /// Save straight away, so each change is stored on its own.
        /// </summary>
        private readonly ISettingsService _settings;
        /// <summary>
        /// True only while Refresh runs, so that restoring SelectedPoi there does not call
        /// Main.SelectPoiOnMap again.
        /// </summary>
        private bool _suppressRefresh;
        /// <summary>
        /// True only during a bulk check or uncheck, so each checkbox change does not start its own
        /// Refresh; SetAllCategories refreshes once afterwards.
        /// </summary>
        private bool _suppressCategoryChanged;

        /// <summary>
        /// The settings are written to the backing fields directly, so the generated change
        /// handlers do not run here: nothing is saved and no Refresh happens during construction.
        /// </summary>
        public PoiLiveViewModel(MainWindowViewModel main)
        {
            Main = main;
            _settings = main.PoiSettings;
            _isPinned = _settings.Get("POILiveViewIsPinned", false);
            _isSideBar = _settings.Get("POILiveViewSideBar", false);
            _showNames = _settings.Get("POILiveViewShowNames", false);
            // The property initializer of PoiMaxDistanceList has already run, so the list can be
            // checked here.
            _poiMaxDistance = _settings.Get("POIMaxDistance", 100);
            // A stored value that is not one of the offered steps, for example 300, falls back to
            // the first step, 10.
            if (!PoiMaxDistanceList.Any(d => d.Key == _poiMaxDistance)) { _poiMaxDistance = PoiMaxDistanceList[0].Key; }
            // The int from the settings is cast back to the enum. SortingCriteria depends on
            // Main.CurrentLinePoints, so Main must already be set.
            _selectedSorting = (PoiSortingCriteria)_settings.Get("SelectedRouteSortingCriteria", (int)PoiSortingCriteria.Name);
            // A stored line criterion is not applicable while no line is on the map, so it falls
            // back to Name.
            if (!SortingCriteria.Contains(_selectedSorting)) { _selectedSorting = PoiSortingCriteria.Name; }

            // Rebuilds categories and the list when POIs are added to or removed from the map; see
            // OnPoisOnMapChanged.
            Main.PoisOnMap.CollectionChanged += OnPoisOnMapChanged;
            // Reacts to only two Main properties: POI visibility on the map controls the name
            // toggle commands, and the current item controls everything that depends on the line.
            Main.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(MainWindowViewModel.ArePoisVisibleOnMap))
                {
                    ShowNamedPoisCommand.NotifyCanExecuteChanged();
                    ShowStandardPoisCommand.NotifyCanExecuteChanged();
                }
                else if (e.PropertyName == nameof(MainWindowViewModel.CurrentItem))
                {
                    // HasCurrentLine, the cleanup commands and the offered sorting criteria all
                    // depend on Main.CurrentLinePoints. RefreshSortingCriteria may reset the
                    // sorting to Name, which then saves the setting and refreshes the list.
                    OnPropertyChanged(nameof(HasCurrentLine));
                    PoiCleanupCommand.NotifyCanExecuteChanged();
                    RemoveUnreferencedPoisCommand.NotifyCanExecuteChanged();
                    RefreshSortingCriteria();
                }
            };
            // Both name toggles are disabled while quick routing is active, so their CanExecute is
            // re-queried whenever IsActive changes.
            Main.QuickRouting.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName != nameof(QuickRoutingViewModel.IsActive)) { return; }
                ShowNamedPoisCommand.NotifyCanExecuteChanged();
                ShowStandardPoisCommand.NotifyCanExecuteChanged();
            };
        }

        public MainWindowViewModel Main { get; }
        /// <summary>
        /// Holds the same PoiItemViewModel instances as Main.PoisOnMap, limited to the filtered and
        /// sorted subset; Refresh clears and refills it completely.
        /// </summary>
        public ObservableCollection<PoiItemViewModel> ListedPois { get; } = new();

        /// <summary>
        /// The toolkit generates a public property for each field and calls the matching partial
        /// On…Changed handler below when the value changes.
        /// </summary>
        [ObservableProperty] private bool _isPinned;
        [ObservableProperty] private bool _isSideBar;
        /// <summary>
        /// Setting this also sets Main.IsPoiLiveViewVisible. Map changes only refresh the list
        /// while this is true.
        /// </summary>
        [ObservableProperty] private bool _isVisible;
        [ObservableProperty] private PoiItemViewModel? _selectedPoi;
        [ObservableProperty] private string _searchText = string.Empty;
        [ObservableProperty] private bool _showNames;
        [ObservableProperty] private int _poiMaxDistance;
        [ObservableProperty] private PoiSortingCriteria _selectedSorting;


        /// <summary>
        /// The CanExecute predicates come in pairs, so exactly one command of each pair is enabled;
        /// the change handlers re-query both commands of the pair.
        /// </summary>
        private bool CanPin => !IsPinned;

        private bool CanUnPin => IsPinned;

        private bool CanDock => !IsSideBar;

        private bool CanUndock => IsSideBar;

        [RelayCommand(CanExecute = nameof(CanPin))]
        private void PinWindow() => IsPinned = true;

        [RelayCommand(CanExecute = nameof(CanUnPin))]
        private void UnPinWindow() => IsPinned = false;

        [RelayCommand(CanExecute = nameof(CanDock))]
        private void ToSidebar() => IsSideBar = true;

        [RelayCommand(CanExecute = nameof(CanUndock))]
        private void QuitSidebar() => IsSideBar = false;

        /// <summary>
        /// Saved at once, so the pinned state survives the next start.
        /// </summary>
        partial void OnIsPinnedChanged(bool value)
        {
            _settings.Set("POILiveViewIsPinned", value);
            _settings.Save();
            PinWindowCommand.NotifyCanExecuteChanged();
            UnPinWindowCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Same pattern as pinning, with its own settings key and its own command pair.
        /// </summary>
        partial void OnIsSideBarChanged(bool value)
        {
            _settings.Set("POILiveViewSideBar", value);
            _settings.Save();
            ToSidebarCommand.NotifyCanExecuteChanged();
            QuitSidebarCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// When the window is hidden, only Main's flag is updated and the list is kept as it is.
        /// When it is shown, the stored sorting is applied, then categories are rebuilt, then the
        /// list is rebuilt.
        /// </summary>
        partial void OnIsVisibleChanged(bool value)
        {
            Main.IsPoiLiveViewVisible = value;
            if (!value) { return; }
            // If the stored criterion differs, setting it already triggers a Refresh through
            // OnSelectedSortingChanged. The Refresh two lines below then runs again with the
            // categories up to date.
            UebernimmGespeicherteSortierung();
            // Must come before Refresh, because the category filter in IstKategorieAngehakt reads
            // Categories.
            RefreshCategories();
            Refresh();
        }

        /// <summary>
        /// Called for user selections. During Refresh this returns early, so restoring the previous
        /// row does not move the map selection.
        /// </summary>
        partial void OnSelectedPoiChanged(PoiItemViewModel? value)
        {
            if (_suppressRefresh) { return; }
            Main.SelectPoiOnMap(value);
            NavigationCommandsChanged();
        }

        /// <summary>
        /// Saves the enum as an int, re-raises the label property used by the combo box, and
        /// rebuilds the list in the new order.
        /// </summary>
        partial void OnSelectedSortingChanged(PoiSortingCriteria value)
        {
            _settings.Set("SelectedRouteSortingCriteria", (int)value);
            _settings.Save();
            OnPropertyChanged(nameof(SelectedSortingText));
            Refresh();
        }

        /// <summary>Übernimmt das in den Einstellungen gespeicherte Sortierkriterium.</summary>
        private void UebernimmGespeicherteSortierung()
        {
            // Uses the same fallback as the constructor; the applicable criteria may have changed
            // since then because a line appeared or disappeared.
            PoiSortingCriteria kriterium = (PoiSortingCriteria)_settings.Get("SelectedRouteSortingCriteria", (int)PoiSortingCriteria.Name);
            if (!SortingCriteria.Contains(kriterium)) { kriterium = PoiSortingCriteria.Name; }
            // Assigning the property runs OnSelectedSortingChanged, which saves the setting and
            // refreshes the list.
            if (kriterium != SelectedSorting) { SelectedSorting = kriterium; }
        }

        /// <summary>
        /// Each change of the text, even a single keystroke, rebuilds the list and the map
        /// visibility.
        /// </summary>
        partial void OnSearchTextChanged(string value) => Refresh();

        [RelayCommand]
        private void ClearSearch() => SearchText = string.Empty;


        /// <summary>Anzahl der in der Liste sichtbaren POIs.</summary>
        public int ListedCount => ListedPois.Count;

        /// <summary>Anzahl aller POIs auf der Karte.</summary>
        public int TotalCount => Main.PoisOnMap.Count;

        /// <summary>Wahr, wenn die Haupt-Map einen Track oder eine Route trägt.</summary>
        public bool HasCurrentLine => Main.CurrentLinePoints.Count > 1;

        /// <summary>
        /// Both toggles need POIs shown on the map and quick routing turned off; ShowNames decides
        /// which of the two is offered.
        /// </summary>
        private bool CanShowNamedPois => Main.ArePoisVisibleOnMap && !ShowNames && !Main.QuickRouting.IsActive;
        private bool CanShowStandardPois => Main.ArePoisVisibleOnMap && ShowNames && !Main.QuickRouting.IsActive;

        [RelayCommand(CanExecute = nameof(CanShowNamedPois))]
        private void ShowNamedPois() => ShowNames = true;

        [RelayCommand(CanExecute = nameof(CanShowStandardPois))]
        private void ShowStandardPois() => ShowNames = false;

        /// <summary>
        /// Saves the choice, swaps which toggle is enabled, and tells the subscribers the new value
        /// through ShowNamesChanged.
        /// </summary>
        partial void OnShowNamesChanged(bool value)
        {
            _settings.Set("POILiveViewShowNames", value);
            _settings.Save();
            ShowNamedPoisCommand.NotifyCanExecuteChanged();
            ShowStandardPoisCommand.NotifyCanExecuteChanged();
            ShowNamesChanged?.Invoke(value);
        }

        /// <summary>Löst aus, wenn die Namensanzeige geändert wurde.</summary>
        public event Action<bool>? ShowNamesChanged;


        /// <summary>
        /// Raised by FindPoisInMapSectionCommand; the search itself is done by whoever subscribes.
        /// </summary>
        public event Action? FindPoisInMapSectionRequested;

        /// <summary>
        /// Raised by ShowPoiDetails after the POI has been selected in the list and on the map.
        /// </summary>
        public event Action<PoiItemViewModel>? ShowPopupRequested;

        /// <summary>
        /// Set by the view to ask a yes or no question. When it is null, DeletePermanentlyAsync
        /// deletes without asking.
        /// </summary>
        public Func<string, Task<bool>>? ConfirmAsync { get; set; }

        /// <summary>Die verfügbaren Entfernungsstufen als (Wert, Beschriftung)-Paare.</summary>
        public List<KeyValuePair<int, string>> PoiMaxDistanceList { get; } =
            new[] { 10, 50, 100, 250, 500, 1000, 2000 }
                .Select(m => new KeyValuePair<int, string>(m, $"{m} {Loc.Instance["Poi_Metres"]}")).ToList();

        /// <summary>Die im Combobox-Feld angezeigte Entfernungsstufe.</summary>
        public KeyValuePair<int, string> SelectedMaxDistance
        {
            // If PoiMaxDistance is not in the list, FirstOrDefault returns default(KeyValuePair),
            // with Key 0 and a null Value.
            get { return PoiMaxDistanceList.FirstOrDefault(d => d.Key == PoiMaxDistance); }
            // Ignores values with a null Value, such as the default pair, so an empty combo box
            // selection cannot set the distance to 0.
            set { if (value.Value != null) { PoiMaxDistance = value.Key; } }
        }

        /// <summary>
        /// Saves the value and updates the combo box binding. It does not refresh the list, because
        /// PoiMaxDistance is only used by PoiCleanup.
        /// </summary>
        partial void OnPoiMaxDistanceChanged(int value)
        {
            _settings.Set("POIMaxDistance", value);
            _settings.Save();
            OnPropertyChanged(nameof(SelectedMaxDistance));
        }


        /// <summary>Die gerade anwendbaren Sortierkriterien: mit einer Linie auf der Karte kommen die Linienkriterien dazu.</summary>
        public IReadOnlyList<PoiSortingCriteria> SortingCriteria => HasCurrentLine
            ? new[]
            {
                PoiSortingCriteria.Name, PoiSortingCriteria.DistanceToMapCenter,
                PoiSortingCriteria.DistanceToTrackOrRoute, PoiSortingCriteria.DistanceToTrackOrRouteStart,
                PoiSortingCriteria.DistanceToTrackOrRouteCenter, PoiSortingCriteria.DistanceToTrackOrRouteRouteEnd
            }
            : new[] { PoiSortingCriteria.Name, PoiSortingCriteria.DistanceToMapCenter };

        /// <summary>Die Beschriftungen der <see cref="SortingCriteria"/> für die Auswahlliste.</summary>
        public IReadOnlyList<string> SortingCriteriaTexts => SortingCriteria.Select(SortingText).ToList();

        /// <summary>Beschriftung eines Sortierkriteriums.</summary>
        public string SortingText(PoiSortingCriteria c)
        {
            // Track labels are used only when a track is selected and no route is; in every other
            // case, including when neither is selected, the route labels are used.
            bool track = Main.IsTrackSelected && !Main.IsRouteSelected;
            // The default arm covers DistanceToTrackOrRouteRouteEnd and any other value not listed
            // above.
            return c switch
            {
                PoiSortingCriteria.Name => Loc.Instance["Poi_Sort_Name"],
                PoiSortingCriteria.DistanceToMapCenter => Loc.Instance["Poi_Sort_DistanceToMapCenter"],
                PoiSortingCriteria.DistanceToMyLocation => Loc.Instance["Poi_Sort_DistanceToMyLocation"],
                PoiSortingCriteria.DistanceToTrackOrRoute => Loc.Instance[track ? "Poi_Sort_DistanceToTrack" : "Poi_Sort_DistanceToRoute"],
                PoiSortingCriteria.DistanceToTrackOrRouteStart => Loc.Instance[track ? "Poi_Sort_DistanceToTrackStart" : "Poi_Sort_DistanceToRouteStart"],
                PoiSortingCriteria.DistanceToTrackOrRouteCenter => Loc.Instance[track ? "Poi_Sort_DistanceToTrackCenter" : "Poi_Sort_DistanceToRouteCenter"],
                _ => Loc.Instance[track ? "Poi_Sort_DistanceToTrackEnd" : "Poi_Sort_DistanceToRouteEnd"]
            };
        }

        /// <summary>Die Beschriftung des gewählten Sortierkriteriums (Combobox).</summary>
        public string SelectedSortingText
        {
            // The combo box binds to the label text instead of the enum, so this property
            // translates in both directions.
            get { return SortingText(SelectedSorting); }
            set
            {
                // The label is matched back against the currently offered criteria. A text that
                // matches none of them gives the enum's default value through FirstOrDefault.
                PoiSortingCriteria kriterium = SortingCriteria.FirstOrDefault(c => SortingText(c) == value);
                if (kriterium != SelectedSorting)
                {
                    SelectedSorting = kriterium;
                    OnPropertyChanged(nameof(SelectedSortingText));
                }
            }
        }

        /// <summary>Meldet die Auswahlliste neu und setzt das Kriterium zurück, wenn es nicht mehr anwendbar ist.</summary>
        private void RefreshSortingCriteria()
        {
            // SortingCriteria and SortingCriteriaTexts build a new array on each read, so these
            // notifications make the bindings read them again.
            OnPropertyChanged(nameof(SortingCriteria));
            OnPropertyChanged(nameof(SortingCriteriaTexts));
            // When a line criterion is selected and the line has disappeared, the sorting falls
            // back to Name; the change handler then saves it and refreshes the list.
            if (!SortingCriteria.Contains(SelectedSorting)) { SelectedSorting = PoiSortingCriteria.Name; }
            OnPropertyChanged(nameof(SelectedSortingText));
        }


        /// <summary>Aufsteigende oder absteigende Reihenfolge.</summary>
        [ObservableProperty] private bool _isSortOrderAscending = true;


        /// <summary>
        /// Reverses the direction for every criterion; Refresh applies it straight away.
        /// </summary>
        [RelayCommand]
        private void ToggleSortOrder()
        {
            IsSortOrderAscending = !IsSortOrderAscending;
            Refresh();
        }


        /// <summary>Die Kategorien der POIs auf der Karte mit Anhakfeld. POIs ohne Kategorie gehören zur leeren.</summary>
        public ObservableCollection<CheckableItemViewModel> Categories { get; } = new();

        /// <summary>Verkürzte Beschreibung der angehakten Kategorien für den Filterknopf.</summary>
        public string CategoriesSummary => string.Join(",", Categories.Where(c => c.IsChecked).Select(c => c.Name));

        /// <summary>Beschriftung einer leeren Kategorie.</summary>
        public static string UndefinedCategory => Loc.Instance["Poi_CategoryUndefined"];

        [RelayCommand]
        private void CheckAllCategories() => SetAllCategories(true);

        [RelayCommand]
        private void UncheckAllCategories() => SetAllCategories(false);

        /// <summary>
        /// The try/finally makes sure the suppression flag is cleared even if a checkbox handler
        /// throws. After that, a single OnCategoryFilterChanged updates the summary and the list.
        /// </summary>
        private void SetAllCategories(bool isChecked)
        {
            _suppressCategoryChanged = true;
            try { foreach (CheckableItemViewModel c in Categories) { c.IsChecked = isChecked; } }
            finally { _suppressCategoryChanged = false; }
            OnCategoryFilterChanged();
        }

        /// <summary>Zählt die Kategorien der POIs auf der Karte neu auf; Anhaken bleibt erhalten, neue sind angehakt.</summary>
        public void RefreshCategories()
        {
            // Blank category names are grouped under the localized undefined label. Duplicates are
            // ignored regardless of case, so "Hotel", "hotel" and "" give two entries: the "Hotel"
            // spelling seen first and the undefined label.
            List<string> namen = Main.PoisOnMap
                .Select(p => string.IsNullOrWhiteSpace(p.CategoryName) ? UndefinedCategory : p.CategoryName)
                .Distinct(StringComparer.CurrentCultureIgnoreCase)
                .OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
            // Categories that no longer occur on the map are detached from the handler and
            // removed. ToList takes a snapshot first, because Categories is changed inside the
            // loop.
            foreach (CheckableItemViewModel c in Categories.Where(c => !namen.Contains(c.Name, StringComparer.CurrentCultureIgnoreCase)).ToList())
            {
                c.PropertyChanged -= OnCategoryPropertyChanged;
                Categories.Remove(c);
            }
            // Existing entries keep their check state; only names not present yet are added, and
            // they start checked.
            foreach (string name in namen)
            {
                if (Categories.Any(c => string.Equals(c.Name, name, StringComparison.CurrentCultureIgnoreCase))) { continue; }
                var kat = new CheckableItemViewModel(name, true);
                kat.PropertyChanged += OnCategoryPropertyChanged;
                // Inserts before the first existing name that sorts after the new one, so the list
                // stays alphabetical. For example, with [Bar, Zoo] and "Hotel", Zoo is the first
                // greater name, so pos becomes 1 and the result is [Bar, Hotel, Zoo].
                int pos = Categories.Count;
                for (int i = 0; i < Categories.Count; i++)
                {
                    if (string.Compare(Categories[i].Name, name, StringComparison.CurrentCultureIgnoreCase) > 0) { pos = i; break; }
                }
                Categories.Insert(pos, kat);
            }
            OnPropertyChanged(nameof(CategoriesSummary));
        }

        /// <summary>
        /// Only changes of IsChecked matter, and they are ignored during the bulk updates in
        /// SetAllCategories.
        /// </summary>
        private void OnCategoryPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(CheckableItemViewModel.IsChecked) || _suppressCategoryChanged) { return; }
            OnCategoryFilterChanged();
        }

        private void OnCategoryFilterChanged()
        {
            OnPropertyChanged(nameof(CategoriesSummary));
            Refresh();
        }

        /// <summary>Wahr, wenn die Kategorie des POI angehakt ist (leere Kategorie heisst "Poi_CategoryUndefined").</summary>
        private bool IstKategorieAngehakt(PoiItemViewModel poi)
        {
            // Without any categories, for example before RefreshCategories has run, every POI
            // passes the filter.
            if (Categories.Count == 0) { return true; }
            string name = string.IsNullOrWhiteSpace(poi.CategoryName) ? UndefinedCategory : poi.CategoryName;
            CheckableItemViewModel? kat = Categories.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.CurrentCultureIgnoreCase));
            // A POI whose category has no entry yet also passes, so new POIs are not hidden before
            // the categories are rebuilt.
            return kat == null || kat.IsChecked;
        }

        /// <summary>
        /// While the window is hidden, only TotalCount is raised; categories and the list are
        /// rebuilt when it is shown again, in OnIsVisibleChanged.
        /// </summary>
        private void OnPoisOnMapChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (IsVisible)
            {
                RefreshCategories();
                Refresh();
            }
            OnPropertyChanged(nameof(TotalCount));
        }

        /// <summary>Wird vom Hauptfenster gerufen, sobald der Kartenausschnitt sich ändert; bei sichtbarem Fenster wird die Liste neu aufgebaut.</summary>
        public void OnMainMapViewChanged()
        {
            // The window being hidden means nothing needs to be rebuilt; OnIsVisibleChanged
            // rebuilds everything when it opens again.
            if (!IsVisible) { return; }
            RefreshCategories();
            Refresh();
        }

        /// <summary>POIs innerhalb der aktuellen Karten-Bounds; ohne Bounds (keine Karte) alle.</summary>
        public List<PoiItemViewModel> PoisInMapBounds()
        {
            // Main.CurrentMapBounds is nullable; without bounds every POI is returned, including
            // POIs that have no location.
            if (Main.CurrentMapBounds is not GeoBounds bounds)
            {
                return Main.PoisOnMap.ToList();
            }
            // With bounds, POIs without a location are left out, because they cannot be tested
            // against the rectangle.
            return Main.PoisOnMap.Where(p => p.HasLocation && bounds.Contains(p.Latitude, p.Longitude)).ToList();
        }


        /// <summary>Baut die Liste neu aus den POIs im Kartenausschnitt, gefiltert (Kategorie, Suchtext), sortiert und mit Sichtbarkeit auf.</summary>
        public void Refresh()
        {
            try
            {
                // Set inside the try so the finally block always clears it; it keeps the selection
                // restore below from changing the map selection.
                _suppressRefresh = true;
                // A search text of only blanks trims to length 0 and matches every POI. Otherwise
                // the name must contain it, ignoring case, and a POI with a null name is excluded.
                string suchtext = SearchText.Trim();
                List<PoiItemViewModel> pois = PoisInMapBounds()
                    .Where(IstKategorieAngehakt)
                    .Where(p => suchtext.Length == 0 || (p.Name != null && p.Name.Contains(suchtext, StringComparison.CurrentCultureIgnoreCase)))
                    .ToList();

                // Sortierentfernung der POIs
                SetzeSortierentfernung(pois);
                // Name sorting compares names with the current culture, ignoring case. Every other
                // criterion sorts by SortingDistanceKm, where null counts as double.MaxValue, so
                // POIs without a distance come last in ascending order and first in descending
                // order.
                IOrderedEnumerable<PoiItemViewModel> sortiert = SelectedSorting switch
                {
                    PoiSortingCriteria.Name => IsSortOrderAscending ? pois.OrderBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase) : pois.OrderByDescending(p => p.Name, StringComparer.CurrentCultureIgnoreCase),
                    _ => IsSortOrderAscending ? pois.OrderBy(p => p.SortingDistanceKm ?? double.MaxValue) : pois.OrderByDescending(p => p.SortingDistanceKm ?? double.MaxValue)
                };

                // The selection is remembered because Clear may reset it through the list binding.
                PoiItemViewModel? vorher = SelectedPoi;
                ListedPois.Clear();
                foreach (PoiItemViewModel p in sortiert) { ListedPois.Add(p); }
                // The previous POI is selected again only if it is still listed; otherwise the
                // selection is cleared.
                SelectedPoi = vorher != null && ListedPois.Contains(vorher) ? vorher : null;
                // Applies the filter to every POI on the map, not only to those within the map
                // bounds.
                AktualisiereSichtbarkeitAufDerKarte();
            }
            finally
            {
                // Runs even if filtering or sorting throws, so the flag, the counts and the
                // command states are always brought up to date.
                _suppressRefresh = false;
                OnPropertyChanged(nameof(ListedCount));
                OnPropertyChanged(nameof(TotalCount));
                NavigationCommandsChanged();
            }
        }

        /// <summary>Setzt die Sortierentfernung jedes POI nach dem gewählten Kriterium.</summary>
        private void SetzeSortierentfernung(List<PoiItemViewModel> pois)
        {
            // Name sorting does not use distances, so they are cleared and the null-to-MaxValue
            // rule in Refresh does not affect the order.
            if (SelectedSorting == PoiSortingCriteria.Name)
            {
                foreach (PoiItemViewModel p in pois) { p.SortingDistanceKm = null; }
                return;
            }

            // The line points and the map center are read once, before the loop.
            IReadOnlyList<GeoLocation> linie = Main.CurrentLinePoints;
            GeoLocation zentrum = Main.MapCenterLocation;
            foreach (PoiItemViewModel p in pois)
            {
                // The distance to the map center is filled for every POI under any distance
                // criterion; it is also the fallback when there are no line points.
                p.DistanceToMapCenterKm = p.DistanceKmTo(zentrum.Latitude, zentrum.Longitude);
                // Line distances come in metres and are divided by 1000 to get kilometres. The
                // center uses index Count / 2, so 5 points give index 2 and 4 points also give
                // index 2, the upper of the two middle points.
                p.SortingDistanceKm = SelectedSorting switch
                {
                    PoiSortingCriteria.DistanceToMapCenter => p.DistanceToMapCenterKm,
                    PoiSortingCriteria.DistanceToTrackOrRoute when linie.Count > 0 =>
                        PoiCorridorSearch.MinDistanceMeters(p.Location, linie) / 1000,
                    PoiSortingCriteria.DistanceToTrackOrRouteStart when linie.Count > 0 =>
                        p.Location.DistanceTo(linie[0]) / 1000,
                    PoiSortingCriteria.DistanceToTrackOrRouteCenter when linie.Count > 0 =>
                        p.Location.DistanceTo(linie[linie.Count / 2]) / 1000,
                    PoiSortingCriteria.DistanceToTrackOrRouteRouteEnd when linie.Count > 0 =>
                        p.Location.DistanceTo(linie[linie.Count - 1]) / 1000,
                    _ => p.DistanceToMapCenterKm
                };
            }
        }

        /// <summary>Setzt die IsVisible-Eigenschaft jedes POI auf der Karte gemäss Kategorie- und Suchfilter.</summary>
        private void AktualisiereSichtbarkeitAufDerKarte()
        {
            // Does nothing while the window is hidden. Otherwise each map POI is made visible
            // exactly when its category is checked and its name matches the search text, and
            // IsVisible is only assigned where the value actually changes.
            if (!IsVisible) { return; } var suchtext = SearchText.Trim(); foreach (PoiItemViewModel poi in Main.PoisOnMap) { var sollSichtbar = IstKategorieAngehakt(poi) && (suchtext.Length == 0 || (poi.Name != null && poi.Name.Contains(suchtext, StringComparison.CurrentCultureIgnoreCase))); if (poi.IsVisible != sollSichtbar) { poi.IsVisible = sollSichtbar; } }
        }


        /// <summary>
        /// These commands depend on the list, the selection or the map contents, so their
        /// CanExecute is re-queried after each rebuild and after each selection change.
        /// </summary>
        private void NavigationCommandsChanged()
        {
            FirstPoiCommand.NotifyCanExecuteChanged();
            PrevPoiCommand.NotifyCanExecuteChanged();
            NextPoiCommand.NotifyCanExecuteChanged();
            LastPoiCommand.NotifyCanExecuteChanged();
            PoiCleanupCommand.NotifyCanExecuteChanged();
            RemoveListedPoisCommand.NotifyCanExecuteChanged();
            RemoveUnlistedPoisCommand.NotifyCanExecuteChanged();
            RemoveUnselectedPoisCommand.NotifyCanExecuteChanged();
            RemoveAllVisiblePoisCommand.NotifyCanExecuteChanged();
            RemoveUnreferencedPoisCommand.NotifyCanExecuteChanged();
            DeleteListedPoisCommand.NotifyCanExecuteChanged();
            DeleteUnlistedPoisCommand.NotifyCanExecuteChanged();
            DeleteAllVisiblePoisCommand.NotifyCanExecuteChanged();
            DeleteUnreferencedPoisCommand.NotifyCanExecuteChanged();
            ExportVisiblePoisCommand.NotifyCanExecuteChanged();
        }


        /// <summary>
        /// Only raises the event; the subscriber does the actual search.
        /// </summary>
        [RelayCommand]
        private void FindPoisInMapSection() => FindPoisInMapSectionRequested?.Invoke();

        /// <summary>Wahr, wenn mindestens eine POI-Zeile da ist (tragt Navigationsbefehle).</summary>
        private bool HasListed => ListedPois.Count > 0;

        [RelayCommand(CanExecute = nameof(HasListed))]
        private void FirstPoi() => SelectedPoi = ListedPois.FirstOrDefault();

        [RelayCommand(CanExecute = nameof(HasListed))]
        private void LastPoi() => SelectedPoi = ListedPois.LastOrDefault();

        [RelayCommand(CanExecute = nameof(HasListed))]
        private void PrevPoi()
        {
            // With a single row there is nothing to step to. With no selection, the index is 0, so
            // the step wraps to the last row; for three rows, index 0 goes to 2.
            if (ListedPois.Count <= 1) { return; }
            int i = SelectedPoi != null ? ListedPois.IndexOf(SelectedPoi) : 0;
            i = i <= 0 ? ListedPois.Count - 1 : i - 1;
            SelectedPoi = ListedPois[i];
        }

        [RelayCommand(CanExecute = nameof(HasListed))]
        private void NextPoi()
        {
            if (ListedPois.Count <= 1) { return; }
            // Starting from -1 when nothing is selected makes the first step land on row 0. A POI
            // that is not listed also gives -1 from IndexOf. The last row wraps back to 0.
            int i = SelectedPoi != null ? ListedPois.IndexOf(SelectedPoi) : -1;
            i = i >= ListedPois.Count - 1 ? 0 : i + 1;
            SelectedPoi = ListedPois[i];
        }

        /// <summary>Mindest-Zoomstufe, auf die beim Zentrieren eines POI vergrössert wird.</summary>
        public const int MinZoomForPoiFocus = 12;

        [RelayCommand]
        private void CenterMapAtPoi(PoiItemViewModel? item)
        {
            // Used both from a row, with the item passed in, and from a toolbar, where the item is
            // null and the current selection is used.
            PoiItemViewModel? poi = item ?? SelectedPoi;
            if (poi == null) { return; }
            SelectedPoi = poi;
            Main.SelectPoiOnMap(poi);
            // Only zooms in: below level 12 it asks for level 12; otherwise it passes null, so the
            // current zoom is kept.
            int? mindest = Main.Map.ZoomLevel < MinZoomForPoiFocus ? MinZoomForPoiFocus : null;
            Main.CenterMapAt(poi.Latitude, poi.Longitude, mindest);
            // Turns on POI display on the map so the centered POI can be seen.
            if (!Main.ArePoisVisibleOnMap) { Main.ArePoisVisibleOnMap = true; }
        }

        /// <summary>Hebt die Markierung aller POIs auf der Karte auf.</summary>
        [RelayCommand]
        public void ResetHighlightedPois()
        {
            // Clears IsSelected on every POI on the map, not only on the listed ones.
            foreach (PoiItemViewModel p in Main.PoisOnMap)
            {
                if (p.IsSelected) { p.IsSelected = false; }
            }
        }

        [RelayCommand]
        private void ShowPoiDetails(PoiItemViewModel? item)
        {
            // A null item does nothing, so the current selection and the map stay unchanged.
            if (item == null) { return; }
            SelectedPoi = item;
            Main.SelectPoiOnMap(item);
            ShowPopupRequested?.Invoke(item);
        }


        /// <summary>Wahr, wenn eine Linie auf der Karte liegt und mindestens ein POI auf der Karte ist.</summary>
        private bool CanRemoveUnreferenced => HasCurrentLine && HasAny;

        /// <summary>
        /// Needs at least two line points through HasCurrentLine. Removes from the map every POI,
        /// listed or not, whose nearest distance to the reduced line is greater than PoiMaxDistance
        /// metres; with 100, a POI 150 m away is removed.
        /// </summary>
        [RelayCommand(CanExecute = nameof(HasCurrentLine))]
        private void PoiCleanup()
        {
            IReadOnlyList<GeoLocation> linie = Main.CurrentLinePoints;
            if (linie.Count == 0) { return; }
            // The line is reduced through ReducePoints with the limit 10000 before measuring
            // distances.
            IReadOnlyList<GeoLocation> reduziert = PoiCorridorSearch.ReducePoints(linie, 10000);
            List<PoiItemViewModel> weg = Main.PoisOnMap
                .Where(p => PoiCorridorSearch.MinDistanceMeters(p.Location, reduziert) > PoiMaxDistance)
                .ToList();
            Main.RemovePoisFromMap(weg);
        }

        /// <summary>Wahr, wenn mindestens ein POI auf der Karte ist.</summary>
        private bool HasAny => Main.PoisOnMap.Count > 0;

        /// <summary>
        /// Removes every POI on the map, ignoring both the filter and the map bounds.
        /// </summary>
        [RelayCommand(CanExecute = nameof(HasAny))]
        private void RemoveAllVisiblePois() => Main.RemovePoisFromMap(Main.PoisOnMap.ToList());

        [RelayCommand(CanExecute = nameof(HasListed))]
        private void RemoveListedPois() => Main.RemovePoisFromMap(ListedPois.ToList());

        /// <summary>
        /// Removes what the filter or the map bounds keep out of the list, and keeps the listed
        /// POIs.
        /// </summary>
        [RelayCommand(CanExecute = nameof(HasAny))]
        private void RemoveUnlistedPois() => Main.RemovePoisFromMap(Main.PoisOnMap.Where(p => !ListedPois.Contains(p)).ToList());

        private bool HasSelection => SelectedPoi != null && HasAny;

        /// <summary>
        /// Removes the listed POIs except the selected one; POIs that are not listed stay on the
        /// map.
        /// </summary>
        [RelayCommand(CanExecute = nameof(HasSelection))]
        private void RemoveUnselectedPois() => Main.RemovePoisFromMap(ListedPois.Where(p => !ReferenceEquals(p, SelectedPoi)).ToList());

        /// <summary>
        /// Needs a line on the map, while the matching delete command needs only some POIs.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanRemoveUnreferenced))]
        private void RemoveUnreferencedPois() => Main.RemovePoisFromMap(Unreferenced());

        [RelayCommand]
        private void RemovePoi(PoiItemViewModel? item)
        {
            if (item != null) { Main.RemovePoisFromMap(new[] { item }); }
        }

        /// <summary>
        /// The toolkit drops the Async suffix, so this becomes DeletePoiCommand; a null item
        /// finishes at once.
        /// </summary>
        [RelayCommand]
        private Task DeletePoiAsync(PoiItemViewModel? item) =>
            item == null ? Task.CompletedTask : DeletePermanentlyAsync(new[] { item }, Loc.Instance["Poi_ConfirmDeletePoi"]);

        [RelayCommand(CanExecute = nameof(HasAny))]
        private Task DeleteAllVisiblePoisAsync() =>
            DeletePermanentlyAsync(Main.PoisOnMap.ToList(), Loc.Instance["Poi_ConfirmDeleteAllVisible"]);

        [RelayCommand(CanExecute = nameof(HasListed))]
        private Task DeleteListedPoisAsync() =>
            DeletePermanentlyAsync(ListedPois.ToList(), Loc.Instance["Poi_ConfirmDeleteListed"]);

        [RelayCommand(CanExecute = nameof(HasAny))]
        private Task DeleteUnlistedPoisAsync() =>
            DeletePermanentlyAsync(Main.PoisOnMap.Where(p => !ListedPois.Contains(p)).ToList(),
                Loc.Instance["Poi_ConfirmDeleteUnlisted"]);

        [RelayCommand(CanExecute = nameof(HasAny))]
        private Task DeleteUnreferencedPoisAsync() =>
            DeletePermanentlyAsync(Unreferenced(), Loc.Instance["Poi_ConfirmDeleteUnreferenced"]);

        /// <summary>Die POIs auf der Karte, die von keinem Routenpunkt der gewählten Route referenziert werden.
        /// Ohne Route gelten alle POIs als unreferenziert.</summary>
        private List<PoiItemViewModel> Unreferenced()
        {
            // The route is the one selected in Main.RoutesList; without a route or without route
            // points, the set stays empty and every POI counts as unreferenced.
            var referenced = new HashSet<PoiItemViewModel>();
            GpxRoute? route = Main.RoutesList.SelectedItem?.SourceRoute;
            if (route?.RoutePoints != null && route.RoutePoints.Count > 0)
            {
                HashSet<string> guids = route.RoutePoints.Where(p => !string.IsNullOrEmpty(p.PoiGuid))
                    .Select(p => p.PoiGuid!).ToHashSet(StringComparer.OrdinalIgnoreCase);
                HashSet<string> names = route.RoutePoints.Where(p => !string.IsNullOrEmpty(p.Name))
                    .Select(p => p.Name!).ToHashSet(StringComparer.OrdinalIgnoreCase);
                foreach (PoiItemViewModel p in Main.PoisOnMap)
                {
                    // If any route point has a POI GUID, only GUIDs are compared and names are
                    // ignored entirely. Otherwise names are compared, ignoring case, so a point
                    // named "Inn" matches a POI named "inn".
                    bool matched = guids.Count > 0
                        ? (p.Poi.GUID != null && guids.Contains(p.Poi.GUID))
                        : (p.Name.Length > 0 && names.Contains(p.Name));
                    if (matched) { referenced.Add(p); }
                }
            }
            return Main.PoisOnMap.Where(p => !referenced.Contains(p)).ToList();
        }

        /// <summary>Bestätigt und löscht die angezeigten POIs dauerhaft aus der Datenbank.</summary>
        private async Task DeletePermanentlyAsync(IReadOnlyList<PoiItemViewModel> items, string question)
        {
            // An empty list or a missing database ends the call before any question is asked.
            if (items.Count == 0 || Main.Database == null) { return; }
            // The number of items is passed as the first format argument of the localized
            // question.
            string msg = string.Format(question, items.Count);
            if (ConfirmAsync != null && !await ConfirmAsync(msg)) { return; }
            try
            {
                // Only POIs that are stored in the database get a database delete, but every item
                // is removed from the map. If DeleteMany throws, the map removal is skipped and
                // the error goes to the log and the status text.
                List<int> ids = items.Where(i => i.IsInDatabase).Select(i => i.Poi.Id).ToList();
                if (ids.Count > 0) { Main.Database.Pois.DeleteMany(ids); }
                Main.RemovePoisFromMap(items);
            }
            catch (Exception e)
            {
                DebugLog.Write($"PoiLiveViewModel.DeletePermanently failed: {e}");
                Main.StatusText = string.Format(Loc.Instance["Poi_DeleteFailed"], e.Message);
            }
        }


        /// <summary>
        /// Exports every POI within the map bounds, including POIs hidden by the category or search
        /// filter.
        /// </summary>
        [RelayCommand(CanExecute = nameof(HasAny))]
        private Task ExportVisiblePoisAsync() =>
            Main.RequestExportPoisAsync(PoisInMapBounds().Select(p => p.Poi).ToList());

        /// <summary>
        /// The POI's GUID is passed along with its location and name; Unreferenced matches route
        /// points by this GUID.
        /// </summary>
        [RelayCommand]
        private void StartRouteHere(PoiItemViewModel? item)
        {
            if (item == null) { return; }
            Main.StartNewRouteAt(item.Location, item.Name, item.Poi.GUID);
        }

        /// <summary>
        /// A null item finishes at once; otherwise Main inserts the POI as a via point at the
        /// nearest route segment.
        /// </summary>
        [RelayCommand]
        private Task CreateViaPointHereAsync(PoiItemViewModel? item) =>
            item == null ? Task.CompletedTask : Main.InsertViaPointAtNearestSegmentAsync(item.Location, item.Name, item.Poi.GUID);

        /// <summary>
        /// A null item finishes at once; otherwise the POI is appended as the last point of the
        /// current route.
        /// </summary>
        [RelayCommand]
        private Task EndRouteHereAsync(PoiItemViewModel? item) =>
            item == null ? Task.CompletedTask : Main.AppendPointToCurrentRouteAsync(item.Location, item.Name, item.Poi.GUID);

        /// <summary>
        /// The list is rebuilt only when the edit dialog reports true, so a cancelled edit leaves
        /// the order unchanged.
        /// </summary>
        [RelayCommand]
        private async Task EditPoiAsync(PoiItemViewModel? item)
        {
            if (item == null) { return; }
            if (await Main.RequestEditPoiAsync(item.Poi)) { Refresh(); }
        }

        /// <summary>
        /// Opens a Street View URL built from the POI's coordinates.
        /// </summary>
        [RelayCommand]
        private void OpenStreetView(PoiItemViewModel? item)
        {
            if (item == null) { return; }
            StartPageActionRunner.OpenUrl(StreetViewUrlBuilder.Build(item.Latitude, item.Longitude));
        }


        /// <summary>Wie lange das Vorschaubild einer hovernden POI-Zeile eingeblendet bleibt.</summary>
        public static readonly TimeSpan ImagePreviewTimeout = TimeSpan.FromSeconds(3);

        /// <summary>Wahr, solange das Vorschaubild eingeblendet ist.</summary>
        [ObservableProperty] private bool _isPoiImagePreviewVisible;

        /// <summary>Pfad des eingeblendeten Vorschaubilds.</summary>
        [ObservableProperty] private string? _currentPoiImagePath;

        /// <summary>Zeigt das hinterlegte Bild der hovernden POI-Zeile; ohne Bild (oder auf einer Zeile ohne POI) wird es ausgeblendet.</summary>
        [RelayCommand]
        private void PreviewPoiImage(PoiItemViewModel? item)
        {
            // Hovering also selects the row; a null item clears the selection. When the preview is
            // hidden, CurrentPoiImagePath keeps the last path.
            SelectedPoi = item;
            if (item != null && item.HasImage && !string.IsNullOrEmpty(item.ImagePath))
            {
                CurrentPoiImagePath = item.ImagePath;
                IsPoiImagePreviewVisible = true;
            }
            else
            {
                IsPoiImagePreviewVisible = false;
            }
        }

        /// <summary>Vom Fenster beim Schliessen aufgerufen: Filter und auf der Karte ausgeblendete POIs zurücksetzen, Markierung lösen.</summary>
        public void OnClosed()
        {
            // Hidden first, so the Refresh started by SetAllCategories does not recompute map
            // visibility. The loop below then makes every POI visible again.
            IsVisible = false;
            IsPoiImagePreviewVisible = false;
            SetAllCategories(true);
            foreach (PoiItemViewModel p in Main.PoisOnMap)
            {
                if (!p.IsVisible) { p.IsVisible = true; }
            }
            // Clears the POI's highlight flag before the selection is reset; setting SelectedPoi
            // to null also calls Main.SelectPoiOnMap(null).
            if (SelectedPoi != null) { SelectedPoi.IsSelected = false; SelectedPoi = null; }
        }
    }
}
