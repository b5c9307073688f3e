/*
 * A view model for a cloud page that shows either the user's own uploaded tracks and routes or the
 * results of a cloud search, and lets the user preview, import, delete, edit metadata and change
 * the visibility of entries. IsSearchVisible is the central mode switch. Its change handler saves
 * state, updates whether the library import is available, clears both lists and then loads either
 * the search metadata or the own uploads; most server edits are refused while it is true or in the
 * free edition. IsBusy makes the operations take turns: each async action returns at once while it
 * is set and clears it in finally. Dialogs, the clipboard, map bounds, GPX loading and library
 * import are callbacks set by the code-behind; a step whose callback is unset is skipped, except
 * that preview falls back to import. A static list of weak references lets GpxItemsChangedAsync
 * refresh any open page without keeping it alive, and InitializeAsync restores the saved sort
 * choices and search mode before loading.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.Core.Contracts;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Licensing;
using DorsaTia.Core.Services;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Model of the TdCloud management (Pro feature): lists the own uploads, searches the official
/// TdCloud service and lets the user import items.
/// </summary>
public partial class TdCloudViewModel : ViewModelBase, IEinheitenAbhaengig
{
    private readonly MainWindowViewModel _main;

    /// <summary>
    /// Every server call (listing, search, download, delete, privacy, metadata) goes through this
    /// service.
    /// </summary>
    private readonly ICloudGpxService _cloud;
    /// <summary>
    /// May be null; then RestoreState and PersistState return at once and nothing is remembered
    /// between sessions.
    /// </summary>
    private readonly ISettingsService _settings;
    /// <summary>
    /// Called on every read of IsFreeEdition, so the edition check always reflects the provider's
    /// current answer rather than a value captured at construction.
    /// </summary>
    private readonly Func<bool> _isFreeEditionProvider;
    /// <summary>
    /// True only while RestoreState assigns properties, so PersistState does not write back
    /// half-restored values and the search-mode change handler does not start a reload of its own.
    /// </summary>
    private bool _isRestoring;

    /// <summary>
    /// Sort choices are stored as SortCriteria member names, so renaming an enum member makes
    /// FindSort miss the stored value and fall back to Name.
    /// </summary>
    private const string KeySelectedTrackSort = "SelectedOnlineTrackSortingCriteria";
    private const string KeySelectedRouteSort = "SelectedOnlineRouteSortingCriteria";
    private const string KeyTrackSortAscending = "IsOnlineTrackSortOrderAscending";
    private const string KeyRouteSortAscending = "IsOnlineRouteSortOrderAscending";
    private const string KeyIsSearchActive = "IsOnlineSearchActive";

    /// <summary>Bevorzugter Konstruktor für den DI-Container – zieht den
    /// Editions-Provider aus <see cref="DorsaTia.Core.Licensing.LicenseGate"/>.</summary>
    public TdCloudViewModel(
        MainWindowViewModel main,
        DorsaTia.Core.Services.CloudGpxService cloud,
        DorsaTia.Core.Services.ISettingsService? settings = null)
        : this(main, cloud, () => DorsaTia.Core.Licensing.LicenseGate.IsFreeEdition, settings)
    { }

    /// <summary>Initialisiert die TdCloud-Ansicht mit Sitzung, Suche und Upload-Tabelle.</summary>
    public TdCloudViewModel(MainWindowViewModel main, DorsaTia.Core.Services.ICloudGpxService cloud,
                            Func<bool>? isFreeEditionProvider = null,
                            DorsaTia.Core.Services.ISettingsService? settings = null)
    {
        _main = main;
        _cloud = cloud;
        _settings = settings;
        // Without an explicit provider the edition is read from LicenseGate on each check, the
        // same source the DI constructor passes in.
        _isFreeEditionProvider = isFreeEditionProvider ?? (() => LicenseGate.IsFreeEdition);

        // Am statischen Sammelpunkt anmelden
        AlsLebendMelden();
    }

    /// <summary>Meldet diese (lebende) Ansicht am statischen Sammelpunkt an. Tote Einträge werden
    /// dabei entsorgt.</summary>
    private void AlsLebendMelden()
    {
        // The static list is shared by all instances, so registration and enumeration both lock
        // it; pruning collected entries on each registration keeps the list from growing with
        // closed pages.
        lock (Lebende)
        {
            // Drops entries whose view model has already been garbage-collected.
            Lebende.RemoveAll(w => !w.TryGetTarget(out _));
            Lebende.Add(new WeakReference<TdCloudViewModel>(this));
        }
    }

    /// <summary>Alle noch lebenden TdCloud-Ansichten – etwa für den Mirror-Aufruf nach
    /// GPX-Aktionen.</summary>
    internal static IReadOnlyList<TdCloudViewModel> LebendeAnsichtsmodelle
    {
        get
        {
            // Copies the live targets into a new list under the lock, so callers iterate outside
            // the lock and the returned instances stay strongly referenced for as long as the
            // caller holds the list.
            lock (Lebende)
            {
                var liste = new List<TdCloudViewModel>(Lebende.Count);
                foreach (var verweis in Lebende)
                {
                    if (verweis.TryGetTarget(out var ansicht))
                        liste.Add(ansicht);
                }
                return liste;
            }
        }
    }

    /// <summary>
    /// Mirror-Aufruf von außen nach GPX-Aktionen, damit eine geöffnete TdCloud-Seite ihre Liste
    /// aktuell hält. Fehler werden geschluckt (im Trace protokolliert) – der GPX-Vorgang darf daran
    /// nicht scheitern.
    /// </summary>
    public static async Task GpxItemsChangedAsync()
    {
        // Instances are refreshed one after another; an exception from one is traced and the
        // remaining instances are still refreshed.
        foreach (var ansicht in LebendeAnsichtsmodelle)
        {
            try
            {
                // RefreshAllMineAsync leaves search mode first, so an open page that was showing
                // search results switches back to the own uploads.
                await ansicht.RefreshAllMineAsync();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("TdCloudViewModel.GpxItemsChanged failed: " + ex.Message);
            }
        }
    }

    /// <summary>Statischer Sammelpunkt aller lebenden TdCloud-Ansichten (Weak-Reference-Liste). Der Mirror-Aufruf
    /// nach Repository-Aktionen sucht hier lebende Instanzen statt sie im Container zu Singletons hochzustufen
    /// – so synchronisiert eine geöffnete Ansicht ihre Liste nach.</summary>
    private static readonly List<WeakReference<TdCloudViewModel>> Lebende = [];

    /// <summary>Wird vom Code-Behind gesetzt; lädt heruntergeladene GPX-Daten.
    /// Parameter: gpx, filename.</summary>
    public Func<string, string, Task>? LoadGpxRequested { get; set; }

    /// <summary>Wird vom Code-Behind gesetzt; zeigt die heruntergeladenen Daten als Vorschau auf der Karte.
    /// Parameter: gpx, filename, isTrack.</summary>
    public Func<string, string, bool, Task>? PreviewGpxRequested { get; set; }

    /// <summary>
    /// Both lists are filled by RefreshMineAsync or RunSearch and reordered in place by ApplySort,
    /// so bound views keep the same collection instances.
    /// </summary>
    public ObservableCollection<TdCloudItemViewModel> Tracks { get; } = [];
    public ObservableCollection<TdCloudItemViewModel> Routes { get; } = [];

    /// <summary>
    /// Changing the mode also changes which header text applies, hence the extra notifications for
    /// the headers and IsSearchHidden.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsSearchHidden))]
    [NotifyPropertyChangedFor(nameof(TracksHeader))]
    [NotifyPropertyChangedFor(nameof(RoutesHeader))]
    private bool _isSearchVisible;
    [ObservableProperty] private string _statusText = string.Empty;
    /// <summary>
    /// Checked at the start of every long-running action; a second action started while this is
    /// true returns without doing anything.
    /// </summary>
    [ObservableProperty] private bool _isBusy;

    /// <summary>"Kartenausschnitt einbeziehen" – übergibt die aktuellen Kartenausschnitt-Grenzen.</summary>
    [ObservableProperty] private bool _isMapBounds;

    // ==================== Dialog-Callbacks ====================

    /// <summary>Bestätigungsdialog vor dem Löschen (Text = Name des Eintrags) – true bei "Ja".</summary>
    public Func<string, Task<bool>>? ConfirmDeleteRequested { get; set; }

    /// <summary>Bestätigungsdialog vor dem Löschen aller Einträge der eigenen Liste.
    /// Text = Warnung.</summary>
    public Func<string, Task<bool>>? ConfirmDeleteAllRequested { get; set; }

    /// <summary>Metadaten-Dialog "Track/Route bearbeiten" (Name, Beschreibung, Hashtags) – Rückgabe
    /// null bei Abbrechen.</summary>
    public Func<EditItemData, Task<EditItemData?>>? EditMetadataRequested { get; set; }

    /// <summary>Zeigt einen Infodialog (Titel, Text) – für Beschreibung und Links.</summary>
    public Func<string, string, Task>? ShowInfoRequested { get; set; }

    /// <summary>Kopiert einen Text in die System-Zwischenablage.</summary>
    public Func<string, Task>? CopyToClipboardRequested { get; set; }

    /// <summary>Liefert die aktuellen Kartenausschnitt-Grenzen (vom Code-Behind gesetzt).</summary>
    public Func<GpxBounds?>? GetMapBounds { get; set; }

    /// <summary>
    /// Each read calls the provider, so IsProEdition is always its exact negation.
    /// </summary>
    public bool IsFreeEdition => _isFreeEditionProvider();
    public bool IsProEdition => !IsFreeEdition;

    // ==================== Such-/Eigene-Logik & Sortierung ====================

    /// <summary>
    /// Such-Eingabefelder verstecken, sobald einmal gesucht wurde (oder zum Zurück-Navigieren).
    /// </summary>
    public bool IsSearchHidden => !IsSearchVisible;

    /// <summary>Section-Header: "Meine hochgeladenen Tracks" (eigene Logik) / "Tracks" (Suche).</summary>
    public string TracksHeader => IsSearchVisible ? L("TdCloud_Tracks") : L("TdCloud_YourUploadedTracks");

    /// <summary>Section-Header: "Meine hochgeladenen Routen" (eigene Logik) / "Routen" (Suche).</summary>
    public string RoutesHeader => IsSearchVisible ? L("TdCloud_Routes") : L("TdCloud_YourUploadedRoutes");

    /// <summary>Sortierkriterium: nach Name, Datum, Länge, Fahrtzeit, Schwierigkeitsgrad,
    /// Kurvigkeit und Bergigkeit.</summary>
    public enum SortCriteria
    {
        /// <summary>
        /// The member names are what PersistState writes and FindSort parses back.
        /// </summary>
        Name,
        Date,
        Distance,
        Duration,
        Difficulty,
        Curviness,
        Mountainousness,
    }

    /// <summary>
    /// After LoadSearchMetaDataAsync the first entry is an empty string that means no hashtag
    /// filter; RunSearch turns it into null.
    /// </summary>
    public ObservableCollection<string> HashTags { get; } = [];
    /// <summary>
    /// The first entry is a placeholder with id 0 and an empty name that means any country.
    /// </summary>
    public ObservableCollection<CountryMetaData> Countries { get; } = [];

    /// <summary>
    /// Distanz-Bereiche – einheitenabhängig (km/Meilen). Wird IMMER als komplette Liste neu
    /// aufgebaut statt einzelne Bereiche zu mutieren; die ItemsSource-Bindung des Distanz-Dropdowns
    /// sieht damit einen konsistenten Listenaustausch.
    /// </summary>
    public IReadOnlyList<TdCloudDistanceOption> DistanceOptions { get; private set; } = BuildDistanceOptions();

    /// <summary>
    /// Only the label is converted by Einheiten; the numeric bounds stay exactly as given and are
    /// sent to the search unchanged, e.g. Bereich(50, 100) keeps 50 and 100 whatever unit is shown.
    /// </summary>
    private static TdCloudDistanceOption Bereich(int von, int bis) => new(
        von, bis, null,
        $"{Einheiten.Zahl(Einheiten.DistanzWert(von), 0)} - {Einheiten.Distanz(bis)}");

    /// <summary>Nachzug einheitenabhängiger Anzeigewerte nach "Einheiten geändert". Die Bereiche
    /// werden als komplette Liste neu aufgebaut; der gewählte Bereich wird am selben Index neu
    /// zugewiesen, damit nicht das alte Objekt gewählt bleibt.</summary>
    public void EinheitGeaendert()
    {
        // Finds the selected option by reference; if nothing matches, for example while
        // SelectedDistance is null, index stays 0 and "any" is selected afterwards.
        int index = 0;
        for (int i = 0; i < DistanceOptions.Count; i++)
        {
            if (ReferenceEquals(DistanceOptions[i], SelectedDistance)) index = i;
        }
        // Builds new option objects whose labels use the current unit, so the old selection object
        // no longer belongs to the list.
        DistanceOptions = BuildDistanceOptions();
        // An empty property name signals that all properties changed, so bindings re-read the new
        // list, the headers and other unit-dependent text.
        OnPropertyChanged(string.Empty);
        // Reselects by position: if the 100-150 range at index 3 was chosen, index 3 of the new
        // list is chosen; Math.Min guards against a shorter list.
        SelectedDistance = DistanceOptions[Math.Min(index, DistanceOptions.Count - 1)];
    }

    /// <summary>
    /// Twelve entries: "any" at index 0 with null bounds and a translation key instead of a label,
    /// ten ranges 50 wide from 0 to 500, and an open top range from 500 to 100000.
    /// </summary>
    private static IReadOnlyList<TdCloudDistanceOption> BuildDistanceOptions() =>
    [
        new(null, null, "TdCloud_DistanceAny", null),
        Bereich(0, 50), Bereich(50, 100), Bereich(100, 150), Bereich(150, 200), Bereich(200, 250),
        Bereich(250, 300), Bereich(300, 350), Bereich(350, 400), Bereich(400, 450), Bereich(450, 500),
        new(500, 100000, null, $">{Einheiten.Distanz(500)}"),
    ];

    // ==================== Schwierigkeitsgrad / Sortierung ====================

    public IReadOnlyList<DifficultyOption> Difficulties { get; } =
    [
        new DifficultyOption(0, "TdCloud_DifficultyAny"),
        new DifficultyOption(1, "TdCloud_DifficultyBeginner"),
        new DifficultyOption(2, "TdCloud_DifficultyEasy"),
        new DifficultyOption(3, "TdCloud_DifficultyMedium"),
        new DifficultyOption(4, "TdCloud_DifficultyAdvanced"),
        new DifficultyOption(5, "TdCloud_DifficultyPro"),
    ];

    /// <summary>Sortierkriterien inkl. Übersetzungsschlüssel.</summary>
    public IReadOnlyList<SortOption> SortOptions { get; } =
    [
        new(SortCriteria.Name, "TdCloud_SortName"),
        new(SortCriteria.Date, "TdCloud_SortDate"),
        new(SortCriteria.Distance, "TdCloud_SortDistance"),
        new(SortCriteria.Duration, "TdCloud_SortDuration"),
        new(SortCriteria.Difficulty, "TdCloud_SortDifficulty"),
        new(SortCriteria.Curviness, "TdCloud_SortCurviness"),
        new(SortCriteria.Mountainousness, "TdCloud_SortMountainousness"),
    ];

    /// <summary>
    /// Used on its own for name, hashtag, user-name and token searches; only the combined search
    /// also reads the filter fields below.
    /// </summary>
    [ObservableProperty] private string _searchText = string.Empty;
    /// <summary>
    /// Null means no filter for this tri-state option; the value is passed to the search parameters
    /// as it stands.
    /// </summary>
    [ObservableProperty] private bool? _isRoundTrip;
    [ObservableProperty] private bool? _isMountainous;
    [ObservableProperty] private DifficultyOption? _selectedDifficulty;
    [ObservableProperty] private string? _selectedHashTag;
    [ObservableProperty] private CountryMetaData? _selectedCountry;
    [ObservableProperty] private TdCloudDistanceOption? _selectedDistance;

    /// <summary>
    /// A null selection is treated as Name by ApplySort and stored as Name by PersistState.
    /// </summary>
    [ObservableProperty] private SortOption? _selectedTrackSort;
    [ObservableProperty] private SortOption? _selectedRouteSort;
    /// <summary>
    /// Both directions default to ascending until RestoreState reads saved values.
    /// </summary>
    [ObservableProperty] private bool _isTrackSortAscending = true;
    [ObservableProperty] private bool _isRouteSortAscending = true;

    /// <summary>Lädt die Such-Metadaten und, wenn nicht im Suchmodus, die eigenen Uploads neu.</summary>
    public async Task InitializeAsync()
    {
        // Must run before the loading below, because IsSearchVisible decides what gets loaded;
        // under _isRestoring the mode change triggers no load, so this method does the only
        // initial load.
        RestoreState();

        // Sortierkriterium nie leer in der Anzeige (Standard ist Name);
        // der Setter persistiert den Standard ebenfalls.
        if (SelectedTrackSort is null) SelectedTrackSort = SortOptions[0];
        // Without settings both sorts are still null here; the assignments apply the sort and call
        // PersistState, which returns early when no settings service exists.
        if (SelectedRouteSort is null) SelectedRouteSort = SortOptions[0];

        // Load search metadata (hashtags, countries) for the search dropdowns.
        await LoadSearchMetaDataAsync();

        // In search mode the lists stay empty until the user runs a search.
        if (!IsSearchVisible)
            await RefreshMineAsync();
    }

    /// <summary>Stellt die persistierten Zustände aus <see cref="ISettingsService"/> wieder her:
    /// letzte Sortierkriterien, Sortierrichtung, Suche aktiv/nicht.</summary>
    private void RestoreState()
    {
        // Without a settings service the defaults from the field initializers stay in place.
        if (_settings is null) return;
        _isRestoring = true;
        // The finally clears _isRestoring even if a settings read throws, so later changes are
        // still persisted.
        try
        {
            // A missing or unknown stored name falls back to the first option, Name.
            SelectedTrackSort = FindSort(_settings.Get<string>(KeySelectedTrackSort)) ?? SortOptions[0];
            SelectedRouteSort = FindSort(_settings.Get<string>(KeySelectedRouteSort)) ?? SortOptions[0];
            IsTrackSortAscending = _settings.Get(KeyTrackSortAscending, true);
            IsRouteSortAscending = _settings.Get(KeyRouteSortAscending, true);
            // Setting this runs OnIsSearchVisibleChanged, which under _isRestoring only updates
            // import availability and returns.
            IsSearchVisible = _settings.Get(KeyIsSearchActive, false);
        }
        finally
        {
            _isRestoring = false;
        }
    }

    private SortOption? FindSort(string? name)
    {
        // Enum.TryParse also accepts numeric strings; a number outside the defined members parses
        // but finds no option, so the result is null as well.
        if (name is null || !Enum.TryParse<SortCriteria>(name, out var criteria)) return null;
        return SortOptions.FirstOrDefault(o => o.Value == criteria);
    }

    private void PersistState()
    {
        // Every call writes all five values and saves, so a change to any one of them stores the
        // full current state.
        if (_settings is null || _isRestoring) return;
        // A null selection is stored as Name, the same default ApplySort uses.
        _settings.Set(KeySelectedTrackSort, (SelectedTrackSort?.Value ?? SortCriteria.Name).ToString());
        _settings.Set(KeySelectedRouteSort, (SelectedRouteSort?.Value ?? SortCriteria.Name).ToString());
        _settings.Set(KeyTrackSortAscending, IsTrackSortAscending);
        _settings.Set(KeyRouteSortAscending, IsRouteSortAscending);
        _settings.Set(KeyIsSearchActive, IsSearchVisible);
        _settings.Save();
    }

    /// <summary>Lädt Hashtag- und Länder-Liste für die Such-Dropdowns nach.</summary>
    private async Task LoadSearchMetaDataAsync()
    {
        // Any failure is only traced; the hashtag and country lists keep their previous contents.
        try
        {
            var meta = await _cloud.GetSearchMetaDataAsync();
            // A null response leaves both lists untouched as well.
            if (meta is null) return;

            // Clears and refills the list so repeated loads do not duplicate entries.
            HashTags.Clear();
            // Vorausgewählter leerer Eintrag, gefolgt von den Hashtags alphabetisch (muss nicht
            // serverseitig sortiert sein).
            HashTags.Add(string.Empty);
            // A null hashtag collection counts as empty, leaving only the empty "no filter" entry.
            foreach (var tag in (meta.HashTags ?? []).OrderBy(t => t))
                HashTags.Add(tag);

            Countries.Clear();
            // Placeholder with an empty name; RunSearch sends no country filter when it is
            // selected.
            Countries.Add(new CountryMetaData(0, string.Empty));
            foreach (var country in (meta.Countries ?? []).OrderBy(c => c.Name))
                Countries.Add(country);
        }
        catch (Exception ex)
        {
            Trace.WriteLine("TdCloudViewModel.LoadSearchMetaData failed: " + ex.Message);
        }
    }

    /// <summary>Versteckt/zeigt die Suchfelder – hiervon hängen Titel, Toolbar und Inhaltsliste ab.</summary>
    [RelayCommand]
    private void ToggleSearch() => IsSearchVisible = !IsSearchVisible;

    /// <summary>
    /// Runs only when the value actually changed. The order is: save state, update import
    /// availability, then, unless restoring, reload the lists for the new mode.
    /// </summary>
    partial void OnIsSearchVisibleChanged(bool value)
    {
        PersistState();
        MeldeDatenbankImport();
        if (_isRestoring) return; // RestoreState lädt nach der Wiederherstellung selbst neu
        // The returned task is not awaited, so the property setter returns before the lists are
        // reloaded.
        if (value) _ = ActivateSearchAsync(); else _ = DeActivateSearchAsync();
    }

    /// <summary>Beim Aktivieren der Suche: Listen leeren und die Such-Metadaten laden. Beim
    /// Deaktivieren: Listen leeren und wieder die eigenen Uploads laden.</summary>
    private async Task ActivateSearchAsync()
    {
        // Own uploads are cleared so that search results start from an empty list.
        Tracks.Clear();
        Routes.Clear();
        await LoadSearchMetaDataAsync();
    }

    /// <summary>
    /// RefreshMineAsync returns at its busy check if another action is running, in which case both
    /// lists stay empty after this method.
    /// </summary>
    private async Task DeActivateSearchAsync()
    {
        Tracks.Clear();
        Routes.Clear();
        await RefreshMineAsync();
    }

    /// <summary>
    /// A new criterion re-sorts the existing items at once; no reload from the server is needed.
    /// </summary>
    partial void OnSelectedTrackSortChanged(SortOption? value) { ApplyTrackSort(); PersistState(); }
    partial void OnSelectedRouteSortChanged(SortOption? value) { ApplyRouteSort(); PersistState(); }

    /// <summary>Setzt alle Suchfelder zurück und leert die Listen.</summary>
    [RelayCommand]
    private void ClearSearch()
    {
        // Resets every filter to its "any" entry; the hashtag and country lists are checked for
        // entries because they are empty until the metadata has loaded.
        SearchText = string.Empty;
        SelectedDifficulty = Difficulties[0];
        SelectedHashTag = HashTags.Count > 0 ? HashTags[0] : null;
        SelectedCountry = Countries.Count > 0 ? Countries[0] : null;
        SelectedDistance = DistanceOptions[0];
        IsRoundTrip = null;
        IsMountainous = null;
        IsMapBounds = false;
        Tracks.Clear();
        Routes.Clear();
        StatusText = string.Empty;
    }

    /// <summary>Refreshes the user's own uploads (search mode off).</summary>
    [RelayCommand]
    private async Task RefreshMine() => await RefreshMineAsync();

    /// <summary>Mirror-Aufruf nach GPX-Aktionen im Repository – beendet zuerst den Suchmodus
    /// und lädt dann die eigenen Uploads neu.</summary>
    public async Task RefreshAllMineAsync()
    {
        // Setting false runs the change handler, which starts DeActivateSearchAsync; that sets
        // IsBusy before its first await, so the RefreshMineAsync awaited next returns at its busy
        // check and the reload runs in the handler's task.
        if (IsSearchVisible) IsSearchVisible = false;
        await RefreshMineAsync();
    }

    private async Task RefreshMineAsync()
    {
        // The free edition only shows a hint; the lists are left as they are.
        if (IsFreeEdition)
        {
            StatusText = L("TdCloud_FreeEditionHint");
            return;
        }

        // Own uploads are never loaded in search mode, and a call while busy is ignored.
        if (IsSearchVisible || IsBusy) return;
        IsBusy = true;
        StatusText = L("TdCloud_LoadingMine");
        try
        {
            // Tracks and routes are fetched one after the other, and both lists are replaced only
            // after both calls succeed, so a failure keeps the previous contents.
            var tracks = await _cloud.GetMyTracksAsync();
            var routes = await _cloud.GetMyRoutesAsync();
            Tracks.Clear();
            // isOwn true marks the entries as the user's own uploads, as opposed to search
            // results.
            foreach (var t in tracks) Tracks.Add(new TdCloudItemViewModel(this, t, isOwn: true));
            Routes.Clear();
            foreach (var r in routes) Routes.Add(new TdCloudItemViewModel(this, r, isOwn: true));
            // The server order is not kept; both lists are re-sorted by the current criteria.
            ApplyTrackSort();
            ApplyRouteSort();
            // Format argument 0 is the number of tracks and argument 1 the number of routes.
            StatusText = string.Format(L("TdCloud_MineLoaded"), Tracks.Count, Routes.Count);
        }
        catch (Exception ex) { StatusText = string.Format(L("TdCloud_Error"), ex.Message); }
        finally { IsBusy = false; }
    }

    /// <summary>
    /// In search mode this command does nothing; otherwise it reloads both lists, not only the
    /// tracks.
    /// </summary>
    [RelayCommand]
    private async Task RefreshTracks()
    {
        if (IsSearchVisible) return;
        await RefreshMineAsync();
    }

    /// <summary>
    /// Same as RefreshTracks: both lists are reloaded, and nothing happens in search mode.
    /// </summary>
    [RelayCommand]
    private async Task RefreshRoutes()
    {
        if (IsSearchVisible) return;
        await RefreshMineAsync();
    }

    /// <summary>Führt die Suche mit den gewählten Suchfeldern aus.</summary>
    [RelayCommand]
    private async Task RunSearch(string searchTypeName)
    {
        // A search started while busy is ignored without a status message.
        if (IsBusy) return;

        // An unknown command parameter falls back to a name search.
        var searchType = ParseSearchType(searchTypeName);
        // A leading '#' in the search text turns it into a hashtag search (legacy behaviour).
        if (searchType != SearchTypesEnum.CombinedSearch && !string.IsNullOrEmpty(SearchText)
            && SearchText.StartsWith('#'))
        {
            // Example: "#alps" with the name search button becomes a hashtag search for "alps";
            // the combined search keeps the text as a name even when it starts with '#'.
            searchType = SearchTypesEnum.HashTag;
        }

        var search = new SearchParameters { SearchType = searchType };
        switch (searchType)
        {
            case SearchTypesEnum.Name:
                search.Name = SearchText;
                break;
            case SearchTypesEnum.HashTag:
                // Removes every '#' in the text, not only the leading one, so "#a#b" becomes "ab".
                search.HashTag = SearchText.Replace("#", "");
                break;
            case SearchTypesEnum.UserName:
                search.UserName = SearchText;
                break;
            case SearchTypesEnum.SharingToken:
                search.SharingToken = SearchText;
                break;
            case SearchTypesEnum.CombinedSearch:
                search.Name = SearchText;
                // The placeholder country with an empty name sends no country filter.
                search.Country = string.IsNullOrEmpty(SelectedCountry?.Name) ? null : SelectedCountry!.Name;
                // Difficulty 0 ("any") or no selection sends null; values 1 to 5 are sent as they
                // are.
                search.Difficulty = SelectedDifficulty?.Value > 0 ? SelectedDifficulty.Value : null;
                // The "any" range has null bounds and sends no distance filter; the top range
                // sends 500 to 100000.
                search.DistanceLowerBound = SelectedDistance?.LowerBound;
                search.DistanceUpperBound = SelectedDistance?.UpperBound;
                search.IsRoundTrip = IsRoundTrip;
                search.IsMountainous = IsMountainous;
                search.HashTag = string.IsNullOrEmpty(SelectedHashTag) ? null : SelectedHashTag;
                // Map bounds are sent only when the option is checked; without the GetMapBounds
                // callback MapBounds stays null.
                if (IsMapBounds)
                    search.MapBounds = GetMapBounds?.Invoke();
                break;
        }

        // Validity is decided by SearchParameters; an invalid search only sets a status and never
        // reaches the server.
        if (!search.IsValid)
        {
            StatusText = L("TdCloud_InvalidSearchParameters");
            return;
        }

        IsBusy = true;
        StatusText = L("TdCloud_Searching");
        try
        {
            // The lists are cleared only after a response arrives, so an exception keeps the
            // previous results.
            var response = await _cloud.RunSearchAsync(search);
            Tracks.Clear();
            Routes.Clear();
            // A null response leaves both lists empty, and the status reports zero hits.
            if (response is not null)
            {
                foreach (var t in response.TrackInfos ?? []) Tracks.Add(new TdCloudItemViewModel(this, t, isOwn: false));
                foreach (var r in response.RouteInfos ?? []) Routes.Add(new TdCloudItemViewModel(this, r, isOwn: false));
            }
            ApplyTrackSort();
            ApplyRouteSort();
            // A server-reported error takes precedence in the status line, while any results it
            // returned are still shown.
            StatusText = response?.HasError == true
                ? string.Format(L("TdCloud_Error"), response.Error)
                : string.Format(L("TdCloud_SearchDone"), Tracks.Count + Routes.Count);
        }
        catch (Exception ex) { StatusText = string.Format(L("TdCloud_Error"), ex.Message); }
        finally { IsBusy = false; }
    }

    /// <summary>
    /// Maps the command parameter string set in the view; any other string becomes a name search.
    /// </summary>
    private static SearchTypesEnum ParseSearchType(string name) => name switch
    {
        "Name" => SearchTypesEnum.Name,
        "HashTag" => SearchTypesEnum.HashTag,
        "UserName" => SearchTypesEnum.UserName,
        "SharingToken" => SearchTypesEnum.SharingToken,
        "CombinedSearch" => SearchTypesEnum.CombinedSearch,
        _ => SearchTypesEnum.Name,
    };

    // ==================== Sortierung ====================

    [RelayCommand]
    private void SortTracks() { IsTrackSortAscending = !IsTrackSortAscending; ApplyTrackSort(); PersistState(); }

    /// <summary>
    /// The direction flag has no change hook here, so the direction commands apply the sort and
    /// save the state themselves after flipping it.
    /// </summary>
    [RelayCommand]
    private void SortRoutes() { IsRouteSortAscending = !IsRouteSortAscending; ApplyRouteSort(); PersistState(); }

    /// <summary>
    /// No selected criterion sorts by name.
    /// </summary>
    private void ApplyTrackSort() =>
        ApplySort(Tracks, SelectedTrackSort?.Value ?? SortCriteria.Name, IsTrackSortAscending);

    private void ApplyRouteSort() =>
        ApplySort(Routes, SelectedRouteSort?.Value ?? SortCriteria.Name, IsRouteSortAscending);

    /// <summary>
    /// Client-seitige Sortierung nach dem gewählten Kriterium; die Einträge werden in der
    /// bestehenden Liste verschoben.
    /// </summary>
    private static void ApplySort(ObservableCollection<TdCloudItemViewModel> list, SortCriteria criteria, bool ascending)
    {
        // Zero or one entry needs no reordering.
        if (list.Count < 2) return;
        // Keys are boxed, and all keys of one criterion share a type so they compare with each
        // other; a missing numeric value counts as 0 and a missing name as empty, so these sort
        // first when ascending.
        Func<TdCloudItemViewModel, object> key = criteria switch
        {
            SortCriteria.Date => i => i.CreatedAt,
            SortCriteria.Distance => i => i.Distance ?? 0,
            SortCriteria.Duration => i => i.Duration ?? 0,
            SortCriteria.Difficulty => i => i.Difficulty ?? 0,
            SortCriteria.Curviness => i => i.Curviness ?? 0,
            SortCriteria.Mountainousness => i => i.Mountainousness ?? 0,
            _ => i => i.Name ?? string.Empty,
        };

        // OrderBy and OrderByDescending are stable, so entries with equal keys keep their current
        // relative order.
        var sorted = (ascending ? list.OrderBy(key) : list.OrderByDescending(key)).ToList();
        // Moves items in place so bound views see moves rather than a reset; example [C,A,B] by
        // name: i=0 moves A from 1 to 0 giving [A,C,B], i=1 moves B from 2 to 1 giving [A,B,C],
        // i=2 leaves C in place.
        for (int i = 0; i < sorted.Count; i++)
        {
            var current = list.IndexOf(sorted[i]);
            if (current != i) list.Move(current, i);
        }
    }

    // ==================== Tracks/Routen importieren ====================

    [RelayCommand]
    private Task ImportTrack(TdCloudItemViewModel item) => DownloadAndLoadAsync(item);

    /// <summary>
    /// Both import commands share one flow; whether the track or route download is used depends on
    /// item.IsTrack, not on the command.
    /// </summary>
    [RelayCommand]
    private Task ImportRoute(TdCloudItemViewModel item) => DownloadAndLoadAsync(item);

    private async Task DownloadAndLoadAsync(TdCloudItemViewModel item)
    {
        // A null item or a call while busy is ignored.
        if (item is null || IsBusy) return;
        IsBusy = true;
        StatusText = string.Format(L("TdCloud_Downloading"), item.Name);
        try
        {
            string? gpx = item.IsTrack
                ? await _cloud.DownloadTrackGpxAsync(item.ItemId)
                : await _cloud.DownloadRouteGpxAsync(item.ItemId);

            // A null or empty download counts as failed, and nothing is passed to the load
            // callback.
            if (string.IsNullOrEmpty(gpx))
            {
                StatusText = L("TdCloud_DownloadFailed");
                return;
            }

            // Without a load callback the downloaded GPX is dropped, yet the success status below
            // is still set.
            if (LoadGpxRequested is not null)
                await LoadGpxRequested(gpx, item.Filename);

            StatusText = string.Format(L("TdCloud_Downloaded"), item.Name);
        }
        catch (Exception ex) { StatusText = string.Format(L("TdCloud_Error"), ex.Message); }
        finally { IsBusy = false; }
    }

    /// <summary>Vorschau eines Eintrags auf der Karte. Ist kein Vorschau-Callback gesetzt,
    /// fällt die Vorschau auf den Import-Flow zurück.</summary>
    [RelayCommand]
    private Task PreviewTrack(TdCloudItemViewModel item) => PreviewAsync(item);

    /// <summary>
    /// Both preview commands share one flow; the item decides whether the track or route download
    /// is used.
    /// </summary>
    [RelayCommand]
    private Task PreviewRoute(TdCloudItemViewModel item) => PreviewAsync(item);

    private async Task PreviewAsync(TdCloudItemViewModel item)
    {
        if (item is null || IsBusy) return;
        // The fallback runs before IsBusy is set here, because DownloadAndLoadAsync does its own
        // busy handling and would return at once otherwise.
        if (PreviewGpxRequested is null)
        {
            await DownloadAndLoadAsync(item);
            return;
        }

        IsBusy = true;
        StatusText = string.Format(L("TdCloud_Previewing"), item.Name);
        try
        {
            var gpx = item.IsTrack
                ? await _cloud.DownloadTrackGpxAsync(item.ItemId)
                : await _cloud.DownloadRouteGpxAsync(item.ItemId);

            if (string.IsNullOrEmpty(gpx))
            {
                StatusText = L("TdCloud_DownloadFailed");
                return;
            }

            // The callback receives the GPX text, the item's file name and whether it is a track.
            await PreviewGpxRequested(gpx, item.Filename, item.IsTrack);
            StatusText = string.Format(L("TdCloud_Previewed"), item.Name);
        }
        catch (Exception ex) { StatusText = string.Format(L("TdCloud_Error"), ex.Message); }
        finally { IsBusy = false; }
    }

    /// <summary>
    /// Imports all tracks/routes in the current list by re-using the per-item download flow.
    /// </summary>
    [RelayCommand]
    private async Task ImportAllTracks()
    {
        // Iterates over a copy and awaits each import, so each item's busy flag is cleared before
        // the next; items reached while another action holds IsBusy are skipped silently.
        foreach (var item in Tracks.ToList()) await DownloadAndLoadAsync(item);
    }

    /// <summary>
    /// Same sequence as ImportAllTracks, over a copy of the route list.
    /// </summary>
    [RelayCommand]
    private async Task ImportAllRoutes()
    {
        foreach (var item in Routes.ToList()) await DownloadAndLoadAsync(item);
    }

    // ==================== Server-Aktionen (Pro) ====================
    // Löschen, Sichtbarkeit und Metadaten bearbeiten.

    [RelayCommand]
    private async Task DeleteTrack(TdCloudItemViewModel item) => await DeleteItemAsync(item);

    /// <summary>
    /// Both delete commands share DeleteItemAsync; the item decides which server call is made.
    /// </summary>
    [RelayCommand]
    private async Task DeleteRoute(TdCloudItemViewModel item) => await DeleteItemAsync(item);

    private async Task DeleteItemAsync(TdCloudItemViewModel item)
    {
        // Deleting is only possible on the own-uploads list: it is refused in the free edition and
        // in search mode.
        if (item is null || IsBusy || IsFreeEdition || IsSearchVisible) return;

        // Without a confirmation callback the entry is deleted without asking; a "no" answer
        // aborts before anything is sent.
        if (ConfirmDeleteRequested is not null && !await ConfirmDeleteRequested(item.Name)) return;

        IsBusy = true;
        StatusText = string.Format(L("TdCloud_Deleting"), item.Name);
        try
        {
            bool ok = item.IsTrack
                ? await _cloud.DeleteTrackAsync(item.ItemId)
                : await _cloud.DeleteRouteAsync(item.ItemId);

            // The entry is removed from its list only after the server confirms; the other list is
            // not touched.
            if (ok)
            {
                (item.IsTrack ? Tracks : Routes).Remove(item);
                StatusText = string.Format(L("TdCloud_Deleted"), item.Name);
            }
            else
            {
                StatusText = L("TdCloud_DeleteFailed");
            }
        }
        catch (Exception ex) { StatusText = string.Format(L("TdCloud_Error"), ex.Message); }
        finally { IsBusy = false; }
    }

    /// <summary>Löscht alle eigenen Tracks bzw. Routen nach Bestätigung; schlägt das Löschen fehl,
    /// wird die Liste neu geladen.</summary>
    [RelayCommand]
    private async Task DeleteAllTracks()
    {
        // Nothing to delete when the list is empty; like single deletes, this is limited to the
        // own uploads in the Pro edition.
        if (IsFreeEdition || IsSearchVisible || Tracks.Count == 0) return;

        // Without the callback all tracks are deleted without asking.
        if (ConfirmDeleteAllRequested is not null
            && !await ConfirmDeleteAllRequested(L("TdCloud_DeleteAllTracksWarning"))) return;

        IsBusy = true;
        StatusText = L("TdCloud_DeletingAll");
        try
        {
            // The local list is cleared only after the server confirms; on failure the status is
            // set and the method returns, with finally still clearing IsBusy.
            if (await _cloud.DeleteAllTracksAsync()) Tracks.Clear();
            else { StatusText = L("TdCloud_DeleteFailed"); await RefreshMineAsync(); return; }
            // Success leaves no message; the empty list shows the result.
            StatusText = string.Empty;
        }
        catch (Exception ex) { StatusText = string.Format(L("TdCloud_Error"), ex.Message); }
        finally { IsBusy = false; }
    }

    [RelayCommand]
    private async Task DeleteAllRoutes()
    {
        // Same guards as DeleteAllTracks, applied to the route list.
        if (IsFreeEdition || IsSearchVisible || Routes.Count == 0) return;

        if (ConfirmDeleteAllRequested is not null
            && !await ConfirmDeleteAllRequested(L("TdCloud_DeleteAllRoutesWarning"))) return;

        IsBusy = true;
        StatusText = L("TdCloud_DeletingAll");
        try
        {
            // The route list is cleared only after the server confirms deletion of all routes.
            if (await _cloud.DeleteAllRoutesAsync()) Routes.Clear();
            else { StatusText = L("TdCloud_DeleteFailed"); await RefreshMineAsync(); return; }
            StatusText = string.Empty;
        }
        catch (Exception ex) { StatusText = string.Format(L("TdCloud_Error"), ex.Message); }
        finally { IsBusy = false; }
    }

    /// <summary>
    /// Each of the four privacy commands passes a fixed target value; the item decides whether the
    /// track or route call is used.
    /// </summary>
    [RelayCommand]
    private Task SetTrackPrivate(TdCloudItemViewModel item) => SetPrivacyAsync(item, true);

    [RelayCommand]
    private Task SetTrackPublic(TdCloudItemViewModel item) => SetPrivacyAsync(item, false);

    [RelayCommand]
    private Task SetRoutePrivate(TdCloudItemViewModel item) => SetPrivacyAsync(item, true);

    [RelayCommand]
    private Task SetRoutePublic(TdCloudItemViewModel item) => SetPrivacyAsync(item, false);

    /// <summary>
    /// Toggles to the opposite of the current flag; a null item yields true here, but
    /// SetPrivacyAsync then returns at its null check.
    /// </summary>
    [RelayCommand]
    private Task TogglePrivacy(TdCloudItemViewModel item) => SetPrivacyAsync(item, !(item?.IsPrivate ?? false));

    private async Task SetPrivacyAsync(TdCloudItemViewModel item, bool isPrivate)
    {
        // Visibility can only be changed for own uploads, in the Pro edition and outside search
        // mode.
        if (item is null || IsBusy || IsFreeEdition || IsSearchVisible) return;

        IsBusy = true;
        try
        {
            bool ok = item.IsTrack
                ? await _cloud.SetTrackPrivacyAsync(item.ItemId, isPrivate)
                : await _cloud.SetRoutePrivacyAsync(item.ItemId, isPrivate);

            if (ok)
            {
                // The local flag changes only after the server confirms, so the displayed state
                // follows the server.
                item.IsPrivate = isPrivate;
                StatusText = string.Format(L(isPrivate ? "TdCloud_NowPrivate" : "TdCloud_NowPublic"), item.Name);
            }
            else
            {
                StatusText = L("TdCloud_PrivacyFailed");
            }
        }
        catch (Exception ex) { StatusText = string.Format(L("TdCloud_Error"), ex.Message); }
        finally { IsBusy = false; }
    }

    /// <summary>Setzt die Sichtbarkeit aller eigenen Tracks/Routen ohne Bestätigung;
    /// öffentlich = isPrivate false.</summary>
    [RelayCommand]
    private Task SetAllTracksPublic() => SetAllPrivacyAsync(true, false);

    /// <summary>
    /// The four bulk commands pass (isTracks, isPrivate); public means isPrivate false.
    /// </summary>
    [RelayCommand]
    private Task SetAllTracksPrivate() => SetAllPrivacyAsync(true, true);

    [RelayCommand]
    private Task SetAllRoutesPublic() => SetAllPrivacyAsync(false, false);

    [RelayCommand]
    private Task SetAllRoutesPrivate() => SetAllPrivacyAsync(false, true);

    private async Task SetAllPrivacyAsync(bool isTracks, bool isPrivate)
    {
        // Same guards as the single-item variant, plus the busy check.
        if (IsFreeEdition || IsSearchVisible || IsBusy) return;

        IsBusy = true;
        StatusText = L("TdCloud_Updating");
        try
        {
            bool ok = isTracks
                ? await _cloud.SetAllTracksPrivacyAsync(isPrivate)
                : await _cloud.SetAllRoutesPrivacyAsync(isPrivate);
            // On success every entry of the current list gets the new flag locally; the list is
            // not reloaded from the server.
            if (ok)
                foreach (var item in isTracks ? Tracks : Routes) item.IsPrivate = isPrivate;
            // Success clears the status line; failure shows the privacy error.
            StatusText = ok ? string.Empty : L("TdCloud_PrivacyFailed");
        }
        catch (Exception ex) { StatusText = string.Format(L("TdCloud_Error"), ex.Message); }
        finally { IsBusy = false; }
    }

    /// <summary>
    /// Both edit commands share EditItemAsync; the item decides which server call is made.
    /// </summary>
    [RelayCommand]
    private Task EditTrack(TdCloudItemViewModel item) => EditItemAsync(item);

    [RelayCommand]
    private Task EditRoute(TdCloudItemViewModel item) => EditItemAsync(item);

    private async Task EditItemAsync(TdCloudItemViewModel item)
    {
        // Editing needs the metadata dialog; without that callback, in the free edition or in
        // search mode nothing happens.
        if (item is null || IsFreeEdition || IsSearchVisible || EditMetadataRequested is null) return;

        // The dialog receives the current name, description, hashtags and kind, and returns the
        // edited values or null when cancelled.
        var result = await EditMetadataRequested(new EditItemData(item.Name, item.Description, item.HashTags, item.IsTrack));
        if (result is null) return; // cancelled
        // When name, description and hashtags all compare equal with ==, no request is sent.
        if (result.Name == item.Name && result.Description == item.Description && result.HashTags == item.HashTags) return;

        IsBusy = true;
        try
        {
            bool ok = item.IsTrack
                ? await _cloud.UpdateTrackMetadataAsync(item.ItemId, result.Name, result.Description, result.HashTags)
                : await _cloud.UpdateRouteMetadataAsync(item.ItemId, result.Name, result.Description, result.HashTags);

            // The entry's properties are updated only after the server accepts the change.
            if (ok)
            {
                item.Name = result.Name;
                item.Description = result.Description;
                item.HashTags = result.HashTags;
                StatusText = string.Format(L("TdCloud_Updated"), result.Name);
            }
            else
            {
                StatusText = L("TdCloud_UpdateFailed");
            }
        }
        catch (Exception ex) { StatusText = string.Format(L("TdCloud_Error"), ex.Message); }
        finally { IsBusy = false; }
    }

    /// <summary>"Sharing-Token kopieren": kopiert den Token in die Zwischenablage und zeigt ihn in
    /// einem Infodialog. "Sharing-Url kopieren" baut den Download-Link des Sharing-Dienstes.</summary>
    [RelayCommand]
    private async Task CopySharingToken(TdCloudItemViewModel item)
    {
        // Entries without a sharing token do nothing.
        if (item is null || string.IsNullOrEmpty(item.SharingToken)) return;
        // Both callbacks are optional; when both are set, the text is copied first and then shown
        // in the dialog.
        if (CopyToClipboardRequested is not null) await CopyToClipboardRequested(item.SharingToken);
        if (ShowInfoRequested is not null)
            await ShowInfoRequested(L("TdCloud_TokenCopied"), item.SharingToken);
    }

    [RelayCommand]
    private async Task CopySharingUrl(TdCloudItemViewModel item)
    {
        if (item is null || string.IsNullOrEmpty(item.SharingToken)) return;
        // The link is made from a fixed base with any trailing slash removed, plus the download
        // path and the token as query value.
        var url = "https://cloud-sharing.example/".TrimEnd('/') + "/api/Sharing/Download?Token=" + item.SharingToken;
        if (CopyToClipboardRequested is not null) await CopyToClipboardRequested(url);
        if (ShowInfoRequested is not null)
            await ShowInfoRequested(L(item.IsTrack ? "TdCloud_TrackLinkCopied" : "TdCloud_RouteLinkCopied"), url);
    }

    /// <summary>"Track-/Routenbeschreibung anzeigen" beim Beschreibungs-Knopf.</summary>
    [RelayCommand]
    private async Task DisplayDescription(TdCloudItemViewModel item)
    {
        // No dialog is shown for an entry without a description or when the info callback is
        // unset.
        if (item is null || string.IsNullOrEmpty(item.Description) || ShowInfoRequested is null) return;
        await ShowInfoRequested(item.Name, item.Description);
    }

    /// <summary>Öffnet die Nutzungsbedingungen.</summary>
    [RelayCommand]
    private void ShowTermsOfUse()
    {
        // Der eigene Browser des Betriebssystems öffnet sich mit der Adresse.
        OpenUrl("https://www.routen-portal.example/nutzungsbedingungen");
    }

    /// <summary>Öffnet die Online-Hilfe der Cloud-Verwaltung.</summary>
    [RelayCommand]
    private void ShowOnlineHelp()
    {
        DorsaTia.App.Helpers.Hilfe.Oeffne("https://www.routen-portal.example/online-management");
    }

    /// <summary>
    /// Opens the address through the operating system's default handler.
    /// </summary>
    private static void OpenUrl(string url)
    {
        try
        {
            // UseShellExecute must be true, because without it Process.Start would try to run the
            // address as an executable instead of handing it to the shell.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            // A failure to open the browser is only traced; the command itself does not fail.
            Trace.WriteLine("TdCloudViewModel.OpenUrl failed: " + ex.Message);
        }
    }

    /// <summary>Liest einen Übersetzungsschlüssel aus dem gemeinsamen Katalog.</summary>
    private static string L(string key) => Loc.Instance[key];

    // ==================== Import in die Bibliothek ====================

    private Func<string, string, bool, Task<(int added, int skipped)>>? _importGpxIntoDatabaseRequested;

    /// <summary>Vom Code-Behind gesetzt: importiert GPX-Daten in die Bibliothek und liefert
    /// (importierte Einträge, übersprungene Duplikate).</summary>
    public Func<string, string, bool, Task<(int added, int skipped)>>? ImportGpxIntoDatabaseRequested
    {
        // Backing field for the library import callback; the setter below also refreshes the
        // commands that depend on it.
        get => _importGpxIntoDatabaseRequested;
        set
        {
            _importGpxIntoDatabaseRequested = value;
            // Both import commands use KannInDatenbankImportieren as their CanExecute, which
            // depends on this callback, so they are told to re-evaluate it whenever it is set.
            ImportAllTracksIntoDatabaseCommand.NotifyCanExecuteChanged();
            ImportAllRoutesIntoDatabaseCommand.NotifyCanExecuteChanged();
        }
    }

    /// <summary>
    /// Bilanz des letzten Datenbank-Imports (hinzugefügt, übersprungen, fehlgeschlagen).
    /// </summary>
    internal (int added, int skipped, int failed) LetzteDatenbankBilanz { get; private set; }

    /// <summary>
    /// Import in die Bibliothek ist nur im Suchmodus und mit gesetztem Import-Callback möglich.
    /// </summary>
    public bool KannInDatenbankImportieren =>
        IsSearchVisible && ImportGpxIntoDatabaseRequested is not null;

    /// <summary>
    /// "Alle Tracks in Datenbank importieren": lädt jeden Treffer herunter und übergibt ihn dem
    /// Import-Callback; mit Fortschrittsanzeige und Abbruchmöglichkeit.
    /// </summary>
    [RelayCommand(CanExecute = nameof(KannInDatenbankImportieren))]
    private Task ImportAllTracksIntoDatabase() => ImportAllIntoDatabaseAsync(isTracks: true);

    /// <summary>
    /// Same CanExecute rule as the track variant: search mode and a set import callback.
    /// </summary>
    [RelayCommand(CanExecute = nameof(KannInDatenbankImportieren))]
    private Task ImportAllRoutesIntoDatabase() => ImportAllIntoDatabaseAsync(isTracks: false);

    private async Task ImportAllIntoDatabaseAsync(bool isTracks)
    {
        // The callback is read once, so changing it during the run does not affect items already
        // queued.
        var hook = ImportGpxIntoDatabaseRequested;
        if (hook is null || IsBusy) return;
        // Snapshot – auch bei einem späteren Neu-Suchen arbeitet der Lauf
        // mit den Treffern, die bei seinem Start da waren.
        var items = (isTracks ? Tracks : Routes).ToList();
        // An empty result list starts no progress display.
        if (items.Count == 0) return;

        // added and skipped are summed from the callback results; failed counts empty downloads
        // and exceptions per item.
        int added = 0, skipped = 0, failed = 0;
        IsBusy = true;
        // Open returns a marker that Increment and Close use; Close runs in finally only if Open
        // returned one.
        ProgressInfoManager progress = ProgressInfoManager.Current;
        string? marke = null;
        try
        {
            marke = progress.Open(
                L(isTracks ? "Lk_Cloud_ProgressImportingTracks" : "Lk_Cloud_ProgressImportingRoutes"),
                0, items.Count, 0);

            foreach (var item in items)
            {
                // The step is counted before the cancellation check, so the progress count
                // includes the item at which the run stops.
                progress.Increment(marke);
                // Cancelling keeps the counts gathered so far; they are still stored and reported
                // below.
                if (progress.IsCancellationRequested) break; // Abbruch durch den Benutzer

                try
                {
                    string? gpx = item.IsTrack
                        ? await _cloud.DownloadTrackGpxAsync(item.ItemId)
                        : await _cloud.DownloadRouteGpxAsync(item.ItemId);
                    // An empty download counts as failed, and the loop moves on to the next item.
                    if (string.IsNullOrEmpty(gpx)) { failed++; continue; }

                    // The callback returns how many entries were added and how many were skipped
                    // as duplicates for this GPX.
                    var (a, s) = await hook(gpx, item.Filename, item.IsTrack);
                    added += a;
                    skipped += s;
                }
                catch (Exception ex)
                {
                    // An error in one item is logged and counted, and the loop continues with the
                    // next item.
                    failed++;
                    DebugLog.Write($"TdCloudViewModel.ImportAllIntoDatabase: „{item.Name}“ ({item.ItemId}) fehlgeschlagen: {ex}");
                }
            }

            // Stored only when the loop ends normally or by cancelling; if the outer catch runs,
            // the previous result stays.
            LetzteDatenbankBilanz = (added, skipped, failed);
            // Example: 5 added, 2 skipped, 1 failed gives the done message followed by a dash and
            // the failure part; with 0 failures the suffix is left out.
            StatusText = string.Format(L("Lk_Cloud_ImportIntoDatabaseDone"), added, skipped)
                + (failed > 0 ? " — " + string.Format(L("Lk_Cloud_ImportIntoDatabaseFailed"), failed) : string.Empty);
        }
        catch (Exception ex)
        {
            // Reached when opening the progress display or building the status fails; the error
            // goes to the status line and, if a callback is set, to an info dialog.
            DebugLog.Write($"TdCloudViewModel.ImportAllIntoDatabase failed: {ex}");
            // Fehlschlag als Status und als Infodialog melden.
            string meldung = L(isTracks ? "Lk_Cloud_ImportTrackFailed" : "Lk_Cloud_ImportRouteFailed")
                + ": " + ex.Message;
            StatusText = meldung;
            if (ShowInfoRequested is not null)
                await ShowInfoRequested(L("TdCloud_Title"), meldung);
        }
        finally
        {
            // The progress display is closed even after an error or a cancellation, and IsBusy is
            // cleared last.
            if (marke is not null) progress.Close(marke);
            IsBusy = false;
        }
    }

    /// <summary>
    /// Meldet die geänderte Verfügbarkeit des Bibliothek-Imports an Bindung und Befehle.
    /// </summary>
    private void MeldeDatenbankImport()
    {
        // Called from the search-mode change handler, because import availability depends on
        // IsSearchVisible; it notifies the binding and both commands.
        OnPropertyChanged(nameof(KannInDatenbankImportieren));
        ImportAllTracksIntoDatabaseCommand.NotifyCanExecuteChanged();
        ImportAllRoutesIntoDatabaseCommand.NotifyCanExecuteChanged();
    }
}
