using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Models;
using DorsaTia.Core.Routing;
using DorsaTia.Core.Services;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Quickrouting — point-by-point route planning on the map. While the mode is
/// active, map clicks add points here, and a leg is computed between
/// consecutive points.
/// </summary>
public partial class QuickRoutingViewModel : ViewModelBase
{
    private readonly MainWindowViewModel _parent;
    private readonly ISettingsService _settings;
    private bool _offlineNoticeShown;
    private Exception? _pendingOfflineNotice;
    private GeoLocation? _pendingOfflineLocation;
    // Raised by Undo and Reset so that legs computed before them are discarded.
    private int _routeVersion;

    public List<GeoLocation> Points { get; } = new();
    public List<List<GeoLocation>> Segments { get; } = [];

    /// <summary>Name des Quick Routings. Wird per Reverse-Geocoding aus Start- und
    /// Zielort gebildet, sofern die automatische Benennung an ist.</summary>
    [ObservableProperty]
    private string _routeName = "";

    /// <summary>Geschätzte Gesamt-Fahrzeit aus Distanz und Tempo, vorformatiert
    /// für die Anzeige.</summary>
    [ObservableProperty] private string _durationText = "";

    /// <summary>Gesamtdistanz, vorformatiert in der eingestellten Einheit.</summary>
    [ObservableProperty] private string _distanceText = "";

    [ObservableProperty] private bool _isActive;
    [ObservableProperty] private bool _isAutomaticRoutingEnabled;
    public const string AutoNamingKey = "IsQuickRouteAutoNamingEnabled";

    [ObservableProperty] private int _pointCount;

    public bool IsQuickRouteAutoNamingEnabled
    {
        get => _settings.Get(AutoNamingKey, false);
        set
        {
            // An unchanged value returns early, so the setting is not saved again and no change is
            // raised.
            if (IsQuickRouteAutoNamingEnabled == value) return;
            _settings.Set(AutoNamingKey, value);
            _settings.Save();
            OnPropertyChanged(AutoNamingKey);
            // Toggling auto naming changes whether RefreshRouteName may run, so its command state
            // is refreshed.
            RefreshRouteNameCommand.NotifyCanExecuteChanged();
        }
    }

    public bool HasRoute => Points.Count > 0;

    /// <summary>Wird bei jeder Änderung an Punkten oder Segmenten ausgelöst.</summary>
    public event Action? Changed;

    public QuickRoutingViewModel(MainWindowViewModel parent, ISettingsService settings)
    {
        _parent = parent;
        _settings = settings;
        // Automatic routing defaults to on when no setting has been stored yet.
        _isAutomaticRoutingEnabled = settings.Get("IsAutomaticRoutingEnabled", true);
        // Im Offline-Modus lassen sich die Segmente nicht nachrechnen.
        _parent.Map.PropertyChanged += (_, e) =>
        {
            // Only the offline-mode property affects a command, namely whether legs can be
            // recalculated.
            if (e.PropertyName == nameof(MapViewModel.IsOfflineModeActive))
                CalculateSegmentsCommand.NotifyCanExecuteChanged();
        };
    }

    partial void OnIsActiveChanged(bool value) => MeldeKommandos();

    partial void OnIsAutomaticRoutingEnabledChanged(bool value)
    {
        _settings.Set("IsAutomaticRoutingEnabled", value);
        _settings.Save();
    }

    // ---------------- can-execute ----------------

    // Nur bedienbar solange der Modus aktiv und eine Route angelegt ist.
    private bool KannAnDerRouteArbeiten => IsActive && HasRoute;

    // Zusätzlich nicht im Offline-Modus.
    private bool KannSegmenteBerechnen => IsActive && HasRoute && !_parent.Map.IsOfflineModeActive;

    // Immer wenn der Modus aktiv ist.
    private bool KannHilfeZeigen => IsActive;

    /// <summary>Meldet allen Kommandos eine geänderte Ausführbarkeit.</summary>
    private void MeldeKommandos()
    {
        CreateRouteCommand.NotifyCanExecuteChanged();
        ResetCommand.NotifyCanExecuteChanged();
        ClearSegmentsCommand.NotifyCanExecuteChanged();
        CalculateSegmentsCommand.NotifyCanExecuteChanged();
        UndoCommand.NotifyCanExecuteChanged();
        ShowHelpCommand.NotifyCanExecuteChanged();
        OpenInspectorCommand.NotifyCanExecuteChanged();
    }

