using System.Collections.ObjectModel;
using System.Linq;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Services;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Eine Palettenfarbe, einzeln bearbeitbar: Nummer, RGB-Werte und Farbvorschau.
/// </summary>
public partial class EditablePaletteColor : ObservableObject
{
    public int Number { get; }

    [ObservableProperty] private int _r;
    [ObservableProperty] private int _g;
    [ObservableProperty] private int _b;

    public EditablePaletteColor(int number, byte r, byte g, byte b)
    {
        Number = number;
        _r = r;
        _g = g;
        _b = b;
    }

    /// <summary>
    /// Builds a new brush on each read; OnRChanged and its siblings raise Preview so bindings fetch
    /// a fresh one.
    /// </summary>
    public IBrush Preview => new SolidColorBrush(Color.FromRgb(Clamp(R), Clamp(G), Clamp(B)));

    public (byte R, byte G, byte B) ToRgb() => (Clamp(R), Clamp(G), Clamp(B));

    /// <summary>
    /// R, G and B are free ints from editing, so values outside 0 to 255 are clamped: -5 becomes 0
    /// and 300 becomes 255.
    /// </summary>
    private static byte Clamp(int v) => (byte)(v < 0 ? 0 : v > 255 ? 255 : v);

    partial void OnRChanged(int value) => OnPropertyChanged(nameof(Preview));
    partial void OnGChanged(int value) => OnPropertyChanged(nameof(Preview));
    partial void OnBChanged(int value) => OnPropertyChanged(nameof(Preview));
}

/// <summary>
/// ViewModel der Palettenbearbeitung: die Farben von
/// <see cref="RouteColorPalette" />, einzeln bearbeitbar; die Farbe jeder Strecke
/// kommt aus dieser Palette.
/// </summary>
public class ColorPaletteEditViewModel : ViewModelBase
{
    public ObservableCollection<EditablePaletteColor> Colors { get; } = [];

    public ColorPaletteEditViewModel()
    {
        // Numbers start at 1 and follow palette order, because Count grows by one with each Add.
        foreach ((byte r, byte g, byte b) in RouteColorPalette.Colors)
            Colors.Add(new EditablePaletteColor(Colors.Count + 1, r, g, b));
    }

    /// <summary>Übernimmt die bearbeiteten Farben in die Palette und speichert sie.</summary>
    public void Apply(ISettingsService settings)
    {
        // The palette is updated first, so Serialize stores the clamped values that were just set.
        RouteColorPalette.SetColors(Colors.Select(c => c.ToRgb()).ToList());
        settings.Set("ColorPalette", RouteColorPalette.Serialize());
        settings.Save();
    }

    /// <summary>Setzt die Palette auf die Standardfarben zurück.</summary>
    public void ResetToDefaults()
    {
        RouteColorPalette.ResetToDefaults();
        // Clearing and rebuilding renumbers from 1 and drops any unsaved edits.
        Colors.Clear();
        foreach ((byte r, byte g, byte b) in RouteColorPalette.Colors)
            Colors.Add(new EditablePaletteColor(Colors.Count + 1, r, g, b));
    }
}
