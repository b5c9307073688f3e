/*
 * Drives a POI import window: the user picks files of one format (CSV, GeoJSON, KAK, GPX, KML/KMZ
 * or GPI), previews points from the selected file, then imports every listed file into the
 * database. A change notification for CurrentImportFile reaches the OnPropertyChanged override,
 * which runs the preview matching FileType. Previews fill POIPreview, and StartImportCommand can
 * run only while it holds items. Previews and imports share the chosen POIType and POICategory,
 * the enrichment flags and, for CSV, one CsvColumnSelectorViewModel. Long steps clear
 * IsViewEnabled and report to ProgressInfoManager under an instance name equal to the running
 * method's name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight.Messaging;
using GeoJSON.Net.Feature;
using Microsoft.Win32;
using Newtonsoft.Json;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Routing;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// BeforeClose and OnViewClosed below override hooks of ViewModelBase, and IWindowPersistance
    /// lets the window position be stored under PersistanceName when the window closes.
    /// </summary>
    public class POIImportViewModel : ViewModelBase, IWindowPersistance
    {
        /// <summary>
        /// Backing store for ImportFiles, created on first access and never reassigned, so a bound
        /// list keeps seeing the same collection after Clear and Add.
        /// </summary>
        private ObservableCollection<ImportFile> importFiles;
        /// <summary>
        /// The file whose points are previewed; a change notification for it starts a preview
        /// through OnPropertyChanged.
        /// </summary>
        private ImportFile currentImportFile;
        /// <summary>
        /// Backing store for POIPreview; emptied at the start of each preview and whenever new
        /// files are picked through an open command.
        /// </summary>
        private ObservableCollection<PoiViewModel> poiPreview;
        /// <summary>
        /// False while a preview or import runs; every method here that sets it false sets it back
        /// to true in a finally block.
        /// </summary>
        private bool isViewEnabled;
        private POIImportFileTypeEnum fileType;
        private bool isValidateAddressEnabled;
        /// <summary>
        /// Free-form hashtags, handed unchanged to every per-file import call, whether local or in
        /// POIHelper.
        /// </summary>
        private String customHashtags;
        private bool isValidateElevationEnabled;
        private bool isValidateRoadEnabled;
        private bool isFindStreetSideImagesEnabled;
        /// <summary>
        /// A single column selector used by both the CSV preview and the CSV import; each parses
        /// its file's lines into it with ParseCSVRecords and then builds POIs from its CsvRecords
        /// with GetPOI.
        /// </summary>
        private CsvColumnSelectorViewModel csvColumnSelectorViewModel;
        /// <summary>
        /// Selected type and category; a null value means nothing is chosen yet, and the POIType
        /// and POICategory getters then try the managers' last selections.
        /// </summary>
        private POIType poiType;
        private POICategory poiCategory;
        private bool isPOIImagePreviewVisible;
        /// <summary>
        /// Path of the image shown in the preview overlay; its setter drops the cached bitmap held
        /// in currentPOIImagePreview.
        /// </summary>
        private string currentPOIImagePreviewFilename;
        /// <summary>
        /// Bitmap cache for the overlay, filled lazily by CurrentPOIImagePreview and reset to null
        /// whenever the filename changes.
        /// </summary>
        private BitmapSource currentPOIImagePreview;
        #region IWindowPersistance Members
        /// <summary>
        /// Keyed by the window title, which yields null while no view is attached.
        /// </summary>
        string IWindowPersistance.PersistanceName => View?.Title;

        /// <summary>
        /// Set by whoever opens the window; ExecuteStartImportCommand calls CloseAction after the
        /// import loop and ExecuteCancelCommand calls CancelAction, neither checking for null
        /// first, so both must be assigned before those commands run.
        /// </summary>
        public Action CloseAction { get; set; }
        public Action CancelAction { get; set; }

        public MainViewModel MainViewModel { get; }
        #endregion IWindowPersistance Members

        #region Constructors
        /// <summary>
        /// FileType is assigned first because ReadImportFiles sets CurrentImportFile, and any
        /// preview that change starts picks its reader from FileType. With a null defaultPOIType
        /// the POIType getter keeps falling back to the type manager's last selection. An empty
        /// filenames array leaves CurrentImportFile null and the preview list empty.
        /// </summary>
        public POIImportViewModel(MainViewModel mainViewModel, string[] filenames, POIImportFileTypeEnum fileType, POIType defaultPOIType = null)
        {
            this.MainViewModel = mainViewModel;
            this.FileType = fileType;
            ReadImportFiles(filenames);
            if (defaultPOIType != null)
            {
                this.POIType = defaultPOIType;
            }
            IsViewEnabled = true;

            // With keepTargetAlive false the messenger holds only a weak reference to this object,
            // so the registration alone does not keep the view model in memory; OnViewClosed
            // removes it explicitly.
            Messenger.Default.Register<POIDatabaseItemChangedMessage>(this, OnPOIDatabaseItemChanged, keepTargetAlive: false);
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Stores the window position before the base close logic runs.
        /// </summary>
        public override void BeforeClose(object parameter = null)
        {
            PersistWindowPosition();
            base.BeforeClose(parameter);
        }

        /// <summary>
        /// Stops receiving database change messages once the view is gone, then stores the window
        /// position just as BeforeClose does.
        /// </summary>
        protected override void OnViewClosed(object sender, EventArgs e)
        {
            Messenger.Default.Unregister<POIDatabaseItemChangedMessage>(this);
            PersistWindowPosition();
            base.OnViewClosed(sender, e);
        }
        /// <summary>
        /// Mirrors changed database POIs onto the main map while the IsAddPOIsToMapEnabled setting
        /// is on. The POI is looked up by the GUID carried in the message; a GUID with no matching
        /// row is ignored. Any exception is only traced, so nothing propagates out of the messenger
        /// callback.
        /// </summary>
        private void OnPOIDatabaseItemChanged(POIDatabaseItemChangedMessage message)
        {
            try
            {
                if (IsAddPOIsToMapEnabled)
                {
                    var databasePoi = MainViewModel.DB.POIs.FirstOrDefault(p => p.GUID == message.GUID);
                    if (databasePoi != null)
                    {
                        MainViewModel.Map.TryAddPOI(new PoiViewModel(databasePoi));
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"POIImportViewModel.OnPOIDatabaseItemChanged failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Intercepts change notifications. Only CurrentImportFile triggers work: the preview is
        /// chosen by FileType, with KML and KMZ sharing one. Because base.OnPropertyChanged runs
        /// after the awaited preview, listeners learn of the new CurrentImportFile only once the
        /// preview has finished or failed. Every other property, and a FileType none of the
        /// branches matches, is forwarded at once. As an async void method it depends on each
        /// preview catching its own exceptions, which every preview does with an outer try/catch.
        /// </summary>
        public override async void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if ("CurrentImportFile" == propertyName)
            {
                if (POIImportFileTypeEnum.CSV == this.FileType)
                {
                    await UpdatePreviewCSV();
                }
                else if (POIImportFileTypeEnum.GeoJSON == this.FileType)
                {
                    // The GeoJSON preview is synchronous, so there is nothing to await here.
                    UpdatePreviewGeoJSON();
                }
                else if (POIImportFileTypeEnum.KAK == this.FileType)
                {
                    await UpdatePreviewAllanex();
                }
                else if (POIImportFileTypeEnum.GPX == this.FileType)
                {
                    await UpdatePreviewGPX();
                }
                else if (POIImportFileTypeEnum.KML == this.FileType || POIImportFileTypeEnum.KMZ == this.FileType)
                {
                    await UpdatePreviewKML();
                }
                else if (POIImportFileTypeEnum.GPI == this.FileType)
                {
                    await UpdatePreviewGPI();
                }
            }
            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Appends rather than replaces, so the open commands empty ImportFiles before calling it.
        /// The first file becomes current, or null when filenames is empty. No existence check
        /// happens here; the previews and the CSV and KML imports test File.Exists later and skip
        /// missing files.
        /// </summary>
        private void ReadImportFiles(string[] filenames)
        {
            foreach (string filename in filenames)
            {
                this.ImportFiles.Add(new ImportFile(filename));
            }
            this.CurrentImportFile = this.ImportFiles.FirstOrDefault();
        }
        #endregion Methods

        #region Properties
        /// <summary>
        /// Created lazily and never replaced, so bindings always see the same collection instance.
        /// </summary>
        public ObservableCollection<ImportFile> ImportFiles
        {
            get
            {
                if (importFiles == null)
                {
                    importFiles = new ObservableCollection<ImportFile>();
                }
                return importFiles;
            }
        }

        public ImportFile CurrentImportFile
        {
            get
            {
                return currentImportFile;
            }
            set
            {
                SetProperty(ref currentImportFile, value);
            }
        }

        /// <summary>
        /// Points produced by the last preview; StartImportCommand can execute only while this
        /// holds at least one item.
        /// </summary>
        public ObservableCollection<PoiViewModel> POIPreview
        {
            get
            {
                if (poiPreview == null)
                {
                    poiPreview = new ObservableCollection<PoiViewModel>();
                }
                return poiPreview;
            }
        }

        /// <summary>
        /// Bound to enable or disable the window's controls; previews and imports set it false
        /// while they work.
        /// </summary>
        public bool IsViewEnabled
        {
            get
            {
                return isViewEnabled;
            }
            set
            {
                SetProperty(ref isViewEnabled, value);
            }
        }

        /// <summary>
        /// Also raises IsCsvImportEnabled, which is computed from FileType and has no setter of its
        /// own to raise it.
        /// </summary>
        public POIImportFileTypeEnum FileType
        {
            get
            {
                return fileType;
            }
            set
            {
                SetProperty(ref fileType, value);
                OnPropertyChanged(nameof(IsCsvImportEnabled));
            }
        }

        public bool IsCsvImportEnabled
        {
            get
            {
                return this.FileType == POIImportFileTypeEnum.CSV;
            }
        }

        /// <summary>
        /// A per-window flag that starts false, unlike the settings-backed toggles below; previews
        /// use it to look up an address per point, and imports pass it on.
        /// </summary>
        public bool IsValidateAddressEnabled
        {
            get
            {
                return isValidateAddressEnabled;
            }
            set
            {
                SetProperty(ref isValidateAddressEnabled, value);
            }
        }

        /// <summary>
        /// Read and written straight through Settings.Default, so the value is shared with any
        /// other code using the same setting; the setter raises no change notification. The next
        /// four toggles work the same way.
        /// </summary>
        public bool IsCopyPOITypesToHashtagsEnabled
        {
            get
            {
                return Settings.Default.IsCopyPOITypesToHashtagsEnabled;
            }
            set
            {
                Settings.Default.IsCopyPOITypesToHashtagsEnabled = value;
            }
        }

        public bool IsCopyPOICategoriesToHashtagsEnabled
        {
            get
            {
                return Settings.Default.IsCopyPOICategoriesToHashtagsEnabled;
            }
            set
            {
                Settings.Default.IsCopyPOICategoriesToHashtagsEnabled = value;
            }
        }

        public bool IsCopyFilenamesToHashtagsEnabled
        {
            get
            {
                return Settings.Default.IsCopyFilenamesToHashtagsEnabled;
            }
            set
            {
                Settings.Default.IsCopyFilenamesToHashtagsEnabled = value;
            }
        }

        public string CustomHashtags
        {
            get
            {
                return customHashtags;
            }
            set
            {
                SetProperty(ref customHashtags, value);
            }
        }

        public bool IsSkipDuplicatePOIsEnabled
        {
            get
            {
                return Settings.Default.IsSkipDuplicatePOIsEnabled;
            }
            set
            {
                Settings.Default.IsSkipDuplicatePOIsEnabled = value;
            }
        }

        /// <summary>
        /// Checked by OnPOIDatabaseItemChanged each time a database change message arrives.
        /// </summary>
        public bool IsAddPOIsToMapEnabled
        {
            get
            {
                return Settings.Default.IsAddPOIsToMapEnabled;
            }
            set
            {
                Settings.Default.IsAddPOIsToMapEnabled = value;
            }
        }

        /// <summary>
        /// Previews fetch an elevation for each point while this is set; imports pass the flag on.
        /// </summary>
        public bool IsValidateElevationEnabled
        {
            get
            {
                return isValidateElevationEnabled;
            }
            set
            {
                SetProperty(ref isValidateElevationEnabled, value);
            }
        }

        /// <summary>
        /// Previews snap each point to a road and write the result into its Comment through
        /// ProcessSnappedPoint; imports pass the flag on.
        /// </summary>
        public bool IsValidateRoadEnabled
        {
            get
            {
                return isValidateRoadEnabled;
            }
            set
            {
                SetProperty(ref isValidateRoadEnabled, value);
            }
        }

        /// <summary>
        /// Among previews only the GPX preview fetches street-side images; every import path passes
        /// this flag on to its helper.
        /// </summary>
        public bool IsFindStreetSideImagesEnabled
        {
            get
            {
                return isFindStreetSideImagesEnabled;
            }
            set
            {
                SetProperty(ref isFindStreetSideImagesEnabled, value);
            }
        }

        /// <summary>
        /// Created lazily; the same instance serves every CSV file previewed or imported in this
        /// window.
        /// </summary>
        public CsvColumnSelectorViewModel CsvColumnSelectorViewModel
        {
            get
            {
                if (csvColumnSelectorViewModel == null)
                {
                    csvColumnSelectorViewModel = new CsvColumnSelectorViewModel();
                }
                return csvColumnSelectorViewModel;
            }
        }

        /// <summary>
        /// Fetched from POITypeManager on every read; ExecuteRefreshPOITypesCommand and
        /// RefreshPOITypeList raise this property so bound lists read it again.
        /// </summary>
        public ObservableCollection<POIType> POITypes
        {
            get
            {
                return POITypeManager.Current.GetItemsInludingNullValue();
            }
        }

        /// <summary>
        /// Lazy fallback: while nothing is chosen and the manager is open, the manager's
        /// LastSelectedType is taken and cached in the field, so later changes of that last
        /// selection no longer affect it. If the manager is not open the getter returns null and
        /// tries again on the next read.
        /// </summary>
        public POIType POIType
        {
            get
            {
                if (poiType == null &&
                    POITypeManager.Current.IsOpen)
                {
                    poiType = POITypeManager.Current.LastSelectedType;
                }
                return poiType;
            }
            set
            {
                SetProperty(ref poiType, value);
            }
        }

        public ObservableCollection<POICategory> POICategories
        {
            get
            {
                return POICategoryManager.Current.GetItemsInludingNullValue();
            }
        }

        /// <summary>
        /// Same fallback as POIType, using the category manager's LastSelectedCategory.
        /// </summary>
        public POICategory POICategory
        {
            get
            {
                if (poiCategory == null &&
                    POICategoryManager.Current.IsOpen)
                {
                    poiCategory = POICategoryManager.Current.LastSelectedCategory;
                }
                return poiCategory;
            }
            set
            {
                SetProperty(ref poiCategory, value);
            }
        }

        /// <summary>
        /// Shows or hides the image overlay; ExecutePreviewStreetSideImageCommand sets it true
        /// after choosing the file.
        /// </summary>
        public bool IsPOIImagePreviewVisible
        {
            get
            {
                return isPOIImagePreviewVisible;
            }
            set
            {
                SetProperty(ref isPOIImagePreviewVisible, value);
            }
        }

        public string CurrentPOIImagePreviewFilename
        {
            get
            {
                return currentPOIImagePreviewFilename;
            }
            set
            {
                // Dropping the cached bitmap and raising CurrentPOIImagePreview makes bindings
                // load the new file on their next read.
                SetProperty(ref currentPOIImagePreviewFilename, value);
                currentPOIImagePreview = null;
                OnPropertyChanged(nameof(CurrentPOIImagePreview));
            }
        }

        /// <summary>
        /// Loads the bitmap once per filename and caches it. OnLoad reads the whole image during
        /// EndInit so the file is not kept open afterwards, IgnoreImageCache stops WPF from reusing
        /// an image loaded earlier for the same URI, and Freeze makes the bitmap immutable and
        /// usable across threads. The existence test uses the filename, while the URI comes from
        /// CachedFileHelper.GetAttachedPicturePath. On any error it traces and returns null,
        /// leaving the cache empty so the next read tries again.
        /// </summary>
        public BitmapSource CurrentPOIImagePreview
        {
            get
            {
                try
                {
                    if (currentPOIImagePreview == null &&
                        !String.IsNullOrEmpty(this.CurrentPOIImagePreviewFilename) &&
                        File.Exists(this.CurrentPOIImagePreviewFilename))
                    {
                        var result = new BitmapImage();
                        result.BeginInit();
                        result.CacheOption = BitmapCacheOption.OnLoad;
                        result.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                        var uri = CachedFileHelper.GetAttachedPicturePath(this.CurrentPOIImagePreviewFilename);
                        result.UriSource = new Uri(uri);
                        result.EndInit();
                        result.Freeze();
                        currentPOIImagePreview = result;
                    }
                    return currentPOIImagePreview;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"POIImportViewModel.CurrentPOIImagePreview failed: {ex}", "Error");
                }
                return null;
            }
        }
        #endregion Properties

        #region RefreshPOITypesCommand
        /// <summary>
        /// Each command is created on first read and cached in its field, so bindings always
        /// receive the same instance; every command below follows this pattern.
        /// </summary>
        public ICommand RefreshPOITypesCommand
        {
            get
            {
                return refreshPOITypesCommand ?? (refreshPOITypesCommand = new CommandHandler(() =>
                {
                    ExecuteRefreshPOITypesCommand();
                }, () => { return true; }));
            }
        }
        private ICommand refreshPOITypesCommand;
        /// <summary>
        /// Reloads the type list and raises POITypes so it is read again; the selected type is left
        /// as is, unlike RefreshPOITypeList below.
        /// </summary>
        public void ExecuteRefreshPOITypesCommand()
        {
            POITypeManager.Current.Refresh();
            this.OnPropertyChanged(nameof(this.POITypes));
        }
        #endregion RefreshPOITypesCommand

        #region RefreshPOICategoriesCommand
        public ICommand RefreshPOICategoriesCommand
        {
            get
            {
                return refreshPOICategoriesCommand ?? (refreshPOICategoriesCommand = new CommandHandler(() =>
                {
                    ExecuteRefreshPOICategoriesCommand();
                }, () => { return true; }));
            }
        }
        private ICommand refreshPOICategoriesCommand;
        /// <summary>
        /// Category counterpart of ExecuteRefreshPOITypesCommand, likewise leaving the selected
        /// category untouched.
        /// </summary>
        public void ExecuteRefreshPOICategoriesCommand()
        {
            POICategoryManager.Current.Refresh();
            this.OnPropertyChanged(nameof(this.POICategories));
        }
        #endregion RefreshPOICategoriesCommand

        #region OpenPOIFilesInCSVFormat
        /// <summary>
        /// Can execute only while FileType is CSV; the GeoJSON and KAK open commands below apply
        /// the same check for their own formats.
        /// </summary>
        public ICommand OpenPOIFilesInCSVFormat
        {
            get
            {
                return openPOIFilesInCSVFormat ?? (openPOIFilesInCSVFormat = new CommandHandler(() =>
                {
                    ExecuteOpenPOIFilesInCSVFormat();
                }, () => { return this.FileType == POIImportFileTypeEnum.CSV; }));
            }
        }
        private ICommand openPOIFilesInCSVFormat;
        /// <summary>
        /// Replaces the file list with files picked in a multi-select dialog that starts in the
        /// main view model's last GPX data folder, or a default folder from PathHelper.
        /// </summary>
        public void ExecuteOpenPOIFilesInCSVFormat()
        {
            var openFileDialog = new OpenFileDialog
            {
                Title = Resources.Text_SelectGpxFilesToOpen,
                Filter = Resources.Filter_GarminPOIsCsv,
                DefaultExt = "csv",
                CheckFileExists = true,
                CheckPathExists = true,
                ShowReadOnly = true,
                Multiselect = true,
                InitialDirectory = PathHelper.GetDirectoryOrDefault(this.MainViewModel.LastGpxDataFolder),
            };

            // Both lists are emptied before the dialog opens, so cancelling it leaves no files and
            // no preview; on OK, ReadImportFiles makes the first picked file current.
            this.ImportFiles.Clear();
            this.POIPreview.Clear();
            if (CommonDialogHelper.ShowDialog(openFileDialog) == true)
            {
                ReadImportFiles(openFileDialog.FileNames);
            }
        }
        #endregion OpenPOIFilesInCSVFormat

        #region CreatePOITypesCommand
        public ICommand CreatePOITypesCommand
        {
            get
            {
                return createPOITypesCommand ?? (createPOITypesCommand = new CommandHandler(() =>
                {
                    ExecuteCreatePOITypesCommand();
                }, () => { return true; }));
            }
        }
        private ICommand createPOITypesCommand;
        /// <summary>
        /// Creates one POI type per import file, named after the file without its extension, and
        /// skips names that already exist: files Fuel.csv and Parking.csv with an existing type
        /// Fuel yield only a new type Parking. The thumbnail's file name is stored on the type,
        /// changes are saved per file, and only then is the icon added through POIIconManager. An
        /// exception ends the loop and is traced; types saved before it remain, and the manager
        /// refresh is skipped.
        /// </summary>
        public void ExecuteCreatePOITypesCommand()
        {
            try
            {
                foreach (var importFile in this.ImportFiles)
                {
                    if (!this.MainViewModel.DB.POITypes.Any(t => t.Name == importFile.FilenameWithoutExtension))
                    {
                        var poiType = this.MainViewModel.DB.POITypes.Create();
                        poiType.Name = importFile.FilenameWithoutExtension;
                        if (importFile.HasThumbnail)
                        {
                            poiType.ThumbnailName = Path.GetFileName(importFile.Thumbnail);
                        }
                        this.MainViewModel.DB.POITypes.Add(poiType);
                        // Because each type is saved before the next file is checked, a second
                        // file with the same base name, such as Fuel.gpx after Fuel.csv, finds the
                        // first type in the Any check and is skipped.
                        this.MainViewModel.DB.SaveChanges();
                        if (importFile.HasThumbnail)
                        {
                            POIIconManager.Current.AddIcon(poiType, importFile.Thumbnail);
                        }
                    }
                }
                POITypeManager.Current.Refresh();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"POIImportViewModel.ExecuteCreatePOITypesCommand failed: {ex}", "Error");
            }
        }
        #endregion CreatePOITypesCommand

        #region CreatePOICategoriessCommand
        public ICommand CreatePOICategoriesCommand
        {
            get
            {
                return createPOICategoriesCommand ?? (createPOICategoriesCommand = new CommandHandler(() =>
                {
                    ExecuteCreatePOICategoriesCommand();
                }, () => { return true; }));
            }
        }
        private ICommand createPOICategoriesCommand;
        /// <summary>
        /// Category counterpart of ExecuteCreatePOITypesCommand, with the same naming, per-file
        /// save, thumbnail handling and skipping of existing names.
        /// </summary>
        public void ExecuteCreatePOICategoriesCommand()
        {
            try
            {
                foreach (var importFile in this.ImportFiles)
                {
                    if (!this.MainViewModel.DB.POICategories.Any(t => t.Name == importFile.FilenameWithoutExtension))
                    {
                        var poiCategory = this.MainViewModel.DB.POICategories.Create();
                        poiCategory.Name = importFile.FilenameWithoutExtension;
                        if (importFile.HasThumbnail)
                        {
                            poiCategory.ThumbnailName = Path.GetFileName(importFile.Thumbnail);
                        }
                        this.MainViewModel.DB.POICategories.Add(poiCategory);
                        this.MainViewModel.DB.SaveChanges();
                        if (importFile.HasThumbnail)
                        {
                            POIIconManager.Current.AddIcon(poiCategory, importFile.Thumbnail);
                        }
                    }
                }
                POICategoryManager.Current.Refresh();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"POIImportViewModel.ExecuteCreatePOICategoriesCommand failed: {ex}", "Error");
            }
        }
        #endregion CreatePOICategoriessCommand

        #region OpenPOIFilesInGeoJSONFormat
        public ICommand OpenPOIFilesInGeoJSONFormat
        {
            get
            {
                return openPOIFilesInGeoJSONFormat ?? (openPOIFilesInGeoJSONFormat = new CommandHandler(() =>
                {
                    ExecuteOpenPOIFilesInGeoJSONFormat();
                }, () => { return this.FileType == POIImportFileTypeEnum.GeoJSON; }));
            }
        }
        private ICommand openPOIFilesInGeoJSONFormat;
        /// <summary>
        /// GeoJSON counterpart of the CSV open command: lists are emptied before the dialog, which
        /// starts in the same folder.
        /// </summary>
        public void ExecuteOpenPOIFilesInGeoJSONFormat()
        {
            var openFileDialog = new OpenFileDialog {
                Title = Resources.Title_SelectPOIsToImportGeoJSON,
                Filter = Resources.Filter_POIFilesGeojson,
                DefaultExt = "json",
                CheckFileExists = true,
                CheckPathExists = true,
                ShowReadOnly = true,
                Multiselect = true,
                InitialDirectory = PathHelper.GetDirectoryOrDefault(this.MainViewModel.LastGpxDataFolder),
            };

            this.ImportFiles.Clear();
            this.POIPreview.Clear();
            if (CommonDialogHelper.ShowDialog(openFileDialog) == true)
            {
                ReadImportFiles(openFileDialog.FileNames);
            }
        }
        #endregion OpenPOIFilesInGeoJSONFormat

        #region OpenPOIFilesInKAKFormat
        public ICommand OpenPOIFilesInKAKFormat
        {
            get
            {
                return openPOIFilesInKAKFormat ?? (openPOIFilesInKAKFormat = new CommandHandler(() =>
                {
                    ExecuteOpenPOIFilesInKAKFormat();
                }, () => { return this.FileType == POIImportFileTypeEnum.KAK; }));
            }
        }
        private ICommand openPOIFilesInKAKFormat;
        /// <summary>
        /// KAK counterpart of the CSV open command, with the same clearing and start folder.
        /// </summary>
        public void ExecuteOpenPOIFilesInKAKFormat()
        {
            var openFileDialog = new OpenFileDialog {
                Title = Resources.Title_OpenALLANEXPOIsInKAKFormat,
                Filter = Resources.Filter_ALLANEXKak,
                DefaultExt = "kak",
                CheckFileExists = true,
                CheckPathExists = true,
                ShowReadOnly = true,
                Multiselect = true,
                InitialDirectory = PathHelper.GetDirectoryOrDefault(this.MainViewModel.LastGpxDataFolder),
            };

            this.ImportFiles.Clear();
            this.POIPreview.Clear();
            if (CommonDialogHelper.ShowDialog(openFileDialog) == true)
            {
                ReadImportFiles(openFileDialog.FileNames);
            }
        }
        #endregion OpenPOIFilesInKAKFormat

        #region UpdatePreviewCommand
        public ICommand UpdatePreviewCommand
        {
            get
            {
                // The async lambda awaits the preview; exceptions stay inside the preview methods,
                // which catch their own.
                return updatePreviewCommand ?? (updatePreviewCommand = new CommandHandler(async () =>
                {
                    await ExecuteUpdatePreviewCommand();
                }, () => { return true; }));
            }
        }
        private ICommand updatePreviewCommand;
        /// <summary>
        /// Runs the preview for the current file again, chosen by FileType exactly as in
        /// OnPropertyChanged. For CSV only, an empty preview afterwards shows a message listing
        /// Latitude, Longitude and Name as required properties.
        /// </summary>
        private async Task ExecuteUpdatePreviewCommand()
        {
            if (POIImportFileTypeEnum.CSV == this.FileType)
            {
                await UpdatePreviewCSV();
                if (!this.POIPreview.Any())
                {
                    MessageDialog.Show(View, $"{Resources.Text_MandatoryOfProperties}:" + Environment.NewLine + " - Latitude" + Environment.NewLine + " - Longitude" + Environment.NewLine + " - Name");
                }
            }
            else if (POIImportFileTypeEnum.GeoJSON == this.FileType)
            {
                UpdatePreviewGeoJSON();
            }
            else if (POIImportFileTypeEnum.KAK == this.FileType)
            {
                await UpdatePreviewAllanex();
            }
            else if (POIImportFileTypeEnum.GPX == this.FileType)
            {
                await UpdatePreviewGPX();
            }
            else if (POIImportFileTypeEnum.KML == this.FileType || POIImportFileTypeEnum.KMZ == this.FileType)
            {
                await UpdatePreviewKML();
            }
            else if (POIImportFileTypeEnum.GPI == this.FileType)
            {
                await UpdatePreviewGPI();
            }
        }

        /// <summary>
        /// Builds a CSV preview from the first ten records of the current file. Preview and column
        /// selector are cleared first, so every early return leaves both empty; the view is
        /// disabled before the remaining checks and re-enabled in the outer finally. The file is
        /// read whole with the encoding FileHelper detects and parsed into the column selector. A
        /// preview appears only if some record has more than two columns, so a file whose records
        /// all have two columns shows nothing. Records GetPOI cannot convert are skipped but still
        /// count toward the ten.
        /// </summary>
        private async Task UpdatePreviewCSV()
        {
            try
            {
                this.POIPreview.Clear();
                CsvColumnSelectorViewModel.Clear();
                if (this.CurrentImportFile == null)
                {
                    return;
                }

                IsViewEnabled = false;

                if (this.ImportFiles.Count == 0)
                {
                    return;
                }

                // A file deleted or moved since it was listed ends the preview without a message.
                if (!File.Exists(this.CurrentImportFile.Pathname))
                {
                    return;
                }

                var encoding = FileHelper.GetEncoding(this.CurrentImportFile.Pathname);
                var records = File.ReadAllLines(this.CurrentImportFile.Pathname, encoding);
                // An empty file gives an error message instead of a silently empty preview.
                if (records == null || records.Length == 0)
                {
                    MessageBoxEx.Show(Resources.Error_CSVFileEmpty, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                try
                {
                    var waypointResolver = new WayPointResolver();
                    CsvColumnSelectorViewModel.ParseCSVRecords(records);
                    if (CsvColumnSelectorViewModel.CsvRecords.Any(s => s.ColumnCount > 2))
                    {
                        // The progress range 0 to 10 matches Take(10). The progress window is
                        // owned by this view, or by MainViewModel.Parent while View is null.
                        ProgressInfoManager.Current.Open(this.View ?? this.MainViewModel.Parent, 0, 10, 0, Resources.Progress_UpdatingPreview, instanceName: nameof(UpdatePreviewCSV));
                        foreach (var csvRecord in CsvColumnSelectorViewModel.CsvRecords.Take(10))
                        {
                            // Progress advances before the cancel check, so a cancel stops the
                            // loop before the next record is converted.
                            ProgressInfoManager.Current.IncrementProgress(nameof(UpdatePreviewCSV));
                            if (ProgressInfoManager.Current.IsCancellationRequested)
                            {
                                break;
                            }
                            // Called with false here and with true in ImportPOIsFromCSVFile, so
                            // preview and import ask GetPOI for different behaviour through this
                            // flag.
                            var poi = CsvColumnSelectorViewModel.GetPOI(csvRecord, false);
                            if (poi != null)
                            {
                                // Fills type and category from the selected names, the selector's
                                // columns for this record, and the current file name.
                                POIHelper.TryFillTypeAndCategory(poi, POIType?.Name, POICategory?.Name, CsvColumnSelectorViewModel, csvRecord, this.CurrentImportFile.Filename);

                                if (IsValidateAddressEnabled)
                                {
                                    // A null or empty result keeps whatever address the record
                                    // already supplied.
                                    var address = await waypointResolver.TryFindLocationAddressAsync(poi.Location.Latitude, poi.Location.Longitude);
                                    if (!String.IsNullOrEmpty(address))
                                    {
                                        poi.Address = address;
                                    }
                                }

                                if (IsValidateElevationEnabled)
                                {
                                    // Unlike the address, the elevation result is assigned
                                    // unconditionally while the flag is set.
                                    poi.Elevation = await ElevationResolver.GetElevationDataAsync(poi.Location.Latitude, poi.Location.Longitude);
                                }

                                if (IsValidateRoadEnabled)
                                {
                                    var snappedPoint = await WayPointResolver.SnapPointToRoadAsync(poi.Location);
                                    ProcessSnappedPoint(snappedPoint, poi);
                                }

                                poi.CreatePushPin();
                                this.POIPreview.Add(poi);
                            }
                        }
                    }
                }
                finally
                {
                    // Closes the progress window by instance name whether the loop finished,
                    // stopped on cancel or threw.
                    ProgressInfoManager.Current.Close(instanceName: nameof(UpdatePreviewCSV));
                }
            }
            catch (Exception ex)
            {
                // Read or parse errors end the preview with a message; POIs added before the error
                // stay in POIPreview.
                MessageBoxEx.Show(Resources.Message_FailedToUpdatePreview + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                IsViewEnabled = true;
            }
        }

        /// <summary>
        /// Turns a road-snapping result into the POI's Comment. With name Ring Road and speed limit
        /// 50 the comment becomes Ring Road - label: 50 unit, where the label is the speed-limit
        /// resource text and the unit is the AverageDrivingSpeedUnit setting. Without a name but
        /// with a limit only the label part is written; with a name but no limit just the name. A
        /// null result, or one with neither name nor limit, leaves Comment unchanged.
        /// </summary>
        public static void ProcessSnappedPoint(SnappedPoint snappedPoint, PoiViewModel poi)
        {
            if (snappedPoint != null)
            {
                if (!String.IsNullOrEmpty(snappedPoint.Name) &&
                    snappedPoint.SpeedLimit != null)
                {
                    poi.Comment = $"{snappedPoint.Name} - {Resources.Text_SpeedLimit}: {snappedPoint.SpeedLimit} {Settings.Default.AverageDrivingSpeedUnit}";
                }
                else if (String.IsNullOrEmpty(snappedPoint.Name) &&
                    snappedPoint.SpeedLimit != null)
                {
                    poi.Comment = $"{Resources.Text_SpeedLimit}: {snappedPoint.SpeedLimit} {Settings.Default.AverageDrivingSpeedUnit}";
                }
                else if (!String.IsNullOrEmpty(snappedPoint.Name))
                {
                    poi.Comment = snappedPoint.Name ?? "";
                }
            }
        }

        /// <summary>
        /// Builds a GeoJSON preview synchronously from the file's feature collection. Unlike the
        /// other previews, a null CurrentImportFile returns before POIPreview is cleared. Features
        /// are capped at 20 only when address validation is on: a file with 35 features previews 35
        /// without it and 20 with it. An empty file shows the same empty-file resource message as
        /// CSV.
        /// </summary>
        private void UpdatePreviewGeoJSON()
        {
            try
            {
                if (this.CurrentImportFile == null)
                {
                    return;
                }

                IsViewEnabled = false;
                this.POIPreview.Clear();
                if (this.ImportFiles.Count == 0)
                {
                    return;
                }

                if (!File.Exists(this.CurrentImportFile.Pathname))
                {
                    return;
                }

                var content = File.ReadAllText(this.CurrentImportFile.Pathname);
                if (String.IsNullOrEmpty(content))
                {
                    MessageBoxEx.Show(Resources.Error_CSVFileEmpty, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                try
                {
                    // Deserialized with Json.NET into GeoJSON.Net's FeatureCollection; malformed
                    // JSON throws and is reported by the outer catch.
                    var collection = JsonConvert.DeserializeObject<FeatureCollection>(content);
                    var index = 0;
                    var count = collection.Features.Count();
                    if (this.IsValidateAddressEnabled &&
                        collection.Features.Count() > 20)
                    {
                        count = 20;
                    }

                    ProgressInfoManager.Current.Open(this.View ?? this.MainViewModel.Parent, 0, count, 0, Resources.Progress_UpdatingPreview, instanceName: nameof(UpdatePreviewGeoJSON));
                    foreach (var feature in collection.Features.Take(count))
                    {
                        // index++ is a post-increment, so with count 20 the first feature is
                        // reported as 0/20 and the last as 19/20.
                        ProgressInfoManager.Current.ReportProgress($"{Resources.Progress_ProcessingPOI} {index++}/{count}", instanceName: nameof(UpdatePreviewGeoJSON));
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                        {
                            break;
                        }

                        // Only the address flag reaches the GeoJSON conversion; elevation, road
                        // snapping and street-side images are not applied in this preview.
                        var poi = POIHelper.GetPOIFromGeoJSON(feature, POIType?.Name, POICategory?.Name, this.IsValidateAddressEnabled);
                        if (poi != null)
                        {
                            poi.CreatePushPin();
                            POIPreview.Add(poi);
                        }
                    }
                }
                finally
                {
                    ProgressInfoManager.Current.Close(instanceName: nameof(UpdatePreviewGeoJSON));
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(Resources.Message_FailedToUpdatePreview + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                IsViewEnabled = true;
            }
        }

        /// <summary>
        /// Previews up to ten POIs of a KAK file, read with the same GpxHelper.ReadPOIsFromGpxFile
        /// call the GPX preview uses. A chosen type or category replaces whatever the file gave
        /// each POI, while a null choice keeps the file's own. Progress opens only when the list is
        /// non-empty but is closed in finally either way, and in the catch also before the error
        /// message appears.
        /// </summary>
        private async Task UpdatePreviewAllanex()
        {
            try
            {
                this.POIPreview.Clear();
                if (this.CurrentImportFile == null)
                {
                    return;
                }

                IsViewEnabled = false;

                if (this.ImportFiles.Count == 0)
                {
                    return;
                }

                if (!File.Exists(this.CurrentImportFile.Pathname))
                {
                    return;
                }

                var poiList = GpxHelper.ReadPOIsFromGpxFile(this.CurrentImportFile.Pathname);
                if (poiList != null && poiList.Count > 0)
                {
                    ProgressInfoManager.Current.Open(this.View ?? this.MainViewModel.Parent, 0, 10, 0, Resources.Progress_UpdatingPreview, instanceName: nameof(UpdatePreviewAllanex));
                    var waypointResolver = new WayPointResolver();
                    foreach (var poi in poiList.Take(10))
                    {
                        ProgressInfoManager.Current.IncrementProgress(nameof(UpdatePreviewAllanex));
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                        {
                            break;
                        }

                        if (this.POIType != null)
                        {
                            poi.POIType = this.POIType;
                        }
                        if (this.POICategory != null)
                        {
                            poi.POICategory = this.POICategory;
                        }

                        if (IsValidateAddressEnabled)
                        {
                            var address = await waypointResolver.TryFindLocationAddressAsync(poi.Location.Latitude, poi.Location.Longitude);
                            if (!String.IsNullOrEmpty(address))
                            {
                                poi.Address = address;
                            }
                        }

                        if (IsValidateElevationEnabled)
                        {
                            poi.Elevation = await ElevationResolver.GetElevationDataAsync(poi.Location.Latitude, poi.Location.Longitude);
                        }

                        if (IsValidateRoadEnabled)
                        {
                            var snappedPoint = await WayPointResolver.SnapPointToRoadAsync(poi.Location);
                            ProcessSnappedPoint(snappedPoint, poi);
                        }

                        poi.CreatePushPin();
                        POIPreview.Add(poi);
                    }
                }
            }
            catch (Exception ex)
            {
                ProgressInfoManager.Current.Close(instanceName: nameof(UpdatePreviewAllanex));
                MessageBoxEx.Show(Resources.Message_FailedToUpdatePreview + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                ProgressInfoManager.Current.Close(instanceName: nameof(UpdatePreviewAllanex));
                IsViewEnabled = true;
            }
        }

        /// <summary>
        /// Previews up to ten GPX waypoints like the KAK preview, except that progress opens before
        /// the file is read and an optional street-side image step is added.
        /// </summary>
        private async Task UpdatePreviewGPX()
        {
            try
            {
                this.POIPreview.Clear();
                if (this.CurrentImportFile == null)
                {
                    return;
                }

                IsViewEnabled = false;

                if (this.ImportFiles.Count == 0)
                {
                    return;
                }

                if (!File.Exists(this.CurrentImportFile.Pathname))
                {
                    return;
                }

                ProgressInfoManager.Current.Open(this.View ?? this.MainViewModel.Parent, 0, 10, 0, Resources.Progress_UpdatingPreview, instanceName: nameof(UpdatePreviewGPX));
                var poiList = GpxHelper.ReadPOIsFromGpxFile(this.CurrentImportFile.Pathname);
                if (poiList != null && poiList.Count > 0)
                {
                    var waypointResolver = new WayPointResolver();
                    foreach (var poi in poiList.Take(10))
                    {
                        ProgressInfoManager.Current.IncrementProgress(nameof(UpdatePreviewGPX));
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                        {
                            break;
                        }

                        if (this.POIType != null)
                        {
                            poi.POIType = this.POIType;
                        }
                        if (this.POICategory != null)
                        {
                            poi.POICategory = this.POICategory;
                        }

                        if (IsValidateAddressEnabled)
                        {
                            var address = await waypointResolver.TryFindLocationAddressAsync(poi.Location.Latitude, poi.Location.Longitude);
                            if (!String.IsNullOrEmpty(address))
                            {
                                poi.Address = address;
                            }
                        }

                        if (IsValidateElevationEnabled)
                        {
                            poi.Elevation = await ElevationResolver.GetElevationDataAsync(poi.Location.Latitude, poi.Location.Longitude);
                        }

                        if (IsValidateRoadEnabled)
                        {
                            var snappedPoint = await WayPointResolver.SnapPointToRoadAsync(poi.Location);
                            ProcessSnappedPoint(snappedPoint, poi);
                        }

                        // Fetches an image only when the POI's attachment does not already name an
                        // existing database file. The target is GUID.jpg in the POI file area, so
                        // the image is written to disk during the preview itself. Success is
                        // judged by that file existing afterwards: then Attachment points to it
                        // and WebSite takes the returned URL; otherwise WebSite is set to null.
                        if (IsFindStreetSideImagesEnabled &&
                            !DatabaseFileHelper.Exists(DatabaseFileKind.POI, poi.Attachment))
                        {
                            var filename = DatabaseFileHelper.GetPathForNewFile(DatabaseFileKind.POI, $"{poi.GUID}.jpg");
                            var url = StreetSideImageHelper.TryFindStreetSideImage(poi.Location, filename, zoom: 1, heading: 0, pitch: 0);
                            if (File.Exists(filename))
                            {
                                poi.Attachment = DatabaseFileHelper.ToAttachmentValue(filename);
                                poi.WebSite = url;
                            }
                            else
                            {
                                poi.WebSite = null;
                            }
                        }

                        poi.CreatePushPin();
                        POIPreview.Add(poi);
                    }
                }
            }
            catch (Exception ex)
            {
                ProgressInfoManager.Current.Close(instanceName: nameof(UpdatePreviewGPX));
                MessageBoxEx.Show(Resources.Message_FailedToUpdatePreview + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                ProgressInfoManager.Current.Close(instanceName: nameof(UpdatePreviewGPX));
                IsViewEnabled = true;
            }
        }

        /// <summary>
        /// Previews up to ten POIs for both KML and KMZ, which share GpxHelper.ReadPOIsFromKMLFile;
        /// the steps match the GPX preview without the street-side image step.
        /// </summary>
        private async Task UpdatePreviewKML()
        {
            try
            {
                this.POIPreview.Clear();
                if (this.CurrentImportFile == null)
                {
                    return;
                }

                IsViewEnabled = false;

                if (this.ImportFiles.Count == 0)
                {
                    return;
                }

                if (!File.Exists(this.CurrentImportFile.Pathname))
                {
                    return;
                }

                ProgressInfoManager.Current.Open(this.View ?? this.MainViewModel.Parent, 0, 10, 0, Resources.Progress_UpdatingPreview, instanceName: nameof(UpdatePreviewKML));
                var poiList = GpxHelper.ReadPOIsFromKMLFile(this.CurrentImportFile.Pathname);
                if (poiList != null && poiList.Count > 0)
                {
                    var waypointResolver = new WayPointResolver();
                    foreach (var poi in poiList.Take(10))
                    {
                        ProgressInfoManager.Current.IncrementProgress(nameof(UpdatePreviewKML));
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                        {
                            break;
                        }

                        if (this.POIType != null)
                        {
                            poi.POIType = this.POIType;
                        }
                        if (this.POICategory != null)
                        {
                            poi.POICategory = this.POICategory;
                        }

                        if (IsValidateAddressEnabled)
                        {
                            var address = await waypointResolver.TryFindLocationAddressAsync(poi.Location.Latitude, poi.Location.Longitude);
                            if (!String.IsNullOrEmpty(address))
                            {
                                poi.Address = address;
                            }
                        }

                        if (IsValidateElevationEnabled)
                        {
                            poi.Elevation = await ElevationResolver.GetElevationDataAsync(poi.Location.Latitude, poi.Location.Longitude);
                        }

                        if (IsValidateRoadEnabled)
                        {
                            var snappedPoint = await WayPointResolver.SnapPointToRoadAsync(poi.Location);
                            ProcessSnappedPoint(snappedPoint, poi);
                        }

                        poi.CreatePushPin();
                        POIPreview.Add(poi);
                    }
                }
            }
            catch (Exception ex)
            {
                ProgressInfoManager.Current.Close(instanceName: nameof(UpdatePreviewKML));
                MessageBoxEx.Show(Resources.Message_FailedToUpdatePreview + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                ProgressInfoManager.Current.Close(instanceName: nameof(UpdatePreviewKML));
                IsViewEnabled = true;
            }
        }

        /// <summary>
        /// Previews up to ten POIs read through POIHelper.ReadPOIsFromGPIFile, with the same limit,
        /// overrides and enrichment as the KML preview.
        /// </summary>
        private async Task UpdatePreviewGPI()
        {
            try
            {
                this.POIPreview.Clear();
                if (this.CurrentImportFile == null)
                {
                    return;
                }

                IsViewEnabled = false;

                if (this.ImportFiles.Count == 0)
                {
                    return;
                }

                if (!File.Exists(this.CurrentImportFile.Pathname))
                {
                    return;
                }

                ProgressInfoManager.Current.Open(this.View ?? this.MainViewModel.Parent, 0, 10, 0, Resources.Progress_UpdatingPreview, instanceName: nameof(UpdatePreviewGPI));
                var poiList = POIHelper.ReadPOIsFromGPIFile(this.CurrentImportFile.Pathname);
                if (poiList != null && poiList.Count > 0)
                {
                    var waypointResolver = new WayPointResolver();
                    foreach (var poi in poiList.Take(10))
                    {
                        ProgressInfoManager.Current.IncrementProgress(nameof(UpdatePreviewGPI));
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                        {
                            break;
                        }

                        if (this.POIType != null)
                        {
                            poi.POIType = this.POIType;
                        }
                        if (this.POICategory != null)
                        {
                            poi.POICategory = this.POICategory;
                        }

                        if (IsValidateAddressEnabled)
                        {
                            var address = await waypointResolver.TryFindLocationAddressAsync(poi.Location.Latitude, poi.Location.Longitude);
                            if (!String.IsNullOrEmpty(address))
                            {
                                poi.Address = address;
                            }
                        }

                        if (IsValidateElevationEnabled)
                        {
                            poi.Elevation = await ElevationResolver.GetElevationDataAsync(poi.Location.Latitude, poi.Location.Longitude);
                        }

                        if (IsValidateRoadEnabled)
                        {
                            var snappedPoint = await WayPointResolver.SnapPointToRoadAsync(poi.Location);
                            ProcessSnappedPoint(snappedPoint, poi);
                        }

                        poi.CreatePushPin();
                        POIPreview.Add(poi);
                    }
                }
            }
            catch (Exception ex)
            {
                ProgressInfoManager.Current.Close(instanceName: nameof(UpdatePreviewGPI));
                MessageBoxEx.Show(Resources.Message_FailedToUpdatePreview + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                ProgressInfoManager.Current.Close(instanceName: nameof(UpdatePreviewGPI));
                IsViewEnabled = true;
            }
        }
        #endregion UpdatePreviewCommand

        #region PreviewFileCommand
        public ICommand PreviewFileCommand
        {
            get
            {
                // The command parameter must be an ImportFile; the cast runs before the try block
                // in the method it calls.
                return previewFileCommand ?? (previewFileCommand = new CommandHandler((importFile) =>
                {
                    ExecutePreviewFileCommand((ImportFile) importFile);
                }, () => { return true; }));
            }
        }
        private ICommand previewFileCommand;
        /// <summary>
        /// Opens the raw file in Notepad with its path as the argument; a failure to start, or a
        /// null file, is reported in a message box.
        /// </summary>
        private void ExecutePreviewFileCommand(ImportFile importFile)
        {
            try
            {
                Process.Start("Notepad.exe", importFile.Pathname);
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Failed to preview the selected file: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion PreviewFileCommand

        #region StartImportCommand
        public ICommand StartImportCommand
        {
            get
            {
                // Can execute only while the preview holds at least one POI, so importing needs a
                // preview with at least one result.
                return startImportCommand ?? (startImportCommand = new CommandHandler(async () =>
                {
                    await ExecuteStartImportCommand();
                }, () => { return POIPreview.Any(); }));
            }
        }
        private ICommand startImportCommand;
        /// <summary>
        /// Imports every listed file, choosing the per-file routine by FileType; only the first
        /// file's existence is checked here. CSV and KML/KMZ use the local routines below, the
        /// other formats POIHelper calls given the selected type and category names and all flags.
        /// The cancel flag is read after each file, and when set the remaining files are skipped.
        /// Icons, types and categories are then refreshed and the window closed through
        /// CloseAction, cancel or not; an exception shows a message and leaves the window open.
        /// </summary>
        private async Task ExecuteStartImportCommand()
        {
            try
            {
                if (this.ImportFiles.Count == 0)
                {
                    return;
                }

                if (!File.Exists(this.ImportFiles.First().Pathname))
                {
                    return;
                }

                // The CSV and KML routines re-enable the view in their own finally blocks, so
                // between files it can be enabled until the next routine disables it again.
                IsViewEnabled = false;

                if (POIImportFileTypeEnum.CSV == this.FileType)
                {
                    foreach (var importFile in this.ImportFiles)
                    {
                        await ImportPOIsFromCSVFile(importFile);
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                        {
                            break;
                        }
                    }
                }
                else if (POIImportFileTypeEnum.GeoJSON == this.FileType)
                {
                    foreach (var importFile in this.ImportFiles)
                    {
                        await POIHelper.ImportPOIsFromGeoJSONFile(this.MainViewModel, importFile.Pathname, this.POIType?.Name, this.POICategory?.Name, this.IsValidateAddressEnabled, this.IsValidateElevationEnabled, this.IsValidateRoadEnabled, this.IsFindStreetSideImagesEnabled, this.IsCopyFilenamesToHashtagsEnabled, this.CustomHashtags);
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                        {
                            break;
                        }
                    }
                }
                else if (POIImportFileTypeEnum.KAK == this.FileType)
                {
                    foreach (var importFile in this.ImportFiles)
                    {
                        await POIHelper.ImportPOIsFromAllanexFile(this.MainViewModel, importFile.Pathname, this.POIType?.Name, this.POICategory?.Name, this.IsValidateAddressEnabled, this.IsValidateElevationEnabled, this.IsValidateRoadEnabled, this.IsFindStreetSideImagesEnabled, this.IsCopyFilenamesToHashtagsEnabled, this.CustomHashtags);
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                        {
                            break;
                        }
                    }
                }
                else if (POIImportFileTypeEnum.GPX == this.FileType)
                {
                    foreach (var importFile in this.ImportFiles)
                    {
                        await POIHelper.ImportPOIsFromGPXFile(this.MainViewModel, importFile.Pathname, this.POIType?.Name, this.POICategory?.Name, this.IsValidateAddressEnabled, this.IsValidateElevationEnabled, this.IsValidateRoadEnabled, this.IsFindStreetSideImagesEnabled, this.IsCopyFilenamesToHashtagsEnabled, this.CustomHashtags);
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                        {
                            break;
                        }
                    }
                }
                else if (POIImportFileTypeEnum.KML == this.FileType || POIImportFileTypeEnum.KMZ == this.FileType)
                {
                    foreach (var importFile in this.ImportFiles)
                    {
                        await ImportPOIsFromKMLFile(importFile);
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                        {
                            break;
                        }
                    }
                }
                else if (POIImportFileTypeEnum.GPI == this.FileType)
                {
                    foreach (var importFile in this.ImportFiles)
                    {
                        await POIHelper.ImportPOIsFromGPIFile(this.MainViewModel, importFile.Pathname, this.POIType?.Name, POICategory?.Name, this.IsValidateAddressEnabled, this.IsValidateElevationEnabled, this.IsValidateRoadEnabled, this.IsFindStreetSideImagesEnabled, this.IsCopyFilenamesToHashtagsEnabled, this.CustomHashtags);
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                        {
                            break;
                        }
                    }
                }

                // Refreshed once after all files, so icons, types and categories changed during
                // the import appear in the lists.
                POIIconManager.Current.RefreshAllIcons();
                POITypeManager.Current.Refresh();
                POICategoryManager.Current.Refresh();

                this.CloseAction();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Failed to update the preview: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                IsViewEnabled = true;
            }
        }

        /// <summary>
        /// Imports every record of one CSV file, not just the ten shown in the preview. Each
        /// convertible record gets type and category filled, passes through
        /// AddAdditionalPOIInformation for enrichment and hashtags, and is written by
        /// POIHelper.ImportPOI. A non-empty TdmrSymbolBase64 is first passed to
        /// PoiIconImportHelper.UebernimmEingebettetesIcon with the POI's type and category. A
        /// missing file returns silently, an empty or failing one shows a message, and the calling
        /// loop goes on with the next file.
        /// </summary>
        private async Task ImportPOIsFromCSVFile(ImportFile importFile)
        {
            try
            {
                if (importFile == null)
                {
                    return;
                }

                if (!File.Exists(importFile.Pathname))
                {
                    return;
                }

                var encoding = FileHelper.GetEncoding(importFile.Pathname);
                var records = File.ReadAllLines(importFile.Pathname, encoding);
                if (records == null || records.Length == 0)
                {
                    MessageBoxEx.Show(Resources.Error_CSVFileEmpty, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                IsViewEnabled = false;

                try
                {
                    // One WayPointResolver is created per file and reused for every record of it.
                    var waypointResolver = new WayPointResolver();
                    // This file's lines are parsed into the same selector instance the preview
                    // used.
                    CsvColumnSelectorViewModel.ParseCSVRecords(records);
                    if (CsvColumnSelectorViewModel.CsvRecords.Any(s => s.ColumnCount > 2))
                    {
                        var index = 0;
                        // The progress maximum is the total record count; progress is reported
                        // before each record, starting at 0/count.
                        var count = this.CsvColumnSelectorViewModel.CsvRecords.Count();
                        ProgressInfoManager.Current.Open(this.View ?? this.MainViewModel.Parent, 0, count, 0, Resources.Progress_ProcessingPOI, instanceName: nameof(ImportPOIsFromCSVFile));
                        foreach (var csvRecord in CsvColumnSelectorViewModel.CsvRecords)
                        {
                            ProgressInfoManager.Current.ReportProgress($"{Resources.Progress_ProcessingPOI} {index++}/{count}", instanceName: nameof(ImportPOIsFromCSVFile));
                            if (ProgressInfoManager.Current.IsCancellationRequested)
                            {
                                break;
                            }
                            var poi = CsvColumnSelectorViewModel.GetPOI(csvRecord, true);
                            if (poi != null)
                            {
                                POIHelper.TryFillTypeAndCategory(poi, POIType?.Name, POICategory?.Name, CsvColumnSelectorViewModel, csvRecord, importFile.Filename);
                                await POIHelper.AddAdditionalPOIInformation(importFile.Pathname, waypointResolver, poi, IsValidateAddressEnabled, IsValidateElevationEnabled, IsValidateRoadEnabled, IsFindStreetSideImagesEnabled, IsCopyFilenamesToHashtagsEnabled, CustomHashtags);
                                if (!String.IsNullOrEmpty(poi.TdmrSymbolBase64))
                                {
                                    PoiIconImportHelper.UebernimmEingebettetesIcon(poi.POIType, poi.POICategory, poi.TdmrSymbolBase64);
                                }
                                POIHelper.ImportPOI(poi, this.MainViewModel.DB);
                            }
                        }
                    }
                }
                finally
                {
                    ProgressInfoManager.Current.Close(instanceName: nameof(ImportPOIsFromCSVFile));
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(Resources.Message_FailedToUpdatePreview + " " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                IsViewEnabled = true;
            }
        }

        /// <summary>
        /// Imports all POIs that GpxHelper.ReadPOIsFromKMLFile returns for one KML or KMZ file,
        /// with no ten-item limit. The file's text lines are read only to reject an empty file and
        /// to set the progress maximum, so the range equals the file's line count rather than the
        /// number of POIs. Enrichment, embedded symbols and database writes then follow the CSV
        /// import.
        /// </summary>
        private async Task ImportPOIsFromKMLFile(ImportFile importFile)
        {
            try
            {
                if (importFile == null)
                {
                    return;
                }

                if (!File.Exists(importFile.Pathname))
                {
                    return;
                }

                var encoding = FileHelper.GetEncoding(importFile.Pathname);
                var records = File.ReadAllLines(importFile.Pathname, encoding);
                if (records == null || records.Length == 0)
                {
                    MessageBoxEx.Show(Resources.Error_KmlFilleNotValid, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                IsViewEnabled = false;

                try
                {
                    var waypointResolver = new WayPointResolver();
                    var index = 0;
                    var count = records.Count();
                    ProgressInfoManager.Current.Open(this.View ?? this.MainViewModel.Parent, 0, count, 0, Resources.Progress_ProcessingPOI, instanceName: nameof(ImportPOIsFromKMLFile));

                    var poiList = GpxHelper.ReadPOIsFromKMLFile(importFile.Pathname);
                    // A null list ends the import of this file; the finally blocks still close
                    // progress and re-enable the view.
                    if (poiList == null)
                    {
                        return;
                    }
                    foreach (var poi in poiList)
                    {
                        ProgressInfoManager.Current.ReportProgress($"{Resources.Progress_ProcessingPOI} {index++}/{count}", instanceName: nameof(ImportPOIsFromKMLFile));
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                        {
                            break;
                        }

                        // The selected type name is used only when the POI has neither a type name
                        // nor a type object, so a POI read with type Cafe keeps it; the category
                        // below follows the same rule. With nothing selected the name assigned is
                        // null.
                        if (String.IsNullOrEmpty(poi.Type) &&
                            poi.POIType == null)
                        {
                            poi.Type = POIType?.Name;
                        }
                        if (String.IsNullOrEmpty(poi.Category) &&
                            poi.POICategory == null)
                        {
                            poi.Category = POICategory?.Name;
                        }

                        await POIHelper.AddAdditionalPOIInformation(importFile.Pathname, waypointResolver, poi, IsValidateAddressEnabled, IsValidateElevationEnabled, IsValidateRoadEnabled, IsFindStreetSideImagesEnabled, IsCopyFilenamesToHashtagsEnabled, CustomHashtags);
                        if (!String.IsNullOrEmpty(poi.TdmrSymbolBase64))
                        {
                            PoiIconImportHelper.UebernimmEingebettetesIcon(poi.POIType, poi.POICategory, poi.TdmrSymbolBase64);
                        }
                        POIHelper.ImportPOI(poi, this.MainViewModel.DB);
                    }
                }
                finally
                {
                    ProgressInfoManager.Current.Close(instanceName: nameof(ImportPOIsFromKMLFile));
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(Resources.Message_FailedToUpdatePreview + " " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                IsViewEnabled = true;
            }
        }
        #endregion StartImportCommand

        #region CancelCommand
        public ICommand CancelCommand
        {
            get
            {
                return cancelCommand ?? (cancelCommand = new CommandHandler(() =>
                {
                    ExecuteCancelCommand();
                }, () => { return true; }));
            }
        }
        private ICommand cancelCommand;
        /// <summary>
        /// Leaves closing to the owner through CancelAction; nothing is saved or undone here.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            this.CancelAction();
        }
        #endregion CancelCommand

        #region PreviewStreetSideImageCommand
        public ICommand PreviewStreetSideImageCommand
        {
            get
            {
                return previewStreetSideImageCommand ?? (previewStreetSideImageCommand = new CommandHandler((poi) =>
                {
                    ExecutePreviewStreetSideImageCommand((PoiViewModel)poi);
                }, () => { return true; }));
            }
        }
        private ICommand previewStreetSideImageCommand;
        /// <summary>
        /// Shows the POI's attachment image in the overlay when the attachment resolves to an
        /// existing file. The filename is set before the overlay becomes visible, so the cached
        /// bitmap is already reset when it appears. A null POI or empty attachment does nothing.
        /// </summary>
        private void ExecutePreviewStreetSideImageCommand(PoiViewModel poi)
        {
            try
            {
                if (poi != null &&
                    !String.IsNullOrEmpty(poi.Attachment))
                {
                    var filename = DatabaseFileHelper.ResolvePoiFile(poi.Attachment);
                    if (!String.IsNullOrEmpty(filename) &&
                        File.Exists(filename))
                    {
                        CurrentPOIImagePreviewFilename = filename;
                        IsPOIImagePreviewVisible = true;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Failed to preview the selected poi: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion PreviewStreetSideImageCommand

        #region PreviewPOICommand
        public ICommand PreviewPOICommand
        {
            get
            {
                return previewPOICommand ?? (previewPOICommand = new CommandHandler((poi) =>
                {
                    ExecutePreviewPOICommand((PoiViewModel)poi);
                }, () => { return true; }));
            }
        }
        private ICommand previewPOICommand;
        /// <summary>
        /// Opens a Google Maps search for the POI's location text in a modal browser window titled
        /// with the POI's name and location; a null POI throws inside the try and is reported in a
        /// message box.
        /// </summary>
        private void ExecutePreviewPOICommand(PoiViewModel poi)
        {
            try
            {
                var url = $"https://maps.google.com/?q=" + poi.LocationDisplayText;
                ModalBrowserView2.NavigateTo("POI: " + poi.Name + " " + poi.LocationDisplayText, url, false, true, false, "POIPreview");
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Failed to preview the selected poi: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion PreviewPOICommand

        #region ImportPOICommand
        public ICommand ImportPOICommand
        {
            get
            {
                return importPOICommand ?? (importPOICommand = new CommandHandler((poi) =>
                {
                    ExecuteImportPOICommand((PoiViewModel)poi);
                }, () => { return true; }));
            }
        }
        private ICommand importPOICommand;
        /// <summary>
        /// Imports one previewed POI at once. A POI without a type gets one named by today's date
        /// in yyyy.MM.dd form, created if missing; one without a category gets the current import
        /// file's name without extension, so a POI from cafes.gpx goes into category cafes. The
        /// embedded symbol is passed on, the POI written with POIHelper.ImportPOI, and icons, types
        /// and categories refreshed.
        /// </summary>
        private void ExecuteImportPOICommand(PoiViewModel poi)
        {
            try
            {
                if (!poi.HasPOIType)
                {
                    var type = POITypeManager.Current.GetItemAddIfNotExists(DateTime.Today.ToString("yyyy.MM.dd"));
                    if (type != null)
                    {
                        poi.POIType = type;
                    }
                }

                if (!poi.HasPOICategory)
                {
                    var name = System.IO.Path.GetFileNameWithoutExtension(this.CurrentImportFile.Filename);
                    var category = POICategoryManager.Current.GetItemAddIfNotExists(name);
                    if (category != null)
                    {
                        poi.POICategory = category;
                    }
                }

                if (!String.IsNullOrEmpty(poi.TdmrSymbolBase64))
                {
                    PoiIconImportHelper.UebernimmEingebettetesIcon(poi.POIType, poi.POICategory, poi.TdmrSymbolBase64);
                }

                POIHelper.ImportPOI(poi, this.MainViewModel.DB);

                POIIconManager.Current.RefreshAllIcons();
                POITypeManager.Current.Refresh();
                POICategoryManager.Current.Refresh();
            }
            catch (Exception ex)
            {
                ProgressInfoManager.Current.Close(instanceName: nameof(ExecuteImportPOICommand));
                MessageBoxEx.Show("Failed to import the selected poi: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion ImportPOICommand

        #region CreatePOITypeCommand
        public ICommand CreatePOITypeCommand
        {
            get
            {
                return createPOITypeCommand ?? (createPOITypeCommand = new CommandHandler((importFile) =>
                {
                    ExecuteCreatePOITypeCommand((ImportFile)importFile);
                }, () => { return true; }));
            }
        }
        private ICommand createPOITypeCommand;
        /// <summary>
        /// Creates a POI type named after the file's thumbnail when that thumbnail exists,
        /// otherwise after the import file, with the first letter capitalized: a thumbnail fuel.png
        /// gives type Fuel. The icon is added only on the thumbnail branch. File.Exists returns
        /// false for a null path, so files without a thumbnail take the second branch; a null
        /// importFile creates nothing, yet the type list is still refreshed.
        /// </summary>
        private void ExecuteCreatePOITypeCommand(ImportFile importFile)
        {
            try
            {
                if (importFile != null && System.IO.File.Exists(importFile.Thumbnail))
                {
                    var name = System.IO.Path.GetFileNameWithoutExtension(importFile.Thumbnail);
                    var type = POITypeManager.Current.GetItemAddIfNotExists(name.CapitalizeFirstLetter());
                    if (type != null && importFile.HasThumbnail)
                    {
                        POIIconManager.Current.AddIcon(type, importFile.Thumbnail);
                    }
                }
                else if (importFile != null)
                {
                    var name = System.IO.Path.GetFileNameWithoutExtension(importFile.Pathname);
                    var type = POITypeManager.Current.GetItemAddIfNotExists(name.CapitalizeFirstLetter());
                }
                // Refreshes while keeping the current selection, unlike the plain refresh
                // commands.
                RefreshPOITypeList();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Failed to create POI-Type from filename: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion CreatePOITypeCommand

        #region CreatePOICategoryCommand
        public ICommand CreatePOICategoryCommand
        {
            get
            {
                return createPOICategoryCommand ?? (createPOICategoryCommand = new CommandHandler((importFile) =>
                {
                    ExecuteCreatePOICategoryCommand((ImportFile)importFile);
                }, () => { return true; }));
            }
        }
        private ICommand createPOICategoryCommand;
        /// <summary>
        /// Category counterpart of ExecuteCreatePOITypeCommand, with the same naming and thumbnail
        /// rules.
        /// </summary>
        private void ExecuteCreatePOICategoryCommand(ImportFile importFile)
        {
            try
            {
                if (importFile != null && System.IO.File.Exists(importFile.Thumbnail))
                {
                    var name = System.IO.Path.GetFileNameWithoutExtension(importFile.Thumbnail);
                    var category = POICategoryManager.Current.GetItemAddIfNotExists(name.CapitalizeFirstLetter());
                    if (category != null && importFile.HasThumbnail)
                    {
                        POIIconManager.Current.AddIcon(category, importFile.Thumbnail);
                    }
                }
                else if (importFile != null)
                {
                    var name = System.IO.Path.GetFileNameWithoutExtension(importFile.Pathname);
                    var category = POICategoryManager.Current.GetItemAddIfNotExists(name.CapitalizeFirstLetter());
                }

                RefreshPOICategoryList();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Failed to create POI-Category from filename: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion CreatePOICategoryCommand

        #region RemoveFileCommand
        public ICommand RemoveFileCommand
        {
            get
            {
                return removeFileCommand ?? (removeFileCommand = new CommandHandler((importFile) =>
                {
                    ExecuteRemoveFileCommand((ImportFile)importFile);
                }, () => { return true; }));
            }
        }
        public object CommitAction { get; internal set; }

        private ICommand removeFileCommand;
        /// <summary>
        /// Removes the file from the list if present; CurrentImportFile and POIPreview are left as
        /// they are, even when the removed file was the current one.
        /// </summary>
        private void ExecuteRemoveFileCommand(ImportFile importFile)
        {
            try
            {
                if (this.ImportFiles.Contains(importFile))
                {
                    this.ImportFiles.Remove(importFile);
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Failed to remove a file: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion RemoveFileCommand

        #region EditPOITypeCommand
        public ICommand EditPOITypeCommand
        {
            get
            {
                return editPOITypeCommand ?? (editPOITypeCommand = new CommandHandler(() =>
                {
                    ExecuteEditPOITypeCommand();
                }, () => { return true; }));
            }
        }
        private ICommand editPOITypeCommand;
        /// <summary>
        /// Shows the type editor as a modal dialog owned by this window, with a new
        /// POITypeEditViewModel on MainViewModel.Current, then reloads the type list while keeping
        /// the selection.
        /// </summary>
        private void ExecuteEditPOITypeCommand()
        {
            var typeView = new POITypeEditView
            {
                Owner = this.View,
                DataContext = new POITypeEditViewModel(MainViewModel.Current, null)
            };
            typeView.ShowDialog();
            RefreshPOITypeList();
        }

        /// <summary>
        /// Keeps the selection across a manager refresh: the selected Id is remembered, the list
        /// reloaded, and the item with that Id is picked from the reloaded list so the selection
        /// refers to one of its objects. If nothing was selected or the Id is gone, POIType keeps
        /// its previous value. Both POITypes and POIType are then raised so the list and its
        /// selection are bound again.
        /// </summary>
        private void RefreshPOITypeList()
        {
            var typeId = POIType?.Id;
            POITypeManager.Current.Refresh();
            if (typeId != null &&
                POITypeManager.Current.Items.Any(c => c.Id == typeId.Value))
            {
                POIType = POITypeManager.Current.Items.FirstOrDefault(c => c.Id == typeId.Value);
            }
            this.OnPropertyChanged(nameof(this.POITypes));
            this.OnPropertyChanged(nameof(this.POIType));
        }
        #endregion EditPOITypeCommand

        #region EditPOICategoryCommand
        public ICommand EditPOICategoryCommand
        {
            get
            {
                return editPOICategoryCommand ?? (editPOICategoryCommand = new CommandHandler(() =>
                {
                    ExecuteEditCategoryCommand();
                }, () => { return true; }));
            }
        }
        private ICommand editPOICategoryCommand;
        /// <summary>
        /// Category counterpart of ExecuteEditPOITypeCommand, opening the category editor and then
        /// keeping the selected category.
        /// </summary>
        private void ExecuteEditCategoryCommand()
        {
            var categoryView = new POICategoryEditView
            {
                Owner = this.View,
                DataContext = new POICategoryEditViewModel(MainViewModel.Current, null)
            };
            categoryView.ShowDialog();
            RefreshPOICategoryList();
        }

        /// <summary>
        /// Same Id-based reselection as RefreshPOITypeList, applied to categories.
        /// </summary>
        private void RefreshPOICategoryList()
        {
            var categoryId = POICategory?.Id;
            POICategoryManager.Current.Refresh();
            if (categoryId != null &&
                POICategoryManager.Current.Items.Any(c => c.Id == categoryId.Value))
            {
                POICategory = POICategoryManager.Current.Items.FirstOrDefault(c => c.Id == categoryId.Value);
            }

            this.OnPropertyChanged(nameof(this.POICategories));
            this.OnPropertyChanged(nameof(this.POICategory));
        }
        #endregion EditPOICategoryCommand
    }
}
