/*
 * Keeps an in-memory list of vehicles that is read from JSON files in the garage folder and
 * written back to those files, and remembers the selected vehicle's GUID in user settings. Reload
 * and ReadVehicles fill the observable collection from disk. SaveVehicles writes every vehicle
 * back with a SortingId taken from its list position, so a reorder followed by a save survives the
 * next load. Routing-profile changes arrive through the default Messenger and reassign or fill in
 * each vehicle's default profile, and a change of selection is broadcast as a
 * SelectedVehicleChangedMessage. Export and import copy the garage and icon folders to and from a
 * sync directory, and import ends by reloading.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.WindowsAPICodePack.Dialogs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Data;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// The ViewModel of the a Vehicles
    /// </summary>
    public class GarageViewModel : ViewModelBase, DorsaTia.Contracts.IPopupCommandProvider
    {
        #region Fields

        /// <summary>
        /// Default WPF view over the vehicle collection. It is created in the Vehicles getter at
        /// the same moment as the collection, and the move commands refresh it after they reorder
        /// items.
        /// </summary>
        private ICollectionView vehiclesCollectionView;
        /// <summary>
        /// Backing collection, created lazily by the Vehicles getter, which also subscribes to its
        /// CollectionChanged event. Code that reads this field directly sees null until Vehicles
        /// has been read once.
        /// </summary>
        private ObservableCollection<VehicleViewModel> vehicles;
        /// <summary>
        /// Backing field for SelectedVehicle. While it is null, the getter resolves a vehicle from
        /// the stored GUID or falls back to the first vehicle.
        /// </summary>
        private VehicleViewModel selectedVehicle;
        /// <summary>
        /// Backing field for IsGaragePopupVisible. The selection, edit-garage, close and help paths
        /// reset it, and the show-popup command toggles it.
        /// </summary>
        private bool isGaragePopupVisible;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public GarageViewModel()
        {
            // Loading runs before the message subscription and goes through
            // MainViewModel.Current's routing profiles. That singleton chain must therefore exist
            // at construction time, or each vehicle read fails and is only traced.
            Reload();
            // The registration is tied to this instance. One handler serves the Deleted, Added and
            // SelectionChanged actions.
            Messenger.Default.Register<SelectedRoutingProfileChangedMessage>(this, OnSelectedRoutingProfileChanged);
        }

        /// <summary>
        /// Called when the selected routing profle changes
        /// </summary>
        private void OnSelectedRoutingProfileChanged(SelectedRoutingProfileChangedMessage message)
        {
            // Deleted reassigns the vehicles that used the removed profile, Added gives the new
            // profile to vehicles that have none, and SelectionChanged only closes the popup. Any
            // other action is ignored.
            switch (message.Action)
            {
                case SelectedRoutingProfileChangedMessage.ActionEnum.Deleted:
                    UpdateVehicles(message);
                    break;

                case SelectedRoutingProfileChangedMessage.ActionEnum.Added:
                    RoutingProfileAdded(message);
                    break;

                case SelectedRoutingProfileChangedMessage.ActionEnum.SelectionChanged:
                    // Every profile selection sent through the messenger closes the garage popup,
                    // including the ones this class sends itself from the select and edit
                    // commands.
                    IsGaragePopupVisible = false;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Called when a new RoutingProfile was added
        /// </summary>
        private void RoutingProfileAdded(SelectedRoutingProfileChangedMessage message)
        {
            // Vehicles that already have a default profile keep it. Only the ones with a null
            // profile receive the newly added profile.
            foreach (var vehicle in Vehicles.Where(v => v.DefaultRoutingProfile == null))
            {
                vehicle.DefaultRoutingProfile = message.SelectedRoutingProfile;
            }
        }

        /// <summary>
        /// Update the view models a routing profile was deleted
        /// </summary>
        private void UpdateVehicles(SelectedRoutingProfileChangedMessage message)
        {
            // Every vehicle that used the deleted profile is reassigned, and each gets the
            // first remaining profile, or null if none remain.
            foreach (var vehicle in Vehicles.Where(v => v.DefaultRoutingProfile == message.SelectedRoutingProfile).ToList())
            {
                // The replacement is read from the routing profile list reached through
                // MainViewModel.Current. If that list is empty, FirstOrDefault leaves the vehicle
                // with a null profile.
                vehicle.DefaultRoutingProfile = MainViewModel.Current.RoutingOptionsViewModel.RoutingProfilesViewModel.RoutingProfiles.FirstOrDefault();
            }
        }

        #endregion Constructors

        #region Public

        /// <summary>
        /// Called from the UI if a property changes
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The selection message is sent before the base notification, so messenger listeners
            // receive the new vehicle before the PropertyChanged event is raised. The message
            // carries the getter's value, which may come from the settings lookup rather than the
            // backing field.
            if (propertyName == "SelectedVehicle")
            {
                Messenger.Default.Send(new SelectedVehicleChangedMessage(SelectedVehicle));
            }
            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Reload the garage
        /// </summary>
        public void Reload()
        {
            // When the garage folder does not exist, nothing is read and the current collection is
            // not cleared.
            var garageFolder = PathHelper.GetGarageFolder();
            if (Directory.Exists(garageFolder))
            {
                // Every file in the folder is passed on. ReadVehicles drops anything that is not a
                // JSON vehicle file.
                ReadVehicles(Directory.EnumerateFiles(garageFolder).ToList());
            }
        }

        /// <summary>
        /// The list of all vehicles
        /// </summary>
        public ObservableCollection<VehicleViewModel> Vehicles
        {
            get
            {
                // First access creates the collection, hooks the HasVehicles notification and
                // builds the default collection view together, so vehiclesCollectionView is set
                // whenever the collection exists.
                if (vehicles == null)
                {
                    vehicles = new ObservableCollection<VehicleViewModel>();
                    vehicles.CollectionChanged += Vehicles_CollectionChanged;
                    vehiclesCollectionView = CollectionViewSource.GetDefaultView(vehicles);
                }
                return vehicles;
            }
        }

        /// <summary>
        /// Called when a the collection of vehicles changes
        /// </summary>
        private void Vehicles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // HasVehicles is a computed property, so this handler is where its change notification
            // comes from. It fires on every add, remove, move and clear.
            OnPropertyChanged("HasVehicles");
        }

        /// <summary>
        /// Are any vehicles currently defined?
        /// </summary>
        public bool HasVehicles => vehicles != null && vehicles.Count > 0;

        /// <summary>
        /// The current selected VehicleViewModel object
        /// </summary>
        public VehicleViewModel SelectedVehicle
        {
            get
            {
                // With a stored GUID, the getter looks for the matching vehicle. If none matches,
                // the field stays null and the lookup runs again on every read. For example, a
                // stored GUID whose vehicle was deleted returns null until a vehicle with that
                // GUID appears.
                if (selectedVehicle == null && !string.IsNullOrEmpty(DorsaTia.Properties.Settings.Default.CurrentVehicleGuid))
                {
                    selectedVehicle = Vehicles.FirstOrDefault(v => v.GUID == DorsaTia.Properties.Settings.Default.CurrentVehicleGuid);
                }
                else if (selectedVehicle == null && string.IsNullOrEmpty(DorsaTia.Properties.Settings.Default.CurrentVehicleGuid))
                {
                    // Without a stored GUID, the first vehicle is used, or null when the list is
                    // empty.
                    selectedVehicle = Vehicles.FirstOrDefault();
                }
                return selectedVehicle;
            }
            set
            {
                // The GUID is persisted immediately after the assignment. Assigning null clears
                // the stored GUID, so the next read falls back to the first vehicle.
                SetProperty(ref selectedVehicle, value);
                DorsaTia.Properties.Settings.Default.CurrentVehicleGuid = selectedVehicle?.GUID;
                // User settings are saved on every assignment, including assignments of the value
                // that is already set.
                DorsaTia.Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Is the <see cref="VehiclesPopupView"/> visible?
        /// </summary>
        [SilentProperty]
        public bool IsGaragePopupVisible
        {
            get
            {
                return isGaragePopupVisible;
            }
            set
            {
                SetProperty(ref isGaragePopupVisible, value);
            }
        }

        /// <summary>
        /// Is a vehicle currently selected?
        /// </summary>
        [SilentProperty]
        public bool HasSelectedVehicle => selectedVehicle != null;

        #region Commands

        /// <summary>
        /// The command to select the routing profile of the selected vehicle
        /// </summary>
        private System.Windows.Input.ICommand selectVehicleCommand;

        /// <summary>
        /// Returns the command to select the routing profile of the selected vehicle
        /// </summary>
        [SilentProperty]
        public System.Windows.Input.ICommand SelectVehicleCommand
        {
            // The command parameter is cast to MouseButtonEventArgs before the call, and
            // ExecuteSelectVehicleCommand does not read it.
            get { return selectVehicleCommand ?? (selectVehicleCommand = new Commands.CommandHandler(e => ExecuteSelectVehicleCommand((System.Windows.Input.MouseButtonEventArgs)e), () => true)); }
        }

        /// <summary>
        /// Select the routing profile of the selected vehicle
        /// </summary>
        private void ExecuteSelectVehicleCommand(System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Broadcasting the vehicle's default profile as a SelectionChanged message makes
                // it the active routing profile wherever that message is handled, and the handler
                // in this class also hides the popup.
                if (SelectedVehicle != null && SelectedVehicle.DefaultRoutingProfile != null)
                {
                    Messenger.Default.Send(new SelectedRoutingProfileChangedMessage(SelectedVehicle.DefaultRoutingProfile, SelectedRoutingProfileChangedMessage.ActionEnum.SelectionChanged));
                }

                // The popup is also hidden when the vehicle has no profile, because in that case
                // no message is sent.
                IsGaragePopupVisible = false;
            }
            catch (Exception ex)
            {
                DorsaTia.CustomControls.MessageBoxEx.Show(ex.Message, DorsaTia.Properties.Resources.Text_Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The command to add a new vehicle
        /// </summary>
        private System.Windows.Input.ICommand addVehicleCommand;

        /// <summary>
        /// Returns the command to add a new vehicle
        /// </summary>
        [SilentProperty]
        public System.Windows.Input.ICommand AddVehicleCommand
        {
            // CanExecute is always true, so adding is possible even when the garage folder is
            // missing.
            get { return addVehicleCommand ?? (addVehicleCommand = new Commands.CommandHandler(() => ExecuteAddVehicleCommand(), () => true)); }
        }

        /// <summary>
        /// Add a new vehicle
        /// </summary>
        private void ExecuteAddVehicleCommand()
        {
            try
            {
                var window = new VehicleEditView() { Owner = MainViewModel.GetMainWindow() };
                // The dialog edits a brand-new VehicleViewModel. It reaches the list only when the
                // dialog returns true.
                var vm = new VehicleEditViewModel(new VehicleViewModel());
                window.DataContext = vm;
                if (window.ShowDialog() == true)
                {
                    // The vehicle is only added to the in-memory list. This method writes no file,
                    // so it persists only through a later save.
                    if (!Vehicles.Contains(vm.Vehicle))
                    {
                        Vehicles.Add(vm.Vehicle);
                    }
                }
            }
            catch (Exception ex)
            {
                DorsaTia.CustomControls.MessageBoxEx.Show(ex.Message, DorsaTia.Properties.Resources.Text_Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Command to call if the vehicle was reordered
        /// </summary>
        private System.Windows.Input.ICommand reorderedCommand;

        /// <summary>
        /// Returns Tcommand to call if the vehicle was reordered
        /// </summary>
        [SilentProperty]
        public System.Windows.Input.ICommand ReorderedCommand
        {
            // After a reorder, every vehicle file is rewritten so that SortingId matches the new
            // list order.
            get { return reorderedCommand ?? (reorderedCommand = new Commands.CommandHandler(() => SaveVehicles(), () => true)); }
        }

        /// <summary>
        /// The command to save the vehicles
        /// </summary>
        private System.Windows.Input.ICommand saveVehiclesCommand;

        /// <summary>
        /// Returns the command to save the vehicles
        /// </summary>
        [SilentProperty]
        public System.Windows.Input.ICommand SaveVehiclesCommand
        {
            // This command runs the message-box variant of the save. SaveVehicles is the traced
            // variant.
            get { return saveVehiclesCommand ?? (saveVehiclesCommand = new Commands.CommandHandler(() => ExecuteSaveVehiclesCommand(), () => true)); }
        }

        /// <summary>
        /// Save the vehicles
        /// </summary>
        private void ExecuteSaveVehiclesCommand()
        {
            try
            {
                // When the garage folder is missing, nothing is saved and no error is shown.
                var folder = PathHelper.GetGarageFolder();
                if (Directory.Exists(folder))
                {
                    var index = 0;
                    foreach (var vehicle in Vehicles)
                    {
                        var filename = Path.Combine(folder, vehicle.Filename);
                        if (File.Exists(filename))
                        {
                            // The existing file is deleted before it is rewritten, so the file
                            // always holds the vehicle's current serialized state.
                            File.Delete(filename);
                        }
                        // SortingId is the zero-based list position. For example, three vehicles
                        // are saved with 0, 1 and 2, and ReadVehicles later orders them by these
                        // values.
                        vehicle.SortingId = index++;
                        File.WriteAllText(filename, JsonConvert.SerializeObject(vehicle, Newtonsoft.Json.Formatting.Indented));
                    }
                }
            }
            catch (Exception ex)
            {
                DorsaTia.CustomControls.MessageBoxEx.Show(ex.Message, DorsaTia.Properties.Resources.Text_Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The command to translate the display names of all Vehicles
        /// </summary>
        private System.Windows.Input.ICommand translateDisplayNamesCommand;

        /// <summary>
        /// Returns the command to translate the display names of all vehicles
        /// </summary>
        [SilentProperty]
        public System.Windows.Input.ICommand TranslateDisplayNamesCommand
        {
            // CanExecute is false while the garage has no vehicles.
            get { return translateDisplayNamesCommand ?? (translateDisplayNamesCommand = new Commands.CommandHandler(() => ExecuteTranslateDisplayNamesCommand(), () => Vehicles.Any())); }
        }

        /// <summary>
        /// Translate the display names of all vehicles
        /// </summary>
        private async void ExecuteTranslateDisplayNamesCommand()
        {
            try
            {
                // The progress maximum equals the vehicle count. The value is incremented before
                // each vehicle, so it reaches the maximum as the last vehicle starts.
                ProgressInfoManager.Current.Open(MainViewModel.GetMainWindow(), 0, Vehicles.Count(), 0, DorsaTia.Properties.Resources.Progress_Translating, true, nameof(ExecuteTranslateDisplayNamesCommand));

                foreach (var vehicle in Vehicles)
                {
                    ProgressInfoManager.Current.IncrementProgress(nameof(ExecuteTranslateDisplayNamesCommand));
                    // Vehicles are translated one after another. TranslateDisplayNames catches its
                    // own errors, so a failure on one vehicle does not stop the loop.
                    await TranslateDisplayNames(vehicle);
                }
            }
            catch (Exception ex)
            {
                ProgressInfoManager.Current.Close(false, nameof(ExecuteTranslateDisplayNamesCommand));
                DorsaTia.CustomControls.MessageBoxEx.Show(ex.Message, DorsaTia.Properties.Resources.Text_Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
            finally
            {
                // The progress window is closed on every path, including normal completion.
                ProgressInfoManager.Current.Close(false, nameof(ExecuteTranslateDisplayNamesCommand));
            }
        }

        /// <summary>
        /// Translate the display name
        /// </summary>
        private async Task TranslateDisplayNames(VehicleViewModel vehicle)
        {
            try
            {
                // Each target language is a separate awaited call from the current UI culture. If
                // one call throws, the languages before it keep their new values and the rest keep
                // their old ones.
                vehicle.DisplayName_en_GB = await TranslatorHelper.TranslateTextAsync(vehicle.DisplayName, Models.UiCulture.CurrentCulture.ISOCode, "en-EN");
                vehicle.DisplayName_en_US = await TranslatorHelper.TranslateTextAsync(vehicle.DisplayName, Models.UiCulture.CurrentCulture.ISOCode, "en-US");
                vehicle.DisplayName_fr_FR = await TranslatorHelper.TranslateTextAsync(vehicle.DisplayName, Models.UiCulture.CurrentCulture.ISOCode, "fr-FR");
                vehicle.DisplayName_de_DE = await TranslatorHelper.TranslateTextAsync(vehicle.DisplayName, Models.UiCulture.CurrentCulture.ISOCode, "de-DE");
                vehicle.DisplayName_es_ES = await TranslatorHelper.TranslateTextAsync(vehicle.DisplayName, Models.UiCulture.CurrentCulture.ISOCode, "es-ES");
                vehicle.DisplayName_it_IT = await TranslatorHelper.TranslateTextAsync(vehicle.DisplayName, Models.UiCulture.CurrentCulture.ISOCode, "it-IT");
                vehicle.DisplayName_nl_NL = await TranslatorHelper.TranslateTextAsync(vehicle.DisplayName, Models.UiCulture.CurrentCulture.ISOCode, "nl-NL");
                vehicle.DisplayName_pt_PT = await TranslatorHelper.TranslateTextAsync(vehicle.DisplayName, Models.UiCulture.CurrentCulture.ISOCode, "pt-PT");
                vehicle.DisplayName_zh_CN = await TranslatorHelper.TranslateTextAsync(vehicle.DisplayName, Models.UiCulture.CurrentCulture.ISOCode, "zh-CN");
                vehicle.DisplayName_ru_RU = await TranslatorHelper.TranslateTextAsync(vehicle.DisplayName, Models.UiCulture.CurrentCulture.ISOCode, "ru-RU");
                vehicle.DisplayName_ja_JP = await TranslatorHelper.TranslateTextAsync(vehicle.DisplayName, Models.UiCulture.CurrentCulture.ISOCode, "ja-JP");
                vehicle.DisplayName_ro_RO = await TranslatorHelper.TranslateTextAsync(vehicle.DisplayName, Models.UiCulture.CurrentCulture.ISOCode, "ro-RO");
            }
            catch (Exception ex)
            {
                // Translation errors are only written to the trace, and no message box is shown.
                System.Diagnostics.Trace.WriteLine($"GarageViewModel.TranslateDisplayName failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// The command to open a file with vehicles
        /// </summary>
        private System.Windows.Input.ICommand openVehiclesCommand;

        /// <summary>
        /// Returns the command to open a file with vehicles
        /// </summary>
        [SilentProperty]
        public System.Windows.Input.ICommand OpenVehiclesCommand
        {
            get { return openVehiclesCommand ?? (openVehiclesCommand = new Commands.CommandHandler(() => ExecuteOpenVehiclesCommand(), () => true)); }
        }

        /// <summary>
        /// Open a file with vehicles
        /// </summary>
        private void ExecuteOpenVehiclesCommand()
        {
            try
            {
                // Several files can be selected at once. The dialog starts in the garage folder
                // and accepts only files that already exist.
                var dialog = new CommonOpenFileDialog
                {
                    Title = DorsaTia.Properties.Resources.Title_SelectVehiclesToOpen,
                    DefaultExtension = ".json",
                    IsFolderPicker = false,
                    Multiselect = true,
                    EnsureFileExists = true,
                    InitialDirectory = PathHelper.GetGarageFolder()
                };
                dialog.Filters.Add(new CommonFileDialogFilter(DorsaTia.Properties.Resources.Text_Vehicle, "json"));
                if (CommonDialogHelper.ShowDialog(dialog) == CommonFileDialogResult.Ok)
                {
                    if (dialog.FileNames != null && dialog.FileNames.Any())
                    {
                        // The selected files replace the whole in-memory list, because
                        // ReadVehicles clears it first. They are not copied into the garage folder
                        // here.
                        ReadVehicles(dialog.FileNames.ToList());
                    }
                }
            }
            catch (Exception ex)
            {
                DorsaTia.CustomControls.MessageBoxEx.Show(ex.Message, DorsaTia.Properties.Resources.Text_Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        #endregion Commands

        #endregion Public

        #region Internal

        /// <summary>
        /// Save the current list of Vehicles
        /// </summary>
        public void SaveVehicles()
        {
            // Unlike ExecuteSaveVehiclesCommand, this method does nothing when the list is empty
            // and only traces errors. An exception stops the loop, and files already written stay
            // rewritten.
            try
            {
                var garageFolder = PathHelper.GetGarageFolder();
                if (Vehicles.Any() && Directory.Exists(garageFolder))
                {
                    var index = 0;
                    foreach (var vehicle in Vehicles)
                    {
                        var filename = Path.Combine(garageFolder, vehicle.Filename);
                        if (File.Exists(filename))
                        {
                            File.Delete(filename);
                        }
                        vehicle.SortingId = index++;
                        File.WriteAllText(filename, JsonConvert.SerializeObject(vehicle, Newtonsoft.Json.Formatting.Indented));
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"GarageViewModel.ReadVehicles failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Read all vehicles from the given list of files
        /// </summary>
        private void ReadVehicles(List<string> filenames)
        {
            try
            {
                // The visible list is cleared first. If no file yields a vehicle, the garage ends
                // up empty.
                Vehicles.Clear();
                // Vehicles are collected in this local list, which hides the field of the same
                // name, and are only added to the observable collection after sorting.
                var vehicles = new List<VehicleViewModel>();
                foreach (var filename in filenames)
                {
                    // The extension is compared case-insensitively. Files without a .json
                    // extension are skipped without notice.
                    if (File.Exists(filename) && Path.GetExtension(filename).Equals(".json", StringComparison.CurrentCultureIgnoreCase))
                    {
                        var json = File.ReadAllText(filename);
                        // Only text containing the substring VehicleType is deserialized, which
                        // keeps other JSON files in the folder out of the list.
                        if (json?.Contains("VehicleType") == true)
                        {
                            // This inner try makes a file that fails to deserialize cost only that
                            // one vehicle, with a trace entry.
                            try
                            {
                                var vehicle = JsonConvert.DeserializeObject<VehicleViewModel>(json);
                                if (vehicle != null && !Vehicles.Any(v => v.GUID == vehicle.GUID))
                                {
                                    vehicle.ProcessTranslations();

                                    // Attach the RoutingProfile
                                    if (MainViewModel.Current.RoutingOptionsViewModel.RoutingProfilesViewModel.RoutingProfiles.Any())
                                    {
                                        // The stored profile GUID is matched against the current
                                        // profiles. When nothing matches, the result is null and
                                        // the fallback below applies.
                                        vehicle.DefaultRoutingProfile = MainViewModel.Current.RoutingOptionsViewModel.RoutingProfilesViewModel.RoutingProfiles.FirstOrDefault(p => p.GUID == vehicle.DefaultRoutingProfileGUID);
                                    }
                                    // If no RoutingProfile is set => use the first one
                                    if (vehicle.DefaultRoutingProfile == null)
                                    {
                                        // The first profile is used as a fallback, and its GUID is
                                        // copied back so that the next save stores the fallback.
                                        // With no profiles at all, both values stay null.
                                        vehicle.DefaultRoutingProfile = MainViewModel.Current.RoutingOptionsViewModel.RoutingProfilesViewModel.RoutingProfiles.FirstOrDefault();
                                        vehicle.DefaultRoutingProfileGUID = vehicle.DefaultRoutingProfile?.GUID;
                                    }
                                    vehicles.Add(vehicle);

                                    // Build the list from the file system
                                    vehicle.RefreshGallery();
                                }
                            }
                            catch (Exception ex)
                            {
                                Trace.WriteLine($"Reading the data of a vehicle failed: {ex}", "Error");
                            }
                        }
                    }
                }
                if (vehicles != null && vehicles.Any())
                {
                    // If any vehicle has a SortingId above 0, the saved order is used. Otherwise
                    // the vehicles are sorted by DisplayName. For example, IDs 0, 1 and 2 keep
                    // their saved order, while a lone saved vehicle with 0 falls to the
                    // alphabetical branch.
                    if (vehicles.Any(v => v.SortingId > 0))
                    {
                        foreach (var vehicle in vehicles.OrderBy(v => v.SortingId))
                        {
                            Vehicles.Add(vehicle);
                        }
                    }
                    else
                    {
                        foreach (var vehicle in vehicles.OrderBy(v => v.DisplayName))
                        {
                            Vehicles.Add(vehicle);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure outside the per-file try leaves whatever vehicles were already added
                // to the collection.
                Trace.WriteLine($"GarageViewModel.ReadVehicles failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// The command to move a selected Vehicle one position up
        /// </summary>
        private System.Windows.Input.ICommand moveUpCommand;

        /// <summary>
        /// Returns the command to move a selected Vehicle one position up
        /// </summary>
        [SilentProperty]
        public System.Windows.Input.ICommand MoveUpCommand
        {
            // The command parameter must be the VehicleViewModel to move.
            get { return moveUpCommand ?? (moveUpCommand = new Commands.CommandHandler(vm => ExecuteMoveUpCommand((VehicleViewModel)vm), () => true)); }
        }

        /// <summary>
        /// Move a selected Vehicle one position up
        /// </summary>
        private void ExecuteMoveUpCommand(VehicleViewModel vehicleViewModel)
        {
            try
            {
                var index = Vehicles.IndexOf(vehicleViewModel);
                // Moving up wraps around. With three vehicles, index 1 moves to 0, and index 0
                // moves to the end at 2.
                if (index > 0 && index <= Vehicles.Count() - 1)
                {
                    Vehicles.Move(index, index - 1);
                }
                else if (index <= 0)
                {
                    Vehicles.Move(index, Vehicles.Count() - 1);
                }
                else if (index >= Vehicles.Count - 1)
                {
                    Vehicles.Move(index, 0);
                }
                // The collection view is refreshed so that views bound to it redraw in the new
                // order. The new order is not saved here.
                vehiclesCollectionView.Refresh();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"GarageViewModel.ExecuteMoveUpCommand failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// The command to move a se,ected Vehicle one position down
        /// </summary>
        private System.Windows.Input.ICommand moveDownCommand;

        /// <summary>
        /// Returns the command to move a selected Vehicle one position down
        /// </summary>
        [SilentProperty]
        public System.Windows.Input.ICommand MoveDownCommand
        {
            get { return moveDownCommand ?? (moveDownCommand = new Commands.CommandHandler(vm => ExecuteMoveDownCommand((VehicleViewModel)vm), () => true)); }
        }

        /// <summary>
        /// Move a se,ected Vehicle one position down
        /// </summary>
        private void ExecuteMoveDownCommand(VehicleViewModel vehicleViewModel)
        {
            try
            {
                var index = Vehicles.IndexOf(vehicleViewModel);
                // Moving down wraps around. With three vehicles, index 0 moves to 1, and the last
                // one at index 2 moves to the top at 0.
                if (index >= 0 && index < Vehicles.Count() - 1)
                {
                    Vehicles.Move(index, index + 1);
                }
                else if (index >= Vehicles.Count - 1)
                {
                    Vehicles.Move(index, 0);
                }
                vehiclesCollectionView.Refresh();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"GarageViewModel.ExecuteMoveUpCommand failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// The command to edit a selected Vehicle
        /// </summary>
        private System.Windows.Input.ICommand editVehicleCommand;

        /// <summary>
        /// Returns the command to edit a selected Vehicle
        /// </summary>
        [SilentProperty]
        public System.Windows.Input.ICommand EditVehicleCommand
        {
            get { return editVehicleCommand ?? (editVehicleCommand = new Commands.CommandHandler(vm => ExecuteEditVehicleCommand((VehicleViewModel)vm), () => true)); }
        }

        /// <summary>
        /// Edit a selected Vehicle
        /// </summary>
        private void ExecuteEditVehicleCommand(VehicleViewModel vehicleViewModel)
        {
            try
            {
                // The edited vehicle becomes the selection, and its GUID is persisted, before the
                // dialog opens.
                SelectedVehicle = vehicleViewModel;
                if (vehicleViewModel != null)
                {
                    var window = new VehicleEditView { Owner = MainViewModel.GetMainWindow() };

                    // The dialog edits a clone with a refreshed gallery. Cancelling leaves the
                    // original untouched, and CopyTo transfers the changes only when the result is
                    // true.
                    var clone = vehicleViewModel.Clone();
                    clone.RefreshGallery();
                    var viewModel = new VehicleEditViewModel(clone);
                    window.DataContext = viewModel;
                    if (window.ShowDialog() == true)
                    {
                        viewModel.Vehicle.CopyTo(vehicleViewModel);

                        // Update the routing profile for the GarageView
                        Messenger.Default.Send(new SelectedRoutingProfileChangedMessage(viewModel.Vehicle.DefaultRoutingProfile, SelectedRoutingProfileChangedMessage.ActionEnum.SelectionChanged));
                    }
                }
            }
            catch (Exception ex)
            {
                DorsaTia.CustomControls.MessageBoxEx.Show(ex.Message, DorsaTia.Properties.Resources.Text_Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The command to delete a selected Vehicle
        /// </summary>
        private System.Windows.Input.ICommand deleteVehicleCommand;

        /// <summary>
        /// Returns the command to delete a selected Vehicle
        /// </summary>
        [SilentProperty]
        public System.Windows.Input.ICommand DeleteVehicleCommand
        {
            get { return deleteVehicleCommand ?? (deleteVehicleCommand = new Commands.CommandHandler(vm => ExecuteDeleteVehicleCommand((VehicleViewModel)vm), () => true)); }
        }

        /// <summary>
        /// Delete a selected Vehicle
        /// </summary>
        private void ExecuteDeleteVehicleCommand(VehicleViewModel vehicleViewModel)
        {
            try
            {
                if (vehicleViewModel != null)
                {
                    // The vehicle's file is deleted first and the vehicle is then removed from the
                    // list. SelectedVehicle is not changed here.
                    var filename = Path.Combine(PathHelper.GetGarageFolder(), vehicleViewModel.Filename);
                    if (File.Exists(filename))
                    {
                        File.Delete(filename);
                    }
                    if (Vehicles.Contains(vehicleViewModel))
                    {
                        Vehicles.Remove(vehicleViewModel);
                    }
                }
            }
            catch (Exception ex)
            {
                DorsaTia.CustomControls.MessageBoxEx.Show(ex.Message, DorsaTia.Properties.Resources.Text_Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The command to show the popup
        /// </summary>
        private System.Windows.Input.ICommand showPopupCommand;

        /// <summary>
        /// Returns the command to show the popup
        /// </summary>
        [SilentProperty]
        public System.Windows.Input.ICommand ShowPopupCommand
        {
            get { return showPopupCommand ?? (showPopupCommand = new Commands.CommandHandler(() => ExecuteShowPopupCommand(), () => true)); }
        }

        /// <summary>
        /// Show or hide the popup
        /// </summary>
        private void ExecuteShowPopupCommand()
        {
            // The routing-profiles popup is hidden before the toggle, so that opening one popup
            // closes the other.
            MainViewModel.Current.RoutingOptionsViewModel.RoutingProfilesViewModel.IsRoutingProfilesPopupVisible = false;
            IsGaragePopupVisible = !IsGaragePopupVisible;
        }

        /// <summary>
        /// The command to edit the garage
        /// </summary>
        private System.Windows.Input.ICommand editGarageCommand;

        /// <summary>
        /// Returns the command to edit the garage
        /// </summary>
        [SilentProperty]
        public System.Windows.Input.ICommand EditGarageCommand
        {
            get { return editGarageCommand ?? (editGarageCommand = new Commands.CommandHandler(() => ExecuteEditGarageCommand(), () => true)); }
        }

        /// <summary>
        /// Edit the garage
        /// </summary>
        private void ExecuteEditGarageCommand()
        {
            try
            {
                // The popup is hidden before the modal dialog opens, and the dialog's result is
                // ignored.
                IsGaragePopupVisible = false;
                var window = new GarageEditDialogView { Owner = MainViewModel.GetMainWindow() };
                var vm = new GarageEditDialogViewModel(MainViewModel.Current);
                window.DataContext = vm;
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"GarageViewModel.ExecuteEditGarageCommand failed: {ex}", "Error");
            }
        }

        #region IPopupCommandProvider interface

        /// <summary>
        /// The command to close the popup
        /// </summary>
        private System.Windows.Input.ICommand closePopupCommand;

        /// <summary>
        /// Returns the command to close the popup
        /// </summary>
        [SilentProperty]
        public System.Windows.Input.ICommand ClosePopupCommand
        {
            get { return closePopupCommand ?? (closePopupCommand = new Commands.CommandHandler(() => ExecuteClosePopupCommand(), () => true)); }
        }

        /// <summary>
        /// Close the popup
        /// </summary>
        private void ExecuteClosePopupCommand()
        {
            // Closing only hides the popup and leaves the selection as it is.
            IsGaragePopupVisible = false;
        }

        /// <summary>
        /// The command to open the online help pages
        /// </summary>
        private System.Windows.Input.ICommand openOnlineHelpCommand;

        /// <summary>
        /// Returns the command to open the online help pages
        /// </summary>
        [SilentProperty]
        public System.Windows.Input.ICommand OpenOnlineHelpCommand
        {
            // The help command is disabled while offline mode is active.
            get { return openOnlineHelpCommand ?? (openOnlineHelpCommand = new Commands.CommandHandler(() => ExecuteOpenOnlineHelpCommand(), () => !MainViewModel.Current.IsOfflineModeActive)); }
        }

        /// <summary>
        /// Open the online help pages
        /// </summary>
        private void ExecuteOpenOnlineHelpCommand()
        {
            // The popup is hidden before the help topic is shown.
            IsGaragePopupVisible = false;
            HelpManager.DisplayHelpTopic("http://www.routeplanner-help.example/garage");
        }

        #endregion IPopupCommandProvider interface

        /// <summary>
        /// Export all data
        /// </summary>
        internal void ExportAll()
        {
            try
            {
                // Export goes to a Garage folder inside the sync directory from the settings.
                // Existing top-level files there are deleted first, but the Icons subfolder is
                // kept and overwritten below.
                var directory = Path.Combine(DorsaTia.Properties.Settings.Default.SynchronizeAllDirectory, "Garage");
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                else
                {
                    foreach (var f in Directory.GetFiles(directory).ToList())
                    {
                        File.Delete(f);
                    }
                }

                // Only top-level garage files are copied, and existing targets are overwritten.
                foreach (var f in Directory.GetFiles(PathHelper.GetGarageFolder()).ToList())
                {
                    var target = Path.Combine(directory, Path.GetFileName(f));
                    File.Copy(f, target, true);
                }

                // Icons go to a subfolder of the export folder, created when it is missing, and
                // same-named icons are overwritten.
                directory = Path.Combine(directory, "Icons");
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                foreach (var f in Directory.GetFiles(PathHelper.GetGarageIconsFolder()).ToList())
                {
                    var target = Path.Combine(directory, Path.GetFileName(f));
                    File.Copy(f, target, true);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"GarageViewModel.ExportAll failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Import a folder with all garage data
        /// </summary>
        internal void ImportAll(string importAllDirectory)
        {
            // The GUID is captured before anything changes, because assigning null below also
            // clears the GUID stored in the settings.
            var selectedVehicleGUID = SelectedVehicle?.GUID;

            try
            {
                if (!Directory.Exists(importAllDirectory))
                {
                    // Returning inside the try still runs the finally block, so the garage is
                    // reloaded even when the import folder is missing.
                    return;
                }

                // The list and the selection are reset before the files are copied. The finally
                // block rebuilds both.
                Vehicles.Clear();
                SelectedVehicle = null;

                foreach (var f in Directory.GetFiles(importAllDirectory).ToList())
                {
                    var target = Path.Combine(PathHelper.GetGarageFolder(), Path.GetFileName(f));
                    try
                    {
                        // Garage files are overwritten. A failure on one file is ignored, and the
                        // copying continues with the next file.
                        File.Copy(f, target, true);
                    }
                    catch (Exception)
                    {
                    }
                }

                importAllDirectory = Path.Combine(importAllDirectory, "Icons");
                if (!Directory.Exists(importAllDirectory))
                {
                    // Without an Icons subfolder, the method returns early, and the finally block
                    // still reloads.
                    return;
                }

                foreach (var f in Directory.GetFiles(importAllDirectory).ToList())
                {
                    var target = Path.Combine(PathHelper.GetGarageIconsFolder(), Path.GetFileName(f));
                    try
                    {
                        // Icons are copied without overwriting. An icon that already exists keeps
                        // its current file, and the resulting exception is ignored.
                        File.Copy(f, target, false);
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"GarageViewModel.ImportAll failed: {ex}", "Error");
            }
            finally
            {
                // The list is rebuilt from the garage folder, whether the import succeeded, failed
                // or returned early.
                Reload();

                if (!string.IsNullOrEmpty(selectedVehicleGUID))
                {
                    // The previous selection is restored by GUID. If that vehicle no longer
                    // exists, null is assigned, so the next read falls back to the first vehicle.
                    SelectedVehicle = Vehicles.FirstOrDefault(v => v.GUID == selectedVehicleGUID);
                }
            }
        }

        #region Commands

        /// <summary>
        /// The command to restore the factory default settings
        /// </summary>
        private System.Windows.Input.ICommand restoreFactoryDefaultsCommand;

        /// <summary>
        /// Returns the command to restore the factory default settings
        /// </summary>
        public System.Windows.Input.ICommand RestoreFactoryDefaultsCommand
        {
            // Unlike most commands here, this property has no SilentProperty attribute.
            get { return restoreFactoryDefaultsCommand ?? (restoreFactoryDefaultsCommand = new Commands.CommandHandler(() => ExecuteRestoreFactoryDefaultsCommand(), () => true)); }
        }

        /// <summary>
        /// Request restoring the factory default settings
        /// </summary>
        private void ExecuteRestoreFactoryDefaultsCommand()
        {
            // This command only sends the request message, and the restore itself is handled by
            // whichever receiver is registered for RestoreFactorySettingsMessage.
            Messenger.Default.Send(new RestoreFactorySettingsMessage());
        }

        #endregion Commands
        #endregion Internal
    }
}
