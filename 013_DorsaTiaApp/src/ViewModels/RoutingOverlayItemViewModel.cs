using System;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using DorsaTia.App.Services.Routing;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Zeilenmodell eines Routing-Ergebnisses im Manager-Panel. Haelt die
/// Sichtbarkeit verdrahtet mit dem Overlay, so dass die Checkboxen in der
/// Liste direkt die Anzeige auf der Karte steuern.
/// </summary>
public partial class RoutingOverlayItemViewModel : ViewModelBase
{
    private readonly Action _changed;
    private bool _suspend;
    private string _colorHex;

    public RoutingOverlayItemViewModel(RoutingOverlay overlay, Action changed)
    {
        Overlay = overlay;
        _changed = changed;
        // Fields are seeded directly so construction raises no change notifications and never
        // calls the callback or writes back to the overlay.
        _isVisible = overlay.IsVisible;
        _name = overlay.Name;
        _colorHex = overlay.ColorHex;
    }

    public RoutingOverlay Overlay { get; }

    [ObservableProperty] private bool _isVisible;

    // Name direkt am Overlay mitfuehren, und zwar beim Tippen.
    [ObservableProperty] private string _name = string.Empty;

    public int PointCount => Overlay.PointCount;

    public int SegmentCount => Overlay.Segments.Count;

    private IBrush _globalBrush = Brushes.Orange;

    public void UebernimmNamen() => Overlay.Name = Name;

    /// <summary>
    /// Eigene Linienfarbe dieser Route (Hex wie in GPX oder GPI). Leer folgt der
    /// globalen Vorgabe aus den Einstellungen. Wird nichts eingegeben,
    /// bleibt die Route beim globalen Wert, die Anzeige reagiert ueber
    /// <see cref="GlobalBrush"/>.
    /// </summary>
    public string ColorHex
    {
        get => _colorHex;
        set
        {
            // Comparison ignores case, so "#ff0000" and "#FF0000" count as the same color and
            // neither the overlay nor the bindings are touched.
            if (string.Equals(_colorHex, value, StringComparison.OrdinalIgnoreCase)) return;
            _colorHex = value;
            Overlay.ColorHex = value;
            // HasOwnColor, HasNoOwnColor and ColorBrush derive from ColorHex and are not
            // observable themselves, so each needs its own notification here.
            OnPropertyChanged(nameof(ColorHex));
            OnPropertyChanged(nameof(HasOwnColor));
            OnPropertyChanged(nameof(HasNoOwnColor));
            OnPropertyChanged(nameof(ColorBrush));
        }
    }

    public bool HasOwnColor => !string.IsNullOrEmpty(ColorHex);

    /// <summary>Das Gegenteil, Avalonia kennt in Converterketten keine Negation.</summary>
    public bool HasNoOwnColor => !HasOwnColor;

    /// <summary>Globale Vorgabe aus den Einstellungen, die Anzeige im Anpass-Feld "Global".</summary>
    public IBrush GlobalBrush
    {
        get => _globalBrush;
        set
        {
            // No equality check, so every assignment notifies, even with the same brush.
            _globalBrush = value;
            OnPropertyChanged(nameof(GlobalBrush));
        }
    }

    /// <summary>Musterfarbe dieser Route, Transparent wenn sie keine eigene Farbe hat.</summary>
    public IBrush ColorBrush
    {
        get
        {
            // Color.Parse throws on text it cannot read, such as a half-typed hex value; any
            // failure falls back to Transparent, like an empty value.
            try
            {
                return string.IsNullOrEmpty(ColorHex)
                    ? Brushes.Transparent
                    : new SolidColorBrush(Color.Parse(ColorHex));
            }
            catch
            {
                return Brushes.Transparent;
            }
        }
    }

    /// <summary>
    /// Setzt die Sichtbarkeit, ohne den Aenderungs-Callback auszuloesen.
    /// </summary>
    public void SetVisibleSilently(bool value)
    {
        // The flag only suppresses the callback; OnIsVisibleChanged still writes the value to the
        // overlay. If the value is unchanged, no change handler runs at all.
        _suspend = true;
        IsVisible = value;
        _suspend = false;
    }

    /// <summary>
    /// Every keystroke is written to the overlay at once, so UebernimmNamen is needed only when
    /// Name and Overlay.Name have drifted apart.
    /// </summary>
    partial void OnNameChanged(string value) => Overlay.Name = value;

    partial void OnIsVisibleChanged(bool value)
    {
        Overlay.IsVisible = value;
        // Only the list change callback is skipped while suspended; the overlay always receives
        // the new visibility.
        if (!_suspend) _changed();
    }
}

/// <summary>Eine auswaehlbare Routen-Farbe mit lokalisiertem Namen.</summary>
public sealed class RoutingOverlayColorChoice
{
    public string Hex { get; }
    public IBrush Brush { get; }
    public string Name { get; }

    public RoutingOverlayColorChoice(string hex, string textSchluessel)
    {
        Hex = hex;
        Name = DorsaTia.App.Localization.Loc.Instance[textSchluessel];
        // An unreadable hex falls back to an orange swatch, while Hex keeps the original text.
        try { Brush = new SolidColorBrush(Color.Parse(hex)); }
        catch { Brush = Brushes.Orange; }
    }

    // Die Kombobox zeigt die Auswahl ueber ToString.
    public override string ToString() => Name;
}

/// <summary>Eine Staerke fuer die Anzeige, gezeigt wird der lesbare Name.</summary>
public sealed class RoutingOverlayThicknessChoice
{
    public double Wert { get; }
    public string Text { get; }

    public RoutingOverlayThicknessChoice(double wert)
    {
        Wert = wert;
        // The key uses the truncated integer part, so 2.5 and 2.0 both read "Rt_Thickness_2".
        Text = DorsaTia.App.Localization.Loc.Instance["Rt_Thickness_" + ((int)wert).ToString(System.Globalization.CultureInfo.InvariantCulture)];
    }

    public override string ToString() => Text;
}

/// <summary>Deckkraft in Prozent für die Sicht, Text getrennt vom Bruch für Auswahl und Einstellung.</summary>
public sealed class RoutingOverlayOpacityChoice
{
    public int Prozent { get; }
    public string Text { get; }

    public RoutingOverlayOpacityChoice(int prozent)
    {
        Prozent = prozent;
        // The number follows the current culture, and the label is fixed when the object is built,
        // so a later language switch does not change it.
        Text = prozent.ToString(System.Globalization.CultureInfo.CurrentCulture) + "% " + DorsaTia.App.Localization.Loc.Instance["Rt_Label_OverlayOpacity"];
    }

    public override string ToString() => Text;
}
