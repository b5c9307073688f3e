/*
 * Drives the dialog that edits one map mode's tile-server settings. The constructor picks a
 * baseline from the stored settings, then the catalog defaults, then fresh defaults, and keeps it
 * as `_original`. It seeds each bound field by matching that baseline against fixed option lists.
 * `BuildWorkingCopy` lays the current entries over a clone of `_original`, and `HasChanges`
 * compares the two. OK saves the working copy, Preview saves it at once and shows it on the map,
 * and Cancel writes `_original` back only after a preview. Test fetches one real tile from the
 * entered server and from the chosen base map, and the remaining commands manage the mode's tile
 * cache folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Localization;
using DorsaTia.App.Maps;
using DorsaTia.App.Views;
using DorsaTia.Core.Maps;
using DorsaTia.Core.Models;

namespace DorsaTia.App.ViewModels;

public partial class MapModeEditViewModel : ViewModelBase
{
    /// <summary>
    /// Descriptor of the mode being edited; it supplies the mode key, display name, visibility,
    /// thumbnail asset and whether the mode is custom.
    /// </summary>
    private readonly MapModeDescriptor _mode;
    /// <summary>
    /// Optional map view model; when it is null, Test uses fixed fallback coordinates and no map
    /// refresh or mode switch happens.
    /// </summary>
    private readonly MapViewModel? _map;
    /// <summary>
    /// Snapshot taken when the dialog opens; it is the baseline for HasChanges and the settings
    /// Cancel writes back after a preview.
    /// </summary>
    private readonly MapModeDefaults _original;
    /// <summary>
    /// Set by Preview and never cleared, so once a preview was tried, OK always saves and Cancel
    /// always restores `_original`.
    /// </summary>
    private bool _isPreviewApplied;

    public MapModeEditViewModel(MapModeDescriptor mode, MapViewModel? map)
    {
        _mode = mode;
        _map = map;

        // Baseline fallback chain: the mode's stored settings, else the catalog's factory
        // defaults, else an empty defaults object that carries only the cache folder name and mode
        // number.
        MapModeDefaults baseline = mode.Settings
                                   ?? MapModeCatalog.FactoryDefaults(mode.Mode)
                                   ?? new MapModeDefaults { CacheFolderName = mode.CacheFolderName,
                                                            MapModeEnum = (int)mode.Mode };

        // IsEnabled is set on the clone from the descriptor's current visibility, not from the
        // stored settings, so that value is what any later save writes.
        _original = baseline.Clone();
        _original.IsEnabled = mode.IsVisible;

        // The option lists must exist before the selections below, since each selection is looked
        // up in its list.
        BaseMapModes = BuildBaseMapModes();
        BackgroundColors = BuildBackgroundColors();
        Opacities = BuildOpacities();
        CachingModes = BuildCachingModes();

        _tileServerUriScheme = _original.UriFormat ?? string.Empty;
        // A stored base map number that is not in the list falls back to the first entry, and the
        // working copy then differs from `_original`, so HasChanges is true from the start.
        _selectedBaseMapMode = BaseMapModes.FirstOrDefault(o => (int)o.Value
                                                                == _original.BaseMapMode)
                               ?? BaseMapModes[0];
        // Colours match case-insensitively; a null or unknown stored colour selects the first list
        // entry.
        _selectedBackgroundColor = BackgroundColors.FirstOrDefault(o =>
                                                                       string.Equals(o.Value,
                                                                        _original.BackgroundColor,
                                                                        StringComparison.OrdinalIgnoreCase))
                                   ?? BackgroundColors[0];
        // Picks the nearest opacity step rather than an exact match, e.g. stored 0.33 is 0.02 from
        // 0.35 and 0.03 from 0.30, so "35 %" is selected.
        _selectedOpacity = Opacities.OrderBy(o => Math.Abs(o.Value
                                                           - _original.MapLayerOpacity))
                                    .First();
        // An unknown caching number falls back to the first entry, the value 0.
        _selectedCachingMode = CachingModes.FirstOrDefault(o => o.Value == _original.CachingMode)
                               ?? CachingModes[0];
        // Null strings become empty so the text fields bind to non-null values; BuildWorkingCopy
        // turns blank input back into null.
        _userAgent = _original.UserAgent ?? string.Empty;
        _apiKey = _original.ApiKey ?? string.Empty;
        _isMapLayerLabelsEnabled = _original.IsMapLayerLabelsEnabled;

        // Loaded once; the dialog shows it but never changes it.
        Thumbnail = MapModeChoice.LoadThumbnail(mode.ThumbnailAsset);
    }

    /// <summary>Raised when the dialog should close (after OK, Cancel, etc.).</summary>
    public event Action? CloseRequested;

    /// <summary>Asks the host to present an informational message box.</summary>
    public Func<string, Task>? ShowMessage { get; set; }

    /// <summary>True when the stored settings of this mode were changed.</summary>
    public bool HasChangedStoredSettings { get; private set; }

    public MapModeEnum Mode => _mode.Mode;

    public string DisplayName => _mode.DisplayName;

    public Bitmap? Thumbnail { get; }

    public IReadOnlyList<MapEditOption<BaseMapModeEnum>> BaseMapModes { get; }

    public IReadOnlyList<MapEditOption<string>> BackgroundColors { get; }

    public IReadOnlyList<MapEditOption<double>> Opacities { get; }

    public IReadOnlyList<MapEditOption<int>> CachingModes { get; }

    /// <summary>Background colour only applies to the "No basemap" mode.</summary>
    public bool IsBackgroundColorEnabled => SelectedBaseMapMode.Value
                                            == BaseMapModeEnum.Mercator;

    /// <summary>Folder under which this mode's cached tiles live.</summary>
    public string CacheFolderPath => Path.Combine(TileCacheRoot,
                                                  string.IsNullOrWhiteSpace(_original
                                                                      .CacheFolderName)
                                                      ? _mode.Mode.ToString()
                                                      : _original.CacheFolderName);

    /// <summary>True when at least one cache folder for this mode exists on disk.</summary>
    public bool IsClearCacheAvailable => MapTileTest.CacheFolderToClear(TileCacheRoot,
                                                                        _mode.Mode,
                                                                        _mode.IsCustomMode,
                                                                        _original
                                                                            .CacheFolderName)
                                         != null;

    /// <summary>
    /// Changing the base map also raises a change for IsBackgroundColorEnabled, which depends on
    /// it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsBackgroundColorEnabled))]
    private MapEditOption<BaseMapModeEnum> _selectedBaseMapMode;

    [ObservableProperty]
    private MapEditOption<string> _selectedBackgroundColor;

    /// <summary>
    /// Each edit of the URI text re-evaluates whether TestCommand can run, which needs a non-blank
    /// scheme.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(TestCommand))]
    private string _tileServerUriScheme;

    [ObservableProperty]
    private MapEditOption<double> _selectedOpacity;

    [ObservableProperty]
    private MapEditOption<int> _selectedCachingMode;

    [ObservableProperty]
    private string _userAgent;

    [ObservableProperty]
    private string _apiKey;

    [ObservableProperty]
    private bool _isMapLayerLabelsEnabled;

    /// <summary>Folder holding every mode's cached tiles.</summary>
    public static string TileCacheRoot => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                                       "DorsaTia-Mac",
                                                       "TileCache");

    /// <summary>The settings as currently entered by the user (not yet applied).</summary>
    public MapModeDefaults BuildWorkingCopy()
    {
        // Starting from a clone keeps every field the dialog does not edit, such as IsEnabled and
        // the cache folder name, at its `_original` value.
        MapModeDefaults result = _original.Clone();
        // Blank input is stored as null and other input is trimmed, so "  x  " is saved as "x".
        result.UriFormat = string.IsNullOrWhiteSpace(TileServerUriScheme)
                               ? null
                               : TileServerUriScheme.Trim();
        result.BaseMapMode = (int)SelectedBaseMapMode.Value;
        result.BackgroundColor = SelectedBackgroundColor.Value;
        result.MapLayerOpacity = SelectedOpacity.Value;
        result.CachingMode = SelectedCachingMode.Value;
        result.UserAgent = string.IsNullOrWhiteSpace(UserAgent) ? null : UserAgent.Trim();
        result.ApiKey = string.IsNullOrWhiteSpace(ApiKey) ? null : ApiKey.Trim();
        result.IsMapLayerLabelsEnabled = IsMapLayerLabelsEnabled;
        return result;
    }

    /// <summary>
    /// Compares the working copy with `_original`: null and empty count as equal, colours ignore
    /// case, and opacity differences up to 0.001 are ignored. Text is compared after
    /// BuildWorkingCopy has trimmed it, so adding only surrounding spaces is not a change.
    /// </summary>
    public bool HasChanges
    {
        get
        {
            MapModeDefaults current = BuildWorkingCopy();
            return !string.Equals(current.UriFormat ?? "",
                                  _original.UriFormat ?? "",
                                  StringComparison.Ordinal)
                   || current.BaseMapMode != _original.BaseMapMode
                   || !string.Equals(current.BackgroundColor ?? "",
                                     _original.BackgroundColor ?? "",
                                     StringComparison.OrdinalIgnoreCase)
                   || Math.Abs(current.MapLayerOpacity - _original.MapLayerOpacity) > 0.001
                   || current.CachingMode != _original.CachingMode
                   || !string.Equals(current.UserAgent ?? "",
                                     _original.UserAgent ?? "",
                                     StringComparison.Ordinal)
                   || !string.Equals(current.ApiKey ?? "",
                                     _original.ApiKey ?? "",
                                     StringComparison.Ordinal)
                   || current.IsMapLayerLabelsEnabled != _original.IsMapLayerLabelsEnabled;
        }
    }

    private void Persist(MapModeDefaults settings)
    {
        // A failed save returns quietly, so HasChangedStoredSettings stays unchanged and the map
        // is not refreshed.
        if (!MapModeCatalog.SaveSettings(_mode.Mode, settings))
        {
            return;
        }

        HasChangedStoredSettings = true;

        // Only refreshes the map when it is currently showing this mode; other modes pick up the
        // settings when they are next selected.
        if (_map?.SelectedMode?.Mode == _mode.Mode)
        {
            _map.RefreshModes();
        }
    }

    [RelayCommand]
    private void Ok()
    {
        // When nothing changed and no preview was saved, nothing is written. A dialog opened and
        // closed with OK leaves the stored settings untouched.
        if (HasChanges || _isPreviewApplied)
        {
            Persist(BuildWorkingCopy());
        }

        CloseRequested?.Invoke();
    }

    [RelayCommand]
    private void Cancel()
    {
        // Without a preview nothing was written, so there is nothing to undo.
        if (_isPreviewApplied)
        {
            Persist(_original);
        }

        CloseRequested?.Invoke();
    }

    [RelayCommand]
    private void Preview()
    {
        // The flag is set before the save, so even a failed preview save makes Cancel write
        // `_original` back.
        _isPreviewApplied = true;
        MapModeDefaults working = BuildWorkingCopy();

        // Saves directly instead of through Persist, because a preview always refreshes the map
        // and may also switch its mode.
        if (!MapModeCatalog.SaveSettings(_mode.Mode, working))
        {
            return;
        }

        HasChangedStoredSettings = true;

        if (_map != null)
        {
            // Refreshing first lets the descriptor found next come from the updated AvailableModes
            // list.
            _map.RefreshModes();

            MapModeDescriptor? previewMode = _map.AvailableModes.FirstOrDefault(m => m.Mode
                                                                                    == _mode
                                                                                    .Mode);

            // Switches the map to the edited mode only when another mode is showing, so the
            // preview is visible without re-selecting the current mode.
            if (previewMode != null && _map.SelectedMode?.Mode != _mode.Mode)
            {
                _map.TrySelectMode(previewMode);
            }
        }
    }

    /// <summary>
    /// Gate for TestCommand; re-evaluated whenever TileServerUriScheme changes.
    /// </summary>
    private bool CanTest() => !string.IsNullOrWhiteSpace(TileServerUriScheme);

    [RelayCommand(CanExecute = nameof(CanTest))]
    private async Task TestAsync()
    {
        string? error = null;

        try
        {
            // Uses the map's centre when a map is present, otherwise fixed coordinates, and tests
            // the tile covering that point at zoom 10.
            double latitude = _map?.CenterLatitude ?? 48.14;
            double longitude = _map?.CenterLongitude ?? 11.58;
            (int tileX, int tileY) = MapTileTest.TileFor(latitude, longitude, 10);

            // Tests the scheme and API key as currently entered, not the saved ones, so unsaved
            // edits can be checked before OK.
            string url = MapApiKeys.BuildTileUrl(TileServerUriScheme,
                                                 string.IsNullOrWhiteSpace(ApiKey)
                                                     ? null
                                                     : ApiKey.Trim(),
                                                 "de");
            // The overlay tile is probed first; the base map tile is probed only if the overlay
            // succeeded, so the first failure is the one reported.
            error = await ProbiereAsync(MapTileTest.BuildTileUri(url, tileX, tileY, 10));

            if (error == null)
            {
                string? baseUriFormat = BaseMapLayers.GetRawUriFormat(SelectedBaseMapMode.Value);

                // When the selected base map yields no raw URI format, only the overlay tile is
                // probed.
                if (!string.IsNullOrEmpty(baseUriFormat))
                {
                    string baseUrl = MapApiKeys.BuildTileUrl(baseUriFormat, null, "de");
                    error = await ProbiereAsync(MapTileTest.BuildTileUri(baseUrl,
                                                                         tileX,
                                                                         tileY,
                                                                         10));
                }
            }
        }
        catch (Exception ex)
        {
            // Exceptions thrown while building the URLs end up here and are shown as the error
            // detail.
            error = ex.Message;
        }

        // Failures show the generic failure text followed by a blank line and the specific reason.
        string message = error == null
                             ? Loc.Instance["Sucess_TestingConfiguredMapModeSucceeded"]
                             : $"{Loc.Instance["Error_TestingConfiguredMapModeFailed"]}\n\n{error}";

        // Without a host callback the test result is not shown anywhere.
        if (ShowMessage != null)
        {
            await ShowMessage(message);
        }
    }

    /// <summary>
    /// One client is shared by every probe; its own five-second timeout matches the per-request
    /// token below.
    /// </summary>
    private static readonly System.Net.Http.HttpClient Http
        = new() { Timeout = TimeSpan.FromSeconds(5) };

    /// <summary>Returns null on success, or an error description.</summary>
    private async Task<string?> ProbiereAsync(Uri? uri)
    {
        // A tile URI that could not be built gets the generic failure text.
        if (uri == null)
        {
            return Loc.Instance["Error_TestingConfiguredMapModeFailed"];
        }

        try
        {
            using System.Net.Http.HttpRequestMessage request = new(System.Net.Http.HttpMethod
                                                                      .Get,
                                                                  uri);
            // When no effective user agent results, the request goes out without a User-Agent
            // header.
            string? userAgent = MapTileUserAgent.Effective(UserAgent);

            if (userAgent != null)
            {
                request.Headers.TryAddWithoutValidation("User-Agent", userAgent);
            }

            using CancellationTokenSource cts = new(TimeSpan.FromSeconds(5));
            using System.Net.Http.HttpResponseMessage response
                = await Http.SendAsync(request, cts.Token);
            // Any non-success status throws here and is reported through the general catch with
            // the innermost message.
            response.EnsureSuccessStatusCode();
            // The body is read into memory and must decode to a bitmap with nonzero width to count
            // as success; the whole exchange runs against the same five-second token.
            byte[] bytes = await response.Content.ReadAsByteArrayAsync(cts.Token);
            using MemoryStream stream = new(bytes);
            using Bitmap bitmap = new(stream);
            if (bitmap.PixelSize.Width > 0)
            {
                return null;
            }

            return Loc.Instance["Error_TestingConfiguredMapModeFailed"];
        }
        catch (OperationCanceledException)
        {
            // Catches the token's timeout and the client's timeout alike, since both surface as
            // OperationCanceledException.
            return Loc.Instance["Error_TileServerDidNotRespondInTime"];
        }
        catch (Exception ex)
        {
            // Walks to the innermost exception because wrapped network errors usually carry the
            // specific reason only at the bottom.
            Exception cur = ex;

            while (cur.InnerException != null)
            {
                cur = cur.InnerException;
            }

            return cur.Message;
        }
    }

    /// <summary>
    /// Whether the command can run is read from the disk state through IsClearCacheAvailable when
    /// it is evaluated.
    /// </summary>
    [RelayCommand(CanExecute = nameof(IsClearCacheAvailable))]
    private void ClearCache()
    {
        // Uses the same folder lookup as IsClearCacheAvailable, so the command does nothing when
        // no folder is found.
        string? folder = MapTileTest.CacheFolderToClear(TileCacheRoot,
                                                        _mode.Mode,
                                                        _mode.IsCustomMode,
                                                        _original.CacheFolderName);

        if (folder == null)
        {
            return;
        }

        // Deletes the mode's folder and its sibling with the "_base" suffix; each deletion is
        // tried separately, so failing on one still tries the other.
        foreach (string target in new[] { folder, folder + "_base" })
        {
            try
            {
                if (Directory.Exists(target))
                {
                    Directory.Delete(target, true);
                }
            }
            catch (Exception ex)
            {
                // Delete failures are only traced; the user gets no message.
                System.Diagnostics.Trace.WriteLine($"MapModeEditViewModel.ClearCache '{target}': {ex.Message}");
            }
        }

        // Refreshes the map only when it shows this mode, so tiles are fetched again instead of
        // read from the deleted cache.
        if (_map?.SelectedMode?.Mode == _mode.Mode)
        {
            _map.RefreshModes();
        }
    }

    [RelayCommand]
    private void BrowseCacheFolder()
    {
        try
        {
            // Creates the folder first so the shell can open it even before any tile has been
            // cached.
            Directory.CreateDirectory(CacheFolderPath);
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(CacheFolderPath)
                                              {
                                                  UseShellExecute = true,
                                              });
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"MapModeEditViewModel.BrowseCacheFolder failed: {ex.Message}");
        }
    }

    [RelayCommand]
    private void ShowHelp()
        => Helpers.Hilfe.Oeffne("https://www.maps-help.example/custom-maps");

    [RelayCommand]
    private void ShowTileHelp()
        => OpenUrl("https://openglobus.org/examples/examples/canvasTiles/canvasTiles.html");

    /// <summary>
    /// Hands the URL to the operating system's default handler; failures are only traced.
    /// </summary>
    private static void OpenUrl(string url)
    {
        try
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url)
                                              {
                                                  UseShellExecute = true,
                                              });
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"MapModeEditViewModel.OpenUrl failed: {ex.Message}");
        }
    }

    /// <summary>
    /// The list order matters: the first entry, Mercator, is the constructor's fallback for an
    /// unknown stored value.
    /// </summary>
    private static IReadOnlyList<MapEditOption<BaseMapModeEnum>> BuildBaseMapModes()
    {
        Loc t = Loc.Instance;

        return new List<MapEditOption<BaseMapModeEnum>>
               {
                   new(BaseMapModeEnum.Mercator,
                       t["RoadTypeEnum_MercatorNoBasemap"]),
                   new(BaseMapModeEnum.OpenStreetMap,
                       t["RoadTypesEnum_OpenStreetMapOSM"]),
                   new(BaseMapModeEnum.AzureRoad,
                       t["BaseMapModes_AzureRoadmap"]),
                   new(BaseMapModeEnum.AzureSatellite,
                       t["BaseMapModes_AzureSatelliteMap"]),
                   new(BaseMapModeEnum.HereStandard,
                       t["BaseMapModes_HEREStandard"]),
                   new(BaseMapModeEnum.HereRoad,
                       t["BaseMapModes_HERERoadmap"]),
                   new(BaseMapModeEnum.HereSatellite,
                       t["BaseMapModes_HERESatelliteMap"]),
                   new(BaseMapModeEnum.World,
                       t["BaseMapModes_WorldBasemap"]),
                   new(BaseMapModeEnum.HillShading,
                       t["BaseMapModes_HillshadingBasemap"]),
                   new(BaseMapModeEnum.Ocean,
                       t["BaseMapModes_OceanBasemap"]),
                   new(BaseMapModeEnum.Dark,
                       t["BaseMapModes_DarkBasemap"]),
                   new(BaseMapModeEnum.GoogleRoad,
                       t["BaseMapModes_GoogleRoadmap"]),
               };
    }

    /// <summary>
    /// The first entry is the fallback for a null or unknown stored colour; each value is an ARGB
    /// hex string.
    /// </summary>
    private static IReadOnlyList<MapEditOption<string>> BuildBackgroundColors()
    {
        Loc t = Loc.Instance;

        return new List<MapEditOption<string>>
               {
                   new("#FF808080", t["BackgroundColors_NeutralGray"]),
                   new("#FF00FF00", t["Text_ColorGreen"]),
                   new("#FF0000FF", t["Text_ColorBlue"]),
                   new("#FFFF00FF", t["BackgroundColors_Magenta"]),
                   new("#FFFF0000", t["Text_ColorRed"]),
                   new("#FFFFFFFF", t["BackgroundColors_White"]),
                   new("#FF000000", t["BackgroundColors_Black"]),
               };
    }

    /// <summary>
    /// Steps from 100 % down to 10 % in fives, 19 entries, then adds 0 %, giving 20 entries with no
    /// 5 % step. A stored 0.04 therefore selects 0 %.
    /// </summary>
    private static IReadOnlyList<MapEditOption<double>> BuildOpacities()
    {
        List<MapEditOption<double>> result = new();

        for (int percent = 100; percent >= 10; percent -= 5)
        {
            result.Add(new MapEditOption<double>(percent / 100.0, $"{percent} %"));
        }

        result.Add(new MapEditOption<double>(0, "0 %"));
        return result;
    }

    /// <summary>
    /// The numbers 0 to 2 are what gets stored in CachingMode; 0 is the fallback for unknown stored
    /// values.
    /// </summary>
    private static IReadOnlyList<MapEditOption<int>> BuildCachingModes()
    {
        Loc t = Loc.Instance;

        return new List<MapEditOption<int>>
               {
                   new(0, t["CachingModes_NoCaching"]),
                   new(1, t["CachingModes_WhenTileIsRequested"]),
                   new(2, t["CachingModes_FullBackgroundCaching"]),
               };
    }
}
