/*
 * Mirrors the garage service's vehicles and the routing profile store's profiles into observable
 * collections for binding, and rebuilds them completely after each change. The constructor makes
 * sure the garage is loaded, then fills the vehicle list with the service's current vehicle
 * selected and fills the profile list with nothing selected. Reordering is done in the underlying
 * service or store first, and the lists are then reloaded with the moved item's GUID so the
 * selection follows it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using DorsaTia.App.Services.Garage;
using DorsaTia.Core.Models;
using DorsaTia.Core.Routing;

namespace DorsaTia.App.ViewModels.Garage;


/// <summary>Sektion „Garage“ im Programmeinstellungsdialog (Fahrzeuge, Routing-Profile).</summary>
public partial class GarageSettingsViewModel : ViewModelBase
{
    private readonly GarageService _garage;
    private readonly RoutingProfileStore _store;

    public ObservableCollection<VehicleItemViewModel> Vehicles { get; } = new();

    public ObservableCollection<RoutingProfileItemViewModel> Profiles { get; } = new();

    [ObservableProperty] private VehicleItemViewModel? _selectedVehicle;
    [ObservableProperty] private RoutingProfileItemViewModel? _selectedProfile;

    public GarageSettingsViewModel(GarageService garage, RoutingProfileStore store)
    {
        _garage = garage;
        _store = store;
        _garage.EnsureLoaded();
        ReloadVehicles(_garage.SelectedVehicle?.GUID);
        ReloadProfiles(null);
    }

    /// <summary>True wenn mindestens ein Fahrzeug vorhanden.</summary>
    public bool HasVehicles => Vehicles.Count > 0;

    /// <summary>True wenn mindestens ein Routing-Profil vorhanden.</summary>
    public bool HasProfiles => Profiles.Count > 0;

    public void ReloadVehicles(string? selectGuid)
    {
        Vehicles.Clear();
        foreach (var v in _garage.Vehicles) Vehicles.Add(new VehicleItemViewModel(v));
        // The GUID match ignores case. When nothing matches, including a null selectGuid, the
        // first vehicle is selected, so the selection is null only when the list is empty.
        SelectedVehicle = Vehicles.FirstOrDefault(v => string.Equals(v.Guid, selectGuid, StringComparison.OrdinalIgnoreCase))
                          ?? Vehicles.FirstOrDefault();
        OnPropertyChanged(nameof(HasVehicles));
    }

    public void ReloadProfiles(string? selectGuid = null)
    {
        Profiles.Clear();
        foreach (var p in _store?.Profiles ?? System.Array.Empty<RoutingProfile>()) Profiles.Add(new RoutingProfileItemViewModel(p));
        // Unlike the vehicle list, there is no fallback here: a null or unknown GUID leaves no
        // profile selected.
        SelectedProfile = Profiles.FirstOrDefault(p => string.Equals(p.Profile.GUID, selectGuid, StringComparison.OrdinalIgnoreCase));
        OnPropertyChanged(nameof(HasProfiles));
    }

    public void MoveVehicle(VehicleItemViewModel item, bool up)
    {
        var i = _garage.Vehicles.IndexOf(item.Vehicle);
        var j = up ? i - 1 : i + 1;
        // An item that is not found (i is -1), or a move past either end, does nothing. For
        // example, with 3 vehicles, moving index 2 down gives j = 3, which is not below 3, so the
        // method returns.
        if (i < 0 || j < 0 || j >= _garage.Vehicles.Count) return;
        _garage.Vehicles.Move(i, j);
        // The order is saved before reloading. Reloading creates new item view models, so the
        // passed item is no longer in Vehicles and the selection is restored through its GUID.
        _garage.SaveAll();
        ReloadVehicles(item.Guid);
    }

    public void MoveProfile(RoutingProfileItemViewModel item, bool up)
    {
        if (_store == null) return;
        if (up) _store.MoveUp(item.Profile);
        else _store.MoveDown(item.Profile);
        ReloadProfiles(item.Profile.GUID);
    }
}
