// Placement of vector-tile label features: features are ordered by
// priority, point labels are wrapped and centred, line labels follow
// their paths glyph by glyph, and collision is by axis-aligned boxes
// against what is already placed.

using System.Globalization;

namespace DorsaTia.Core.OfflineMaps.Labels;

/// <summary>
/// Viewport-space placement of point and line labels. The host supplies
/// a <see cref="LabelViewTransform"/> (tile coordinates to viewport
/// pixels) and the engine answers with what fits.
/// </summary>
public static class OfflineLabelLayout
{
  /// <summary>Repeat gap for line labels, px.</summary>
  public const double LineSpacing = 250;

  /// <summary>No line label repeats within this distance of another copy, px.</summary>
  public const double MinRepeatDistance = 120;

  /// <summary>Max per-glyph angle change along a line path, degrees.</summary>
  public const double MaxGlyphAngle = 45;

  public const double Padding = 2;

  /// <summary>
  /// Labels are wrapped to at most this many em of line width.
  /// </summary>
  public const double MaxWidthEms = 10;

  /// <summary>
  /// Lays out the supplied tiles for one viewport. Features come from
  /// several tiles when they straddle the viewport; coordinates are
  /// projected through <paramref name="view"/>.
  /// </summary>
  /// <param name="previouslyPlaced">
  /// Feature keys that rendered in the previous frame (or a previous
  /// zoom); they win priority ties, which keeps labels from popping.
  /// </param>
  public static List<PlacedLabel> Layout(IEnumerable<LabelTile> tiles, double zoom, LabelViewTransform view, double viewportWidth, double viewportHeight, ILabelTextMeasurer measurer, ICollection<string>? previouslyPlaced = null)
  {
    // Rules carry their own zoom range.
    var features = new List<LabelFeature>();
    // The same tile passed twice is laid out once, which keeps its features from colliding with
    // themselves.
    var seenFeatures = new HashSet<LabelTile>();
    foreach (LabelTile tile in tiles)
    {
      if (tile == null || !seenFeatures.Add(tile)) continue;
      foreach (LabelFeature f in tile.Features)
      {
        // MinZoom is inclusive with a small tolerance for rounding, MaxZoom is exclusive.
        if (zoom + 1e-9 < f.Rule.MinZoom || zoom >= f.Rule.MaxZoom) continue;
        features.Add(f);
      }
    }

    ICollection<string>? previous = previouslyPlaced;
    features.Sort((a, b) =>
    {
      int c = a.Rule.Priority.CompareTo(b.Rule.Priority);
      if (c != 0) return c;
      if (previous != null)
      {
        bool pa = previous.Contains(a.Key), pb = previous.Contains(b.Key);
        // Within equal priority, a feature shown last frame sorts ahead of one that was not.
        if (pa != pb) return pb ? 1 : -1;
      }
      // Rank compares reversed, so a higher rank sorts first.
      c = b.Rank.CompareTo(a.Rank);
      if (c != 0) return c;
      return a.Order.CompareTo(b.Order);
    });

    var grid = new CollisionGrid(viewportWidth, viewportHeight);
    var placedByKey = new Dictionary<string, List<(double X, double Y)>>(StringComparer.Ordinal);
    var result = new List<PlacedLabel>();
    var sizeCache = new Dictionary<LabelRule, (double Size, double Halo)>();
    foreach (LabelFeature f in features)
    {
      if (!sizeCache.TryGetValue(f.Rule, out var sizes))
      {
        // The rule's text size is halved before use; halo width too.
        double size = f.Rule.TextSize.Evaluate(zoom) / 2;
        double halo = f.Rule.HaloWidth / 2;
        sizes = (size, halo);
        sizeCache[f.Rule] = sizes;
      }
      // Text under 4px after halving is skipped entirely, including its collision box.
      if (sizes.Size < 4) continue; // unreadable at this zoom

      if (f.Placement == LabelPlacement.Point)
      {
        PlacedLabel? placed = PlacePoint(f, sizes.Size, sizes.Halo, view, viewportWidth, viewportHeight, measurer, grid, placedByKey);
        if (placed != null) result.Add(placed);
      }
      else
      {
        PlaceLine(f, sizes.Size, sizes.Halo, view, viewportWidth, viewportHeight, measurer, grid, placedByKey, result);
      }
    }
    return result;
  }

