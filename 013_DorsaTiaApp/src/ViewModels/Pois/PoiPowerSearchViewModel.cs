using System.Collections.ObjectModel;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Pois;
using DorsaTia.App.ViewModels.Database;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Services;
using DorsaTia.Data;
using DorsaTia.Data.Entities;
using DorsaTia.Data.Repositories;

namespace DorsaTia.App.ViewModels.Pois;

/// <summary>
/// The POI Power-Search dialog: searches POIs of a chosen category around the
/// map centre or along the current track or route, previews the results on the
/// map and imports them into the database.
/// </summary>
public partial class PoiPowerSearchViewModel : ViewModelBase
{
    private readonly ISettingsService _settings;

    /// <summary>
    /// Vorgabe-Anbieter für Tests; <c>null</c> heißt: nach der Quelle bauen.
    /// </summary>
    private readonly IPoiSearchProvider _providerOverride;

    private CancellationTokenSource _cts;

    public MainWindowViewModel Main { get; }

    public ObservableCollection<PoiEntityType> Categories { get; } = new();

    [ObservableProperty]
    private PoiEntityType _selectedCategory;

    [ObservableProperty]
    private bool _isCategoryFilterActive;

    [ObservableProperty]
    private bool _isMapFullScreen;

    /// <summary>Die Quelle der Suchanfragen.</summary>
    [ObservableProperty]
    private PoiSearchSourceKind _selectedSource;

    public PoiPowerSearchViewModel(MainWindowViewModel main, IPoiSearchProvider provider = null)
    {
        Main = main;
        _settings = main.PoiSettings;
        _providerOverride = provider;
        _isCategoryFilterActive = _settings.Get<bool>("IsPowerSearchCategoryFilterActive", true);
        // The newer key is read first, then the older one; the fixed id is the default category
        // when neither exists.
        RefreshCategories(LiesMitRueckfall<string>("LastPowerSearchCategory", "POIPowerSearchCategory", "700-7600-0000"));
        _selectedSource = PoiSearchQuellen.Freigeschaltet(
            (PoiSearchSourceKind)_settings.Get<int>("POIPowerSearchSource", (int)PoiSearchQuellen.Vorgabe));
        int distance = _settings.Get<int>("POIPowerSearchDistance", 5);
        // A saved distance that is not one of the listed steps falls back to 5 km, so the display
        // lookup always finds it.
        _searchDistanceKm = SearchDistanceValues.Contains(distance) ? distance : 5;
        // The along-line option is only restored when a line is shown now; otherwise it starts
        // off, even though the saved value stays true until it is changed.
        _searchAlongRoute = _settings.Get<bool>("POIPowerSearchIsAlongTrackOrRouteEnabled", false) && HasCurrentLine;
        // The radius list is built before the radius is read, because the saved radius is only
        // kept if the list for the current mode and distance still contains it; otherwise the
        // largest allowed step is used.
        RebuildRadiusList();
        int radius = LiesMitRueckfall<int>("POIPowerSearchRadius", "POIPowerSearchRadiusKm", 1);
        _searchRadiusKm = RadiusList.Contains(radius) ? radius : RadiusList[RadiusList.Count - 1];
        // The saved limit is clamped to 1 to 100 whatever the stored value.
        _maxNumberOfPois = Math.Clamp(LiesMitRueckfall<int>("MaxNumberOfSearchResults", "POIPowerSearchMaxResults", 50), 1, 100);
        _isFindStreetViewImagesEnabled = _settings.Get<bool>("IsPOIPowerSearchFindStreetSideImagesEnabled", false);
        _isSkipDuplicatesEnabled = _settings.Get<bool>("IsSkipDuplicatePOIsEnabled", true);
        _isAddPoisToMapEnabled = _settings.Get<bool>("IsAddPOIsToMapEnabled", false);
        _selectedSorting = (PoiSortingCriteria)_settings.Get<int>("SelectedRouteSortingCriteria", 0);
        // This runs last because the pre-selection of type and category reads the source and
        // search category set above.
        LoadPoiTypesAndCategories();
    }

    public string CategoryDescription => SelectedCategory?.Description ?? string.Empty;

    [RelayCommand]
    private void ToggleCategoryFilter()
    {
        IsCategoryFilterActive = !IsCategoryFilterActive;
        _settings.Set<bool>("IsPowerSearchCategoryFilterActive", IsCategoryFilterActive);
        _settings.Save();
        RefreshCategories(SelectedCategory?.CategoryId);
    }

    private void RefreshCategories(string select)
    {
        Categories.Clear();
        foreach (var c in PoiCategoryCatalog.ItemsFiltered(IsCategoryFilterActive)
            .OrderBy(c => c.DisplayText, StringComparer.CurrentCultureIgnoreCase))
            Categories.Add(c);
        // The previous choice is kept if it is still listed; otherwise the fixed default id is
        // tried, then the first entry, and an empty catalogue leaves the selection null.
        var selected = Categories.FirstOrDefault(c => c.CategoryId == select);
        if (selected is null)
            selected = Categories.FirstOrDefault(c => c.CategoryId == "700-7600-0000")
                ?? Categories.FirstOrDefault();
        SelectedCategory = selected;
    }

    /// <summary>A predefined search: select the category by its id and search at once.</summary>
    [RelayCommand]
    private async Task PreDefinedSearchAsync(string categoryId)
    {
        if (string.IsNullOrEmpty(categoryId))
            return;
        var category = Categories.FirstOrDefault(c => c.CategoryId == categoryId);
        if (category is null)
        {
            // An id hidden by the category filter switches the filter off so the category can be
            // found; the switch is not saved, unlike the toggle command.
            IsCategoryFilterActive = false;
            RefreshCategories(categoryId);
            category = Categories.FirstOrDefault(c => c.CategoryId == categoryId);
        }
        if (category is null)
            return;
        SelectedCategory = category;
        await SearchAsync();
    }

    public ISettingsService Einstellungen => _settings;

    public IReadOnlyList<PoiSearchSourceKind> Sources =>
        PoiSearchQuellen.Alle;

