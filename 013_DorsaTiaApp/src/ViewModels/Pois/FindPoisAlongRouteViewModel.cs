using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.Core.Services;

namespace DorsaTia.App.ViewModels.Pois;

/// <summary>
/// Backing object for the "Find POIs" panel.
///
/// Owns:
///   - type-name and category-name checkbox lists (populated from
///     the database, persisted via ISettingsService under the keys
///     "POIFinderTypesCSV" / "POIFinderCategoriesCSV")
///   - hash tag selector for the hash-tag search path
///   - search distance dropdown (km values 0.025 .. 100)
///   - Clean Map checkbox and search type selection
///
/// On Find, calls
/// <see cref="App.Services.Pois.PoiCorridorSearch"/> for corridor mode
/// or the in-map-section queries, then adds the result set to the map
/// via <c>Main.AddPoisToMap</c>.
/// </summary>
/// <remarks>
/// The entry point that opened the panel is modelled with
/// <see cref="PoiFinderScope"/>.
/// </remarks>
public partial class FindPoisAlongRouteViewModel : ViewModelBase
{
    /// <summary>Main window VM; exposes CurrentLinePoints etc.</summary>
    public MainWindowViewModel Main { get; }

    /// <summary>Which entry point opened this window — picks hints/checkboxes.</summary>
    public PoiFinderScope Scope { get; }

    /// <summary>Type-name checkboxes, one per row in PoiTypesRepository.</summary>
    public ObservableCollection<CheckableItemViewModel> Types { get; } = new();

    /// <summary>Category-name checkboxes, one per row in PoiCategoriesRepository.</summary>
    public ObservableCollection<CheckableItemViewModel> Categories { get; } = new();

    /// <summary>12 km values + display text.</summary>
    public List<KeyValuePair<double, string>> DistanceList { get; } = BuildDistanceList();

    private readonly ISettingsService _settings;

