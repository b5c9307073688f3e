namespace DorsaTia.Core.OfflineMaps.Labels;

/// <summary>
/// Misst die Breite einer Beschriftung in Bildpunkten.
/// </summary>
public interface ILabelTextMeasurer
{
    /// <summary>
    /// Widths in pixels for the given font size, used to fit a label to its geometry.
    /// </summary>
    double MeasureWidth(string text, double fontSize, LabelRule rule);
}
