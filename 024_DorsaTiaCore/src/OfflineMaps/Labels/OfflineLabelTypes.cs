// Placed-label records produced by the offline label layout.

namespace DorsaTia.Core.OfflineMaps.Labels;

/// <summary>
/// A label that survived layout: enough for a backend to draw it, with
/// glyphs rotated to the along-path direction at placement time.
/// </summary>
public sealed class PlacedLabel
{
  public LabelRule Rule { get; set; }
  public string Key { get; set; } = "";
  public LabelPlacement Placement { get; set; }
  public double FontSize { get; set; }
  public double HaloWidth { get; set; }

  /// <summary>Point labels: one entry per display line.</summary>
  public List<string> Lines { get; set; } = new();
  /// <summary>
  /// Holds one measured width per entry of Lines, in the same order.
  /// </summary>
  public List<double> LineWidths { get; set; } = new();

  /// <summary>Line labels: per-character positions.</summary>
  public List<PlacedGlyph> Glyphs { get; set; } = new();

  /// <summary>Viewport pixels (centre for points, on-path centre for lines).</summary>
  public double X { get; set; }
  public double Y { get; set; }
}

/// <summary>
/// One text element of a line label, centred at X, Y and rotated by AngleDegrees, which lies in
/// (-180, 180].
/// </summary>
public readonly struct PlacedGlyph
{
  public PlacedGlyph(string text, double x, double y, double angleDegrees, double advance)
  {
    Text = text;
    X = x;
    Y = y;
    AngleDegrees = angleDegrees;
    // Advance is the element's share of the measured width after normalisation to the whole
    // string.
    Advance = advance;
  }

  public string Text { get; }
  public double X { get; }
  public double Y { get; }
  public double AngleDegrees { get; }
  public double Advance { get; }
}
