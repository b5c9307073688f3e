namespace DorsaTia.Core.OfflineMaps.Labels;

/// <summary>
/// Affine transform from normalised tile coordinates to viewport pixels.
/// </summary>
public readonly struct LabelViewTransform
{
  public LabelViewTransform(double m11, double m12, double m21, double m22, double offsetX, double offsetY)
  {
    M11 = m11;
    M12 = m12;
    M21 = m21;
    M22 = m22;
    OffsetX = offsetX;
    OffsetY = offsetY;
  }

  public double M11 { get; }
  public double M12 { get; }
  public double M21 { get; }
  public double M22 { get; }
  public double OffsetX { get; }
  public double OffsetY { get; }

  /// <summary>
  /// Row-vector form: M21 and M22 are the contributions of the tile y coordinate.
  /// </summary>
  public void Apply(double x, double y, out double sx, out double sy)
  {
    sx = M11 * x + M21 * y + OffsetX;
    sy = M12 * x + M22 * y + OffsetY;
  }

  /// <summary>
  /// Maps a viewport point back to tile coordinates; false when the
  /// transform is singular.
  /// </summary>
  public bool TryInvert(double sx, double sy, out double x, out double y)
  {
    double det = M11 * M22 - M12 * M21;
    // A near-zero determinant would give huge or infinite coordinates, so it is treated as not
    // invertible.
    if (Math.Abs(det) < 1e-30)
    {
      x = y = 0;
      return false;
    }
    double dx = sx - OffsetX;
    double dy = sy - OffsetY;
    x = (M22 * dx - M21 * dy) / det;
    y = (-M12 * dx + M11 * dy) / det;
    return true;
  }

  /// <summary>
  /// Builds the transform from three projected points: (x0, y0) lands on
  /// (ox, oy), the point <paramref name="unit"/> further along x on
  /// (exX, exY) and the point <paramref name="unit"/> further along y on
  /// (eyX, eyY).
  /// </summary>
  public static LabelViewTransform FromPoints(double x0, double y0, double unit, double ox, double oy, double exX, double exY, double eyX, double eyY)
  {
    // Each column is the projected step over one unit; unit must be non-zero.
    double m11 = (exX - ox) / unit;
    double m12 = (exY - oy) / unit;
    double m21 = (eyX - ox) / unit;
    double m22 = (eyY - oy) / unit;
    // Offsets are chosen so that (x0, y0) maps exactly onto (ox, oy).
    return new LabelViewTransform(m11, m12, m21, m22, ox - m11 * x0 - m21 * y0, oy - m12 * x0 - m22 * y0);
  }

  /// <summary>Linear scale factor (square root of the determinant).</summary>
  public double Scale => Math.Sqrt(Math.Abs(M11 * M22 - M12 * M21));
}
