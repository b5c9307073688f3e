using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.Core.Models;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Services;
using DorsaTia.Data;
using DorsaTia.Data.Entities;
using DorsaTia.Data.Repositories;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Routing;
using DorsaTia.App.Localization;
using DorsaTia.Core.Sharing;

namespace DorsaTia.App.ViewModels;

public partial class MainWindowViewModel
{
    /// <summary>
    /// Zerteilt die aktuell ausgewählte Route in mehrere Reisetage: eine neue Teilroute beginnt jeweils,
    /// wenn die kumulative Streckenlänge von <paramref name="cumulativeTargetsKm"/> erreicht oder überschritten ist
    /// (die letzte Teilroute nimmt den Rest). Die Teilrouten werden benannt, datiert und der Routenliste
    /// hinzugefügt; die Originalroute bleibt ausgewählt. Gibt die Anzahl der erzeugten
    /// Teilrouten zurück (0, falls nichts passiert).
    /// </summary>
    public int SplitCurrentRouteIntoTravelDays(IReadOnlyList<double> cumulativeTargetsKm, DateTime start, double averageSpeed)
    {
        var item = RoutesList.SelectedItem;
        var source = item?.SourceRoute;
        if (item == null || source == null) return 0;

        var parts = TravelDaySplitter.Split(source, cumulativeTargetsKm);
        if (parts.Count == 0) return 0;

        // A null source name becomes empty so naming never fails; the parts are named and dated
        // before they are added.
        TravelDaySplitter.NameAndDate(parts, source.Name ?? string.Empty, start, averageSpeed);

        foreach (var part in parts)
            RoutesList.Items.Add(new RouteItemViewModel(part) { ColorHex = NextRouteColor() });

        // The original route is reselected after the parts are added so the user stays on the
        // route that was split.
        RoutesList.SelectedItem = item;
        UpdateMapRoutesRequested?.Invoke();
        StatusText = string.Format(Loc.Instance["Rt_Status_TravelDaysCreated"], parts.Count);
        return parts.Count;
    }

    // ── Routenverbesserung ("Refine" = Route verbessern) ────────────────────────────

    /// <summary>
    /// Verbessert die aktuell ausgewählte Route mit <paramref name="numberOfRoutePoints"/> Routenpunkten unter
    /// Berücksichtigung von <see cref="IsAutoShapingActive"/>. Das Ergebnis wird als <b>neue Route</b> angelegt
    /// und ausgewählt. Gibt diese Route zurück, oder <c>null</c>, falls nichts zu verbessern ist.
    /// </summary>
    public RouteItemViewModel? RefineCurrentRoute(int numberOfRoutePoints)
    {
        var source = RoutesList.SelectedItem?.SourceRoute;
        // Refining needs at least two route points; a shorter route returns null without adding
        // anything.
        if (source == null || source.RoutePoints.Count < 2) return null;

        var refined = DorsaTia.App.Services.Routing.RouteRefiner.Refine(source, numberOfRoutePoints, IsAutoShapingActive);
        return AddRefinedRoute(refined);
    }

    /// <summary>
    /// Stellt für die ausgewählte Route den <b>Zustand vor der Verbesserung</b> her und legt ihn als neue
    /// Route an (die Originalroute bleibt bestehen). Gibt die neue Route zurück, oder
    /// <c>null</c>, falls die Route keine verbesserten Punkte enthält.
    /// </summary>
    public RouteItemViewModel? ResetRefinementOfCurrentRoute()
    {
        var source = RoutesList.SelectedItem?.SourceRoute;
        if (source == null || !DorsaTia.App.Services.Routing.RouteRefiner.HasRefinedPoints(source)) return null;
        return AddRefinedRoute(DorsaTia.App.Services.Routing.RouteRefiner.ResetRefined(source));
    }

