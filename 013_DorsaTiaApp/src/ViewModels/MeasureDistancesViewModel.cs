using System.Collections.ObjectModel;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Models;
using DorsaTia.Core.Services;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Verwaltet die Distanzmessungsmarkierungen: jeder Klick auf die Karte
/// setzt entweder den Endpunkt der letzten Messung oder beginnt eine neue.
/// </summary>
public partial class MeasureDistancesViewModel : ViewModelBase, Helpers.IEinheitenAbhaengig
{
    private readonly IGeocodingService _geocoding;

    /// <summary>
    /// Liste der Messungen, neueste zuletzt. Bindung im View.
    /// </summary>
    public ObservableCollection<MeasureDistanceItemViewModel> Measurements { get; } = new();

    /// <summary>
    /// Ausgeloest, wenn ein <see cref="MeasureDistanceItemViewModel"/> angeklickt wird.
    /// </summary>
    public Action<MeasureDistanceItemViewModel>? PreviewRequested { get; set; }

    /// <summary>
    /// Ausgeloest, wenn der Benutzer eine Messung als Route übernehmen will.
    /// </summary>
    public Func<MeasureDistanceItemViewModel, Task>? CreateRouteRequested { get; set; }

    /// <summary>
    /// Ausgeloest, wenn sich die Liste oder ein Eintrag geaendert hat. Der
    /// Aufrufer (Karten-Layer) soll dann neu zeichnen.
    /// </summary>
    public event Action? MeasurementsChanged;

    private string _distanceUnit;

    public MeasureDistancesViewModel(IGeocodingService geocoding, string distanceUnit)
    {
        _geocoding = geocoding;
        _distanceUnit = distanceUnit;
    }

    /// <summary>
    /// DE: Neuer Klick auf der Karte. Ist die letzte Messung noch nicht
    /// abgeschlossen (kein Endpunkt), wird der Punkt als Endpunkt angefuegt.
    /// Sonst wird eine neue Messung begonnen.
    /// </summary>
    public void AddPoint(GeoLocation location)
    {
        if (Measurements.Count == 0)
        {
            // The colour index is the list count at creation time, so each new entry takes the
            // next palette slot.
            Measurements.Add(new MeasureDistanceItemViewModel(location, Measurements.Count, _geocoding, _distanceUnit));
            MeasurementsChanged?.Invoke();
            return;
        }

        var last = Measurements[^1];
        // A measurement without an endpoint is still open, so this click completes it instead of
        // starting a new entry.
        if (last.To == null)
        {
            last.To = location;
        }
        else
        {
            Measurements.Add(new MeasureDistanceItemViewModel(location, Measurements.Count, _geocoding, _distanceUnit));
        }

        MeasurementsChanged?.Invoke();
    }

    [RelayCommand]
    private void Delete(MeasureDistanceItemViewModel measurement)
    {
        if (measurement == null)
        {
            return;
        }
        Measurements.Remove(measurement);
        MeasurementsChanged?.Invoke();
    }

    [RelayCommand]
    private void Preview(MeasureDistanceItemViewModel measurement)
    {
        // Only completed measurements with a nonzero distance can be previewed.
        if (measurement != null && measurement.HasDistance)
        {
            PreviewRequested?.Invoke(measurement);
        }
    }

    [RelayCommand]
    private async Task CreateRoute(MeasureDistanceItemViewModel measurement)
    {
        // Without a subscribed handler the command does nothing.
        if (measurement != null && measurement.HasDistance && CreateRouteRequested != null)
        {
            await CreateRouteRequested(measurement);
        }
    }

    /// <summary>
    /// DE: Die Distanz-Einheit hat sich geaendert - alle betroffenen Anzeigen
    /// neu fuellen.
    /// </summary>
    void Helpers.IEinheitenAbhaengig.EinheitGeaendert()
    {
        _distanceUnit = Einheiten.DistanzEinheit;
        foreach (MeasureDistanceItemViewModel m in Measurements)
        {
            Helpers.OffeneAnsichtenAuffrischen.Melde(m);
        }
        // An empty property name tells bindings that every property changed, so unit-dependent
        // texts are read again.
        this.OnPropertyChanged(string.Empty);
    }
}

/// <summary>
/// Eine einzelne Distanzmessung mit einem optionalen Start- und Endpunkt sowie
/// der berechneten Distanz in Metern.
/// </summary>
public partial class MeasureDistanceItemViewModel : ViewModelBase, Helpers.IEinheitenAbhaengig
{
    private readonly IGeocodingService _geocoding;
    private string _distanceUnit;

    void Helpers.IEinheitenAbhaengig.EinheitGeaendert()
    {
        _distanceUnit = Einheiten.DistanzEinheit;
        this.OnPropertyChanged(string.Empty);
    }

    /// <summary>Reihenfolge / Farbzuordnung des Eintrags.</summary>
    public int ColorIndex { get; }

