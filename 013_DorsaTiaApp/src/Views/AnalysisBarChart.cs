/*
 * Draws a bar chart on a plain control, one bar per bucket, with each bar's height set by the
 * bucket's distance in km. Render fits the plot into the control's bounds minus fixed margins and
 * scales every bar against the tallest one. It then draws five grid lines with value labels, the
 * two axes, the bars with their lower-bound labels, and the optional axis titles. Setting any of
 * the four styled properties triggers a redraw through the static constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views;

/// <summary>
/// Balkendiagramm der Analyse: je Wertebereich (Tempo oder Höhe) ein Balken mit der darin
/// gefahrenen Distanz.
/// </summary>
public class AnalysisBarChart : Control
{
    public static readonly StyledProperty<IReadOnlyList<AnalysisBucket>?> BucketsProperty = AvaloniaProperty.Register<AnalysisBarChart, IReadOnlyList<AnalysisBucket>?>(nameof(Buckets));
    /// <summary>
    /// The colour is kept as text and parsed with Color.Parse on every render, so it must be a
    /// string Avalonia can parse.
    /// </summary>
    public static readonly StyledProperty<string> BarColorProperty = AvaloniaProperty.Register<AnalysisBarChart, string>(nameof(BarColor), "#FFFFA500");
    public static readonly StyledProperty<string> AxisXTextProperty = AvaloniaProperty.Register<AnalysisBarChart, string>(nameof(AxisXText), "");
    public static readonly StyledProperty<string> AxisYTextProperty = AvaloniaProperty.Register<AnalysisBarChart, string>(nameof(AxisYText), "");

    public IReadOnlyList<AnalysisBucket>? Buckets { get => GetValue(BucketsProperty); set => SetValue(BucketsProperty, value); }
    public string BarColor { get => GetValue(BarColorProperty); set => SetValue(BarColorProperty, value); }
    public string AxisXText { get => GetValue(AxisXTextProperty); set => SetValue(AxisXTextProperty, value); }
    public string AxisYText { get => GetValue(AxisYTextProperty); set => SetValue(AxisYTextProperty, value); }

    // Same insets as AnalysisLineChart: room for the tick labels and axis titles.
    private const double MarginLeft = 58;
    private const double MarginBottom = 40;

    static AnalysisBarChart()
    {
        // Without this registration, changing Buckets or the texts would not repaint the chart
        // until some other layout change.
        AffectsRender<AnalysisBarChart>(BucketsProperty, BarColorProperty, AxisXTextProperty, AxisYTextProperty);
    }

    public override void Render(DrawingContext context)
    {
        base.Render(context);

        double width = Bounds.Width;
        double height = Bounds.Height;
        // The 14 px pads the right edge, and the same value pads the top. Example: width 400 gives
        // chartW = 400 − 58 − 14 = 328.
        double chartW = width - MarginLeft - 14;
        double chartH = height - 14 - MarginBottom;
        // A chart smaller than 20 px in either direction draws nothing at all, not even the axes.
        if (chartW < 20 || chartH < 20) return;

        var buckets = Buckets;
        if (buckets is null || buckets.Count == 0) return;

        var typeface = new Typeface("Inter");
        var gridPen = new Pen(Brush.Parse("#33808080"), 1);
        var axisPen = new Pen(Brush.Parse("#FF606060"), 1);
        var textBrush = Brush.Parse("#FF9A9A9A");
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        double bottom = 14 + chartH;

        // The tallest bar sets the y range; the floor keeps an all-zero list from dividing by zero.
        double maxY = Math.Max(0.001, buckets.Max(b => b.DistanceKm));
        // Maps a distance to a pixel row: 0 lands on the x axis, and maxY lands on the top padding
        // line at y = 14.
        double Y(double v) => bottom - v / maxY * chartH;

        // Draws five grid lines at 0, ¼, ½, ¾ and all of maxY. Their labels get one decimal when
        // maxY is below 10.
        for (int i = 0; i <= 4; i++)
        {
            double gv = maxY * i / 4;
            double y = Y(gv);
            context.DrawLine(gridPen, new Point(MarginLeft, y), new Point(MarginLeft + chartW, y));
            var ytext = new FormattedText(gv.ToString(maxY < 10 ? "F1" : "F0", culture), culture, FlowDirection.LeftToRight, typeface, 11, textBrush);
            // Labels are right-aligned at x = 52, which is 6 px left of the y axis.
            context.DrawText(ytext, new Point(52 - ytext.Width, y - ytext.Height / 2));
        }

        context.DrawLine(axisPen, new Point(MarginLeft, 14), new Point(MarginLeft, bottom));
        context.DrawLine(axisPen, new Point(MarginLeft, bottom), new Point(MarginLeft + chartW, bottom));

        var brush = new SolidColorBrush(Color.Parse(BarColor));
        // Each bucket gets an equal slot, and its bar fills 80 % of it. Example: chartW 328 with 4
        // buckets gives slot 82 and barW 65.6, leaving 8.2 px on each side.
        double slot = chartW / buckets.Count;
        double barW = Math.Max(1, slot * 0.8);
        for (int i = 0; i < buckets.Count; i++)
        {
            var b = buckets[i];
            double x = MarginLeft + i * slot + (slot - barW) / 2;
            double top = Y(b.DistanceKm);
            context.DrawRectangle(brush, null, new Rect(x, top, barW, bottom - top));

            // Each bar is labelled with the lower bound of its range.
            var xtext = new FormattedText(b.From.ToString("F0", culture), culture, FlowDirection.LeftToRight, typeface, 11, textBrush);
            context.DrawText(xtext, new Point(x + barW / 2 - xtext.Width / 2, bottom + 5));
        }

        if (!string.IsNullOrEmpty(AxisXText))
        {
            var xl = new FormattedText(AxisXText, culture, FlowDirection.LeftToRight, typeface, 11, textBrush);
            // The x title is centred under the plot at the bottom edge, and the y title goes in
            // the top-left corner.
            context.DrawText(xl, new Point(MarginLeft + chartW / 2 - xl.Width / 2, height - xl.Height - 2));
        }

        if (!string.IsNullOrEmpty(AxisYText))
        {
            var yl = new FormattedText(AxisYText, culture, FlowDirection.LeftToRight, typeface, 11, textBrush);
            context.DrawText(yl, new Point(2, 0));
        }
    }
}
