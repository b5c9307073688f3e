/*
 * Backs the dialog for editing the list of route export settings, which lives in the shared
 * ExportRouteManager, and tracks one CurrentSettings entry that every command acts on. Lazy
 * ICommand properties wrap CommandHandler instances whose can-execute checks mostly need a
 * non-null CurrentSettings. Setting CurrentSettings goes through the OnPropertyChanged override,
 * which validates the entry and reloads the picture gallery from its ImageFilenames before raising
 * the change. Commands add, rename, clone, delete, enable or disable entries, manage pictures,
 * open help pages or a translation page, and save. Saving persists the manager's settings and then
 * calls SaveAction, which the hosting view assigns.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using DorsaTia.Commands;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Views;
using File = System.IO.File;
using HttpUtility = System.Web.HttpUtility;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// Holds no list of its own: SettingsList and the saved state belong to
    /// ExportRouteManager.Current, so changes made here show up everywhere that manager is used.
    /// </summary>
    public class ExportRouteOptionsEditViewModel : ViewModelBase
    {
        #region Private Variables

        /// <summary>
        /// Backing field for CurrentSettings; null means nothing is selected, which disables most
        /// commands.
        /// </summary>
        private ExportRouteSettings currentSettings;
        private string routeDetails;
        /// <summary>
        /// Built on first read of RoutingPointsMaximumList and reused afterwards.
        /// </summary>
        private Dictionary<int, string> routingPointsMaximumList;
        private ICommand enableSettingsCommand;
        private ICommand disableSettingsCommand;
        private ICommand addSettingsCommand;
        private ICommand renameSettingsCommand;
        private ICommand cloneSettingsCommand;
        private ICommand saveCommand;
        private ICommand openOnlineHelpCommand;
        private ICommand browseApplicationCommand;
        private ICommand showHelpCommand;
        private ICommand deleteSettingsCommand;
        private ICommand addPictureCommand;
        private ICommand removePictureCommand;
        private ICommand removeAllPicturesCommand;
        private ICommand translateDescriptionCommand;
        /// <summary>
        /// Created on first read of Gallery; every picture command works on this one instance.
        /// </summary>
        private ImageGalleryViewModel gallery;
        /// <summary>
        /// Filled once, on the first read of ARRoutePointNumbers, by UpdateRoutePointNumbers.
        /// </summary>
        private ObservableCollection<RefineRouteOption> arRoutePointNumbers;

        #endregion

        #region Public Properties

        /// <summary>
        /// Shared application view model; UpdateRoutePointNumbers reads its ShapingPointOption and
        /// the device selector dialog receives it on save.
        /// </summary>
        public MainViewModel MainViewModel => MainViewModel.Current;

        /// <summary>
        /// Static pass-through of the user setting, read each time it is accessed.
        /// </summary>
        public static bool IsExportToGarminMemoryCardEnabled => Settings.Default.IsExportToMemoryCardEnabled;

        /// <summary>
        /// Called by ExecuteSaveCommand after a successful save; the owner must assign it before
        /// saving, or the call throws and the save command only writes a trace.
        /// </summary>
        public Action SaveAction { get; set; }

        /// <summary>
        /// Assigned by the owner like SaveAction; nothing in this class invokes it.
        /// </summary>
        public Action CancelAction { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Turns off the manager's settings filter before anything else, so the settings collection
        /// view covers every entry while this dialog is open, then selects the passed entry and
        /// loads its pictures.
        /// </summary>
        public ExportRouteOptionsEditViewModel(ExportRouteSettings currentSettings)
        {
            // disable filter for route settings
            ExportRouteManager.Current.IsExportRouteSettingsFilterEnabled = false;

            // set current setting
            CurrentSettings = currentSettings;

            // read images from file system
            if (CurrentSettings?.ImageFilenames?.Any() == true)
            {
                // Reads the pictures stored with the initial entry into the gallery.
                Gallery.ReadImages(CurrentSettings.ImageFilenames);
            }

            // set the first settings enabled
            if (SettingsList.Any() && !SettingsList.Any(s => s.IsEnabled))
            {
                // When the list has entries but none is enabled, the first entry is enabled so at
                // least one is active. An empty list is left as it is.
                SettingsList.First().IsEnabled = true;
            }

        }

        #endregion

        #region  Overrides / Event-Handlers

        /// <summary>
        /// Runs CurrentSettingsChanged before the base notification, so bindings that react to
        /// CurrentSettings see a validated entry with its pictures already loaded.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            try
            {
                // Only the CurrentSettings name triggers extra work; every other property goes
                // straight to the base notification.
                if (propertyName == "CurrentSettings")
                {
                    CurrentSettingsChanged(CurrentSettings);
                }
            }
            catch (Exception ex)
            {
                // An error while reacting to the change is only traced; the property change is
                // still raised.
                Trace.WriteLine($"ExportRouteOptionsEditViewModel.OnPropertyChanged failed: {ex}", "Error");
            }
            finally
            {
                // In finally so the base notification is raised even when CurrentSettingsChanged
                // throws.
                base.OnPropertyChanged(propertyName);
            }

        }

        /// <summary>
        /// Validates a newly selected entry and swaps the gallery contents for its pictures. A null
        /// entry leaves the gallery untouched, so clearing the selection keeps the previous
        /// pictures visible.
        /// </summary>
        private void CurrentSettingsChanged(ExportRouteSettings settings)
        {
            try
            {
                // validate
                if (settings == null)
                {
                    return;
                }
                // Validate runs before the gallery is touched, so a throwing Validate leaves the
                // old pictures in place.
                settings.Validate();

                // clear gallery
                Gallery.Clear();

                // read gallery images
                if (settings.ImageFilenames?.Any() == true)
                {
                    // Loads the new entry's pictures into the just cleared gallery; an entry
                    // without pictures leaves it empty.
                    Gallery.ReadImages(CurrentSettings.ImageFilenames);
                }

            }
            catch (Exception ex)
            {
                // Failures are only traced, so a broken picture list never blocks changing the
                // selection.
                Trace.Write($"ExportRouteOptionsEditViewModel.CurrentSettingsChanged failed: {ex}", "Error");
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Live view of the manager's collection; adding, removing or sorting it changes the
        /// manager's data directly.
        /// </summary>
        public ObservableCollection<ExportRouteSettings> SettingsList => ExportRouteManager.Current.SettingsList;

        /// <summary>
        /// Raises its change through OnPropertyChanged, which validates the entry and reloads the
        /// gallery.
        /// </summary>
        public ExportRouteSettings CurrentSettings
        {
            get => currentSettings;
            set
            {
                SetProperty(ref currentSettings, value, nameof(CurrentSettings));
               
            }
        }

        /// <summary>
        /// Plain bindable text; nothing in this class writes it.
        /// </summary>
        public string RouteDetails
        {
            get => routeDetails;
            set => SetProperty(ref routeDetails, value, nameof(RouteDetails));
        }

        /// <summary>
        /// List of the maximum possible export route points
        /// </summary>
        public Dictionary<int, string> RoutingPointsMaximumList 
        {
            get {
                // Built lazily on first read and then reused; the texts are not rebuilt when the
                // resources change later.
                if (routingPointsMaximumList == null)
                {
                    // Maps a maximum number of route points to its display text. Key 0 has no
                    // text, and int.MaxValue is paired with the label for all via points, so it
                    // sorts after every finite choice.
                    routingPointsMaximumList = new Dictionary<int, string>
                    {
                        {0, null},
                        {29, $"29 {Resources.Text_ViaPoints}" },
                        {50, $"50 {Resources.Text_ViaPoints}" },
                        {100, $"100 {Resources.Text_ViaPoints}" },
                        {256, $"256 {Resources.Text_ViaPoints}" },
                        {512, $"512 {Resources.Text_ViaPoints}" },
                        {int.MaxValue, Resources.Text_AllViaPoints }
                    };
                }
                return routingPointsMaximumList;
            } 
         
        }

        #endregion

        #region Commands

        public ICommand EnableSettingsCommand
        {
            get
            {
                // Enabled only when an entry is selected and not yet enabled, so the enable and
                // disable buttons are never both active.
                return enableSettingsCommand ?? (enableSettingsCommand = new CommandHandler(() => ExecuteEnableSettingsCommand(), () => CurrentSettings != null && !CurrentSettings.IsEnabled));
            }
        }

        /// <summary>
        /// Repeats the null check because Execute can be called without CanExecute having been
        /// checked first.
        /// </summary>
        void ExecuteEnableSettingsCommand()
        {
            if (CurrentSettings != null)
            {
                CurrentSettings.IsEnabled = true;
            }
        }
        public ICommand DisableSettingsCommand
        {
            get
            {
                // The mirror of EnableSettingsCommand: active only for a selected entry that is
                // enabled.
                return disableSettingsCommand ?? (disableSettingsCommand = new CommandHandler(() => ExecuteDisableSettingsCommandd(), () => CurrentSettings != null && CurrentSettings.IsEnabled));
            }
        }

        void ExecuteDisableSettingsCommandd()
        {
            if (CurrentSettings != null)
            {
                CurrentSettings.IsEnabled = false;
            }
        }

        public ICommand AddSettingsCommand
        {
            get
            {
                // Always enabled; adding needs no current selection.
                return addSettingsCommand ?? (addSettingsCommand = new CommandHandler(() => ExecuteAddSettingsCommand(), () => true));
            }
        }

        /// <summary>
        /// Asks for a name, culture and provider type in a modal dialog, has the manager build the
        /// entry, then appends it and makes it current both in the manager and here. A cancelled
        /// dialog or an empty name adds nothing.
        /// </summary>
        void ExecuteAddSettingsCommand()
        {
            try
            {
                // get name
                ExportRouteCreateSettingsView dlg = new ExportRouteCreateSettingsView
                {
                    Owner = View
                };
                // The name check guards against an empty name returned with an OK result.
                if (dlg.ShowDialog() == true && !string.IsNullOrEmpty(dlg.SettingsName))
                {
                    // get setting options
                    string name = dlg.SettingsName;
                    string culture = dlg.CurrentUiCulture.ISOCode;
                    ExportRouteProviderTypeEnum type = dlg.SelectedProviderType;

                    // add settings to list
                    ExportRouteSettings settings = ExportRouteManager.Current.CreateSettings(name, culture, type);
                    if (settings != null)
                    {
                        ExportRouteManager.Current.SettingsList.Add(settings);
                        // Both selections are set so the manager and this dialog point at the same
                        // new entry.
                        ExportRouteManager.Current.CurrentSettings = settings;
                        CurrentSettings = settings;
                    }

                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ExportRouteOptionsEditViewModel.ExecuteAddSettingsCommand failed: {ex}", "Error");
            }

        }

        public ICommand RenameSettingsCommand
        {
            get
            {
                return renameSettingsCommand ?? (renameSettingsCommand = new CommandHandler(() => ExecuteRenameSettingsCommand(), () => CurrentSettings != null));
            }
        }

        /// <summary>
        /// Edits the current entry's name, culture and provider in place, then re-sorts the list by
        /// display name and restores the selection.
        /// </summary>
        void ExecuteRenameSettingsCommand()
        {
            try
            {
                // Pre-fills the dialog from the current entry; the culture is looked up by ISO
                // code among the supported UI cultures, so an unknown code leaves CurrentUiCulture
                // null.
                RenameExportSettingsDialog dlg = new RenameExportSettingsDialog
                {
                    Owner = View,
                    CurrentName = CurrentSettings.DisplayName,
                    NewName = CurrentSettings.DisplayName,
                    CurrentUiCulture = UiCulture.SupportedCultures.FirstOrDefault(c => c.ISOCode == CurrentSettings.Culture),
                    SelectedProviderType = CurrentSettings.Provider.ProviderType
                };
                // Changes apply only on OK with a non-empty new name.
                if (dlg.ShowDialog() == true && !string.IsNullOrEmpty(dlg.NewName))
                {
                    // rename name                     
                    CurrentSettings.DisplayName = dlg.NewName;

                    // change culture
                    CurrentSettings.Culture = dlg.CurrentUiCulture.ISOCode;

                    // change provider
                    CurrentSettings.ProviderType = dlg.SelectedProviderType;
                    // A provider instance is fetched for the selected type, which replaces the
                    // entry's previous provider object.
                    CurrentSettings.Provider = ExportRouteProviderManager.GetProviderByType(dlg.SelectedProviderType);

                    // select the favorite
                    ExportRouteSettings temp = CurrentSettings;

                    // sort favorites
                    SettingsList.Sort(e => e.DisplayName, new CompareHelperString());

                    // reset favorite
                    CurrentSettings = temp;
                    // Links the newly fetched provider back to its entry, since GetProviderByType
                    // returned it without that link.
                    CurrentSettings.Provider.ExportSettings = CurrentSettings;

                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ExportRouteOptionsEditViewModel.ExecuteRenameFavoriteCommand failed: {ex}", "Error");
            }

        }

        public ICommand CloneSettingsCommand
        {
            get
            {
                return cloneSettingsCommand ?? (cloneSettingsCommand = new CommandHandler(() => ExecuteCloneSettingsCommand(), () => CurrentSettings != null));
            }
        }

        /// <summary>
        /// Copies the current entry, lets the user change the copy's name, culture and provider,
        /// gives it a new GUID, adds and selects it, and finally translates its description from
        /// the old culture into the new one. The method is async void, so the command returns once
        /// the translation starts; the try block still catches translation errors.
        /// </summary>
        async void ExecuteCloneSettingsCommand()
        {
            try
            {
                if (CurrentSettings != null)
                {
                    // remember culture
                    string cultureOld = CurrentSettings.Culture;

                    // get favorite
                    ExportRouteSettings settings = CurrentSettings.Clone();

                    // Same dialog as renaming, filled from the clone, so cancelling just drops the
                    // unused clone.
                    RenameExportSettingsDialog dlg = new RenameExportSettingsDialog
                    {
                        Owner = View,
                        CurrentName = settings.DisplayName,
                        NewName = settings.DisplayName,
                        CurrentUiCulture = UiCulture.SupportedCultures.FirstOrDefault(c => c.ISOCode == settings.Culture),
                        SelectedProviderType = settings.Provider.ProviderType
                    };
                    // Unlike renaming, an empty new name is accepted here.
                    if (dlg.ShowDialog() == true)
                    {
                        settings.DisplayName = dlg.NewName;
                        settings.Culture = dlg.CurrentUiCulture.ISOCode;
                        settings.ProviderType = dlg.SelectedProviderType;
                        settings.Provider = ExportRouteProviderManager.GetProviderByType(dlg.SelectedProviderType);

                        // set a new GUID
                        settings.GUID = Guid.NewGuid().ToString();

                        // add cloned export route settings to list
                        ExportRouteManager.Current.SettingsList.Add(settings);
                        // The copy is added and selected before translating, so the user sees it
                        // at once and the description updates when the translation finishes.
                        CurrentSettings = settings;

                        // translate description
                        settings.Description = await TranslatorHelper.TranslateTextAsync(settings.Description, cultureOld, settings.Culture);
                    }
                }
               
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ExportRouteOptionsEditViewModel.ExecuteCloneSettingsCommand failed: {ex}", "Error");
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                // Enabled only when an entry is selected and its provider accepts that entry; with
                // no selection the ?? false keeps it disabled.
                return saveCommand ?? (saveCommand = new CommandHandler(() => ExecuteSaveCommand(), () => CurrentSettings?.Provider.ValidateSettings(CurrentSettings) ?? false));
            }
        }

        /// <summary>
        /// Makes sure at least one entry is enabled, then saves the whole settings list through the
        /// manager and closes the dialog via SaveAction.
        /// </summary>
        void ExecuteSaveCommand()
        {
            try
            {
                // select a device if there is no selection
                if (!SettingsList.Any(s => s.IsEnabled))
                {
                    // Lets the user pick a device when nothing is enabled; the check below then
                    // decides whether to continue.
                    DeviceSelectorViewModel.ShowDialog(View, MainViewModel, true);
                }

                // check if there is a device list
                if (SettingsList.Any(s => s.IsEnabled))
                {

                    // validate settings
                    if (ExportRouteManager.Current.CanSerialzeSettings)
                    {
                        // save the settings
                        ExportRouteManager.Current.SaveSettings();

                        // finish dialog
                        SaveAction();
                    }
                    else
                    {
                        // error
                        MessageBoxEx.Show(View, Resources.Error_ExportSettingsNotValid, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                }

            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ExportRouteOptionsEditViewModel.ExecuteSaveCommand failed: {ex}", "Error");
            }
        }

        public ICommand OpenOnlineHelpCommand
        {
            get
            {
                return openOnlineHelpCommand ?? (openOnlineHelpCommand = new CommandHandler(() => ExecuteOpenOnlineHelpCommand(), () => true));
            }
        }

        /// <summary>
        /// Shows the fixed help topic for exporting routes.
        /// </summary>
        void ExecuteOpenOnlineHelpCommand()
        {
            HelpManager.DisplayHelpTopic("https://www.route-planner-help.example/routen-exportieren");
        }


        public ICommand BrowseApplicationCommand
        {
            get
            {
                // Enabled only when the current provider reports that it supports an external
                // application; a missing entry or provider disables it.
                return browseApplicationCommand ?? (browseApplicationCommand = new CommandHandler(() => ExecuteBrowseApplicationCommand(), () => CurrentSettings?.Provider?.IsApplicationSupported ?? false));
            }
        }

        /// <summary>
        /// Lets the user pick an executable and stores its full path as the entry's Application.
        /// </summary>
        void ExecuteBrowseApplicationCommand()
        {
            try
            {
                OpenFileDialog dlg = new OpenFileDialog
                {
                    Title = Resources.Text_SelectApplicationToOpen,
                    Filter = Resources.Filter_ApplicationExeAllFiles,
                    DefaultExt = "exe",
                    CheckFileExists = true,
                    CheckPathExists = true,
                    Multiselect = false,
                    InitialDirectory = Environment.GetEnvironmentVariable("ProgramFiles")
                };
                // Cancelling leaves Application unchanged.
                if (CommonDialogHelper.ShowDialog(dlg) == true)
                {
                    CurrentSettings.Application = dlg.FileName;
                }
            }
            catch (Exception ex)
            {
                // Unlike the other commands, a failure here is shown to the user instead of being
                // traced.
                MessageBoxEx.Show(View, $"{Resources.Error_AnErrorOccured} { ex.Message}", Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        public ICommand ShowHelpCommand
        {
            get
            {
                // The command parameter is cast to a string topic, so the view passes one of the
                // keys handled below.
                return showHelpCommand ?? (showHelpCommand = new CommandHandler(topic => ExecuteShowHelpCommand((string)topic), () => true));
            }
        }

        /// <summary>
        /// Maps a topic key to its help page; an unknown key or null shows nothing.
        /// </summary>
        void ExecuteShowHelpCommand(string topic)
        {
            switch (topic)
            {
                case "ManageExportSettings":
                    HelpManager.DisplayHelpTopic("https://www.route-planner-help.example/manage-export-settings");
                    break;
                case "MemoryCard":
                    HelpManager.DisplayHelpTopic("https://www.route-planner-help.example/garmin-memory-card");
                    break;
                case "ExportTargets":
                    HelpManager.DisplayHelpTopic("https://www.route-planner-help.example/export-targets");
                    break;
                case "Favorites":
                    HelpManager.DisplayHelpTopic("https://www.route-planner-help.example/favorites");
                    break;
                case "ExportRoutePrefix":
                    HelpManager.DisplayHelpTopic("https://www.route-planner-help.example/export-route-prefix");
                    break;
                case "Device":
                    HelpManager.DisplayHelpTopic("https://www.route-planner-help.example/export-device");
                    break;
                case "Format":
                    HelpManager.DisplayHelpTopic("https://www.route-planner-help.example/export-format");
                    break;
                case "MaxNumber":
                    HelpManager.DisplayHelpTopic("https://www.route-planner-help.example/export-maxnumber");
                    break;
                default:
                    break;
            }
        }

        public ICommand DeleteSettingsCommand
        {
            get
            {
                // Active whenever an entry is selected; whether it can be removed is checked
                // inside.
                return deleteSettingsCommand ?? (deleteSettingsCommand = new CommandHandler(() => ExecuteDeleteSettingsCommand(), () => CurrentSettings != null));
            }
        }

        /// <summary>
        /// Removes the current entry and selects a neighbour in the manager's collection view,
        /// first the one before it, else the one after it. When the list ends up empty the user is
        /// offered a factory reset.
        /// </summary>
        void ExecuteDeleteSettingsCommand()
        {
            try
            {
                // remove favorite
                if (CurrentSettings != null && ExportRouteManager.Current.SettingsCollectionView.Contains(CurrentSettings))
                {

                    // get favorite before delete
                    ExportRouteSettings prev = ExportRouteManager.Current.SettingsCollectionView.GetPrevious(CurrentSettings);
                    ExportRouteSettings next = ExportRouteManager.Current.SettingsCollectionView.GetNext(CurrentSettings);

                    // remove last entry
                    ExportRouteManager.Current.SettingsList.Remove(CurrentSettings);
                    // Refresh updates the collection view after the removal, so the lookups below
                    // see the current contents.
                    ExportRouteManager.Current.Refresh();

                    // set favorite again
                    if (prev != null && ExportRouteManager.Current.SettingsCollectionView.Any(s => s.GUID == prev.GUID))
                    {
                        CurrentSettings = ExportRouteManager.Current.SettingsCollectionView.First(s => s.GUID == prev.GUID);
                    }
                    else if (next != null && ExportRouteManager.Current.SettingsCollectionView.Any(s => s.GUID == next.GUID))
                    {
                        CurrentSettings = ExportRouteManager.Current.SettingsCollectionView.First(s => s.GUID == next.GUID);
                    }
                }

                // Asks only when the list is empty; answering Cancel leaves the list empty.
                if (SettingsList.IsNullOrEmpty() && MessageBoxEx.Show(View, "No export settings available! Reset to the factory defaults?", Resources.Text_Question, MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
                {
                    RestoreFactoryDefaults();
                }

            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ExportRouteOptionsEditViewModel.ExecuteDeleteSettingsCommand failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Replaces all entries with the factory defaults. The selection is cleared first so no
        /// command or binding acts on an entry that is being removed.
        /// </summary>
        internal void RestoreFactoryDefaults()
        {
            // delete first to force a restore factory defaults also for valid settings
            try
            {
                // clean up
                CurrentSettings = null;

                // clean up
                SettingsList.Clear();

                // restore defaults
                ExportRouteManager.RestoreFactorySettings();

                // set current settings
                OnPropertyChanged(nameof(SettingsList));
                // Both notifications are raised so bindings reread the refilled list;
                // CurrentSettings is still null here, so the change handler returns early.
                OnPropertyChanged(nameof(CurrentSettings));
                // Selects the first restored entry, or null if the restore produced none.
                CurrentSettings = SettingsList.FirstOrDefault();

            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ExportRouteOptionsViewModel.ExecuteRestoreFactoryDefaultsCommand failed: {ex}", "Error");
            }
        }

        public ICommand AddPictureCommand
        {
            get
            {
                return addPictureCommand ?? (addPictureCommand = new CommandHandler(() => ExecuteAddPictureCommand(), () => CurrentSettings != null));
            }
        }

        /// <summary>
        /// Lets the user pick several pictures, keeps those with a supported extension, adds their
        /// stored names to the current entry without duplicates and reloads the gallery.
        /// </summary>
        void ExecuteAddPictureCommand()
        {
            try
            {
                // prepare settings folder
                if (string.IsNullOrEmpty(Settings.Default.LastExportRoutePictureFolder))
                {
                    Settings.Default.LastExportRoutePictureFolder = PathHelper.GetExportRouteSettingsUserFolder();
                }

                CommonOpenFileDialog dlg = new CommonOpenFileDialog
                {
                    Title = Resources.Text_SelectAPicture,
                    DefaultExtension = ".jpg",
                    IsFolderPicker = false,
                    Multiselect = true,
                    EnsureFileExists = true,
                    EnsurePathExists = true,
                    EnsureValidNames = true,
                    EnsureReadOnly = true,
                    InitialDirectory = Settings.Default.LastExportRoutePictureFolder
                };
                // Goes on only for an OK result with at least one file chosen.
                if (CommonDialogHelper.ShowDialog(dlg) == CommonFileDialogResult.Ok && dlg.FileNames != null && dlg.FileNames.Any())
                {
                    // store last path
                    Settings.Default.LastExportRoutePictureFolder = Path.GetDirectoryName(dlg.FileNames.First());
                    Settings.Default.Save();

                    // check file extensions
                    string[] extensions = { ".jpg", ".jpeg", ".bmp", ".png" };
                    foreach (string fileName in dlg.FileNames)
                    {
                        // The name is lowercased before the extension is taken, so "Photo.JPG"
                        // yields ".jpg" and matches. Files with other extensions, such as ".gif",
                        // are skipped without a message.
                        if (extensions.Contains(Path.GetExtension(fileName.ToLowerInvariant())))
                        {

                            // the filename and its parent directory are stored
                            string pictureFilename = FilenameHelper.GetFilenameAndParentDirectory(fileName);

                            // avoid multiple setting items
                            if (!CurrentSettings.ImageFilenames.Contains(pictureFilename))
                            {
                                CurrentSettings.ImageFilenames.Add(pictureFilename);
                            }
                        }
                    }

                    // refreh gallery
                    RefreshGallery();

                }

            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ExportRouteOptionsEditViewModel.ExecuteAddPictureCommand failed: {ex}", "Error");
            }
        }

        public ICommand RemovePictureCommand
        {
            get
            {
                return removePictureCommand ?? (removePictureCommand = new CommandHandler(() => ExecuteRemovePictureCommand(), () => CurrentSettings != null));
            }
        }

        /// <summary>
        /// Removes the picture selected in the gallery from the display and, when it is a
        /// BitmapImage with a source URI, also removes the matching entry from the current entry's
        /// ImageFilenames.
        /// </summary>
        void ExecuteRemovePictureCommand()
        {
            try
            {
                // remove images
                if (CurrentSettings != null && Gallery != null && Gallery.Images != null)
                {
                    ImageSource selectedImage = Gallery.SelectedImage;
                    if (selectedImage != null)
                    {
                        // remove the index from ui
                        if (Gallery.Images.Contains(selectedImage))
                        {
                            // The displayed image is removed first; for image sources that are not
                            // BitmapImage, this is the only change.
                            Gallery.Images.Remove(selectedImage);
                        }

                        // remove the index from setting
                        if (selectedImage is BitmapImage image)
                        {
                            Uri uri = image.UriSource;
                            if (uri != null)
                            {
                                // get filename from images
                                string filename = CurrentSettings.ImageFilenames.FirstOrDefault(p => p.Equals(FilenameHelper.GetFilenameAndParentDirectory(uri.LocalPath), StringComparison.InvariantCultureIgnoreCase))
                                    ?? CurrentSettings.ImageFilenames.FirstOrDefault(p => p.Equals(Path.GetFileName(uri.LocalPath), StringComparison.InvariantCultureIgnoreCase));
                                // When neither form matches, the image leaves the display but its
                                // stored name stays.
                                if (filename != null)
                                {
                                    // remove key
                                    if (CurrentSettings.ImageFilenames.Contains(filename))
                                    {
                                        CurrentSettings.ImageFilenames.Remove(filename);
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ExportRouteOptionsEditViewModel.ExecuteRemovePictureCommand failed: {ex}", "Error");
            }
        }


        public ICommand RemoveAllPicturesCommand
        {
            get
            {
                return removeAllPicturesCommand ?? (removeAllPicturesCommand = new CommandHandler(() => ExecuteRemoveAllPicturesCommand(), () => CurrentSettings != null));
            }
        }

        /// <summary>
        /// Clears the display and the stored list together, so the gallery and ImageFilenames stay
        /// in step.
        /// </summary>
        void ExecuteRemoveAllPicturesCommand()
        {
            try
            {
                if (CurrentSettings != null)
                {
                    // remove all items
                    Gallery.Clear();
                    CurrentSettings.ImageFilenames.Clear();
                }

            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ExportRouteOptionsEditViewModel.ExecuteRemoveAllPicturesCommand failed: {ex}", "Error");
            }
        }

        public ICommand TranslateDescriptionCommand
        {
            get
            {
                // Enabled only when an entry is selected and its description is not empty.
                return translateDescriptionCommand ?? (translateDescriptionCommand = new CommandHandler(() => ExecuteTranslateDescriptionCommand(), () => !string.IsNullOrEmpty(CurrentSettings?.Description)));
            }
        }

        /// <summary>
        /// Opens a web translation page with the description in the query string, in a window that
        /// does not block this dialog.
        /// </summary>
        void ExecuteTranslateDescriptionCommand()
        {
            try
            {
                if (CurrentSettings != null)
                {
                    // The description is URL-encoded so spaces, ampersands and line breaks survive
                    // inside the query string.
                    Uri url = new Uri($"https://translate.google.com/?tab=wT&text={HttpUtility.UrlEncode(CurrentSettings.Description)}");
                    ModalBrowserView2 dlg = new ModalBrowserView2("GoogleTranslator")
                    {
                        Title = "Google Translator",
                        Owner = View,
                        Url = url.AbsoluteUri
                    };
                    // Show rather than ShowDialog, so the user can keep editing while the page is
                    // open.
                    dlg.Show();
                }
               
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ExportRouteOptionsEditViewModel.ExecuteTranslateDescriptionCommand failed: {ex}", "Error");
            }
        }

        #endregion
        
        #region Public Properties

        /// <summary>
        /// Refresh gallery images from file system
        /// </summary>
        public void RefreshGallery()
        {

            if (CurrentSettings?.ImageFilenames?.Any() == true)
            {
                // Passes a copy of the list, so the gallery does not hold the entry's own
                // collection. With no pictures nothing is reloaded, and the current gallery
                // contents stay as they are.
                Gallery.ReadImages(CurrentSettings.ImageFilenames.ToList());
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gallery of the pictures of the current settings
        /// </summary>
        public ImageGalleryViewModel Gallery
        {
            get
            {
                if (gallery == null)
                {
                    // Created lazily with the examples folder of the export settings.
                    gallery = new ImageGalleryViewModel(PathHelper.GetExportRouteSettingsExamplesFolder());
                }
                return gallery;
            }
        }

        public ObservableCollection<RefineRouteOption> ARRoutePointNumbers
        {
            get
            {
                if (arRoutePointNumbers == null)
                {
                    // The field is assigned before UpdateRoutePointNumbers runs, so its reads of
                    // ARRoutePointNumbers return this collection and do not re-enter this branch.
                    arRoutePointNumbers = new ObservableCollection<RefineRouteOption>();
                    // Runs only here, on first access; if no entry is selected at that point, the
                    // list stays empty.
                    UpdateRoutePointNumbers();
                }

                return arRoutePointNumbers;
            }
        }

        /// <summary>
        /// Update PointNumbers on ShapingPointOption Change (Navigation, Summilation)
        /// </summary>
        private void UpdateRoutePointNumbers()
        {
            // Without a selected entry there is no ARMaxNumber to keep, so the list is left
            // unchanged.
            if (CurrentSettings == null)
            {
                return;
            }

            // Read before the list is cleared so the earlier choice can be written back
            // afterwards.
            int routePointNumberTemp = CurrentSettings?.ARMaxNumber ?? 0;

            // Cleared and refilled rather than replaced, so controls bound to this collection keep
            // the same instance.
            ARRoutePointNumbers.Clear();

            // Both branches offer the same keys except 102, which only the list for an enabled shaping option
            // contains.
            if (MainViewModel.ShapingPointOption == ShapingPointOptionEnum.Disabled)
            {
                ARRoutePointNumbers.Add(new RefineRouteOption(0, Resources.Text_RefineRouteMaxPoints_Individual));
                ARRoutePointNumbers.Add(new RefineRouteOption(2, Resources.Text_RefineRouteMaxPoints_2));
                ARRoutePointNumbers.Add(new RefineRouteOption(10, Resources.Text_RefineRouteMaxPoints_10));
                ARRoutePointNumbers.Add(new RefineRouteOption(16, Resources.Text_RefineRouteMaxPoints_16));
                ARRoutePointNumbers.Add(new RefineRouteOption(25, Resources.Text_RefineRouteMaxPoints_25));
                ARRoutePointNumbers.Add(new RefineRouteOption(29, Resources.Text_RefineRouteMaxPoints_29));
                ARRoutePointNumbers.Add(new RefineRouteOption(49, Resources.Text_RefineRouteMaxPoints_49));
                ARRoutePointNumbers.Add(new RefineRouteOption(100, Resources.Text_RefineRouteMaxPoints_100));
                ARRoutePointNumbers.Add(new RefineRouteOption(256, Resources.Text_RefineRouteMaxPoints_256));
            }
            else
            {
                ARRoutePointNumbers.Add(new RefineRouteOption(0, Resources.Text_RefineRouteMaxPoints_Individual));
                ARRoutePointNumbers.Add(new RefineRouteOption(2, Resources.Text_RefineRouteMaxPoints_2));
                ARRoutePointNumbers.Add(new RefineRouteOption(10, Resources.Text_RefineRouteMaxPoints_10));
                ARRoutePointNumbers.Add(new RefineRouteOption(16, Resources.Text_RefineRouteMaxPoints_16));
                ARRoutePointNumbers.Add(new RefineRouteOption(25, Resources.Text_RefineRouteMaxPoints_25));
                ARRoutePointNumbers.Add(new RefineRouteOption(29, Resources.Text_RefineRouteMaxPoints_29));
                ARRoutePointNumbers.Add(new RefineRouteOption(49, Resources.Text_RefineRouteMaxPoints_49));
                ARRoutePointNumbers.Add(new RefineRouteOption(100, Resources.Text_RefineRouteMaxPoints_100));
                ARRoutePointNumbers.Add(new RefineRouteOption(102, Resources.Text_RefineRouteMaxPoints_102));
                ARRoutePointNumbers.Add(new RefineRouteOption(256, Resources.Text_RefineRouteMaxPoints_256));
            }

            // Keep old choice
            if (ARRoutePointNumbers.Any(n => n.Key == routePointNumberTemp))
            {
                CurrentSettings.ARMaxNumber = routePointNumberTemp;
            }
        }
        #endregion
    }
}