    /// <summary>Die Quellen samt Pro-Kennzeichen — für die Anzeige.</summary>
    public IReadOnlyList<PoiQuellenEintrag> SourceItems { get; } =
        PoiSearchQuellen.Alle.Select(k => new PoiQuellenEintrag(
            k, PoiSearchQuellen.Name(k), !PoiSearchQuellen.IstFreigeschaltet(k))).ToList();

    /// <summary>Ob es überhaupt eine Wahl gibt; nur dann erscheint die Zeile.</summary>
    public bool HasMultipleSources => SourceItems.Count > 1;

    public PoiQuellenEintrag SelectedSourceItem
    {
        get => SourceItems.FirstOrDefault(e => e.Kind == SelectedSource);
        set
        {
            // Setting the same source again is ignored, which avoids saving and resetting the type
            // pre-selection.
            if (value is null || value.Kind == SelectedSource)
                return;
            SelectedSource = value.Kind;
            OnPropertyChanged();
        }
    }

    /// <summary>Der Anzeigename einer Quelle.</summary>
    public static string SourceName(PoiSearchSourceKind kind) =>
        PoiSearchQuellen.Anzeigename(kind);

    public IReadOnlyList<string> SourceNames => Sources.Select(SourceName).ToList();

    public string SelectedSourceName
    {
        get => SourceName(SelectedSource);
        set
        {
            // Eine gesperrte Quelle wird nicht übernommen; die Bindung fällt
            // auf die bisherige zurück.
            var kind = PoiSearchQuellen.AusAnzeigename(value);
            if (kind is null)
                return;
            if (!PoiSearchQuellen.IstFreigeschaltet(kind.Value))
            {
                // Raising the change without changing the value makes the binding read the getter
                // again, so the control falls back to the previous source.
                OnPropertyChanged();
                return;
            }
            if (kind.Value != SelectedSource)
            {
                SelectedSource = kind.Value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>"Along track or route" option.</summary>
    [ObservableProperty]
    private bool _searchAlongRoute;

    /// <summary>
    /// Whether a track or route is currently displayed. Combined with
    /// <c>SearchAlongRoute</c> it decides whether to search along the line or
    /// around the map centre.
    /// </summary>
    public bool HasCurrentLine => Main.CurrentLinePoints.Count > 1;

    /// <summary>
    /// Only a track shown without a route counts as a track; any other case with a line is named a
    /// route.
    /// </summary>
    public string TrackOrRouteDisplayText =>
        !HasCurrentLine
            ? DorsaTia.App.Localization.Loc.Instance["Poi_Ps_NotAvailable"]
            : Main.IsTrackSelected && !Main.IsRouteSelected
                ? Loc.Instance["Poi_Ps_AlongTrack"]
                : Loc.Instance["Poi_Ps_AlongRouteText"];

    public bool IsDistanceSearchEnabled => SearchAlongRoute && HasCurrentLine;

    /// <summary>Step sizes 5, 10, 20 … 500 km.</summary>
    [ObservableProperty]
    private int _searchDistanceKm;

    /// <summary>The search radius around each search centre.</summary>
    [ObservableProperty]
    private int _searchRadiusKm = 1;

    /// <summary>The radius steps; along a line capped at half the search distance.</summary>
    public ObservableCollection<int> RadiusList { get; } = new();

    public static readonly int[] SearchDistanceValues =
        { 5, 10, 20, 30, 50, 100, 150, 200, 250, 300, 350, 400, 450, 500 };
    public static readonly int[] RadiusValues =
        { 1, 2, 3, 4, 5, 10, 15, 25, 50 };

    [ObservableProperty]
    private int _maxNumberOfPois = 50;

    [ObservableProperty]
    private bool _isSkipDuplicatesEnabled = true;

    [ObservableProperty]
    private bool _isAddPoisToMapEnabled = true;

    public ObservableCollection<PowerSearchResultViewModel> Results { get; } = new();

    /// <summary>
    /// POI types (name → icon path) for the right-hand combo: the database's
    /// POI types, each with its resolved icon.
    /// </summary>
    public ObservableCollection<PoiLookupItem> PoiTypeItems { get; } = new();

    /// <summary>POI categories (name → icon path) for the right-hand combo.</summary>
    public ObservableCollection<PoiLookupItem> PoiCategoryItems { get; } = new();

    private readonly PoiSymbolAufloeser _symbole = new();

    [ObservableProperty] private PoiLookupItem _selectedPoiTypeItem;
    [ObservableProperty] private PoiLookupItem _selectedPoiCategoryItem;

    [ObservableProperty] private string _customHashtags;
    [ObservableProperty] private bool _isFindStreetViewImagesEnabled;
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string _statusText = string.Empty;
    [ObservableProperty] private PoiSortingCriteria _selectedSorting;
    [ObservableProperty] private PowerSearchResultViewModel _selectedResult;
    [ObservableProperty] private PowerSearchResultViewModel _popupResult;
    [ObservableProperty] private bool _isPopupOpen;

    /// <summary>
    /// The results are sorted ascending or descending by this flag.
    /// </summary>
    [ObservableProperty]
    private bool _isSortOrderAscending = true;

    /// <summary>
    /// Display text of a sorting criterion. With a track (as opposed to a
    /// route) the distance criteria name the track.
    /// </summary>
    public string SortingText(PoiSortingCriteria c)
    {
        // The same track-or-route rule as TrackOrRouteDisplayText picks the wording of the
        // distance criteria.
        var onTrack = Main.IsTrackSelected && !Main.IsRouteSelected;
        return c switch
        {
            PoiSortingCriteria.Name => Loc.Instance["Poi_Sort_Name"],
            PoiSortingCriteria.DistanceToMapCenter => Loc.Instance["Poi_Sort_DistanceToMapCenter"],
            PoiSortingCriteria.DistanceToMyLocation => Loc.Instance["Poi_Sort_DistanceToMyLocation"],
            PoiSortingCriteria.DistanceToTrackOrRoute => Loc.Instance[onTrack ? "Poi_Sort_DistanceToTrack" : "Poi_Sort_DistanceToRoute"],
            PoiSortingCriteria.DistanceToTrackOrRouteStart => Loc.Instance[onTrack ? "Poi_Sort_DistanceToTrackStart" : "Poi_Sort_DistanceToRouteStart"],
            PoiSortingCriteria.DistanceToTrackOrRouteCenter => Loc.Instance[onTrack ? "Poi_Sort_DistanceToTrackCenter" : "Poi_Sort_DistanceToRouteCenter"],
            _ => Loc.Instance[onTrack ? "Poi_Sort_DistanceToTrackEnd" : "Poi_Sort_DistanceToRouteEnd"],
        };
    }

    /// <summary>
    /// Re-derives the sorting choices from the current track/route state, after
    /// the along-line switch changed.
    /// </summary>
    private void RefreshSortingCriteria()
    {
        OnPropertyChanged(nameof(SortingCriteria));
        OnPropertyChanged(nameof(SortingCriteriaTexts));
        // Contains works because SortingCriteria builds a fresh array on every read.
        if (!SortingCriteria.Contains(SelectedSorting))
            SelectedSorting = PoiSortingCriteria.Name;
        OnPropertyChanged(nameof(SelectedSortingText));
    }

    /// <summary>Flip the order and re-sort.</summary>
    [RelayCommand]
    private void ToggleSortOrder()
    {
        IsSortOrderAscending = !IsSortOrderAscending;
        ApplySorting();
    }

    /// <summary>
    /// Assigns each result its distance from the current criterion's point,
    /// re-sorts by name or by that distance, and applies
    /// <c>IsSortOrderAscending</c>.
    /// </summary>
    public void ApplySorting()
    {
        var line = Main.CurrentLinePoints;
        var anchor = SelectedSorting switch
        {
            PoiSortingCriteria.DistanceToMapCenter => Main.MapCenterLocation,
            PoiSortingCriteria.DistanceToTrackOrRouteStart => line.Count > 0 ? line[0] : null,
            PoiSortingCriteria.DistanceToTrackOrRouteCenter => line.Count > 0 ? line[line.Count / 2] : null,
            PoiSortingCriteria.DistanceToTrackOrRouteRouteEnd => line.Count > 0 ? line[line.Count - 1] : null,
            _ => null,
        };
        foreach (var r in Results)
        {
            var loc = new Core.Models.GeoLocation(r.Item.Latitude, r.Item.Longitude);
            // The criterion for distance to the line measures each hit's nearest distance to the
            // whole polyline, not to one anchor point, and converts metres to kilometres.
            r.DistanceKm = SelectedSorting == PoiSortingCriteria.DistanceToTrackOrRoute
                ? PoiCorridorSearch.MinDistanceMeters(loc, line) / 1000.0
                : (anchor ?? Main.MapCenterLocation).DistanceTo(loc) / 1000.0;
        }

        var sorted = SelectedSorting == PoiSortingCriteria.Name
            ? Results.OrderBy(r => r.Item.DisplayName, StringComparer.CurrentCultureIgnoreCase).ToList()
            : Results.OrderBy(r => r.DistanceKm).ToList();
        // Descending order is the ascending list reversed, so equal keys also swap their relative
        // order.
        if (!IsSortOrderAscending)
            sorted.Reverse();

        // Items are moved in place rather than clearing and refilling, so the bound list keeps its
        // items and the current selection; after step i the first i+1 positions already match the
        // sorted list.
        for (int i = 0; i < sorted.Count; i++)
        {
            int from = Results.IndexOf(sorted[i]);
            if (from != i)
                Results.Move(from, i);
        }
    }

    public event Action CloseRequested;

    /// <summary>
    /// The main map's current visible area, or <c>null</c> when the map isn't
    /// available — the search then falls back to the map centre.
    /// </summary>
    public Func<GeoBounds?> MapBoundsProvider { get; set; }

    /// <summary>The main map view re-renders with the current preview pins.</summary>
    public Action MapRefreshRequested { get; set; }

    /// <summary>
    /// Asks the view to centre the main map on a position without adding any
    /// map object.
    /// </summary>
    public Action<double, double> MapCenterRequested { get; set; }

    /// <summary>
    /// Asks the view to show the Street View preview at a position.
    /// </summary>
    public Action<double, double> StreetViewRequested { get; set; }

    public bool HasResults => Results.Count > 0;
    public int ResultCount => Results.Count;

    partial void OnSelectedCategoryChanged(PoiEntityType value)
    {
        // A null arrives while the list is cleared in RefreshCategories; it must not overwrite the
        // saved category.
        if (value is null) return;    // the drop-down re-populated
        _settings.Set("LastPowerSearchCategory", value.CategoryId);
        _settings.Save();
        OnPropertyChanged(nameof(CategoryDescription));

        // Die Vorbelegung der POI-Kategorie folgt der gewählten Suchkategorie.
        VorbelegungErneuern(typ: false, kategorie: true);
    }

    partial void OnSelectedSourceChanged(PoiSearchSourceKind value)
    {
        _settings.Set("POIPowerSearchSource", (int)value);
        _settings.Save();
        // A new source resets only the type pre-selection, which follows the source's name.
        VorbelegungErneuern(typ: true, kategorie: false);
    }

    partial void OnSearchAlongRouteChanged(bool value)
    {
        _settings.Set("POIPowerSearchIsAlongTrackOrRouteEnabled", value);
        _settings.Save();
        RebuildRadiusList();
        OnPropertyChanged(nameof(IsDistanceSearchEnabled));
        // Leaving along-line mode removes the line criteria; a chosen line criterion then falls
        // back to name.
        RefreshSortingCriteria();
    }

    partial void OnSearchDistanceKmChanged(int value)
    {
        _settings.Set("POIPowerSearchDistance", value);
        _settings.Save();
        // Along a line the allowed radii depend on the distance, so the list is rebuilt and the
        // radius may shrink.
        RebuildRadiusList();                  // its cap follows the distance
        OnPropertyChanged(nameof(SearchDistanceDisplay));
    }

    partial void OnSearchRadiusKmChanged(int value)
    {
        _settings.Set("POIPowerSearchRadius", value);
        _settings.Save();
        OnPropertyChanged(nameof(SearchRadiusDisplay));
    }

    partial void OnMaxNumberOfPoisChanged(int value)
    {
        _settings.Set("MaxNumberOfSearchResults", value);
        _settings.Save();
    }

    // Ein gewählter Eintrag färbt die Vorschau um: die Treffer bekommen die
    // gewählte Verwendung und ihr Symbol.
    partial void OnSelectedPoiTypeItemChanged(PoiLookupItem value)
    {
        OnPropertyChanged(nameof(SelectedPoiTypeName));
        VorschauNachziehen();
    }

    partial void OnSelectedPoiCategoryItemChanged(PoiLookupItem value)
    {
        OnPropertyChanged(nameof(SelectedPoiCategoryName));
        VorschauNachziehen();
    }

    partial void OnIsFindStreetViewImagesEnabledChanged(bool value)
    {
        _settings.Set("IsPOIPowerSearchFindStreetSideImagesEnabled", value);
        _settings.Save();
    }

    partial void OnIsSkipDuplicatesEnabledChanged(bool value)
    {
        _settings.Set("IsSkipDuplicatePOIsEnabled", value);
        _settings.Save();
    }

    partial void OnIsAddPoisToMapEnabledChanged(bool value)
    {
        _settings.Set("IsAddPOIsToMapEnabled", value);
        _settings.Save();
    }

    partial void OnSelectedSortingChanged(PoiSortingCriteria value)
    {
        _settings.Set("SelectedRouteSortingCriteria", (int)value);
        _settings.Save();
        // Changing the criterion recomputes distances as well as the order.
        ApplySorting();
        OnPropertyChanged(nameof(SelectedSortingText));
    }

    public string SelectedPoiTypeName => SelectedPoiTypeItem?.Name;

    public string SelectedPoiCategoryName => SelectedPoiCategoryItem?.Name;

    public Func<PoiLookupKind, Task> EditLookupsAsync { get; set; }

    /// <summary>Der Pro-Freischaltdialog.</summary>
    public Func<string, Task> ProErklaerungAnzeigen { get; set; }

    /// <summary><see cref="CanFindStreetViewImages"/> verneint.</summary>
    public bool StreetViewIstPremium => !CanFindStreetViewImages;

    [RelayCommand]
    private async Task EditPoiTypeAsync()
    {
        if (EditLookupsAsync is null) return;
        await EditLookupsAsync(PoiLookupKind.Type);
        // Die Stammtabellen lassen sich im Editor umbenennen und sind neu
        // bestückbar; die beiden Auswahllisten werden neu geladen.
        LoadPoiTypesAndCategories();
    }

    [RelayCommand]
    private async Task EditPoiCategoryAsync()
    {
        if (EditLookupsAsync is null) return;
        await EditLookupsAsync(PoiLookupKind.Category);
        LoadPoiTypesAndCategories();
    }

    /// <summary>
    /// Der Symbolpfad für einen Treffer — von der Trefferzeile aufgerufen.
    /// </summary>
    internal string SymbolFuer(PoiImportItem item) =>
        _symbole.Pfad(item.CategoryName, item.TypeName);

    // The POI-type and POI-category lists are sourced from the database.
    private void LoadPoiTypesAndCategories()
    {
        var db = Main.Database;
        // Die bisherige Auswahl wird nach dem Neuladen wiederhergestellt.
        string typ = SelectedPoiTypeName;
        string kategorie = SelectedPoiCategoryName;

        PoiTypeItems.Clear();
        PoiCategoryItems.Clear();
        // Without a database the lists stay empty and the icon resolver is reset, so no old icons
        // remain.
        if (db is null)
        {
            _symbole.Fuellen(Array.Empty<POICategory>(), Array.Empty<POIType>());
            return;
        }

        foreach (var t in db.PoiTypes.GetAll()
            .Where(t => !string.IsNullOrWhiteSpace(t.Name))
            .OrderBy(t => t.Name, StringComparer.CurrentCultureIgnoreCase))
            PoiTypeItems.Add(new PoiLookupItem(t.Id, t.Name ?? string.Empty,
                PoiIcons.GetIconPath(null, t)));
        foreach (var c in db.PoiCategories.GetAll()
            .Where(c => !string.IsNullOrWhiteSpace(c.Name))
            .OrderBy(c => c.Name, StringComparer.CurrentCultureIgnoreCase))
            PoiCategoryItems.Add(new PoiLookupItem(c.Id, c.Name ?? string.Empty,
                PoiIcons.GetIconPath(c, null)));

        // The resolver gets the unfiltered tables, including entries without a name that are left
        // out of the combos.
        _symbole.Fuellen(db.PoiCategories.GetAll(), db.PoiTypes.GetAll());

        SelectedPoiTypeItem = PoiTypeItems.FirstOrDefault(i => i.Name == typ);
        SelectedPoiCategoryItem = PoiCategoryItems.FirstOrDefault(i => i.Name == kategorie);

        VorbelegungNachziehen();
    }

    /// <summary>
    /// Trägt Art und Kategorie nach, wo keine gewählt ist: die Art nach dem
    /// Namen der Quelle, die Kategorie nach der gewählten Suchkategorie.
    /// </summary>
    private void VorbelegungNachziehen()
    {
        // Only empty selections are filled, so a choice made by the user survives a reload; a type
        // is matched by the source's display name and a category by the search category's text,
        // both ignoring case.
        if (SelectedPoiTypeItem == null)
        {
            var quelle = SourceName(SelectedSource);
            SelectedPoiTypeItem = PoiTypeItems.FirstOrDefault(i => string.Equals(i.Name, quelle, StringComparison.CurrentCultureIgnoreCase));
        }
        if (SelectedPoiCategoryItem == null
            && SelectedCategory?.DisplayText is { } kategorie
            && !string.IsNullOrWhiteSpace(kategorie))
        {
            SelectedPoiCategoryItem = PoiCategoryItems.FirstOrDefault(i => string.Equals(i.Name, kategorie, StringComparison.CurrentCultureIgnoreCase));
        }
    }

    /// <summary>
    /// Leert die angegebene Auswahl und legt die Vorbelegung von neuem nach.
    /// </summary>
    private void VorbelegungErneuern(bool typ, bool kategorie)
    {
        if (typ)
            SelectedPoiTypeItem = null;
        if (kategorie)
            SelectedPoiCategoryItem = null;
        VorbelegungNachziehen();
    }

    public IReadOnlyList<string> SearchDistanceList =>
        SearchDistanceValues.Select(EntfernungsText).ToList();
    public IReadOnlyList<string> RadiusDisplayList =>
        RadiusList.Select(RadiusText).ToList();
    /// <summary>
    /// In miles the step is converted and shown with no decimals; the stored value stays in
    /// kilometres.
    /// </summary>
    private static string EntfernungsText(int km) =>
        Einheiten.Meilen
        ? $"{Loc.Instance["Poi_Ps_Distance"]}: {Einheiten.DistanzWert(km):0} {Loc.Instance["Rt_Text_Miles"]}"
        : $"{Loc.Instance["Poi_Ps_Distance"]}: {km} {Loc.Instance["Poi_Ps_Kilometres"]}";

    private static string RadiusText(int r) =>
        $"{Loc.Instance["Poi_Ps_RadiusLabel"]}: {r} {Loc.Instance[r == 1 ? "Poi_Ps_Kilometre" : "Poi_Ps_Kilometres"]}";
    public IReadOnlyList<string> SortingCriteriaTexts =>
        SortingCriteria.Select(SortingText).ToList();
    public IReadOnlyList<PoiSortingCriteria> SortingCriteria =>
        SearchAlongRoute && HasCurrentLine
            ? new[]
            {
                PoiSortingCriteria.Name,
                PoiSortingCriteria.DistanceToMapCenter,
                PoiSortingCriteria.DistanceToTrackOrRoute,
                PoiSortingCriteria.DistanceToTrackOrRouteStart,
                PoiSortingCriteria.DistanceToTrackOrRouteCenter,
                PoiSortingCriteria.DistanceToTrackOrRouteRouteEnd,
            }
            : new[]
            {
                PoiSortingCriteria.Name,
                PoiSortingCriteria.DistanceToMapCenter,
            };
    public string SearchDistanceDisplay
    {
        get => EntfernungsText(SearchDistanceKm);
        set
        {
            // The display text is matched back by position, so SearchDistanceList must keep the
            // order of SearchDistanceValues.
            int index = SearchDistanceList.ToList().IndexOf(value);
            if (index >= 0 && SearchDistanceValues[index] != SearchDistanceKm)
                SearchDistanceKm = SearchDistanceValues[index];
        }
    }
    public string SearchRadiusDisplay
    {
        get => RadiusText(SearchRadiusKm);
        set
        {
            // Position in RadiusDisplayList maps to the same position in RadiusList.
            int index = RadiusDisplayList.ToList().IndexOf(value);
            if (index >= 0 && RadiusList[index] != SearchRadiusKm)
                SearchRadiusKm = RadiusList[index];
        }
    }
    public string SelectedSortingText
    {
        get => SortingText(SelectedSorting);
        set
        {
            // An unknown text yields the first enum value by default, which is then applied as the
            // sort.
            var crit = SortingCriteria.FirstOrDefault(c => SortingText(c) == value);
            if (crit != SelectedSorting)
            {
                SelectedSorting = crit;
                OnPropertyChanged(nameof(SelectedSortingText));
            }
        }
    }

    /// <summary>
    /// Rebuilds the radius steps; along a line only radii up to half the
    /// search distance are offered. The chosen radius stays if still listed,
    /// otherwise the largest step is taken.
    /// </summary>
    private void RebuildRadiusList()
    {
        int current = SearchRadiusKm;
        RadiusList.Clear();
        foreach (int r in RadiusValues)
        {
            // Along a line only radii up to half the search distance are offered; with a distance
            // of 5 km, 5 / 2 is 2 in integer division, so only 1 and 2 km remain. The break relies
            // on RadiusValues being ascending.
            if (IsDistanceSearchEnabled && r > SearchDistanceKm / 2)
                break;
            RadiusList.Add(r);
        }
        // A list that would be empty still offers the smallest radius, so the index lookups below
        // and in the constructor always find an entry.
        if (RadiusList.Count == 0)
            RadiusList.Add(RadiusValues[0]);
        // Assigning the radius here saves it through its change handler whenever it differs.
        SearchRadiusKm = RadiusList.Contains(current) ? current : RadiusList[RadiusList.Count - 1];
        OnPropertyChanged(nameof(RadiusDisplayList));
        OnPropertyChanged(nameof(SearchRadiusDisplay));
    }

    /// <summary>Liest eine Einstellung, ersatzweise unter ihrem alten Schlüssel.</summary>
    private T LiesMitRueckfall<T>(string td8Schluessel, string altSchluessel, T vorgabe)
    {
        // Contains is checked explicitly so that a stored value under the new key wins even when
        // it equals the default, and the old key is only read when the new one is absent.
        if (_settings.Contains(td8Schluessel))
            return _settings.Get<T>(td8Schluessel, vorgabe);
        if (_settings.Contains(altSchluessel))
            return _settings.Get<T>(altSchluessel, vorgabe);
        return vorgabe;
    }

    // Selecting a result points the map at it, unless the detail view is
    // being opened.
    private bool _kartennachfuehrung = true;
    partial void OnSelectedResultChanged(PowerSearchResultViewModel value)
    {
        // Hits without a location never move the map.
        if (!_kartennachfuehrung || value is null || !value.Item.HasLocation)
            return;
        MapCenterRequested?.Invoke(value.Item.Latitude, value.Item.Longitude);
    }

    /// <summary>
    /// Selects a result without moving the map and opens its detail popup.
    /// </summary>
    public void ZeigeTrefferDetails(PowerSearchResultViewModel treffer)
    {
        if (treffer is null || !Results.Contains(treffer))
            return;

        try
        {
            // Following the map is suspended only for this assignment, so the details popup opens
            // without moving the map; finally restores it even if a change handler throws.
            _kartennachfuehrung = false;
            SelectedResult = treffer;
        }
        finally
        {
            _kartennachfuehrung = true;
        }
        // The popup is closed first so that opening it again raises a change even when it was
        // already open for another hit.
        IsPopupOpen = false;
        PopupResult = treffer;
        IsPopupOpen = true;
    }

    public void SchliesseTrefferDetails() => IsPopupOpen = false;

    [RelayCommand]
    private void SchliesseTrefferkarte() => IsPopupOpen = false;

    /// <summary>
    /// The visible map region's centre when the map view is available,
    /// otherwise the current map centre.
    /// </summary>
    private Core.Models.GeoLocation SearchCenter
    {
        get
        {
            var bounds = MapBoundsProvider?.Invoke();
            // The centre is the plain average of the bounds, which assumes the view does not cross
            // the 180° meridian.
            return bounds is { } b
                ? new Core.Models.GeoLocation((b.South + b.North) / 2.0, (b.West + b.East) / 2.0)
                : Main.MapCenterLocation;
        }
    }

    // Der Anbieter für diese Suche: die ausdrücklich gegebene Vorgabe (Tests),
    // sonst die zur gewählten Quelle gehörige Anbieterklasse.
    private IPoiSearchProvider CreateProvider() =>
        _providerOverride ?? PoiSearchProviders.Create(SelectedSource);

    [RelayCommand]
    private async Task SearchAsync()
    {
        if (IsBusy || SelectedCategory is null) return;

        // Eine gesperrte Quelle sucht nicht; stattdessen die Pro-Erklärung.
        if (!PoiSearchQuellen.IstFreigeschaltet(SelectedSource))
        {
            var name = PoiSearchQuellen.Name(SelectedSource);
            StatusText = string.Format(Loc.Instance["Poi_Ps_ProOnlyStatus"], name);
            if (ProErklaerungAnzeigen is not null)
                await ProErklaerungAnzeigen(name);
            return;
        }

        // A running search is cancelled before a new source replaces it; IsBusy already blocks a
        // second start from the command, so this mainly reaches searches left over from earlier
        // runs.
        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        IsBusy = true;
        Results.Clear();
        NotifyResultsChanged();
        StatusText = Loc.Instance["Poi_Ps_Searching"];
        var provider = CreateProvider();

        // "Suche entlang der Strecke" ist eingeschaltet UND eine Strecke ist da;
        // sonst beginnt die Suche am Kartenmittelpunkt.
        bool alongLine = IsDistanceSearchEnabled;
        var line = Main.CurrentLinePoints;
        double radiusMeters = SearchRadiusKm * 1000.0;

        var progress = ProgressInfoManager.Current.Open(
            Loc.Instance["Poi_Ps_Searching"], 0, 100, 0, "SearchAsync");
        // The search stops either from a new search, Close or ClearSearch cancelling _cts, or from
        // the cancel button of the progress window.
        using var verbunden = CancellationTokenSource.CreateLinkedTokenSource(
            _cts.Token, ProgressInfoManager.Current.Token);
        var ct = verbunden.Token;

        OverpassPoiSearch.Statusmeldung = host =>
        {
            var text = string.Format(Loc.Instance["Poi_Ps_SearchingOn"], host);
            StatusText = text;
            ProgressInfoManager.Current.SetText(text, progress);
        };
        ProgressInfoManager.Current.SetHinweis(string.Empty);

        // Hängt der Dienst länger, zeigt der Fortschritt einen Hinweis.
        using var weckerMarke = CancellationTokenSource.CreateLinkedTokenSource(ct);
        var weckerToken = weckerMarke.Token;
        var wecker = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(GeduldBisHinweis, weckerToken).ConfigureAwait(false);
                ProgressInfoManager.Current.SetHinweis(Loc.Instance["Poi_Ps_ServerUeberlastet"]);
            }
            catch (OperationCanceledException) { }
        }, weckerToken);
        try
        {
            var gefunden = new List<PoiImportItem>();
            if (alongLine)
            {
                var centers = AlongRouteFinder.GetSearchCenterPoints(line, SearchDistanceKm);
                int done = 0;
                foreach (var center in centers)
                {
                    ct.ThrowIfCancellationRequested();
                    // The progress window's own flag ends the loop quietly with the hits found so
                    // far, whereas a cancelled token throws and ends with the cancelled status.
                    if (ProgressInfoManager.Current.IsCancellationRequested)
                        break;
                    try
                    {
                        foreach (var item in await provider.SearchAroundAsync(
                            SelectedCategory, center.Location.Latitude, center.Location.Longitude,
                            radiusMeters, MaxNumberOfPois, ct))
                        {
                            // Neighbouring search centres overlap by design, so hits are dropped
                            // when they lie within about 0.0001 degrees of an earlier hit, which
                            // is roughly 11 m in latitude. This scan is quadratic in the number of
                            // hits.
                            if (!gefunden.Any(g => IsSamePlace(g, item)))
                                gefunden.Add(item);
                        }
                    }
                    catch (OperationCanceledException) { throw; }
                    catch (Exception ex) { DebugLog.Write("PoiPowerSearch: Suchstelle fehlgeschlagen: " + ex.Message); }
                    ProgressInfoManager.Current.Report(Loc.Instance["Poi_Ps_Searching"],
                        ++done, Math.Max(1, centers.Count), progress);
                }
            }
            else
            {
                var center = SearchCenter;
                var alle = await provider.SearchAroundAsync(
                    SelectedCategory, center.Latitude, center.Longitude,
                    radiusMeters, MaxNumberOfPois, ct);
                gefunden.AddRange(alle);
            }

            // Each centre may return up to MaxNumberOfPois hits, so the merged list is cut again
            // to that limit; the order of the centres decides which hits survive.
            foreach (var item in gefunden.Take(MaxNumberOfPois))
            {
                ApplyTypeAndCategory(item);
                Results.Add(new PowerSearchResultViewModel(item, 0)
                {
                    Symbolaufloeser = SymbolFuer,
                    IsFallbackItem = !string.IsNullOrEmpty(item.Source)
                        && !string.Equals(item.Source, provider.DisplayName, StringComparison.OrdinalIgnoreCase),
                });
            }
            // Entlang einer Strecke wird nach Abstand zum Streckenanfang
            // sortiert, wenn bisher nach Name oder Kartenmitte sortiert war.
            if (alongLine && SelectedSorting is PoiSortingCriteria.Name or PoiSortingCriteria.DistanceToMapCenter)
                SelectedSorting = PoiSortingCriteria.DistanceToTrackOrRouteStart;
            ApplySorting();
            // The failure text is shown only when nothing was found; partial results from a line
            // search hide a provider failure behind the normal count.
            StatusText = Results.Count == 0 && provider.LastFailure is not null
                ? string.Format(Loc.Instance["Poi_Ps_SearchFailed"], provider.LastFailure.Message)
                : string.Format(Loc.Instance["Poi_Ps_ResultCount"], Results.Count);
        }
        catch (OperationCanceledException) { StatusText = Loc.Instance["Poi_Ps_Cancelled"]; }
        catch (Exception ex)
        {
            DebugLog.Write($"PoiPowerSearch failed: {ex}");
            StatusText = string.Format(Loc.Instance["Poi_Ps_SearchFailed"], ex.Message);
        }
        finally
        {
            OverpassPoiSearch.Statusmeldung = null;
            // Ein zurückgebliebener Hinweis liefe in die nächste Anzeige hinüber.
            weckerMarke.Cancel();
            // The alert task is awaited before the hint is cleared, so a hint it sets after the
            // cancel is still wiped here; exceptions from it are swallowed because only its
            // completion matters.
            try { await wecker; } catch { }
            ProgressInfoManager.Current.SetHinweis(string.Empty);
            await ProgressInfoManager.Current.CloseAsync(progress);
            IsBusy = false;
            NotifyResultsChanged();
            MapRefreshRequested?.Invoke();
        }
    }

