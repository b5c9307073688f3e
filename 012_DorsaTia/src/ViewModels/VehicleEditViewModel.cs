/*
 * Backs a vehicle editing dialog and provides the fixed, localized lists of vehicle and fuel types
 * it offers. The vehicle passed in is edited directly, so every change to type, fuel or pictures
 * lands on that object at once. The type and fuel properties translate between enum values bound
 * in the view and the shared type objects held by the vehicle, and a missing object reads as
 * Undefined. Icons are listed lazily from the garage icon and garage folders. Pictures are copied
 * into the garage folder, recorded in the vehicle's Pictures list and shown through its gallery.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Newtonsoft.Json;
using DorsaTia.Commands;

namespace DorsaTia.ViewModels
{
    public class VehicleEditViewModel : ViewModelBase
    {
        public VehicleEditViewModel(VehicleViewModel vehicle)
        {
            this.Vehicle = vehicle;
        }

        /// <summary>
        /// Cached icon list. Null means Vehicles rebuilds it from disk on its next read.
        /// </summary>
        private IconListViewModel vehicles = null;
        private IconListItem selectedVehicle = null;

        public VehicleViewModel Vehicle
        {
            get;
        }

        /// <summary>
        /// Returns a new filtered list on every read that holds only types above Undefined, so the
        /// blank entry is never offered.
        /// </summary>
        public List<VehicleTypeViewModel> VehicleTypes =>
            VehicleTypeViewModel.VehicleTypes.Where(t => t.Type > VehicleTypeEnum.Undefined).ToList();

        /// <summary>
        /// Bridges the enum bound in the view and the shared VehicleTypeViewModel object stored on
        /// the vehicle.
        /// </summary>
        public VehicleTypeEnum VehicleType
        {
            get
            {
                if (this.Vehicle != null && this.Vehicle.VehicleType != null)
                {
                    return this.Vehicle.VehicleType.Type;
                }

                // A missing vehicle or a missing type object reads as Undefined.
                return VehicleTypeEnum.Undefined;
            }
            set
            {
                // Looks the value up in the shared list. A value that is not listed there yields
                // null, and the getter then reports Undefined.
                this.Vehicle.VehicleType = VehicleTypeViewModel.VehicleTypes.FirstOrDefault(t => t.Type == value);
                this.OnPropertyChanged(nameof(this.VehicleType));
            }
        }

        public List<FuelTypeViewModel> FuelTypes =>
            FuelTypeViewModel.FuelTypes.Where(t => t.Type > FuelTypeEnum.Undefined).ToList();

        public FuelTypeEnum FuelType
        {
            get
            {
                if (this.Vehicle != null && this.Vehicle.FuelType != null)
                {
                    return this.Vehicle.FuelType.Type;
                }

                return FuelTypeEnum.Undefined;
            }
            set
            {
                // FuelTypeEnum.Hybrid is not in FuelTypes, so setting it stores null on the
                // vehicle and FuelType then reads back as Undefined.
                this.Vehicle.FuelType = FuelTypeViewModel.FuelTypes.FirstOrDefault(t => t.Type == value);
                this.OnPropertyChanged(nameof(this.FuelType));
            }
        }

        public IconListViewModel Vehicles
        {
            get
            {
                // Built once per cache reset. It takes the .png files from the garage icon folder
                // in path order, then every .png in the garage folder. AddPictureCommand copies
                // pictures into the garage folder too, so a picture saved as .png also shows up in
                // this list.
                if (this.vehicles == null)
                {
                    string folder = Helpers.PathHelper.GetGarageIconsFolder();

                    this.vehicles = new IconListViewModel();

                    var files = Directory.EnumerateFiles(folder)
                         .Where(f => f.EndsWith(".png", StringComparison.InvariantCultureIgnoreCase))
                         .OrderBy(f => f);

                    foreach (var file in files)
                    {
                        // Skips a path that is already listed, compared as an exact string.
                        if (!this.vehicles.Items.Any(s => s.Icon == file))
                        {
                            this.vehicles.Items.Add(new IconListItem(file, System.IO.Path.GetFileNameWithoutExtension(file)));
                        }
                    }

                    var extraFiles = Directory.EnumerateFiles(Helpers.PathHelper.GetGarageFolder())
                    .Where(f => f.EndsWith(".png", StringComparison.InvariantCultureIgnoreCase))
                    .OrderBy(f => f);

                    foreach (var file in extraFiles)
                    {
                        this.vehicles.Items.Add(new IconListItem(file, System.IO.Path.GetFileNameWithoutExtension(file)));
                    }
                }

                return this.vehicles;
            }
        }

        public IconListItem SelectedVehicle
        {
            get => this.selectedVehicle;
            set => this.SetProperty(ref this.selectedVehicle, value, nameof(this.SelectedVehicle));
        }

        /// <summary>
        /// Passes through the main window's routing profiles list so the dialog can bind to it.
        /// </summary>
        public RoutingProfilesViewModel RoutingProfilesViewModel => MainViewModel.Current.RoutingOptionsViewModel.RoutingProfilesViewModel;

        /// <summary>
        /// Each command is created on the first read of its property and reused afterwards.
        /// </summary>
        private ICommand addIconCommand = null;
        private ICommand addPictureCommand = null;
        private ICommand removePictureCommand = null;
        private ICommand removeAllPicturesCommand = null;

        public ICommand AddIconCommand
        {
            get
            {
                return this.addIconCommand ?? (this.addIconCommand = new CommandHandler(() => this.ExecuteAddIconCommand(),
                    () =>
                    {
                        return true;
                    }));
            }
        }

        /// <summary>
        /// Lets the user pick one file, starting in the icon folder. The file is copied into the
        /// garage icon folder, overwriting a file of the same name, and that folder is the first
        /// one Vehicles scans. Exceptions end in an error message box.
        /// </summary>
        private void ExecuteAddIconCommand()
        {
            try
            {
                var dlg = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog
                {
                    Title = Properties.Resources.Text_SelectLogo,
                    DefaultExtension = ".png",
                    IsFolderPicker = false,
                    Multiselect = false,
                    InitialDirectory = Helpers.PathHelper.GetIconFolder()
                };

                if (Helpers.CommonDialogHelper.ShowDialog(dlg) == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok
                    && dlg.FileName != null
                    && File.Exists(dlg.FileName))
                {
                    string folder = Helpers.PathHelper.GetIconFolder();

                    string file = System.IO.Path.GetFileName(dlg.FileName);
                    string targetPath = System.IO.Path.Combine(Helpers.PathHelper.GetGarageIconsFolder(), file);

                    File.Copy(dlg.FileName, targetPath, true);

                    // Clearing and dropping the cache and then raising the change makes bindings
                    // read Vehicles again, so the list is rebuilt with the new icon.
                    this.Vehicles.Clear();
                    this.vehicles = null;
                    this.OnPropertyChanged(nameof(this.Vehicles));
                }
            }
            catch (Exception ex)
            {
                CustomControls.MessageBoxEx.Show(ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand AddPictureCommand
        {
            get
            {
                return this.addPictureCommand ?? (this.addPictureCommand = new CommandHandler(() => this.ExecuteAddPictureCommand(),
                    () =>
                    {
                        return true;
                    }));
            }
        }

        /// <summary>
        /// Copies each chosen picture into the garage folder, adds the path of the copy to the
        /// vehicle's Pictures, and then refreshes the gallery once for the whole batch. The folder
        /// of the first chosen file is saved in the settings as the start folder for the next pick.
        /// </summary>
        private void ExecuteAddPictureCommand()
        {
            try
            {
                var dlg = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog
                {
                    Title = Properties.Resources.Text_SelectAPicture,
                    DefaultExtension = ".jpg",
                    IsFolderPicker = false,
                    Multiselect = true,
                    InitialDirectory = Helpers.PathHelper.GetDirectoryOrDefault(Properties.Settings.Default.LastJpgFolder)
                };

                if (Helpers.CommonDialogHelper.ShowDialog(dlg) == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok && dlg.FileNames != null && dlg.FileNames.Any())
                {
                    Properties.Settings.Default.LastJpgFolder = System.IO.Path.GetDirectoryName(dlg.FileNames.First());
                    Properties.Settings.Default.Save();

                    foreach (var pictureFile in dlg.FileNames)
                    {
                        var targetFileName = System.IO.Path.Combine(Helpers.PathHelper.GetGarageFolder(), System.IO.Path.GetFileName(pictureFile));

                        // An existing file with the same name is reused only when it holds the
                        // same picture; otherwise the copy gets a free name with a number added.
                        for (int i = 1; File.Exists(targetFileName) && !File.ReadAllBytes(targetFileName).SequenceEqual(File.ReadAllBytes(pictureFile)); i++)
                        {
                            // Worked case: the user picks 'van.jpg', the garage holds a different
                            // 'van.jpg' and an identical 'van_1.jpg'. The loop tries 'van_1.jpg',
                            // finds equal bytes and stops, so 'van_1.jpg' is used. Each try reads
                            // both files in full.
                            targetFileName = System.IO.Path.Combine(Helpers.PathHelper.GetGarageFolder(), System.IO.Path.GetFileNameWithoutExtension(pictureFile) + "_" + i + System.IO.Path.GetExtension(pictureFile));
                        }

                        // The copy runs only when the loop ended on an unused name. A matching
                        // existing file is reused as it is.
                        if (!File.Exists(targetFileName))
                        {
                            File.Copy(pictureFile, targetFileName, true);
                        }

                        // The path is added even when an existing file was reused.
                        this.Vehicle.Pictures.Add(targetFileName);
                    }

                    this.Vehicle.RefreshGallery();
                }
            }
            catch (Exception ex)
            {
                CustomControls.MessageBoxEx.Show(ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand RemovePictureCommand
        {
            get
            {
                return this.removePictureCommand ?? (this.removePictureCommand = new CommandHandler(() => this.ExecuteRemovePictureCommand(),
                    () =>
                    {
                        return true;
                    }));
            }
        }

        private void ExecuteRemovePictureCommand()
        {
            this.RemoveSelectedPictureFromVehicle(false);
        }

        /// <summary>
        /// Removes the gallery's selected image from the gallery. When that image is a BitmapImage
        /// loaded from a URI, it also removes the first Pictures entry whose path equals the URI's
        /// local path. Only the lists change here, and no file is deleted.
        /// </summary>
        private void RemoveSelectedPictureFromVehicle(bool deleteSource)
        {
            try
            {
                // Nothing happens when there is no vehicle, no gallery, no image list or no
                // selected image.
                if (this.Vehicle != null && this.Vehicle.Gallery != null && this.Vehicle.Gallery.Images != null)
                {
                    var image = this.Vehicle.Gallery.SelectedImage;

                    if (image != null)
                    {
                        if (this.Vehicle.Gallery.Images.Contains(image))
                        {
                            this.Vehicle.Gallery.Images.Remove(image);
                        }

                        if (image is System.Windows.Media.Imaging.BitmapImage)
                        {
                            var uri = ((System.Windows.Media.Imaging.BitmapImage)image).UriSource;

                            if (uri != null)
                            {
                                // The comparison ignores case, so 'Van.JPG' and 'van.jpg' count as
                                // the same file.
                                var pictureFile = this.Vehicle.Pictures.FirstOrDefault(p => p.Equals(uri.LocalPath, StringComparison.InvariantCultureIgnoreCase));

                                if (pictureFile != null)
                                {
                                    this.Vehicle.Pictures.Remove(pictureFile);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomControls.MessageBoxEx.Show(ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand RemoveAllPicturesCommand
        {
            get
            {
                return this.removeAllPicturesCommand ?? (this.removeAllPicturesCommand = new CommandHandler(() => this.ExecuteRemoveAllPicturesCommand(),
                    () =>
                    {
                        return true;
                    }));
            }
        }

        /// <summary>
        /// Empties both the stored paths and the displayed gallery so they stay in step. The copied
        /// files remain in the garage folder.
        /// </summary>
        private void ExecuteRemoveAllPicturesCommand()
        {
            this.Vehicle.Pictures.Clear();
            this.Vehicle.Gallery.Clear();
        }
    }

    /// <summary>
    /// Localized fuel choices, with one shared instance for each listed fuel type.
    /// </summary>
    public class FuelTypeViewModel : ViewModelBase
    {
        /// <summary>
        /// Static cache behind FuelTypes, filled on its first read.
        /// </summary>
        private static List<FuelTypeViewModel> vehicleTypes = null;
        private FuelTypeEnum type;
        private string name;

        public static List<FuelTypeViewModel> FuelTypes
        {
            get
            {
                if (vehicleTypes == null)
                {
                    vehicleTypes = new List<FuelTypeViewModel>();

                    // Undefined is listed first with an empty name, and
                    // VehicleEditViewModel.FuelTypes filters it out. Hybrid is not added to this
                    // list.
                    vehicleTypes.Add(new FuelTypeViewModel(FuelTypeEnum.Undefined));
                    vehicleTypes.Add(new FuelTypeViewModel(FuelTypeEnum.Gasoline));
                    vehicleTypes.Add(new FuelTypeViewModel(FuelTypeEnum.Diesel));
                    vehicleTypes.Add(new FuelTypeViewModel(FuelTypeEnum.Propane));
                    vehicleTypes.Add(new FuelTypeViewModel(FuelTypeEnum.Electric));
                }

                return vehicleTypes;
            }
        }

        public FuelTypeViewModel(FuelTypeEnum type)
        {
            this.Type = type;

            // Sets Name from the resources for the given type. Undefined gets an empty name, while
            // Hybrid and any other value keep a null Name.
            switch (this.Type)
            {
                case FuelTypeEnum.Undefined:
                    this.Name = string.Empty;
                    break;

                case FuelTypeEnum.Gasoline:
                    this.Name = Properties.Resources.Text_Gasoline;
                    break;

                case FuelTypeEnum.Diesel:
                    this.Name = Properties.Resources.Text_Diesel;
                    break;

                case FuelTypeEnum.Propane:
                    this.Name = Properties.Resources.Text_Propane;
                    break;

                case FuelTypeEnum.Electric:
                    this.Name = Properties.Resources.Text_Electric;
                    break;

                case FuelTypeEnum.Hybrid:
                    break;

                default:
                    break;
            }
        }

        public FuelTypeEnum Type
        {
            get => this.type;
            set => this.SetProperty(ref this.type, value, nameof(this.Type));
        }

        /// <summary>
        /// Name is left out of JSON, so only Type is stored. The text comes from the resources when
        /// an instance is constructed.
        /// </summary>
        [JsonIgnore()]
        public string Name
        {
            get => this.name;
            set => this.SetProperty(ref this.name, value, nameof(this.Name));
        }
    }

    /// <summary>
    /// Follows the same pattern as FuelTypeViewModel, for vehicle kinds.
    /// </summary>
    public class VehicleTypeViewModel : ViewModelBase
    {
        private static List<VehicleTypeViewModel> vehicleTypes = null;
        private VehicleTypeEnum type;
        private string name;

        /// <summary>
        /// Built on the first read: Undefined first, then the eight kinds from walking to truck,
        /// each with a localized name.
        /// </summary>
        public static List<VehicleTypeViewModel> VehicleTypes
        {
            get
            {
                if (vehicleTypes == null)
                {
                    vehicleTypes = new List<VehicleTypeViewModel>();

                    vehicleTypes.Add(new VehicleTypeViewModel(VehicleTypeEnum.Undefined));

                    vehicleTypes.Add(new VehicleTypeViewModel(VehicleTypeEnum.Walking));
                    vehicleTypes.Add(new VehicleTypeViewModel(VehicleTypeEnum.Bicycle));
                    vehicleTypes.Add(new VehicleTypeViewModel(VehicleTypeEnum.Motorbike));
                    vehicleTypes.Add(new VehicleTypeViewModel(VehicleTypeEnum.Car));
                    vehicleTypes.Add(new VehicleTypeViewModel(VehicleTypeEnum.Van));
                    vehicleTypes.Add(new VehicleTypeViewModel(VehicleTypeEnum.RV));
                    vehicleTypes.Add(new VehicleTypeViewModel(VehicleTypeEnum.Bus));
                    vehicleTypes.Add(new VehicleTypeViewModel(VehicleTypeEnum.Truck));
                }

                return vehicleTypes;
            }
        }

        public VehicleTypeViewModel(VehicleTypeEnum type)
        {
            this.Type = type;

            // Motorbike takes its text from the Text_Motorcycle resource. An unlisted value leaves
            // Name null.
            switch (this.Type)
            {
                case VehicleTypeEnum.Undefined:
                    this.Name = string.Empty;
                    break;

                case VehicleTypeEnum.Walking:
                    this.Name = Properties.Resources.Text_Walking;
                    break;

                case VehicleTypeEnum.Bicycle:
                    this.Name = Properties.Resources.Text_Bicycle;
                    break;

                case VehicleTypeEnum.Motorbike:
                    this.Name = Properties.Resources.Text_Motorcycle;
                    break;

                case VehicleTypeEnum.Car:
                    this.Name = Properties.Resources.Text_Car;
                    break;

                case VehicleTypeEnum.Van:
                    this.Name = Properties.Resources.Text_Van;
                    break;

                case VehicleTypeEnum.RV:
                    this.Name = Properties.Resources.Text_RV;
                    break;

                case VehicleTypeEnum.Bus:
                    this.Name = Properties.Resources.Text_Bus;
                    break;

                case VehicleTypeEnum.Truck:
                    this.Name = Properties.Resources.Text_Truck;
                    break;

                default:
                    break;
            }
        }

        public VehicleTypeEnum Type
        {
            get => this.type;
            set => this.SetProperty(ref this.type, value, nameof(this.Type));
        }

        /// <summary>
        /// Excluded from JSON in the same way as FuelTypeViewModel.Name, so only Type is written.
        /// </summary>
        [JsonIgnore()]
        public string Name
        {
            get => this.name;
            set => this.SetProperty(ref this.name, value, nameof(this.Name));
        }
    }
}
