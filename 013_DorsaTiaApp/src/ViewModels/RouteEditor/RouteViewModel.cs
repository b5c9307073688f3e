using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;

namespace DorsaTia.App.ViewModels.RouteEditor;

public partial class RouteViewModel: ViewModelBase, IEinheitenAbhaengig
{
    public GpxRoute SourceRoute { get; }

    [ObservableProperty]
    private EditGpxRoutePointViewModel? _selectedRoutePoint;

    public string DistanceUnit { get; private set; }

    public ObservableCollection<EditGpxRoutePointViewModel> RoutePoints { get; } = new();

    /// <summary>Wird geworfen, wenn ein anderer Routenpunkt zum aktuellen wird.</summary>
    public event Action<EditGpxRoutePointViewModel?>? CurrentRoutePointChanged;

    void IEinheitenAbhaengig.EinheitGeaendert()
    {
        DistanceUnit = Einheiten.DistanzEinheit;
        foreach (var rp in RoutePoints)
            OffeneAnsichtenAuffrischen.Melde(rp);
        // An empty name tells bindings every property changed, so all unit-dependent texts
        // refresh.
        OnPropertyChanged(string.Empty);
    }

    public bool HasSelectedRoutePoint => SelectedRoutePoint != null;

    [ObservableProperty] private GpxTimeType _timeType;
    [ObservableProperty] private DateTime? _start;
    [ObservableProperty] private DateTime? _end;

    /// <summary>
    /// Gesamtfahrzeit, aus allen zuletzt gerechneten Teilrouten.
    /// <c>null</c>, wenn noch nicht jede Verbindung eine gültige Rechnung hat —
    /// die Ansicht zeigt dann nichts, statt einer lügenden 0 Sekunden.
    /// </summary>
    public TimeSpan? Duration
    {
        get
        {
            // A stop that has a route but no current calculation makes the total unknown, so null
            // instead of a partial sum.
            if (RoutePoints.Any(p => p.HasCalculatedRoute && p.CurrentCalculatedRoute == null))
                return null;

            var rechnungen = RoutePoints.Where(p => p.HasCalculatedRoute).Select(p => p.CurrentCalculatedRoute!).ToList();
            if (rechnungen.Count == 0)
                return null;
            return TimeSpan.FromSeconds(rechnungen.Sum(r => r.DrivingTime.TotalSeconds));
        }
    }

    /// <summary>Wie <see cref="Duration"/>, aber mit allen Pausen dazu.</summary>
    public TimeSpan? DurationWithPause
    {
        get
        {
            if (RoutePoints.Any(p => p.HasCalculatedRoute && p.CurrentCalculatedRoute == null))
                return null;

            var rechnungen = RoutePoints.Where(p => p.HasCalculatedRoute).Select(p => p.CurrentCalculatedRoute!).ToList();
            if (rechnungen.Count == 0)
                return null;
            // A missing pause counts as zero minutes.
            return TimeSpan.FromSeconds(rechnungen.Sum(r =>
                r.DrivingTime.TotalSeconds + TimeSpan.FromMinutes(r.PauseInMinutes ?? 0).TotalSeconds));
        }
    }

    /// <summary>
    /// Ankunftszeit: Startzeit + <see cref="DurationWithPause"/> — also inklusive aller Pausen.
    /// <c>null</c>, solange keine Verbindung gerechnet ist.
    /// </summary>
    public DateTime? Arrival
    {
        get
        {
            if (!RoutePoints.Any(p => p.HasCalculatedRoute))
                return null;

            // Start is used only when a time type is set; otherwise, or without a start, arrival
            // counts from now.
            var beginn = TimeType != default ? Start ?? DateTime.Now : DateTime.Now;
            // DurationWithPause and Duration are null under the same conditions, so the fallback
            // never changes the result.
            var dauer = DurationWithPause ?? Duration;
            if (dauer == null)
                return null;
            return beginn + dauer.Value;
        }
    }

    /// <summary>Text für die Statuszeile; bei „noch nicht gerechnet" ein erklärender.</summary>
    public string ArrivalDisplayText => Arrival is { } a
        ? Loc.Instance["Re_ArrivalLabel"] + ": " + Einheiten.DatumZeit(a)
        : Loc.Instance["Re_ArrivalNotAvailable"];

    /// <summary>
    /// Every change that can move the timing must raise all four, since Arrival and its text derive
    /// from the two durations.
    /// </summary>
    private void RaiseTimeDependent()
    {
        OnPropertyChanged(nameof(Duration));
        OnPropertyChanged(nameof(DurationWithPause));
        OnPropertyChanged(nameof(Arrival));
        OnPropertyChanged(nameof(ArrivalDisplayText));
    }

