/*
 * Defines the main window's code-built templates. Two grip templates each draw a pair of orange
 * lines on a canvas centred in a border, and that border's background follows the templated
 * control's Background. A separator template draws a thin grey line across a dark grid. A
 * sort-header data template shows right-aligned text localized through LocKeyConverter with the
 * "Sort_" prefix. The templates are static fields, but each call of their lambdas builds a new
 * control tree, while the stroke brush is one shared instance.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Platform;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Platform.Storage;
using Avalonia.VisualTree;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Routing;
using DorsaTia.App.ViewModels;
using DorsaTia.App.ViewModels.Pois;
using DorsaTia.Core.Gpx;

namespace DorsaTia.App.Views;

public partial class MainWindow : Window
{
    /// <summary>
    /// One shared orange stroke for every grip line; it is immutable, so all grip instances can
    /// reuse it.
    /// </summary>
    private static readonly IBrush GripStroke = new ImmutableSolidColorBrush(0xFFFFA500);

    // Vertical grip: two orange vertical lines.
    private static readonly FuncControlTemplate VerticalGripTemplate = new((_, _) =>
        CreateGrip(5, 100, new Point(1, 0), new Point(1, 100), new Point(4, 0), new Point(4, 100)));

    // Horizontal grip: two orange horizontal lines.
    private static readonly FuncControlTemplate HorizontalGripTemplate = new((_, _) =>
        CreateGrip(50, 6, new Point(0, 1), new Point(50, 1), new Point(0, 5), new Point(50, 5)));

    /// <summary>
    /// Separator: a 1-pixel grey rectangle, inset by 1 on the left and right and centred
    /// vertically, on a dark background grid.
    /// </summary>
    private static readonly FuncControlTemplate SeparatorTemplate = new((_, _) =>
    {
        var grid = new Grid { Background = new ImmutableSolidColorBrush(0xFF202020) };
        grid.Children.Add(new Rectangle
        {
            Height = 1,
            Fill = new ImmutableSolidColorBrush(0xFF808080),
            Margin = new Thickness(1, 0, 1, 0),
            VerticalAlignment = VerticalAlignment.Center
        });
        return grid;
    });

    private static readonly FuncDataTemplate<object> SortHeaderTemplate = new((_, _) =>
    {
        var text = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            TextAlignment = TextAlignment.Right
        };
        // A binding with no path binds to the DataContext itself, which is the header data. The
        // converter turns it into the key "Sort_" plus its text.
        text.Bind(TextBlock.TextProperty, new Binding
        {
            Converter = LocKeyConverter.Instance,
            ConverterParameter = "Sort_"
        });
        return text;
    });

    /// <summary>
    /// The points are canvas coordinates. For example, the vertical grip draws lines at x=1 and x=4
    /// inside a canvas 5 wide and 100 tall.
    /// </summary>
    private static Control CreateGrip(double width, double height,
        Point firstStart, Point firstEnd, Point secondStart, Point secondEnd)
    {
        var border = new Border();
        // TemplateBinding ties the border's background to the templated control's Background, so
        // the grip takes on the host control's colour.
        border.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));

        var canvas = new Canvas
        {
            Width = width,
            Height = height,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        canvas.Children.Add(new Line { StartPoint = firstStart, EndPoint = firstEnd, Stroke = GripStroke, StrokeThickness = 1.4 });
        canvas.Children.Add(new Line { StartPoint = secondStart, EndPoint = secondEnd, Stroke = GripStroke, StrokeThickness = 1.4 });

        border.Child = canvas;
        return border;
    }
}
