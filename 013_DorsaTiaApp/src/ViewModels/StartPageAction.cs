/*
 * Builds the content of the start page: eight tiles, each with an image, a help link and a list of
 * actions, plus the shortcut table, a language flag and the "show at startup" setting.
 * StartPageViewModel assembles the tiles once in its constructor from localized resource strings,
 * using small factory helpers that fill in the action kind and its target. Tile images and flags
 * are loaded from embedded Avalonia assets, and load errors are written to the debug log instead
 * of being thrown. The startup checkbox value is read from the settings service at construction
 * and written back each time it changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.Core.Models;
using DorsaTia.Core.Services;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Eine Aktion in der Auswahlliste eines <see cref="StartPageTileViewModel"/>:
/// ein Anzeigename, ein festgelegter Aktionstyp und (nur für die Internet-Links)
/// die anzusteuernde URL.
/// </summary>
public sealed class StartPageActionViewModel
{
    /// <summary>
    /// Lokalisierter Anzeigename der Aktion.
    /// </summary>
    public required string DisplayName { get; init; }

    /// <summary>
    /// Art der Aktion.
    /// </summary>
    public required StartPageActionKind Kind { get; init; }

    /// <summary>
    /// Zieladresse für Link-Aktionen; <c>null</c> für alle anderen Aktionen.
    /// </summary>
    public string? Url { get; init; }

    /// <summary>
    /// Für die Einstellungen-Shortcuts: der Abschnitt (z. B.
    /// <c>"Features"</c>), den die Aktion ansteuert. <c>null</c> für alle
    /// anderen Aktionen.
    /// </summary>
    public string? SettingsSection { get; init; }

    /// <summary>
    /// <c>null</c> = Vorgabe des jeweiligen <see cref="Kind"/>; gesetzt überschreibt
    /// es, ob die Startseite nach der Aktion geschlossen wird.
    /// </summary>
    public bool? CloseStartPage { get; init; }

    /// <summary>
    /// Marks the preselected entry of a tile's list; in the shown tiles only the first action of
    /// the first three tiles sets it.
    /// </summary>
    public bool IsDefault { get; init; }

    /// <summary>
    /// Every tile's list ends with a Close action, so each list has exactly one cancel entry.
    /// </summary>
    public bool IsCancel => Kind == StartPageActionKind.Close;
}

/// <summary>
/// Eine Kachel der Startseite mit Titel, Bild, Hilfe-Link und Auswahlliste.
/// </summary>
public sealed class StartPageTileViewModel
{
    /// <summary>
    /// Holds the bitmap after the first successful load; it stays null while loading fails.
    /// </summary>
    private Bitmap? _image;

    /// <summary>
    /// Lokalisierter Kachel-Titel.
    /// </summary>
    public required string Title { get; init; }

    /// <summary>
    /// Titel der Auswahlseite, falls sie von der Kachelübersicht abweicht.
    /// </summary>
    public string? LaunchTitle { get; init; }

    /// <summary>
    /// Tiles such as track import and route planning set LaunchTitle, so their selection dialog
    /// shows a different heading than the tile; the rest fall back to Title.
    /// </summary>
    public string DialogTitle => LaunchTitle ?? Title;

    /// <summary>
    /// Dateiname des mitgelieferten Kachelbilds unter
    /// <c>Assets/Startpage/</c>.
    /// </summary>
    public required string ImageFile { get; init; }

    /// <summary>
    /// Hilfe-URL der Kachel.
    /// </summary>
    public required string HelpUrl { get; init; }

    /// <summary>
    /// Die Aktionen der Auswahlliste.
    /// </summary>
    public required IReadOnlyList<StartPageActionViewModel> Actions { get; init; }

    /// <summary>
    /// Das mitgelieferte Kachelbild, beim ersten Zugriff geladen; Lade-Fehler
    /// landen im Debug-Log.
    /// </summary>
    public Bitmap? Image
    {
        // Loads lazily: a stored bitmap is returned at once, otherwise the asset is opened.
        get
        {
            // After a failed load _image is still null, so every later read tries again and logs
            // again.
            if (_image != null) return _image;
            // AssetLoader.Open throws if the asset URI cannot be resolved, and the Bitmap
            // constructor throws on unreadable data; both cases land in the catch.
            try
            {
                // The stream is disposed when the getter leaves this block, once the Bitmap
                // constructor has read from it.
                using var stream = AssetLoader.Open(new Uri($"avares://DorsaTia.App/Assets/Startpage/{ImageFile}"));
                _image = new Bitmap(stream);
            }
            catch (Exception ex)
            {
                // Only the exception message is logged; the getter then returns null and the view
                // shows no image.
                DebugLog.Write($"[Startseite] Kachelbild '{ImageFile}' fehlt: {ex.Message}");
            }
            // Returns either the freshly loaded bitmap or null after a failure.
            return _image;
        }
    }
}

/// <summary>
/// Startseiten-Inhalt: die acht Kacheln, die Tastenkürzel-Tabelle, die
/// Sprachflagge und die gespeicherte Einstellung "Startseite beim Start anzeigen".
/// </summary>
public sealed partial class StartPageViewModel : ObservableObject
{
    /// <summary>
    /// Settings key for the startup checkbox, read in the constructor and written in
    /// OnShowAtStartupChanged.
    /// </summary>
    public const string ShowAtStartupKey = "DisplayStartPage";
    public const string TermsOfUseUrl = "https://www.route-studio.example/terms-of-use";
    public const string OnlineHelpUrlDe = "https://www.route-studio.example/help-de";
    public const string OnlineHelpUrlEn = "https://www.route-studio.example/help-en";
    public const string VideoIndexUrl = "https://www.route-studio.example/2023/05/31/video-index";
    public const string YouTubePlaylistUrl = "https://www.youtube.com/playlist?list=PLAYLIST_ID_PLACEHOLDER";
    public const string ProEditionUrl = "https://www.route-studio.example/produkt/pro-edition";

    /// <summary>
    /// Hilfe-URL passend zur eingestellten Oberflächensprache: Deutsch für
    /// <c>"de"</c>, sonst die englische Fassung.
    /// </summary>
    public static string OnlineHelpUrl =>
        Loc.Instance.Culture.TwoLetterISOLanguageName.Equals("de", StringComparison.OrdinalIgnoreCase)
            ? OnlineHelpUrlDe : OnlineHelpUrlEn;

    /// <summary>
    /// Built once in the constructor, so the titles and action names stay in the language that was
    /// active then.
    /// </summary>
    public IReadOnlyList<StartPageTileViewModel> Tiles { get; }

    /// <summary>
    /// Rows come from StartPageShortcuts.Build, which also marks each shortcut as available or not.
    /// </summary>
    public IReadOnlyList<StartPageShortcutRow> Shortcuts { get; }

    /// <summary>
    /// May be null; the constructor and OnShowAtStartupChanged both allow for that.
    /// </summary>
    private readonly ISettingsService _settings;

    /// <summary>
    /// No caching: each read of this property opens the flag asset again and creates a new bitmap.
    /// </summary>
    public Bitmap? FlagImage => LoadFlag(Loc.Instance.Culture.TwoLetterISOLanguageName);

    /// <summary>
    /// Case-insensitive lookup, so "DE" and "de" both map to de-DE.png.
    /// </summary>
    private static readonly Dictionary<string, string> FlagFiles = new(StringComparer.OrdinalIgnoreCase)
    {
        ["de"] = "de-DE.png", ["fr"] = "fr-FR.png", ["es"] = "es-ES.png",
        ["it"] = "it-IT.png", ["pt"] = "pt-PT.png", ["nl"] = "nl-NL.png",
    };

    /// <summary>
    /// Returns null when the asset cannot be opened or decoded, so the view must tolerate a missing
    /// flag.
    /// </summary>
    private static Bitmap? LoadFlag(string twoLetter)
    {
        // Any language not in the table, for example "en" or "pl", gets the English flag
        // en-GB.png.
        var file = FlagFiles.TryGetValue(twoLetter, out var f) ? f : "en-GB.png"; // Fallback = Englisch
        try
        {
            using var stream = AssetLoader.Open(new Uri($"avares://DorsaTia.App/Assets/Flags/{file}"));
            return new Bitmap(stream);
        }
        catch (Exception ex)
        {
            // The logged name is the resolved file, which includes the English fallback.
            DebugLog.Write($"[Startseite] Flagge '{file}' fehlt: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Order matters: the setting is read first, then the tiles and shortcuts are built in the
    /// current language.
    /// </summary>
    public StartPageViewModel(ISettingsService settings)
    {
        _settings = settings;
        // Assigning the backing field directly bypasses the generated setter, so
        // OnShowAtStartupChanged does not run and nothing is saved during construction; with no
        // settings service the default is true.
        _showAtStartup = settings?.Get(ShowAtStartupKey, true) ?? true;
        Tiles = BuildTiles();
        Shortcuts = StartPageShortcuts.Build();
    }

    /// <summary>
    /// Creates a link action of kind OpenUrl with only the URL set; SettingsSection stays null.
    /// </summary>
    private static StartPageActionViewModel Url(string name, string url)
        => new() { DisplayName = name, Kind = StartPageActionKind.OpenUrl, Url = url };

    /// <summary>
    /// Creates a plain action whose Url and SettingsSection remain null, so the handler acts only
    /// on Kind.
    /// </summary>
    private static StartPageActionViewModel Act(string name, StartPageActionKind kind)
        => new() { DisplayName = name, Kind = kind };

    /// <summary>
    /// Creates an OpenSettings action that carries the target section name, for example "Routing".
    /// </summary>
    private static StartPageActionViewModel Settings(string name, string section)
        => new() { DisplayName = name, Kind = StartPageActionKind.OpenSettings, SettingsSection = section };

    /// <summary>
    /// Returns eight tiles in a fixed display order; each list ends with a Close action.
    /// </summary>
    private static List<StartPageTileViewModel> BuildTiles()
    {
        // Every s[...] lookup resolves a resource key in the current culture at the moment the
        // tiles are built.
        var s = Localization.Loc.Instance;
        return
        [
            new StartPageTileViewModel
            {
                // The first tile has the longest list: EULA as the default entry, two settings
                // shortcuts ("Features" and "General") and a series of tool actions.
                Title = s["St_TileGettingStarted"], ImageFile = "Beginner.jpg",
                HelpUrl = "https://www.route-studio.example/erste-schritte",
                Actions =
                [
                    new StartPageActionViewModel { DisplayName = s["St_ActionLicenseAgreement"], Kind = StartPageActionKind.OpenEula, IsDefault = true },
                    Settings(s["Label_UserProfile"], "Features"),
                    Act(s["St_ActionAddLicense"], StartPageActionKind.AddLicense),
                    Act(s["St_ActionQuickRouting"], StartPageActionKind.QuickRouting),
                    Act(s["St_ActionDefineLocation"], StartPageActionKind.DefineLocation),
                    Settings(s["St_ActionOpenSettings"], "General"),
                    Act(s["St_ActionOpenStreetView"], StartPageActionKind.StreetView),
                    Act(s["St_ActionNavigationDevices"], StartPageActionKind.NavigationDevices),
                    Act(s["St_ActionDatabaseView"], StartPageActionKind.DatabaseView),
                    Act(s["St_ActionCacheExplorer"], StartPageActionKind.CacheExplorer),
                    Act(s["St_ActionSmartFolders"], StartPageActionKind.SmartFolders),
                    Act(s["St_ActionHotelSearch"], StartPageActionKind.HotelSearch),
                    Act(s["St_ActionShortcuts"], StartPageActionKind.Shortcuts),
                    Act(s["St_Close"], StartPageActionKind.Close),
                ],
            },
            new StartPageTileViewModel
            {
                Title = s["St_TileWatchTutorials"], ImageFile = "Video-Index.jpg",
                HelpUrl = VideoIndexUrl,
                Actions =
                [
                    new StartPageActionViewModel { DisplayName = s["St_ActionWatchOnline"], Kind = StartPageActionKind.OpenUrl, Url = YouTubePlaylistUrl, IsDefault = true },
                    Act(s["St_ActionJumpStart"], StartPageActionKind.JumpStart),
                    Act(s["St_Close"], StartPageActionKind.Close),
                ],
            },
            new StartPageTileViewModel
            {
                Title = s["St_TileImportTracks"], ImageFile = "Record-Track.jpg",
                HelpUrl = "https://www.route-studio.example/gpx-dateien-importieren",
                LaunchTitle = s["St_LaunchTitleImportExport"],
                Actions =
                [
                    new StartPageActionViewModel { DisplayName = s["St_ActionUsbImport"], Kind = StartPageActionKind.UsbImport, IsDefault = true },
                    Act(s["St_ActionAddTrack"], StartPageActionKind.AddGpxFile),
                    Settings(s["St_ActionOpenSettings"], "ImportExport"),
                    Act(s["St_Close"], StartPageActionKind.Close),
                ],
            },
            new StartPageTileViewModel
            {
                Title = s["St_TileCreateRoutes"], ImageFile = "Plan-Route.jpg",
                HelpUrl = "https://www.route-studio.example/routen-planen",
                LaunchTitle = s["St_LaunchTitlePlanRoutes"],
                Actions =
                [
                    Settings(s["St_ActionOpenSettings"], "Routing"),
                    Act(s["St_ActionNavigationDevices"], StartPageActionKind.NavigationDevices),
                    Act(s["St_Close"], StartPageActionKind.Close),
                ],
            },
            new StartPageTileViewModel
            {
                Title = s["St_TileFindLocations"], ImageFile = "Find-Locations.jpg",
                HelpUrl = "https://www.route-studio.example/locations-finden",
                Actions =
                [
                    Act("Google Earth", StartPageActionKind.GoogleEarth),
                    Act("Google Maps", StartPageActionKind.GoogleMaps),
                    Act("geocaching.com", StartPageActionKind.GeoCaching),
                    Act(s["St_Action3DTerrain"], StartPageActionKind.Terrain3D),
                    Act(s["St_Close"], StartPageActionKind.Close),
                ],
            },
            new StartPageTileViewModel
            {
                Title = s["St_TileCreateVideos"], ImageFile = "Animate-Videos.jpg",
                HelpUrl = "https://www.route-studio.example/videos-erstellen",
                Actions = [Act(s["St_Close"], StartPageActionKind.Close)],
            },
            new StartPageTileViewModel
            {
                Title = s["St_TileOtherPlanners"], ImageFile = "Other-Planners.jpg",
                HelpUrl = "https://www.route-studio.example/tomtom-calimoto-mra",
                Actions =
                [
                    Url("OpenStreetMap", "https://www.openstreetmap.org"),
                    Url("TomTom Plan", "https://plan.tomtom.com"),
                    Url("Calimoto", "https://calimoto.com"),
                    Url("MyRoute-app", "https://www.myrouteapp.com"),
                    Url("Kurviger", "https://www.kurviger.de"),
                    Url("Komoot", "https://www.komoot.de"),
                    Url("ADAC", "https://maps.adac.de"),
                    Url("ROUTE YOU", "https://www.routeyou.com"),
                    Url("Wikiloc", "https://www.wikiloc.com"),
                    Url("Overpass Turbo", "https://overpass-turbo.eu"),
                    Act(s["St_Close"], StartPageActionKind.Close),
                ],
            },
            new StartPageTileViewModel
            {
                Title = s["St_TileShareAdventures"], ImageFile = "Share-Adventures.jpg",
                HelpUrl = "https://www.route-studio.example/abenteuer-teilen",
                Actions =
                [
                    new StartPageActionViewModel
                    {
                        // Sets CloseStartPage to true and so overrides the kind's default; the
                        // same AddLicense action in the first tile keeps the default.
                        DisplayName = s["St_ActionAddLicense"], Kind = StartPageActionKind.AddLicense,
                        CloseStartPage = true,
                    },
                    Act(s["St_ActionNavigationDevices"], StartPageActionKind.NavigationDevices),
                    Act(s["St_ActionCloudServices"], StartPageActionKind.CloudServices),
                    Act(s["St_Close"], StartPageActionKind.Close),
                ],
            },
        ];
    }

    /// <summary>
    /// The toolkit generates a ShowAtStartup property from this field; its setter raises the change
    /// notification and calls OnShowAtStartupChanged only when the value actually differs.
    /// </summary>
    [ObservableProperty]
    private bool _showAtStartup;

    /// <summary>
    /// Runs on every user toggle after construction, not for the initial value loaded from the
    /// settings.
    /// </summary>
    partial void OnShowAtStartupChanged(bool value)
    {
        // Without a settings service the change only lasts for this view model instance.
        if (_settings == null) return;
        // Uses the same key that the constructor reads, so the next start sees the stored choice.
        _settings.Set(ShowAtStartupKey, value);
        // Saves at once, so the choice is persisted even if nothing else triggers a save before
        // the app exits.
        _settings.Save();
    }
}
