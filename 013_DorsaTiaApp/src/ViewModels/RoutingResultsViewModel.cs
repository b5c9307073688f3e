using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Localization;
using DorsaTia.App.ViewModels.RouteEditor;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Models;
using DorsaTia.Core.Services;

namespace DorsaTia.App.ViewModels;

/// <summary>
///     ViewModel fuer die GPX-Warnungen eines Routings: die Liste mit Filter und die Kartennavigation.
///     Es kennt die Karte nicht; alles, was die Karte betrifft, wird ueber Ereignisse gemeldet.
/// </summary>
public partial class RoutingResultsViewModel : ViewModelBase
{
    /// <summary>Zoomstufe, auf die das Fenster beim Anspringen einer Warnung die Karte vergroessert.</summary>
    public const int WarningZoomLevel = 15;

    private readonly WarningFilterStore _filter;
    private bool _benachrichtigungGebuendelt;

    /// <summary>
    ///     Die Entscheidung des Fensters, die Warnungsliste unter der Karte zu fuellen, zu oeffnen,
    ///     zu schliessen oder den Zustand zu lassen.
    /// </summary>
    public enum Aktion
    {
        Nichts,
        Fuellen,
        Oeffnen,
        Schliessen
    }

    public RoutingResultsViewModel(WarningFilterStore filter)
    {
        _filter = filter;
        Warnings.CollectionChanged += (_, _) =>
        {
            if (!_benachrichtigungGebuendelt)
            {
                NotifyWarningsChanged();
            }
        };
    }

    /// <summary>Entscheidet aufgrund der sechs Eingaben, wie das Fenster die Warnungsliste bestueckt.</summary>
    public static Aktion Entscheide(bool routeGewechselt, bool istRoute, bool hatWarnungen, bool istOffen,
        bool istAngeheftet, bool berechnungLaeuft)
    {
        if (!istRoute)
        {
            return istOffen ? Aktion.Schliessen : Aktion.Nichts;
        }
        if (berechnungLaeuft)
        {
            return istOffen ? Aktion.Fuellen : Aktion.Nichts;
        }
        if (hatWarnungen)
        {
            if (istOffen)
            {
                return Aktion.Fuellen;
            }
            return routeGewechselt ? Aktion.Oeffnen : Aktion.Nichts;
        }
        if (!istOffen)
        {
            return Aktion.Nichts;
        }
        return istAngeheftet ? Aktion.Fuellen : Aktion.Schliessen;
    }

    /// <summary>
    ///     Die in der Warnungsliste angezeigten Warnungen.
    /// </summary>
    public ObservableCollection<RoutingWarningItemViewModel> Warnings { get; } = [];

    /// <summary>
    ///     Die gerade angezeigte Warnung.
    /// </summary>
    [ObservableProperty]
    private RoutingWarningItemViewModel _selectedWarning;

    /// <summary>
    ///     Die Route, zu der die Warnungen gehoeren.
    /// </summary>
    public GpxRoute Route { get; private set; }

    /// <summary>
    ///     Die angezeigten Warnungen, gefiltert nach den aktuell gesetzten Filtern.
    /// </summary>
    public IReadOnlyList<RoutingWarningItemViewModel> FilteredWarnings =>
        Warnings.Where(w => w.IsChecked).ToList();

    /// <summary>
    ///     Die angezeigten Warnungen, fuer die ein Startpunkt bekannt ist; nur diese lassen sich auf der
    ///     Karte anzeigen.
    /// </summary>
    public IReadOnlyList<RoutingWarningItemViewModel> WarningsWithLocation =>
        FilteredWarnings.Where(w => w.Origin != null).ToList();

    /// <summary>
    ///     Ob nach dem Filtern noch eine Warnung uebrig bleibt.
    /// </summary>
    public bool HasWarnings => FilteredWarnings.Count > 0;

    /// <summary>
    ///     Meldet, dass am uebergebenen Startpunkt ein Pushpin mit einer Warnung angezeigt werden soll.
    /// </summary>
    public event Action<RoutingWarningItemViewModel> ShowPushpinRequested;

