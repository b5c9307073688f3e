/*
 * Runs the desktop start-up sequence. It shows a splash window and loads settings, applying
 * regional, unit and language defaults. Before any service exists, it settles with the user
 * whether another running instance may coexist. On a worker thread it builds the
 * dependency-injection container, including stores, offline catalogues, licensing and the
 * database, and publishes it through the static Services property. Back on the UI thread it
 * registers routing providers, swaps the splash for the main window and then starts shutdown
 * handlers, an update check, start dialogs and a licence check that run independently of each
 * other.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Microsoft.Extensions.DependencyInjection;
using DorsaTia.App.Platform;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;
using DorsaTia.App.Views;
using DorsaTia.Api.Valhalla;
using DorsaTia.Core.Export;
using DorsaTia.Data;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Services;
using Avalonia.Markup.Xaml;

namespace DorsaTia.App;

public class App : Application
{
    /// <summary>
    /// Assigned once, inside the worker lambda of OnFrameworkInitializationCompleted; it is null
    /// before that, so the splash, the instance check and anything else running earlier must not
    /// resolve services from it.
    /// </summary>
    public static IServiceProvider? Services { get; private set; }

    public override void Initialize()
    {
        // Loads the XAML markup that belongs to this Application object.
        AvaloniaXamlLoader.Load(this);
    }

    /// <summary>
    /// The method is async void, so Avalonia does not wait for it; the base call at its end runs
    /// only after every await below has completed.
    /// </summary>
    public override async void OnFrameworkInitializationCompleted()
    {
        // Only the classic desktop lifetime gets any start-up work; every other lifetime goes
        // straight to the base call.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // Splash FIRST — before the slow work — so the user sees the app
            // launch. Kept shown until MainWindow is ready.
            var splash = new Views.SplashWindow();
            // The splash is the main window until it is replaced further down, just before the
            // splash is closed.
            desktop.MainWindow = splash;
            splash.Show();

            // Written by the worker lambda and read afterwards on the UI thread; awaiting Task.Run
            // in between orders the write before the read.
            MainWindowViewModel? vm = null;

            // System culture; the UI culture wins whenever it has a name
            var systemCulture = DorsaTia.App.Platform.SystemLocale.Ermitteln();
            // An empty UI culture name (the invariant culture) falls back to the system culture;
            // any named UI culture, for example fr-FR, is used as is.
            var languageSettings = string.IsNullOrEmpty(System.Globalization.CultureInfo.CurrentUICulture.Name)
                ? systemCulture
                : System.Globalization.CultureInfo.CurrentUICulture;

            // Initialize platform
            var platform = new DesktopPlatformService();

            // Initialize settings
            var settingsPath = Path.Combine(
                platform.GetAppDataFolder(), "settings.json");
            // Also used by the shutdown handler that writes the AutoSettings.tds snapshot.
            var cacheFolder = Path.Combine(platform.GetAppDataFolder(), "Cache");
            var settingsService = new JsonSettingsService(settingsPath);
            // Must run before every Get below, because the palette, the migrator and the regional
            // defaults all read from the loaded values.
            settingsService.Load();
            // A null default is passed when no ColorPalette key is stored.
            RouteColorPalette.Load(settingsService.Get<string>("ColorPalette", null));
            LegacySettingsMigrator.RunIfNeeded(settingsService, cacheFolder);

            // All regional defaults at once
            var regionalVorschlaege = DorsaTia.Core.Helpers.RegionalVorgaben.Anwenden(settingsService, systemCulture, languageSettings);

            // Switch the speed unit to km/h where that is the usual unit
            regionalVorschlaege |=
                DorsaTia.Core.Helpers.RegionalVorgaben.TempoAufKmhUmstellen(settingsService);
            // Both helpers always run, because |= on bool does not short-circuit; the settings are
            // written once if either one reported a change.
            if (regionalVorschlaege) settingsService.Save();

            // Remove the outdated map modes from the settings (one-off)
            if (DorsaTia.Core.Maps.MapModeRetired.ScrubSettings(settingsService))
                settingsService.Save();

            // Restore distance unit from settings
            DorsaTia.Core.Helpers.Einheiten.Setze(DorsaTia.App.ViewModels.SettingsViewModel.MigrateDistanceUnit(
                settingsService.Get<string>("DistanceUnit", "km") ?? "km"));

            // Restore language from settings
            var savedLang = settingsService.Get<string>("Language", "") ?? "";
            // The first matching branch wins, in the order de, fr, es, it, pt, nl, either by code
            // prefix or by native name; for example "de-AT" or "Deutsch" give "de", while an empty
            // or unknown value ends at "en".
            var lang = savedLang.StartsWith("de", StringComparison.OrdinalIgnoreCase) || savedLang.Contains("Deutsch", StringComparison.OrdinalIgnoreCase) ? "de" :
                       savedLang.StartsWith("fr", StringComparison.OrdinalIgnoreCase) || savedLang.Contains("Français", StringComparison.OrdinalIgnoreCase) ? "fr" :
                       savedLang.StartsWith("es", StringComparison.OrdinalIgnoreCase) || savedLang.Contains("Español", StringComparison.OrdinalIgnoreCase) ? "es" :
                       savedLang.StartsWith("it", StringComparison.OrdinalIgnoreCase) || savedLang.Contains("Italiano", StringComparison.OrdinalIgnoreCase) ? "it" :
                       savedLang.StartsWith("pt", StringComparison.OrdinalIgnoreCase) || savedLang.Contains("Português", StringComparison.OrdinalIgnoreCase) ? "pt" :
                       savedLang.StartsWith("nl", StringComparison.OrdinalIgnoreCase) || savedLang.Contains("Nederlands", StringComparison.OrdinalIgnoreCase) ? "nl" : "en";
            // A non-null Program.LanguageOverride takes precedence over the saved language.
            var effectiveLang = Program.LanguageOverride ?? lang;
            // Set before the instance check, whose dialog texts come from Loc.Instance.
            Localization.Loc.Instance.SetCulture(effectiveLang);

            // One mechanism for all sample texts — the UI language with the user's own culture
            Localization.Loc.Instance.SetzeProzessweit(
                RegionalVorgaben.FormatKultur(effectiveLang, systemCulture));

            // One instance only, enforced early here — before services, EULA and the
            // device dialog add their own startup windows.
            if (await PruefeEinzelinstanzAsync(splash) == StartEntscheidung.Beenden)
            {
                // Services is still null here, so nothing has to be disposed; only the splash is
                // closed before the process ends.
                DebugLog.Write("[Einzelinstanz] Start abgebrochen, bevor Dienste aufgebaut wurden.");
                splash.Close();
                Environment.Exit(0);
                return;
            }

            // Flow log of the Valhalla startup
            DorsaTia.Valhalla.ValhallaDiag.Logger = msg =>
                DorsaTia.App.Services.DebugLog.Write($"[Valhalla] {msg}");

            // Build services and databases off the UI thread while the splash shows
            await Task.Run(() =>
            {
                // Receives settingsService directly, because the container does not exist yet.
                DorsaTia.App.Services.UserProfileService.Instance.Initialize(settingsService);
                // These lambdas read Loc.Instance on every call, so later culture changes are
                // picked up by the Core and Data lookups.
                DorsaTia.Core.CoreLocalization.Resolver = key => Localization.Loc.Instance[key];
                DorsaTia.Data.DataTexte.Resolver = key => Localization.Loc.Instance[key];

                // Bring the factory map definitions in line with the bundled ones
                try
                {
                    // Each factory entry's first item gets ".json" appended as its file name; for
                    // example an entry named "Topo" is synced as "Topo.json". A failure is only
                    // logged, and start-up continues with the definitions already on disk.
                    DorsaTia.Core.Maps.MapModeRetired.SyncDefaultFiles(
                        Maps.MapModeCatalog.FactoryFiles().Select(f => ($"{f.Item1}.json", f.Item2)),
                        DorsaTia.Data.TdPaths.MapDefinitionsFolder);
                }
                catch (Exception ex)
                {
                    DebugLog.Write("[Karten] Abgleich der Definitionen fehlgeschlagen: " + ex.Message);
                }

                // Initialize services
                var services = new ServiceCollection();
                // Registering ready instances makes the container hand out exactly these already
                // loaded objects, while type-only registrations such as the geocoding service are
                // constructed on first resolve.
                services.AddSingleton<IPlatformService>(platform);
                services.AddSingleton<ISettingsService>(settingsService);
                services.AddSingleton<IGeocodingService, NominatimGeocodingService>();
                services.AddSingleton<IRoadNameResolver, AzureMapsRoadNameResolver>();
                // A single composite instance serves both the mass-storage and the MTP providers.
                services.AddSingleton<IDeviceDetectionService>(
                    new CompositeDeviceDetectionService(
                        new MassStorageDeviceProvider(),
                        new WindowsMtpDeviceProvider()));
                services.AddSingleton<IDeviceFileTransfer>(
                    new CompositeDeviceFileTransfer(
                        new MassStorageFileTransfer(),
                        new MtpFileTransfer()));
                // Loaded before registration, so every consumer receives a populated store.
                var knownDevicesStore = new KnownDevicesStore(
                    Path.Combine(platform.GetAppDataFolder(), "KnownDevices.json"));
                knownDevicesStore.Load();
                services.AddSingleton(knownDevicesStore);
                // Same pattern as the known-devices store: load, then register that instance.
                var profileStore = new ExportProfileStore(
                    Path.Combine(platform.GetAppDataFolder(), "ExportProfiles.json"));
                profileStore.Load();
                services.AddSingleton(profileStore);

                // Routing profiles: factory defaults from the data folder,
                // user changes to the per-user file
                var routingProfileStore = new DorsaTia.Core.Routing.RoutingProfileStore(
                        Path.Combine(DorsaTia.Data.TdPaths.DataFolder, "RoutingProfiles"),
                        Path.Combine(platform.GetAppDataFolder(), "RoutingProfiles", "RoutingProfiles.json"),
                        () => settingsService != null
                            ? Core.Licensing.LicenseManager.LocalProState(settingsService)
                            : (bool?)null,
                        "TD-Mac " + typeof(App).Assembly.GetName().Version?.ToString(3));
                routingProfileStore.Load();
                services.AddSingleton(routingProfileStore);

                // Configured offline maps folder missing → fall back to the default location
                var configuredOfflineFolder = settingsService.Get<string>("OfflineMapsFolder", null);
                // The log below fires only when a non-blank configured folder was replaced; the
                // comparison is ordinal, so a result that differs only in letter case is also
                // logged.
                var offlineBase = OfflineMapsFolder.ResolveBase(
                    configuredOfflineFolder, platform.GetAppDataFolder());
                if (!string.IsNullOrWhiteSpace(configuredOfflineFolder)
                    && !string.Equals(offlineBase, configuredOfflineFolder, StringComparison.Ordinal))
                    DebugLog.Write($"[OfflineMap] Konfigurierter Karten-Ordner '{configuredOfflineFolder}' nicht vorhanden → Standardort '{offlineBase}'");

                // Earlier builds stored elevation data elsewhere — one-off move,
                // before anything reads from it
                SharedOfflineData.MigrateElevationData();

                // Shared offline data: resolve the own location and layout
                var ownOfflineLocation =
                    SharedOfflineData.ResolveOwn(settingsService, platform.GetAppDataFolder());
                // Runs after the elevation move above and before any catalogue is built from
                // ownOfflineLocation.
                SharedOfflineData.Initialize(ownOfflineLocation, platform.GetAppDataFolder());
                // Only the flat layout is logged.
                if (ownOfflineLocation.Flat)
                    DebugLog.Write($"[OfflineMap] Gemeinsamer (flacher) Kartenordner: {ownOfflineLocation.BaseFolder}");

                // Routing catalogue below the routing root of the active layout
                var offlineRoot = ownOfflineLocation.RoutingRoot;
                // Null when the ValhallaPackBaseUrl key is absent; the value is passed through
                // unchanged.
                var offlinePackUrl = settingsService.Get<string>("ValhallaPackBaseUrl", null);
                // Its root is the routing root of the active layout resolved above.
                var tileCatalog = new DorsaTia.Valhalla.ValhallaTileCatalog(
                    tilesRoot: offlineRoot, baseUrl: offlinePackUrl, userAgent: "DorsaTia-Mac/8.0");
                services.AddSingleton(tileCatalog);

                // DisplayMap catalog (geocoding + POI + curvy tiers)
                Core.OfflineMaps.DisplayMapDiag.Logger = msg => DebugLog.Write("[OfflineMap] " + msg);
                // The display maps use the display root of the same layout that the routing
                // catalogue uses.
                var displayMapRoot = ownOfflineLocation.DisplayRoot;
                var displayMapUrl = settingsService.Get<string>("DisplayMapPackBaseUrl", null);
                // Built here once and registered as an instance, like the routing catalogue.
                var displayMapCatalog = new DorsaTia.Core.OfflineMaps.DisplayMapCatalog(
                    mapsRoot: displayMapRoot, baseUrl: displayMapUrl, userAgent: "DorsaTia-Mac/8.0");
                services.AddSingleton(displayMapCatalog);

                // Offline pack downloads + installed-state: the managers
                // are built once here and shared.
                services.AddSingleton<DorsaTia.App.Services.OfflineDownloadService>(_ =>
                    new DorsaTia.App.Services.OfflineDownloadService(
                        routing: tileCatalog,
                        display: displayMapCatalog));

                // This service and the download service capture the same two catalogue instances,
                // so both see one shared installed state. Their factories run only on first
                // resolve.
                services.AddSingleton<DorsaTia.App.Services.OfflineSetupService>(sp =>
                    new DorsaTia.App.Services.OfflineSetupService(
                        display: displayMapCatalog,
                        routing: tileCatalog,
                        settings: sp.GetRequiredService<ISettingsService>()));

                // Built lazily with the registered settings service.
                services.AddSingleton<WarningFilterStore>(sp => new WarningFilterStore(sp.GetRequiredService<ISettingsService>()));
                // A static value set before the container is built, so every later use sees the
                // app-data icon folder.
                DorsaTia.App.Services.Routing.RoutingProfileImages.CustomIconFolder =
                    System.IO.Path.Combine(platform.GetAppDataFolder(), "RoutingProfiles", "Icons");
                // The licence manager below is built from this same registered instance.
                services.AddSingleton(new Core.Licensing.CloudLicenseService());
                services.AddSingleton(sp => new Core.Licensing.LicenseManager(
                    sp.GetRequiredService<ISettingsService>(),
                    sp.GetRequiredService<Core.Licensing.CloudLicenseService>()));
                // GetService returns null instead of throwing when no geocoding service is
                // registered.
                services.AddSingleton(sp => new CloudGpxService(sp.GetRequiredService<Core.Licensing.LicenseManager>(), geocoding: sp.GetService<Core.Services.IGeocodingService>()));
                // Only one view model exists for the whole app, because it is a singleton.
                services.AddSingleton(sp =>
                    new MainWindowViewModel(
                        sp.GetRequiredService<ISettingsService>(),
                        sp.GetRequiredService<IGeocodingService>()));
                // Nothing here runs until the first resolve, which happens in the try block
                // further down. Kind_* names fall back to the English default name when Loc has no
                // entry. appVersion is null when the assembly has no version.
                services.AddSingleton(sp =>
                {
                    var db = new TdDatabase();
                    // Localized Kind_* names + bundled POI icons
                    db.EnsureCreated(
                        localize: key => Localization.Loc.Instance.TryGet(key) ?? DorsaTia.Data.DefaultPoiData.EnglishName(key),
                        copyDefaultIcon: Helpers.PoiIcons.EnsureBundledIcon,
                        appVersion: typeof(App).Assembly.GetName().Version?.ToString(3));
                    Helpers.PoiIcons.EnsureAllBundledIcons();
                    return db;
                });

                // From here on Services is non-null for all code that runs later.
                Services = services.BuildServiceProvider();

                // Wire license manager to static gate
                Core.Licensing.LicenseGate.Initialize(
                    Services.GetRequiredService<Core.Licensing.LicenseManager>());

                // Resolved after LicenseGate is wired, so the view model is constructed with the
                // gate already set.
                vm = Services.GetRequiredService<MainWindowViewModel>();
                // Initialize DB after services are built
                try
                {
                    // Resolving runs the database factory. Any exception from EnsureCreated or
                    // InitializeDatabase lands in the catch, which logs it and stores only its
                    // message, and start-up continues without a database.
                    var db = Services.GetRequiredService<DorsaTia.Data.TdDatabase>();
                    vm.InitializeDatabase(db);
                }
                catch (Exception ex)
                {
                    DebugLog.Write("TdDatabase init failed: " + ex);
                    _databaseInitError = ex.Message;
                }
            });

            // Keep the splash up for a moment before the main window appears
            await Task.Delay(4000);

            // Runs after the container is built and a further fixed 4-second wait, so the splash
            // stays up at least that long after the worker finishes.
            await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
            {
                // Without a view model no main window is created, and the splash stays as the
                // desktop main window.
                if (vm == null) return;

                // A public OSRM endpoint and a straight-line provider are registered first, before
                // the offline and the licence-wrapped online providers.
                vm.Routing.RegisterProvider(new DorsaTia.Core.Routing.OsrmRoutingProvider("https://router.project-osrm.org"));
                vm.Routing.RegisterProvider(new DorsaTia.Core.Routing.CrowFliesRoutingProvider());

                // Offline: directly on the catalogue's installed regions
                var offlineCatalog = Services.GetRequiredService<DorsaTia.Valhalla.ValhallaTileCatalog>();

                // The display name is read once, in the culture that is active at start-up.
                var offlineName = Localization.Loc.Instance["Rp_Provider_Valhalla"];

                // All provider delegates below are evaluated on each call, so changing the active
                // region, the curvy settings or the licence needs no re-registration.
                var curvyCatalog = Services.GetRequiredService<Core.OfflineMaps.DisplayMapCatalog>();
                vm.Routing.RegisterProvider(new DorsaTia.Api.Valhalla.ValhallaOfflineRoutingProvider(
                    offlineCatalog.Root, offlineName,
                    activeRegionProvider: () => offlineCatalog.ActiveRegionId,
                    curvyDataPathProvider: () => Maps.CurvyDataLocator.ResolveEffectivePath(
                        settingsService?.Get<string>("CurvyDataPath", null),
                        curvyCatalog.CurvyPmtilesPath()),
                    curvyTierProvider: () => Maps.CurvyTierSettings.Read(settingsService),
                    proLicenseProvider: () => Core.Licensing.ProFeatures.IsProValid,
                    passPointsProvider: DorsaTia.Core.Routing.Allanex.AllanexPassPoints.OnceFrom(
                        () => Avalonia.Platform.AssetLoader.Open(
                            new Uri("avares://DorsaTia.App/Assets/Passes/passes.gpx"))))
                {
                    // Returns false when no region is active or the active region is not
                    // installed. Otherwise it asks whether that region's tar archive covers every
                    // point, passing coordinates as longitude then latitude.
                    CoverageCheck = punkte =>
                    {
                        var regionId = offlineCatalog.ActiveRegionId;
                        if (string.IsNullOrEmpty(regionId)
                            || !offlineCatalog.IsInstalled(regionId)) return false;
                        return Maps.ValhallaTileCoverage.CoversAll(
                            offlineCatalog.TarPath(regionId),
                            punkte.Select(p => (p.Longitude, p.Latitude)));
                    },
                    FallbackProvider = () =>
                    {
                        // No fallback is offered in offline mode. Otherwise the lookup happens at
                        // call time, so it finds the HERE provider registered further down, and it
                        // returns null if no provider carries that name.
                        if (vm.Map.IsOfflineModeActive) return null;

                        // Online fallback: the HERE provider; the licence-protected
                        // wrapper decides per type for itself.
                        var here = vm.Routing.Providers.FirstOrDefault(p => p.Name == "HERE");
                        // The fallback looks up the HERE provider by name. When it sits in the
                        // licence wrapper, the request goes through FuerFallback for Valhalla;
                        // otherwise the provider is returned as it is.
                        return here is DorsaTia.Core.Routing.LizenzgeschuetzterAnbieter lg
                            ? lg.FuerFallback(DorsaTia.Core.Models.RoutingTypeEnum.Valhalla)
                            : here;
                    },
                });

                // The personal keys must be set before the providers below are constructed, since
                // each one receives MapApiKeys.Fuer for its service at construction.
                if (settingsService != null)
                {
                    // Personal provider keys from the settings
                    DorsaTia.Core.Maps.MapApiKeys.PersonalHereKey =
                        settingsService.Get<string>("HereApiKey", null);
                    DorsaTia.Core.Maps.MapApiKeys.PersonalAzureKey =
                        settingsService.Get<string>("AzureMapsApiKey", null);
                    DorsaTia.Core.Maps.MapApiKeys.PersonalGoogleKey =
                        settingsService.Get<string>("GoogleMapsApiKey", null);
                    DorsaTia.Core.Maps.MapApiKeys.PersonalGraphHopperKey =
                        settingsService.Get<string>("GraphHopperApiKey", null);

                    // Online routers behind the licence wrapper, which hides
                    // the provider per type.
                    vm.Routing.RegisterProvider(new DorsaTia.Core.Routing.LizenzgeschuetzterAnbieter(
                        new DorsaTia.Api.GraphHopper.GraphHopperRoutingProvider(
                            DorsaTia.Core.Maps.MapApiKeys.Fuer(
                                DorsaTia.Core.Maps.MapApiKeys.Dienst.GraphHopper)),
                        DorsaTia.Core.Models.RoutingTypeEnum.GraphHopper));

                    // Each wrapper gets the RoutingTypeEnum value that matches its inner provider.
                    vm.Routing.RegisterProvider(new DorsaTia.Core.Routing.LizenzgeschuetzterAnbieter(
                        new DorsaTia.Api.HERE.HereRoutingProvider(
                            DorsaTia.Core.Maps.MapApiKeys.Fuer(
                                DorsaTia.Core.Maps.MapApiKeys.Dienst.HereMaps)),
                        DorsaTia.Core.Models.RoutingTypeEnum.Here));

                    vm.Routing.RegisterProvider(new DorsaTia.Core.Routing.LizenzgeschuetzterAnbieter(
                        new DorsaTia.Api.AzureMaps.AzureMapsRoutingProvider(
                            DorsaTia.Core.Maps.MapApiKeys.Fuer(
                                DorsaTia.Core.Maps.MapApiKeys.Dienst.AzureMaps)),
                        DorsaTia.Core.Models.RoutingTypeEnum.Azure));

                    vm.Routing.RegisterProvider(new DorsaTia.Core.Routing.LizenzgeschuetzterAnbieter(
                        new DorsaTia.Api.GoogleMaps.GoogleMapsRoutingProvider(
                            DorsaTia.Core.Maps.MapApiKeys.Fuer(
                                DorsaTia.Core.Maps.MapApiKeys.Dienst.GoogleMaps)),
                        DorsaTia.Core.Models.RoutingTypeEnum.Google));
                }

                // Offline routing counts as available when the offline provider is
                Core.Licensing.ProFeatures.OfflineRoutingAvailableProvider
                    = () => vm.Routing.Providers.Any(p => p.Name == "ValhallaOffline" && p.IsAvailable);

                // Local elevation data present
                Core.Licensing.ProFeatures.ElevationDataLocalProvider
                    = () => Elevation.ElevationDataConfiguration.IsElevationDataValid;

                // Profiles are loaded only after every provider above has been registered.
                if (settingsService != null)
                {
                    vm.Routing.LoadProfiles(
                        Services.GetRequiredService<DorsaTia.Core.Routing.RoutingProfileStore>().Profiles,
                        settingsService);
                }

                // The window binds to the same singleton view model that the start dialogs receive
                // later.
                var mainWindow = new MainWindow
                {
                    DataContext = vm,
                };

                // Restore the last window geometry and state
                mainWindow.ApplyRestoredWindowState();

                // The main window is assigned and shown before the splash closes, so the app
                // always has an open window during the swap.
                desktop.MainWindow = mainWindow;
                // From now on, closing the main window ends the app; closing the splash does not,
                // because it is no longer the main window.
                desktop.ShutdownMode = ShutdownMode.OnMainWindowClose;
                mainWindow.Show();

                // Replace the visible splash with the real main window.
                splash.Close();

                // Attach receives a lambda, so it always reads whatever MainWindow is current.
                SharedOfflineNotices.Attach(() => desktop.MainWindow);
            });

            // Persist window positions on shutdown
            desktop.ShutdownRequested += (_, _) =>
                DorsaTia.App.Services.WindowPositionManager.Current.SpeichereAlle(desktop.Windows);

            if (settingsService != null)
            {
                // Event handlers run in subscription order, so window positions are saved before
                // this handler writes the settings.
                desktop.ShutdownRequested += (_, _) =>
                {
                    // The settings are saved first; a failing snapshot export below is caught and
                    // traced and cannot undo this save.
                    settingsService.Save();
                    // AutoSettings.tds snapshot in the cache folder — failure here
                    // must never block the settings save.
                    try
                    {
                        if (!string.IsNullOrEmpty(cacheFolder))
                        {
                            // Writes a snapshot of the current settings to AutoSettings.tds in the
                            // cache folder.
                            Core.Services.TdsSettingsFile.Export(
                                settingsService.Snapshot(),
                                Path.Combine(cacheFolder, "AutoSettings.tds"));
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("AutoSettings.tds export failed: " + ex.Message);
                    }
                };
            }

            // The warm-up is enabled when the WarmUpCloudFoldersOnStart key is missing, since its
            // default is true.
            DorsaTia.App.Services.CloudMountWarmup.Start(
                settingsService.Get<bool>("WarmUpCloudFoldersOnStart", true));

            // Store update note
            _ = Task.Run(async () =>
            {
                // This is a fire-and-forget task, so every exception is caught and traced here
                // rather than being observed elsewhere.
                try
                {
                    var befund = await StoreUpdateCheck.PruefeEinmalTaeglichAsync(settingsService);
                    // Returns both on a null result and when NeuereVorhanden is false.
                    if (befund is not { NeuereVorhanden: true }) return;
                    // The dialog must be created on the UI thread, while the check itself ran on a
                    // pool thread.
                    await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(async () =>
                    {
                        // If no main window exists, nothing is shown.
                        if (desktop.MainWindow is not { } fenster) return;
                        var loc = Localization.Loc.Instance;
                        // The message receives ImStore as {0} and Eigene as {1}; the store page
                        // opens only when the user confirms.
                        if (await Helpers.MessageBox.ConfirmAsync(
                            fenster,
                            string.Format(loc["StoreUpdate_Message"], befund.ImStore, befund.Eigene),
                            loc["StoreUpdate_Title"],
                            Helpers.MessageBoxIcon.Information))
                            StoreUpdateCheck.OeffneStoreSeite(befund.ProduktId);
                    });
                }
                catch (Exception ex) { System.Diagnostics.Trace.WriteLine("Store update check failed: " + ex.Message); }
            });

            // Start dialogs with the main window as owner: EULA, export device
            // selection, start page
            _ = Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(async () =>
            {
                // Queued at Background priority. The three dialogs are awaited one after another,
                // so each appears only after the previous one closes.
                try
                {
                    var fenster = desktop.MainWindow;
                    // Stops early when there is no main window to act as owner.
                    if (fenster is null || settingsService is null) return;
                    await Views.EulaWindow.ShowAsync(fenster, settingsService, onlyIfRequested: true);

                    // GetService yields null instead of throwing, and the device selector is
                    // skipped in that case.
                    var exportProfileStore = Services.GetService<DorsaTia.Core.Export.ExportProfileStore>();
                    if (exportProfileStore is not null)
                    {
                        await Views.DeviceSelectorWindow.ShowAsync(fenster, exportProfileStore, settingsService, fromStartup: true);
                    }

                    await Views.StartPageWindow.ShowAsync(
                        fenster, settingsService, vm, onlyIfRequested: true);
                }
                catch (Exception ex) { System.Diagnostics.Trace.WriteLine("Start dialogs (EULA/devices/start page) failed: " + ex.Message); }
            }, Avalonia.Threading.DispatcherPriority.Background);

            // License startup check (async, off the UI thread)
            _ = Task.Run(async () =>
            {
                try
                {
                    // This task runs concurrently with the start dialogs, so the takeover prompt
                    // can appear while those are open.
                    var lic = Services.GetService<Core.Licensing.LicenseManager>();

                    // One-time takeover offer from an earlier installation on this
                    // user account; decline is permanent.
                    if (DorsaTia.App.Services.LicenseTakeover.ShouldOffer(settingsService))
                    {
                        // A null result means nothing was found, and no prompt is shown.
                        var gefunden = DorsaTia.App.Services.LicenseTakeover.TryFind();
                        if (gefunden is not null)
                        {
                            await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(async () =>
                            {
                                var fenster = desktop.MainWindow;
                                if (fenster is null) return;
                                var loc = Localization.Loc.Instance;
                                // The message is formatted with the found version, its remaining
                                // days and its expiry date as a short date in the current culture.
                                var ja = await Helpers.MessageBox.ConfirmAsync(
                                    fenster,
                                    string.Format(loc["LicenseTakeover_Message"],
                                        gefunden.Version, gefunden.RemainingDays, gefunden.ExpiresAt.ToShortDateString()),
                                    loc["LicenseTakeover_Title"],
                                    Helpers.MessageBoxIcon.Information);
                                // Yes applies the found licence through the manager; any other
                                // answer calls Decline.
                                if (ja) DorsaTia.App.Services.LicenseTakeover.Apply(settingsService, gefunden, lic);
                                else DorsaTia.App.Services.LicenseTakeover.Decline(settingsService);
                            });
                        }
                    }

                    // Startup validation runs only after any takeover prompt has been answered,
                    // because that prompt is awaited.
                    if (lic != null)
                    {
                        await lic.ValidateOnStartupAsync("de-DE");
                    }
                }
                catch (Exception ex) { System.Diagnostics.Trace.WriteLine("License startup check failed: " + ex.Message); }
            });
        }

        // Runs for every lifetime, but for the desktop lifetime only after all the awaits above
        // have completed.
        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// Set by the database try block; only the exception message is kept.
    /// </summary>
    private static string? _databaseInitError;
    /// <summary>
    /// Held in a static field, so the guard object stays reachable after the check returns.
    /// </summary>
    private static EinzelinstanzWache? _einzelinstanzWache;

    // Fragt beim Start nach, wenn TD-Mac bereits läuft — die übrigen Dialoge warten
    // so lange.
    private static async Task<StartEntscheidung> PruefeEinzelinstanzAsync(Window besitzer)
    {
        // Captured here because both callbacks read their dialog texts from it.
        var loc = Localization.Loc.Instance;
        _einzelinstanzWache = new EinzelinstanzWache();
        try
        {
            // PruefeAsync gets two callbacks: a three-way choice and a yes/no question. Either may
            // run off the UI thread, so each one marshals its dialog onto the dispatcher.
            return await _einzelinstanzWache.PruefeAsync(
                async _ =>
                {
                    // Dreizahl: Wechseln / Andere beenden / Abbrechen
                    var antwort = InstanzAntwort.Abbrechen;
                    // Avoiding a deadlock is the reason this await is needed; the answer is read
                    // only after the dialog has closed.
                    await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(async () =>
                    {
                        var wahl = await Helpers.MessageBox.ShowChoiceAsync(
                            besitzer,
                            loc["App_AnotherInstanceDetected"],
                            loc["App_Warning"],
                            loc["App_InstanceSwitchToRunning"],
                            loc["App_InstanceTerminateOther"],
                            loc["Common_Cancel"],
                            Helpers.MessageBoxIcon.Error);
                        // Button0 maps to Wechseln and Button1 to AndereBeenden; every other
                        // result, including closing the dialog, maps to Abbrechen.
                        antwort = wahl switch
                        {
                            Helpers.MessageBoxChoice.Button0 => InstanzAntwort.Wechseln,
                            Helpers.MessageBoxChoice.Button1 => InstanzAntwort.AndereBeenden,
                            _ => InstanzAntwort.Abbrechen,
                        };
                    });
                    // The answer is final here, because the UI-thread dialog was awaited above.
                    return antwort;
                },
                // Nachfrage, ob trotzdem gestartet werden soll
                async _ =>
                {
                    // Starting from false, this callback reports false unless the user confirms.
                    var trotzdem = false;
                    await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(async () =>
                    {
                        trotzdem = await Helpers.MessageBox.ConfirmAsync(
                            besitzer,
                            loc["App_Td8AlreadyRunning"],
                            loc["App_Warning"],
                            Helpers.MessageBoxIcon.Warning);
                    });
                    return trotzdem;
                });
        }
        catch (Exception ex)
        {
            // Any exception during the check is logged and answered with Weiter, so start-up
            // continues as if no other instance were running.
            DebugLog.Write("[Einzelinstanz] Prüfung fehlgeschlagen: " + ex);
            return StartEntscheidung.Weiter;
        }
    }
}
