/*
 * Hosts a dialog bound to a route POI search view model, plus a string-truncating binding
 * converter. OK runs the search and applies its results before closing with true, Cancel closes
 * with false, and settings are saved whenever the window closes.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using System;
using System.Globalization;
using DorsaTia.App.ViewModels.Pois;
using DorsaTia.Data;

namespace DorsaTia.App.Views.Pois;

public partial class FindPoisAlongRouteWindow : Window
{
    private readonly FindPoisAlongRouteViewModel _vm;

    public FindPoisAlongRouteWindow(FindPoisAlongRouteViewModel vm)
    {
        _vm = vm;
        // Setting DataContext before InitializeComponent lets bindings find the view model as soon
        // as the XAML loads.
        DataContext = vm;
        InitializeComponent();
    }

    private void OnOkClick(object sender, RoutedEventArgs e)
    {
        _vm.RunAndApply();
        // The true result tells a ShowDialog caller that OK was chosen.
        Close(true);
    }

    private void OnCancelClick(object sender, RoutedEventArgs e)
    {
        Close(false);
    }

    protected override void OnClosing(WindowClosingEventArgs e)
    {
        // Save settings when window closes
        _vm.SaveSettings();
        base.OnClosing(e);
    }
}

/// <summary>
/// Converter that limits a string to a maximum number of characters.
/// </summary>
public sealed class MaxFirstCharsConverter : IValueConverter
{
    public static readonly MaxFirstCharsConverter Instance = new();

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Non-string or empty input yields an empty string.
        if (value is not string s || string.IsNullOrEmpty(s)) return string.Empty;
        // Non-integer parameters give 0, which disables truncation; "Hello" with parameter "3"
        // becomes "Hel".
        int max = parameter switch
        {
            int i => i,
            string str when int.TryParse(str, NumberStyles.Integer, CultureInfo.InvariantCulture, out int p) => p,
            _ => 0
        };
        if (max <= 0 || s.Length <= max) return s;
        return s.Substring(0, max);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