    /// <summary>
    ///     Meldet, dass alle Pushpins mit Warnungen entfernt werden sollen.
    /// </summary>
    public event Action HidePushpinsRequested;

    /// <summary>
    ///     Meldet, dass die Karte an die uebergebenen Punkte angepasst werden soll.
    /// </summary>
    public event Action<IReadOnlyList<GpxPoint>> FitMapRequested;

    /// <summary>
    ///     Meldet, dass die Streetview-Ansicht an der uebergebenen Position geoeffnet werden soll.
    /// </summary>
    public event Action<GeoLocation> StreetViewRequested;

    /// <summary>
    ///     Meldet, dass alle Warnungen der Route geloescht wurden.
    /// </summary>
    public event Action WarningsDeleted;

    /// <summary>
    ///     Uebernimmt die uebergebene Route samt ihren Warnungen in die ViewModel-Ebene. Die zuvor
    ///     angezeigten Warnungen werden ersetzt; der Warnungsfilter bleibt erhalten.
    /// </summary>
    public void ShowWarnings(GpxRoute route, IEnumerable<EditGpxRoutePointViewModel> routePoints)
    {
        Route = route;
        var punkte = routePoints?.ToList() ?? [];
        var warning = SelectedWarning?.Warning;
        _benachrichtigungGebuendelt = true;
        try
        {
            Warnings.Clear();
            if (route != null)
            {
                foreach (var routeWarning in route.Warnings)
                {
                    Warnings.Add(new RoutingWarningItemViewModel(routeWarning, FindRoutePoint(routeWarning, punkte),
                        _filter.GetIsChecked(routeWarning.WarningType)));
                }
            }
        }
        finally
        {
            _benachrichtigungGebuendelt = false;
        }

        SelectedWarning = warning == null ? null : Warnings.FirstOrDefault(w => w.Warning == warning || w.Warning.Matches(warning));
        NotifyWarningsChanged();
    }

    /// <summary>
    ///     Ordnet die Warnung per naechstgelegenem Startpunkt dem zugehoerigen Routenpunkt zu.
    /// </summary>
    public static EditGpxRoutePointViewModel FindRoutePoint(GpxWarning warning,
        IReadOnlyList<EditGpxRoutePointViewModel> points)
    {
        var origin = warning.OriginCoordinate;
        if (origin == null || points.Count == 0)
        {
            return null;
        }
        EditGpxRoutePointViewModel result = null;
        var closestDistance = double.MaxValue;
        foreach (var routePoint in points)
        {
            var abstand = origin.GetDistanceFrom(routePoint.RoutePoint);
            if (abstand < closestDistance)
            {
                closestDistance = abstand;
                result = routePoint;
            }
        }
        return result;
    }

    /// <summary>
    ///     Uebernimmt geaenderte Warnungsfilter aus dem <see cref="WarningFilterStore" /> und schliesst
    ///     alle Pushpins.
    /// </summary>
    public void RefreshFilter()
    {
        foreach (var item in Warnings)
        {
            item.IsChecked = _filter.GetIsChecked(item.WarningType);
        }
        HidePushpinsRequested?.Invoke();
        NotifyWarningsChanged();
    }

    /// <summary>
    ///     Schliesst alle Pushpins, damit sie nicht auf der Karte stehen bleiben, wenn die Warnungsliste
    ///     verschwindet.
    /// </summary>
    public void BeforeClose()
    {
        HidePushpinsRequested?.Invoke();
    }

    private void NotifyWarningsChanged()
    {
        OnPropertyChanged(nameof(FilteredWarnings));
        OnPropertyChanged(nameof(WarningsWithLocation));
        OnPropertyChanged(nameof(HasWarnings));
        DeleteAllWarningsCommand.NotifyCanExecuteChanged();
        ShowAllWarningsCommand.NotifyCanExecuteChanged();
        HideAllWarningsCommand.NotifyCanExecuteChanged();
        FirstWarningCommand.NotifyCanExecuteChanged();
        PreviousWarningCommand.NotifyCanExecuteChanged();
        NextWarningCommand.NotifyCanExecuteChanged();
        LastWarningCommand.NotifyCanExecuteChanged();
    }