  private static PlacedLabel? PlacePoint(LabelFeature f, double size, double halo, LabelViewTransform view, double vw, double vh, ILabelTextMeasurer measurer, CollisionGrid grid, Dictionary<string, List<(double X, double Y)>> placedByKey)
  {
    double[] g = f.Geometry[0];
    view.Apply(g[0], g[1], out double cx, out double cy);
    // A 50px margin lets labels anchored just off-screen still show their visible part.
    if (cx < -50 || cy < -50 || cx > vw + 50 || cy > vh + 50) return null;
    // The same key within 60px of an earlier copy is suppressed, for example a town name coming
    // from two adjacent tiles.
    if (IsRepeated(placedByKey, f.Key, cx, cy, 60)) return null;

    // Point labels are centred, so line breaks centre too.
    List<string> lines = Wrap(f.Text, size, f.Rule, measurer);
    List<double> widths = lines.Select(l => measurer.MeasureWidth(l, size, f.Rule)).ToList();

    // Block size adds the halo on both sides plus 4px padding; line height is 1.2 em.
    double blockWidth = widths.Max() + 2 * halo + 4;
    double blockHeight = size * 1.2 * lines.Count + 2 * halo + 4;
    double left = cx - blockWidth / 2d;
    double top = cy - blockHeight / 2d;
    if (left > vw || top > vh || left + blockWidth < 0 || top + blockHeight < 0) return null;
    if (grid.Collides(left, top, left + blockWidth, top + blockHeight)) return null;

    grid.Insert(left, top, left + blockWidth, top + blockHeight);
    Remember(placedByKey, f.Key, cx, cy);
    return new PlacedLabel
    {
      Rule = f.Rule,
      Key = f.Key,
      Placement = LabelPlacement.Point,
      FontSize = size,
      HaloWidth = halo,
      Lines = lines,
      LineWidths = widths,
      X = cx,
      Y = cy,
    };
  }

  /// <summary>
  /// Splits a label into display lines at most
  /// <see cref="MaxWidthEms"/> wide. Only points use this: line labels
  /// follow the path as one unit.
  /// </summary>
  public static List<string> Wrap(string text, double size, LabelRule rule, ILabelTextMeasurer measurer)
  {
    var lines = new List<string>();
    double maxWidth = MaxWidthEms * size;
    // Text with no spaces is never wrapped, even when wider than the limit.
    if (text.IndexOf(' ') < 0 || measurer.MeasureWidth(text, size, rule) <= maxWidth)
    {
      lines.Add(text);
      return lines;
    }

    string[] words = text.Split(' ');
    var line = "";
    foreach (string word in words)
    {
      string candidate = line.Length == 0 ? word : line + " " + word;
      // A single word wider than the limit still gets its own line and is never split.
      if (line.Length > 0 && measurer.MeasureWidth(candidate, size, rule) > maxWidth)
      {
        lines.Add(line);
        line = word;
      }
      else
      {
        line = candidate;
      }
    }
    if (line.Length > 0) lines.Add(line);
    return lines;
  }

  private static void PlaceLine(LabelFeature f, double size, double halo, LabelViewTransform view, double vw, double vh, ILabelTextMeasurer measurer, CollisionGrid grid, Dictionary<string, List<(double X, double Y)>> placedByKey, List<PlacedLabel> result)
  {
    List<string> elements = TextElements(f.Text);
    if (elements.Count == 0) return;

    // Per-element advances, normalised so they walk exactly the width
    // the whole text is measured at.
    var advances = new double[elements.Count];
    double elementSum = 0;
    for (int i = 0; i < elements.Count; i++)
    {
      advances[i] = measurer.MeasureWidth(elements[i], size, f.Rule);
      elementSum += advances[i];
    }
    double textWidth = measurer.MeasureWidth(f.Text, size, f.Rule);
    // Scaling by textWidth / elementSum makes the glyph advances total the measured whole-string
    // width, e.g. elements summing to 110px for a 100px string each shrink by 10/11.
    if (textWidth > 0 && elementSum > 0)
    {
      double factor = textWidth / elementSum;
      for (int i = 0; i < advances.Length; i++) advances[i] *= factor;
      elementSum = textWidth;
    }

    foreach (double[] path in f.Geometry)
    {
      int vertexCount = path.Length / 2;
      if (vertexCount < 2) continue;

      var px = new double[vertexCount];
      var py = new double[vertexCount];
      bool visible = false;
      for (int i = 0; i < vertexCount; i++)
      {
        view.Apply(path[2 * i], path[2 * i + 1], out px[i], out py[i]);
        // A path counts as visible when any vertex lies within 100px of the viewport.
        if (!visible && px[i] >= -100 && py[i] >= -100 && px[i] <= vw + 100 && py[i] <= vh + 100) visible = true;
      }
      if (!visible) continue;

      var cum = new double[vertexCount];
      for (int i = 1; i < vertexCount; i++)
      {
        double dx = px[i] - px[i - 1], dy = py[i] - py[i - 1];
        cum[i] = cum[i - 1] + Math.Sqrt(dx * dx + dy * dy);
      }
      double total = cum[vertexCount - 1];
      const double pathMargin = 4;
      if (total < elementSum + pathMargin) continue;

      // Anchor candidates at LineSpacing intervals; a path too short to
      // repeat gets a single anchor at its middle.
      var anchors = new List<double>();
      double first = 125;
      // Example: total 300 with text 80 is under 250 + 84, so one anchor at 150.
      if (total < LineSpacing + elementSum + pathMargin) first = total / 2;
      for (double s = first; s <= total - elementSum / 2d - pathMargin / 2d; s += LineSpacing)
        anchors.Add(Math.Max(elementSum / 2d + pathMargin / 2d, s));

      foreach (double anchor in anchors)
        TryPlaceAt(f, anchor, elementSum, advances, elements, px, py, cum, size, halo, vw, vh, grid, placedByKey, result);
    }
  }

