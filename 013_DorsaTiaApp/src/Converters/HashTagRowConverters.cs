using System;
using Avalonia.Data.Converters;

namespace DorsaTia.App.Converters;

/// <summary> Breite des Hashtag-Bereichs und Mindestbreite der Zeile, abhaengig von der Zeilenbreite. </summary>
public static class HashTagRowConverters
{
    public const Double MinRowWidth = 400.0;
    public const Double HashTagShare = 0.29;

    /// <summary>
    /// NaN width counts as too narrow; exactly 400 is not enough.
    /// </summary>
    public static readonly IValueConverter RowWideEnough =
        new FuncValueConverter<Double, Boolean>(w => !Double.IsNaN(w) && w > MinRowWidth);

    public static readonly IValueConverter HashTagAreaWidth =
        new FuncValueConverter<Double, Double>(w => Double.IsNaN(w) || w <= 0 ? 0.0 : Math.Max(0, (w * HashTagShare)));
}