    [RelayCommand]
    private void ClearSearch()
    {
        _cts?.Cancel();
        Results.Clear();
        Main.RemovePreviewPoisFromMap();
        StatusText = string.Empty;
        NotifyResultsChanged();
        MapRefreshRequested?.Invoke();
    }

    [RelayCommand]
    private void UpdatePreview()
    {
        VorschauNachziehen();
        ApplySorting();
        NotifyResultsChanged();
        MapRefreshRequested?.Invoke();
    }

    /// <summary>
    /// Überträgt die gewählte Art und Kategorie auf alle Treffer und wählt
    /// ihre Symbole neu.
    /// </summary>
    private void VorschauNachziehen()
    {
        // Nothing is logged or refreshed without hits, and Results[0] below needs at least one.
        if (Results.Count == 0)
            return;
        foreach (var r in Results)
        {
            ApplyTypeAndCategory(r.Item);
            r.SymbolAktualisieren();
        }
        MapRefreshRequested?.Invoke();
        var erster = Results[0];
        DebugLog.Write($"PoiPowerSearch: Vorschau nachgezogen — Typ '{erster.Item.TypeName}', " +
                       $"Kategorie '{erster.Item.CategoryName}' → {Path.GetFileName(erster.IconPath)} " +
                       $"({Results.Count} Treffer).");
    }

