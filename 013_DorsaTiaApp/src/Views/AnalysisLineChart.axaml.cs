/*
 * Draws a distance-based line chart as a custom Avalonia control by painting straight onto the
 * drawing context in Render, with no child visuals. Bindable styled properties supply the points,
 * an optional average, the line colour, the fill toggle and the label texts. Render works out a
 * padded value range and maps distance to x and value to y. It then paints in back-to-front order:
 * grid and tick labels, axes, optional gradient fill, data line, average line, and axis titles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views;

public partial class AnalysisLineChart : Control
{
    public static readonly StyledProperty<IReadOnlyList<AnalysisPoint>?> PointsProperty = AvaloniaProperty.Register<AnalysisLineChart, IReadOnlyList<AnalysisPoint>?>(nameof(Points));
    public static readonly StyledProperty<double> AverageValueProperty = AvaloniaProperty.Register<AnalysisLineChart, double>(nameof(AverageValue));
    public static readonly StyledProperty<string> LineColorProperty = AvaloniaProperty.Register<AnalysisLineChart, string>(nameof(LineColor), "#FFFFA500");
    public static readonly StyledProperty<bool> FillAreaProperty = AvaloniaProperty.Register<AnalysisLineChart, bool>(nameof(FillArea), true);
    public static readonly StyledProperty<string> AxisXTextProperty = AvaloniaProperty.Register<AnalysisLineChart, string>(nameof(AxisXText), "");
    public static readonly StyledProperty<string> AxisYTextProperty = AvaloniaProperty.Register<AnalysisLineChart, string>(nameof(AxisYText), "");
    public static readonly StyledProperty<string> AverageTextProperty = AvaloniaProperty.Register<AnalysisLineChart, string>(nameof(AverageText), "");

    public IReadOnlyList<AnalysisPoint>? Points { get => GetValue(PointsProperty); set => SetValue(PointsProperty, value); }
    public double AverageValue { get => GetValue(AverageValueProperty); set => SetValue(AverageValueProperty, value); }
    public string LineColor { get => GetValue(LineColorProperty); set => SetValue(LineColorProperty, value); }
    public bool FillArea { get => GetValue(FillAreaProperty); set => SetValue(FillAreaProperty, value); }
    public string AxisXText { get => GetValue(AxisXTextProperty); set => SetValue(AxisXTextProperty, value); }
    public string AxisYText { get => GetValue(AxisYTextProperty); set => SetValue(AxisYTextProperty, value); }
    public string AverageText { get => GetValue(AverageTextProperty); set => SetValue(AverageTextProperty, value); }

    static AnalysisLineChart()
    {
        // Registering every property here means any change to data, colour or labels redraws the
        // chart, since the control has no other invalidation path.
        AffectsRender<AnalysisLineChart>(PointsProperty, AverageValueProperty, LineColorProperty, FillAreaProperty, AxisXTextProperty, AxisYTextProperty, AverageTextProperty);
    }

    public override void Render(DrawingContext context)
    {
        base.Render(context);

        double width = Bounds.Width;
        double height = Bounds.Height;
        // The fixed 14 is the top and right padding; together with MarginLeft and MarginBottom it
        // leaves room for tick labels, and a plot smaller than 20 in either direction is skipped
        // entirely.
        double chartW = width - MarginLeft - 14;
        double chartH = height - 14 - MarginBottom;
        if (chartW < 20 || chartH < 20) return;

        var points = Points;
        // A line needs at least two points, so null, empty or single-point data draws nothing at
        // all, not even the grid.
        if (points is null || points.Count < 2) return;

        var gridTypeface = new Typeface("Inter");
        var gridPen = new Pen(Brush.Parse("#33808080"), 1);
        var axisPen = new Pen(Brush.Parse("#FF606060"), 1);
        var textBrush = Brush.Parse("#FF9A9A9A");

        // The last point's distance sets the right edge of the x axis; the 0.001 floor keeps the X
        // mapping from dividing by zero when all points sit at distance zero.
        double maxX = Math.Max(points[points.Count - 1].DistanceKm, 0.001);
        double maxY = points.Max(p => p.Value);
        double minY = points.Min(p => p.Value);
        // A positive average is folded into the range so its horizontal line always falls inside
        // the plot.
        if (AverageValue > 0)
        {
            maxY = Math.Max(maxY, AverageValue);
            minY = Math.Min(minY, AverageValue);
        }
        double span = maxY - minY;
        // Flat data gets a fixed half-unit margin, while wider data gets 8% on each side; for
        // example 40..40.6 becomes 39.5..41.1, and 0..100 becomes -8..108 with a span of 116.
        if (span < 1) { maxY += 0.5; minY -= 0.5; span = maxY - minY; }
        else { maxY += span * 0.08; minY -= span * 0.08; span = maxY - minY; }

        double bottom = 14 + chartH;
        // Local mappings from data to pixels: x grows with distance from MarginLeft, and y is
        // flipped so larger values sit higher, with minY on the bottom line.
        double X(double km) => MarginLeft + (km / maxX) * chartW;
        double Y(double v) => bottom - ((v - minY) / span) * chartH;

        // Five horizontal grid lines, including both ends, divide the padded value range into
        // quarters and are labelled with whole numbers.
        for (int i = 0; i <= 4; i++)
        {
            double gv = minY + span * i / 4;
            double y = Y(gv);
            context.DrawLine(gridPen, new Point(MarginLeft, y), new Point(MarginLeft + chartW, y));

            var ytext = new FormattedText(gv.ToString("F0", System.Globalization.CultureInfo.CurrentCulture), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, gridTypeface, 11, textBrush);
            // Subtracting the text width right-aligns each value label against x = 52, and half
            // its height centres it on the grid line.
            context.DrawText(ytext, new Point(52 - ytext.Width, y - ytext.Height / 2));
        }

        for (int i = 0; i <= 5; i++)
        {
            double xv = maxX * i / 5;
            double x = X(xv);
            context.DrawLine(gridPen, new Point(x, 14), new Point(x, bottom));

            // Six vertical lines split the distance into fifths; ranges under 10 km show one
            // decimal so ticks such as 1.6 and 3.2 stay distinct.
            var xtext = new FormattedText(xv.ToString(maxX < 10 ? "F1" : "F0", System.Globalization.CultureInfo.CurrentCulture), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, gridTypeface, 11, textBrush);
            context.DrawText(xtext, new Point(x - xtext.Width / 2, bottom + 5));
        }

        context.DrawLine(axisPen, new Point(MarginLeft, 14), new Point(MarginLeft, bottom));
        context.DrawLine(axisPen, new Point(MarginLeft, bottom), new Point(MarginLeft + chartW, bottom));

        var color = Color.Parse(LineColor);
        if (FillArea)
        {
            var area = new StreamGeometry();
            using (var ctx = area.Open())
            {
                // The fill polygon starts on the baseline under the first point, runs through
                // every point, and drops back to the baseline under the last point before closing.
                ctx.BeginFigure(new Point(X(points[0].DistanceKm), bottom), true);
                foreach (var p in points) ctx.LineTo(new Point(X(p.DistanceKm), Y(p.Value)));
                ctx.LineTo(new Point(X(points[points.Count - 1].DistanceKm), bottom));
                ctx.EndFigure(true);
            }
            // The gradient runs top to bottom relative to the area's bounds, fading the line
            // colour from alpha 96 to 16.
            var fillBrush = new LinearGradientBrush { StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative), EndPoint = new RelativePoint(0, 1, RelativeUnit.Relative) };
            fillBrush.GradientStops.Add(new GradientStop(Color.FromArgb(96, color.R, color.G, color.B), 0));
            fillBrush.GradientStops.Add(new GradientStop(Color.FromArgb(16, color.R, color.G, color.B), 1));
            context.DrawGeometry(fillBrush, null, area);
        }

        var line = new StreamGeometry();
        using (var ctx = line.Open())
        {
            ctx.BeginFigure(new Point(X(points[0].DistanceKm), Y(points[0].Value)), false);
            for (int i = 1; i < points.Count; i++) ctx.LineTo(new Point(X(points[i].DistanceKm), Y(points[i].Value)));
            ctx.EndFigure(false);
        }
        // The line is drawn after the fill so it stays on top, and it is thicker when a fill sits
        // beneath it.
        context.DrawGeometry(null, new Pen(new SolidColorBrush(color), FillArea ? 2 : 1.4), line);

        if (AverageValue > 0)
        {
            double ay = Y(AverageValue);
            context.DrawLine(new Pen(Brush.Parse("#FFFFA500"), 2.5), new Point(MarginLeft, ay), new Point(MarginLeft + chartW, ay));
            // The average label is either the bare rounded value or AverageText followed by that
            // value, and it is placed just above the average line, right-aligned inside the plot.
            var atext = new FormattedText((string.IsNullOrEmpty(AverageText) ? AverageValue.ToString("F0", System.Globalization.CultureInfo.CurrentCulture) : AverageText + " " + AverageValue.ToString("F0", System.Globalization.CultureInfo.CurrentCulture)), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, gridTypeface, 11, Brush.Parse("#FFFFA500"));
            context.DrawText(atext, new Point(MarginLeft + chartW - atext.Width - 4, ay - atext.Height - 2));
        }

        if (!string.IsNullOrEmpty(AxisXText))
        {
            var xl = new FormattedText(AxisXText, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, gridTypeface, 11, textBrush);
            context.DrawText(xl, new Point(MarginLeft + chartW / 2 - xl.Width / 2, height - xl.Height - 2));
        }

        if (!string.IsNullOrEmpty(AxisYText))
        {
            var yl = new FormattedText(AxisYText, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, gridTypeface, 11, textBrush);
            // The y-axis title is drawn unrotated in the top-left corner.
            context.DrawText(yl, new Point(2, 0));
        }
    }
}