    /// <summary>Namen nachziehen, wenn die automatische Benennung an ist: ab zwei
    /// Punkten per Reverse-Geocoding, darunter leer.</summary>
    private async Task NamenNachziehenAsync()
    {
        RefreshRouteNameCommand.NotifyCanExecuteChanged();
        if (!IsQuickRouteAutoNamingEnabled) return; // Schalter aus: Hand-Eintrag bleibt heilig
        // A route with fewer than two points has no start and end, so the name is cleared instead
        // of geocoded.
        var name = Points.Count >= 2 ? await ResolveRouteNameAsync() : string.Empty;
        RouteName = name; // weniger als 2 Punkte → leer
    }

    // ---------------- lifecycle ----------------

    public void Open()
    {
        // Opening while already active first discards the current route, so points from the old
        // session never mix with the new one.
        if (IsActive)
            Reset();
        foreach (var item in _parent.TrackList.Items)
            item.IsSelected = false;
        foreach (var item in _parent.RoutesList.Items)
            item.IsSelected = false;
        if (_parent.TrackList.SelectedItem is not null)
            _parent.TrackList.SelectedItem = null;
        if (_parent.RoutesList.SelectedItem is not null)
            _parent.RoutesList.SelectedItem = null;
        IsActive = true;
        // This sits after Reset so the offline notice can show again in the new session.
        _offlineNoticeShown = false;
        UpdateInfos();
        _parent.StatusText = Loc.Instance["Mw_QuickRoutingHint"];
    }

    /// <param name="confirm">Ja/Nein-Rückfrage -> antwort.
    /// Ja -> Route anlegen, Nein -> Pois von der Karte nehmen.</param>
    public async Task CloseAsync(Func<string, string, Task<bool>> confirm)
    {
        if (HasRoute)
        {
            // The route must be created here, before the Reset below clears Points and Segments.
            if (await confirm(Loc.Instance["Qr_KeepRouteQuestion"], Loc.Instance["Qr_KeepRouteTitle"]))
                await CreateRouteAsync();
            else
                _parent.ClearPoisOnMap();
        }
        Reset();
        IsActive = false;
        _parent.ArePoisVisibleOnMap = true;
    }

    /// <summary>Klick mit dem Modus aktiv: der neue Punkt kommt ans Ende der
    /// Route und die Strecke zum vorherigen Punkt (sofern es einen gibt) wird
    /// über die normale Routing-Infrastruktur geholt.</summary>
    public async Task AddPointAsync(GeoLocation location)
    {
        Points.Add(location);
        if (Points.Count >= 2)
        {
            var version = _routeVersion;
            var segment = await ComputeSegmentAsync(Points[^2], location);
            if (version != _routeVersion) return;
            Segments.Add(segment);
        }
        UpdateInfos();
        NamenNachziehenAsync(); // läuft nebenher, ohne darauf zu warten
        Changed?.Invoke();
        await FlushOfflineNoticeAsync();
    }