  private static void TryPlaceAt(LabelFeature f, double anchor, double textWidth, double[] advances, List<string> elements, double[] xs, double[] ys, double[] cum, double size, double halo, double vw, double vh, CollisionGrid grid, Dictionary<string, List<(double X, double Y)>> placedByKey, List<PlacedLabel> result)
  {
    double start = anchor - textWidth / 2d;
    double end = anchor + textWidth / 2d;
    // Text overrunning either end of the path is not placed.
    if (start < 0 || end > cum[cum.Length - 1]) return;

    PointAt(xs, ys, cum, start, out double startX, out double startY, out _);
    PointAt(xs, ys, cum, end, out double endX, out double endY, out _);
    PointAt(xs, ys, cum, anchor, out double cx, out double cy, out _);
    if (cx < 0 || cy < 0 || cx > vw || cy > vh) return;
    if (IsRepeated(placedByKey, f.Key, cx, cy, MinRepeatDistance)) return;

    // A path running right to left is walked backwards with glyphs turned 180 degrees, so the text
    // never reads upside down.
    bool rtl = endX - startX < 0;
    var glyphs = new List<PlacedGlyph>(elements.Count);
    var glyphBoxes = new List<(double Left, double Top, double Right, double Bottom)>(elements.Count);
    double advance = 0;
    double? prevAngle = null;
    // Glyph boxes are at least about 0.6 em plus halo in each half-size, so narrow glyphs still
    // keep room around them.
    double boxHalf = size * 0.6 + halo + 2; // minimum half-extent of a glyph's collision box
    for (int i = 0; i < elements.Count; i++)
    {
      double half = advances[i] / 2d;
      double s = advance + half;
      advance += advances[i];

      double cs = rtl ? end - s : start + s;
      PointAt(xs, ys, cum, cs, out double gx, out double gy, out double angle);
      if (rtl) angle += 180;
      angle = Normalize(angle);

      // Abrupt direction change along the path: reject this anchor.
      if (prevAngle != null && Math.Abs(Normalize(angle - prevAngle.Value)) > MaxGlyphAngle)
        return;
      prevAngle = angle;

      // Whitespace elements get a glyph position but no collision box.
      if (!string.IsNullOrWhiteSpace(elements[i]))
      {
        double reach = Math.Max(half + halo + 2, boxHalf);
        var box = (gx - reach, gy - reach, gx + reach, gy + reach);
        // Any one colliding glyph rejects the whole anchor; nothing is inserted until all glyphs
        // pass.
        if (grid.Collides(box.Item1, box.Item2, box.Item3, box.Item4)) return;
        glyphBoxes.Add(box);
      }
      glyphs.Add(new PlacedGlyph(elements[i], gx, gy, angle, advances[i]));
    }

    foreach (var box in glyphBoxes) grid.Insert(box.Left, box.Top, box.Right, box.Bottom);
    Remember(placedByKey, f.Key, cx, cy);
    result.Add(new PlacedLabel
    {
      Rule = f.Rule,
      Key = f.Key,
      Placement = LabelPlacement.Line,
      FontSize = size,
      HaloWidth = halo,
      Glyphs = glyphs,
      X = cx,
      Y = cy,
    });
  }