    /// <summary>
    /// Shows a single result on the main map and opens its Street View
    /// preview.
    /// </summary>
    [RelayCommand]
    private void PreviewPoi(PowerSearchResultViewModel r)
    {
        if (r is null)
            return;
        // One POI on the map at a time — add just this POI, not all results
        Main.ArePoisVisibleOnMap = true;
        // The true flag and the comment above suggest this replaces the previous preview pin
        // rather than adding to it.
        Main.AddPoisToMap(new[] { r.Item.ToDetachedPoi() }, true);
        Main.CenterMapAt(r.Item.Latitude, r.Item.Longitude);
        // The map is centred both in the main view model and through the view callback, which
        // drives the visible map control.
        MapCenterRequested?.Invoke(r.Item.Latitude, r.Item.Longitude);
        if (r.Item.HasLocation)
            StreetViewRequested?.Invoke(r.Item.Latitude, r.Item.Longitude);
    }

    /// <summary>Imports a single result under the chosen type and category.</summary>
    [RelayCommand]
    private void ImportPoi(PowerSearchResultViewModel r)
    {
        var db = Main.Database;
        if (r is null || db is null)
            return;
        ApplyTypeAndCategory(r.Item);
        var imported = PoiImportService.Import(db, r.Item, BuildImportOptions());
        // The hit leaves the list even when the import returned null, for example as a skipped
        // duplicate.
        Results.Remove(r);
        // The Street View still is fetched in the background and the map refreshes on the UI
        // thread when it ends, whether it found an image or not.
        if (imported is not null && SollStreetViewBilderHolen && !imported.Poi.HasImage)
            StreetViewStandbild.NachNordenHolenAsync(imported.Poi, db).ContinueWith(_ => MapRefreshRequested?.Invoke(), TaskScheduler.FromCurrentSynchronizationContext());
        if (imported is not null && IsAddPoisToMapEnabled)
        {
            Main.ArePoisVisibleOnMap = true;
            Main.AddPoisToMap(new[] { imported.Poi }, false);
        }
        StatusText = string.Format(Loc.Instance["Poi_ImportResult"], imported is not null ? 1 : 0, 0);
        // The import may add new types or categories to the database, so both combos are reloaded.
        LoadPoiTypesAndCategories();
        NotifyResultsChanged();
        MapRefreshRequested?.Invoke();
    }

