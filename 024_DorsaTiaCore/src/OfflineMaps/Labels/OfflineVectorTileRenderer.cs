// Compiled label features and tiles consumed by the offline label layout.

namespace DorsaTia.Core.OfflineMaps.Labels;

/// <summary>
/// One compiled symbol feature: a point anchor or a path, both in
/// normalized Mercator coordinates.
/// </summary>
public sealed class LabelFeature
{
  public LabelFeature(LabelRule rule, string text, LabelPlacement placement, List<double[]> geometry, double rank, int order)
  {
    Rule = rule;
    Text = text;
    Placement = placement;
    Geometry = geometry;
    Rank = rank;
    Order = order;
    // Features of one rule with the same text share a key, so repeats across tiles and separate
    // features are suppressed together.
    Key = rule.Id + "|" + text;
  }

  public LabelRule Rule { get; }
  public string Text { get; }
  public LabelPlacement Placement { get; }

  /// <summary>
  /// Point rules: one coordinate pair. Line rules: flattened vertices
  /// per path (x0,y0,x1,y1,...).
  /// </summary>
  public List<double[]> Geometry { get; }

  /// <summary>Tie-break after priority; higher ranks are placed first.</summary>
  public double Rank { get; }

  /// <summary>Source order; the final tie-break.</summary>
  public int Order { get; }

  /// <summary>
  /// Stable identity for repeat suppression and previously-placed
  /// stability: rule + text, so the same street name is one key whether
  /// it spans two tiles or many features.
  /// </summary>
  public string Key { get; }
}

/// <summary>
/// Every symbol feature of one decoded tile.
/// </summary>
public sealed class LabelTile
{
  public LabelTile(int z, int x, int y, List<LabelFeature> features)
  {
    Z = z;
    X = x;
    Y = y;
    Features = features;
  }

  public int Z { get; }
  public int X { get; }
  public int Y { get; }
  public List<LabelFeature> Features { get; }

  /// <summary>
  /// Shows the tile as z/x/y followed by its feature count.
  /// </summary>
  public override string ToString() => $"{Z}/{X}/{Y} ({Features.Count})";
}