    /// <summary>Legt eine verbesserte Route in der Routenliste an und wählt sie aus.</summary>
    private RouteItemViewModel? AddRefinedRoute(GpxRoute refined)
    {
        // A result with fewer than two points is dropped so no degenerate route enters the list or
        // the selection.
        if (refined.RoutePoints.Count < 2) return null;
        var vm = new RouteItemViewModel(refined) { ColorHex = NextRouteColor() };
        RoutesList.Items.Add(vm);
        RoutesList.SelectedItem = vm;
        UpdateMapRoutesRequested?.Invoke();
        // The status line counts real waypoints only, not the shaping points the refinement may
        // insert.
        int waypoints = DorsaTia.App.Services.Routing.RouteSurgery.RealWaypointIndices(refined).Count;
        StatusText = string.Format(Loc.Instance["Rt_Status_RouteRefined"], waypoints);
        return vm;
    }

// ── Nachbarroute: Vor-/Hinter-Route per Kontextmenü ──────────────────────

/// <summary>
/// Legt für die ausgewählte Route eine <b>Vor-Route</b> an — von
/// <paramref name="location"/> zum ersten Wegpunkt der Route — und berechnet ihren Track neu.
/// Die neue Route ist sofort selektiert.
/// </summary>
public async Task<bool> CreatePrecedingRouteFromAsync(GeoLocation location, string? name = null)
{
    return await CreateAdjacentRouteAsync(location, name, preceding: true);
}

/// <summary>
/// Legt für die ausgewählte Route eine <b>Nach-Route</b> an — vom letzten Wegpunkt zu
/// <paramref name="location"/> — und berechnet ihren Track neu.
/// </summary>
public async Task<bool> CreateSubsequentRouteToAsync(GeoLocation location, string? name = null)
{
    return await CreateAdjacentRouteAsync(location, name, preceding: false);
}

private async Task<bool> CreateAdjacentRouteAsync(GeoLocation location, string? name, bool preceding)
{
    var item = RoutesList.SelectedItem;
    var source = item?.SourceRoute;
    // Fewer than two route points means no boundary waypoint can be taken, so no route is created.
    if (item == null || source == null || source.RoutePoints.Count < 2) return false;

    var realIndices = item.RealWaypointFullIndices;
    if (realIndices.Count == 0) return false;

    // Preceding routes end at the first real waypoint and subsequent routes start at the last one;
    // indices come from the item and address source.RoutePoints, skipping shaping points at either
    // end.
    var boundaryPoint = source.RoutePoints[preceding ? realIndices[0] : realIndices[^1]];
    var boundary = new GeoLocation(boundaryPoint.Latitude, boundaryPoint.Longitude, boundaryPoint.Elevation);

    var newRoute = new GpxRoute
    {
        Name = string.IsNullOrWhiteSpace(name)
            ? (preceding ? Loc.Instance["Rt_Text_PrecedingRouteTo"] : Loc.Instance["Rt_Text_SubsequentRouteTo"]) + ": " + source.Name
            : name,
        Description = (preceding ? Loc.Instance["Rt_Text_PrecedingRouteTo"] : Loc.Instance["Rt_Text_SubsequentRouteTo"]) + ": " + source.Name
    };

    // Point order decides direction: a preceding route runs from the chosen location to the
    // boundary, a subsequent one from the boundary to the location.
    var a = preceding ? location : boundary;
    var b = preceding ? boundary : location;
    newRoute.RoutePoints.Add(new GpxRoutePoint { Latitude = a.Latitude, Longitude = a.Longitude, Elevation = a.Altitude, IsViaPoint = true });
    newRoute.RoutePoints.Add(new GpxRoutePoint { Latitude = b.Latitude, Longitude = b.Longitude, Elevation = b.Altitude, IsViaPoint = true });

    var vm = new RouteItemViewModel(newRoute) { ColorHex = NextRouteColor() };
    RoutesList.Items.Add(vm);
    // The new route must be selected before recalculation, because
    // RecalculateSingleSegmentAsync(0) acts on the selected route's first segment.
    RoutesList.SelectedItem = vm;
    UpdateMapRoutesRequested?.Invoke();

    // A failed recalculation is only logged; the route stays in the list with its straight
    // two-point segment and the method still reports success.
    try
    {
        await RecalculateSingleSegmentAsync(0);
    }
    catch (Exception ex)
    {
        Trace.WriteLine($"CreateAdjacentRouteAsync recalculation failed: {ex}", "Error");
    }
    StatusText = string.Format(Loc.Instance["Rt_Status_RouteCreated"], vm.Name);
    return true;
}

/// <summary>
/// Filter-Button „Finden" zur aktuellen Kartenansicht: wählt in der Datenbank die in diesem
/// Kartenausschnitt liegenden Einträge des gewählten Typs (Track/Route) aus.
/// Liefert die Anzahl der gefundenen Einträge;
/// <c>-1</c> bei fehlendem Kartenausschnitt oder einem Fehler.
/// </summary>
public int FindInMapSection(GpxItemType type)
{
    var db = Database;
    var bounds = CurrentMapBounds;
    if (db == null || bounds == null) return -1;

    try
    {
        // Only the matching table is queried; the ids are materialized once so Count and the
        // selection request see the same list.
        var ids = type == GpxItemType.Track
            ? db.Tracks.GetInBounds(bounds.Value).Select(t => t.Id).ToList()
            : db.Routes.GetInBounds(bounds.Value).Select(r => r.Id).ToList();

        // Selection is requested only for hits, yet the status line reports the count even when it
        // is zero.
        if (ids.Count > 0)
            RequestSelectInDatabase(type, ids);

        StatusText = string.Format(Loc.Instance[type == GpxItemType.Track ? "Rt_Status_TracksFound" : "Rt_Status_RoutesFound"], ids.Count);
        return ids.Count;
    }
    catch (Exception ex)
    {
        Trace.WriteLine($"FindInMapSection({type}) failed: {ex}", "Error");
        return -1;
    }
}

public bool IsRangeMarkerVisible
{
    get => _isRangeMarkerVisible;
    set
    {
        if (_isRangeMarkerVisible == value) return;
        _isRangeMarkerVisible = value;
        OnPropertyChanged();
    }
}

/// <summary>
/// True while a background road route calculation runs.
/// </summary>
public bool IsRouteCalculating { get; private set; }

/// <summary>
/// Meldet einen Routing-Fehler als Hinweisbox. Fehlt die Pro-Lizenz, wird die Pro-Sperre gemeldet statt
/// eines Routing-Fehlers. Abbrüche werden nicht angezeigt; bei der Wegpunkt-Grenze folgt ein Hinweis.
/// Ist die Engine nicht nutzbar und folgt ein Offline-Auswahldialog (<paramref name="offlineDialogFolgt"/>
/// und ein <c>ShowOfflineChoiceRequested</c>-Handler), wird keine Hinweisbox gezeigt. Gibt die Statuszeile zurück.
/// </summary>
private string RoutingFehlerMelden(Exception ex, bool offlineDialogFolgt = false)
{
    // The licence check comes first, so a missing Pro licence is never reported as a routing
    // failure; the current status line is kept unchanged.
    if (ex is Core.Licensing.ProLizenzErforderlichException)
    {
        MeldeProSperre();
        return StatusText;
    }
    var status = RoutingErrorStatus(ex);
    // Cancellation still yields a status text for the caller but shows no message box.
    if (ex is OperationCanceledException)
        return status;
    if (ex is DorsaTia.Api.Valhalla.ValhallaWaypointLimitException)
    {
        HinweisAnzeigen?.Invoke(RoutingFehlerTitel(), status, WegpunktGrenzeHinweis());
        return status;
    }
    bool engineUnavailable = ex is DorsaTia.Api.Valhalla.ValhallaEngineUnavailableException
        or DorsaTia.Api.Valhalla.ValhallaNoRouteException;
    // No message box when an offline choice dialog will follow and someone handles it; without a
    // handler the error is shown here so it is not lost.
    if (engineUnavailable && offlineDialogFolgt && ShowOfflineChoiceRequested != null)
        return status;
    // For unavailable engine or no route the localized status is shown instead of the exception
    // text; the raw message is used only for other errors with a non-blank message.
    string nachricht = engineUnavailable || string.IsNullOrWhiteSpace(ex.Message)
        ? status : ex.Message;
    HinweisAnzeigen?.Invoke(RoutingFehlerTitel(), nachricht, null);
    return status;
}

/// <summary>Lokalisierter Wegpunkt-Grenze-Text (Offline-Valhalla, max_locations); testbar.</summary>
internal static string WegpunktGrenzeText(DorsaTia.Api.Valhalla.ValhallaWaypointLimitException ex)
    => string.Format(DorsaTia.App.Localization.Loc.Instance["Routing_OfflineWaypointLimit"],
        ex.WaypointCount, ex.Limit);

/// <summary>Lokalisierter Hinweis zur Wegpunkt-Grenze (Punkte entfernen oder online rechnen); testbar.</summary>
internal static string WegpunktGrenzeHinweis()
    => DorsaTia.App.Localization.Loc.Instance["Routing_OfflineWaypointLimitHint"];

/// <summary>
/// Hinweisbox-Überschrift für Routing-Fehler: aus <c>Mvm_RoutingError</c> (Muster „Routing-Problem: {0}")
/// wird der Rumpf ohne Platzhalter und Doppelpunkt abgeleitet, damit alle Sprachen passen;
/// ohne Rumpf ein einfaches „Routing".
/// </summary>
internal static string RoutingFehlerTitel()
{
    // The title is derived from the localized pattern rather than a separate key: "{0}" is
    // removed, then trailing ASCII or full-width colons. Example: "Routing-Problem: {0}" becomes
    // "Routing-Problem". An empty remainder falls back to "Routing".
    var rumpf = (DorsaTia.App.Localization.Loc.Instance["Mvm_RoutingError"] ?? string.Empty)
        .Replace("{0}", string.Empty).Trim().TrimEnd(':', '：').Trim();
    return rumpf.Length > 0 ? rumpf : "Routing";
}

/// <summary>
/// Wandelt ein per Routing-Overlay berechnetes, in Abschnitte geteiltes Ergebnis in echte Routen um
/// (eine je Abschnitt). Liefert die Anzahl der angelegten Routen; 0 bedeutet keine Routen umgewandelt.
/// </summary>
public int WandleOverlayInRouten(string overlayName, IReadOnlyList<List<GeoLocation>> abschnitte)
{
    if (abschnitte == null || abschnitte.Count == 0) return 0;
    RouteItemViewModel? erste = null;
    int nr = 0, angelegt = 0;
    foreach (var abschnitt in abschnitte)
    {
        var route = Core.Routing.RoutingOverlayZuRoute.Baue(
            abschnitt, Core.Routing.RoutingOverlayZuRoute.Abschnittsname(overlayName, ++nr),
            TrackConversionWayPointNumber, IsAutoShapingActive);
        // Sections that cannot be built are skipped, but numbering still advances, so section
        // names keep their position (1, 2, 3 even if 2 is missing).
        if (route == null) continue;
        var vm = new RouteItemViewModel(route) { ColorHex = NextRouteColor() };
        RoutesList.Items.Add(vm);
        erste ??= vm;
        angelegt++;
    }
    // When no section produced a route, selection and map remain untouched.
    if (erste == null) return 0;
    RoutesList.SelectedItem = erste;
    UpdateMapRoutesRequested?.Invoke();
    return angelegt;
}

public bool HasTracks => TrackList.Items.Count > 0;

/// <summary>
/// Mobile-Oberfläche: Bearbeitungs-Sichtbarkeiten neu auswerten, sobald sich Track- oder
/// Routenliste ändern (nach Laden/Import/Download/Löschen).
/// </summary>
public void MeldeTeilen()
{
    OnPropertyChanged(nameof(HasTracks));
    OnPropertyChanged(nameof(HasPoisOnMap));
    OnPropertyChanged(nameof(IsTrackSelected));
    OnPropertyChanged(nameof(IsRouteSelected));
    OnPropertyChanged(nameof(KannDocxErzeugen));
    OnPropertyChanged(nameof(KannKiDocxErzeugen));
    OnPropertyChanged(nameof(KannXlsxErzeugen));
}

/// <summary>Mobile-Oberfläche: „Markiertes Item teilen" nur anbieten, wenn DOCX mit ≥2 Punkten erzeugbar ist.</summary>
public bool KannDocxErzeugen
{
    get
    {
        var item = CurrentItem;
        if (item == null) return false;
        // Route: mehr als ein Routenpunkt; Track: mehr als ein Trackpunkt.
        if (item.SourceRoute != null)
            return DorsaTia.Core.Teilen.TeilenRouteBauer.HatMehrAlsEinenPunkt(item.SourceRoute);
        // A track counts points across all segments: two segments of one point each give 2 and
        // allow the export.
        return item.SourceTrack != null
               && item.SourceTrack.Segments.Sum(s => s.TrackPoints.Count) > 1;
    }
}

public bool KannKiDocxErzeugen
{
    get
    {
        var route = CurrentItem?.SourceRoute;
        return route != null && DorsaTia.Core.Teilen.TeilenRouteBauer.HatMehrAlsEinenPunkt(route);
    }
}

/// <summary>
/// Spreadsheet export has the same precondition as the AI document: a route with more than one
/// point; tracks never qualify.
/// </summary>
public bool KannXlsxErzeugen => KannKiDocxErzeugen;

// --- Local folder synchronisation ---

/// <summary>Path of the local synchronisation folder (from settings).</summary>
private string SynchronisationsOrdnerPfad => _settings.Get<string>("SynchronizeAllDirectory", "") ?? "";

/// <summary>Whether local folder synchronisation is enabled in the settings.</summary>
private bool IstSynchronisationEingeschaltet => _settings.Get<bool>("IsSynchronizeAllEnabled", false);

/// <summary>
/// Lässt sich der Synchronisationsordner öffnen? Voraussetzungen: Synchronisation ist eingeschaltet,
/// der Ordner ist gesetzt, und weder Einstellungen noch Rendervideo oder Animation sind aktiv.
/// </summary>
public bool KannSynchronisationsOrdnerOeffnen =>
    SynchronisationsOrdner.LaesstSichOeffnen(
        SynchronisationsOrdnerPfad, IstSynchronisationEingeschaltet,
        false, IsSettingsVisible, IsRenderVideoActive, IsAnimationActive, false);

/// <summary>
/// Synchronisationsordner über den Plattformdienst im Dateimanager öffnen.
/// </summary>
[RelayCommand(CanExecute = nameof(KannSynchronisationsOrdnerOeffnen))]
private void OpenSynchronizeDirectory()
{
    // A null target means there is nothing to open; failures of the platform service are logged
    // and never surface to the user.
    var ziel = SynchronisationsOrdner.ZuOeffnenderPfad(SynchronisationsOrdnerPfad);
    if (ziel == null) return;
    try
    {
        (App.Services?.GetService(typeof(IPlatformService)) as IPlatformService)?.OpenFile(ziel);
    }
    catch (Exception ex)
    {
        DebugLog.Write($"OpenSynchronizeDirectory('{ziel}') fehlgeschlagen: {ex}");
    }
}

/// <summary>Re-evaluate state-dependent UI after import/download changes or after the settings close.</summary>
public void MeldeSynchronisationsOrdner()
{
    OnPropertyChanged(nameof(KannSynchronisationsOrdnerOeffnen));
    OnPropertyChanged(nameof(KannGesamtaustausch));
    // Raised by name because that property is not declared here; the string must match it exactly.
    OnPropertyChanged("IsInstantSharingEnabled");
    OpenSynchronizeDirectoryCommand.NotifyCanExecuteChanged();
}

// --- Instant sharing ---

/// <summary>
/// True when the full exchange may start: synchronisation enabled and neither the settings,
/// an animation nor a video rendering is active.
/// </summary>
public bool KannGesamtaustausch => IstSynchronisationEingeschaltet
    && !IsSettingsVisible && !IsAnimationActive && !IsRenderVideoActive;

// ── Menu bar ──────────────────────────────────────────────────────────────

/// <summary>ShellWindow-Titel mit Benutzerprofil-Zusatz: „Dorsatia {Version}" bzw. bei aktivem Profil „Dorsatia {Version}  - (Name)".</summary>
public string ShellWindowTitle
{
    get
    {
        var anzeigename = UserProfileService.Instance.CurrentDisplayName;
        var basis = "Dorsatia " + AppVersion;
        return string.IsNullOrWhiteSpace(anzeigename) ? basis : $"{basis}  - ({anzeigename})";
    }
}

/// <summary>Sichtbarkeit des Hauptmenüs; wird in den Einstellungen gespeichert.</summary>
public bool IsMainMenuVisible
{
    get => _isMainMenuVisible;
    set
    {
        if (_isMainMenuVisible == value) return;
        _isMainMenuVisible = value;
        // Saved immediately so the menu visibility survives a restart.
        _settings.Set(MainMenuVisibleKey, value);
        _settings.Save();
        OnPropertyChanged();
    }
}

[RelayCommand]
private void ToggleMainMenu() => IsMainMenuVisible = !IsMainMenuVisible;

// ── Compact status line ──

/// <summary>Aktiver Routing-Anbieter für die Statuszeile (localized), leer bei keiner Auswahl.</summary>
public string StatusRoutingProvider
{
    get => _statusRoutingProvider;
    private set { if (_statusRoutingProvider == value) return; _statusRoutingProvider = value; OnPropertyChanged(); }
}

/// <summary>Aktive Routing-Art für die Statuszeile (localized), leer bei keiner Auswahl.</summary>
public string StatusTravelMode
{
    get => _statusTravelMode;
    private set { if (_statusTravelMode == value) return; _statusTravelMode = value; OnPropertyChanged(); }
}

/// <summary>Aktive Routing-Optimierung für die Statuszeile (mit Präfix), leer bei keiner Auswahl.</summary>
public string StatusOptimization
{
    get => _statusOptimization;
    private set { if (_statusOptimization == value) return; _statusOptimization = value; OnPropertyChanged(); }
}

/// <summary>Aktive Präferenz für die Statuszeile (localized), leer bei keiner Auswahl.</summary>
public string StatusPreference
{
    get => _statusPreference;
    private set { if (_statusPreference == value) return; _statusPreference = value; OnPropertyChanged(); }
}

/// <summary>
/// Statuszeile (Provider/Art/optimize/prefer) aus dem ausgewählten Routen-Profil nachziehen — auch bei
/// Sprach- und Profilwechsel, nicht nur einmalig beim Start.
/// </summary>
public void RefreshShellRoutingStatus()
{
    var profile = Routing.SelectedRoutingProfile;
    if (profile == null)
    {
        // Without a profile all four parts are cleared so the status line shows no stale routing
        // settings.
        StatusRoutingProvider = StatusTravelMode = StatusOptimization = StatusPreference = "";
        return;
    }
    // Each profile field is checked with Enum.IsDefined before casting, so an unknown stored value
    // shows an empty text instead of a missing-key lookup.
    StatusRoutingProvider = System.Enum.IsDefined(typeof(RoutingTypeEnum), profile.RoutingType)
        ? Loc.Instance[Core.Routing.RoutingProfileCatalog.ProviderKey((RoutingTypeEnum)profile.RoutingType)] : "";
    StatusTravelMode = System.Enum.IsDefined(typeof(TravelModeEnum), profile.RoutingTravelMode)
        ? RoutingProfileDisplayText.TravelMode((TravelModeEnum)profile.RoutingTravelMode) : "";
    StatusOptimization = System.Enum.IsDefined(typeof(RoutingOptimizationEnum), profile.RoutingOptimizations)
        ? Loc.Instance["Sh_OptimizePrefix"] + " " + Loc.Instance[Core.Routing.RoutingProfileCatalog.OptimizationKey((RoutingOptimizationEnum)profile.RoutingOptimizations)] : "";
    StatusPreference = System.Enum.IsDefined(typeof(RoutingPreferenceEnum), profile.RoutingPreferenceEnum)
        ? Loc.Instance[Core.Routing.RoutingProfileCatalog.PreferenceKey((RoutingPreferenceEnum)profile.RoutingPreferenceEnum)] : "";
}

/// <summary>True wenn ein Kartenpunkt-Ort für die Statuszeilen-Kopien und ‑aktionen verfügbar ist.</summary>
public bool HasStatusLocation => _lastClickedMapLocation != null;

/// <summary>Vollbild-Zustand des Fensters.</summary>
public bool IsFullScreen
{
    get => _isFullScreen;
    set { if (_isFullScreen == value) return; _isFullScreen = value; OnPropertyChanged(); }
}

/// <summary>True, wenn die Karte hoch genug für die Leisten ist.</summary>
public bool IstKarteHochGenugFuerLeisten
{
    get => _istKarteHochGenugFuerLeisten;
    set { if (_istKarteHochGenugFuerLeisten == value) return; _istKarteHochGenugFuerLeisten = value; OnPropertyChanged(); }
}

/// <summary>Die zuletzt in der Karte gewählte Stelle (Lat/Lon) für die Statuszeilen-Kopien und ‑aktionen.</summary>
public GeoLocation? LastClickedMapLocation
{
    get => _lastClickedMapLocation;
    set
    {
        // Equals handles a null on either side; dependent texts and HasStatusLocation are raised
        // only on a real change.
        if (Equals(_lastClickedMapLocation, value)) return;
        _lastClickedMapLocation = value;
        OnPropertyChanged();
        OnPropertyChanged(nameof(StatusLatitudeText));
        OnPropertyChanged(nameof(StatusLongitudeText));
        OnPropertyChanged(nameof(HasStatusLocation));
    }
}

/// <summary>
/// Up to six decimals with trailing zeros dropped, e.g. 48.1 shows as "48.1", not "48.100000".
/// </summary>
public string StatusLatitudeText => _lastClickedMapLocation is { } l ? l.Latitude.ToString("0.######") : "";
public string StatusLongitudeText => _lastClickedMapLocation is { } l ? l.Longitude.ToString("0.######") : "";

/// <summary>Höhenanzeige der Statuszeile; leer blendet sie aus.</summary>
public string StatusAltitudeText
{
    get => _statusAltitudeText;
    // HasStatusAltitude is raised as well because it derives from this text.
    set { if (_statusAltitudeText == value) return; _statusAltitudeText = value; OnPropertyChanged(nameof(StatusAltitudeText)); OnPropertyChanged(nameof(HasStatusAltitude)); }
}

public bool HasStatusAltitude => !string.IsNullOrEmpty(_statusAltitudeText);

/// <summary>Kartenpunkt in die Zwischenablage kopieren.</summary>
public event System.Action<string>? ShellCopyToClipboardRequested;

[RelayCommand]
private void CopyStatusLocation()
{
    if (_lastClickedMapLocation is null) return;
    // The copy always uses six fixed decimals, e.g. "48.100000, 11.500000", unlike the trimmed
    // status-line texts.
    ShellCopyToClipboardRequested?.Invoke(FormattableString.Invariant($"{_lastClickedMapLocation.Latitude:F6}, {_lastClickedMapLocation.Longitude:F6}"));
}

// ── Action-button grid (size and layout of the Edit Tab buttons) ────────────────

/// <summary>Height of the action-button area (at least 40, persisted). On change the grid is re-applied.</summary>
public double ActionButtonGridHeight
{
    get => _actionButtonGridHeight;
    set
    {
        // Values below 40 are raised to 40 before the comparison, so setting 10 twice is a no-op
        // the second time and never stores anything below 40.
        var newHeight = Math.Max(40, value);
        if (Math.Abs(_actionButtonGridHeight - newHeight) < 0.01) return;
        _actionButtonGridHeight = newHeight;
        // The setting stores whole pixels only; 120.4 is saved as 120, while the in-memory height
        // keeps the fraction until restart.
        _settings.Set(ActionButtonGridHeightKey, (int)Math.Round(newHeight));
        _settings.Save();
        // The change notification uses the settings key string as the property name, so bindings
        // only refresh if that key matches this property's name.
        OnPropertyChanged(ActionButtonGridHeightKey);
        ApplyActionButtonGrid();
    }
}

/// <summary>Row count of the action-button grid at the current height.</summary>
public int ActionButtonGridRows
{
    get => _actionButtonGridRows;
    private set { if (_actionButtonGridRows == value) return; _actionButtonGridRows = value; OnPropertyChanged(); }
}

/// <summary>Column count of the action-button grid at the current height.</summary>
public int ActionButtonGridColumns
{
    get => _actionButtonGridColumns;
    private set { if (_actionButtonGridColumns == value) return; _actionButtonGridColumns = value; OnPropertyChanged(); }
}

/// <summary>Action-button height at the current size — all grid buttons uniformly high.</summary>
public double ActionButtonHeight
{
    get => _actionButtonHeight;
    private set { if (Math.Abs(_actionButtonHeight - value) < 0.01) return; _actionButtonHeight = value; OnPropertyChanged(); }
}

/// <summary>Font size of the action buttons — follows the button height.</summary>
public double ActionButtonFontSize
{
    get => _actionButtonFontSize;
    private set { if (Math.Abs(_actionButtonFontSize - value) < 0.01) return; _actionButtonFontSize = value; OnPropertyChanged(); }
}

/// <summary>Derives columns, rows, button height and font size from the grid height.</summary>
public void ApplyActionButtonGrid()
{
    // ButtonHeight = Höhe / Zeilen − 2; die Schrift wächst mit der Buttonhöhe.
    // Höhen 40/120/180/300 geben 2/3/4/5 Zeilen.
    var h = _actionButtonGridHeight;
    // Thresholds follow the ranges 40–70, 71–120, 121–180 and above 180. Example: h = 120 gives 3
    // rows of 38 px (120 / 3 − 2) at font 18; h = 300 gives 5 rows of 58 px at font 32.
    if (h <= 70)
    {
        ActionButtonGridColumns = 9; ActionButtonGridRows = 2;
        ActionButtonHeight = h / 2 - 2; ActionButtonFontSize = 14;
    }
    else if (h <= 120)
    {
        ActionButtonGridColumns = 6; ActionButtonGridRows = 3;
        ActionButtonHeight = h / 3 - 2; ActionButtonFontSize = 18;
    }
    else if (h <= 180)
    {
        ActionButtonGridColumns = 5; ActionButtonGridRows = 4;
        ActionButtonHeight = h / 4 - 2; ActionButtonFontSize = 24;
    }
    else
    {
        ActionButtonGridColumns = 4; ActionButtonGridRows = 5;
        ActionButtonHeight = h / 5 - 2; ActionButtonFontSize = 32;
    }
}

/// <summary>Mehr als ein Eintrag in der Hashtag-Auswahl.</summary>
public bool HasShellHashTags => ShellHashTags.Count > 1;

/// <summary>Ausgewählter Hashtag: filtert Tracks und Routen; leer hebt den Filter auf.</summary>
public string? SelectedShellHashTag
{
    get => _selectedShellHashTag;
    set
    {
        if (_selectedShellHashTag == value) return;
        _selectedShellHashTag = value;
        OnPropertyChanged();
        // A blank or null selection clears the filter directly; only a real tag goes through the
        // click handler.
        if (!string.IsNullOrWhiteSpace(value))
            RaiseHashTagClicked(value, HashTagLinkAction.FilterTracksAndRoutes);
        else
            HashTagFilter = null;
    }
}

/// <summary>Hashtag-Auswahl aus den geladenen Daten aktualisieren.</summary>
public void RefreshShellHashTags()
{
    RefreshLoadedHashTagFilter();
}

// ── Initialisierung ──

/// <summary>One-time shell setup: action-button grid, action buttons, mapping, main menu and status line.</summary>
public void InitializeShell()
{
    // Guard makes setup one-time: the handlers subscribed below would otherwise be attached twice
    // and fire twice per language or profile change.
    if (_shellInitialized) return;
    _shellInitialized = true;
    // The persisted height is clamped to 40 as the setter does, so a stored value below 40 cannot
    // yield buttons of zero or negative height; ApplyActionButtonGrid must run before any button
    // is laid out.
    _actionButtonGridHeight = Math.Max(40, _settings.Get<int>(ActionButtonGridHeightKey, 120));
    ApplyActionButtonGrid();
    InitializeActionButtons();
    InitializeMapping();
    _isMainMenuVisible = _settings.Get<bool>(MainMenuVisibleKey, true);
    UserProfileService.Instance.ModeChanged += _ => OnPropertyChanged(nameof(ShellWindowTitle));
    // A language switch re-localizes the status line, the tooltips and the window title, because
    // all three read Loc at the time they are computed rather than caching a translation.
    Loc.Instance.PropertyChanged += (_, _) => { RefreshShellRoutingStatus(); RefreshActionButtonTooltips(); OnPropertyChanged(nameof(ShellWindowTitle)); };
    Routing.PropertyChanged += OnShellRoutingPropertyChanged;
    RefreshShellRoutingStatus();
    RefreshShellHashTags();
}

private void OnShellRoutingPropertyChanged(object? sender, PropertyChangedEventArgs e)
{
    // Statuszeile bei Wechsel des Routing-Profils nachziehen.
    if (e.PropertyName == nameof(Routing.SelectedRoutingProfile))
        RefreshShellRoutingStatus();
}

/// <summary>Time-zone correction of track times (persisted setting).</summary>
public bool IsTrackTimeZoneCorrectionEnabled
{
    // Read from settings on every access with default on; no backing field exists, so the
    // comparison below also reads settings.
    get => _settings.Get<bool>("IsTrackTimeZoneCorrectionEnabled", true);
    set
    {
        if (IsTrackTimeZoneCorrectionEnabled == value) return;
        _settings.Set("IsTrackTimeZoneCorrectionEnabled", value);
        _settings.Save();
        // The shared display flag is updated before the item and editor refresh, so both redraw
        // times with the new correction.
        TrackTimeZoneDisplay.IsEnabled = value;
        OnPropertyChanged();
        CurrentItem?.AktualisiereZeitanzeige();
        TrackEditor.AktualisiereZeitanzeige();
    }
}

// ── Rückgängig/Wiederholen-Verlauf für Routen und Tracks ──────────────────

/// <summary>Verlauf für Tracks via Einstellung an-/abschaltbar (Standard an).</summary>
public bool IsTrackVersioningEnabled => _settings.Get<bool>("IsTrackVersioningEnabled", true);

/// <summary>Verlauf für Routen via Einstellung an-/abschaltbar (Standard an).</summary>
public bool IsRouteVersioningEnabled => _settings.Get<bool>("IsRouteVersioningEnabled", true);

/// <summary>Eines der zwei Versionsverlaufs-Fenster umschalten.</summary>
public event Action<VersionKind>? VersionsWindowToggleRequested;

/// <summary>Einmalige Versionsverlaufs-Anbindung: Ein-/Ausschalter und Listen-Änderungen verfolgen.</summary>
public void WireTrackRouteVersioning()
{
    // One-time wiring: a second call would subscribe every list and item handler again and record
    // each change twice.
    if (_trackRouteVersioningWired) return;
    _trackRouteVersioningWired = true;

    var vm = VersionsManager.Current;
    // The manager asks per kind at call time, so changing either setting takes effect without
    // rewiring.
    vm.IsEnabledFor = kind => kind == VersionKind.Route ? IsRouteVersioningEnabled : IsTrackVersioningEnabled;
    vm.EnabledChanged += OnVersioningSettingsChanged;

    RoutesList.Items.CollectionChanged += OnVersionedListChanged;
    TrackList.Items.CollectionChanged += OnVersionedListChanged;
    // Items already in the lists are hooked here; items added later are expected to be hooked
    // through OnVersionedListChanged, which receives the CollectionChanged events subscribed just
    // above.
    foreach (var routeEintrag in RoutesList.Items.Concat(TrackList.Items))
        routeEintrag.PropertyChanged += OnVersionedItemPropertyChanged;
    TrackEditor.Changed += OnTrackEditorChangedForVersions;
    PropertyChanged += OnPropertyChangedForVersions;
}

private void OnVersioningSettingsChanged()
{
    OnPropertyChanged(nameof(IsTrackVersioningEnabled));
    OnPropertyChanged(nameof(IsRouteVersioningEnabled));
    // Commands are re-evaluated because their CanExecute depends on the enabled state.
    MeldeFassungsBefehle();
}

private void OnPropertyChangedForVersions(object? sender, PropertyChangedEventArgs e)
{
    // Only properties that affect the version commands trigger a re-evaluation.
    if (e.PropertyName is nameof(CurrentItem) or nameof(IsTrackSelected) or nameof(IsRouteSelected)
        or nameof(IsCurrentTrackValid) or nameof(IsEditorOpen))
    {
        MeldeFassungsBefehle();
    }
}

private void MeldeFassungsBefehle()
{
    OpenTrackVersionsCommand.NotifyCanExecuteChanged();
    UndoTrackChangesCommand.NotifyCanExecuteChanged();
    RedoTrackChangesCommand.NotifyCanExecuteChanged();
    OpenRouteVersionsCommand.NotifyCanExecuteChanged();
    UndoRouteChangesCommand.NotifyCanExecuteChanged();
    RedoRouteChangesCommand.NotifyCanExecuteChanged();
}
}
