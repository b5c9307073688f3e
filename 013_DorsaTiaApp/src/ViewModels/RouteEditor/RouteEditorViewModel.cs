using System.Net.Http;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Localization;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Models;
using DorsaTia.Core.Routing;
using DorsaTia.Core.Services;

namespace DorsaTia.App.ViewModels.RouteEditor;

/// <summary>
/// ViewModel für den Routen-Editor (volle Version).
/// </summary>
public partial class RouteEditorViewModel : ViewModelBase
{
    #region Observable Properties

    [ObservableProperty]
    private RouteViewModel _route;

    /// <summary>
    /// Der aktive Routenpunkt.
    /// </summary>
    [ObservableProperty]
    private EditGpxRoutePointViewModel _activeRoutePoint;

    [ObservableProperty]
    private bool _isVisible;

    [ObservableProperty]
    private bool _isAutoZoomEnabled;

    [ObservableProperty]
    private bool _isShowAllPushpinsActive;

    /// <summary>
    /// Aktuelle Position des Slider im Routen-Slider.
    /// </summary>
    [ObservableProperty]
    private double _sliderIndex;

    /// <summary>
    /// Zeitsteuerung der Route.
    /// </summary>
    [ObservableProperty]
    private GpxTimeType _currentRouteTimeType;

    /// <summary>
    /// Zeitsteuerung der Route.
    /// </summary>
    [ObservableProperty]
    private DateTime? _currentRouteTime = DateTime.Today.AddHours(DateTime.Now.Hour + 1);

    #endregion

    /// <summary>
    /// Auswahl der Zeitsteuerungsarten mit ihren Anzeigetexten.
    /// </summary>
    public Dictionary<GpxTimeType, string> TimeTypes { get; } = new()
    {
        [GpxTimeType.Undefined] = Loc.Instance["Mvm_TimeIgnore"],
        [GpxTimeType.Departure] = Loc.Instance["Mvm_TimeDeparture"],
        [GpxTimeType.Arrival] = Loc.Instance["Mvm_TimeArrival"]
    };

    /// <summary>
    /// Gespeicherte berechnete Varianten je Segment (Schlüssel: Startpunkt des Segments).
    /// </summary>
    private readonly Dictionary<GpxRoutePoint, List<CalculatedRouteViewModel>> _segmentVariants = new();

    /// <summary>
    /// Die aktuell in der Route stehende Variante je Segment.
    /// </summary>
    private readonly Dictionary<GpxRoutePoint, CalculatedRouteViewModel> _activeVariant = new();

    /// <summary>
    /// Unterdrückt das Umschalten der Variante, während die Zeilen befüllt werden.
    /// </summary>
    private bool _suppressVariantSwitch;

    /// <summary>
    /// Zugeordnetes MainViewModel (für Distanzeinheit etc.).
    /// </summary>
    public MainWindowViewModel MainViewModel { get; }

    /// <summary>
    /// Ob eine Zeitsteuerung gewählt ist.
    /// </summary>
    public bool IsCurrentRouteTimeEnabled => CurrentRouteTimeType != GpxTimeType.Undefined;

    /// <summary>
    /// Höchster Wert des Routen-Sliders (Index des letzten Routenpunkts).
    /// </summary>
    public double SliderMaximum => Math.Max(0, (Route?.RoutePoints.Count ?? 1) - 1);

    /// <summary>
    /// Farbe des Push-Pin-Schalters.
    /// </summary>
    public IBrush PushPinsBrush
    {
        get
        {
            if (!IsShowAllPushpinsActive)
                return new SolidColorBrush(Color.Parse("#FFFFFFFF"));
            // A new brush is created on every read; the getter is only re-read after
            // OnIsShowAllPushpinsActiveChanged.
            return new SolidColorBrush(Color.Parse("#FFFFA500"));
        }
    }

    public event Action CloseRequested;
    public event Action FitToRouteRequested;
    public event Action<EditGpxRoutePointViewModel> CurrentRoutePointChanged;

    /// <summary>
    /// Geocoding im View anfordern (dort liegt die SearchBox).
    /// </summary>
    public event Action<EditGpxRoutePointViewModel, string> LocationSearchRequested;
    /// <summary>
    /// Kommentardialog im View öffnen.
    /// </summary>
    public event Action<EditGpxRoutePointViewModel> EditCommentRequested;