    /// <summary>
    /// DE: Farbe anhand des Index aus der Routen-Farbpalette.
    /// </summary>
    public IBrush ColorBrush
    {
        get
        {
            var (r, g, b) = RouteColorPalette.GetColor(ColorIndex);
            // A new brush is created on every read, built from the palette colour for this index.
            return new SolidColorBrush(Color.FromRgb(r, g, b));
        }
    }

    /// <summary>
    /// Null and zero both count as no distance.
    /// </summary>
    public bool HasDistance => DistanceMeters is > 0;

    public MeasureDistanceItemViewModel(GeoLocation from, int colorIndex, IGeocodingService geocoding, string distanceUnit)
    {
        _geocoding = geocoding;
        _distanceUnit = distanceUnit;
        ColorIndex = colorIndex;
        // This must be the last assignment. Setting From runs OnFromChanged, which starts the
        // address lookup with _geocoding and recalculates the distance, so the fields above must
        // already be set.
        From = from;
    }

    [ObservableProperty]
    private GeoLocation from;

    [ObservableProperty]
    private GeoLocation to;

    /// <summary>
    /// DE: Bei jedem neuen Start- oder Endpunkt (<c>OnFromChanged</c>,
    /// <c>OnToChanged</c>, Deklaration unten) wird die Strassen-Adresse
    /// asynchron nachgeladen und die Distanz neu berechnet.
    /// </summary>
    [ObservableProperty]
    private string addressFrom = string.Empty;

    [ObservableProperty]
    private string addressTo = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasDistance), nameof(DistanceDisplayText))]
    private double? distanceMeters;

    partial void OnFromChanged(GeoLocation value)
    {
        if (value != null)
        {
            // The task is discarded. ResolveAddressAsync catches every exception itself, so a
            // failed lookup never reaches the caller.
            _ = ResolveAddressAsync(value, true);
        }
        RecalculateDistance();
    }

    partial void OnToChanged(GeoLocation value)
    {
        if (value != null)
        {
            _ = ResolveAddressAsync(value, false);
        }
        RecalculateDistance();
    }

    private void RecalculateDistance()
    {
        if (From == null || To == null)
        {
            DistanceMeters = null;
            return;
        }
        var m = From.DistanceTo(To);
        // A zero distance, such as two identical points, is stored as null. This keeps HasDistance
        // false and the display text empty.
        DistanceMeters = m > 0 ? m : null;
    }

    private async Task ResolveAddressAsync(GeoLocation loc, bool isFrom)
    {
        try
        {
            var address = await _geocoding.ReverseAsync(loc.Latitude, loc.Longitude);
            var display = address?.DisplayName;
            // An empty or missing lookup result leaves the previous address text unchanged.
            if (string.IsNullOrWhiteSpace(display))
            {
                return;
            }
            if (isFrom)
            {
                AddressFrom = ShortLocationName(display);
            }
            else
            {
                AddressTo = ShortLocationName(display);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// DE: Kuerzt einen langen Ortsnamen auf den ersten kommagetrennten Teil.
    /// Ist dieser leer, wird der komplette Name uebernommen.
    /// </summary>
    private static string ShortLocationName(string full)
    {
        // Only the first comma-separated part is kept. Example: "Main St 5, Town, Country" becomes
        // "Main St 5".
        var first = full.Split(',')[0].Trim();
        return string.IsNullOrEmpty(first) ? full.Trim() : first;
    }

    /// <summary>
    /// Anzeigetext aus Bezeichnung, gerundetem Wert und Einheit.
    /// </summary>
    public string DistanceDisplayText
    {
        get
        {
            if (DistanceMeters is not > 0)
            {
                return string.Empty;
            }
            var label = Localization.Loc.Instance["Label_Distance"];
            // Kilometres are taken unrounded before any conversion, so both unit branches
            // start from the same value. Example: 1234 m gives 1.234 km, which displays as "1"
            // kilometre.
            var kilometers = DistanceMeters.Value / 1000.0;
            if (string.Equals(_distanceUnit, "mi", StringComparison.OrdinalIgnoreCase))
            {
                var miles = kilometers * 0.621371;
                var unit = Localization.Loc.Instance[miles < 1 ? "Measure_Feet" : "Rt_Text_Miles"];
                // Below one mile the value is shown in feet. Example: 1.23 km times 0.621371 is
                // about 0.764 mi, which times 5280 is about 4035 feet.
                var value = miles < 1 ? miles * 5280 : miles;
                return $"{label} {Math.Round(value)} {unit}";
            }
            // Below one kilometre the value is shown in metres, rebuilt from the unrounded
            // kilometres. Example: 0.456 km shows as 456 metres.
            var metricUnit = Localization.Loc.Instance[kilometers < 1 ? "Measure_Meters" : "Text_Kilometres"];
            var metricValue = kilometers < 1 ? kilometers * 1000 : kilometers;
            return $"{label} {Math.Round(metricValue)} {metricUnit}";
        }
    }
}