    [RelayCommand]
    private void RemoveResult(PowerSearchResultViewModel r)
    {
        if (r is null)
            return;
        Results.Remove(r);
        StatusText = string.Format(Loc.Instance["Poi_Ps_ResultCount"], Results.Count);
        NotifyResultsChanged();
        MapRefreshRequested?.Invoke();
    }

    [RelayCommand]
    private void CenterOn(PowerSearchResultViewModel r)
    {
        if (r is null)
            return;
        Main.CenterMapAt(r.Item.Latitude, r.Item.Longitude);
        MapCenterRequested?.Invoke(r.Item.Latitude, r.Item.Longitude);
    }

    /// <summary>Opens the POI on an online map.</summary>
    [RelayCommand]
    private void OpenLocation(PowerSearchResultViewModel r)
    {
        if (r is null || !r.Item.HasLocation)
            return;
        try
        {
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            // Coordinates use the invariant culture so a decimal comma never breaks the query.
            var c = $"{r.Item.Latitude.ToString("0.000000", inv)},{r.Item.Longitude.ToString("0.000000", inv)}";
            StartPageActionRunner.OpenUrl("https://maps.google.com?cbll=" + c + "&cbp=11,0,0,0,0&layer=c");
        }
        catch (Exception ex)
        {
            DebugLog.Write("PoiPowerSearch.OpenLocation failed: " + ex.Message);
        }
    }