    public RouteEditorViewModel(MainWindowViewModel parent)
    {
        MainViewModel = parent;
        if (MainViewModel != null)
        {
            // Ändert sich die Shaping-Freigabe im MainViewModel, werden die Shaping-Kommandos neu bewertet.
            MainViewModel.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(MainWindowViewModel.IsManualShapingEnabled))
                    RefreshShapingCommandStates();
            };
        }
    }

    /// <summary>
    /// Ob manuelles Shaping erlaubt ist; ohne MainViewModel gilt es als erlaubt.
    /// </summary>
    private bool IsManualShapingEnabled() => MainViewModel?.IsManualShapingEnabled ?? true;

    /// <summary>
    /// Ob das Setzen des Shaping im Routenpunkt anzubieten ist.
    /// </summary>
    private bool CanSetShapingPoint(string guid) => IsManualShapingEnabled();

    /// <summary>
    /// Re-evaluiert die vier Shaping-Kommandos, deren <c>CanExecute</c> von der Shaping-Freigabe abhängt.
    /// </summary>
    private void RefreshShapingCommandStates()
    {
        SetShapingOffCommand.NotifyCanExecuteChanged();
        SetShapingOnCommand.NotifyCanExecuteChanged();
        SetShapingPointOnCommand.NotifyCanExecuteChanged();
        SetShapingPointOffCommand.NotifyCanExecuteChanged();
    }

    private void OnInnerCurrentRoutePointChanged(EditGpxRoutePointViewModel point)
    {
        ActiveRoutePoint = point;
        SetStartingPointCommand.NotifyCanExecuteChanged();
        CurrentRoutePointChanged?.Invoke(point);
    }

    partial void OnRouteChanged(RouteViewModel value)
    {
        OnPropertyChanged(nameof(SliderMaximum));
    }

    partial void OnRouteChanged(RouteViewModel oldValue, RouteViewModel newValue)
    {
        if (oldValue != null)
            oldValue.CurrentRoutePointChanged -= OnInnerCurrentRoutePointChanged;
        if (newValue != null)
            newValue.CurrentRoutePointChanged += OnInnerCurrentRoutePointChanged;
        SetStartingPointCommand.NotifyCanExecuteChanged();
    }

    partial void OnIsShowAllPushpinsActiveChanged(bool value)
    {
        OnPropertyChanged(nameof(PushPinsBrush));
    }

    partial void OnSliderIndexChanged(double value)
    {
        if (Route is null) return;
        // The slider value is rounded to the nearest row; for example 2.5 becomes 2 under banker's
        // rounding and 3.5 becomes 4.
        int index = (int)Math.Round(value);
        if (index >= 0 && index < Route.RoutePoints.Count)
            Route.SelectedRoutePoint = Route.RoutePoints[index];
    }

    partial void OnCurrentRouteTimeTypeChanged(GpxTimeType value)
    {
        OnPropertyChanged(nameof(IsCurrentRouteTimeEnabled));
        if (Route != null)
        {
            Route.TimeType = value;
            // When the time type changes, the current start time is also passed on, so a route
            // loaded earlier receives the time as well.
            Route.Start = CurrentRouteTime;
        }
    }

    partial void OnCurrentRouteTimeChanged(DateTime? value)
    {
        if (Route != null)
            Route.Start = value;
    }

    /// <summary>
    /// Stellt sicher dass diese Route im Editor angezeigt wird: falls die übergebene Quelle nicht
    /// die gerade geladene Route ist, wird sie neu geladen; sonst passiert nichts.
    /// </summary>
    /// <param name="route">Die anzuzeigende Quelle.</param>
    public void StelleRouteSicher(GpxRoute route)
    {
        if (route is null) return;
        if (ReferenceEquals(Route?.SourceRoute, route)) return;
        LoadRoute(route);
    }

    public void LoadRoute(GpxRoute route)
    {
        // Gespeicherte Segmentvarianten verwerfen, wenn eine andere Route geladen wird; beim
        // Neuladen derselben Route bleiben sie erhalten.
        if (!ReferenceEquals(Route?.SourceRoute, route))
        {
            _segmentVariants.Clear();
            _activeVariant.Clear();
        }

        // MainViewModel is dereferenced without a null check, although the constructor allows
        // null; LoadRoute therefore requires a parent.
        Route = new RouteViewModel(route, MainViewModel.DistanceUnit, MainViewModel.IsShapingPointsEnabled, MainViewModel.IsAutoShapingEnabled);
        //Zeitsteuerung mitgeben
        Route.TimeType = CurrentRouteTimeType;
        Route.Start = CurrentRouteTime;

        // Variants are applied before the row event handlers are attached, so the filling does not
        // raise row changes for them in any case.
        ApplySegmentVariants();
        ProfileDerPunkteAufloesen();
        foreach (EditGpxRoutePointViewModel p in Route.RoutePoints)
        {
            p.PropertyChanged += OnRowPropertyChanged;
            p.LocationSearchRequested += OnRowLocationSearchRequested;
        }
        // Selecting the first point resets the selection on every reload; callers that need
        // another selection set it afterwards.
        Route.SelectedRoutePoint = Route.RoutePoints.FirstOrDefault();
    }

    // Ist die Karte im Offline-Modus, wird das Öffnen der Suchbox unterdrückt.
    private void OnRowLocationSearchRequested(EditGpxRoutePointViewModel punkt, string suchtext)
    {
        // In offline mode the search request from a row is dropped without feedback.
        if (MainViewModel?.Map?.IsOfflineModeActive ?? false) return;
        LocationSearchRequested?.Invoke(punkt, suchtext);
    }

    /// <summary>
    /// Versetzt einen Routenpunkt an eine Zielposition der Punktliste (Drag &amp; Drop). Die
    /// Wegpunkte werden ohne ihre berechneten Punkte neu angeordnet, in die Quelle geschrieben
    /// und über <see cref="MainWindowViewModel.NotifyRouteGeometryChanged"/> gemeldet.
    /// </summary>
    /// <param name="punkt">Der gezogene Routenpunkt.</param>
    /// <param name="nach">Ziel-Index (Editorzeile).</param>
    public void VerschiebeRoutenpunkt(EditGpxRoutePointViewModel punkt, int nach)
    {
        if (Route is null) return;
        int von = Route.RoutePoints.IndexOf(punkt);
        if (von < 0 || nach < 0 || nach >= Route.RoutePoints.Count || von == nach) return;

        // Immer aus der aktuellen Quelle neu, nicht aus der Editor-Ansicht.
        GpxRoute src = Route.SourceRoute;
        // Blöcke sind im Editor eins zu eins zu den Wegpunkten des Quell-Routes, die berechneten
        // Punkte gehören zu dem Block aus dem sie weitergehen.
        List<Wegpunktblock> bloecke = BloeckeAusQuelle(src);
        // If orphaned calculated points or a mismatch make the block count differ from the rows,
        // the move is abandoned, because the editor index would point to a different waypoint.
        if (bloecke.Count != Route.RoutePoints.Count) return;

        // Only the waypoints are written back; all calculated points are discarded, so every
        // segment has to be calculated again after a move.
        List<GpxRoutePoint> reihenfolge = bloecke.Select(b => b.Wegpunkt).ToList();
        GpxRoutePoint gezogen = reihenfolge[von];
        reihenfolge.RemoveAt(von);
        reihenfolge.Insert(nach, gezogen);

        _segmentVariants.Clear();
        _activeVariant.Clear();

        // The list is emptied and refilled instead of replaced, so the GpxPointCollection instance
        // held by SourceRoute stays the same.
        while (src.RoutePoints.Count > 0)
            src.RoutePoints.RemoveAt(src.RoutePoints.Count - 1);
        foreach (GpxRoutePoint p in reihenfolge) src.RoutePoints.Add(p);

        ReloadFromSource();
        MainViewModel?.NotifyRouteGeometryChanged();

        if (Route != null)
            Route.SelectedRoutePoint = Route.RoutePoints.FirstOrDefault(p => ReferenceEquals(p.RoutePoint, gezogen));
    }

    /// <summary>
    /// Lädt die Route aus der aktuellen Quelle neu.
    /// </summary>
    private void ReloadFromSource()
    {
        GpxRoute src = Route?.SourceRoute;
        if (src != null) LoadRoute(src);
    }

    #region Commands

    /// <summary>
    /// Fordert an, die Karte auf die Route einzupassen.
    /// </summary>
    [RelayCommand]
    private void Refresh()
    {
        FitToRouteRequested?.Invoke();
    }

    /// <summary>
    /// Schaltet die Anzeige aller Push-Pins um; ausgeschaltet bleibt nur der Pin des ausgewählten Punkts sichtbar.
    /// </summary>
    [RelayCommand]
    private void TogglePushPins()
    {
        IsShowAllPushpinsActive = !IsShowAllPushpinsActive;

        if (Route is null) return;

        foreach (EditGpxRoutePointViewModel point in Route.RoutePoints)
            point.IsPushPinVisible = IsShowAllPushpinsActive || point.IsSelected;
    }


    /// <summary>
    /// Ermittelt aus den geografischen Daten der Route ungekannte Routenpunktnamen.
    /// </summary>
    [RelayCommand]
    private async Task DetermineRoutepointNames()
    {
        if (Route is null || Route.RoutePoints.Count == 0) return;

        var geo = App.Services.GetService(typeof(IGeocodingService)) as IGeocodingService;
        // Without a registered geocoding service the command ends before any progress dialog is
        // opened.
        if (geo is null) return; // ohne Geocoding kein Lauf

        DorsaTia.App.Services.ProgressInfoManager progress =
            DorsaTia.App.Services.ProgressInfoManager.Current;
        string token = progress.Open(
            Loc.Instance["Re_DeterminingNames"],
            0,
            Route.RoutePoints.Count,
            0,
            "DetermineRoutepointNames");

        try
        {
            var done = 0;
            // Snapshot der Liste, damit eine nebenläufige Änderung (Punkt einfügen) die
            // Enumeration nicht verändert.
            foreach (EditGpxRoutePointViewModel p in Route.RoutePoints.ToList())
            {
                if (progress.IsCancellationRequested) break;

                if (string.IsNullOrWhiteSpace(p.Name))
                {
                    try
                    {
                        GeocodingResult result = await geo.ReverseAsync(p.Latitude, p.Longitude, default);
                        if (result != null && !string.IsNullOrWhiteSpace(result.DisplayName))
                        {
                            // Only the first comma-separated part of the display name is kept; for
                            // example "Market Square, Old Town, 12345" becomes "Market Square".
                            string found = result.DisplayName.Split(',')[0].Trim();
                            p.Name = found;
                            p.RoutePoint.Name = found; // zeigt direkt im Wegpunkt-Feld
                        }
                    }
                    catch { /* Einzel-Fehler bricht den Lauf nicht ab */ }
                }
                // The total is read again on every report, because the route can change during the
                // awaits.
                progress.Report(Loc.Instance["Re_DeterminingNames"], ++done, Route.RoutePoints.Count, token);
            }
        }
        finally { await progress.CloseAsync(token); }
    }

    /// <summary>
    /// Delegiert an <see cref="MainWindowViewModel.CalculateCurrentRouteCommand"/> und lädt danach den Editor neu.
    /// </summary>
    [RelayCommand]
    private async Task CalculateRoute()
    {
        if (Route is null) return;
        await MainViewModel.CalculateCurrentRouteCommand.ExecuteAsync(null);
        // Berechnung mutiert den Quell-Route; Ansicht im Editor an den neuen Stand anpassen.
        ReloadFromSource();
    }

    /// <summary>
    /// Entfernt alle berechneten Routenpunkte und lädt den Editor neu.
    /// </summary>
    [RelayCommand]
    private void ResetCalculatedRoutes()
    {
        if (Route is null) return;
        // Aktueller Zustand wird für das Zurücksetzen gesichert.
        MainViewModel.RecordResetVersion();
        // Nach dem Zurücksetzen gibt es keine aktive Variante mehr.
        _activeVariant.Clear();
        // The version is recorded before clearing so the reset can be undone; only _activeVariant
        // is emptied, and the stored variants stay available.
        MainViewModel.ClearAllCalculatedRoutesCommand.Execute(null);
        ReloadFromSource();
    }

    /// <summary>
    /// Konvertiert die Route in einen Track und schließt den Editor.
    /// </summary>
    [RelayCommand]
    private void ConvertToTrack()
    {
        if (Route is null) return;
        MainViewModel.ConvertRouteToTrackCommand.Execute(null);
        Close();
    }

    [RelayCommand]
    private void ShowRouteingHelp()
    {
        DorsaTia.App.Helpers.Hilfe.Oeffne(Loc.Instance.Culture.TwoLetterISOLanguageName == "de"
            ? "https://www.routing-help.example/knowhow-routing"
            : "https://www.routing-help.example/en/knowhow-routing");
    }

    /// <summary>
    /// Fügt einen Routenpunkt hinzu.
    /// </summary>
    [RelayCommand]
    private void AddWayPoint()
    {
        if (Route is null) return;

        // Neuer Punkt kommt ans Ende der Route, Koordinaten vom bisherigen letzten Punkt
        var last = Route.RoutePoints.LastOrDefault();
        var newRp = new GpxRoutePoint
        {
            Latitude = last?.Latitude ?? 0,
            Longitude = last?.Longitude ?? 0
        };

        // Routenpunkt zur Quelle hinzufügen
        Route.SourceRoute.RoutePoints.Add(newRp);

        // Routenpunkt zum Editor hinzufügen.
        var vm = new EditGpxRoutePointViewModel(newRp, Route.RoutePoints.Count + 1, "", RouteColorPalette.GetColor(Route.RoutePoints.Count), "km");
        vm.PropertyChanged += OnRowPropertyChanged;
        vm.LocationSearchRequested += OnRowLocationSearchRequested;
        Route.RoutePoints.Add(vm);
        Route.SelectedRoutePoint = vm;
        vm.SetFocusToWayPointName = true;
    }

    /// <summary>
    /// Fügt am aktuellen Routenpunkt einen neuen Routenpunkt hinzu.
    /// </summary>
    [RelayCommand]
    private void InsertRoutePoint()
    {
        if (Route?.SelectedRoutePoint == null) return;

        // Routenpunkt wird hinter anderem Routenpunkt angefügt: dort stehen seine Koordinaten.
        var index = Route.RoutePoints.IndexOf(Route.SelectedRoutePoint);
        EditGpxRoutePointViewModel current = Route.SelectedRoutePoint;

        var newRp = new GpxRoutePoint
        {
            Latitude = current.Latitude,
            Longitude = current.Longitude
        };

        // Routenpunkt zur Quelle hinzufügen. Der Editor-Index kann vom Index in der Quelle
        // abweichen; Position relativ zum referenzierten Quellpunkt bestimmen.
        var sourceIndex = Route.SourceRoute.RoutePoints.IndexOf(current.RoutePoint);
        // If the row's point is not found in the source, the editor index is used as a fallback;
        // with calculated points in the source this can land before the intended waypoint.
        if (sourceIndex < 0) sourceIndex = index;
        Route.SourceRoute.RoutePoints.Insert(sourceIndex + 1, newRp);

        // Routenpunkt zum Editor hinzufügen
        var vm = new EditGpxRoutePointViewModel(newRp, current.Number + 1, "", RouteColorPalette.GetColor(Route.RoutePoints.Count), "km");
        vm.PropertyChanged += OnRowPropertyChanged;
        vm.LocationSearchRequested += OnRowLocationSearchRequested;
        Route.RoutePoints.Insert(index + 1, vm);

        // The edge flags are recalculated because the insertion may change which point is first or
        // last.
        Route.UpdateEdgeFlags();
        Route.SelectedRoutePoint = vm;
        vm.SetFocusToWayPointName = true;
    }

    /// <summary>
    /// Ob die aktuelle Route eine geschlossene Rundtour ist; die Abstandsprüfung von Start und Ziel
    /// übernimmt <see cref="Rundtour.IstGeschlosseneRunde"/>.
    /// </summary>
    private bool IstGeschlosseneRunde()
    {
        // With fewer than two points there are no distinct start and end, so it is never a round
        // trip.
        if (Route is null || Route.RoutePoints.Count < 2) return false;
        EditGpxRoutePointViewModel first = Route.RoutePoints[0];
        EditGpxRoutePointViewModel last = Route.RoutePoints[^1];
        double gapKm = new GeoLocation(first.Latitude, first.Longitude)
            .DistanceTo(new GeoLocation(last.Latitude, last.Longitude)) / 1000.0;
        return Rundtour.IstGeschlosseneRunde(Route.RoutePoints.Count, gapKm);
    }

    private bool CanSetStartingPoint()
        => Route is not null && Route.RoutePoints.Count > 3 && Route.HasSelectedRoutePoint && IstGeschlosseneRunde();

    /// <summary>
    /// Legt den aktuellen Routenpunkt (von einer geschlossenen Rundtour) als Start/Ziel an die
    /// erste Stelle der Rundtour.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanSetStartingPoint))]
    private Task SetStartingPoint() => SetStartingPointAsync();

    /// <summary>
    /// Verlegt den Startpunkt auf den ausgewählten Routenpunkt. Die Neuanordnung
    /// (<see cref="StartpunktVerlegen.NeueReihenfolge"/>) liegt in Core; hier wird sie auf die Wegpunkt-Quelle
    /// angewendet und – falls automatisches Routing aktiv ist – neu berechnet.
    /// </summary>
    public async Task SetStartingPointAsync()
    {
        if (Route?.SelectedRoutePoint == null) return;
        int editorIndex = Route.RoutePoints.IndexOf(Route.SelectedRoutePoint);
        // Index 0 is already the start; -1 would mean the selected row is not in the list.
        if (editorIndex <= 0) return; // bereits erster Punkt

        bool wasClosed = IstGeschlosseneRunde();

        // Variants are cleared before the rearrangement because every segment gets new neighbours
        // and the stored geometries no longer fit.
        _segmentVariants.Clear();
        _activeVariant.Clear();

        GpxRoute src = Route.SourceRoute;
        List<Wegpunktblock> bloecke = BloeckeAusQuelle(src);
        // A block count smaller than the row count means the editor and the source have diverged;
        // the editor is only resynchronized.
        if (editorIndex >= bloecke.Count) { ReloadFromSource(); return; }

        // Neuanordnung in Core; das Ergebnis referenziert die vorhandenen Blöcke.
        IReadOnlyList<int> neu = StartpunktVerlegen.NeueReihenfolge(bloecke.Count, editorIndex, wasClosed);
        // An empty order from Core means no rearrangement; the reload restores the editor, but the
        // variants cleared above are not restored.
        if (neu.Count == 0) { ReloadFromSource(); return; }

        // Von zwei aufeinanderfolgenden Blöcken an derselben Stelle entfällt einer: der vordere,
        // wenn er keine berechneten Punkte hat, sonst der hintere.
        var zurueckweichen = new HashSet<int>();
        // DoppelteStellen returns positions d in the new order whose block lies within 1 m of the
        // block at d-1; this can happen when the closing repeat of a round trip becomes adjacent
        // to its original.
        foreach (int d in StartpunktVerlegen.DoppelteStellen(neu, (a, b) => AufDerselbenStelle(bloecke[a].Wegpunkt, bloecke[b].Wegpunkt)))
            zurueckweichen.Add(bloecke[neu[d - 1]].Berechnete.Count == 0 ? d - 1 : d);
        var effektiv = new List<int>(neu.Count);
        for (var d = 0; d < neu.Count; d++)
            if (!zurueckweichen.Contains(d)) effektiv.Add(d);

        // Punktliste neu aufbauen.
        var neueListe = new List<GpxRoutePoint>(src.RoutePoints.Count + 1);
        var wiederholt = false;
        foreach (int stelle in effektiv)
        {
            Wegpunktblock b = bloecke[neu[stelle]];
            // This is compared against the last position of the new order, not of effektiv, so if
            // the last block yields, no closing copy is made.
            bool letzterBlock = stelle == neu.Count - 1;
            wiederholt = wasClosed && letzterBlock;
            if (wiederholt)
            {
                // The closing repeat is a clone without a comment, so the start and end of the
                // round trip are separate objects; the reference-keyed variant dictionaries and
                // IndexOf lookups would otherwise confuse them.
                var kopie = b.Wegpunkt.Clone();
                kopie.Comment = null;
                neueListe.Add(kopie);
            }
            else neueListe.Add(b.Wegpunkt);
            // Berechnete Punkte hinter dem Wegpunkt; an der Wiederholung am Ende entfallen sie.
            if (!wiederholt)
                neueListe.AddRange(b.Berechnete);
        }

        // wiederholt holds only the value from the last loop iteration, which is exactly whether
        // the list now ends with the repeated start.
        TeilstueckVorDemEndeWegwerfen(neueListe, wiederholt);

        while (src.RoutePoints.Count > 0) src.RoutePoints.RemoveAt(src.RoutePoints.Count - 1);
        foreach (GpxRoutePoint p in neueListe) src.RoutePoints.Add(p);

        // Editor-Ansicht aus dem neuen Route-Stand aufbauen.
        ReloadFromSource();

        await NeuBerechnenWennAutomatischAsync();
    }

    /// <summary>
    /// Entfernt berechnete Punkte am Ende der Liste und, wenn die Liste mit der Wiederholung des
    /// Starts endet, auch die berechneten Punkte direkt vor dieser Wiederholung.
    /// </summary>
    /// <param name="punkte">Die neu aufgebaute Wegpunktliste.</param>
    /// <param name="endetMitWiederholung">Ob die Wiederholung schon neu eingefügt ist.</param>
    private static void TeilstueckVorDemEndeWegwerfen(List<GpxRoutePoint> punkte, bool endetMitWiederholung)
    {
        // Calculated points at the very end belong to no following waypoint and would dangle after
        // the last waypoint.
        while (punkte.Count > 0 && IstBerechnet(punkte[^1]))
            punkte.RemoveAt(punkte.Count - 1);

        if (!endetMitWiederholung) return;
        // Wiederholung am Ende: berechnete Punkte vor der Kopie entfernen.
        int i = punkte.Count - 2;
        while (i >= 0 && IstBerechnet(punkte[i])) punkte.RemoveAt(i--);
    }

    private static bool IstBerechnet(GpxRoutePoint p)
        => string.Equals(p.Source, "calc", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Zerlegt die Wegpunktliste des Routes in Blöcke: ein Wegpunkt und die berechneten Punkte,
    /// die bis zum ersten nicht-berechneten Wegpunkt folgen – wie sie im Editor zusammengehören.
    /// </summary>
    private static List<Wegpunktblock> BloeckeAusQuelle(GpxRoute src)
    {
        var bloecke = new List<Wegpunktblock>();
        foreach (GpxRoutePoint p in src.RoutePoints)
        {
            // Calculated points before the first waypoint are dropped; a caller that writes the
            // blocks back into the source loses them.
            if (IstBerechnet(p))
            {
                if (bloecke.Count > 0) bloecke[^1].Berechnete.Add(p);
                continue; // verwaiste berechnete Punkte gehören zu niemandem
            }
            bloecke.Add(new Wegpunktblock(p, new()));
        }
        return bloecke;
    }

    /// <summary>
    /// Ob der Wegpunkt weniger als einen Meter vom anderen entfernt liegt.
    /// </summary>
    private static bool AufDerselbenStelle(GpxRoutePoint a, GpxRoutePoint b)
        => new GeoLocation(a.Latitude, a.Longitude).DistanceTo(new GeoLocation(b.Latitude, b.Longitude)) < 1.0;

    private async Task NeuBerechnenWennAutomatischAsync()
    {
        // Den Listeneintrag der Route aus der Quelle neu aufbauen, bevor berechnet wird.
        RouteItemViewModel eintrag = MainViewModel.RoutesList.SelectedItem;
        // If the selected list entry belongs to another route, neither the rebuild nor the
        // recalculation runs.
        if (eintrag?.SourceRoute is null || !ReferenceEquals(eintrag.SourceRoute, Route?.SourceRoute))
            return; // die Liste zeigt schon eine andere Route
        eintrag.RebuildFromSource();

        if (!MainViewModel.IstAutomatischesRoutingAn) return;

        await MainViewModel.CalculateCurrentRouteCommand.ExecuteAsync(null);
        // Berechnung mutiert den Quell-Route; Ansicht anpassen.
        ReloadFromSource();
    }

    /// <summary>
    /// Deaktiviert das manuelle Shaping für alle Punkte (wandelt sie in Via-Points).
    /// </summary>
    [RelayCommand(CanExecute = nameof(IsManualShapingEnabled))]
    private void SetShapingOff()
    {
        if (Route is null) return;
        foreach (EditGpxRoutePointViewModel point in Route.RoutePoints)
        {
            point.IsShapingPoint = false;
            point.IsViaPoint     = true;
        }
        EnsureStartStopIsViaPoint();
    }

    /// <summary>
    /// Aktiviert das manuelle Shaping für alle Punkte (wandelt sie in Shapingpunkte).
    /// </summary>
    [RelayCommand(CanExecute = nameof(IsManualShapingEnabled))]
    private void SetShapingOn()
    {
        if (Route is null) return;
        foreach (EditGpxRoutePointViewModel point in Route.RoutePoints)
        {
            point.IsShapingPoint = true;
            point.IsViaPoint     = false;
        }
        EnsureStartStopIsViaPoint();
    }

    /// <summary>
    /// Erste und letzte Punkte müssen immer Via-Points sein.
    /// </summary>
    private void EnsureStartStopIsViaPoint()
    {
        if (Route is null || Route.RoutePoints.Count == 0) return;
        var first = Route.RoutePoints.First();
        var last  = Route.RoutePoints.Last();
        first.IsViaPoint   = true;
        first.IsShapingPoint = false;
        last.IsViaPoint    = true;
        last.IsShapingPoint = false;
    }

    /// <summary>
    /// Wählt den vorherigen Routenpunkt aus.
    /// </summary>
    [RelayCommand]
    private void PreviousRoutePoint()
    {
        if (Route is null || Route.RoutePoints.Count == 0) return;

        var currentIndex = Route.SelectedRoutePoint != null
            ? Route.RoutePoints.IndexOf(Route.SelectedRoutePoint)
            : -1;

        if (currentIndex > 0)
            Route.SelectedRoutePoint = Route.RoutePoints[currentIndex - 1];
        else if (currentIndex < 0)
            Route.SelectedRoutePoint = Route.RoutePoints.First();
    }

    /// <summary>
    /// Wählt den nächsten Routenpunkt aus.
    /// </summary>
    [RelayCommand]
    private void NextRoutePoint()
    {
        if (Route is null || Route.RoutePoints.Count == 0) return;

        var currentIndex = Route.SelectedRoutePoint != null
            ? Route.RoutePoints.IndexOf(Route.SelectedRoutePoint)
            : -1;

        if (currentIndex >= 0 && currentIndex < Route.RoutePoints.Count - 1)
            Route.SelectedRoutePoint = Route.RoutePoints[currentIndex + 1];
        else if (currentIndex < 0)
            Route.SelectedRoutePoint = Route.RoutePoints.Last();
    }

    /// <summary>
    /// Schließt den Routeneditor.
    /// </summary>
    [RelayCommand]
    private void Close()
    {
        IsVisible = false;
        CloseRequested?.Invoke();
    }

    /// <summary>
    /// Startet die Ortssuche für einen Routenpunkt.
    /// </summary>
    [RelayCommand]
    private void LocationSearch(string guid)
    {
        EditGpxRoutePointViewModel point = Find(guid);
        if (point is not null) LocationSearchRequested?.Invoke(point, null);
    }

    /// <summary>
    /// Kommentarfenster für einen Routenpunkt öffnen.
    /// </summary>
    [RelayCommand]
    private void EditComment(string guid)
    {
        EditGpxRoutePointViewModel point = Find(guid);
        if (point is null) return;
        MainViewModel.MerkeKommentarFassung(point);
        EditCommentRequested?.Invoke(point);
    }

    /// <summary>
    /// Berechnet das Segment ab diesem Punkt erneut.
    /// </summary>
    [RelayCommand]
    private async Task CalculateSegment(string guid)
    {
        if (Route is null) return;
        EditGpxRoutePointViewModel point = Find(guid);
        if (point is null) return;

        var index = Route.RoutePoints.IndexOf(point);
        // The last row starts no segment, so it has nothing to recalculate.
        if (index < 0 || index >= Route.RoutePoints.Count - 1) return;

        // Noch nicht abgelegte Variante des alten Segments sichern, sonst ginge sie mit der
        // Neuberechnung verloren.
        SnapshotSegmentVariant(point.RoutePoint);

        await MainViewModel.RecalculateSingleSegmentAsync(index);

        // Neue Variante sichern.
        SnapshotSegmentVariant(point.RoutePoint);
        ReloadFromSource();
    }

    [RelayCommand(CanExecute = nameof(CanSetShapingPoint))]
    private void SetShapingPointOn(string guid)
    {
        EditGpxRoutePointViewModel point = Find(guid);
        // The first and last points must stay via points, as in EnsureStartStopIsViaPoint.
        if (point is null || point.IsFirst || point.IsLast) return;
        point.SetViaPoint(false);
    }

    [RelayCommand(CanExecute = nameof(CanSetShapingPoint))]
    private void SetShapingPointOff(string guid)
    {
        EditGpxRoutePointViewModel point = Find(guid);
        if (point is null || point.IsFirst || point.IsLast) return;
        point.SetViaPoint(true);
    }

    /// <summary>
    /// Verschiebt den Routenpunkt um eine Position nach vorn.
    /// </summary>
    [RelayCommand]
    private async Task ToWayPointPredecessor(string guid)
    {
        if (Route is null) return;
        EditGpxRoutePointViewModel point = Find(guid);
        if (point is null) return;

        var from = Route.RoutePoints.IndexOf(point);
        if (from <= 0) return;
        // Gespeicherte Varianten der betroffenen Segmente entfallen.
        DropVariantsAround(from - 2, from - 1, from);
        await MainViewModel.MoveRoutePointOrderAsync(from, -1);
        ReloadFromSource();
    }

    /// <summary>
    /// Verschiebt den Routenpunkt um eine Position nach hinten.
    /// </summary>
    [RelayCommand]
    private async Task ToWayPointSuccessor(string guid)
    {
        if (Route is null) return;
        EditGpxRoutePointViewModel point = Find(guid);
        if (point is null) return;

        var from = Route.RoutePoints.IndexOf(point);
        if (from < 0 || from >= Route.RoutePoints.Count - 1) return;
        // Gespeicherte Varianten der betroffenen Segmente entfallen.
        DropVariantsAround(from - 1, from, from + 1);
        await MainViewModel.MoveRoutePointOrderAsync(from, 1);
        ReloadFromSource();
    }

    /// <summary>
    /// Löscht einen Routenpunkt und wählt danach den Punkt an derselben Position aus.
    /// </summary>
    [RelayCommand]
    private async Task DeleteWayPoint(string guid)
    {
        if (Route is null) return;
        EditGpxRoutePointViewModel point = Find(guid);
        if (point is null) return;

        var idx = Route.RoutePoints.IndexOf(point);
        // Gespeicherte Varianten der betroffenen Segmente entfallen.
        DropVariantsAround(idx - 1, idx);

        await MainViewModel.DeleteRoutePointCommand.ExecuteAsync(idx);

        ReloadFromSource();
        if (Route != null)
            Route.SelectedRoutePoint = Route.RoutePoints.ElementAtOrDefault(
                Math.Min(idx, Route.RoutePoints.Count - 1));
    }

    /// <summary>
    /// Stellt die Pausendauer ein (in Minuten). <paramref name="param"/> ist
    /// <c>"guid"</c> für den nächsten Wert im Zyklus oder <c>"guid|minutes"</c> für einen
    /// fest vorgegebenen Wert; 0 bedeutet keine Pause. Erster und letzter Punkt erhalten keine Pause.
    /// </summary>
    [RelayCommand]
    private void SetPause(string? param)
    {
        if (string.IsNullOrEmpty(param)) return;
        string guid;
        string? minutesParam = null;
        // The parameter format is "guid" or "guid|minutes"; for example "abc|30" gives guid "abc"
        // and 30 minutes.
        int separator = param.IndexOf('|');
        if (separator < 0)
        {
            guid = param;
        }
        else
        {
            guid           = param[..separator];
            minutesParam   = param[(separator + 1)..];
        }

        EditGpxRoutePointViewModel point = Find(guid);
        if (point is null) return;
        if (point.IsEdge) return;

        int target;
        if (minutesParam is null)
        {
            target = PauseViewModel.GetNextPauseDuration(point.PauseViewModel.DurationInMinutes);
        }
        else if (!int.TryParse(minutesParam, out target))
        {
            return;
        }

        int? value;
        if (target > 0)
        {
            // Ist bereits eine gleich lange oder längere Pause gesetzt, bleibt sie unverändert.
            int? currentPause = point.PauseViewModel.DurationInMinutes;
            // A fixed or cycled value can only lengthen a pause; for example an existing 45 stays
            // when 30 is requested. Setting 0 clears it.
            if (currentPause.HasValue && currentPause.Value >= target)
                return;
            value = target;
        }
        else
        {
            value = null;
        }

        // Pause am Punkt, im Punktmodell und in allen berechneten Varianten setzen.
        point.PauseViewModel.DurationInMinutes  = value;
        point.RoutePoint.PauseInMinutes         = value;
        foreach (CalculatedRouteViewModel plan in point.CalculatedRoutes)
            plan.PauseInMinutes = value;
        // Clearing the refinement flag forces the point's refinement to be determined again after
        // the pause change.
        point.RoutePoint.IsRefinedRoutePoint    = null;

        // Auto-Shaping: Punkte ohne Pause werden zu Shaping-Punkten
        if (MainViewModel is { IsAutoShapingEnabled: true })
        {
            // value is never 0 here, because 0 was mapped to null above; the second check has no
            // effect.
            bool isShaping = !value.HasValue || value.Value == 0;
            point.IsShapingPoint = isShaping;
            // Ohne Pause entfällt die POI-Zuordnung des Punkts.
            if (isShaping && point.RoutePoint.PoiGuid is not null)
                point.RoutePoint.PoiGuid = null;
        }

        // Nur Pausenattribute ändern sich, nicht die Geometrie; daher genügt die Pausenmeldung.
        point.RaisePauseChanged();
    }

    [RelayCommand]
    private void DeleteCalculatedRoutes()
    {
        ResetCalculatedRoutes();
    }

    /// <summary>
    /// Löscht berechnete Punkte eines einzelnen Segments (von Punkt N bis Punkt N+1).
    /// </summary>
    [RelayCommand]
    private void DeletePointCalculatedRoutes(string guid)
    {
        if (Route is null) return;
        EditGpxRoutePointViewModel point = Find(guid);
        if (point is null) return;

        var index = Route.RoutePoints.IndexOf(point);
        if (index < 0 || index >= Route.RoutePoints.Count - 1) return;

        // Gespeicherte Varianten des Segments werden mit entfernt.
        _segmentVariants.Remove(point.RoutePoint);
        _activeVariant.Remove(point.RoutePoint);

        MainViewModel.ClearSegmentCalcPoints(index);
        ReloadFromSource();
    }

    private EditGpxRoutePointViewModel Find(string guid)
        => Route?.RoutePoints.FirstOrDefault(p => p.GUID == guid);

    /// <summary>Vorhandene Routingprofile.</summary>
    public IReadOnlyList<RoutingProfile> RoutingProfiles => MainViewModel.Routing.Profiles;

    /// <summary>Schaltet das Profil des Routenpunkts auf das nächste im Zyklus.</summary>
    [RelayCommand(CanExecute = nameof(KannProfilWechseln))]
    private void ChangeRoutingProfile(string guid)
    {
        EditGpxRoutePointViewModel point = Find(guid);
        if (point is null) return;
        point.RoutingProfile =
            RoutePointProfileResolver.NaechstesImZyklus(point.RoutingProfile, RoutingProfiles);
    }

    /// <summary>
    /// Löst beim Laden der Route die gespeicherten Profil-Kennungen der Punkte zu den vorhandenen
    /// Profilen auf.
    /// </summary>
    private void ProfileDerPunkteAufloesen()
    {
        if (Route is null) return;
        IReadOnlyList<RoutingProfile> profile = RoutingProfiles;
        foreach (EditGpxRoutePointViewModel rp in Route.RoutePoints)
        {
            string kennung = rp.RoutePoint.RoutingProfile;
            if (string.IsNullOrEmpty(kennung)) continue;
            var aufloesung = RoutePointProfileResolver.Aufloesen(kennung, profile);
            rp.RoutingProfileBeimLadenSetzen(aufloesung.Profil);
        }
    }

    /// <summary>«Umschalten» ist deaktiviert, solange noch kein Profil vorhanden ist.</summary>
    private bool KannProfilWechseln(string guid) => RoutingProfiles.Count > 0;

    /// <summary>
    /// Löscht das Profil an allen Routenpunkten; die Routenpunkte kehren zu «Standard» zurück.
    /// </summary>
    [RelayCommand]
    private void ResetAllRoutingProfiles()
    {
        if (Route is null) return;
        foreach (EditGpxRoutePointViewModel rp in Route.RoutePoints)
            rp.RoutingProfile = null;
    }

    /// <summary>«Auf Standard zurückschalten» für genau diesen Punkt.</summary>
    [RelayCommand]
    private void ResetCurrentRoutingProfile(string guid)
    {
        EditGpxRoutePointViewModel point = Find(guid);
        if (point is not null) point.RoutingProfile = null;
    }

    /// <summary>
    /// Setzt das Profil eines einzelnen Routenpunkts (<c>"guid|profilGuid"</c>); ein leerer zweiter
    /// Teil steht für «Standard». Bei automatischem Routing wird das Segment ab dem Punkt neu berechnet.
    /// </summary>
    [RelayCommand]
    private async Task SetRoutingProfile(string? param)
    {
        if (string.IsNullOrEmpty(param) || Route is null) return;
        int trenner = param.IndexOf('|');
        if (trenner < 0) return;

        string guid = param[..trenner];
        string profilGuid = param[(trenner + 1)..];

        EditGpxRoutePointViewModel point = Find(guid);
        if (point is null) return;

        // An unknown profile GUID also gives null, so the point silently falls back to the
        // standard profile.
        point.RoutingProfile = string.IsNullOrEmpty(profilGuid)
            ? null
            : RoutingProfiles.FirstOrDefault(p =>
                  string.Equals(p.GUID, profilGuid, StringComparison.OrdinalIgnoreCase));

        if (!MainViewModel.QuickRouting.IsAutomaticRoutingEnabled) return;
        // The recalculation runs only with automatic routing; otherwise the new profile takes
        // effect at the next calculation.
        await CalculateSegment(guid);
    }

    /// <summary>
    /// Verwirft die gespeicherten Varianten der Segmente, die an den angegebenen Editorzeilen beginnen.
    /// </summary>
    private void DropVariantsAround(params int[] editorIndices)
    {
        if (Route is null) return;
        foreach (int index in editorIndices)
        {
            // Indices outside the list, such as -1 for the first row, are skipped by
            // ElementAtOrDefault.
            EditGpxRoutePointViewModel point = Route.RoutePoints.ElementAtOrDefault(index);
            if (point is null) continue;
            _segmentVariants.Remove(point.RoutePoint);
            _activeVariant.Remove(point.RoutePoint);
        }
    }

    /// <summary>
    /// Findet den Bereich zwischen diesem Wegpunkt und dem nächsten nicht berechneten Punkt der Quelle.
    /// </summary>
    /// <returns>
    /// (Index des Wegpunkts, Index des nächsten nicht berechneten Punkts) oder null, wenn der Punkt
    /// nicht in der Route steht oder kein solcher Folgepunkt existiert.
    /// </returns>
    private (int Start, int Ende)? SegmentRange(GpxRoutePoint start)
    {
        GpxPointCollection<GpxRoutePoint> points = Route?.SourceRoute.RoutePoints;
        if (points is null) return null;
        int start0 = points.IndexOf(start);
        if (start0 < 0) return null;
        for (int i = start0 + 1; i < points.Count; i++)
        {
            // This uses the same case-insensitive "calc" test as IstBerechnet; the two must stay
            // in agreement or segment boundaries and blocks will diverge.
            if (!string.Equals(points[i].Source, "calc", StringComparison.OrdinalIgnoreCase))
                return (start0, i);
        }
        // A start point with only calculated points after it, or none at all, is the end of the
        // route and has no segment.
        return null;
    }

    /// <summary>
    /// Sichert den gerade eingesetzten Routenabschnitt in der Variantenliste zum Wegpunkt.
    /// Gleiche Geometrie wird nicht doppelt abgelegt; dann wird die vorhandene Variante
    /// zur aktiven und zurückgegeben.
    /// </summary>
    /// <returns>Die Variante oder null, wenn das Segment keine berechneten Punkte hat.</returns>
    private CalculatedRouteViewModel SnapshotSegmentVariant(GpxRoutePoint start)
    {
        (int Start, int Ende)? fenster = SegmentRange(start);
        if (fenster is null || Route is null) return null;
        GpxPointCollection<GpxRoutePoint> points = Route.SourceRoute.RoutePoints;
        (int Start, int Ende) range = fenster.Value;
        // Ende minus Start of 1 means the two waypoints are adjacent with no calculated points
        // between them; there is nothing to keep.
        if (range.Ende - range.Start <= 1) return null;

        var segmentPoints = new List<GpxRoutePoint>(range.Ende - range.Start - 1);
        for (int i = range.Start + 1; i < range.Ende; i++)
            segmentPoints.Add(points[i]);

        // History is keyed by the GpxRoutePoint reference of the segment start, so a clone or
        // replaced start point starts an empty history.
        if (!_segmentVariants.TryGetValue(start, out List<CalculatedRouteViewModel> historie))
            _segmentVariants[start] = historie = new List<CalculatedRouteViewModel>();

        // Matching goes by SameGeometry rather than by reference, because variant points
        // reinserted into the source are the same objects, while a recalculation produces new
        // ones.
        CalculatedRouteViewModel variante = historie.FirstOrDefault(
            v => SameGeometry(v.SegmentPoints, segmentPoints));
        if (variante is not null)
        {
            _activeVariant[start] = variante;
            return variante;
        }

        variante = CalculatedRouteViewModel.FromSegment(
            start, segmentPoints, points[range.Ende], historie.Count, historie.Count + 1, MainViewModel.DistanceUnit);
        // The variant takes the start point's pause at the moment it is stored; SetPause later
        // overwrites it on all variants of the row.
        variante.PauseInMinutes = start.PauseInMinutes;
        historie.Add(variante);
        // Index and TotalCount are renumbered over the whole list after each addition, so every
        // variant shows, for example, "2 of 3" consistently.
        for (int i = 0; i < historie.Count; i++)
        {
            historie[i].Index = i;
            historie[i].TotalCount = historie.Count;
        }
        _activeVariant[start] = variante;
        return variante;
    }

    /// <summary>
    /// Ob zwei Punktfolgen denselben Weg beschreiben: gleiche Punktzahl und (versatztoleranter)
    /// gleicher erster sowie letzter Punkt.
    /// </summary>
    private static bool SameGeometry(List<GpxRoutePoint> a, List<GpxRoutePoint> b)
    {
        // 1E-9 degrees is about 0.1 mm at the equator, so this tolerance only absorbs
        // floating-point noise and not real offsets.
        const double toleranz = 1E-9;  // Grad
        // Only the point count plus the first and last points are compared; two routes with the
        // same ends and the same count but a different middle count as the same variant.
        if (a.Count != b.Count) return false;
        if (a.Count == 0) return true;
        return Math.Abs(a[0].Latitude - b[0].Latitude) < toleranz
            && Math.Abs(a[0].Longitude - b[0].Longitude) < toleranz
            && Math.Abs(a[^1].Latitude - b[^1].Latitude) < toleranz
            && Math.Abs(a[^1].Longitude - b[^1].Longitude) < toleranz;
    }

    /// <summary>
    /// Hängt nach jedem Neuaufbau der Editor-Zeilen die gespeicherten Segmentvarianten an die Zeilen
    /// und setzt die aktuell in der Route stehende Variante als ausgewählte. Das Umschalten ist dabei
    /// unterdrückt.
    /// </summary>
    private void ApplySegmentVariants()
    {
        if (Route is null) return;
        // The flag is reset in finally, so an exception while filling rows cannot leave variant
        // switching blocked for good.
        _suppressVariantSwitch = true;
        try
        {
            foreach (EditGpxRoutePointViewModel rp in Route.RoutePoints)
            {
                // The last row starts no segment, and a segment without stored variants gets no
                // list, so rows that never had a recalculation keep their CalculatedRoutes
                // unchanged.
                if (rp.IsLast || !_segmentVariants.TryGetValue(rp.RoutePoint, out List<CalculatedRouteViewModel> varianten)
                    || varianten.Count == 0)
                    continue;
                // Den im Quell-Route liegenden Stand ablegen und an die Zeile hängen.
                CalculatedRouteViewModel aktuell = SnapshotSegmentVariant(rp.RoutePoint);
                if (aktuell is null)
                {
                    // Kein berechneter Stand im Segment vorhanden.
                    _activeVariant.Remove(rp.RoutePoint);
                }
                rp.CalculatedRoutes.Clear();
                foreach (var v in varianten) rp.CalculatedRoutes.Add(v);
                // A null here, meaning the segment has no calculated points, leaves the row with
                // no selected variant; OnRowPropertyChanged ignores null.
                rp.CurrentCalculatedRoute = aktuell;
            }
        }
        finally { _suppressVariantSwitch = false; }
    }

    private void OnRowPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Set while ApplySegmentVariants fills CalculatedRoutes and CurrentCalculatedRoute;
        // without this guard, filling a row would write points into the source and reload
        // recursively.
        if (_suppressVariantSwitch) return;
        if (e.PropertyName != nameof(EditGpxRoutePointViewModel.CurrentCalculatedRoute)) return;
        if (sender is not EditGpxRoutePointViewModel rp || Route is null) return;
        CalculatedRouteViewModel variante = rp.CurrentCalculatedRoute;
        if (variante is null) return;
        GpxRoutePoint start = rp.RoutePoint;
        // Schon aktuell: nichts zu tun.
        if (_activeVariant.TryGetValue(start, out CalculatedRouteViewModel aktiv) && ReferenceEquals(aktiv, variante))
            return;
        // Nur Varianten, die zu diesem Segment gespeichert sind.
        if (!_segmentVariants.TryGetValue(start, out List<CalculatedRouteViewModel> varianten) || !varianten.Contains(variante))
            return;
        (int Start, int Ende)? fenster = SegmentRange(start);
        if (fenster is null) return;

        // Die berechneten Punkte des Segments durch die der gewählten Variante ersetzen.
        GpxPointCollection<GpxRoutePoint> points = Route.SourceRoute.RoutePoints;
        (int Start, int Ende) range = fenster.Value;
        // Removal runs from the end back to Start+1 so earlier indices stay valid; with Start 4
        // and Ende 9 it removes 8, 7, 6, 5 and leaves the waypoint at 4 and the next waypoint, now
        // at 5.
        for (int i = range.Ende - 1; i > range.Start; i--) points.RemoveAt(i);
        int pos = range.Start + 1;
        foreach (GpxRoutePoint p in variante.SegmentPoints)
        {
            // Variant points are tagged "calc" again before insertion so that BloeckeAusQuelle and
            // SegmentRange keep treating them as calculated and they stay attached to this
            // segment's start.
            p.Source = "calc";
            points.Insert(pos++, p);
        }
        _activeVariant[start] = variante;
        MainViewModel.NotifyRouteGeometryChanged();
        // Reloading rebuilds the rows and calls ApplySegmentVariants, which re-snapshots the
        // segment and finds the chosen variant by geometry, so the selection survives the rebuild.
        ReloadFromSource();
    }

    #endregion

    /// <summary>
    /// Wegpunktblock im Editormodell: ein Punkt mit den berechneten Punkten bis zum nächsten Wegpunkt.
    /// </summary>
    /// <param name="Wegpunkt">Der Wegpunkt.</param>
    /// <param name="Berechnete">Die berechneten Punkte vom Wegpunkt bis zum nächsten Wegpunkt.</param>
    private readonly record struct Wegpunktblock(GpxRoutePoint Wegpunkt, List<GpxRoutePoint> Berechnete);
}
