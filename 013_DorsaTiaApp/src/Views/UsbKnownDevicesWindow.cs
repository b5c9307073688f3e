/*
 * Lists the known USB devices from a store taken from the app's service provider and lets the user
 * remove one or all of them, reloading the list after each change. Without a store, the list is
 * empty and both delete handlers return early.
 */
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;

using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using Microsoft.Extensions.DependencyInjection;

namespace DorsaTia.App.Views;

public partial class UsbKnownDevicesWindow : Window
{
    private readonly Core.Services.KnownDevicesStore? _store;

    public UsbKnownDevicesWindow()
    {
        InitializeComponent();
        Title = Loc.Instance["Dev_KnownDevices"];
        _store = App.Services?.GetService<Core.Services.KnownDevicesStore>();
        Reload();
    }

    private void Reload()
    {
        // Binds a fresh copy, so each reload replaces the items source.
        DevicesList.ItemsSource = _store?.Devices.ToList() ?? [];
        DeleteAllButton.IsEnabled = _store?.Devices.Count > 0;
    }

    private void OnDeleteClick(object? sender, RoutedEventArgs e)
    {
        if (_store is null) return;
        // The clicked control's DataContext must be the row's device; otherwise nothing is
        // removed.
        if ((sender as Control)?.DataContext is not Core.Services.KnownDevice d) return;
        _store.Remove(d.Name);
        Reload();
    }

    private async void OnDeleteAllClick(object? sender, RoutedEventArgs e)
    {
        if (_store is null || _store.Devices.Count == 0) return;
        if (!await MessageBox.ConfirmAsync(this, Loc.Instance["Dev_DeleteAllKnownTip"] + "?", Loc.Instance["Common_Caution"], MessageBoxIcon.Warning)) return;

        // Loops over a copy so removals don't alter the collection being enumerated.
        foreach (Core.Services.KnownDevice d in _store.Devices.ToList())
            _store.Remove(d.Name);
        Reload();
    }

    private void OnCloseClick(object? sender, RoutedEventArgs e) => Close();
}