    private async Task<List<GeoLocation>> ComputeSegmentAsync(GeoLocation start, GeoLocation end)
    {
        var straight = new List<GeoLocation> { start, end };
        // Every early return yields a two-point straight leg, so callers always get a segment with
        // valid ends.
        if (!IsAutomaticRoutingEnabled) return straight;
        var provider = _parent.Routing.SelectedProvider;
        if (provider is null) return straight;
        // Pro-Sperre: bei Sperre die gerade Linie.
        if (_parent.ProSperreGreift(provider)) return straight;

        try
        {
            var waypoints = new List<GeoLocation> { start, end };
            var result = await provider.CalculateRouteAsync(waypoints, _parent.Routing.BuildRoutingOptions());
            // A result with fewer than two points is treated as no route and falls back to the
            // straight line.
            if (result.Points.Count < 2) return straight;
            // The routed points are framed by the exact clicked start and end, so every segment
            // begins at Points[i] and ends at Points[i+1]. ClearSegments keeps only seg[0] and
            // seg[^1], and CreateRouteAsync skips both ends, so both depend on this framing.
            var points = new List<GeoLocation>(result.Points.Count + 2) { start };
            points.AddRange(result.Points);
            points.Add(end);
            return points;
        }
        catch (Exception ex) when (ex is Api.Valhalla.ValhallaEngineUnavailableException
                                      or Api.Valhalla.ValhallaNoRouteException)
        {
            // Offline-Routing nicht verfügbar: Hinweis einmal pro Sitzung
            // vormerken (wird nach der Segmentberechnung gezeigt), dann die
            // direkte Linie.
            Trace.WriteLine($"QuickRouting offline-routing failed: {ex.Message}");
            // The offline notice is queued only once per session. Open and Reset clear the flag,
            // so the next session can show it again.
            if (!_offlineNoticeShown)
            {
                _offlineNoticeShown = true;
                _pendingOfflineNotice = ex;
                _pendingOfflineLocation = start;
            }
            return straight;
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"QuickRouting segment failed: {ex.Message}");
            return straight;
        }
    }

    /// <summary>
    /// This runs after Changed has fired, so the map already shows the straight fallback before the
    /// notice appears. The pending fields are cleared before awaiting, so a second flush cannot
    /// show the same notice twice.
    /// </summary>
    private async Task FlushOfflineNoticeAsync()
    {
        var ex = _pendingOfflineNotice;
        if (ex is null) return;
        var loc = _pendingOfflineLocation;
        _pendingOfflineNotice = null;
        _pendingOfflineLocation = null;
        await _parent.ShowOfflineRoutingNoticeAsync(ex, loc);
    }

    /// <summary>Einen vorhandenen Punkt versetzen: angrenzende Segmente erst als
    /// gerade Linie, dann neu berechnen.</summary>
    public async Task MovePointAsync(int index, GeoLocation newLocation)
    {
        if (index < 0 || index >= Points.Count) return;
        Points[index] = newLocation;

        // Segments[i] always joins Points[i] and Points[i+1], so a point has an incoming segment
        // at index-1 and an outgoing one at index. The Segments.Count checks keep this from
        // indexing past the end if the list is shorter than Points.Count - 1.
        var hasPrev = index > 0 && index - 1 < Segments.Count;
        var hasNext = index < Points.Count - 1 && index < Segments.Count;
        // Straight placeholders go in first so that the Changed event below lets the map redraw
        // the moved point at once. The routed legs are awaited only after that.
        if (hasPrev) Segments[index - 1] = new List<GeoLocation> { Points[index - 1], Points[index] };
        if (hasNext) Segments[index] = new List<GeoLocation> { Points[index], Points[index + 1] };

        UpdateInfos();
        NamenNachziehenAsync();
        Changed?.Invoke();

        var version = _routeVersion;
        if (hasPrev)
        {
            var prev = await ComputeSegmentAsync(Points[index - 1], Points[index]);
            if (version != _routeVersion) return;
            Segments[index - 1] = prev;
        }
        if (hasNext)
        {
            var next = await ComputeSegmentAsync(Points[index], Points[index + 1]);
            if (version != _routeVersion) return;
            Segments[index] = next;
        }
        UpdateInfos();
        NamenNachziehenAsync();
        Changed?.Invoke();
        await FlushOfflineNoticeAsync();
    }

    [RelayCommand(CanExecute = nameof(KannAnDerRouteArbeiten))]
    private void Undo()
    {
        // Undo drops the last point together with its incoming segment. With a single point
        // Segments is empty, so only the point goes, as it does while the point's leg is still
        // being computed and not yet in Segments.
        _routeVersion++;
        if (Points.Count > 0) Points.RemoveAt(Points.Count - 1);
        if (Segments.Count > 0 && Segments.Count >= Points.Count) Segments.RemoveAt(Segments.Count - 1);
        UpdateInfos();
        NamenNachziehenAsync();
        Changed?.Invoke();
    }

    [RelayCommand(CanExecute = nameof(KannAnDerRouteArbeiten))]
    private void Reset()
    {
        _routeVersion++;
        Points.Clear();
        Segments.Clear();
        _offlineNoticeShown = false;
        _pendingOfflineNotice = null;
        _pendingOfflineLocation = null;
        UpdateInfos();
        NamenNachziehenAsync();
        Changed?.Invoke();
    }

    [RelayCommand(CanExecute = nameof(KannAnDerRouteArbeiten))]
    private void ClearSegments()
    {
        for (var i = 0; i < Segments.Count; i++)
        {
            var seg = Segments[i];
            if (seg.Count > 2) Segments[i] = [seg[0], seg[^1]];
        }
        UpdateInfos();
        NamenNachziehenAsync();
        Changed?.Invoke();
    }

    [RelayCommand(CanExecute = nameof(KannSegmenteBerechnen))]
    private async Task CalculateSegments()
    {
        // With fewer than two points there is no leg to recompute.
        if (Points.Count < 2) return;
        var progress = ProgressInfoManager.Current;
        // There is one progress step per leg, so the maximum is Points.Count - 1.
        var token = progress.Open(Loc.Instance["Mvm_RecalcRoute"], 0, Points.Count - 1, 0, nameof(CalculateSegments));
        try
        {
            // Both bounds are checked, so a Segments list shorter than the point count is never
            // indexed past its end.
            for (var i = 0; i < Points.Count - 1 && i < Segments.Count; i++)
            {
                if (progress.IsCancellationRequested) break;
                progress.Report(Loc.Instance["Mvm_RecalcRoute"], i + 1, Points.Count - 1, token);
                Segments[i] = await ComputeSegmentAsync(Points[i], Points[i + 1]);
            }
        }
        finally
        {
            // Progress is closed and the display refreshed even when a leg is cancelled or throws.
            // Legs finished before that keep their new shape.
            await progress.CloseAsync(token);
            UpdateInfos();
            Changed?.Invoke();
        }
        await FlushOfflineNoticeAsync();
    }

    [RelayCommand(CanExecute = nameof(KannAnDerRouteArbeiten))]
    private async Task CreateRoute()
    {
        // Auch das Anlegen bekommt eine Fortschrittsanzeige.
        var fortschritt = ProgressInfoManager.Current.Open(
            Loc.Instance["Qr_ProgressCreatingRoute"], 0, 3, 0, nameof(CreateRoute));
        try
        {
            ProgressInfoManager.Current.Report(1, fortschritt);
            await CreateRouteAsync();
            ProgressInfoManager.Current.Report(3, fortschritt);
        }
        finally
        {
            ProgressInfoManager.Current.Close(fortschritt);
        }
    }

    [RelayCommand(CanExecute = nameof(KannHilfeZeigen))]
    private void ShowHelp()
    {
        Helpers.Hilfe.Oeffne("https://www.routing-help.example/quick-routing");
    }

    /// <summary>Schaltet die Höhenprofil-Anzeige um.</summary>
    [RelayCommand(CanExecute = nameof(HasRoute))]
    private void OpenInspector() => _parent.IsElevationVisible = !_parent.IsElevationVisible;

    /// <summary>Namen neu ermitteln — unabhängig vom Auto-Benennungs-Schalter.</summary>
    [RelayCommand(CanExecute = nameof(KannNamenAuffrischen))]
    private async Task RefreshRouteName() => RouteName = await ResolveRouteNameAsync();
    private bool KannNamenAuffrischen() => Points.Count >= 2;

    /// <summary>Baut aus Punkten und Segmenten eine Route, füllt die Höhen und
    /// übergibt sie an das Hauptfenster.</summary>
    private async Task CreateRouteAsync()
    {
        // A route needs at least two points. With fewer, nothing is created.
        if (Points.Count < 2) return;
        // Name nur ermitteln, wenn die automatische Benennung an ist oder noch keiner gesetzt ist
        if (IsQuickRouteAutoNamingEnabled || string.IsNullOrWhiteSpace(RouteName))
            RouteName = await ResolveRouteNameAsync();
        var route = new GpxRoute { Name = RouteName.Trim() };
        // Via-/Shaping-Markierung nur, wenn die Shaping-Option nicht auf OFF steht.
        var shapingNativ = !string.Equals(
            _settings.Get("ShapingPointOptionKey", "AUTO"), "OFF", StringComparison.OrdinalIgnoreCase);
        for (var i = 0; i < Points.Count; i++)
        {
            var point = Points[i];
            var rp = new GpxRoutePoint { Latitude = point.Latitude, Longitude = point.Longitude };
            if (shapingNativ)
            {
                // With native shaping, only the first and last clicked points are via points and
                // the inner clicked points are shaping points. Calculated points get neither flag
                // and are marked with Source "calc".
                var istVia = i == 0 || i == Points.Count - 1;
                rp.IsViaPoint = istVia;
                rp.IsShapingPoint = !istVia;
            }
            route.RoutePoints.Add(rp);
            // The last point has no outgoing segment, so only its route point is added.
            if (i >= Segments.Count) continue;
            var segment = Segments[i];
            // Index 0 and the last index are the clicked points already added as route points, so
            // only the inner vertices are appended.
            for (var j = 1; j < segment.Count - 1; j++) // Endpunkte sind schon Routenpunkte
            {
                route.RoutePoints.Add(new GpxRoutePoint
                {
                    Latitude = segment[j].Latitude,
                    Longitude = segment[j].Longitude,
                    Source = "calc",
                });
            }
        }

        // A failure while filling elevations is swallowed, so the route is still handed over
        // without heights.
        try { await _parent.Elevation.FillElevationAsync(route.RoutePoints.Cast<GpxPoint>().ToList()); }
        catch { /* Fehler bei der Höhenabfrage verhindern das Anlegen nicht */ }
        _parent.AddQuickRoute(route);
    }

    /// <summary>Start- und Ziel-Ort per Reverse-Geocoding → z.B. "Start - Ziel". Gleiche
    /// Orte oder kein Zielort ergeben "Start - Rundfahrt". Ohne Geocoder oder Startort
    /// wird ein Name aus "Neue Route" und Uhrzeit gebildet.</summary>
    private async Task<string> ResolveRouteNameAsync()
    {
        var fallback = $"{Loc.Instance["Qr_NewRoute"]} {DateTime.Now:HH:mm}";
        // With fewer than two points, or without a registered geocoder, the name falls back to the
        // localized "new route" text plus the current time.
        if (Points.Count < 2) return fallback;
        if (App.Services?.GetService(typeof(IGeocodingService)) is not IGeocodingService geo) return fallback;
        try
        {
            var startName = await ResolveLocalityAsync(geo, Points[0]);
            var endName = await ResolveLocalityAsync(geo, Points[^1]);
            // Without a start town no meaningful name can be formed, so the time-based fallback is
            // used even if the end town is known.
            if (string.IsNullOrEmpty(startName))
                return fallback;
            // The name becomes a round trip when both towns match, ignoring case, or when the end
            // has no town.
            return string.Equals(startName, endName, StringComparison.OrdinalIgnoreCase) || string.IsNullOrEmpty(endName)
                ? $"{startName} - {Loc.Instance["Qr_Roundtrip"]}"
                : $"{startName} - {endName}";
        }
        catch { return fallback; }
    }

    /// <summary>Erster Teil des Anzeigenamens (vor dem ersten Komma).</summary>
    private static async Task<string?> ResolveLocalityAsync(IGeocodingService geo, GeoLocation p)
    {
        try
        {
            var hit = await geo.ReverseAsync(p.Latitude, p.Longitude);
            // Only the text before the first comma of the display name is kept. A missing hit or
            // name yields null, which the caller treats as no town.
            return hit?.DisplayName?.Split(',')[0].Trim();
        }
        catch { return null; }
    }

    private void UpdateInfos()
    {
        double distanceMeters = 0;
        // The count is the number of displayed vertices. The first point counts once, and each
        // segment then adds every vertex after its first. For example, three points joined by
        // straight legs give 1 + 1 + 1 = 3. A routed leg with 5 vertices adds 4.
        var count = Points.Count > 0 ? 1 : 0;
        foreach (var segment in Segments)
        {
            for (var i = 1; i < segment.Count; i++)
            {
                distanceMeters += segment[i - 1].DistanceTo(segment[i]);
                count++;
            }
        }
        var km = distanceMeters / 1000.0;
        var unit = _settings.Get("DistanceUnit", "km") ?? "km";
        // Any unit setting other than "mi" is shown in kilometres.
        DistanceText = Einheiten.Distanz(km, unit == "mi", 2);
        var speedKmh = _settings.Get("AverageDrivingSpeed", 50);
        // A zero or negative stored speed would make the division give infinity or a negative
        // time, so it falls back to 50 km/h.
        if (speedKmh <= 0) speedKmh = 50;
        var hours = km / speedKmh;
        var duration = TimeSpan.FromHours(hours);
        // Hours come from TotalHours, so durations past a day do not wrap. For example, 25 km at
        // 50 km/h is 0.5 h and shows "00:30". A 26 h 5 min trip shows "26:05".
        DurationText = $"{(int)duration.TotalHours:00}:{duration.Minutes:00} {Loc.Instance["Info_Hours"]}";
        PointCount = count;
        OnPropertyChanged(nameof(HasRoute));
        MeldeKommandos();
    }
}
