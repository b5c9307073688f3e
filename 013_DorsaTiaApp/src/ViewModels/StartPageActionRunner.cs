/*
 * Decides whether a configurable start-page action may run in the current application state and
 * whether the start page should close around it, then carries the action out. RunAsync first
 * checks CanRun, then resolves the main window from the owner or from the owner's own owner. It
 * dispatches on the action kind to the main view model, the main window, dialogs or the helpers
 * below, which open addresses, load GPX files and store a home location in settings.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Microsoft.Extensions.DependencyInjection;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Platform;
using DorsaTia.App.Services;
using DorsaTia.App.Views;
using DorsaTia.Core.Export;
using DorsaTia.Core.Models;
using DorsaTia.Core.Services;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Führt die vom Nutzer konfigurierbaren Startseiten-Aktionen aus.
/// </summary>
public static class StartPageActionRunner
{
    /// <summary>
    /// Default closing behaviour per kind: the dialog-style kinds listed here leave the start page
    /// open. Cloud services close it only outside the free edition, where a purchase prompt is
    /// shown instead. Every other kind closes it.
    /// </summary>
    public static bool ClosesStartPage(StartPageActionKind kind) => kind switch
    {
        StartPageActionKind.AddLicense or
        StartPageActionKind.NavigationDevices or
        StartPageActionKind.Shortcuts or
        StartPageActionKind.DefineLocation or
        StartPageActionKind.Close => false,
        StartPageActionKind.CloudServices => !MainWindowViewModel.IsFreeEdition,
        _ => true
    };

    /// <summary>
    /// A non-null CloseStartPage on the action overrides the per-kind default.
    /// </summary>
    public static bool ClosesStartPage(StartPageActionViewModel action) =>
        action.CloseStartPage ?? ClosesStartPage(action.Kind);

    /// <summary>
    /// Only JumpStart is flagged to close once its action has finished.
    /// </summary>
    public static bool ClosesAfterAction(StartPageActionKind kind) =>
        kind == StartPageActionKind.JumpStart;

    /// <summary>
    /// The main window is either the owner itself or, when the owner is a child window, the window
    /// that owns it; it is null if neither is a MainWindow.
    /// </summary>
    public static bool CanRun(StartPageActionViewModel action, Window owner, MainWindowViewModel? main) =>
        CanRun(action, owner as MainWindow ?? (owner.Owner as MainWindow), main);

    public static bool CanRun(StartPageActionViewModel action, MainWindow? mainWindow, MainWindowViewModel? main)
    {
        // Several view-switching kinds need an advanced user profile and are refused while an
        // animation, a video render or quick routing is active. Street view is allowed in offline
        // mode only if it is already active. Kinds not listed here can always run.
        var advanced = UserProfileService.Instance.AtLeastAdvanced;
        return action.Kind switch
        {
            StartPageActionKind.StreetView =>
                mainWindow != null && main != null && advanced &&
                (!main.Map.IsOfflineModeActive || main.IsStreetViewActive) &&
                !main.IsAnimationActive && !main.IsRenderVideoActive &&
                !main.QuickRouting.IsActive && !main.IsSettingsVisible,
            StartPageActionKind.DatabaseView =>
                main?.Database != null && !main.IsDatabaseViewActive &&
                !main.IsAnimationActive && !main.IsRenderVideoActive && !main.QuickRouting.IsActive,
            StartPageActionKind.CacheExplorer =>
                main != null && advanced && !main.IsCacheExplorerViewActive &&
                !main.IsAnimationActive && !main.IsRenderVideoActive && !main.QuickRouting.IsActive,
            StartPageActionKind.SmartFolders =>
                main != null && advanced && !main.IsSmartFoldersViewActive &&
                !main.IsAnimationActive && !main.IsRenderVideoActive && !main.QuickRouting.IsActive,
            StartPageActionKind.HotelSearch =>
                mainWindow != null && mainWindow.KannHotelsucheOeffnen() &&
                main?.QuickRouting.IsActive != true,
            StartPageActionKind.UsbImport =>
                mainWindow != null && main != null && !main.IsAnimationActive && !main.IsSettingsVisible,
            StartPageActionKind.AddGpxFile =>
                main != null && !main.IsAnimationActive && !main.IsRenderVideoActive,
            StartPageActionKind.CloudServices =>
                MainWindowViewModel.IsFreeEdition || (mainWindow != null && main != null && !main.Map.IsOfflineModeActive),
            StartPageActionKind.GoogleEarth or
            StartPageActionKind.GoogleMaps or
            StartPageActionKind.GeoCaching or
            StartPageActionKind.Terrain3D => mainWindow != null,
            _ => true
        };
    }

    /// <summary>
    /// Führt die Aktion aus. Gibt false zurück, wenn sie in diesem
    /// Zustand nicht ausgeführt werden kann.
    /// </summary>
    public static async Task<bool> RunAsync(StartPageActionViewModel action, Window owner, MainWindowViewModel? main, ISettingsService? settings)
    {
        // Returning false lets the caller tell a refused action apart from one that ran; every
        // other path returns true, except hotel search.
        if (!CanRun(action, owner, main))
        {
            return false;
        }

        var mainWindow = owner as MainWindow ?? (owner.Owner as MainWindow);
        switch (action.Kind)
        {
            case StartPageActionKind.OpenSettings:
                main?.OpenSettings(action.SettingsSection);
                break;
            case StartPageActionKind.AddLicense:
                // The command's own CanExecute is checked, so the licence command is not executed
                // while it is disabled.
                if (main?.ManageLicenseCommand.CanExecute(null) == true) main.ManageLicenseCommand.Execute(null);
                break;
            case StartPageActionKind.NavigationDevices:
                // Needs both the profile store from the service container and settings; if either
                // is missing the action does nothing but still reports success.
                if (App.Services?.GetService<ExportProfileStore>() is { } profiles && settings != null)
                    await DeviceSelectorWindow.ShowAsync(owner, profiles, settings, allowSelect: false);
                break;
            case StartPageActionKind.DatabaseView:
                if (main?.Database != null) main.ShowDatabaseView();
                break;
            case StartPageActionKind.CacheExplorer:
                main?.ShowCacheExplorerView();
                break;
            case StartPageActionKind.SmartFolders:
                main?.ShowSmartFoldersView();
                break;
            case StartPageActionKind.AddGpxFile:
                await AddGpxFileAsync(owner, main);
                break;
            case StartPageActionKind.Shortcuts:
                await new MouseActionsWindow().ShowDialog(owner);
                break;
            case StartPageActionKind.JumpStart:
                await JumpStartWindow.ShowAsync(owner);
                break;
            case StartPageActionKind.QuickRouting:
                main?.QuickRouting.Open();
                break;
            case StartPageActionKind.DefineLocation:
                await DefineHomeLocationAsync(owner, mainWindow, settings);
                break;
            case StartPageActionKind.StreetView:
                if (mainWindow != null)
                {
                    // Street view opens at this fixed coordinate with 133 passed as the dock's
                    // second argument, and the map is centred on the same point.
                    var st = new GeoLocation(48.8620944, 2.2885869);
                    mainWindow.OpenStreetViewDock(st, 133);
                    main?.CenterMapAt(st.Latitude, st.Longitude, 16);
                }
                break;
            case StartPageActionKind.HotelSearch:
                // Hotel search reports whether the window actually opened it, so an attempt that
                // fails yields false even after CanRun passed.
                return mainWindow?.OeffneHotelsucheWennMoeglich() == true;
            case StartPageActionKind.UsbImport:
                mainWindow?.StarteUsbImport();
                break;
            case StartPageActionKind.GoogleEarth:
                mainWindow?.StartseiteGoogleEarth();
                break;
            case StartPageActionKind.GoogleMaps:
                mainWindow?.StartseiteGoogleMaps();
                break;
            case StartPageActionKind.GeoCaching:
                mainWindow?.StartseiteGeoCaching();
                break;
            case StartPageActionKind.Terrain3D:
                mainWindow?.StartseiteTerrain3D();
                break;
            case StartPageActionKind.CloudServices:
                // In the free edition CanRun always allows this kind and only a confirmation is
                // shown, which on acceptance opens the shop page through OpenUrl; with a licence
                // the cloud view opens in the main window.
                if (MainWindowViewModel.IsFreeEdition)
                {
                    if (await MessageBox.ConfirmAsync(owner, Loc.Instance["St_CloudProRequired"], Loc.Instance["St_ProLicense"], MessageBoxIcon.Information))
                        OpenUrl("https://www.vendor-shop.example/produkt/pro-edition");
                }
                else
                {
                    mainWindow?.StartseiteTdCloud();
                }
                break;
            case StartPageActionKind.Close:
                break;
            case StartPageActionKind.OpenUrl:
                OpenUrl(action.Url);
                break;
            case StartPageActionKind.OpenEula:
                if (settings != null)
                    await EulaWindow.ShowAsync(owner, settings, onlyIfRequested: false);
                break;
        }

        return true;
    }

    public static void OpenUrl(string? url)
    {
        if (string.IsNullOrWhiteSpace(url)) return;

        // Addresses that the help module maps to a chapter with a known address open that help
        // chapter instead of an external browser.
        if (Hilfe.KapitelFuerAlteAdresse(url, out var kapitel) && Hilfe.KapitelAdresse(kapitel) != null)
        {
            Hilfe.Kapitel(kapitel);
            return;
        }

        // Uses the registered platform service, or a new desktop implementation when none is
        // registered; any launch failure is logged and swallowed, so callers never see an
        // exception.
        try
        {
            (App.Services?.GetService<IPlatformService>() ?? new DesktopPlatformService()).OpenUrl(url);
        }
        catch (Exception ex)
        {
            DebugLog.Write("[Startseite] Adresse '" + url + "' liess sich nicht oeffnen: " + ex.Message);
        }
    }

    private static async Task AddGpxFileAsync(Window owner, MainWindowViewModel? main)
    {
        if (main == null) return;

        // Several files may be chosen, and a second filter with pattern * offers files of any
        // extension besides .gpx.
        var files = await owner.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            AllowMultiple = true,
            FileTypeFilter = new[] { new FilePickerFileType("GPX") { Patterns = new[] { "*.gpx" } }, new FilePickerFileType("*") { Patterns = new[] { "*" } } }
        });
        // Picked entries without a local file-system path are skipped; each remaining file is
        // loaded separately, in picker order.
        foreach (var path in files.Select(f => f.TryGetLocalPath()).Where(p => !string.IsNullOrEmpty(p)))
        {
            main.LoadGpxFromFile(path!);
        }
    }

    private static async Task DefineHomeLocationAsync(Window owner, MainWindow? mainWindow, ISettingsService? settings)
    {
        var geo = App.Services?.GetService<IGeocodingService>();
        if (geo == null || settings == null)
        {
            // Ohne Suche und ohne gespeicherte Ausgangslage kann nichts gesetzt werden:
            // dann keine halbe Aktion vorgeben.
            return;
        }

        // The search starts at the stored home, or at 48.14, 11.58 if no home has been stored yet.
        var lat0 = settings.Get<double>("HomeLatitude", 48.14);
        var lon0 = settings.Get<double>("HomeLongitude", 11.58);
        // The search view model is told not to create a new route and labels its result as the
        // user's own location.
        var vm = new LocationSearchViewModel(geo, lat0, lon0, settings)
        {
            IsCreateNewRoute = false,
            WaypointLabel = Loc.Instance["LocSearch_MyLocation"]
        };
        var search = new LocationSearchWindow(vm, lat0, lon0, lat0, lon0);
        // A dialog result other than true counts as cancellation and leaves all stored home values
        // untouched.
        if (!await search.ShowDialog<bool>(owner))
        {
            return;
        }

        settings.Set("HomeLatitude", vm.ResultLatitude);
        settings.Set("HomeLongitude", vm.ResultLongitude);
        settings.Set("HomeAddressLine1", vm.ResultName);
        // The second address line is the coordinate pair with six decimals in invariant culture,
        // so 48.14 and 11.58 become "48.140000, 11.580000" whatever the user's locale.
        settings.Set("HomeAddressLine2", vm.ResultLatitude.ToString("F6", System.Globalization.CultureInfo.InvariantCulture) + ", " + vm.ResultLongitude.ToString("F6", System.Globalization.CultureInfo.InvariantCulture));
        settings.Save();
        // The values are saved before the marker moves, so the map only shows a home location that
        // was stored.
        mainWindow?.SetHomeLocationVisual(vm.ResultLatitude, vm.ResultLongitude);
    }
}