    [RelayCommand]
    private void ShowOnlineHelp() => StartPageActionRunner.OpenUrl(StartPageViewModel.OnlineHelpUrl);

    [RelayCommand]
    private void Close()
    {
        _cts?.Cancel();
        CloseRequested?.Invoke();
    }

    /// <summary>
    /// Applies the chosen POI type and POI category to an item. Without a
    /// chosen category the item keeps its own, or gets the search category.
    /// </summary>
    private void ApplyTypeAndCategory(PoiImportItem item)
    {
        // A chosen type or category overwrites the hit's values, even a category the server
        // delivered; the search category is only the last fallback.
        if (!string.IsNullOrWhiteSpace(SelectedPoiTypeName))
            item.TypeName = SelectedPoiTypeName;
        // Die gewählte POI-Kategorie gewinnt, auch über eine Kategorie, die
        // der Server mitgeliefert hatte.
        if (!string.IsNullOrWhiteSpace(SelectedPoiCategoryName))
            item.CategoryName = SelectedPoiCategoryName;
        else if (string.IsNullOrWhiteSpace(item.CategoryName))
            item.CategoryName = SelectedCategory?.DisplayText;
    }

    /// <summary>Wie lange die Suche läuft, ehe der Hinweis erscheint.</summary>
    private static readonly TimeSpan GeduldBisHinweis = TimeSpan.FromSeconds(4);

