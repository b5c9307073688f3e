/*
 * Hosts the round-trip parameters dialog and gives its view model the window-side actions it calls
 * through delegates: closing with a result, picking a location through a nested search dialog, and
 * opening a street-level map view. Pressing the left button anywhere that is not an interactive
 * control drags the window.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.VisualTree;
using Microsoft.Extensions.DependencyInjection;
using DorsaTia.App.Localization;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Models;
using DorsaTia.Core.Services;
namespace DorsaTia.App.Views;
public partial class RoundTripParametersWindow : Window
{
    private readonly RoundTripParametersViewModel _vm;
    public RoundTripParametersWindow()
    {
        InitializeComponent();
    }
    /// <summary>
    /// Chains to this() so the XAML loads before DataContext and the delegates are set.
    /// </summary>
    public RoundTripParametersWindow(RoundTripParametersViewModel vm) : this()
    {
        _vm = vm;
        DataContext = vm;
        // The result passed here becomes the value returned to whoever awaited ShowDialog on this
        // window.
        vm.CloseRequested = result => Close(result);
        vm.PickLocation = PickLocationAsync;
        vm.ShowStreetView = ShowStreetView;
    }

    private void OnWindowDragPressed(object? sender, PointerPressedEventArgs e)
    {
        if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            return;
        // Presses inside buttons, text boxes and similar controls are left to those controls
        // instead of starting a drag.
        if (e.Source is Avalonia.Visual source && IsFromInteractiveControl(source))
            return;
        BeginMoveDrag(e);
    }

    private static bool IsFromInteractiveControl(Avalonia.Visual source)
    {
        // Walks up the visual tree until it reaches this window or the root. For example, a
        // TextBlock inside a Button returns true once the loop reaches the Button.
        for (Avalonia.Visual? current = source; current is not null && current is not RoundTripParametersWindow; current = current.GetVisualParent())
        {
            if (current is Button or ComboBox or ComboBoxItem
                or TextBox or ListBox or ListBoxItem
                or Avalonia.Controls.Primitives.RangeBase
                or MenuItem or Menu)
                return true;
        }
        return false;
    }

    private async Task<(string Name, GeoLocation Location)?> PickLocationAsync(string query, GeoLocation? current)
    {
        try
        {
            var geocoder = App.Services.GetRequiredService<IGeocodingService>();
            var settings = App.Services.GetRequiredService<ISettingsService>();
            // The search is biased toward the current location, or toward the stored home
            // coordinates if there is none. Home is still read separately for the search window.
            double bias_lat = current?.Latitude ?? settings.Get("HomeLatitude", 48.14);
            double bias_lon = current?.Longitude ?? settings.Get("HomeLongitude", 11.58);
            double home_lat = settings.Get("HomeLatitude", 48.14);
            double home_lon = settings.Get("HomeLongitude", 11.58);

            var vm = new LocationSearchViewModel(geocoder, bias_lat, bias_lon, settings)
            {
                WaypointLabel = Loc.Instance["Text_Roundtrip"],
                SearchParameters = query
            };
            var window = new LocationSearchWindow(vm, bias_lat, bias_lon, home_lat, home_lon);
            // A cancelled dialog yields null, and so does any exception.
            if (!await window.ShowDialog<bool>(this))
                return null;
            return (vm.ResultName, vm.ResultLocation);
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"RoundTripParametersWindow.PickLocation failed: {ex}", "Error");
            return null;
        }
    }

    private void ShowStreetView(string name, GeoLocation location)
    {
        try
        {
            var culture = CultureInfo.InvariantCulture;
            // Invariant culture keeps a dot as the separator, so 48.1 becomes "48.100000".
            string coords = location.Latitude.ToString("0.000000", culture) + "," + location.Longitude.ToString("0.000000", culture);
            // Shell execution opens the address in the default browser. Failures are only traced.
            Process.Start(new ProcessStartInfo($"https://maps.google.com?cbll={coords}&cbp=11,0,0,0,0&layer=c") { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"RoundTripParametersWindow.ShowStreetView failed: {ex}", "Error");
        }
    }
}
