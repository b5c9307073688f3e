/*
 * Shows a window of numbered buttons, one per RouteColorPalette entry, and applies the clicked
 * colour in one of two modes chosen by the constructor. With a RouteItemViewModel it writes the
 * hex to the item's ColorHex and invokes the change callback. With a current value and a callback,
 * it outlines the matching swatch and passes the chosen hex to the callback. Every click closes
 * the window, and the edit button rebuilds the swatches after its modal editor closes.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Helpers;

namespace DorsaTia.App.Views;

public partial class ColorPaletteWindow : Window
{
    private readonly RouteItemViewModel? _item;
    private readonly Action? _onChanged;
    private readonly Action<string>? _farbeGewaehlt;
    private string _bisher;

    public ColorPaletteWindow()
    {
        InitializeComponent();
    }

    public ColorPaletteWindow(RouteItemViewModel item, Action? onChanged = null) : this()
    {
        _item = item;
        _onChanged = onChanged;
        BuildSwatches();
    }

    public ColorPaletteWindow(string bisher, Action<string> farbeGewaehlt) : this()
    {
        _farbeGewaehlt = farbeGewaehlt;
        _bisher = bisher;
        BuildSwatches();
    }

    private void BuildSwatches()
    {
        var list = this.FindControl<ItemsControl>("SwatchList");
        // Without a SwatchList control no buttons are built and the window stays empty.
        if (list is null)
        {
            return;
        }

        var buttons = new List<Control>();
        var pal = RouteColorPalette.Colors;
        for (var idx = 0; idx < pal.Length; idx++)
        {
            var (r, g, b) = pal[idx];
            // For (255, 128, 0) this gives "#FFFF8000"; the leading FF is alpha, so _bisher must
            // use the same eight-digit form to match, ignoring case.
            var hex = $"#FF{r:X2}{g:X2}{b:X2}";
            var farbe = hex;
            var nummer = idx + 1;

            var fill = new Button
            {
                Classes = { "swatch" },
                Background = new SolidColorBrush(Color.FromRgb(r, g, b))
            };
            fill.Content = new TextBlock
            {
                Text = nummer.ToString(),
                Foreground = Brushes.White,
                FontWeight = Avalonia.Media.FontWeight.SemiBold,
                FontSize = 12,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            if (!string.IsNullOrEmpty(_bisher)
                && string.Equals(_bisher, farbe, StringComparison.OrdinalIgnoreCase))
            {
                fill.BorderBrush = Brushes.White;
                fill.BorderThickness = new Thickness(2);
            }
            fill.Click += (_, _) =>
            {
                if (_item is { })
                {
                    _item.ColorHex = farbe;
                    _onChanged?.Invoke();
                }
                _farbeGewaehlt?.Invoke(farbe);
                Close();
            };
            buttons.Add(fill);
        }
        // Assigns a fresh list, so a rebuild replaces the earlier buttons rather than adding to
        // them.
        list.ItemsSource = buttons;
    }

    private async void OnEditClick(object? sender, RoutedEventArgs e)
    {
        var edit = new ColorPaletteEditWindow();
        await edit.ShowDialog(this);
        // Re-reads the palette once the editor dialog has closed, so the buttons show its current
        // contents.
        BuildSwatches();
    }
}
