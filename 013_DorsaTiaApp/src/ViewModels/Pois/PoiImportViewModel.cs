/*
 * Dialog state for importing points of interest from GPX, KAK, CSV, GeoJSON, KML/KMZ and GPI files
 * into the open database. Files are collected into ImportFiles, and the current one is parsed into
 * a preview of at most PreviewLimit items. Preview items can optionally be enriched by reverse
 * geocoding, elevation, road name and a Street View image before they are shown or saved. Single
 * items are imported with ImportPoi, and all files are imported with StartImportAsync. Each option
 * change is written to the settings store at once. The _keineAutoVorschau flag stops
 * property-change handlers from re-running the preview while files are switched in bulk.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Pois;
using DorsaTia.App.ViewModels.Database;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Services;
using DorsaTia.Data;
using DorsaTia.Data.Entities;

namespace DorsaTia.App.ViewModels.Pois;

public partial class PoiImportViewModel : ViewModelBase
{
    /// <summary>
    /// Settings store taken from the main window; each option handler below calls Set and then
    /// Save, so changes survive without an explicit save step.
    /// </summary>
    private readonly ISettingsService _settings;
    /// <summary>
    /// True only while RebuildColumnSlots runs, so slot format callbacks raised during the rebuild
    /// are not written back to the parser or the settings.
    /// </summary>
    private bool _loadingSlots;
    /// <summary>
    /// Set around bulk changes to CurrentImportFile or the file list (AddFilesAsync,
    /// StartImportAsync) so the change handlers do not start UpdatePreviewAsync for each step.
    /// </summary>
    private bool _keineAutoVorschau;

    /// <summary>
    /// Setting this runs OnCurrentImportFileChanged, which marks the file as current and refreshes
    /// the preview unless suppressed.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasCurrentFile))]
    private PoiImportFileViewModel? _currentImportFile;

    /// <summary>
    /// Backing field is assigned directly in the constructor so the saved delimiter is restored
    /// without running the save handler.
    /// </summary>
    [ObservableProperty]
    private KeyValuePair<char, string> _selectedDelimiter;

    // Ziel-POI-Typ und -Kategorie (Vorauswahl / Standardwert). 'Name' leer
    // bedeutet: nichts vorausgewählt, aus den Importdaten übernehmen.
    [ObservableProperty]
    private PoiLookupItem? _selectedType;

    /// <summary>
    /// Same convention as the type: an entry with an empty Name means "take the category from the
    /// import data".
    /// </summary>
    [ObservableProperty]
    private PoiLookupItem? _selectedCategory;

    /// <summary>
    /// The four validate/find flags decide whether ValidateAsync calls any services and whether
    /// preview and import show per-item progress.
    /// </summary>
    [ObservableProperty]
    private bool _isValidateAddressEnabled;

    [ObservableProperty]
    private bool _isValidateElevationEnabled;

    [ObservableProperty]
    private bool _isValidateRoadEnabled;

    [ObservableProperty]
    private bool _isFindStreetSideImagesEnabled;

    /// <summary>
    /// Unlike the other hashtag flags, these two are passed to the GPX parser only, through
    /// ParseFile.
    /// </summary>
    [ObservableProperty]
    private bool _isCopyPoiTypesToHashtagsEnabled;

    [ObservableProperty]
    private bool _isCopyPoiCategoriesToHashtagsEnabled;

    [ObservableProperty]
    private bool _isCopyFilenamesToHashtagsEnabled;

    /// <summary>
    /// Passed to PoiImportService through BuildOptions; a skipped duplicate makes Import return
    /// null.
    /// </summary>
    [ObservableProperty]
    private bool _isSkipDuplicatePoisEnabled;

    [ObservableProperty]
    private bool _isAddPoisToMapEnabled;

    /// <summary>
    /// IsViewEnabled is its negation, so the view is disabled for the whole preview or import run.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsViewEnabled))]
    private bool _isBusy;

    /// <summary>
    /// Running total across single imports and batch imports in this dialog.
    /// </summary>
    [ObservableProperty]
    private int _importedCount;

    public MainWindowViewModel Main { get; }
    /// <summary>
    /// One parser instance holds the delimiter and the twelve column formats shared by the preview,
    /// the CSV settings UI and ParseFile.
    /// </summary>
    private readonly CsvPoiParser _csv = new();

    public ObservableCollection<PoiImportFileViewModel> ImportFiles { get; } = new();

    /// <summary>
    /// KMZ has no entry of its own; ".kmz" files reach the KMZ type only through GuessFileType and
    /// are parsed with the KML parser.
    /// </summary>
    public List<KeyValuePair<PoiImportFileType, string>> FileTypeList { get; } =
    [
        new(PoiImportFileType.GPX, "GPX"),
        new(PoiImportFileType.CSV, Loc.Instance["Poi_Format_GarminCsv"]),
        new(PoiImportFileType.GeoJSON, Loc.Instance["Poi_Format_GeoJson"]),
        new(PoiImportFileType.KML, "KML / KMZ"),
        new(PoiImportFileType.KAK, "KAK (ALLANEX)"),
        new(PoiImportFileType.GPI, Loc.Instance["Poi_Format_Gpi"]),
    ];

    /// <summary>
    /// Changing the format refreshes the dependent view properties and, through OnFileTypeChanged,
    /// the preview of the current file.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsCsvImportEnabled), nameof(IsGpxLike),
                              nameof(OpenFilesToolTip), nameof(IsAddFilesButtonVisible))]
    private PoiImportFileType _fileType = PoiImportFileType.GPX;

    /// <summary>
    /// Keys are the delimiter characters stored in settings; the tab entry gets no visible
    /// character appended to its label.
    /// </summary>
    public List<KeyValuePair<char, string>> DelimiterList { get; } =
    [
        new(';', Loc.Instance["Poi_CsvDelimiterSemicolon"] + " ; "),
        new(',', Loc.Instance["Poi_CsvDelimiterComma"] + " , "),
        new('|', Loc.Instance["Poi_CsvDelimiterPipe"] + " | "),
        new('\t', Loc.Instance["Poi_CsvDelimiterTab"]),
    ];

    // Auswahlliste der in CsvPoiParser definierten Spaltenformate.
    public List<KeyValuePair<PoiColumnFormat, string>> ColumnFormatList { get; } =
        Enum.GetValues<PoiColumnFormat>()
            .Select(f => new KeyValuePair<PoiColumnFormat, string>(
                f, f == PoiColumnFormat.None ? string.Empty
                                             : Loc.Instance["Poi_Col_" + f]))
            .ToList();

    /// <summary>
    /// Twelve slots, one per CSV column, each bound to _csv.ColumnFormats at the same index.
    /// </summary>
    public ObservableCollection<CsvColumnSlotViewModel> ColumnSlots { get; } = new();

    // Rohdatensätze der CSV-Vorschau.
    public ObservableCollection<CsvRecordRowViewModel> CsvRecords { get; } = new();

    /// <summary>
    /// After each refresh, index 0 holds the empty entry, so Types[0] and Categories[0] are valid
    /// fallbacks.
    /// </summary>
    public ObservableCollection<PoiLookupItem> Types { get; } = new();
    public ObservableCollection<PoiLookupItem> Categories { get; } = new();

    // Zusätzliche Hashtags für jeden importierten POI.
    [ObservableProperty]
    private string _customHashtags = string.Empty;

    /// <summary>
    /// Any change raises CanExecuteChanged on StartImportCommand, whose CanExecute requires at
    /// least one preview item.
    /// </summary>
    public ObservableCollection<PoiImportItem> PoiPreview { get; } = new();

    [ObservableProperty]
    private string _statusText = string.Empty;

    /// <summary>
    /// Caps both the number of rows shown and the number of items enriched during a preview.
    /// </summary>
    public const int PreviewLimit = 10;
    /// <summary>
    /// Restores saved options and CSV layout, loads types and categories, applies the preselection,
    /// then adds the given files; if fileType is supplied, the format is not guessed from the file
    /// names.
    /// </summary>
    public PoiImportViewModel(MainWindowViewModel main,
                              IEnumerable<string>? files = null,
                              PoiImportFileType? fileType = null,
                              string? standardPoiTyp = null)
    {
        // Options are written to the generated backing fields rather than the properties, so their
        // change handlers do not re-save the values being loaded.
        Main = main;
        _settings = main.PoiSettings;

        // gespeicherte Optionen direkt in die Felder, ohne erneutes Speichern
        _isCopyPoiTypesToHashtagsEnabled =
            _settings.Get<bool>("IsCopyPOITypesToHashtagsEnabled", false);
        _isCopyPoiCategoriesToHashtagsEnabled =
            _settings.Get<bool>("IsCopyPOICategoriesToHashtagsEnabled", false);
        _isCopyFilenamesToHashtagsEnabled =
            _settings.Get<bool>("IsCopyFilenamesToHashtagsEnabled", false);
        _isSkipDuplicatePoisEnabled =
            _settings.Get<bool>("IsSkipDuplicatePOIsEnabled", true);
        _isAddPoisToMapEnabled = _settings.Get<bool>("IsAddPOIsToMapEnabled", false);

        // gespeichertes Trennzeichen
        var savedDelimiter = _settings.Get<string>("PoiCsvFormatDelimiter", ",");
        // Only the first character of the saved string is used; an empty or missing value falls
        // back to a comma.
        _csv.Delimiter = !string.IsNullOrEmpty(savedDelimiter)
            ? savedDelimiter[0] : ',';
        // If no list entry matches, FirstOrDefault yields a default pair whose Value is null,
        // which selects the comma entry DelimiterList[1] as the visible choice.
        _selectedDelimiter = DelimiterList.FirstOrDefault(d => d.Key == _csv.Delimiter);
        if (_selectedDelimiter.Value == null)
            _selectedDelimiter = DelimiterList[1]; // Komma als Vorgabe

        // gespeicherte Spaltenformate
        for (var i = 0; i < 12; i++)
        {
            // Vorgabe: Spalte n erhält das n-te Format, sofern es definiert ist
            var fallback = Enum.IsDefined(typeof(PoiColumnFormat), i + 1)
                ? i + 1
                : 0;
            // Keys are 1-based and two digits, so column 0 reads "PoiCsvColumnFormat01"; without a
            // saved value, column i defaults to format i+1 when that enum value exists, otherwise
            // to 0.
            _csv.ColumnFormats[i] = (PoiColumnFormat)_settings.Get<int>(
                "PoiCsvColumnFormat" + (i + 1).ToString("00"), fallback);
        }

        // Slots are built after the formats are loaded so each slot starts with its stored format.
        RebuildColumnSlots();
        // The saved names are read before RefreshTypes and RefreshCategories, because those set
        // the selection to the empty entry, and the change handlers would overwrite the saved
        // names with an empty string.
        var lastType = _settings.Get<string>("POIImportLastType");
        var lastCategory = _settings.Get<string>("POIImportLastCategory");
        RefreshTypes();
        RefreshCategories();

        // im Dialog zuletzt eingestellten Typ/Kategorie wieder anbieten
        if (!string.IsNullOrEmpty(lastType))
            SelectedType = Types.FirstOrDefault(t => t.Name == lastType) ?? Types[0];
        // An unknown saved name falls back to the empty entry, that is, "take from import data".
        if (!string.IsNullOrEmpty(lastCategory))
            SelectedCategory = Categories.FirstOrDefault(c => c.Name == lastCategory) ?? Categories[0];

        // A type given by the caller overrides the saved one, but only if a type of that name
        // exists.
        if (!string.IsNullOrEmpty(standardPoiTyp))
            SelectedType = Types.FirstOrDefault(t => t.Name == standardPoiTyp) ?? SelectedType;

        // Keeps the import button's enabled state in step with the preview; the preview is cleared
        // and refilled on every refresh.
        PoiPreview.CollectionChanged += (_, _) => StartImportCommand.NotifyCanExecuteChanged();

        // Materialized once because the sequence is inspected here and enumerated again in
        // AddFiles.
        var filesList = files?.ToList();

        // mit 'fileType' wird das Format nicht aus dem Dateinamen geraten
        if (fileType is { } ft)
        {
            // Set before AddFiles, so the first CurrentImportFile assignment previews with the
            // right format.
            FileType = ft;
        }
        else if (filesList is { Count: > 0 })
        {
            // Guessed from the first path even if AddFiles later skips that path as missing.
            FileType = GuessFileType(filesList[0]);
        }

        // formatRaten is false when the caller fixed the format, so AddFiles keeps it.
        if (filesList != null)
            AddFiles(filesList, formatRaten: fileType is null);
    }

    /// <summary>
    /// Updates the IsCurrent flag on every file so only the selected one is highlighted; a null
    /// selection clears the flags without starting a preview.
    /// </summary>
    partial void OnCurrentImportFileChanged(PoiImportFileViewModel? value)
    {
        foreach (var f in ImportFiles)
            f.IsCurrent = f == value;
        // The preview task is started without being awaited; its own try/catch reports failures in
        // StatusText.
        if (!_keineAutoVorschau && value != null)
            _ = UpdatePreviewAsync();
    }

    partial void OnFileTypeChanged(PoiImportFileType value)
    {
        // Reparses the current file with the new parser; with no current file there is nothing to
        // preview.
        if (!_keineAutoVorschau && CurrentImportFile != null)
            _ = UpdatePreviewAsync();
    }

    /// <summary>
    /// Keeps the parser, the stored setting and the preview in step; the preview is refreshed only
    /// in CSV mode, where the delimiter matters.
    /// </summary>
    partial void OnSelectedDelimiterChanged(KeyValuePair<char, string> value)
    {
        _csv.Delimiter = value.Key;
        _settings.Set("PoiCsvFormatDelimiter", value.Key.ToString());
        _settings.Save();
        if (IsCsvImportEnabled && CurrentImportFile != null && !_keineAutoVorschau)
            _ = UpdatePreviewAsync();
    }

    /// <summary>
    /// Also runs when RefreshTypes reassigns the selection, so the stored name always follows the
    /// latest selection; the empty entry stores an empty string.
    /// </summary>
    partial void OnSelectedTypeChanged(PoiLookupItem? value)
    {
        _settings.Set("POIImportLastType", value?.Name ?? string.Empty);
        _settings.Save();
    }

    partial void OnSelectedCategoryChanged(PoiLookupItem? value)
    {
        _settings.Set("POIImportLastCategory", value?.Name ?? string.Empty);
        _settings.Save();
    }

    /// <summary>
    /// Each hashtag, duplicate and map option is persisted immediately under its own key; the
    /// constructor reads the same keys with their defaults.
    /// </summary>
    partial void OnIsCopyPoiTypesToHashtagsEnabledChanged(bool value)
    {
        _settings.Set("IsCopyPOITypesToHashtagsEnabled", value);
        _settings.Save();
    }

    partial void OnIsCopyPoiCategoriesToHashtagsEnabledChanged(bool value)
    {
        _settings.Set("IsCopyPOICategoriesToHashtagsEnabled", value);
        _settings.Save();
    }

    partial void OnIsCopyFilenamesToHashtagsEnabledChanged(bool value)
    {
        _settings.Set("IsCopyFilenamesToHashtagsEnabled", value);
        _settings.Save();
    }

    partial void OnIsSkipDuplicatePoisEnabledChanged(bool value)
    {
        _settings.Set("IsSkipDuplicatePOIsEnabled", value);
        _settings.Save();
    }

    partial void OnIsAddPoisToMapEnabledChanged(bool value)
    {
        _settings.Set("IsAddPOIsToMapEnabled", value);
        _settings.Save();
    }

    // ------------------------------------------------------------------
    // Dateien
    // ------------------------------------------------------------------

    public bool HasCurrentFile => CurrentImportFile != null;

    /// <summary>
    /// Computed from the collection, so AddFiles and RemoveFile raise its change notification by
    /// hand.
    /// </summary>
    public bool HasFiles => ImportFiles.Count > 0;

    // 'formatRaten': Format aus dem Dateinamen der ersten Datei ableiten
    public void AddFiles(IEnumerable<string> paths, bool formatRaten = true)
    {
        // Blank paths, paths that do not exist and paths already listed (compared
        // case-insensitively) are skipped silently.
        foreach (var p in paths)
        {
            if (string.IsNullOrWhiteSpace(p) || !File.Exists(p))
                continue;
            if (ImportFiles.Any(f => string.Equals(f.Pathname, p,
                                                   StringComparison.OrdinalIgnoreCase)))
                continue;
            ImportFiles.Add(new PoiImportFileViewModel(p));
        }

        // An existing selection is kept when files are appended; only the first addition selects a
        // file.
        if (CurrentImportFile == null && ImportFiles.Count > 0)
        {
            // FileType is set before CurrentImportFile, so the single preview triggered by the
            // selection already uses the guessed format.
            if (formatRaten)
                FileType = GuessFileType(ImportFiles[0].Pathname);
            CurrentImportFile = ImportFiles[0];
        }

        OnPropertyChanged(nameof(HasFiles));
        StartImportCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// If the removed file was current, the preview is cleared and the first remaining file (or
    /// none) becomes current, which refreshes the preview for it.
    /// </summary>
    [RelayCommand]
    private void RemoveFile(PoiImportFileViewModel? file)
    {
        if (file == null) return;
        ImportFiles.Remove(file);
        if (CurrentImportFile == file)
        {
            // die (ungültig gewordene) Vorschau räumen
            PoiPreview.Clear();
            CurrentImportFile = ImportFiles.FirstOrDefault();
        }
        OnPropertyChanged(nameof(HasFiles));
        StartImportCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Opens the raw file in an external text viewer; a platform service from the container is
    /// preferred, with the desktop implementation as a fallback.
    /// </summary>
    [RelayCommand]
    private void PreviewFile(PoiImportFileViewModel? file)
    {
        if (file == null || !File.Exists(file.Pathname))
            return;
        try
        {
            (App.Services?.GetService<IPlatformService>()
                ?? new Platform.DesktopPlatformService())
                .OpenTextFile(file.Pathname);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"PoiImportViewModel.PreviewFile failed: {ex}");
            // Errors only reach the status line; the dialog stays usable.
            StatusText = string.Format(Loc.Instance["Poi_ImportFailed"], ex.Message);
        }
    }

    /// <summary>
    /// File picker supplied by the view; it receives the current format and returns the chosen
    /// paths, with an empty list meaning "cancelled".
    /// </summary>
    public Func<PoiImportFileType, Task<IReadOnlyList<string>>>? PickFilesAsync { get; set; }

    [RelayCommand]
    private async Task AddFilesAsync()
    {
        if (PickFilesAsync == null) return;
        var paths = await PickFilesAsync(FileType);
        if (paths.Count == 0) return;
        // Suppression keeps the clearing steps from triggering a preview; AddFiles then selects
        // the first new file and previews it once.
        _keineAutoVorschau = true;
        ImportFiles.Clear();
        PoiPreview.Clear();
        CurrentImportFile = null;
        _keineAutoVorschau = false;
        AddFiles(paths, formatRaten: true);
    }

    /// <summary>
    /// True only for the KAK format.
    /// </summary>
    public bool IsAddFilesButtonVisible => FileType == PoiImportFileType.KAK;

    public string OpenFilesToolTip => FileType switch
    {
        PoiImportFileType.CSV => Loc.Instance["Poi_Tooltip_OpenPOIsInGarminCSVFormat"],
        PoiImportFileType.GeoJSON => Loc.Instance["Poi_Tooltip_OpenPOIsInGeoJSONFormat"],
        PoiImportFileType.KAK => Loc.Instance["Poi_Title_OpenALLANEXPOIsInKAKFormat"],
        _ => Loc.Instance["Poi_Tooltip_AddFiles"]
    };

    /// <summary>
    /// The extension is lower-cased, so "Route.KML" maps to KML; any unlisted extension, including
    /// ".txt", falls back to GPX.
    /// </summary>
    public static PoiImportFileType GuessFileType(string path) =>
        Path.GetExtension(path).ToLowerInvariant() switch
        {
            ".csv" => PoiImportFileType.CSV,
            ".json" or ".geojson" => PoiImportFileType.GeoJSON,
            ".kak" => PoiImportFileType.KAK,
            ".kml" => PoiImportFileType.KML,
            ".kmz" => PoiImportFileType.KMZ,
            ".gpi" => PoiImportFileType.GPI,
            _ => PoiImportFileType.GPX
        };

    // Öffnen-Dialog: zum gewählten Format passende Dateiendungen.
    public static IReadOnlyList<string> ExtensionsFor(PoiImportFileType type) => type switch
    {
        PoiImportFileType.CSV => ["*.csv", "*.txt"],
        PoiImportFileType.GeoJSON => ["*.json", "*.geojson"],
        PoiImportFileType.KAK => ["*.kak"],
        PoiImportFileType.KML => ["*.kml", "*.kmz"],
        PoiImportFileType.KMZ => ["*.kmz", "*.kml"],
        PoiImportFileType.GPI => ["*.gpi"],
        _ => ["*.gpx"]
    };

    /// <summary>
    /// Enables the CSV delimiter and column controls, and decides whether UpdatePreviewAsync uses
    /// the inline CSV path.
    /// </summary>
    public bool IsCsvImportEnabled => FileType == PoiImportFileType.CSV;

    // KAK wird wie GPX behandelt.
    public bool IsGpxLike => FileType is PoiImportFileType.KAK or PoiImportFileType.GPX;

    // ------------------------------------------------------------------
    // CSV-Format
    // ------------------------------------------------------------------

    private void RebuildColumnSlots()
    {
        _loadingSlots = true;
        ColumnSlots.Clear();
        for (var i = 0; i < 12; i++)
        {
            var slot = new CsvColumnSlotViewModel(i, _csv.ColumnFormats[i]);
            slot.FormatChangedEvent += () => OnSlotFormatChanged(slot);
            ColumnSlots.Add(slot);
        }
        _loadingSlots = false;
    }

    /// <summary>
    /// Copies the new format into the parser and stores it under the slot's 1-based key, e.g. slot
    /// 3 becomes "PoiCsvColumnFormat04"; ignored while slots are being rebuilt.
    /// </summary>
    private void OnSlotFormatChanged(CsvColumnSlotViewModel slot)
    {
        if (_loadingSlots) return;
        _csv.ColumnFormats[slot.Index] = slot.Format;
        _settings.Set("PoiCsvColumnFormat" + (slot.Index + 1).ToString("00"),
                      (int)slot.Format);
        _settings.Save();
    }

    /// <summary>
    /// Stores None for all twelve columns, so after a reset the constructor's per-column defaults
    /// no longer apply; the rebuild shows the cleared formats.
    /// </summary>
    [RelayCommand]
    private void ResetCsvColumns()
    {
        _csv.ClearColumnFormats();
        for (var i = 0; i < 12; i++)
            _settings.Set("PoiCsvColumnFormat" + (i + 1).ToString("00"),
                          (int)PoiColumnFormat.None);
        _settings.Save();
        RebuildColumnSlots();
    }

    // ------------------------------------------------------------------
    // Typen und Kategorien
    // ------------------------------------------------------------------

    // Leerer Eintrag als erster Listeneintrag: "Kein Typ vorgegeben"/
    // "Keine Kategorie vorgegeben", also "aus den Importdaten uebernehmen".
    private static PoiLookupItem LeererEintrag =>
        new(0, string.Empty, PoiIcons.DefaultAssetUri);

    /// <summary>
    /// Null for the empty entry or a whitespace name, so callers can use null to mean "no preset".
    /// </summary>
    public string? SelectedTypeName =>
        string.IsNullOrWhiteSpace(SelectedType?.Name) ? null : SelectedType!.Name;

    public string? SelectedCategoryName =>
        string.IsNullOrWhiteSpace(SelectedCategory?.Name) ? null : SelectedCategory!.Name;

    // Typ/Kategorie setzen: Vorgabe im Dialog hat Vorrang, sonst der Wert aus
    // den Importdaten, zuletzt der Dateiname
    internal static void TryFillTypeAndCategory(PoiImportItem poi, string? type,
                                                string? category, string? filename)
    {
        if (poi == null) return;
        var name = string.IsNullOrEmpty(filename)
            ? null
            : Path.GetFileNameWithoutExtension(filename);
        poi.TypeName = FirstNonEmpty(type, poi.TypeName, name);
        poi.CategoryName = FirstNonEmpty(category, poi.CategoryName, name);
    }

    // Fallbackkette fuer Typ/Kategorie: Vorgabe im Dialog, sonst der aus der
    // Datei gelesene Name, zuletzt der Dateiname
    private static string? FirstNonEmpty(params string?[] values) =>
        values.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v));

    [RelayCommand]
    private void RefreshTypes()
    {
        var db = Main.Database;
        var selectedId = SelectedType?.Id;
        var selected = SelectedType?.Name;
        Types.Clear();
        Types.Add(LeererEintrag);
        if (db != null)
            foreach (var t in db.PoiTypes.GetAll().OrderBy(t => t.Name, StringComparer.CurrentCultureIgnoreCase))
                Types.Add(new PoiLookupItem(t.Id, t.Name ?? string.Empty,
                    PoiIcons.GetIconPath(null, t)));

        if (selectedId != null && Types.Any(t => t.Id == selectedId.Value))
            SelectedType = Types.First(t => t.Id == selectedId.Value);
        else if (!string.IsNullOrEmpty(selected))
            SelectedType = Types.FirstOrDefault(t => t.Name == selected) ?? Types[0];
        else
            SelectedType = Types[0];
    }

    [RelayCommand]
    private void RefreshCategories()
    {
        var db = Main.Database;
        var selectedId = SelectedCategory?.Id;
        var selected = SelectedCategory?.Name;
        Categories.Clear();
        Categories.Add(LeererEintrag);
        if (db != null)
            foreach (var c in db.PoiCategories.GetAll().OrderBy(c => c.Name, StringComparer.CurrentCultureIgnoreCase))
                Categories.Add(new PoiLookupItem(c.Id, c.Name ?? string.Empty,
                    PoiIcons.GetIconPath(c, null)));

        if (selectedId != null && Categories.Any(c => c.Id == selectedId.Value))
            SelectedCategory = Categories.First(c => c.Id == selectedId.Value);
        else if (!string.IsNullOrEmpty(selected))
            SelectedCategory = Categories.FirstOrDefault(c => c.Name == selected) ?? Categories[0];
        else
            SelectedCategory = Categories[0];
    }

    [RelayCommand]
    private void CreateTypesFromFilenames()
    {
        var db = Main.Database;
        if (db == null) return;
        foreach (var file in ImportFiles)
        {
            // nur anlegen, wenn noch kein Typ dieses Namens existiert
            if (db.PoiTypes.FindByName(file.NameWithoutExtension) != null)
                continue;
            // A thumbnail belonging to the file becomes the new type's icon; null if there is none
            // or copying fails.
            db.PoiTypes.GetOrAdd(file.NameWithoutExtension,
                thumbnailName: UebernimmBegleitbild(file));
        }
        RefreshTypes();
        if (CurrentImportFile != null)
            SelectedType = Types.FirstOrDefault(t => t.Name == CurrentImportFile.NameWithoutExtension) ?? SelectedType;
    }

    [RelayCommand]
    private void CreateCategoriesFromFilenames()
    {
        var db = Main.Database;
        if (db == null) return;
        foreach (var file in ImportFiles)
        {
            // nur anlegen, wenn noch keine Kategorie dieses Namens existiert
            if (db.PoiCategories.FindByName(file.NameWithoutExtension) != null)
                continue;
            db.PoiCategories.GetOrAdd(file.NameWithoutExtension,
                thumbnailName: UebernimmBegleitbild(file));
        }
        RefreshCategories();
        if (CurrentImportFile != null)
            SelectedCategory = Categories.FirstOrDefault(c => c.Name == CurrentImportFile.NameWithoutExtension) ?? SelectedCategory;
    }

    // Ein zur Datei gehoerendes Vorschaubild wird als Symbol uebernommen
    private static string? UebernimmBegleitbild(PoiImportFileViewModel file)
    {
        if (!file.HasThumbnail) return null;
        try
        {
            return PoiLookupEditViewModel.ImportIconFile(file.Thumbnail);
        }
        catch (Exception ex)
        {
            DebugLog.Write("PoiImport: Begleitbild nicht uebernommen: " + ex.Message);
            return null;
        }
    }

    // Erster Buchstabe in Großschreibung.
    internal static string CapitalizeFirstLetter(string value)
        => !string.IsNullOrEmpty(value) ? char.ToUpper(value[0]) + value[1..] : string.Empty;

    [RelayCommand]
    private void CreateType(PoiImportFileViewModel? file)
    {
        var db = Main.Database;
        if (db == null || file == null) return;
        var name = CapitalizeFirstLetter(file.NameWithoutExtension);
        if (string.IsNullOrWhiteSpace(name)) return;
        // nur anlegen, wenn kein Datensatz unter dem Namen vorhanden ist
        if (db.PoiTypes.FindByName(name) == null)
            db.PoiTypes.GetOrAdd(name, thumbnailName: UebernimmBegleitbild(file));
        // The list is reloaded even when nothing was added, so the selection lookup below sees the
        // current database state.
        RefreshTypes();
        SelectedType = Types.FirstOrDefault(t => t.Name == name) ?? SelectedType;
    }

    [RelayCommand]
    private void CreateCategory(PoiImportFileViewModel? file)
    {
        var db = Main.Database;
        if (db == null || file == null) return;
        var name = CapitalizeFirstLetter(file.NameWithoutExtension);
        if (string.IsNullOrWhiteSpace(name)) return;
        if (db.PoiCategories.FindByName(name) == null)
            db.PoiCategories.GetOrAdd(name, thumbnailName: UebernimmBegleitbild(file));
        RefreshCategories();
        SelectedCategory = Categories.FirstOrDefault(c => c.Name == name) ?? SelectedCategory;
    }

    // ------------------------------------------------------------------
    // Inline-Bearbeitung von Typen/Kategorien
    // ------------------------------------------------------------------

    // Oeffnet den POI-Lookup-Dialog - die View stellt den konkreten Dialog bereit.
    public Func<PoiLookupKind, Task>? EditLookupsAsync { get; set; }

    // Meldung ohne eigenes Popup - die View stellt den Dialog bereit.
    public Func<string, Task>? ShowMessageAsync { get; set; }

    /// <summary>
    /// The lookup editor may add, rename or delete types, so the list is reloaded afterwards;
    /// without a view-supplied editor the command does nothing.
    /// </summary>
    [RelayCommand]
    private async Task EditTypeAsync()
    {
        if (EditLookupsAsync == null) return;
        await EditLookupsAsync(PoiLookupKind.Type);
        RefreshTypes();
    }

    [RelayCommand]
    private async Task EditCategoryAsync()
    {
        if (EditLookupsAsync == null) return;
        await EditLookupsAsync(PoiLookupKind.Category);
        RefreshCategories();
    }

    // ------------------------------------------------------------------
    // Vorschau und Abfragen
    // ------------------------------------------------------------------

    public IRoadNameResolver? RoadNameResolver { get; set; }

    /// <summary>
    /// Optional override for Street View lookups; when null, the container and then the Google
    /// service are tried.
    /// </summary>
    public IStreetViewImageService? StreetViewImages { get; set; }

    // Dialog zugriffs-/blockierbar waehrend ein Vorgang laeuft
    public bool IsViewEnabled => !IsBusy;

    /// <summary>
    /// Parses the current file and fills PoiPreview with up to PreviewLimit items. With any
    /// enrichment option on, each item is validated under a progress dialog that can be cancelled.
    /// CSV also fills CsvRecords with the raw rows. Errors end up in StatusText, and IsBusy is
    /// reset in all cases.
    /// </summary>
    [RelayCommand]
    private async Task UpdatePreviewAsync()
    {
        if (CurrentImportFile == null) return;
        IsBusy = true;
        // Fetched once so the same progress instance is opened, reported to and closed.
        var fortschritt = ProgressInfoManager.Current;
        // Anreicherung (Reverse-Geocoding, Elevation, Roadname, Streetview)
        // kann dauern; die einfache Vorschau bleibt ohne Dialog
        var zeigeFortschritt = IsValidateAddressEnabled || IsValidateElevationEnabled
            || IsValidateRoadEnabled || IsFindStreetSideImagesEnabled;
        try
        {
            // Clearing first also disables the import command until new items arrive.
            PoiPreview.Clear();
            List<PoiImportItem> parsed;
            if (FileType == PoiImportFileType.CSV)
            {
                // CSV is read on the calling thread so the raw records can be shown and the
                // current delimiter and column formats applied directly.
                var lines = CsvPoiParser.ReadLines(CurrentImportFile.Pathname);
                if (lines.Length == 0)
                {
                    CsvRecords.Clear();
                    if (ShowMessageAsync != null)
                        await ShowMessageAsync(Loc.Instance["Poi_Error_CSVFileEmpty"]);
                    // The finally block still runs and resets IsBusy.
                    return;
                }
                var records = _csv.ParseRecords(lines);

                CsvRecords.Clear();
                foreach (var record in records)
                    CsvRecords.Add(new CsvRecordRowViewModel(record));

                // Records that the parser cannot turn into a POI come back as null and are
                // dropped, so CsvRecords can hold more rows than the preview.
                parsed = records.Select(_csv.ToPoi).Where(p => p != null).ToList()!;
                foreach (var item in parsed)
                {
                    item!.SourceFile = CurrentImportFile.Pathname;
                    // Gives each item its source file and fills type and category from the preset,
                    // then the data, then the file name.
                    TryFillTypeAndCategory(item!, SelectedTypeName, SelectedCategoryName,
                        CurrentImportFile.Filename);
                }
            }
            else
            {
                CsvRecords.Clear();
                // Other formats are parsed on a worker thread so the dialog stays responsive.
                parsed = await Task.Run(() => ParseFile(CurrentImportFile.Pathname));
            }

            // Only the first PreviewLimit items are enriched and shown; e.g. 250 parsed points
            // yield 10 preview rows.
            var sichtbar = parsed.Take(PreviewLimit).ToList();
            if (zeigeFortschritt)
                fortschritt.Open(Loc.Instance["Poi_Progress_UpdatingPreview"], 0,
                    sichtbar.Count, 0);
            var index = 0;
            foreach (var item in sichtbar)
            {
                if (zeigeFortschritt)
                {
                    // The counter is incremented inside the message, so the first report reads 1/n
                    // with position 1.
                    fortschritt.Report($"{Loc.Instance["Poi_Progress_ProcessingPOI"]} {++index}/{sichtbar.Count}", index);
                    // Cancelling stops before the next item, so the preview keeps only the items
                    // already added.
                    if (fortschritt.IsCancellationRequested)
                        break;
                    await ValidateAsync(item, fortschritt.Token);
                }
                // The icon is set after validation so it reflects the final type and category
                // names.
                SetzeSymbol(item);
                PoiPreview.Add(item);
            }
            StatusText = string.Empty;
            // A CSV file that parsed but produced no POIs usually lacks a required column, so the
            // message lists latitude, longitude and name as mandatory.
            if (FileType == PoiImportFileType.CSV && PoiPreview.Count == 0
                && ShowMessageAsync != null)
                await ShowMessageAsync(
                    $"{Loc.Instance["Poi_Text_MandatoryOfProperties"]}:" +
                    $"{Environment.NewLine} - {Loc.Instance["Poi_Col_Latitude"]}" +
                    $"{Environment.NewLine} - {Loc.Instance["Poi_Col_Longitude"]}" +
                    $"{Environment.NewLine} - {Loc.Instance["Poi_Col_Name"]}");
        }
        catch (Exception ex)
        {
            DebugLog.Write($"PoiImportViewModel.UpdatePreview failed: {ex}");
            StatusText = string.Format(Loc.Instance["Poi_FailedToUpdatePreview"], ex.Message);
        }
        finally
        {
            // The dialog is closed only when this run opened it, matching the zeigeFortschritt
            // flag set at the start.
            if (zeigeFortschritt)
                await fortschritt.CloseAsync();
            IsBusy = false;
        }
    }

    /// <summary>
    /// Chooses the icon from the item's own type and category, falling back to the dialog presets
    /// when no database entry matches. Without a database the default icon is used; exceptions are
    /// logged and leave the icon unchanged.
    /// </summary>
    private void SetzeSymbol(PoiImportItem item)
    {
        try
        {
            var db = Main.Database;
            if (db == null)
            {
                item.IconPath = PoiIcons.DefaultAssetUri;
                return;
            }

            var type = db.PoiTypes.FindByName(item.TypeName)
                       ?? db.PoiTypes.FindByName(SelectedTypeName);
            var category = db.PoiCategories.FindByName(item.CategoryName)
                           ?? db.PoiCategories.FindByName(SelectedCategoryName);
            item.IconPath = PoiIcons.GetIconPath(category, type);
        }
        catch (Exception ex)
        {
            DebugLog.Write("PoiImport: Symbol nicht bestimmbar: " + ex.Message);
        }
    }

    /// <summary>
    /// Dispatches on FileType to the matching parser. KAK and GPX both reach the GPX parser through
    /// the default branch, and GPI also gets the database. The preset names are read once at the
    /// start, because this runs on a worker thread during preview and import.
    /// </summary>
    private List<PoiImportItem> ParseFile(string path)
    {
        var type = SelectedTypeName;
        var category = SelectedCategoryName;
        return FileType switch
        {
            PoiImportFileType.CSV => CsvDateiLesen(path, type, category),
            PoiImportFileType.GeoJSON => GeoJsonPoiParser.ParseFile(path, type, category),
            PoiImportFileType.KML or PoiImportFileType.KMZ =>
                KmlPoiParser.ParseFile(path, type, category),
            PoiImportFileType.GPI => GpiPoiParser.ParseFile(path, Main.Database, type, category),
            _ => GpxPoiParser.ParseFile(path, type, category,
                    IsCopyPoiTypesToHashtagsEnabled,
                    IsCopyPoiCategoriesToHashtagsEnabled)
        };
    }

    /// <summary>
    /// CSV through the shared parser instance, then type and category are filled with the same
    /// fallback chain as the inline preview path.
    /// </summary>
    private List<PoiImportItem> CsvDateiLesen(string path, string? type, string? category)
    {
        var items = _csv.ParseFile(path);
        var filename = Path.GetFileName(path);
        foreach (var item in items)
            TryFillTypeAndCategory(item, type, category, filename);
        return items;
    }

    /// <summary>
    /// Shows a single preview marker: earlier preview markers are removed, a detached copy of the
    /// item is added as a preview and the map is centred on it.
    /// </summary>
    [RelayCommand]
    private void PreviewPoi(PoiImportItem? item)
    {
        if (item == null) return;
        // Forces the POI layer visible so the preview marker can be seen.
        Main.ArePoisVisibleOnMap = true;
        Main.RemovePreviewPoisFromMap();
        Main.AddPoisToMap(new[] { item.ToDetachedPoi() }, isPreview: true);
        Main.CenterMapAt(item.Latitude, item.Longitude);
    }

    [RelayCommand]
    private void ImportPoi(PoiImportItem? item)
    {
        // Imports one preview item. Missing names get fallbacks: the type falls back to today's
        // date as year.month.day, and the category to the source file name. Duplicates are
        // reported instead of saved. Errors go to StatusText.
        if (item == null || Main.Database == null) return;
        try
        {
            // kein Typ angegeben (weder in der Datei noch als Dialog-Vorgabe) -
            // Importdatum als Ersatzname
            if (string.IsNullOrWhiteSpace(item.TypeName)
                && string.IsNullOrWhiteSpace(SelectedTypeName))
                item.TypeName = DateTime.Today.ToString("yyyy.MM.dd");

            // keine Kategorie angegeben: dann wird der Dateiname als
            // Kategorie verwendet
            if (string.IsNullOrWhiteSpace(item.CategoryName)
                && string.IsNullOrWhiteSpace(SelectedCategoryName))
            {
                // The current file's name is preferred over the item's recorded source file.
                var dateiname = CurrentImportFile?.Filename ?? item.SourceFile;
                if (!string.IsNullOrEmpty(dateiname))
                    item.CategoryName = Path.GetFileNameWithoutExtension(dateiname);
            }

            // Options carry the preset names, so the fallbacks above apply only when neither the
            // item nor the dialog supplies a name.
            var opts = BuildOptions();
            var result = PoiImportService.Import(Main.Database, item, opts);
            // Import returns null when the item was skipped as a duplicate.
            if (result is null)
            {
                StatusText = string.Format(Loc.Instance["Poi_SkippedDuplicate"],
                                           item.DisplayName);
            }
            else
            {
                ImportedCount++;
                // Anzeige des gerade gespeicherten POI aktualisieren
                SetzeSymbol(item);
                // Assigning the same item back to its slot raises a replace notification so the
                // row shows the updated icon and data.
                var index = PoiPreview.IndexOf(item);
                if (index >= 0) PoiPreview[index] = item;
                // frisch angelegter POI wird direkt in die Karte uebernommen
                // (vorhandener wird nur aktualisiert)
                if (IsAddPoisToMapEnabled && !result.WasUpdate)
                {
                    Main.ArePoisVisibleOnMap = true;
                    Main.AddPoisToMap(new[] { result.Poi });
                }
                StatusText = string.Format(Loc.Instance["Poi_ImportedSingle"], item.DisplayName);
            }
            // Import may have created new types or categories, so both lists are reloaded; each
            // reload keeps the selection.
            POITypenUndKategorienAuffrischen();
        }
        catch (Exception ex)
        {
            DebugLog.Write($"PoiImportViewModel.ImportPoi failed: {ex}");
            StatusText = string.Format(Loc.Instance["Poi_ImportFailed"], ex.Message);
        }
    }

    /// <summary>
    /// Built from the current dialog state each time, so a batch import uses the values set when it
    /// started.
    /// </summary>
    private PoiImportOptions BuildOptions() => new()
    {
        SkipDuplicates = IsSkipDuplicatePoisEnabled,
        CopyFilenameToHashtags = IsCopyFilenamesToHashtagsEnabled,
        CustomHashtags = CustomHashtags,
        DefaultTypeName = SelectedTypeName,
        DefaultCategoryName = SelectedCategoryName
    };

    /// <summary>
    /// Writes road name and speed limit into the comment. Example: "Main St", 50, "km/h" gives
    /// "Main St - &lt;label&gt;: 50 km/h"; with a null unit, the trailing space is trimmed. With
    /// neither road name nor limit, the comment is left as it was.
    /// </summary>
    public static void ProcessSnappedPoint(string? roadName, int? speedLimit,
                                           string? speedUnit, PoiImportItem poi)
    {
        if (poi == null) return;
        var geschwindigkeit = Loc.Instance["Poi_Text_SpeedLimit"];
        if (!string.IsNullOrEmpty(roadName) && speedLimit.HasValue)
            poi.Comment = $"{roadName} - {geschwindigkeit}: {speedLimit} {speedUnit}".TrimEnd();
        else if (string.IsNullOrEmpty(roadName) && speedLimit.HasValue)
            poi.Comment = $"{geschwindigkeit}: {speedLimit} {speedUnit}".TrimEnd();
        else if (!string.IsNullOrEmpty(roadName))
            poi.Comment = roadName;
    }

    // Anreicherung eines POI (Adresse / Elevation / Strassenname / Streetview)
    internal async Task ValidateAsync(PoiImportItem item, CancellationToken ct)
    {
        // Each enrichment step has its own try/catch, so a failing service is logged and the later
        // steps still run.
        if (IsValidateAddressEnabled)
        {
            try
            {
                var geocoding = App.Services?.GetService<IGeocodingService>();
                if (geocoding != null)
                {
                    var result = await geocoding.ReverseAsync(item.Latitude, item.Longitude, ct);
                    // A blank result leaves any existing address untouched.
                    if (!string.IsNullOrWhiteSpace(result?.DisplayName))
                        item.Address = result.DisplayName;
                }
            }
            catch (Exception ex)
            {
                DebugLog.Write("PoiImport: reverse geocoding failed: " + ex.Message);
            }
        }

        if (IsValidateElevationEnabled)
        {
            try
            {
                // The item is wrapped in a temporary GpxPoint so the list-based elevation service
                // can fill it, and the value is copied back.
                var pt = new GpxPoint { Latitude = item.Latitude, Longitude = item.Longitude };
                await Main.Elevation.FillElevationAsync(new[] { pt }, ct);
                item.Elevation = pt.Elevation;
            }
            catch (Exception ex)
            {
                DebugLog.Write("PoiImport: elevation failed: " + ex.Message);
            }
        }

        if (IsValidateRoadEnabled)
        {
            try
            {
                // The property override wins over the container; without either, no road name is
                // looked up.
                var roadNameResolver = RoadNameResolver
                                       ?? App.Services?.GetService<IRoadNameResolver>();
                if (roadNameResolver != null)
                {
                    var roadName = await roadNameResolver.GetRoadNameAsync(
                        item.Latitude, item.Longitude, null, ct);
                    // Only a road name is known here, so the comment becomes the plain road name.
                    ProcessSnappedPoint(roadName, null, null, item);
                }
            }
            catch (Exception ex)
            {
                DebugLog.Write("PoiImport: road name failed: " + ex.Message);
            }
        }

        await SucheStreetviewBildAsync(item, ct);
    }

    // Streetview-Bild suchen und als Anhang des POI uebernehmen.
    private async Task SucheStreetviewBildAsync(PoiImportItem item, CancellationToken ct)
    {
        // Searches for a Street View image and stores it as the item's attachment, with the
        // returned link as its web site. Items that already have an attachment file are skipped.
        if (!IsFindStreetSideImagesEnabled) return;
        try
        {
            if (DatabaseFileHelper.Exists(DatabaseFileKind.POI, item.Attachment)) return;
            // The file name is derived from the item's Guid, so a repeated search targets the same
            // path.
            var name = DatabaseFileHelper.NewAttachmentName(item.Guid, ".jpg");
            var ziel = Path.Combine(DatabaseFileHelper.GetFolder(DatabaseFileKind.POI), name);
            // The property override is preferred, then the container, then a new Google service
            // instance.
            var service = StreetViewImages ?? App.Services?.GetService<IStreetViewImageService>()
                          ?? new GoogleStreetViewImageService();
            var webLink = await service.TryFindStreetViewImageAsync(
                item.Latitude, item.Longitude, ziel, 0, 0, ct);
            // Success is judged by the image file existing at the target path, not by the returned
            // link.
            if (File.Exists(ziel))
            {
                item.Attachment = DatabaseFileHelper.ToAttachmentValue(ziel);
                item.WebSite = webLink;
                return;
            }
            // No image was written, so any link from a failed search is cleared.
            item.WebSite = null;
        }
        catch (Exception ex)
        {
            DebugLog.Write("PoiImport: Streetview-Bild fehlgeschlagen: " + ex.Message);
        }
    }

    // Vorschau eines Streetview-Bildes: CurrentPoiImagePath auf das Bild
    // setzen und das Overlay einblenden.
    [ObservableProperty]
    private string? _currentPoiImagePath;

    [ObservableProperty]
    private bool _isPoiImagePreviewVisible;

    [RelayCommand]
    private void PreviewStreetSideImage(PoiImportItem? item)
    {
        if (item == null) return;
        try
        {
            var pfad = item.AttachmentFullPath;
            if (!string.IsNullOrEmpty(pfad) && File.Exists(pfad))
            {
                CurrentPoiImagePath = pfad;
                IsPoiImagePreviewVisible = true;
            }
        }
        catch (Exception ex)
        {
            DebugLog.Write("PoiImportViewModel.PreviewStreetSideImage failed: " + ex.Message);
        }
    }

    // ------------------------------------------------------------------
    // Import
    // ------------------------------------------------------------------

    // Schließen-Anfrage an die View
    public event Action? CloseRequested;

    /// <summary>
    /// CanExecute for StartImportCommand, re-evaluated whenever PoiPreview changes.
    /// </summary>
    private bool HasPreview() => PoiPreview.Count > 0;

    /// <summary>
    /// Imports every listed file in order. Each file is parsed again in full (not just the
    /// preview), optionally enriched per item, and saved with one shared options object. Cancelling
    /// stops at the next item or file boundary. On success, the results are reported and the dialog
    /// closes; on an exception, the error message stays and the dialog stays open.
    /// </summary>
    [RelayCommand(CanExecute = nameof(HasPreview))]
    private async Task StartImportAsync()
    {
        var db = Main.Database;
        if (db == null || ImportFiles.Count == 0) return;

        IsBusy = true;
        var fortschritt = ProgressInfoManager.Current;
        var imported = new List<POI>();
        var skipped = 0;
        var fehlgeschlagen = false;
        // Each file is made current below to mark it in the list; the flag keeps that from
        // starting a preview for every file.
        _keineAutoVorschau = true;

        try
        {
            fortschritt.Open(Loc.Instance["Poi_Progress_ImportingPOIs"], 0, ImportFiles.Count, 0);
            var options = BuildOptions();
            int fileIndex = 0;
            // Iterates over a snapshot so changes to ImportFiles during the awaits cannot break
            // the loop.
            foreach (var file in ImportFiles.ToList())
            {
                CurrentImportFile = file;
                // alle Formate, auch CSV, werden ueber ParseFile() gelesen
                var items = await Task.Run(() => ParseFile(file.Pathname));

                // Fortschritt je Datei; mit Abfragen zusaetzlich je POI
                fortschritt.Report($"{Loc.Instance["Poi_Progress_ImportingPOI"]} {file.Filename}", fileIndex, ImportFiles.Count);
                var idx = 0;
                foreach (var item in items)
                {
                    // Items already saved stay saved; cancellation only stops further items.
                    if (fortschritt.IsCancellationRequested) break;

                    idx++;
                    if (IsValidateAddressEnabled || IsValidateElevationEnabled
                        || IsValidateRoadEnabled|| IsFindStreetSideImagesEnabled)
                    {
                        fortschritt.SetText($"{Loc.Instance["Poi_Progress_ImportingPOI"]} {idx}/{items.Count} — {item.DisplayName}");
                        // Enrichment runs without a token, so a started lookup finishes and
                        // cancellation takes effect before the next item.
                        await ValidateAsync(item, CancellationToken.None);
                    }

                    // A null result counts as a skipped duplicate and is not added to the map or
                    // the per-file count.
                    var result = PoiImportService.Import(db, item, options);
                    if (result is null) { skipped++; continue; }
                    imported.Add(result.Poi);
                    file.ImportedCount++;
                }
                fileIndex++;
                fortschritt.Report(fileIndex);
                if (fortschritt.IsCancellationRequested) break;
            }
        }
        catch (Exception ex)
        {
            fehlgeschlagen = true;
            DebugLog.Write($"PoiImportViewModel.StartImport failed: {ex}");
            StatusText = string.Format(Loc.Instance["Poi_ImportFailed"], ex.Message);
        }
        finally
        {
            // Closed in finally so the progress dialog disappears even after an exception.
            await fortschritt.CloseAsync();
            _keineAutoVorschau = false;
            IsBusy = false;
        }

        // Counted after finally, so POIs saved before an exception are still included.
        ImportedCount += imported.Count;
        // The preview markers are removed only when imported POIs replace them.
        if (IsAddPoisToMapEnabled && imported.Count > 0)
        {
            // Vorschau-POIs durch die importierten ersetzen
            Main.RemovePreviewPoisFromMap();
            Main.ArePoisVisibleOnMap = true;
            Main.AddPoisToMap(imported);
        }
        // bei einem Fehler bleibt dessen Meldung stehen und der Dialog offen
        if (!fehlgeschlagen)
            StatusText = string.Format(Loc.Instance["Poi_ImportResult"],
                                       imported.Count, skipped);
        // Copies the dialog's final message, success or error, to the main window's status line.
        Main.StatusText = StatusText;
        POITypenUndKategorienAuffrischen();
        if (!fehlgeschlagen)
            CloseRequested?.Invoke();
    }

    // Typen und Kategorien nach einem Import neu aus der Datenbank laden.
    private void POITypenUndKategorienAuffrischen()
    {
        RefreshTypes();
        RefreshCategories();
    }

    [RelayCommand]
    private void Cancel()
    {
        // Removes any preview markers added by PreviewPoi before asking the view to close; nothing
        // already imported is undone.
        Main.RemovePreviewPoisFromMap();
        CloseRequested?.Invoke();
    }
}
