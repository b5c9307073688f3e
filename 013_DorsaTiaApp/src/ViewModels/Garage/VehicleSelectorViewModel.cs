/*
 * Holds the vehicle list and current selection for the vehicle picker, rebuilt by Reload from the
 * garage's vehicles. IsSelectMode is simply the negation of IsManageMode.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using DorsaTia.App.Services.Garage;
using DorsaTia.Core.Models;

namespace DorsaTia.App.ViewModels.Garage
{
    /// <summary>
    /// Fahrzeugauswahl: im Auswahlmodus nur das gewählte Fahrzeug,
    /// im Verwaltungsmodus die Liste der Fahrzeuge.
    /// </summary>
    public partial class VehicleSelectorViewModel : ViewModelBase
    {
        [ObservableProperty] private VehicleItemViewModel? _selectedItem;
        /// <summary>
        /// The attribute raises IsSelectMode along with IsManageMode, since it is derived from it.
        /// </summary>
        [ObservableProperty][NotifyPropertyChangedFor(nameof(IsSelectMode))] private bool _isManageMode;

        /// <summary>Auswahlmodus: nur das gewählte Fahrzeug.</summary>
        public bool IsSelectMode => !IsManageMode;

        public ObservableCollection<VehicleItemViewModel> Items { get; } = new();

        public bool HasItems => Items.Count > 0;

        public void Reload(GarageService garage, string? selectGuid)
        {
            Items.Clear();
            foreach (var v in garage.Vehicles) Items.Add(new VehicleItemViewModel(v));

            // Matches ignoring case; a null or unknown GUID leaves nothing selected.
            SelectedItem = Items.FirstOrDefault(i =>
                string.Equals(i.Guid, selectGuid, StringComparison.OrdinalIgnoreCase));
            // HasItems is computed from Items, so its change is raised by hand after the rebuild.
            OnPropertyChanged(nameof(HasItems));
        }
    }
}
