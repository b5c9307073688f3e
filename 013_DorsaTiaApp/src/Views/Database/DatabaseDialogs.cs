/*
 * Builds the database-related windows and their view models, wires the view-model callback
 * properties to file pickers, message boxes and nested dialogs, and shows each window modally over
 * an owner. Nested dialogs opened from a dialog are owned by that dialog's window rather than by
 * the original caller, so they stack on top of it. After the lookup editor closes, the bitmap
 * cache is invalidated and the main window's view model reloads the POIs on the map. Settings
 * remember the last picture folder and provide home coordinates, and validation progress goes
 * through the shared ProgressInfoManager under one instance name.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Microsoft.Extensions.DependencyInjection;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Database;
using DorsaTia.App.ViewModels;
using DorsaTia.App.ViewModels.Database;
using DorsaTia.Core.Models;
using DorsaTia.Core.Services;
using DorsaTia.Data;
using DorsaTia.Data.Entities;

namespace DorsaTia.App.Views.Database;

/// <summary>
/// Öffnet die POI-Datenbank-Dialoge.
/// Datei-Auswahl läuft über den StorageProvider des jeweiligen Fensters.
/// </summary>
public static class DatabaseDialogs
{
    /// <summary>
    /// Instance key used by every ProgressInfoManager Open, Report and Close call in this class, so
    /// the validation dialog's close callback and ManagerProgress address the same progress entry.
    /// </summary>
    private const string ProgressInstance = "DatabaseDialogs";

    /// <summary>
    /// Editiert einen vorhandenen oder einen neuen POI.
    /// </summary>
    public static async Task<bool> ShowPoiEditAsync(Window owner, TdDatabase db, POI poi)
    {
        // Settings are optional: if the lookup throws, the error is logged and null flows on, so
        // the picture folder and home coordinates fall back to their defaults.
        ISettingsService? settings = null;
        try { settings = App.Services.GetService<ISettingsService>(); }
        catch (Exception ex) { DebugLog.Write($"ShowPoiEdit: settings unavailable: {ex.Message}"); }

        var vm = new PoiEditViewModel(db, poi, settings);
        var window = new PoiEditView(vm);

        // The lambdas ignore their argument and pass the edit window as owner, so the lookup
        // editor opens modally above the POI editor and returns its (ok, id) tuple.
        vm.EditTypesAsync = async _ => await ShowLookupEditorAsync(window, db, PoiLookupKind.Type, poi);
        vm.EditCategoriesAsync = async _ => await ShowLookupEditorAsync(window, db, PoiLookupKind.Category, poi);
        vm.PickPictureAsync = () => PickPoiPictureAsync(window, settings);
        vm.ViewPicture = path => ShowPictureWindow(window, path);
        vm.ShowMessageAsync = (m, t) => MessageBox.ShowAsync(window, m, t, MessageBoxIcon.Error);
        vm.EditLocationAsync = (lat, lon) => PickLocationAsync(window, settings, lat, lon);

        // The bool comes from whatever the view closes with; in Avalonia, closing without a result
        // yields false.
        return await window.ShowDialog<bool>(owner);
    }

    private static async Task<string?> PickPoiPictureAsync(Window owner, ISettingsService? settings)
    {
        var startFolder = settings?.Get<string>("LastJpgFolder", null);
        // The stored folder is used only if it still exists; otherwise the picker starts in the
        // user's Pictures folder.
        if (string.IsNullOrEmpty(startFolder) || !Directory.Exists(startFolder))
            startFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);

        var options = new FilePickerOpenOptions
        {
            Title = Loc.Instance["Db_Title_ImportPictureAsPOI"],
            AllowMultiple = false,
            FileTypeFilter = new[]
            {
                new FilePickerFileType("Photos") { Patterns = new[] { "*.jpg" } },
                new FilePickerFileType("Apple iOS") { Patterns = new[] { "*.heic", "*.HEIC" } }
            }
        };
        // A failed folder lookup only leaves the suggested location unset; the picker still opens.
        try { options.SuggestedStartLocation = await owner.StorageProvider.TryGetFolderFromPathAsync(startFolder); }
        catch (Exception ex) { DebugLog.Write($"PickPoiPicture: start folder failed: {ex.Message}"); }

        // Cancelling gives an empty list, so picked and path are null; TryGetLocalPath also
        // returns null for items without a local file path.
        var picked = (await owner.StorageProvider.OpenFilePickerAsync(options)).FirstOrDefault();
        var path = picked?.TryGetLocalPath();
        // Only a successful pick that has a directory part updates LastJpgFolder, and the setting
        // is saved at once.
        if (!string.IsNullOrEmpty(path) && settings != null)
        {
            var dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
            {
                settings.Set("LastJpgFolder", dir);
                settings.Save();
            }
        }
        return path;
    }

    private static async Task<(bool ok, double latitude, double longitude)> PickLocationAsync(
        Window owner, ISettingsService? settings, double? currentLat, double? currentLon)
    {
        var geocoding = App.Services.GetRequiredService<IGeocodingService>();
        // These fallback coordinates are used when settings are missing or the key is unset.
        var homeLat = settings?.Get<double>("HomeLatitude", 48.14) ?? 48.14;
        var homeLon = settings?.Get<double>("HomeLongitude", 11.58) ?? 11.58;
        // The POI's own position takes precedence; a POI without coordinates starts the search at
        // home.
        var lat = currentLat ?? homeLat;
        var lon = currentLon ?? homeLon;

        var vm = new LocationSearchViewModel(geocoding, lat, lon, settings)
        {
            WaypointLabel = Loc.Instance["Db_Text_POI"]
        };
        var window = new LocationSearchWindow(vm, lat, lon, homeLat, homeLon);
        // On cancel the starting coordinates come back with ok false, so the caller can tell that
        // nothing was chosen.
        if (!await window.ShowDialog<bool>(owner))
            return (false, lat, lon);

        var result = vm.ResultLocation;
        return (true, result.Latitude, result.Longitude);
    }

    /// <summary>
    /// Verwaltet POI-Types oder -Categories.
    /// Liefert das Dialogergebnis und bei OK die ID des gewählten Eintrags, sonst null.
    /// </summary>
    public static async Task<(bool ok, int? newLookupId)> ShowLookupEditorAsync(Window owner, TdDatabase db, PoiLookupKind kind, POI? poi = null)
    {
        // poi is null when called from ShowChangeLookupAsync, which edits the lookup lists without
        // a specific POI.
        var vm = new PoiLookupEditViewModel(db, kind, poi);
        var window = new PoiLookupEditView(vm);
        vm.ConfirmAsync = (m, t) => MessageBox.ConfirmOkCancelAsync(window, m, t, MessageBoxIcon.Error);
        vm.ShowMessageAsync = (m, t) => MessageBox.ShowAsync(window, m, t, MessageBoxIcon.Error);
        // The filter comes from a localized Windows-style string and is converted by
        // ParseWindowsFilter.
        vm.PickIconFileAsync = () => PickFileAsync(window, vm.SelectIconTitle,
            ParseWindowsFilter(Loc.Instance["Db_Text_FilterBitmapPngBmpAllFiles"]));
        vm.PickIconFromLibraryAsync = () => DatabaseDialogs.ShowIconSelectorAsync(window);
        vm.NewItemAsync = existing => DatabaseDialogs.ShowNewLookupItemAsync(
            window, Loc.Instance[kind == PoiLookupKind.Type ? "Db_Text_NewPOIType" : "Db_Text_NewPOICategory"], existing);

        // Cache invalidation and the map refresh below run whether the dialog ended with OK or
        // not.
        var ok = await window.ShowDialog<bool>(owner);
        PathToBitmapConverter.Invalidate(null);
        DatabaseDialogs.RefreshPoisOnMap();
        // The selected lookup ID is returned only on OK; a cancel yields (false, null).
        return (ok, ok ? vm.CurrentPoiLookupId : null);
    }

    /// <summary>
    /// Lädt die POIs auf der Karte des Hauptfensters neu aus der Datenbank.
    /// </summary>
    private static void RefreshPoisOnMap()
    {
        try
        {
            // The main window is reached through the desktop lifetime; under another lifetime, or
            // when its DataContext is not a MainWindowViewModel, main is null and nothing is
            // refreshed. Any exception is logged and does not reach the dialog flow.
            var main = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)
                ?.MainWindow?.DataContext as MainWindowViewModel;
            main?.RefreshPoisOnMapFromDatabase();
        }
        catch (Exception ex) { DebugLog.Write($"DatabaseDialogs.RefreshPoisOnMap failed: {ex.Message}"); }
    }

    /// <summary>
    /// Wählt für mehrere POIs einen neuen Type bzw. eine neue Category aus.
    /// Liefert die Anzahl aktualisierter POIs.
    /// </summary>
    public static async Task<int> ShowChangeLookupAsync(Window owner, TdDatabase db, PoiLookupKind kind, IReadOnlyList<POI> selected)
    {
        var vm = new ChangePoiLookupViewModel(db, kind, selected);
        var window = new ChangePoiLookupDialog(vm);
        vm.ConfirmAsync = (m, t) => MessageBox.ConfirmAsync(window, m, t, MessageBoxIcon.Warning);
        vm.ShowMessageAsync = (m, t) => MessageBox.ShowAsync(window, m, t, MessageBoxIcon.Warning);
        // The lookup editor opened from here has no POI and is owned by the change dialog.
        vm.EditLookupsAsync = () => ShowLookupEditorAsync(window, db, kind, null);
        // The dialog returns no value; the result is read from the view model after it closes.
        await window.ShowDialog(owner);
        return vm.UpdatedCount;
    }

    /// <summary>
    /// Überprüft die gewählten POIs. Liefert true, wenn sich etwas geändert hat.
    /// </summary>
    public static async Task<bool> ShowValidatePoisAsync(Window owner, TdDatabase db, IReadOnlyList<POI> selected, MainWindowViewModel main)
    {
        // Geocoding and road-name resolution are both optional; if resolution throws, null is
        // passed to the view model.
        IGeocodingService? geocoding = null;
        try { geocoding = App.Services.GetService<IGeocodingService>(); }
        catch (Exception ex) { DebugLog.Write($"ValidatePois: geocoding unavailable: {ex.Message}"); }
        IRoadNameResolver? roads = null;
        try { roads = App.Services.GetService<IRoadNameResolver>(); }
        catch (Exception ex) { DebugLog.Write($"ValidatePois: road name resolver unavailable: {ex.Message}"); }

        var vm = new ValidatePoisViewModel(db, selected, geocoding, main.Elevation, roads);
        var window = new ValidatePoisDialog(vm);
        vm.ShowMessageAsync = (m, t) => MessageBox.ShowAsync(window, m, t, MessageBoxIcon.Error);
        // Progress and the close callback share ProgressInstance; closing is skipped when the
        // manager is not open.
        vm.Progress = new ManagerProgress();
        vm.CloseProgressAsync = () => ProgressInfoManager.Current.IsOpen
            ? ProgressInfoManager.Current.CloseAsync(ProgressInstance)
            : Task.CompletedTask;
        await window.ShowDialog(owner);
        // Any change to at least one POI makes this true.
        return vm.ChangedCount > 0;
    }

    /// <summary>
    /// Fortschrittsinfo der Datenbankverwaltung über den globalen ProgressInfoManager.
    /// </summary>
    public sealed class ManagerProgress : IDatabaseProgress
    {
        /// <summary>
        /// The maximum is clamped to at least 1, e.g. Open("x", 0) opens a range of 0 to 1 with the
        /// value at 0.
        /// </summary>
        public void Open(string text, int maximum) =>
            ProgressInfoManager.Current.Open(text, 0, Math.Max(1, maximum), 0, ProgressInstance);

        public void Report(string text, int value) =>
            ProgressInfoManager.Current.Report(text, value, ProgressInstance);

        /// <summary>
        /// Cancellation is read from the global manager, not per instance.
        /// </summary>
        public bool IsCancellationRequested => ProgressInfoManager.Current.IsCancellationRequested;

        /// <summary>
        /// Returns a completed task when nothing is open, so calling this after the dialog's own
        /// close has no effect.
        /// </summary>
        public Task CloseAsync() => ProgressInfoManager.Current.IsOpen
            ? ProgressInfoManager.Current.CloseAsync(ProgressInstance)
            : Task.CompletedTask;
    }

    /// <summary>Umbenennen eines POI-Types bzw. einer POI-Category.</summary>
    public static Task<string?> ShowRenameAsync(Window owner, string title, string currentName)
        => new RenamePoiDialog(title, currentName).ShowDialog<string>(owner);

    /// <summary>Icon-Auswahl.</summary>
    public static Task<string?> ShowIconSelectorAsync(Window owner)
        => new IconSelectorView().ShowDialog<string>(owner);

    /// <summary>
    /// Type/Category hinzufügen: vom Benutzer vergebener Name plus Bitmap.
    /// </summary>
    public static Task<(string name, string bitmapFile)?> ShowNewLookupItemAsync(Window owner,
        string title, IReadOnlyList<string> existingNames)
        => new NewPoiItemDialog(title, existingNames).ShowDialog<(string name, string bitmapFile)?>(owner);

    /// <summary>
    /// Zeigt den Datenbank-Anzeiger.
    /// </summary>
    public static void ShowDatabaseViewer(Window owner, TdDatabase db)
        => DatabaseViewerView.ShowFor(owner, db);

    /// <summary>
    /// Track/Area/Image hinzufügen.
    /// Liefert die Aktion oder null (Abbrechen).
    /// </summary>
    public static Task<AddRouteToDatabaseAction?> ShowAddRouteToDatabaseAsync(Window owner, string routeName)
        => new AddRouteToDatabaseView(routeName).ShowDialog<AddRouteToDatabaseAction?>(owner);

    /// <summary>
    /// Mehrere Routen-Dateien hinzufügen. Liefert die Aktion oder null (Abbrechen).
    /// </summary>
    public static Task<AddRouteToDatabaseAction?> ShowAddRoutesToDatabaseAsync(Window owner)
        => new AddRoutesToDatabaseView().ShowDialog<AddRouteToDatabaseAction?>(owner);

    /// <summary>Datei-Auswahldialog.</summary>
    public static async Task<string?> PickFileAsync(Window owner, string title, params (string name, string[] patterns)[] filters)
    {
        var provider = owner.StorageProvider;
        // Unlike PickFilesAsync, no start location is suggested, so the platform chooses one.
        var options = new FilePickerOpenOptions
        {
            Title = title,
            AllowMultiple = false,
            FileTypeFilter = filters.Select(f => new FilePickerFileType(f.name) { Patterns = f.patterns }).ToList()
        };
        var picked = (await provider.OpenFilePickerAsync(options)).FirstOrDefault();
        return picked?.TryGetLocalPath();
    }

    /// <summary>Mehrfach-Dateiauswahl.</summary>
    public static async Task<IReadOnlyList<string>> PickFilesAsync(Window owner, string title, string startFolder, params (string name, string[] patterns)[] filters)
    {
        var options = new FilePickerOpenOptions
        {
            Title = title,
            AllowMultiple = true,
            FileTypeFilter = filters.Select(f => new FilePickerFileType(f.name) { Patterns = f.patterns }).ToList()
        };
        if (!string.IsNullOrWhiteSpace(startFolder))
        {
            try { options.SuggestedStartLocation = await owner.StorageProvider.TryGetFolderFromPathAsync(startFolder); }
            catch (Exception ex) { DebugLog.Write($"DatabaseDialogs.PickFilesAsync: Startordner '{startFolder}' nicht nutzbar: {ex.Message}"); }
        }
        var picked = await owner.StorageProvider.OpenFilePickerAsync(options);
        // Items without a local path are dropped; a cancelled picker gives an empty list.
        return picked.Select(f => f.TryGetLocalPath()).Where(p => !string.IsNullOrEmpty(p)).Select(p => p!).ToList();
    }

    /// <summary>Zerlegt einen Windows-Filterstring wie "Bilder|*.png;*.bmp|Alle|*.*" in Platform.Storage-Filter.</summary>
    public static (string name, string[] patterns)[] ParseWindowsFilter(string filter)
    {
        // An empty or whitespace filter gives an empty array, so the picker shows no type filter.
        if (string.IsNullOrWhiteSpace(filter))
            return Array.Empty<(string, string[])>();
        var parts = filter.Split('|');
        var result = new List<(string name, string[] patterns)>();
        // Segments are read as name/pattern pairs. For "Bilder|*.png;*.bmp|Alle|*.*" there are 4
        // parts: i=0 yields ("Bilder", [*.png, *.bmp]) and i=2 yields ("Alle", [*.*]). For
        // "A|*.x|B" only i=0 runs, and the unpaired "B" is ignored.
        for (var i = 0; i + 1 < parts.Length; i += 2)
        {
            var name = parts[i].Trim();
            var patterns = parts[i + 1].Split(';', StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Trim()).Where(p => p.Length > 0).ToArray();
            // Pairs with a blank name or no non-blank pattern are skipped, e.g. "|*.png" or
            // "Bilder| ; ".
            if (name.Length > 0 && patterns.Length > 0)
                result.Add((name, patterns));
        }
        return result.ToArray();
    }

    /// <summary>Zeigt ein POI-Bild in einem eigenen Fenster.</summary>
    public static void ShowPictureWindow(Window owner, string path)
    {
        try
        {
            // Invalidating first makes Load read the file again instead of returning a cached
            // bitmap, so edits on disk show up; if loading yields null, no window opens.
            PathToBitmapConverter.Invalidate(path);     // frisch von Platte
            var bitmap = PathToBitmapConverter.Load(path);
            if (bitmap == null) return;
            // The window is sized to the image plus a margin and capped: a 600x400 image gives
            // 640x460, and a 2000x1500 image gives 1000x800, with Uniform stretch scaling it down
            // to fit.
            var window = new Window
            {
                Title = System.IO.Path.GetFileName(path),
                Width = Math.Min(1000, bitmap.PixelSize.Width + 40),
                Height = Math.Min(800, bitmap.PixelSize.Height + 60),
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Background = Avalonia.Media.Brush.Parse("#202020"),
                Content = new Image { Source = bitmap, Stretch = Avalonia.Media.Stretch.Uniform, Margin = new Avalonia.Thickness(10) }
            };
            // Shown non-modally, so the method returns immediately and the owner stays usable.
            window.Show(owner);
        }
        catch (Exception ex) { DebugLog.Write($"DatabaseDialogs.ShowPictureWindow failed: {ex.Message}"); }
    }
}