    public RouteViewModel(GpxRoute route, string distanceUnit = "km", bool shapingEnabled = false, bool autoShaping = false)
    {
        SourceRoute = route;
        DistanceUnit = distanceUnit;

        // Vorgerechnete Zwischenpunkte ausblenden; gibt es nur solche, werden alle gezeigt.
        var sichtbareIndizes = new List<int>();
        for (int i = 0; i < route.RoutePoints.Count; i++)
        {
            var source = route.RoutePoints[i].Source;
            if (!string.IsNullOrEmpty(source) && source.Equals("calc", StringComparison.OrdinalIgnoreCase))
                continue;
            sichtbareIndizes.Add(i);
        }
        // If every point is "calc", all are shown so the route is not empty.
        if (sichtbareIndizes.Count == 0)
            sichtbareIndizes = Enumerable.Range(0, route.RoutePoints.Count).ToList();

        // Running distance in metres; the first stop gets null instead of 0.
        double kumuliert = 0;
        for (int sichtbar = 0; sichtbar < sichtbareIndizes.Count; sichtbar++)
        {
            int gpxIndex = sichtbareIndizes[sichtbar];
            var rp = route.RoutePoints[gpxIndex];
            // Colour and number follow the visible position, not the index in the file.
            var color = RouteColorPalette.GetColor(sichtbar);
            var vm = new EditGpxRoutePointViewModel(rp, sichtbar + 1, rp.Name, color, distanceUnit)
            {
                DistanceFromStart = kumuliert > 0 ? kumuliert : null
            };
            PauseBeimLaden(vm, shapingEnabled, autoShaping);
            vm.PropertyChanged += OnRoutePointPropertyChanged;

            // The last visible stop has no outgoing segment.
            if (sichtbar < sichtbareIndizes.Count - 1)
            {
                int naechsteSichtbar = sichtbareIndizes[sichtbar + 1];
                // Everything strictly between two visible stops goes into the segment as via
                // points.
                var viaPoints = new List<GpxRoutePoint>(Math.Max(0, naechsteSichtbar - gpxIndex - 1));
                for (int i = gpxIndex + 1; i < naechsteSichtbar; i++)
                    viaPoints.Add(route.RoutePoints[i]);

                var segment = CalculatedRouteViewModel.FromSegment(
                    rp, viaPoints, route.RoutePoints[naechsteSichtbar],
                    index: 0, totalCount: 1, distanceUnit: DistanceUnit);
                // The segment takes the stop's pause after PauseBeimLaden has set it, so the order
                // of these steps matters.
                segment.PauseInMinutes = vm.PauseViewModel.DurationInMinutes;
                vm.CalculatedRoutes.Add(segment);
                vm.CurrentCalculatedRoute = segment;

                // Summe aller bisherigen Teilstrecken in Metern.
                kumuliert += segment.DistanceKm * 1000.0;
            }

            RoutePoints.Add(vm);
        }

        UpdateEdgeFlags();
        RoutePoints.CollectionChanged += OnRoutePointsCollectionChanged;
    }

    /// <summary>
    /// Welche Pause soll ein soeben geladener Routenpunkt haben? Reine Funktion, damit sie getestet
    /// werden kann, ohne einen <see cref="EditGpxRoutePointViewModel"/> bauen zu müssen.
    ///
    /// Mit Shaping bekommen POIs (nur bei automatischem Shaping) und Via-Punkte eine Pause, notfalls
    /// 5 Minuten; alle anderen Punkte keine. Ohne Shaping gilt „nur übernehmen, was wirklich dasteht".
    /// </summary>
    internal static int? EffektivePauseBeimLaden(GpxRoutePoint rp, bool shapingEnabled, bool autoShaping)
    {
        var pause = rp.PauseInMinutes;
        // Zero or negative pauses count as absent.
        var vorhanden = pause is > 0;
        if (shapingEnabled)
        {
            // Ein POI zählt nur, wenn auch automatisches Shaping an ist.
            if (autoShaping && !string.IsNullOrEmpty(rp.PoiGuid))
                return vorhanden ? pause : 5;

            // Without automatic shaping a POI falls through here and is treated like any other
            // point.
            if (rp.IsViaPoint != true)
                return null;

            return vorhanden ? pause : 5;
        }
        return vorhanden ? pause : null;
    }