    /// <summary>
    /// Reads types, categories, hash tags, clean-map flag, search type
    /// and distance from the database and the settings.
    /// </summary>
    public FindPoisAlongRouteViewModel(MainWindowViewModel main, PoiFinderScope scope)
    {
        Main = main;
        Scope = scope;
        // The settings must be taken before any saved choice below is read.
        _settings = Main.PoiSettings;

        DorsaTia.Data.TdDatabase db = Main.Database;

        // 2. Types
        var savedTypes = SplitCsv(_settings.Get<string>("POIFinderTypesCSV", string.Empty));
        // Rows are sorted by current culture ignoring case, but saved names are matched ordinal
        // ignoring case. A null name becomes an empty row name.
        foreach (var t in db.PoiTypes.GetAll().OrderBy(t => t.Name, StringComparer.CurrentCultureIgnoreCase))
        {
            Types.Add(new CheckableItemViewModel(
                t.Name ?? string.Empty,
                savedTypes.Contains(t.Name ?? string.Empty, StringComparer.OrdinalIgnoreCase),
                DorsaTia.App.Helpers.PoiIcons.GetIconPath(null, t),
                t.Id));
        }

        // 3. Categories
        var savedCategories = SplitCsv(_settings.Get<string>("POIFinderCategoriesCSV", string.Empty));
        foreach (var c in db.PoiCategories.GetAll().OrderBy(c => c.Name, StringComparer.CurrentCultureIgnoreCase))
        {
            Categories.Add(new CheckableItemViewModel(
                c.Name ?? string.Empty,
                savedCategories.Contains(c.Name ?? string.Empty, StringComparer.OrdinalIgnoreCase),
                DorsaTia.App.Helpers.PoiIcons.GetIconPath(c, null),
                c.Id));
        }

        // 4. Hash tag selector
        HashTagSelector = new DorsaTia.App.ViewModels.HashTags.HashTagSelectorViewModel(db)
        {
            CanAddHashTag = false,   // readonly drop-zone inside this UI
        };
        // The hash tags offered are gathered from both the track list and the route list.
        HashTagSelector.ReadHashTags(Main.TrackList.Items.Concat(Main.RoutesList.Items).Select(i => i.HashTags));
        // The saved hash-tag string is applied after ReadHashTags has filled the selector.
        HashTagSelector.SelectHashTags(_settings.Get<string>("FindPOIsHashTagList", string.Empty));

        // Each checkbox change raises TypesSummary, so CheckAllTypes raises one notification per
        // row.
        foreach (var t in Types)
        {
            t.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(CheckableItemViewModel.IsChecked))
                    OnPropertyChanged(nameof(TypesSummary));
            };
        }

        // Each checkbox change raises CategoriesSummary in the same way, once per changed row.
        foreach (var c in Categories)
        {
            c.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(CheckableItemViewModel.IsChecked))
                    OnPropertyChanged(nameof(CategoriesSummary));
            };
        }

        // Backing fields are set directly so the change handlers, which save settings, do not fire
        // during construction.
        _isCleanMapEnabled = _settings.Get<bool>("POIFinderIsCleanMapEnabled", true);
        _searchTypeIndex = _settings.Get<int>("FindPOIsAlongTrackOrRouteSearchType", 0);

        {
            // 5. Distance list (km)
            double savedKm = _settings.Get<double>("POISearchDistance", 10d);
            // Out-of-range values fall back to 5 km and are written back.
            SearchDistanceKm = ValidateSearchDistanceKm(savedKm);
            // Only rewrite the setting when validation changed it, e.g. a saved 0 or 250 becomes 5
            // and is stored, so the next open reads 5 without rewriting it.
            if (Math.Abs(SearchDistanceKm - savedKm) > 0.000_000_001)
            {
                _settings.Set("POISearchDistance", SearchDistanceKm);
                _settings.Save();
            }

            // Preselect the matching dropdown entry.
            foreach (var kv in DistanceList)
            {
                // Exact match within a tiny tolerance against the twelve list keys. A valid saved
                // value that is not in the list, such as 3, leaves the dropdown empty while
                // SearchDistanceKm stays 3.
                if (Math.Abs(kv.Key - SearchDistanceKm) < 0.000_000_001)
                {
                    // Assigning the backing field skips OnSelectedDistanceChanged, so opening the
                    // panel does not write the distance back to settings.
                    _selectedDistance = kv;
                    break;
                }
            }
        }
    }

    /// <summary>Hash-tag drop zone and selection state.</summary>
    public DorsaTia.App.ViewModels.HashTags.HashTagSelectorViewModel HashTagSelector { get; }

    /// <summary>
    /// True when this window searches the current map section instead
    /// of a corridor along the current line.
    /// </summary>
    public bool IsMapSection => Scope == PoiFinderScope.MapSection;

    /// <summary>Distance / corridor controls are hidden in map-section mode.</summary>
    public bool IsDistanceVisible => !IsMapSection;

    /// <summary>Header blurb: "Find POIs along the current route/track" or the map-section copy.</summary>
    public string Hint => IsMapSection
        ? Localization.Loc.Instance["Poi_MenuItem_FindPOIsInMapSection"]
        : Localization.Loc.Instance["Poi_Hint_FindPOIsAlongTheCurrentRoute"];

    /// <summary>Window title.</summary>
    public string Title => Scope switch
    {
        PoiFinderScope.AlongTrack  => Localization.Loc.Instance["Poi_MenuItem_FindPOIsAlongTheTrack"],
        PoiFinderScope.MapSection  => Localization.Loc.Instance["Poi_MenuItem_FindPOIsInMapSection"],
        _ => Localization.Loc.Instance["Poi_MenuItem_FindPOIsAlongTheRoute"],
    };

    /// <summary>Distance list. Kilometers as the stored key, metres as display text.</summary>
    public static List<KeyValuePair<double, string>> BuildDistanceList()
    {
        double[] kms = { 0.025, 0.05, 0.1, 0.2, 0.5, 1, 2, 5, 10, 20, 50, 100 };
        // Keys stay in km, and the text shows metres with no decimals, e.g. 0.025 gives "25" and
        // 100 gives "100000".
        return kms.Select(km => new KeyValuePair<double, string>(km, $"{km * 1000:0} {Localization.Loc.Instance["Poi_Metre"]}")).ToList();
    }

    /// <summary>
    /// Returns the arg when it is greater than 0 and at most 100 km,
    /// otherwise falls back to a 5 km search distance.
    /// </summary>
    public static double ValidateSearchDistanceKm(double km)
    {
        // The valid range is greater than 0 and at most 100. Exactly 100 is kept, while 0 and
        // negative values fall back to 5.
        if (km <= 0 || km > 100) return 5d;
        return km;
    }

    // ---------- selection state ----------

    /// <summary>Picked corridor distance; saved on change.</summary>
    [ObservableProperty]
    private KeyValuePair<double, string>? _selectedDistance;

    /// <summary>Remove existing POIs from the map before applying the new result; saved on change.</summary>
    [ObservableProperty]
    private bool _isCleanMapEnabled;

    /// <summary>0 = only selected types/categories, 1 = by hash tags. Saved on change.</summary>
    [ObservableProperty]
    private int _searchTypeIndex;

    partial void OnSelectedDistanceChanged(KeyValuePair<double, string>? value)
    {
        // A cleared selection leaves both SearchDistanceKm and the stored distance unchanged.
        if (!value.HasValue) return;
        SearchDistanceKm = value.Value.Key;
        _settings.Set("POISearchDistance", SearchDistanceKm);
        _settings.Save();
    }

    partial void OnIsCleanMapEnabledChanged(bool value)
    {
        _settings.Set("POIFinderIsCleanMapEnabled", value);
        _settings.Save();
    }

    partial void OnSearchTypeIndexChanged(int value)
    {
        _settings.Set("FindPOIsAlongTrackOrRouteSearchType", value);
        _settings.Save();
    }

    /// <summary>Resolved from <see cref="SelectedDistance"/> or the validated saved setting.</summary>
    public double SearchDistanceKm { get; private set; }
    /// <summary>Search mode derived from <see cref="SearchTypeIndex"/>: hash tags or name lists.</summary>
    public PoiFinderSearchType SearchType => (PoiFinderSearchType)SearchTypeIndex;

    // ---------- Types / Categories "all / none" buttons ----------

    /// <summary>Check all type checkboxes.</summary>
    [RelayCommand]
    private void CheckAllTypes() { foreach (var t in Types) t.IsChecked = true; }
    /// <summary>Uncheck all type checkboxes.</summary>
    [RelayCommand]
    private void UncheckAllTypes() { foreach (var t in Types) t.IsChecked = false; }
    /// <summary>Check all category checkboxes.</summary>
    [RelayCommand]
    private void CheckAllCategories() { foreach (var c in Categories) c.IsChecked = true; }
    /// <summary>Uncheck all category checkboxes.</summary>
    [RelayCommand]
    private void UncheckAllCategories() { foreach (var c in Categories) c.IsChecked = false; }

    // ---------- summary helpers ----------

    /// <summary>Names of checked type rows for the search back-end.</summary>
    public List<string> CheckedTypeNames =>
        Types.Where(t => t.IsChecked).Select(t => t.Name).ToList();
    /// <summary>Names of checked category rows for the search back-end.</summary>
    public List<string> CheckedCategoryNames =>
        Categories.Where(c => c.IsChecked).Select(c => c.Name).ToList();
    /// <summary>Comma-joined type selection.</summary>
    public string TypesSummary => string.Join(",", CheckedTypeNames);
    /// <summary>Comma-joined category selection.</summary>
    public string CategoriesSummary => string.Join(",", CheckedCategoryNames);
    /// <summary>Comma-joined hash-tag drop zone state for hash-tag search.</summary>
    public string CheckedHashTags => HashTagSelector.SelectedHashTags;

    // ---------- persistence ----------

    /// <summary>
    /// Persists checkbox selections, hash tags, search type and the
    /// clean-map flag under "POIFinderTypesCSV", "POIFinderCategoriesCSV",
    /// "FindPOIsHashTagList", "FindPOIsAlongTrackOrRouteSearchType" and
    /// "POIFinderIsCleanMapEnabled".
    /// </summary>
    public void SaveSettings()
    {
        // The distance is not saved here because OnSelectedDistanceChanged already saves it on
        // each change.
        _settings.Set("POIFinderTypesCSV", string.Join(",", CheckedTypeNames));
        _settings.Set("POIFinderCategoriesCSV", string.Join(",", CheckedCategoryNames));
        _settings.Set("FindPOIsHashTagList", CheckedHashTags);
        _settings.Set("FindPOIsAlongTrackOrRouteSearchType", SearchTypeIndex);
        _settings.Set("POIFinderIsCleanMapEnabled", IsCleanMapEnabled);
        _settings.Save();
    }

    /// <summary>
    /// Runs the map-section or corridor search, by hash tags or by
    /// checked types and categories.
    /// </summary>
    public List<Data.Entities.POI> Run()
    {
        DorsaTia.Data.TdDatabase? db = Main.Database;
        // With no database there is nothing to search, so an empty result is returned.
        if (db == null) return new List<Data.Entities.POI>();

        DorsaTia.Data.Repositories.GeoBounds? bounds = Main.CurrentMapBounds;
        var linePoints = Main.CurrentLinePoints;
        double km = SearchDistanceKm;

        try
        {
            if (SearchType == PoiFinderSearchType.HashTag)
            {
                string hashTags = CheckedHashTags;
                // An empty or whitespace hash-tag selection returns no results without querying
                // the database.
                if (string.IsNullOrWhiteSpace(hashTags))
                    return new List<Data.Entities.POI>();
                // In map-section mode without known bounds the search falls back to candidates
                // with null bounds. The corridor path passes bounds through even when they are
                // null.
                return IsMapSection
                    ? bounds.HasValue
                        ? Services.Pois.PoiCorridorSearch.FindInMapSectionByHashTags(db, bounds.Value, hashTags)
                        : Services.Pois.PoiCorridorSearch.CandidatesByHashTags(db, null, hashTags)
                    : Services.Pois.PoiCorridorSearch.FindAlongLineByHashTags(db, bounds, linePoints, km, hashTags);
            }

            // Any search type other than HashTag takes the type and category path.
            var types = CheckedTypeNames;
            var categories = CheckedCategoryNames;

            return IsMapSection
                ? bounds.HasValue
                    ? Services.Pois.PoiCorridorSearch.FindInMapSection(db, bounds.Value, types, categories)
                    : Services.Pois.PoiCorridorSearch.Candidates(db, null, types, categories)
                : Services.Pois.PoiCorridorSearch.FindAlongLine(db, bounds, linePoints, km, types, categories);
        }
        catch (Exception ex)
        {
            // Log and return an empty list.
            Services.DebugLog.Write($"FindPoisAlongRouteViewModel.Run failed: {ex}");
            return new List<Data.Entities.POI>();
        }
    }

    /// <summary>Saves checkbox + hash-tag settings, then runs the search and applies to an overlay pin layer.</summary>
    /// <returns>POI count to show in the "Done!" bubble.</returns>
    public int RunAndApply()
    {
        // Saving comes first so the choices are kept even when the search fails or finds nothing.
        SaveSettings();
        List<Data.Entities.POI> found = Run();

        // Clearing must come before adding, or the new result pins would be removed too.
        if (IsCleanMapEnabled)
            Main.ClearPoisOnMap();

        Main.AddPoisToMap(found, false);

        // Ensure result pins are visible right after a search so the user
        // doesn't have to separately click the Pois toggle.
        if (Main.HasPoisOnMap)
            Main.ArePoisVisibleOnMap = true;

        // This is the count of this search's results, not the total number of pins on the map.
        return found.Count;
    }

    /// <summary>Split comma-separated persisted names, dropping empty tokens.</summary>
    private static List<string> SplitCsv(string csv)
    {
        // Null, empty or whitespace-only input gives an empty list.
        if (string.IsNullOrWhiteSpace(csv)) return new List<string>();
        // Tokens are trimmed and blanks dropped, e.g. " a, ,b " gives "a" and "b".
        return csv.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
    }
}

