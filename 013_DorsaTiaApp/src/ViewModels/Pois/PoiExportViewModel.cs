/*
 * Backs the POI send dialog. The constructor keeps the located POIs, restores each export option
 * from the main window's POI settings store, and falls back to a default when a stored value is
 * not in its choice list. It then builds the warning-sound list and the category filter. Pois is
 * the working set; RebuildFilter regroups its categories, and ApplyFilter copies the matching rows
 * into FilteredPois, which the export and bulk commands act on. Each option's change handler
 * writes its own key and saves at once. Pickers and dialogs are host-assigned delegates; when one
 * is null, the command that needs it returns early or skips the prompt.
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
using Microsoft.Extensions.DependencyInjection;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Pois;
using DorsaTia.Core.Models;
using DorsaTia.Core.Services;
using DorsaTia.Data.Entities;

namespace DorsaTia.App.ViewModels.Pois;

/// <summary>
/// POI send dialog view model: category filter, export per category and
/// list/map/database cleanup. The configuration is persisted in the
/// settings key-by-key on every change.
/// </summary>
public partial class PoiExportViewModel : ViewModelBase
{
    /// <summary>
    /// Ordinal substrings searched for in the configured device name by IsGarminStyleExport. The
    /// accented spellings are separate entries because an ordinal Contains does not fold
    /// diacritics.
    /// </summary>
    private static readonly string[] GarminDeviceNames =
    {
        "BMW Motorrad", "Garmin", "zumo", "zümo", "zūmo",
    };

    /// <summary>
    /// Settings store taken from the main view model; every persisted option in this class is read
    /// from it and written back to it.
    /// </summary>
    private readonly ISettingsService _settings;

    public MainWindowViewModel Main { get; }

    /// <summary>
    /// Working set for the dialog. The constructor only adds POIs with a location, while
    /// ReadAllPoisOnMap refills it from the map without that check.
    /// </summary>
    public ObservableCollection<PoiItemViewModel> Pois { get; } = new();
    /// <summary>
    /// Subset of Pois that matches SelectedFilter, rebuilt from scratch by ApplyFilter. The export
    /// and the bulk remove/delete commands work on this list, not on Pois.
    /// </summary>
    public ObservableCollection<PoiItemViewModel> FilteredPois { get; } = new();
    /// <summary>
    /// The first entry is always the id-0 "all categories" item, followed by one entry per distinct
    /// positive category id.
    /// </summary>
    public ObservableCollection<PoiCategoryFilterItem> FilterItems { get; } = new();

    [ObservableProperty] private PoiItemViewModel? _currentPoi;

    [ObservableProperty]
    private PoiCategoryFilterItem? _selectedFilter;

    /// <summary>
    /// IsGpiExport and IsGpxExport are derived from Kind, so the UI is told to re-read them
    /// whenever the procedure changes.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsGpiExport), nameof(IsGpxExport))]
    private PoiExportProcedureItem? _exportProcedure;

    /// <summary>
    /// Order matters: index 0 is the fallback when the stored procedure value matches no Key.
    /// </summary>
    public List<PoiExportProcedureItem> ExportProcedures { get; } = new()
    {
        new PoiExportProcedureItem(PoiExportProcedure.GPXToFileSystem,
            Loc.Instance["Poi_Proc_GpxToFileSystem"], PoiExportProcedureKind.Gpx),
        new PoiExportProcedureItem(PoiExportProcedure.ASCToFileSystem,
            Loc.Instance["Poi_Proc_AscToFileSystem"], PoiExportProcedureKind.Asc),
        new PoiExportProcedureItem(PoiExportProcedure.GPIToHdOrGarminDevice,
            Loc.Instance["Poi_Proc_GpiNative"], PoiExportProcedureKind.Gpi),
    };

    /// <summary>
    /// Key 0 gets an empty label and is the default; every other key is labelled with its number
    /// and the localized metres word, e.g. 50 becomes "50" followed by that word.
    /// </summary>
    public List<KeyValuePair<int, string>> AlarmDistanceList { get; } =
        new[] { 0, 10, 20, 50, 100, 200, 500, 1000 }
            .Select(m => new KeyValuePair<int, string>(
                m,
                m == 0 ? string.Empty : $"{m} {Loc.Instance["Poi_Metres"]}"))
            .ToList();

    [ObservableProperty] private int _alarmDistance;

    public ObservableCollection<KeyValuePair<string, string>> WarningSounds { get; } = new();

    /// <summary>Full path of the warning sound; empty when none chosen.</summary>
    [ObservableProperty] private string _warningSound = string.Empty;

    /// <summary>
    /// Key 0 carries the "do not export icons" label, and the other keys are square pixel sizes. 24
    /// is the default the constructor falls back to.
    /// </summary>
    public List<KeyValuePair<int, string>> IconSizeList { get; } = new()
    {
        new KeyValuePair<int, string>(0, Loc.Instance["Poi_DoNotExportPOIIcons"]),
        new KeyValuePair<int, string>(20, "20x20 " + Loc.Instance["Poi_Pixel"]),
        new KeyValuePair<int, string>(24, "24x24 " + Loc.Instance["Poi_Pixel"]),
        new KeyValuePair<int, string>(32, "32x32 " + Loc.Instance["Poi_Pixel"]),
        new KeyValuePair<int, string>(48, "48x48 " + Loc.Instance["Poi_Pixel"]),
        new KeyValuePair<int, string>(64, "64x64 " + Loc.Instance["Poi_Pixel"]),
        new KeyValuePair<int, string>(80, "80x80 " + Loc.Instance["Poi_Pixel"]),
    };

    [ObservableProperty] private int _exportPoiIconSize;

    [ObservableProperty] private bool _isSimpleFilenamesEnabled;
    [ObservableProperty] private bool _isValidateAddressEnabled;
    [ObservableProperty] private bool _isTourGuideEnabled;

    [ObservableProperty] private string _poiExportDirectory = string.Empty;

    /// <summary>
    /// Corridor widths in metres for PoiCleanup. The first entry, 10, is the fallback for an
    /// unknown stored value.
    /// </summary>
    public List<KeyValuePair<int, string>> PoiMaxDistanceList { get; } =
        new[] { 10, 50, 100, 250, 500, 1000, 2000 }
            .Select(m => new KeyValuePair<int, string>(
                m,
                $"{m} {Loc.Instance["Poi_Metres"]}"))
            .ToList();

    /// <summary>Metres from the current line. Exposed to the UI.</summary>
    [ObservableProperty] private int _poiMaxDistance;

    /// <summary>
    /// While true, CanExport is false, so a second export cannot start; ExportPoisAsync sets it
    /// before its work and clears it afterwards.
    /// </summary>
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string _statusText = string.Empty;

    public PoiExportViewModel(
        MainWindowViewModel main,
        IEnumerable<POI> pois)
    {
        Main = main;
        _settings = main.PoiSettings;

        // Each kept POI is wrapped in its own item view model; POIs without HasLocation never
        // enter the list here.
        foreach (POI poi in pois.Where(p => p.HasLocation))
            Pois.Add(new PoiItemViewModel(poi));

        // Backing fields are assigned instead of the generated properties, so the On...Changed
        // handlers do not write and save every setting while the dialog loads. Each value is then
        // checked against its list, e.g. a stored alarm distance of 30 is not a key and resets to
        // 0.
        _alarmDistance = _settings.Get("POIExportAlarmDistance", 0);
        if (!AlarmDistanceList.Any(a => a.Key == _alarmDistance))
            _alarmDistance = 0;
        _warningSound = _settings.Get("POIExportWarningSound", string.Empty)
                        ?? string.Empty;
        // A stored icon size outside IconSizeList, such as 16, falls back to 24.
        _exportPoiIconSize = _settings.Get("ExportPOIIconSize", 24);
        if (!IconSizeList.Any(i => i.Key == _exportPoiIconSize))
            _exportPoiIconSize = 24;

        _isSimpleFilenamesEnabled = _settings.Get("POIExportSimpleFilenames", true);
        _isValidateAddressEnabled = _settings.Get(
            "POIExportIsValidateAddressEnabled", false);
        _isTourGuideEnabled = _settings.Get("POIExportIsTourGuideEnabled", false);
        _poiExportDirectory = _settings.Get("POIExportDirectory", string.Empty)
                              ?? string.Empty;

        // An unknown stored distance falls back to the first list entry, 10, not to the default of
        // 100 that is used when the key is absent.
        _poiMaxDistance = _settings.Get("POIMaxDistance", 100);
        if (!PoiMaxDistanceList.Any(d => d.Key == _poiMaxDistance))
            _poiMaxDistance = PoiMaxDistanceList[0].Key;

        // The stored int is cast to the enum without a range check; a value that matches no
        // procedure Key falls back to the first procedure below.
        PoiExportProcedure proc = (PoiExportProcedure)_settings.Get(
            "POIExportProcedure", 0);
        _exportProcedure = ExportProcedures.FirstOrDefault(p => p.Key == proc)
                           ?? ExportProcedures[0];

        // Runs after _warningSound is loaded, so a stored sound outside the catalogue folder is
        // appended to the list and shows as selected.
        RebuildWarningSounds();
        // Builds FilterItems and, through ApplyFilter, fills FilteredPois before the dialog is
        // used.
        RebuildFilter();
    }

    /// <summary>
    /// Not an observable property; ApplyFilter raises its change notification after refilling
    /// FilteredPois.
    /// </summary>
    public int FilteredCount => FilteredPois.Count;

    /// <summary>
    /// Rebuild the category filter: the distinct categories of the POIs.
    /// </summary>
    private void RebuildFilter()
    {
        // The selected id is saved before FilterItems is cleared, so the same category stays
        // selected if it still exists; otherwise the selection falls back to the all-categories
        // entry.
        int selectedId = SelectedFilter?.Id ?? 0;

        FilterItems.Clear();
        // Id 0 with an empty name and no icon is the "all categories" entry, which ApplyFilter
        // treats as no filtering.
        FilterItems.Add(new PoiCategoryFilterItem(0, string.Empty, null));

        // POIs with no category, or a category id of 0 or less, get no entry of their own and
        // appear only under "all". Groups are ordered by their first member's category name,
        // case-insensitively in the current culture.
        foreach (var group in Pois
                     .Where(p => p.Poi.POICategory is { Id: > 0 })
                     .GroupBy(p => p.Poi.POICategory!.Id)
                     .OrderBy(g => g.First().CategoryName,
                         StringComparer.CurrentCultureIgnoreCase))
        {
            PoiItemViewModel item = group.First();
            FilterItems.Add(new PoiCategoryFilterItem(
                group.Key,
                item.CategoryName,
                Helpers.PoiIcons.GetIconPath(item.Poi.POICategory, null)));
        }

        // Setting SelectedFilter runs OnSelectedFilterChanged only when the setter sees a
        // different value. The explicit ApplyFilter call below refreshes FilteredPois either way.
        SelectedFilter = FilterItems.FirstOrDefault(f => f.Id == selectedId)
                         ?? FilterItems[0];
        ApplyFilter();
    }

    /// <summary>
    /// Apply the category filter.
    /// </summary>
    private void ApplyFilter()
    {
        // The list is rebuilt in full and keeps the order of Pois. Id 0 matches every POI;
        // otherwise POICategoryId must equal the selected id, e.g. selecting 7 keeps only POIs
        // whose POICategoryId is 7.
        FilteredPois.Clear();
        int id = SelectedFilter?.Id ?? 0;
        foreach (PoiItemViewModel poi in Pois.Where(p =>
                     id == 0 || p.Poi.POICategoryId == id))
        {
            FilteredPois.Add(poi);
        }

        // FilteredCount and CanExport both depend on FilteredPois.Count, so both are re-announced
        // after each refill.
        OnPropertyChanged(nameof(FilteredCount));
        ExportPoisCommand.NotifyCanExecuteChanged();
    }

    partial void OnSelectedFilterChanged(PoiCategoryFilterItem? value) =>
        ApplyFilter();

    partial void OnExportProcedureChanged(PoiExportProcedureItem? value)
    {
        // A null value is ignored, leaving the stored procedure unchanged.
        if (value == null) return;
        _settings.Set("POIExportProcedure", (int)value.Key);
        _settings.Save();
    }

    public bool IsGpiExport =>
        ExportProcedure?.Kind == PoiExportProcedureKind.Gpi;

    public bool IsGpxExport =>
        ExportProcedure?.Kind == PoiExportProcedureKind.Gpx;

    /// <summary>
    /// Garmin-style description is not used for ASC exports and only
    /// offered for Garmin devices.
    /// </summary>
    public bool IsGarminStyleExport
    {
        get
        {
            // ASC exports never get the Garmin-style description; for the other kinds the device
            // name from settings decides.
            if (ExportProcedure?.Kind == PoiExportProcedureKind.Asc) return false;
            // Read on every access, so a device change in settings takes effect at the next
            // export. The default name is used when the key is absent.
            string geraet = _settings.Get<string>("SupportedDevice",
                                "BMW Motorrad Navigator VI") ?? string.Empty;
            // Case-sensitive ordinal substring test against each entry of GarminDeviceNames; one
            // match is enough.
            return GarminDeviceNames.Any(n =>
                geraet.Contains(n, StringComparison.Ordinal));
        }
    }

    partial void OnAlarmDistanceChanged(int value)
    {
        _settings.Set("POIExportAlarmDistance", value);
        _settings.Save();
    }

    /// <summary>
    /// Checks the file system on every read, so a sound deleted after it was chosen counts as
    /// absent. This value also gates the play command and decides whether the export passes a sound
    /// file.
    /// </summary>
    public bool HasWarningSound =>
        !string.IsNullOrEmpty(WarningSound) && File.Exists(WarningSound);

    /// <summary>
    /// The known warning-sound catalogue folder: app data “WarningSounds”.
    /// </summary>
    public static string WarningSoundsFolder =>
        Path.Combine(DorsaTia.Data.TdPaths.DataFolder, "WarningSounds");

    /// <summary>
    /// Rebuilds the choices in this order: an empty "none" entry, the .wav and .mp3 files of
    /// WarningSoundsFolder sorted by full path, then the current pick if it lies elsewhere.
    /// </summary>
    private void RebuildWarningSounds()
    {
        WarningSounds.Clear();
        WarningSounds.Add(new KeyValuePair<string, string>(string.Empty, string.Empty));

        try
        {
            // A missing folder leaves only the empty entry. An I/O error while listing is logged,
            // and the entries gathered so far are kept.
            if (Directory.Exists(WarningSoundsFolder))
            {
                foreach (string file in Directory.EnumerateFiles(WarningSoundsFolder)
                             .Where(f => f.EndsWith(".wav", StringComparison.OrdinalIgnoreCase)
                                         || f.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase))
                             .OrderBy(f => f))
                {
                    WarningSounds.Add(new KeyValuePair<string, string>(
                        file, Path.GetFileName(file)));
                }
            }
        }
        catch (Exception ex)
        {
            DebugLog.Write("PoiExportViewModel.RebuildWarningSounds failed: " + ex.Message);
        }

        // Keep the user's own pick selectable even outside the catalogue.
        if (!string.IsNullOrEmpty(WarningSound) && File.Exists(WarningSound)
            && WarningSounds.All(w => w.Key != WarningSound))
        {
            WarningSounds.Add(new KeyValuePair<string, string>(
                WarningSound, Path.GetFileName(WarningSound)));
        }

        // SelectedWarningSound is computed from WarningSound and this list, so it is re-announced
        // after the list changes; that lets the selector show the current pick.
        OnPropertyChanged(nameof(SelectedWarningSound));
    }

    public KeyValuePair<string, string> SelectedWarningSound
    {
        // When WarningSound is not in the list, e.g. a stored path whose file was removed,
        // FirstOrDefault returns a default pair with a null key.
        get => WarningSounds.FirstOrDefault(w => w.Key == WarningSound);
        set
        {
            // A default pair has a null key, which is stored as empty; assigning WarningSound
            // saves it through OnWarningSoundChanged.
            WarningSound = value.Key ?? string.Empty;
            OnPropertyChanged(nameof(SelectedWarningSound));
        }
    }

    /// <summary>
    /// Pick a warning-sound WAV/MP3 file; supplied by the host.
    /// </summary>
    public Func<Task<string?>>? PickWarningSoundAsync { get; set; }

    [RelayCommand]
    private async Task BrowseWarningSoundAsync()
    {
        // Without a host picker, or when the picker returns null or empty, the current sound is
        // kept.
        if (PickWarningSoundAsync == null) return;
        string? file = await PickWarningSoundAsync();
        if (string.IsNullOrEmpty(file)) return;
        WarningSound = file;
        // Rebuilds so the new file, which may lie outside the catalogue folder, is added to the
        // list and selected.
        RebuildWarningSounds();
    }

    [RelayCommand(CanExecute = nameof(HasWarningSound))]
    private void PlayWarningSound()
    {
        if (!HasWarningSound) return;
        try
        {
            // The sound is handed to the platform's file opener rather than played in-process; the
            // null-conditionals skip the call when no service is registered.
            App.Services?.GetService<IPlatformService>()?.OpenFile(WarningSound);
        }
        catch (Exception ex)
        {
            DebugLog.Write("PlayWarningSound failed: " + ex.Message);
        }
    }

    /// <summary>
    /// Saves the path, then refreshes HasWarningSound and the play command, since both depend on
    /// it.
    /// </summary>
    partial void OnWarningSoundChanged(string value)
    {
        _settings.Set("POIExportWarningSound", value ?? string.Empty);
        _settings.Save();
        OnPropertyChanged(nameof(HasWarningSound));
        PlayWarningSoundCommand.NotifyCanExecuteChanged();
    }

    partial void OnExportPoiIconSizeChanged(int value)
    {
        _settings.Set("ExportPOIIconSize", value);
        _settings.Save();
    }

    partial void OnIsSimpleFilenamesEnabledChanged(bool value)
    {
        _settings.Set("POIExportSimpleFilenames", value);
        _settings.Save();
    }

    partial void OnIsValidateAddressEnabledChanged(bool value)
    {
        _settings.Set("POIExportIsValidateAddressEnabled", value);
        _settings.Save();
    }

    partial void OnIsTourGuideEnabledChanged(bool value)
    {
        _settings.Set("POIExportIsTourGuideEnabled", value);
        _settings.Save();
    }

    /// <summary>
    /// True only when the current line has two or more points.
    /// </summary>
    public bool HasCurrentLine => Main.CurrentLinePoints.Count > 1;

    /// <summary>
    /// Pick the export directory. The host opens the folder dialog.
    /// </summary>
    public Func<Task<string?>>? PickFolderAsync { get; set; }

    /// <summary>
    /// Modal yes/no used by the cleanup commands. Returns true for Yes.
    /// The host supplies it.
    /// </summary>
    public Func<string, Task<bool>>? ConfirmAsync { get; set; }

    /// <summary>Modal info/error message.</summary>
    public Func<string, Task>? ShowMessageAsync { get; set; }

    /// <summary>
    /// Both directory commands use HasExportDir as CanExecute, so they are re-evaluated after every
    /// change, including the reset to empty.
    /// </summary>
    partial void OnPoiExportDirectoryChanged(string value)
    {
        _settings.Set("POIExportDirectory", value ?? string.Empty);
        _settings.Save();
        OpenExportDirCommand.NotifyCanExecuteChanged();
        CleanupExportDirCommand.NotifyCanExecuteChanged();
    }

    partial void OnPoiMaxDistanceChanged(int value)
    {
        _settings.Set("POIMaxDistance", value);
        _settings.Save();
    }

    /// <summary>
    /// Choose the export directory.
    /// </summary>
    [RelayCommand]
    private async Task BrowseExportDirAsync()
    {
        if (PickFolderAsync == null) return;
        string? folder = await PickFolderAsync();
        // A cancelled dialog, returning null or empty, keeps the current directory; a new value is
        // saved through OnPoiExportDirectoryChanged.
        if (!string.IsNullOrEmpty(folder))
            PoiExportDirectory = folder;
    }

    /// <summary>
    /// Clear the export directory.
    /// </summary>
    [RelayCommand]
    private void ResetExportDir()
    {
        PoiExportDirectory = string.Empty;
    }

    private bool HasExportDir
    {
        // A whitespace-only path counts as no directory, the same test ExportPoisAsync uses before
        // asking for a folder.
        get { return !string.IsNullOrWhiteSpace(PoiExportDirectory); }
    }

    /// <summary>
    /// Open the export directory, creating it if needed.
    /// </summary>
    [RelayCommand(CanExecute = nameof(HasExportDir))]
    private void OpenExportDir()
    {
        try
        {
            // CreateDirectory leaves an existing folder as it is, so the folder exists before the
            // platform opener shows it; any failure is only logged.
            Directory.CreateDirectory(PoiExportDirectory);
            App.Services?.GetService<IPlatformService>()?
                .OpenFile(PoiExportDirectory);
        }
        catch (Exception ex)
        {
            DebugLog.Write("OpenExportDir failed: " + ex.Message);
        }
    }

    /// <summary>
    /// Confirm, then delete every file of the export directory.
    /// </summary>
    [RelayCommand(CanExecute = nameof(HasExportDir))]
    private async Task CleanupExportDirAsync()
    {
        // A directory that does not exist has nothing to clean, so no confirmation is shown.
        if (!Directory.Exists(PoiExportDirectory)) return;

        // When ConfirmAsync is not set, the deletion runs without asking.
        if (ConfirmAsync != null && !await ConfirmAsync(
                string.Format(Loc.Instance["Poi_ConfirmCleanupDirectory"],
                    PoiExportDirectory)))
            return;

        try
        {
            // Only top-level files are deleted, and subfolders stay. The first failing delete ends
            // the loop, leaving the remaining files, and the error is shown to the user.
            foreach (string file in Directory.EnumerateFiles(PoiExportDirectory))
                File.Delete(file);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"CleanupExportDir failed: {ex}");
            if (ShowMessageAsync != null)
                await ShowMessageAsync(ex.Message);
        }
    }

    /// <summary>Raised by the close buttons.</summary>
    public event Action? CloseRequested;

    /// <summary>
    /// Make the POI visible on the map, select it and center the map on it.
    /// </summary>
    [RelayCommand]
    private void ShowWaypoint(PoiItemViewModel? item)
    {
        if (item == null) return;
        // The map's POI layer is switched on and the POI is added before the lookup, so
        // FindPoiOnMap can find the map-side item to select.
        Main.ArePoisVisibleOnMap = true;
        Main.AddPoisToMap(new[] { item.Poi }, false);
        Main.SelectPoiOnMap(Main.FindPoiOnMap(item.Poi));
        Main.CenterMapAt(item.Latitude, item.Longitude, 13);
    }

    /// <summary>
    /// CanExecute for OpenWebSite with the command parameter; a null item gives false.
    /// </summary>
    private bool CanOpenWebSite(PoiItemViewModel? item) =>
        item?.HasWebSite == true;

    /// <summary>
    /// Open the POI home page.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanOpenWebSite))]
    private void OpenWebSite(PoiItemViewModel? item)
    {
        // Checked again because Execute can be called without going through CanExecute first.
        if (item is not { HasWebSite: true }) return;
        try
        {
            StartPageActionRunner.OpenUrl(
                PoiInfoPopupViewModel.NormalizeUrl(item.WebSite));
        }
        catch (Exception ex)
        {
            DebugLog.Write("PoiExport.OpenWebSite failed: " + ex.Message);
        }
    }

    /// <summary>
    /// Open the street view at the POI location.
    /// </summary>
    [RelayCommand]
    private void OpenStreetViewLocation(PoiItemViewModel? item)
    {
        if (item is not { HasLocation: true }) return;
        try
        {
            System.Globalization.CultureInfo inv =
                System.Globalization.CultureInfo.InvariantCulture;
            // Invariant culture with six decimals keeps a dot separator in any UI culture, e.g.
            // 48.1 and 11.58 become "48.100000,11.580000".
            string pos = item.Latitude.ToString("0.000000", inv) + ","
                         + item.Longitude.ToString("0.000000", inv);
            // The position is passed as the street-view location parameter of a map URL; a failure
            // to launch it is only logged.
            StartPageActionRunner.OpenUrl(
                "https://maps.google.com?cbll=" + pos + "&cbp=11,0,0,0,0&layer=c");
        }
        catch (Exception ex)
        {
            DebugLog.Write("PoiExport.OpenStreetViewLocation failed: "
                           + ex.Message);
        }
    }

    /// <summary>
    /// Open the POI editor and refresh the row afterwards.
    /// </summary>
    [RelayCommand]
    private async Task EditPoiAsync(PoiItemViewModel? item)
    {
        if (item == null) return;
        // The row is refreshed only when the editor reports a change; the entity is reloaded so
        // the row shows what was stored.
        if (await Main.RequestEditPoiAsync(item.Poi))
        {
            // Reflect the edit.
            POI? fresh = Main.Database?.Pois.Get(item.Poi.Id);
            // fresh is null when Main.Database is null, and it is passed on as is.
            item.RefreshFromEntity(fresh);
            // An edit may change the category, so the filter list is rebuilt and reapplied.
            RebuildFilter();
        }
    }

    /// <summary>
    /// Remove the POI from the displayed list and, when it is shown on the
    /// map, from the map.
    /// </summary>
    [RelayCommand]
    private void RemoveFromPois(PoiItemViewModel? item)
    {
        if (item == null) return;
        RemovePoi(item);
        RebuildFilter();
    }

    /// <summary>
    /// Drop the POI from this list and the map, keeping the database.
    /// </summary>
    private void RemovePoi(PoiItemViewModel item)
    {
        // Removed from both lists directly, so the row disappears without re-filtering. The
        // map-side item is looked up by entity instead of assuming it is this row.
        Pois.Remove(item);
        FilteredPois.Remove(item);
        PoiItemViewModel? mapPoi = Main.FindPoiOnMap(item.Poi);
        if (mapPoi != null)
            Main.RemovePoisFromMap(new[] { mapPoi });
    }

    /// <summary>
    /// Drop the POI from this list, the map and — when it is stored — the
    /// database.
    /// </summary>
    private void DeletePoi(PoiItemViewModel item)
    {
        // Only stored POIs are deleted from the database; an unsaved POI, or a missing database,
        // skips that step.
        if (item.IsInDatabase)
            Main.Database?.Pois.Delete(item.Poi.Id, true);
        RemovePoi(item);
    }

    /// <summary>
    /// Confirm, then delete the POI from the list, the map and the database.
    /// </summary>
    [RelayCommand]
    private async Task RemoveFromDatabaseAsync(PoiItemViewModel? item)
    {
        // Without a database the command does nothing, and the row is not removed either.
        if (item == null || Main.Database == null) return;

        // The count passed to the message is 1 because a single POI is deleted.
        if (ConfirmAsync != null && !await ConfirmAsync(
                string.Format(Loc.Instance["Poi_ConfirmDeletePoi"], 1)))
            return;

        try
        {
            DeletePoi(item);
            RebuildFilter();
        }
        catch (Exception ex)
        {
            DebugLog.Write($"RemoveFromDatabase failed: {ex}");
            if (ShowMessageAsync != null)
                await ShowMessageAsync(ex.Message);
        }
    }

    /// <summary>
    /// Refill the POI list from the POIs currently shown on the map.
    /// </summary>
    [RelayCommand]
    private void ReadAllPoisOnMap()
    {
        // Fills the working set with the map's own item view models and, unlike the constructor,
        // does not filter them by location.
        Pois.Clear();
        foreach (PoiItemViewModel poi in Main.PoisOnMap)
            Pois.Add(poi);
        RebuildFilter();
    }

    /// <summary>
    /// Remove all POIs shown in the list (and on the map) without asking;
    /// the database is left untouched.
    /// </summary>
    [RelayCommand]
    private void RemoveAllPoisOnMap()
    {
        // ToList takes a snapshot because RemovePoi changes FilteredPois during the loop. Only
        // filtered rows are removed; POIs hidden by the filter stay.
        foreach (PoiItemViewModel poi in FilteredPois.ToList())
            RemovePoi(poi);
        RebuildFilter();
    }

    /// <summary>
    /// Confirm, then delete all listed POIs, also from the database.
    /// </summary>
    [RelayCommand]
    private async Task DeleteAllPoisOnMapAsync()
    {
        // With no database or no filtered rows, the command does nothing and no confirmation
        // appears.
        if (Main.Database == null || FilteredPois.Count == 0) return;

        if (ConfirmAsync != null && !await ConfirmAsync(
                Loc.Instance["Poi_Warning_DeleteThesePOIsPermanently"]))
            return;

        ProgressInfoManager progress = ProgressInfoManager.Current;
        try
        {
            // Snapshot for the same reason as in RemoveAllPoisOnMap; progress runs from 0 to the
            // snapshot count.
            List<PoiItemViewModel> toDelete = FilteredPois.ToList();
            progress.Open(Loc.Instance["Poi_Progress_DeletingPOIs"],
                0, toDelete.Count, 0, nameof(DeleteAllPoisOnMapAsync));
            int i = 0;
            foreach (PoiItemViewModel poi in toDelete)
            {
                // A cancel stops before the next POI. POIs already deleted stay deleted, and the
                // rest remain listed.
                if (progress.IsCancellationRequested) break;
                progress.Report(Loc.Instance["Poi_Progress_DeletingPOIs"], ++i,
                    nameof(DeleteAllPoisOnMapAsync));
                DeletePoi(poi);
            }
        }
        catch (Exception ex)
        {
            DebugLog.Write($"DeleteAllPoisOnMap failed: {ex}");
            if (ShowMessageAsync != null) await ShowMessageAsync(ex.Message);
        }
        finally
        {
            // Runs after a failure too, so POIs deleted before the error leave the list and the
            // progress display closes.
            await progress.CloseAsync(nameof(DeleteAllPoisOnMapAsync));
            RebuildFilter();
        }
    }

    /// <summary>
    /// Remove the POIs farther than <see cref="PoiMaxDistance"/> from the
    /// current line.
    /// </summary>
    [RelayCommand]
    private void PoiCleanup()
    {
        IReadOnlyList<GeoLocation> route = Main.CurrentLinePoints;
        // An empty line leaves the list untouched.
        if (route.Count == 0) return;
        // The line is thinned by ReducePoints with the argument 10000 before distances are
        // measured, so each POI is compared against the reduced points only.
        IReadOnlyList<GeoLocation> reduced = PoiCorridorSearch.ReducePoints(route, 10000);
        // A POI is removed when its minimum distance exceeds PoiMaxDistance in metres; e.g. with
        // 100 selected, one at 150 m is removed and one at exactly 100 m stays. ToList takes a
        // snapshot because RemovePoi changes Pois, and the database is not touched.
        foreach (PoiItemViewModel poi in Pois
                     .Where(p => PoiCorridorSearch.MinDistanceMeters(
                         p.Location, reduced) > PoiMaxDistance)
                     .ToList())
        {
            RemovePoi(poi);
        }

        RebuildFilter();
    }

    /// <summary>
    /// When the POI list is empty but the map already has POIs, ask to
    /// read them; the prompt appears on every empty open.
    /// </summary>
    public async Task AskToReadAllPoisIfEmptyAsync()
    {
        // Does nothing when the list already has POIs, the map has none, or no confirmation
        // delegate is set.
        if (Pois.Count > 0 || Main.PoisOnMap.Count == 0 || ConfirmAsync == null)
            return;
        if (await ConfirmAsync(Loc.Instance["Poi_Hint_NoPOIsInMapSection"]))
            ReadAllPoisOnMap();
    }

    private bool CanExport
    {
        // Callers must announce changes: ApplyFilter and ExportPoisAsync call
        // NotifyCanExecuteChanged after FilteredPois or IsBusy changes.
        get { return FilteredPois.Count > 0 && !IsBusy; }
    }

    /// <summary>
    /// Export the filtered POIs per category with the chosen procedure.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanExport))]
    private async Task ExportPoisAsync()
    {
        // Captured once; the worker lambda below uses this local's Kind.
        PoiExportProcedureItem? proc = ExportProcedure;
        if (proc == null) return;

        // Pick the directory first if none is set.
        if (string.IsNullOrWhiteSpace(PoiExportDirectory))
        {
            // Without a folder picker, or if it returns nothing usable, the export ends before
            // IsBusy is set.
            if (PickFolderAsync == null) return;
            string? folder = await PickFolderAsync();
            if (string.IsNullOrWhiteSpace(folder)) return;
            PoiExportDirectory = folder;
        }

        // Set before any further awaited work, so CanExport turns false and the command cannot
        // start a second export.
        IsBusy = true;
        ExportPoisCommand.NotifyCanExecuteChanged();

        ProgressInfoManager progress = ProgressInfoManager.Current;
        try
        {
            // The export works on the entities, not the rows; addresses filled in below are
            // written onto these same objects.
            List<POI> pois = FilteredPois.Select(p => p.Poi).ToList();

            // Address filling runs only when it is enabled and a geocoding service is registered;
            // otherwise it is skipped without notice.
            if (IsValidateAddressEnabled
                && App.Services?.GetService<IGeocodingService>() is { } geo)
            {
                // Fill empty addresses via reverse geocoding.
                progress.Open(Loc.Instance["Poi_Progress_ValidatingAddresses"],
                    0, pois.Count, 0, nameof(ExportPoisAsync));
                int n = 0;
                foreach (POI poi in pois)
                {
                    // A cancel stops address filling, but the export still runs with the addresses
                    // found so far.
                    if (progress.IsCancellationRequested) break;
                    progress.Report(
                        Loc.Instance["Poi_Progress_ValidatingAddresses"]
                        + " " + (++n) + "/" + pois.Count, n,
                        nameof(ExportPoisAsync));
                    // Only empty addresses of located POIs are looked up, so existing addresses
                    // are never overwritten. A result without a display name leaves the address
                    // empty.
                    if (string.IsNullOrWhiteSpace(poi.Address)
                        && poi.HasLocation)
                    {
                        try
                        {
                            GeocodingResult? r = await geo.ReverseAsync(
                                poi.Latitude!.Value, poi.Longitude!.Value);
                            if (!string.IsNullOrWhiteSpace(r?.DisplayName))
                                poi.Address = r!.DisplayName!;
                        }
                        catch (Exception ex)
                        {
                            // A failed lookup is logged, and the loop moves on to the next POI.
                            DebugLog.Write("PoiExport: reverse geocoding failed: "
                                           + ex.Message);
                        }
                    }
                }

                await progress.CloseAsync(nameof(ExportPoisAsync));
            }

            // WarningSoundFile is null when the chosen file no longer exists. IsGarminStyleExport
            // is evaluated at this point, reading the device setting.
            PoiExportOptions options = new()
            {
                ExportDirectory = PoiExportDirectory,
                SimpleFilenames = IsSimpleFilenamesEnabled,
                AlarmDistanceMeters = AlarmDistance,
                WarningSoundFile = HasWarningSound ? WarningSound : null,
                TourGuide = IsTourGuideEnabled,
                IconSize = ExportPoiIconSize,
                GarminStyleDescription = IsGarminStyleExport,
                Date = DateTime.Now,
            };

            // The progress maximum is the number of distinct category names, but at least 1, so an
            // empty set still gives a valid range; e.g. POIs in two categories give 2.
            progress.Open(Loc.Instance["Poi_Progress_POIExportStarted"], 0,
                Math.Max(1, pois.Select(PoiExportService.CategoryNameOf)
                                .Distinct()
                                .Count()), 0, nameof(ExportPoisAsync));
            int cat = 0;
            // The export runs on a worker thread. Each category callback posts its report to the
            // UI thread, and cat is incremented there, so only the UI thread touches the counter.
            PoiExportResult result = await Task.Run(() =>
                PoiExportService.ExportPerCategory(
                    pois,
                    proc.Kind,
                    options,
                    name => Dispatcher.UIThread.Post(
                        () => progress.Report(
                            string.Format(
                                Loc.Instance["Poi_Progress_POICategory"], name),
                            ++cat, nameof(ExportPoisAsync)))));

            await progress.CloseAsync(nameof(ExportPoisAsync));

            // The success message uses the file and POI counts returned by the service, then lists
            // the written file names one per line.
            StatusText = string.Format(
                Loc.Instance["Poi_Message_POIsSuccessfullyExported"],
                result.FileCount, result.PoiCount);
            Main.StatusText = StatusText;
            if (ShowMessageAsync != null)
                await ShowMessageAsync(
                    StatusText + Environment.NewLine
                    + string.Join(Environment.NewLine,
                        result.Files.Select(Path.GetFileName)));
        }
        catch (Exception ex)
        {
            DebugLog.Write($"PoiExportViewModel.Export failed: {ex}");
            // Progress is closed here as well, so a failure during validation or export does not
            // leave the progress display open.
            await progress.CloseAsync(nameof(ExportPoisAsync));
            StatusText = string.Format(
                Loc.Instance["Poi_Message_POIExportFailed"], ex.Message);
            if (ShowMessageAsync != null)
                await ShowMessageAsync(StatusText);
        }
        finally
        {
            // Runs on success and failure: it clears the busy flag and re-evaluates the export
            // command so it can run again.
            IsBusy = false;
            ExportPoisCommand.NotifyCanExecuteChanged();
        }
    }

    [RelayCommand]
    private void Close()
    {
        // The view model does not close anything itself; whoever subscribed to CloseRequested
        // does.
        CloseRequested?.Invoke();
    }
}