    /// <summary>
    /// Setzt in den Shaping-Fällen eine Mindest-Pause am geladenen Punkt.
    /// Ohne Shaping bleibt es beim bisherigen „nur übernehmen, was da steht" (siehe
    /// <see cref="EffektivePauseBeimLaden"/>).
    /// </summary>
    internal static void PauseBeimLaden(EditGpxRoutePointViewModel vm, bool shapingEnabled, bool autoShaping)
    {
        var rp = vm.RoutePoint;
        var pause = vm.PauseViewModel;
        // Only raises a pause, never shortens one, and writes it back to the GPX point; a value of
        // zero or less clears it.
        void SetPause(int? minuten)
        {
            if (minuten is > 0)
            {
                if (pause.DurationInMinutes == null || pause.DurationInMinutes < minuten)
                {
                    pause.DurationInMinutes = minuten;
                    rp.PauseInMinutes = minuten;
                }
            }
            else
                pause.DurationInMinutes = null;
        }
        if (shapingEnabled)
        {
            // POIs: ausschliesslich, wenn automatisches Shaping an ist.
            if (autoShaping && !string.IsNullOrEmpty(rp.PoiGuid))
            {
                // An existing POI pause is kept as it is, even if shorter than 5.
                if (!pause.HasPause)
                    SetPause(5);
                return;
            }
            // Ab hier: nicht-POI (oder automatisches Shaping aus -> POI wie normaler Punkt behandeln).
            var istViaPunkt = rp.IsViaPoint == true;
            var pauseMinuten = rp.PauseInMinutes > 0 ? rp.PauseInMinutes : 5;
            // Non-via points get 0, which clears their pause.
            SetPause(istViaPunkt ? pauseMinuten : 0);
        }
        else if (!pause.HasPause)
            SetPause(null);
    }

    private void OnRoutePointsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Neue Punkte abonnieren, rausfliegende abmelden — sonst läuft jede spätere Umnummerierung
        // auch noch durch die Punkte, die die Liste längst verlassen haben.
        if (e.NewItems != null)
            foreach (EditGpxRoutePointViewModel p in e.NewItems)
                p.PropertyChanged += OnRoutePointPropertyChanged;
        if (e.OldItems != null)
            foreach (EditGpxRoutePointViewModel p in e.OldItems)
                p.PropertyChanged -= OnRoutePointPropertyChanged;

        UpdateEdgeFlags();

        // Punkt entfernt oder neu angelegt → die Rechnung sieht anders aus.
        RaiseTimeDependent();
    }

    /// <summary>
    /// Zentraler Einstiegspunkt für andere Controls (z.B. Karten-Klick).
    /// Setzt den bisherigen Punkt auf IsSelected=false und den neuen auf true.
    /// </summary>
    partial void OnSelectedRoutePointChanged(EditGpxRoutePointViewModel? oldValue, EditGpxRoutePointViewModel? newValue)
    {
        // wichtig: erst den alten aus, dann ggf. den neuen an.
        _suppressSelectionLoop = true;
        try
        {
            if (oldValue != null)
                oldValue.IsSelected = false;
            if (newValue != null)
                newValue.IsSelected = true;
        }
        finally
        {
            _suppressSelectionLoop = false;
        }

        OnPropertyChanged(nameof(HasSelectedRoutePoint));
        CurrentRoutePointChanged?.Invoke(newValue);
    }

    // Verhindert Rekursion in OnRoutePointPropertyChanged, wenn wir im OnSelectedRoutePointChanged alles umschalten
    private bool _suppressSelectionLoop;

    partial void OnTimeTypeChanged(GpxTimeType value) => RaiseTimeDependent();
    partial void OnStartChanged(DateTime? value) => RaiseTimeDependent();

    private void OnRoutePointPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Eine neue Rechnung ändert die Zeiten — auch während der Auswahl-Umschaltung.
        if (e.PropertyName == nameof(EditGpxRoutePointViewModel.CurrentCalculatedRoute))
            RaiseTimeDependent();

        if (_suppressSelectionLoop)
            return;

        if (e.PropertyName != nameof(EditGpxRoutePointViewModel.IsSelected))
            return;

        if (sender is not EditGpxRoutePointViewModel rp)
            return;

        // Setting IsSelected and SelectedRoutePoint here would call back into this handler; the
        // flag stops that loop.
        _suppressSelectionLoop = true;
        try
        {
            if (rp.IsSelected)
            {
                // Keeps at most one stop selected.
                foreach (var other in RoutePoints)
                {
                    if (!ReferenceEquals(other, rp) && other.IsSelected)
                        other.IsSelected = false;
                }
                SelectedRoutePoint = rp;
            }
            else
            {
                // Deselecting a stop clears the selection only if it was the selected one.
                if (ReferenceEquals(SelectedRoutePoint, rp))
                    SelectedRoutePoint = null;
            }
        }
        finally
        {
            _suppressSelectionLoop = false;
        }
    }

    /// <summary>
    /// Renumbers from 1 and marks the ends; has to run after every add, remove or move.
    /// </summary>
    public void UpdateEdgeFlags()
    {
        for (int i = 0; i < RoutePoints.Count; i++)
        {
            var vm = RoutePoints[i];
            vm.Number = i + 1;
            vm.IsFirst = i == 0;
            vm.IsLast = i == RoutePoints.Count - 1;
        }
    }
}