/// <summary>
/// Row for a POI export procedure choice; displays its text.
/// </summary>
/// <param name="Key">Export procedure this row stands for.</param>
/// <param name="Text">Display row text.</param>
/// <param name="Kind">Kind of export procedure.</param>
public sealed record PoiExportProcedureItem(
    PoiExportProcedure Key, string Text,
    Services.Pois.PoiExportProcedureKind Kind)
{
    /// <summary>Displays the row text.</summary>
    public override string ToString() => Text;
}

/// <summary>
/// Lightweight POI category row for the map-marker rule editor's Category dropdown.
/// Carries the icon path so XAML doesn't need a per-selection lookup.
/// </summary>
public sealed class PoiCategoryFilterItem
{
    /// <summary>Backing POI category id.</summary>
    public int Id { get; }
    /// <summary>Category display name.</summary>
    public string Name { get; }
    /// <summary>Resolved icon resource path (e.g. "/Assets/POI/Categories/culture.ico"), or null.</summary>
    public string? IconPath { get; }
    /// <summary>True when a category icon resource path was resolved.</summary>
    public bool HasIcon => !string.IsNullOrEmpty(IconPath);

    /// <summary>Bind the row to its id, display name, and resolved icon path (or null).</summary>
    public PoiCategoryFilterItem(int id, string name, string? iconPath)
    {
        Id = id;
        Name = name;
        IconPath = iconPath;
    }

    /// <summary>Displays via POI category row's display name.</summary>
    public override string ToString() => Name;
}
