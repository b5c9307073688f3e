/*
 * Lets the user pick the active vehicle from the garage and, in manage mode, add, edit, delete and
 * reorder vehicles. The GarageService given to the second constructor holds the vehicle list and
 * the current selection. Each change goes through it and is followed by Refresh, which rebuilds
 * the view model's rows and reselects a vehicle by GUID. Refresh raises _suppressSelection while
 * it reloads, so the selection change made by the reload neither switches the vehicle nor closes
 * the window. With the parameterless constructor _garage stays null and the vehicle handlers do
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Microsoft.Extensions.DependencyInjection;
using DorsaTia.App.Localization;
using DorsaTia.App.Helpers;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Garage;
using DorsaTia.App.ViewModels.Garage;
using DorsaTia.App.Views.Garage;
using DorsaTia.Core.Models;
using DorsaTia.Core.Routing;

namespace DorsaTia.App.Views;

/// <summary>
/// Vehicle profile selector dialog. A row click switches the active vehicle
/// immediately; outside manage mode the dialog then closes. Manage mode
/// offers adding, editing, deleting and reordering vehicles.
/// </summary>
public partial class VehicleSelectorPopup : Window
{
    /// <summary>
    /// Null only when the parameterless constructor is used; each vehicle operation checks it
    /// first.
    /// </summary>
    private readonly GarageService? _garage;
    private readonly VehicleSelectorViewModel _vm = new();
    /// <summary>
    /// True only inside Refresh, where the reload sets the selected row itself and must not be
    /// taken for a user click.
    /// </summary>
    private bool _suppressSelection;

    /// <summary>
    /// Raised when the garage should be opened. The popup closes itself right
    /// afterwards; the owner opens the garage window on its behalf.
    /// </summary>
    public event EventHandler? OpenGarageRequested;

    public VehicleSelectorPopup()
    {
        InitializeComponent();
        DataContext = _vm;
    }

    public VehicleSelectorPopup(GarageService garage) : this()
    {
        _garage = garage;
        // The garage is loaded before the first Refresh, so the rows show the stored vehicles and
        // the currently selected one is highlighted.
        _garage.EnsureLoaded();
        Refresh(_garage.SelectedVehicle?.GUID);
    }

    /// <summary>
    /// Profiles offered by the edit dialog. When the service provider or store is missing, or
    /// reading them throws, an empty list is used so the dialog still opens.
    /// </summary>
    private static IReadOnlyList<RoutingProfile> Profiles
    {
        get
        {
            try
            {
                return App.Services?.GetService<RoutingProfileStore>()?.Profiles
                    ?? Array.Empty<RoutingProfile>();
            }
            catch { return Array.Empty<RoutingProfile>(); }
        }
    }

    private void Refresh(string? selectGuid)
    {
        if (_garage is null) return;
        _suppressSelection = true;
        _vm.Reload(_garage, selectGuid);
        _suppressSelection = false;
    }

    /// <summary>Row click: switch immediately; plain mode then closes.</summary>
    private void OnVehicleSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (_suppressSelection || _garage is null || _vm.SelectedItem is null) return;
        _garage.SelectedVehicle = _vm.SelectedItem.Vehicle;
        // In manage mode the dialog stays open so further edits can follow the switch.
        if (!_vm.IsManageMode) Close();
    }

    /// <summary>Row double-click: switch + close.</summary>
    private void OnVehicleDoubleTapped(object? sender, Avalonia.Input.TappedEventArgs e)
    {
        if (_garage is null || _vm.SelectedItem is null) return;
        _garage.SelectedVehicle = _vm.SelectedItem.Vehicle;
        Close();
    }

    private void OnCloseClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => Close();

    private void OnToggleManageClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        => _vm.IsManageMode = !_vm.IsManageMode;

    private void OnOnlineHelpClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        try
        {
            System.Diagnostics.Process.Start(
                new System.Diagnostics.ProcessStartInfo("https://www.route-vendor.example/garage") { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            DebugLog.Write("Online-Hilfe der Garage liess sich nicht oeffnen: " + ex);
        }
    }

    /// <summary>
    /// Raises <see cref="OpenGarageRequested"/> and then closes the popup.
    /// </summary>
    private void OnOpenGarageClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // The event is raised before Close, so the owner's handler runs while the popup is still
        // open.
        OpenGarageRequested?.Invoke(this, EventArgs.Empty);
        Close();
    }

    private async void OnAddVehicleClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (_garage is null) return;
        try
        {
            // The new vehicle only reaches the garage if the edit dialog returns true; on cancel
            // it is simply dropped.
            var vehicle = new Vehicle
            {
                DisplayName = Loc.Instance["Veh_NewVehicleName"],
                VehicleType = VehicleTypeEnum.Car,
                FuelType = FuelTypeEnum.Gasoline,
            };
            var editVm = new VehicleEditViewModel(vehicle, Profiles);
            var win = new VehicleEditWindow { DataContext = editVm };
            var result = await win.ShowDialog<bool>(this);
            if (!result) return;

            // ApplyTo copies the edited values into the new object, which is then added and
            // selected by its GUID. Editing an existing vehicle uses Apply and Save instead,
            // because that vehicle is already in the garage.
            editVm.ApplyTo(vehicle);
            _garage.Add(vehicle);
            Refresh(vehicle.GUID);
        }
        catch (Exception ex) { DebugLog.Write("VehicleSelectorPopup.OnAddVehicleClick failed: " + ex); }
    }

    private async void OnEditVehicleClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (_garage is null) return;
        // Row buttons carry their row's VehicleItemViewModel in Tag; other senders are ignored.
        if (sender is not Control { Tag: VehicleItemViewModel item }) return;
        try
        {
            var editVm = new VehicleEditViewModel(item.Vehicle, Profiles);
            var win = new VehicleEditWindow { DataContext = editVm };
            var result = await win.ShowDialog<bool>(this);
            if (!result) return;

            editVm.Apply();
            _garage.Save(item.Vehicle);
            Refresh(item.Guid);
        }
        catch (Exception ex) { DebugLog.Write("VehicleSelectorPopup.OnEditVehicleClick failed: " + ex); }
    }

    private async void OnDeleteVehicleClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (_garage is null) return;
        if (sender is not Control { Tag: VehicleItemViewModel item }) return;
        var confirm = await MessageBox.ConfirmAsync(this,
            string.Format(Loc.Instance["Veh_ConfirmDelete"], item.DisplayTitle), null, MessageBoxIcon.Warning);
        if (!confirm) return;

        _garage.Delete(item.Vehicle);
        // After the delete the list reselects whatever the garage now reports as selected, or
        // nothing if that is null.
        Refresh(_garage.SelectedVehicle?.GUID);
    }

    private void OnMoveUpClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => Move(sender, up: true);
    private void OnMoveDownClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => Move(sender, up: false);

    private void Move(object? sender, bool up)
    {
        if (_garage is null) return;
        if (sender is not Control { Tag: VehicleItemViewModel item }) return;
        // Worked bounds: with three vehicles, moving index 0 up gives to = -1 and moving index 2
        // down gives to = 3 = Count, so both return unchanged. A vehicle not found gives from = -1
        // and also returns.
        int from = _garage.Vehicles.IndexOf(item.Vehicle);
        int to = up ? from - 1 : from + 1;
        if (from < 0 || to < 0 || to >= _garage.Vehicles.Count) return;
        _garage.Vehicles.Move(from, to);
        // The new order is persisted with SaveAll, then the moved vehicle stays selected.
        _garage.SaveAll();
        Refresh(item.Guid);
    }
}
