/*
 * Wraps one GpxRoutePoint for the route editor. Setters for position, distance, name, comment,
 * point kind and routing profile write straight to RoutePoint, then raise change notifications for
 * the display properties derived from them. The generated change handlers keep the shaping and via
 * flags opposite to each other and also update the underlying point. Pause state lives in a
 * separate PauseViewModel, and its changes reach bindings here only through RaisePauseChanged.
 * Unit switches arrive through IEinheitenAbhaengig and refresh every binding at once.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Models;
using DorsaTia.Core.Routing;
using DorsaTia.App.Services.Routing;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using System;

namespace DorsaTia.App.ViewModels.RouteEditor;

public partial class EditGpxRoutePointViewModel: ViewModelBase, IEinheitenAbhaengig
{
    private RoutingProfile? _routingProfile;

    public event Action<EditGpxRoutePointViewModel, string>? LocationSearchRequested;

    [RelayCommand]
    private void StartLocationSearch(string? searchParameters)
    {
        // Subscribers run the actual search, so this view model stays free of search logic; with
        // no subscriber the command does nothing.
        LocationSearchRequested?.Invoke(this, searchParameters);
    }

    /// <summary>
    /// Every read builds a new brush chosen by HasWarnings, and OnHasWarningsChanged re-raises this
    /// property so bindings pick up the switch.
    /// </summary>
    public Avalonia.Media.IBrush NameBrush =>
        new Avalonia.Media.SolidColorBrush(Color.Parse(HasWarnings ? "#FFFFA500" : "#FFFFFFFF"));

    public bool HasPause => PauseViewModel.HasPause;

    public void RaisePauseChanged()
    {
        // HasPause only forwards to PauseViewModel, and nothing in this class listens to that
        // object's notifications, so callers invoke this after changing the pause to refresh both
        // bindings.
        OnPropertyChanged(nameof(PauseViewModel));
        OnPropertyChanged(nameof(HasPause));
    }

    public GpxRoutePoint RoutePoint { get; }

    /// <summary>
    /// Coordinates show four decimals in the current culture, e.g. number 3 at 48.13512, 11.58198
    /// gives "#3 • 48.1351, 11.5820".
    /// </summary>
    public string InfoText => $"#{Number} • {RoutePoint.Latitude:0.0000}, {RoutePoint.Longitude:0.0000}";
    public string NameWatermark => string.Format(Loc.Instance["Re_WaypointWatermarkNumbered"], Number);

    [ObservableProperty]
    private int _number;

    [ObservableProperty]
    private string _name;

    [ObservableProperty]
    private Color _color;

    [ObservableProperty]
    private bool _isSelected;

    [ObservableProperty]
    private bool _isFirst;

    [ObservableProperty]
    private bool _isLast;

    [ObservableProperty]
    private bool _isShapingPoint;

    [ObservableProperty]
    private bool _isViaPoint;

    [ObservableProperty]
    private bool _isPushPinVisible;

    [ObservableProperty]
    private bool _hasWarnings;

    [ObservableProperty]
    private bool _setFocusToWayPointName;

    public double Latitude
    {
        get => RoutePoint.Latitude;
        set
        {
            // The value goes straight into the wrapped point, and InfoText is re-raised because it
            // embeds the coordinates.
            RoutePoint.Latitude = value;
            OnPropertyChanged(nameof(Latitude));
            OnPropertyChanged(nameof(InfoText));
        }
    }

    public double Longitude
    {
        get => RoutePoint.Longitude;
        set
        {
            RoutePoint.Longitude = value;
            OnPropertyChanged(nameof(Longitude));
            OnPropertyChanged(nameof(InfoText));
        }
    }

    public double? DistanceFromStart
    {
        get => RoutePoint.DistanceFromStart;
        set
        {
            RoutePoint.DistanceFromStart = value;
            OnPropertyChanged(nameof(DistanceFromStart));
            OnPropertyChanged(nameof(DistanceFromStartDisplayText));
        }
    }

    public string DistanceFromStartDisplayText
    {
        get
        {
            // A missing, zero or negative distance shows nothing, so the start point gets an empty
            // label.
            if (DistanceFromStart is null or <= 0)
                return string.Empty;

            // The stored value is read as metres: 12500 becomes 12.5 km, or 12.5 × 0.621… ≈ 7.77
            // mi, before Einheiten.Zahl formats it with 0 as its second argument.
            double value = DistanceFromStart.Value / 1000.0;

            if (DistanceUnit == "mi")
                return $"{Einheiten.Zahl(value * 0.621371192237334, 0)} mi";

            return $"{Einheiten.Zahl(value, 0)} km";
        }
    }

    public ObservableCollection<CalculatedRouteViewModel> CalculatedRoutes { get; } = new();

    public bool HasCalculatedRoute => CalculatedRoutes.Count > 0;


    [ObservableProperty]
    private CalculatedRouteViewModel? _currentCalculatedRoute;

    /// <summary>
    /// HasCalculatedRoute reads CalculatedRoutes.Count, and it is re-raised here each time the
    /// current route is swapped.
    /// </summary>
    partial void OnCurrentCalculatedRouteChanged(CalculatedRouteViewModel? value)
    {
        OnPropertyChanged(nameof(HasCalculatedRoute));
    }

    /// <summary>
    /// Each instance gets its own id of 32 hex characters; format "N" leaves out the hyphens.
    /// </summary>
    public string GUID { get; } = Guid.NewGuid().ToString("N");

    [ObservableProperty]
    private string _distanceUnit = "km";
    public PauseViewModel PauseViewModel { get; }

    void IEinheitenAbhaengig.EinheitGeaendert()
    {
        DistanceUnit = Einheiten.DistanzEinheit;
        // An empty property name tells bindings that every property may have changed, so all
        // unit-dependent texts refresh together.
        OnPropertyChanged(string.Empty);
    }

    partial void OnDistanceUnitChanged(string value)
    {
        OnPropertyChanged(nameof(DistanceFromStartDisplayText));
    }

    public EditGpxRoutePointViewModel(
        GpxRoutePoint routePoint,
        int number,
        string name,
        (byte, byte, byte) color,
        string distanceUnit = "km")
    {
        // Fields are assigned directly, so the generated change handlers do not run here; if both
        // RoutePoint flags are null, both kind flags start false.
        RoutePoint = routePoint;
        _number = number;
        // A null name falls back to the point's own name, then to an empty string.
        _name = name ?? routePoint.Name ?? string.Empty;

        _color = Color.FromRgb(color.Item1, color.Item2, color.Item3);

        _isShapingPoint = routePoint.IsShapingPoint ?? false;
        _isViaPoint = routePoint.IsViaPoint ?? false;

        _distanceUnit = distanceUnit;

        PauseViewModel = new PauseViewModel(routePoint.PauseInMinutes);

    }

    public RoutingProfile? RoutingProfile
    {
        get => _routingProfile;
        set
        {
            // Assigning the same instance again is ignored, so RoutePoint is not rewritten.
            if (ReferenceEquals(_routingProfile, value)) return;
            _routingProfile = value;
            // Unlike RoutingProfileBeimLadenSetzen, this setter also stores the profile in the
            // wrapped point through RoutePointProfileResolver.Schreiben.
            RoutePoint.RoutingProfile = RoutePointProfileResolver.Schreiben(value);
            OnPropertyChanged(nameof(RoutingProfile));
            OnPropertyChanged(nameof(HasRoutingProfile));
            OnPropertyChanged(nameof(RoutingProfileIcon));
        }
    }

    public bool HasRoutingProfile => _routingProfile != null;
    public Bitmap? RoutingProfileIcon
    {
        get
        {
            var name = _routingProfile?.Icon;
            // With no profile, or a profile without an icon name, the shared no-profile symbol is
            // shown; that symbol is null if its asset failed to load.
            return string.IsNullOrEmpty(name)
                ? KeinProfilSymbol.Value
                : RoutingProfileImages.Icon(name);
        }
    }

    /// <summary>
    /// Setzt das Profil beim Laden, ohne den Routenpunkt zu veraendern.
    /// </summary>
    public void RoutingProfileBeimLadenSetzen(RoutingProfile? profil)
    {
        _routingProfile = profil;
        OnPropertyChanged(nameof(RoutingProfile));
        OnPropertyChanged(nameof(HasRoutingProfile));
        OnPropertyChanged(nameof(RoutingProfileIcon));
    }

    public bool IsEdge => IsFirst || IsLast;

    public string? Comment
    {
        get => RoutePoint.Comment;
        set
        {
            // Whitespace-only input is stored as null and other input is trimmed, e.g. "  bridge "
            // becomes "bridge"; an unchanged result raises no notifications.
            var normalized = string.IsNullOrWhiteSpace(value)
                ? null
                : value.Trim();

            if (RoutePoint.Comment == normalized)
                return;

            RoutePoint.Comment = normalized;

            OnPropertyChanged(nameof(Comment));
            OnPropertyChanged(nameof(HasComment));
            OnPropertyChanged(nameof(CommentBrush));
        }
    }

    public bool HasComment =>
        !string.IsNullOrWhiteSpace(RoutePoint.Comment);

    public IBrush CommentBrush =>
        new SolidColorBrush(Color.Parse(
            HasComment ? "#FFFFA500" : "#FFA0A0A0"));

    public void SetViaPoint(bool isViaPoint)
    {
        // The direct RoutePoint writes below matter when the view flags already held these values,
        // because the generated handlers do not run on an unchanged value.
        IsViaPoint = isViaPoint;
        IsShapingPoint = !isViaPoint;

        RoutePoint.IsViaPoint = isViaPoint;
        RoutePoint.IsShapingPoint = !isViaPoint;
    }

    partial void OnNumberChanged(int value)
    {
        OnPropertyChanged(nameof(InfoText));
        OnPropertyChanged(nameof(NameWatermark));
    }

    partial void OnNameChanged(string value)
    {
        // Clearing the name stores null in the point, not an empty string.
        RoutePoint.Name = string.IsNullOrEmpty(value) ? null : value;
    }

    partial void OnIsFirstChanged(bool value)
    {
        OnPropertyChanged(nameof(IsEdge));
    }

    partial void OnIsLastChanged(bool value)
    {
        OnPropertyChanged(nameof(IsEdge));
    }

    partial void OnIsShapingPointChanged(bool value)
    {
        // Setting IsShapingPoint true while IsViaPoint is true flips IsViaPoint to false. Its
        // handler rewrites the same RoutePoint flags and stops, because IsShapingPoint (true)
        // already differs from false. Setting IsShapingPoint false likewise turns IsViaPoint on.
        RoutePoint.IsShapingPoint = value;
        RoutePoint.IsViaPoint = !value;

        if (IsViaPoint == value)
        {
            IsViaPoint = !value;
        }
    }

    partial void OnIsViaPointChanged(bool value)
    {
        // This mirrors OnIsShapingPointChanged, and the generated setters ignore equal values, so
        // the exchange ends after one step.
        RoutePoint.IsViaPoint = value;
        RoutePoint.IsShapingPoint = !value;

        if (IsShapingPoint == value)
        {
            IsShapingPoint = !value;
        }
    }

    partial void OnHasWarningsChanged(bool value)
    {
        OnPropertyChanged(nameof(NameBrush));
    }

    /// <summary>
    /// Symbol fuer "kein Profil" aus den Assets; bei einem Ladefehler <c>null</c>.
    /// Als statisches Feld zwischengespeichert, damit die Datei nur einmal geladen wird.
    /// </summary>
    private static readonly Lazy<Bitmap?> KeinProfilSymbol = new(() =>
    {
        try
        {
            return new Bitmap(AssetLoader.Open(new Uri("avares://DorsaTia.App/Assets/No-Routing-Profile.png")));
        }
        catch
        {
            return null;
        }
    });
}