    [RelayCommand]
    private void ShowWarning(RoutingWarningItemViewModel warning)
    {
        if (warning == null)
        {
            return;
        }
        HidePushpinsRequested?.Invoke();
        ShowWarningPushpin(warning);
        if (warning.RoutePoint != null)
        {
            warning.RoutePoint.IsSelected = true;
        }
    }

    private bool CanDeleteAllWarnings() => Warnings.Count > 0;

    [RelayCommand(CanExecute = nameof(CanDeleteAllWarnings))]
    private void DeleteAllWarnings()
    {
        HidePushpinsRequested?.Invoke();
        Route?.Warnings.Clear();
        Warnings.Clear();
        SelectedWarning = null;
        NotifyWarningsChanged();
        WarningsDeleted?.Invoke();
    }

    private bool HasWarningsWithLocation() => WarningsWithLocation.Count > 0;

    [RelayCommand(CanExecute = nameof(HasWarningsWithLocation))]
    private void ShowAllWarnings()
    {
        HidePushpinsRequested?.Invoke();
        var positionsWarnings = WarningsWithLocation;
        if (positionsWarnings.Count == 0)
        {
            return;
        }
        foreach (var item in positionsWarnings)
        {
            ShowPushpinRequested?.Invoke(item);
        }
        var points = new List<GpxPoint>();
        points.AddRange(Warnings.Where(w => w.Origin != null).Select(w => w.Origin));
        points.AddRange(Warnings.Where(w => w.To != null).Select(w => w.To));
        if (points.Count > 0)
        {
            FitMapRequested?.Invoke(points);
        }
    }

    [RelayCommand(CanExecute = nameof(HasWarningsWithLocation))]
    private void HideAllWarnings()
    {
        HidePushpinsRequested?.Invoke();
    }

    [RelayCommand(CanExecute = nameof(HasWarningsWithLocation))]
    private void FirstWarning()
    {
        HidePushpinsRequested?.Invoke();
        ShowWarningPushpin(WarningsWithLocation.FirstOrDefault());
    }

    [RelayCommand(CanExecute = nameof(HasWarningsWithLocation))]
    private void PreviousWarning()
    {
        HidePushpinsRequested?.Invoke();
        var positionsWarnings = WarningsWithLocation;
        var currentIndex = SelectedWarning == null ? -1 : positionsWarnings.ToList().IndexOf(SelectedWarning);
        ShowWarningPushpin(currentIndex <= 0 ? positionsWarnings.LastOrDefault() : positionsWarnings[currentIndex - 1]);
    }

    [RelayCommand(CanExecute = nameof(HasWarningsWithLocation))]
    private void NextWarning()
    {
        HidePushpinsRequested?.Invoke();
        var positionsWarnings = WarningsWithLocation;
        var currentIndex = SelectedWarning == null ? -1 : positionsWarnings.ToList().IndexOf(SelectedWarning);
        ShowWarningPushpin(currentIndex < 0 || currentIndex >= positionsWarnings.Count - 1
            ? positionsWarnings.FirstOrDefault()
            : positionsWarnings[currentIndex + 1]);
    }

    [RelayCommand(CanExecute = nameof(HasWarningsWithLocation))]
    private void LastWarning()
    {
        HidePushpinsRequested?.Invoke();
        ShowWarningPushpin(WarningsWithLocation.LastOrDefault());
    }

    [RelayCommand]
    private void OpenStreetViewOrigin(RoutingWarningItemViewModel warning)
    {
        var origin = warning?.Origin;
        if (origin != null)
        {
            StreetViewRequested?.Invoke(new GeoLocation(origin.Latitude, origin.Longitude));
        }
    }

    [RelayCommand]
    private void OpenStreetViewTo(RoutingWarningItemViewModel warning)
    {
        var to = warning?.To;
        if (to != null)
        {
            StreetViewRequested?.Invoke(new GeoLocation(to.Latitude, to.Longitude));
        }
    }

    private void ShowWarningPushpin(RoutingWarningItemViewModel warning)
    {
        SelectedWarning = warning;
        if (warning == null)
        {
            return;
        }
        ShowPushpinRequested?.Invoke(warning);
    }
}
