/*
 * Keeps the current vehicle and routing profile in step with messages from the rest of the
 * program, and copies the chosen profile into the stored routing settings. The selection itself
 * lives in two lazily built view models, GarageViewModel and RoutingProfilesViewModel, and the
 * SelectedVehicle and SelectedRoutingProfile properties only forward to them. Selection changes
 * raised through the setters and the selection handlers end in the overridden OnPropertyChanged.
 * That method pulls in the vehicle's default profile, writes the profile's routing values to
 * ApplicationSettings and switches the map mode when the profile asks for it. Track and route
 * messages toggle two mode flags, and two commands step circularly through vehicles and profiles.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Messages;
using ApplicationSettings = DorsaTia.Properties.Settings;

namespace DorsaTia.ViewModels
{
    public class RoutingOptionsViewModel : ViewModelBase
    {
        /// <summary>
        /// At most one of these two flags ends up true, because each track or route message clears
        /// both before setting its own.
        /// </summary>
        private bool isTrackModeEnabled;
        private bool isRouteModeEnabled;
        /// <summary>
        /// GUID of the profile whose map mode was last applied or recorded; comparing against it
        /// keeps SetMapMode from running again when the same profile is announced again.
        /// </summary>
        private string mapAppliedForRoutingProfileGUID;
        private GarageViewModel garageViewModel;
        public RoutingProfilesViewModel routingProfilesViewModel;
        public MainViewModel MainViewModel { get; }
        /// <summary>
        /// Subscribes each handler to the default messenger, so the instance receives these
        /// messages from construction on; nothing in the class unregisters them.
        /// </summary>
        public RoutingOptionsViewModel(MainViewModel mainViewModel)
        {
            Messenger.Default.Register<SelectedVehicleChangedMessage>(this, OnSelectedVehicleChanged);
            Messenger.Default.Register<SelectedRoutingProfileChangedMessage>(this, OnSelectedRoutingProfileChanges);
            Messenger.Default.Register<RestoreSettingsCompleteMessage>(this, OnRestoreSettingsComplete);
            Messenger.Default.Register<JumpToRoutingProfileMessage>(this, OnJumpToRoutingProfile);
            Messenger.Default.Register<SelectedTrackChangedMessage>(this, OnSelectedTrackChanged);
            Messenger.Default.Register<SelectedRouteChangedMessage>(this, OnSelectedRouteChanged);
            MainViewModel = mainViewModel;
        }

        private void OnSelectedVehicleChanged(SelectedVehicleChangedMessage message)
        {
            SelectedVehicle = message.SelectedVehicle;
            // The setter raises only on a real change, so this explicit raise still applies the
            // settings and the default profile when the garage already held this vehicle.
            OnPropertyChanged("SelectedVehicle");

            if (SelectedVehicle != null && SelectedVehicle.DefaultRoutingProfile != null)
            {
                SelectedRoutingProfile = SelectedVehicle.DefaultRoutingProfile;
                OnPropertyChanged("SelectedRoutingProfile");
            }
        }

        private void OnSelectedRoutingProfileChanges(SelectedRoutingProfileChangedMessage message)
        {
            // A deleted profile clears the selection only if it was the selected one; raising
            // RoutingProfilesViewModel makes bindings re-read the changed list.
            if (message.Action == SelectedRoutingProfileChangedMessage.ActionEnum.Deleted)
            {
                if (SelectedRoutingProfile == message.SelectedRoutingProfile)
                {
                    SelectedRoutingProfile = null;
                }
                OnPropertyChanged("RoutingProfilesViewModel");
            }
            else if (message.Action == SelectedRoutingProfileChangedMessage.ActionEnum.Added)
            {
                OnPropertyChanged("RoutingProfilesViewModel");
            }
            else if (message.Action == SelectedRoutingProfileChangedMessage.ActionEnum.SelectionChanged)
            {
                SelectedRoutingProfile = message.SelectedRoutingProfile;
            }
            // Raised for every action, including Added, so the settings are rewritten from the
            // current selection, or reset to the fallback values when a deletion cleared it.
            OnPropertyChanged("SelectedRoutingProfile");
        }

        private void OnRestoreSettingsComplete(RestoreSettingsCompleteMessage message)
        {
            // Fills in whatever restoring left empty. The vehicle falls back to the first garage
            // vehicle. The profile falls back to the vehicle's default, then to the list's current
            // selection, then to the first profile. With an empty garage nothing is chosen.
            if (SelectedVehicle == null || SelectedRoutingProfile == null)
            {
                SelectedVehicle = SelectedVehicle ?? GarageViewModel.Vehicles.FirstOrDefault();

                if (SelectedVehicle != null)
                {
                    if (SelectedVehicle.DefaultRoutingProfile != null)
                    {
                        SelectedRoutingProfile = SelectedVehicle.DefaultRoutingProfile;
                    }
                    else
                    {
                        if (RoutingProfilesViewModel.SelectedRoutingProfile != null)
                        {
                            SelectedRoutingProfile = RoutingProfilesViewModel.SelectedRoutingProfile;
                        }
                        else
                        {
                            SelectedRoutingProfile = RoutingProfilesViewModel.RoutingProfiles.FirstOrDefault();
                        }
                    }
                }
            }
        }

        private void OnJumpToRoutingProfile(JumpToRoutingProfileMessage message)
        {
            try
            {
                // Finds the profile named by GUID and hands its neighbour in the requested
                // direction to EditRoutingProfileCommand. A null neighbour wraps to the other end,
                // so with profiles A, B and C a Next from C opens A when GetNext returns null for
                // the last item.
                RoutingProfileViewModel profile = RoutingProfilesViewModel.RoutingProfiles.FirstOrDefault<RoutingProfileViewModel>(p => p.GUID == message.RoutingProfileGUID);
                RoutingProfileViewModel next = null;
                if (message.Direction == JumpToRoutingProfileMessage.DirectionEnum.Prev)
                {
                    next = RoutingProfilesViewModel.RoutingProfiles.ToList().GetPrevious(profile);
                    if (next == null)
                    {
                        next = RoutingProfilesViewModel.RoutingProfiles.Last();
                    }
                }
                else if (message.Direction == JumpToRoutingProfileMessage.DirectionEnum.Next)
                {
                    next = RoutingProfilesViewModel.RoutingProfiles.ToList().GetNext(profile);
                    if (next == null)
                    {
                        next = RoutingProfilesViewModel.RoutingProfiles.First();
                    }
                }
                else
                {
                    // Any other direction throws, and the catch below only traces it; the same
                    // happens when an empty list makes First or Last throw.
                    throw new NotSupportedException();
                }
                RoutingProfilesViewModel.EditRoutingProfileCommand.Execute(next);
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine(string.Format("RoutingOptionsViewModel.OnJumpRoutingProfile failed: {0}", ex), "Error");
            }
        }
        private void OnSelectedTrackChanged(SelectedTrackChangedMessage message)
        {
            // Both flags are cleared first, so a null track or one that is not valid leaves both
            // off.
            IsTrackModeEnabled = false;
            IsRouteModeEnabled = false;

            if (message.CurrentTrack?.IsValid ?? false)
            {
                IsTrackModeEnabled = true;
            }
        }

        private void OnSelectedRouteChanged(SelectedRouteChangedMessage message)
        {
            // Uses the same reset as for tracks, so selecting a route always turns track mode off.
            IsTrackModeEnabled = false;
            IsRouteModeEnabled = false;

            if (message.Route?.IsValid ?? false)
            {
                IsRouteModeEnabled = true;
            }
        }

        public bool IsTrackModeEnabled
        {
            get => isTrackModeEnabled;
            set => SetProperty(ref isTrackModeEnabled, value);
        }

        public bool IsRouteModeEnabled
        {
            get => isRouteModeEnabled;
            set => SetProperty(ref isRouteModeEnabled, value);
        }

        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == "SelectedVehicle")
            {
                if (SelectedVehicle != null && SelectedVehicle.DefaultRoutingProfile != null)
                {
                    // Assigning through the setter raises SelectedRoutingProfile in turn when the
                    // profile differs, which makes a nested second pass through this method.
                    SelectedRoutingProfile = SelectedVehicle.DefaultRoutingProfile;
                }
                // Raises the fuel type's notifications, once with no name and once for Type, so
                // bindings to it refresh for the new vehicle.
                SelectedVehicle?.FuelType?.OnPropertyChanged();
                SelectedVehicle?.FuelType?.OnPropertyChanged("Type");
            }

            if (propertyName == "SelectedRoutingProfile")
            {
                if (SelectedRoutingProfile != null)
                {
                    ApplicationSettings.Default.RoutingTravelMode = (int)SelectedRoutingProfile.RoutingTravelMode;
                    ApplicationSettings.Default.RoutingOptimizations = (int)SelectedRoutingProfile.RoutingOptimizations;
                    ApplicationSettings.Default.RoutingAvoids = SelectedRoutingProfile.RoutingAvoids;
                    ApplicationSettings.Default.RoutingUnit = SelectedRoutingProfile.RoutingDistanceUnit;
                    ApplicationSettings.Default.RoutingPreference = (int)SelectedRoutingProfile.RoutingPreferenceEnum;
                    // The map mode follows the profile only outside the free edition. Before
                    // MainViewModel is initialized the GUID is only recorded, so the start-up
                    // profile does not switch the map. Afterwards SetMapMode runs once per change
                    // of profile: if A was recorded at start, the sequence A, A, B applies the map
                    // for B only.
                    if (SelectedRoutingProfile.IsRouterSpecificMapEnabled && !LicenseManager.Current.IsFreeEdition)
                    {
                        if (!MainViewModel.IsInitialized)
                        {
                            mapAppliedForRoutingProfileGUID = SelectedRoutingProfile.GUID;
                        }
                        else if (mapAppliedForRoutingProfileGUID != SelectedRoutingProfile.GUID)
                        {
                            mapAppliedForRoutingProfileGUID = SelectedRoutingProfile.GUID;
                            MainViewModel.SetMapMode(SelectedRoutingProfile.MapMode, false);
                        }
                    }
                }
                else
                {
                    // With no profile selected, the settings fall back to fixed values rather than
                    // keeping the last profile's.
                    ApplicationSettings.Default.RoutingTravelMode = 1;
                    ApplicationSettings.Default.RoutingOptimizations = 2;
                    ApplicationSettings.Default.RoutingAvoids = "";
                    ApplicationSettings.Default.RoutingUnit = "km";
                    ApplicationSettings.Default.RoutingPreference = 1;
                }
            }
            // The base raise comes last, so listeners see the settings already written.
            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Created on first access; SelectedVehicle reads and writes through this instance.
        /// </summary>
        public GarageViewModel GarageViewModel
        {
            get
            {
                if (garageViewModel == null)
                {
                    garageViewModel = new GarageViewModel();
                }
                return garageViewModel;
            }
        }

        /// <summary>
        /// Created on first access; it holds the profile list and the real selected profile that
        /// SelectedRoutingProfile forwards to.
        /// </summary>
        public RoutingProfilesViewModel RoutingProfilesViewModel
        {
            get
            {
                if (routingProfilesViewModel == null)
                {
                    routingProfilesViewModel = new RoutingProfilesViewModel();
                }
                return routingProfilesViewModel;
            }
        }

        public VehicleViewModel SelectedVehicle
        {
            get => GarageViewModel.SelectedVehicle;
            set
            {
                if (GarageViewModel.SelectedVehicle != value)
                {
                    GarageViewModel.SelectedVehicle = value;
                    OnPropertyChanged("SelectedVehicle");
                }
            }
        }

        public RoutingProfileViewModel SelectedRoutingProfile
        {
            get
            {
                // Reading has a side effect. When nothing is selected and the vehicle has a
                // default, the profile whose GUID matches DefaultRoutingProfileGUID is selected
                // directly on RoutingProfilesViewModel. This bypasses the setter, so no settings
                // are written. If no GUID matches, the result stays null.
                if (RoutingProfilesViewModel.SelectedRoutingProfile == null && SelectedVehicle != null)
                {
                    if (SelectedVehicle.DefaultRoutingProfile != null)
                    {
                        RoutingProfilesViewModel.SelectedRoutingProfile = RoutingProfilesViewModel.RoutingProfiles.FirstOrDefault(p => p.GUID == SelectedVehicle.DefaultRoutingProfileGUID);
                    }
                }
                return RoutingProfilesViewModel.SelectedRoutingProfile;
            }
            set
            {
                // Raises only on change, so assigning the same profile again writes no settings.
                if (RoutingProfilesViewModel.SelectedRoutingProfile != value)
                {
                    RoutingProfilesViewModel.SelectedRoutingProfile = value;
                    OnPropertyChanged("SelectedRoutingProfile");
                }
            }
        }

        private ICommand jumpToVehicleCommand;
        /// <summary>
        /// The command parameter must be a bool, where true steps forward and false steps back; the
        /// cast happens before the try, so another type is not caught there.
        /// </summary>
        public ICommand JumpToVehicleCommand { get => jumpToVehicleCommand ?? (jumpToVehicleCommand = new CommandHandler(toNext => ExecuteJumpToVehicleCommand((bool)toNext), () => { return true; })); }

        private void ExecuteJumpToVehicleCommand(bool toNext)
        {
            try
            {
                VehicleViewModel next = null;
                if (toNext == false)
                {
                    // Steps through the vehicles of the garage view model held by
                    // RoutingProfilesViewModel and wraps to the other end when GetPrevious or
                    // GetNext yields null. An empty list makes Last or First throw, which is only
                    // traced.
                    next = RoutingProfilesViewModel.GarageViewModel.Vehicles.ToList().GetPrevious(RoutingProfilesViewModel.GarageViewModel.SelectedVehicle);
                    if (next == null)
                    {
                        next = RoutingProfilesViewModel.GarageViewModel.Vehicles.Last();
                    }
                }
                else
                {
                    next = RoutingProfilesViewModel.GarageViewModel.Vehicles.ToList().GetNext(RoutingProfilesViewModel.GarageViewModel.SelectedVehicle);
                    if (next == null)
                    {
                        next = RoutingProfilesViewModel.GarageViewModel.Vehicles.First();
                    }
                }
                RoutingProfilesViewModel.GarageViewModel.SelectedVehicle = next;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("MainViewModel.ExecuteJumpToVehicleCommand failed: {0}", ex), "Error");
            }
        }

        private ICommand jumpToRoutingProfileCommand;
        public ICommand JumpToRoutingProfileCommand { get => jumpToRoutingProfileCommand ?? (jumpToRoutingProfileCommand = new CommandHandler(toNext => ExecuteJumpToRoutingProfileCommand((bool)toNext), () => { return true; })); }

        private void ExecuteJumpToRoutingProfileCommand(bool toNext)
        {
            try
            {
                RoutingProfileViewModel next = null;
                if (toNext == false)
                {
                    // Uses the same circular stepping over profiles. The result is assigned
                    // straight to RoutingProfilesViewModel, so this class's setter and its
                    // settings write do not run from here.
                    next = RoutingProfilesViewModel.RoutingProfiles.ToList().GetPrevious(RoutingProfilesViewModel.SelectedRoutingProfile);
                    if (next == null)
                    {
                        next = RoutingProfilesViewModel.RoutingProfiles.Last();
                    }
                }
                else
                {
                    next = RoutingProfilesViewModel.RoutingProfiles.ToList().GetNext(RoutingProfilesViewModel.SelectedRoutingProfile);
                    if (next == null)
                    {
                        next = RoutingProfilesViewModel.RoutingProfiles.First();
                    }
                }
                RoutingProfilesViewModel.SelectedRoutingProfile = next;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("MainViewModel.ExecuteJumpToRoutingProfileCommand failed: {0}", ex), "Error");
            }
        }
    }
}