  private static double Normalize(double angle)
  {
    // The result is in (-180, 180], so a turn from 170 to -170 degrees counts as 20.
    angle %= 360;
    if (angle > 180) angle -= 360;
    if (angle <= -180) angle += 360;
    return angle;
  }

  private static void PointAt(double[] xs, double[] ys, double[] cum, double s, out double x, out double y, out double angleDeg)
  {
    int n = cum.Length;
    int idx = Array.BinarySearch(cum, s);
    if (idx < 0) idx = ~idx;
    // The index is clamped so idx - 1 and idx always name a real segment.
    if (idx <= 0) idx = 1;
    if (idx >= n) idx = n - 1;

    // Walk past zero-length segments so degenerate geometry cannot
    // divide by their span.
    while (idx < n - 1 && cum[idx] - cum[idx - 1] < 1e-9) idx++;

    double segment = cum[idx] - cum[idx - 1];
    double t = segment < 1e-9 ? 0 : (s - cum[idx - 1]) / segment;
    // Clamping t keeps positions outside the path pinned to its ends.
    t = t < 0 ? 0 : t > 1 ? 1 : t;

    double dx = xs[idx] - xs[idx - 1];
    double dy = ys[idx] - ys[idx - 1];
    x = xs[idx - 1] + dx * t;
    y = ys[idx - 1] + dy * t;
    angleDeg = Math.Atan2(dy, dx) * 180d / Math.PI;
  }

  private static List<string> TextElements(string text)
  {
    var elements = new List<string>();
    var enumerator = StringInfo.GetTextElementEnumerator(text);
    while (enumerator.MoveNext()) elements.Add((string)enumerator.Current);
    return elements;
  }

  private static bool IsRepeated(Dictionary<string, List<(double X, double Y)>> placed, string key, double x, double y, double distance)
  {
    if (!placed.TryGetValue(key, out var list)) return false;
    double d2 = distance * distance;
    foreach (var p in list)
    {
      double dx = p.X - x, dy = p.Y - y;
      if (dx * dx + dy * dy < d2) return true;
    }
    return false;
  }

  private static void Remember(Dictionary<string, List<(double X, double Y)>> placed, string key, double x, double y)
  {
    if (!placed.TryGetValue(key, out var list))
    {
      list = new List<(double X, double Y)>();
      placed[key] = list;
    }
    list.Add((x, y));
  }

  // Grid of axis-aligned boxes for collision queries; coarse cells
  // (64px) keep insertion cheap while label-sized boxes still only
  // touch a handful of cells.
  private sealed class CollisionGrid
  {
    private const double Cell = 64;
    private readonly int cols, rows;
    private readonly List<(double Left, double Top, double Right, double Bottom)>?[] cells;

    public CollisionGrid(double width, double height)
    {
      // Two extra cells give a border for boxes beyond the edges; the clamp folds everything
      // farther out into these edge cells.
      cols = Math.Max(1, (int)Math.Ceiling(width / Cell) + 2);
      rows = Math.Max(1, (int)Math.Ceiling(height / Cell) + 2);
      cells = new List<(double Left, double Top, double Right, double Bottom)>?[cols * rows];
    }

    private void Range(double l, double t, double r, double b, out int c0, out int r0, out int c1, out int r1)
    {
      c0 = Clamp((int)Math.Floor(l / Cell) + 1, cols);
      c1 = Clamp((int)Math.Floor(r / Cell) + 1, cols);
      r0 = Clamp((int)Math.Floor(t / Cell) + 1, rows);
      r1 = Clamp((int)Math.Floor(b / Cell) + 1, rows);
    }

    private static int Clamp(int v, int n) => v < 0 ? 0 : v >= n ? n - 1 : v;

    public bool Collides(double l, double t, double r, double b)
    {
      Range(l, t, r, b, out int c0, out int r0, out int c1, out int r1);
      for (int row = r0; row <= r1; row++)
        for (int col = c0; col <= c1; col++)
        {
          var list = cells[row * cols + col];
          if (list == null) continue;
          foreach (var box in list)
            if (box.Left < r && box.Right > l && box.Top < b && box.Bottom > t) return true;
        }
      return false;
    }

    public void Insert(double l, double t, double r, double b)
    {
      Range(l, t, r, b, out int c0, out int r0, out int c1, out int r1);
      for (int row = r0; row <= r1; row++)
        for (int col = c0; col <= c1; col++)
          (cells[row * cols + col] ??= new List<(double Left, double Top, double Right, double Bottom)>()).Add((l, t, r, b));
    }
  }
}