    // Results of neighbouring search centres at the same position count as
    // duplicates, even under a different type or category
    private static bool IsSamePlace(PoiImportItem a, PoiImportItem b) =>
        Math.Abs(a.Latitude - b.Latitude) < 0.0001 && Math.Abs(a.Longitude - b.Longitude) < 0.0001;

    private void NotifyResultsChanged()
    {
        OnPropertyChanged(nameof(HasResults));
        OnPropertyChanged(nameof(ResultCount));
    }

    private PoiImportOptions BuildImportOptions() => new()
    {
        SkipDuplicates = IsSkipDuplicatesEnabled,
        CustomHashtags = CustomHashtags,
        // Vorbelegung, falls eine Zeile ohne Art/Kategorie geschrieben wird.
        DefaultTypeName = SelectedPoiTypeName ?? "HERE Maps",
        DefaultCategoryName = SelectedPoiCategoryName ?? SelectedCategory?.DisplayText,
    };

    public bool CanFindStreetViewImages => StreetViewStandbild.Erlaubt;

    private bool SollStreetViewBilderHolen => IsFindStreetViewImagesEnabled && CanFindStreetViewImages;

    /// <summary>"Import all" — saves the POIs still listed.</summary>
    [RelayCommand]
    private async Task ImportAllAsync()
    {
        var db = Main.Database;
        if (db is null)
            return;

        var options = BuildImportOptions();
        var imported = new List<POI>();
        // A copy is iterated because hits are removed from Results inside the loop.
        var allResults = Results.ToList();
        int bilder = 0;
        var progress = ProgressInfoManager.Current.Open(Loc.Instance["Poi_Ps_Importing"], 0,
            Math.Max(1, allResults.Count), 0, "ImportAllAsync");
        try
        {
            int done = 0;
            foreach (var r in allResults)
            {
                // Cancelling keeps everything imported so far and leaves the remaining hits in the
                // list.
                if (ProgressInfoManager.Current.IsCancellationRequested)
                    break;
                ProgressInfoManager.Current.Report(
                    string.Format(Loc.Instance["Poi_Ps_ImportingItem"], r.NameText),
                    done, Math.Max(1, allResults.Count), progress);
                ApplyTypeAndCategory(r.Item);
                var result = PoiImportService.Import(db, r.Item, options);
                if (result is not null)
                {
                    imported.Add(result.Poi);
                    // The image fetch is awaited per POI and counted only when it reports success.
                    if (SollStreetViewBilderHolen && !result.Poi.HasImage &&
                        await StreetViewStandbild.NachNordenHolenAsync(result.Poi, db, ProgressInfoManager.Current.Token))
                        bilder++;
                }
                Results.Remove(r);
                ProgressInfoManager.Current.Report(++done, progress);
            }
        }
        finally { await ProgressInfoManager.Current.CloseAsync(progress); }
        // All preview pins are removed before the imported POIs are added, so a POI never shows
        // twice.
        Main.RemovePreviewPoisFromMap();
        if (IsAddPoisToMapEnabled)
        {
            Main.ArePoisVisibleOnMap = true;
            Main.AddPoisToMap(imported, false);
        }
        StatusText = string.Format(Loc.Instance["Poi_ImportResult"], imported.Count, 0)
            + (bilder > 0 ? " " + string.Format(Loc.Instance["Poi_Ps_ImportedImages"], bilder) : string.Empty);
        Main.StatusText = StatusText;
        LoadPoiTypesAndCategories();
        NotifyResultsChanged();
        MapRefreshRequested?.Invoke();
    }
}
