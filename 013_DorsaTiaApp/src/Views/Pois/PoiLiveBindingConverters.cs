using System;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Media;
using DorsaTia.App.Services;

namespace DorsaTia.App.Views.Pois;

/// <summary>
/// Liefert bei aktivem True orange, bei False oder null weiss
/// </summary>
public sealed class BoolToOrangeWhiteBrushConverter : IValueConverter
{
  /// <summary>
  /// Globale Uebergabeinstanz
  /// </summary>
  public static readonly BoolToOrangeWhiteBrushConverter Instance = new();
  private static readonly IBrush Orange = new SolidColorBrush(Color.Parse("#FFFFA500"));
  private static readonly IBrush White = Brushes.White;

  public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
  {
    // Anything that is not a true bool, including null or a non-bool value, falls back to white.
    if (value is not bool b || !b)
    {
      return White;
    }

    return Orange;
  }

  public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
  {
    // One-way only; writing back is deliberately ignored instead of failing the binding.
    return BindingOperations.DoNothing;
  }
}

/// <summary>
/// Glyph absteigend wenn aktiv, sonst Glyph aufsteigend
/// </summary>
public sealed class BoolToSortGlyphConverter : IValueConverter
{
  /// <summary>
  /// Globale Uebergabeinstanz
  /// </summary>
  public static readonly BoolToSortGlyphConverter Instance = new();

  public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
  {
    if (value is not bool b || !b)
    {
      // Icon glyph shown for false or null; the true case below returns the other glyph.
      return "\uE96E";
    }

    return "\uE96D";
  }

  public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
  {
    return BindingOperations.DoNothing;
  }
}

/// <summary>
/// Breite berechnen
/// </summary>
public sealed class PoiLiveRowWidthConverter : IValueConverter
{
  /// <summary>
  /// Globale Uebergabeinstanz
  /// </summary>
  public static readonly PoiLiveRowWidthConverter Instance = new();

  /// <summary>
  /// Testbare logische Sichtbarkeitspruefung fuer die globale Poi-Listenbreite
  /// </summary>
  public static bool IstSichtbar(double breite, double schwelle, double zoom)
  {
    // A zero, negative or NaN scale is treated as 100% so the threshold never collapses to zero or
    // NaN.
    if (zoom <= 0 || double.IsNaN(zoom))
    {
      zoom = 1;
    }

    var angepassteSchwelle = schwelle * zoom;
    // Written as a negated less-than so a NaN width counts as visible, because NaN < x is false.
    // Example: width 300, threshold 250, zoom 1.2 gives 300, so visible.
    return !(breite < angepassteSchwelle);
  }

  public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
  {
    // A non-double value becomes NaN, which IstSichtbar reports as visible.
    var breite = value is double d ? d : double.NaN;

    if (parameter is null)
    {
      // Without a threshold parameter the element is hidden.
      return false;
    }

    // schwelle wird immer in 1.0 (100%) Ausgangslage definiert
    var schwelle = double.Parse(parameter.ToString() ?? "0", CultureInfo.InvariantCulture);

    return IstSichtbar(breite, schwelle, UiScaleProvider.Instance.Scale);
  }

  public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
  {
    // Only one-way bindings are supported; a two-way binding throws here.
    throw new NotSupportedException();
  }
}
