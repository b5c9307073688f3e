/*
 * Keeps the list of routing profiles that the routing options popup shows, backed by one JSON file
 * per profile in the routing profiles folder. Reload and ReadRoutingProfiles read those files into
 * the RoutingProfiles collection. SaveRoutingProfiles writes them back, numbering SortingId in
 * list order so that the next read restores the same order. The commands add, edit, delete,
 * reorder, import and translate profiles, and every change of the selected profile goes out as a
 * SelectedRoutingProfileChangedMessage on the default messenger. ExportAll and ImportAll mirror
 * the profile and icon folders to and from the synchronize folder, and ImportAll ends with a
 * Reload.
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
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using DorsaTia.CustomControls;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Migrations;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Views;

namespace DorsaTia.ViewModels;

public class RoutingProfilesViewModel : ViewModelBase, IPopupCommandProvider
{
    #region Fields

    /// <summary>
    /// Default view of the profile collection. It is set only when the RoutingProfiles getter first
    /// creates the collection, and the move commands refresh it after reordering.
    /// </summary>
    private ICollectionView routingProfilesCollectionView;

    private ObservableCollection<RoutingProfileViewModel> routingProfiles;

    private RoutingProfileViewModel selectedRoutingProfile;

    private bool isRoutingProfilesPopupVisible;

    #endregion

    #region Properties

    /// <summary>
    /// Read through MainViewModel.Current on every access rather than stored, so it follows
    /// whatever garage the routing options currently hold.
    /// </summary>
    public GarageViewModel GarageViewModel => MainViewModel.Current.RoutingOptionsViewModel.GarageViewModel;

    #endregion

    #region DialogViewModel

    /// <summary>
    /// Loads the profiles as soon as the view model is built, so the list is filled before any
    /// binding reads it.
    /// </summary>
    public RoutingProfilesViewModel()
    {
        Reload();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Hooks every raise of SelectedRoutingProfile, whether it comes from the setter or from a
    /// direct call, so that a selection also broadcasts the new profile and closes the popup.
    /// </summary>
    public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        if (propertyName == "SelectedRoutingProfile")
        {
            // The message is sent before the base raise, so messenger listeners see the new
            // selection before bound views are told of the change.
            Messenger.Default.Send(new SelectedRoutingProfileChangedMessage(SelectedRoutingProfile, SelectedRoutingProfileChangedMessage.ActionEnum.SelectionChanged));
            IsRoutingProfilesPopupVisible = false;
        }

        base.OnPropertyChanged(propertyName);
    }

    /// <summary>
    /// Rereads the profile files.
    /// </summary>
    public void Reload()
    {
        // When the folder does not exist nothing is read and the collection keeps its current
        // content.
        string routingOptionsFolder = PathHelper.GetRoutingProfilesFolder();
        if (Directory.Exists(routingOptionsFolder))
        {
            // Runs before enumerating, so a profile file this helper creates is picked up by the
            // same read.
            OfflineRoutingProfileHelper.EnsureOfflineProfileExists();

            // Takes every file in the folder. ReadRoutingProfiles then skips anything that is not
            // a .json file.
            List<string> files = Directory.EnumerateFiles(routingOptionsFolder).ToList();
            ReadRoutingProfiles(files);
        }
    }

    #endregion

    #region Collections

    /// <summary>
    /// Gets the RoutingProfiles.
    /// </summary>
    public ObservableCollection<RoutingProfileViewModel> RoutingProfiles
    {
        get
        {
            // Lazy creation: the collection, its CollectionChanged hook and the default view are
            // all made together on first access, so routingProfilesCollectionView stays null until
            // RoutingProfiles has been read once.
            if (routingProfiles == null)
            {
                routingProfiles = new ObservableCollection<RoutingProfileViewModel>();
                routingProfiles.CollectionChanged += RoutingProfiles_CollectionChanged;

                routingProfilesCollectionView =
                    System.Windows.Data.CollectionViewSource.GetDefaultView(routingProfiles);
            }
            return routingProfiles;
        }
    }

    /// <summary>
    /// HasRoutingProfiles is computed and has no setter, so every add, remove, move or clear raises
    /// its change here.
    /// </summary>
    private void RoutingProfiles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        OnPropertyChanged("HasRoutingProfiles");
    }

    /// <summary>
    /// Gets HasRoutingProfiles property.
    /// </summary>
    public bool HasRoutingProfiles => routingProfiles != null && routingProfiles.Count > 0;

    /// <summary>
    /// Gets/sets the SelectedRoutingProfile property.
    /// </summary>
    public RoutingProfileViewModel SelectedRoutingProfile
    {
        get => selectedRoutingProfile;
        set
        {
            SetProperty(ref selectedRoutingProfile, value, "SelectedRoutingProfile");
        }
    }

    /// <summary>
    /// Gets/sets the IsRoutingProfilesPopupVisible property.
    /// </summary>
    public bool IsRoutingProfilesPopupVisible
    {
        get => isRoutingProfilesPopupVisible;
        set
        {
            SetProperty(ref isRoutingProfilesPopupVisible, value, "IsRoutingProfilesPopupVisible");
        }
    }

    /// <summary>
    /// Gets HasSelectedRoutingProfile property.
    /// </summary>
    public bool HasSelectedRoutingProfile => selectedRoutingProfile != null;

    #endregion

    #region Commands

    #region AddRoutingProfileCommand

    private ICommand addRoutingProfileCommand;

    /// <summary>
    /// Add a new RoutingProfile.
    /// </summary>
    /// <returns></returns>
    public ICommand AddRoutingProfileCommand
    {
        get
        {
            // Every command property follows the same pattern: the handler is created on first
            // read and cached in its field, so bindings always get the same instance.
            return addRoutingProfileCommand ?? (addRoutingProfileCommand = new CommandHandler(
                () => ExecuteAddRoutingProfileCommand(),
                () => true));  // can always execute
        }
    }

    /// <summary>
    /// Opens the edit dialog on a fresh, empty profile. Nothing is added when the dialog is
    /// cancelled or closed without a true result.
    /// </summary>
    private void ExecuteAddRoutingProfileCommand()
    {
        try
        {
            RoutingProfileEditView routingProfileEditView =
                new RoutingProfileEditView
                {
                    Owner = MainViewModel.GetMainWindow()
                };

            // The edit view model wraps the new profile, and its RoutingProfile property is what
            // gets added after the dialog returns.
            RoutingProfileEditViewModel routingProfileEditViewModel = new RoutingProfileEditViewModel(new RoutingProfileViewModel());
            routingProfileEditView.DataContext = routingProfileEditViewModel;

            bool? result = routingProfileEditView.ShowDialog();
            if (result.GetValueOrDefault())
            {
                // The Contains guard prevents a second entry if the same instance already reached
                // the collection while the dialog was open.
                if (!RoutingProfiles.Contains(routingProfileEditViewModel.RoutingProfile))
                {
                    RoutingProfiles.Add(routingProfileEditViewModel.RoutingProfile);
                }
                // Saving rewrites every file, so the new profile gets the last SortingId. With two
                // existing profiles it is written with SortingId 2.
                SaveRoutingProfiles();
                // Listeners get the Added action only after the file is written.
                Messenger.Default.Send(new SelectedRoutingProfileChangedMessage(routingProfileEditViewModel.RoutingProfile, SelectedRoutingProfileChangedMessage.ActionEnum.Added));
            }
        }
        catch (Exception exception)
        {
            MessageBoxEx.Show(exception.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
        }
    }

    #endregion

    #region ReorderedCommand

    private ICommand reorderedCommand;

    /// <summary>
    /// The ReorderedCommand.
    /// </summary>
    /// <returns></returns>
    public ICommand ReorderedCommand
    {
        get
        {
            return reorderedCommand ?? (reorderedCommand = new CommandHandler(
                () => SaveRoutingProfiles(),
                () => true));  // can always execute
        }
    }

    #endregion

    #region SaveRoutingProfilesCommand

    private ICommand saveRoutingProfilesCommand;

    /// <summary>
    /// The SaveRoutingProfilesCommand.
    /// </summary>
    /// <returns></returns>
    public ICommand SaveRoutingProfilesCommand
    {
        get
        {
            return saveRoutingProfilesCommand ?? (saveRoutingProfilesCommand = new CommandHandler(
            () => ExecuteSaveRoutingProfilesCommand(),
                () => true));  // can always execute
        }
    }

    /// <summary>
    /// Same write loop as SaveRoutingProfiles, but it has no empty-list check and reports errors in
    /// a message box instead of the trace.
    /// </summary>
    private void ExecuteSaveRoutingProfilesCommand()
    {
        try
        {
            string routingOptionsFolder = PathHelper.GetRoutingProfilesFolder();
            if (Directory.Exists(routingOptionsFolder))
            {
                // SortingId is renumbered from 0 in collection order. For A, B, C the files get 0,
                // 1 and 2, which ReadRoutingProfiles uses to restore the order.
                int sortingId = 0;
                foreach (RoutingProfileViewModel routingProfile in RoutingProfiles)
                {
                    string filename = Path.Combine(routingOptionsFolder, routingProfile.Filename);
                    if (File.Exists(filename))
                    {
                        File.Delete(filename);
                    }

                    routingProfile.SortingId = sortingId++;
                    File.WriteAllText(filename, JsonConvert.SerializeObject(routingProfile, Formatting.Indented));
                }
            }
        }
        catch (Exception exception)
        {
            MessageBoxEx.Show(exception.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
        }
    }

    #endregion

    #region TranslateDisplayNameCommand

    private ICommand translateDisplayNamesCommand;

    /// <summary>
    /// The TranslateDisplayNameCommand.
    /// </summary>
    /// <returns></returns>
    public ICommand TranslateDisplayNamesCommand
    {
        get
        {
            return translateDisplayNamesCommand ?? (translateDisplayNamesCommand = new CommandHandler(
                () => ExecuteTranslateDisplayNamesCommand(),
                () => RoutingProfiles.Any()));
        }
    }

    /// <summary>
    /// async void because it runs as a command handler. Exceptions from the awaited calls are
    /// caught here, so none escape to the dispatcher.
    /// </summary>
    private async void ExecuteTranslateDisplayNamesCommand()
    {
        try
        {
            // The progress window runs from 0 to the number of profiles and is closed under this
            // method's name in the finally block.
            ProgressInfoManager.Current.Open(
                    MainViewModel.GetMainWindow(),
                    0,
                    RoutingProfiles.Count(),
                    0,
                    Properties.Resources.Progress_Translating,
                    true,
                    nameof(ExecuteTranslateDisplayNamesCommand));

            foreach (RoutingProfileViewModel routingProfile in RoutingProfiles)
            {
                // Progress is advanced before each profile's translation, so with 3 profiles it
                // reads 1 while the first one is being translated.
                ProgressInfoManager.Current.IncrementProgress(nameof(ExecuteTranslateDisplayNamesCommand));

                // Profiles are translated one after another. The next one starts only when the
                // previous profile's twelve calls have finished.
                await TranslateDisplayNames(routingProfile);
            }
        }
        catch (Exception exception)
        {
            ProgressInfoManager.Current.Close(false, nameof(ExecuteTranslateDisplayNamesCommand));
            MessageBoxEx.Show(exception.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
        }
        finally
        {
            ProgressInfoManager.Current.Close(false, nameof(ExecuteTranslateDisplayNamesCommand));
        }
    }

    /// <summary>
    /// Translates the current DisplayName from the current UI culture into each target culture, one
    /// awaited call at a time.
    /// </summary>
    private async Task TranslateDisplayNames(RoutingProfileViewModel routingProfile)
    {
        try
        {
            // If any call throws, the languages after it keep their previous values for this
            // profile. The error is traced and the outer loop goes on with the next profile.
            routingProfile.DisplayName_en_GB = await TranslatorHelper.TranslateTextAsync(routingProfile.DisplayName, UiCulture.CurrentCulture.ISOCode, "en-EN");
            routingProfile.DisplayName_en_US = await TranslatorHelper.TranslateTextAsync(routingProfile.DisplayName, UiCulture.CurrentCulture.ISOCode, "en-US");
            routingProfile.DisplayName_fr_FR = await TranslatorHelper.TranslateTextAsync(routingProfile.DisplayName, UiCulture.CurrentCulture.ISOCode, "fr-FR");
            routingProfile.DisplayName_de_DE = await TranslatorHelper.TranslateTextAsync(routingProfile.DisplayName, UiCulture.CurrentCulture.ISOCode, "de-DE");
            routingProfile.DisplayName_es_ES = await TranslatorHelper.TranslateTextAsync(routingProfile.DisplayName, UiCulture.CurrentCulture.ISOCode, "es-ES");
            routingProfile.DisplayName_it_IT = await TranslatorHelper.TranslateTextAsync(routingProfile.DisplayName, UiCulture.CurrentCulture.ISOCode, "it-IT");
            routingProfile.DisplayName_nl_NL = await TranslatorHelper.TranslateTextAsync(routingProfile.DisplayName, UiCulture.CurrentCulture.ISOCode, "nl-NL");
            routingProfile.DisplayName_pt_PT = await TranslatorHelper.TranslateTextAsync(routingProfile.DisplayName, UiCulture.CurrentCulture.ISOCode, "pt-PT");
            routingProfile.DisplayName_zh_CN = await TranslatorHelper.TranslateTextAsync(routingProfile.DisplayName, UiCulture.CurrentCulture.ISOCode, "zh-CN");
            routingProfile.DisplayName_ru_RU = await TranslatorHelper.TranslateTextAsync(routingProfile.DisplayName, UiCulture.CurrentCulture.ISOCode, "ru-RU");
            routingProfile.DisplayName_ja_JP = await TranslatorHelper.TranslateTextAsync(routingProfile.DisplayName, UiCulture.CurrentCulture.ISOCode, "ja-JP");
            routingProfile.DisplayName_ro_RO = await TranslatorHelper.TranslateTextAsync(routingProfile.DisplayName, UiCulture.CurrentCulture.ISOCode, "ro-RO");
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"RoutingProfileViewModel.TranslateDisplayName failed: {ex}", "Error");
        }
    }

    #endregion

    #region OpenRoutingProfilesCommand

    private ICommand openRoutingProfilesCommand;

    /// <summary>
    /// The OpenRoutingProfilesCommand.
    /// </summary>
    /// <returns></returns>
    public ICommand OpenRoutingProfilesCommand
    {
        get
        {
            return openRoutingProfilesCommand ?? (openRoutingProfilesCommand = new CommandHandler(
                () => ExecuteOpenRoutingProfilesCommand(),
                () => true));  // can always execute
        }
    }

    /// <summary>
    /// Lets the user pick any number of .json files and loads them in place of the current list.
    /// The files are not copied into the profiles folder here.
    /// </summary>
    private void ExecuteOpenRoutingProfilesCommand()
    {
        try
        {
            CommonOpenFileDialog openFileDialog = new CommonOpenFileDialog
            {
                Title = Properties.Resources.Title_SelectRoutingProfiles,
                DefaultExtension = ".json",
                IsFolderPicker = false,
                Multiselect = true,
                EnsureFileExists = true,
                InitialDirectory = PathHelper.GetRoutingProfilesFolder()
            };
            openFileDialog.Filters.Add(new CommonFileDialogFilter(Properties.Resources.Text_RoutingProfile, "json"));

            CommonFileDialogResult result = CommonDialogHelper.ShowDialog(openFileDialog);
            // Cancelling, or confirming with no files selected, leaves the current list untouched.
            if (result == CommonFileDialogResult.Ok && openFileDialog.FileNames != null && openFileDialog.FileNames.Any())
            {
                // ReadRoutingProfiles clears the collection first, so only the chosen files remain
                // listed. A later SaveRoutingProfiles writes them into the profiles folder under
                // their own Filename.
                ReadRoutingProfiles(openFileDialog.FileNames.ToList());
            }
        }
        catch (Exception exception)
        {
            MessageBoxEx.Show(exception.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
        }
    }

    #endregion

    /// <summary>
    /// Persists the whole list. ReorderedCommand calls it, and so do the add and edit flows. Errors
    /// are only traced, and an empty list writes nothing.
    /// </summary>
    public void SaveRoutingProfiles()
    {
        try
        {
            string routingOptionsFolder = PathHelper.GetRoutingProfilesFolder();
            if (RoutingProfiles.Any() && Directory.Exists(routingOptionsFolder))
            {
                int sortingId = 0;
                foreach (RoutingProfileViewModel routingProfile in RoutingProfiles)
                {
                    string filename = Path.Combine(routingOptionsFolder, routingProfile.Filename);
                    if (File.Exists(filename))
                    {
                        // The existing file is removed before the rewrite. Each profile keeps its
                        // own Filename, so this is the file that is then written again.
                        File.Delete(filename);
                    }

                    // This numbering is what makes reordering persistent. After moving C above B
                    // in A, B, C, the files hold A=0, C=1, B=2.
                    routingProfile.SortingId = sortingId++;
                    File.WriteAllText(filename, JsonConvert.SerializeObject(routingProfile, Formatting.Indented));
                }
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"RoutingProfilesViewModel.ReadRoutingProfiles failed: {ex}", "Error");
        }
    }

    /// <summary>
    /// Replaces the whole collection with the profiles parsed from the given paths. Files that
    /// cannot be read as profiles are skipped, so a bad file never stops the rest from loading.
    /// </summary>
    private void ReadRoutingProfiles(List<string> filenames)
    {
        try
        {
            // Cleared before parsing, so if the whole read fails the list stays empty rather than
            // half filled.
            RoutingProfiles.Clear();

            List<RoutingProfileViewModel> newRoutingProfiles = new();
            foreach (string filename in filenames)
            {
                // The extension test ignores case, so a name ending in ".JSON" is accepted too.
                if (File.Exists(filename) && Path.GetExtension(filename).Equals(".json", StringComparison.CurrentCultureIgnoreCase))
                {
                    string registryItem = File.ReadAllText(filename);
                    // A cheap content check: any file whose text lacks the "RoutingType" substring
                    // is skipped without trying to deserialize it.
                    if (registryItem?.Contains("RoutingType") == true)
                    {
                        try
                        {
                            RoutingProfile? profile = JsonConvert.DeserializeObject<RoutingProfile>(registryItem);
                            // Profiles are de-duplicated by GUID. The first file in enumeration
                            // order wins and later files with the same GUID are dropped.
                            if (profile != null && !newRoutingProfiles.Any(v => v.GUID == profile.GUID))
                            {
                                RoutingProfileViewModel routingProfileViewModel = new RoutingProfileViewModel(profile);
                                // Validate runs before the profile is added, so every listed
                                // profile has been through it.
                                routingProfileViewModel.Validate();

                                newRoutingProfiles.Add(routingProfileViewModel);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Try to migrate RoutingProfile from V6.0.2 to V6.1.0
                            try
                            {
                                // Only reached when the current model's deserialization throws.
                                // The same text is then parsed as the legacy RoutingProfileV602
                                // shape and converted through its own constructor.
                                RoutingProfileV602? routingProfileV602 = JsonConvert.DeserializeObject<RoutingProfileV602>(registryItem);
                                if (routingProfileV602 != null)
                                {
                                    RoutingProfileViewModel routingProfile = new(routingProfileV602);
                                    // The legacy path applies the same GUID de-duplication as the
                                    // normal path.
                                    if (routingProfile != null && !newRoutingProfiles.Any(v => v.GUID == routingProfile.GUID))
                                    {
                                        routingProfile.Validate();
                                        newRoutingProfiles.Add(routingProfile);
                                    }
                                }
                            }
                            catch (Exception exV60)
                            {
                                Trace.WriteLine($"Migrating a RoutingProfile from Version 6.0.2 to 6.1.0 failed: {exV60}", "Error");
                            }

                            // This trace is written even when the legacy conversion succeeded.
                            Trace.WriteLine($"ReadRoutingProfiles failed: {ex}", "Error");
                        }
                    }
                }
            }

            if (newRoutingProfiles != null && newRoutingProfiles.Any())
            {
                // If any profile has a SortingId above 0, the list was saved before, and all
                // profiles are ordered by SortingId alone. After a save the first profile holds 0
                // and the rest hold 1 and up, so this branch applies.
                if (newRoutingProfiles.Any(p => p.SortingId > 0))
                {
                    foreach (RoutingProfileViewModel routingProfile in newRoutingProfiles.OrderBy(p => p.SortingId))
                    {
                        RoutingProfiles.Add(routingProfile);
                    }
                }
                else
                {
                    // With no saved order, the profiles of the one routing type tested here come
                    // first, sorted by display name, and all others follow.
                    List<RoutingProfileViewModel> orderForVehicles = newRoutingProfiles.Where(p => p.RoutingType == RoutingTypeEnum.Valhalla).OrderBy(p => p.DisplayName).ToList();
                    List<RoutingProfileViewModel> orderForOthers = newRoutingProfiles.Where(p => p.RoutingType != RoutingTypeEnum.Valhalla).ToList();

                    foreach (RoutingProfileViewModel routingProfile in orderForVehicles)
                    {
                        RoutingProfiles.Add(routingProfile);
                    }

                    if (orderForOthers.Any(p => p.SortingId > 0))
                    {
                        foreach (RoutingProfileViewModel routingProfile in orderForOthers.OrderBy(p => p.SortingId))
                        {
                            RoutingProfiles.Add(routingProfile);
                        }
                    }
                    else
                    {
                        // In this branch no SortingId is above 0, so the remaining profiles end up
                        // sorted by display name. One profile saved alone with SortingId 0 lands
                        // here as well.
                        foreach (RoutingProfileViewModel routingProfile in orderForOthers.OrderBy(p => p.DisplayName))
                        {
                            RoutingProfiles.Add(routingProfile);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"RoutingProfilesViewModel.ReadRoutingProfiles failed: {ex}", "Error");
        }
    }

    #region SelectRoutingProfileCommand

    private ICommand selectRoutingProfileCommand;

    /// <summary>
    /// The SelectRoutingProfileCommand.
    /// </summary>
    /// <returns></returns>
    public ICommand SelectRoutingProfileCommand
    {
        get
        {
            return selectRoutingProfileCommand ?? (selectRoutingProfileCommand = new CommandHandler(
            // CS8622: parameter cannot be null due to cast
            e => ExecuteSelectRoutingProfileCommand((MouseButtonEventArgs)e),
                () => true));
        }
    }

    /// <summary>
    /// The event args are not read. Raising the property by hand re-sends the SelectionChanged
    /// message for the current profile and closes the popup, whether or not the selection changed.
    /// </summary>
    private void ExecuteSelectRoutingProfileCommand(MouseButtonEventArgs e)
    {
        try
        {
            OnPropertyChanged("SelectedRoutingProfile");
            IsRoutingProfilesPopupVisible = false;
        }
        catch (Exception exception)
        {
            MessageBoxEx.Show(exception.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
        }
    }

    #endregion

    #region MoveUpCommand

    private ICommand moveUpCommand;

    /// <summary>
    /// The MoveUpCommand.
    /// </summary>
    /// <returns></returns>
    public ICommand MoveUpCommand
    {
        get
        {
            return moveUpCommand ?? (moveUpCommand = new CommandHandler(
            // CS8622: parameter cannot be null due to cast
            vm => ExecuteMoveUpCommand((RoutingProfileViewModel)vm),
                () => true));
        }
    }

    /// <summary>
    /// Moves a profile one step up, and the first profile wraps to the end. With three profiles:
    /// index 2 goes to 1, and index 0 goes to 2.
    /// </summary>
    private void ExecuteMoveUpCommand(RoutingProfileViewModel routingProfileViewModel)
    {
        try
        {
            // The position is looked up by instance. Any exception from the move is caught and
            // only traced.
            int index = RoutingProfiles.IndexOf(routingProfileViewModel);
            if (index > 0 && index <= RoutingProfiles.Count() - 1)
            {
                RoutingProfiles.Move(index, index - 1);
            }
            else if (index <= 0)
            {
                RoutingProfiles.Move(index, RoutingProfiles.Count() - 1);
            }
            else if (index >= RoutingProfiles.Count - 1)
            {
                RoutingProfiles.Move(index, 0);
            }

            // Refreshes the default view so that views bound to it show the new order. The order
            // is written to disk only when a save runs.
            routingProfilesCollectionView.Refresh();
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"RoutingProfileViewModel.ExecuteMoveUpCommand failed: {ex}", "Error");
        }
    }

    #endregion

    #region MoveDownCommand

    private ICommand moveDownCommand;

    /// <summary>
    /// The MoveDownCommand.
    /// </summary>
    /// <returns></returns>
    public ICommand MoveDownCommand
    {
        get
        {
            return moveDownCommand ?? (moveDownCommand = new CommandHandler(
            // CS8622: parameter cannot be null due to cast
            vm => ExecuteMoveDownCommand((RoutingProfileViewModel)vm),
                () => true));
        }
    }

    /// <summary>
    /// Moves a profile one step down, and the last profile wraps to the top. With three profiles:
    /// index 0 goes to 1, and index 2 goes to 0.
    /// </summary>
    private void ExecuteMoveDownCommand(RoutingProfileViewModel routingProfileViewModel)
    {
        try
        {
            int index = RoutingProfiles.IndexOf(routingProfileViewModel);
            if (index >= 0 && index < RoutingProfiles.Count() - 1)
            {
                RoutingProfiles.Move(index, index + 1);
            }
            else if (index >= RoutingProfiles.Count - 1)
            {
                RoutingProfiles.Move(index, 0);
            }

            routingProfilesCollectionView.Refresh();
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"RoutingProfileViewModel.ExecuteMoveUpCommand failed: {ex}", "Error");
        }
    }

    #endregion

    #region EditRoutingProfileCommand

    private ICommand editRoutingProfileCommand;

    /// <summary>
    /// The EditRoutingProfileCommand.
    /// </summary>
    /// <returns></returns>
    public ICommand EditRoutingProfileCommand
    {
        get
        {
            return editRoutingProfileCommand ?? (editRoutingProfileCommand = new CommandHandler(
    // CS8622: parameter cannot be null due to cast
    vm => ExecuteEditRoutingProfileCommand((RoutingProfileViewModel)vm),
                () => true));
        }
    }

    /// <summary>
    /// Setting SelectedRoutingProfile first fires the override: the SelectionChanged message goes
    /// out and the popup closes before the dialog opens.
    /// </summary>
    private void ExecuteEditRoutingProfileCommand(RoutingProfileViewModel routingProfileViewModel)
    {
        try
        {
            SelectedRoutingProfile = routingProfileViewModel;
            if (routingProfileViewModel != null)
            {
                RoutingProfileEditView routingProfileEditView =
                    new RoutingProfileEditView
                    {
                        Owner = MainViewModel.GetMainWindow()
                    };

                // The dialog edits the listed instance itself. What stays in memory after a cancel
                // depends on RoutingProfileEditViewModel.
                RoutingProfileEditViewModel routingProfileEditViewModel = new RoutingProfileEditViewModel(routingProfileViewModel);
                routingProfileEditView.DataContext = routingProfileEditViewModel;

                bool? result = routingProfileEditView.ShowDialog();
                if (result.GetValueOrDefault())
                {
                    // On OK all profiles are saved, then the edited profile's routing values are
                    // copied into the application settings.
                    SaveRoutingProfiles();
                    Settings.Default.RoutingOptimizations = (int)routingProfileViewModel.RoutingOptimizations;
                    Settings.Default.RoutingAvoids = routingProfileViewModel.RoutingAvoids;
                    Settings.Default.RoutingPreference = (int)routingProfileViewModel.RoutingPreferenceEnum;
                    Settings.Default.RoutingTravelMode = (int)routingProfileViewModel.RoutingTravelMode;
                    Settings.Default.RoutingUnit = routingProfileViewModel.RoutingDistanceUnit;
                    // A missing average speed falls back to 50. The cast truncates, so 57.8 is
                    // stored as 57.
                    Settings.Default.AverageDrivingSpeed = (int)(routingProfileViewModel.RoutingAverageDrivingSpeed.HasValue ? routingProfileViewModel.RoutingAverageDrivingSpeed.Value : 50.0);

                    // Change map mode for Waze and Google Maps only
                    if (routingProfileViewModel.IsRouterSpecificMapEnabled && !MainViewModel.IsFreeEdition)
                    {
                        // The map mode is switched only when the profile has its own map enabled
                        // and the edition is not the free one.
                        MainViewModel.Current.SetMapMode(routingProfileViewModel.MapMode, false);
                    }
                }
            }
        }
        catch (Exception exception)
        {
            MessageBoxEx.Show(exception.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
        }
    }

    #endregion

    #region DeleteRoutingProfileCommand

    private ICommand deleteRoutingProfileCommand;

    /// <summary>
    /// The DeleteRoutingProfileCommand.
    /// </summary>
    /// <returns></returns>
    public ICommand DeleteRoutingProfileCommand
    {
        get
        {
            return deleteRoutingProfileCommand ?? (deleteRoutingProfileCommand = new CommandHandler(
            // CS8622: parameter cannot be null due to cast
            vm => ExecuteDeleteRoutingProfileCommand((RoutingProfileViewModel)vm),
                () => true));
        }
    }

    /// <summary>
    /// The file is deleted first, then the entry is removed from the list. The Deleted message is
    /// sent only if the profile was actually in the list.
    /// </summary>
    private void ExecuteDeleteRoutingProfileCommand(RoutingProfileViewModel routingProfileViewModel)
    {
        try
        {
            if (routingProfileViewModel != null)
            {
                // The path is built from the profile's Filename in the profiles folder, the same
                // path SaveRoutingProfiles writes to.
                string fileName = Path.Combine(PathHelper.GetRoutingProfilesFolder(), routingProfileViewModel.Filename);
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }

                if (RoutingProfiles.Contains(routingProfileViewModel))
                {
                    RoutingProfiles.Remove(routingProfileViewModel);
                    Messenger.Default.Send(new SelectedRoutingProfileChangedMessage(routingProfileViewModel, SelectedRoutingProfileChangedMessage.ActionEnum.Deleted));
                }
            }
        }
        catch (Exception exception)
        {
            MessageBoxEx.Show(exception.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
        }
    }

    #endregion

    #region ShowPopupCommand

    private ICommand showPopupCommand;

    /// <summary>
    /// The ShowPopupCommand.
    /// </summary>
    /// <returns></returns>
    public ICommand ShowPopupCommand
    {
        get
        {
            return showPopupCommand ?? (showPopupCommand = new CommandHandler(
                () => ExecuteShowPopupCommand(),
                () => true));
        }
    }

    /// <summary>
    /// Closes the garage popup before toggling this one, so the two popups are not open together.
    /// </summary>
    private void ExecuteShowPopupCommand()
    {
        MainViewModel.Current.RoutingOptionsViewModel.GarageViewModel.IsGaragePopupVisible = false;
        IsRoutingProfilesPopupVisible = !IsRoutingProfilesPopupVisible;
    }

    #endregion

    #region EditGarageCommand

    private ICommand editGarageCommand;

    /// <summary>
    /// The EditGarageCommand.
    /// </summary>
    /// <returns></returns>
    public ICommand EditGarageCommand
    {
        get
        {
            return editGarageCommand ?? (editGarageCommand = new CommandHandler(
            () => ExecuteEditGarageCommand(),
                () => true));
        }
    }

    /// <summary>
    /// Closes the popup, then shows the garage editor modally over the main window, built on the
    /// current main view model.
    /// </summary>
    private void ExecuteEditGarageCommand()
    {
        try
        {
            IsRoutingProfilesPopupVisible = false;

            GarageEditDialogView garageEditDialogView =
                new GarageEditDialogView
                {
                    Owner = MainViewModel.GetMainWindow()
                };

            GarageEditDialogViewModel garageEditDialogViewModel = new GarageEditDialogViewModel(MainViewModel.Current);
            garageEditDialogView.DataContext = garageEditDialogViewModel;

            bool? result = garageEditDialogView.ShowDialog();
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"RoutingProfilesViewModel.ExecuteEditGarageCommand failed: {ex}", "Error");
        }
    }

    #endregion

    #region ClosePopupCommand

    private ICommand closePopupCommand;

    /// <summary>
    /// The ClosePopupCommand.
    /// </summary>
    /// <returns></returns>
    public ICommand ClosePopupCommand
    {
        get
        {
            return closePopupCommand ?? (closePopupCommand = new CommandHandler(
                () => ExecuteClosePopupCommand(),
                () => true));
        }
    }

    private void ExecuteClosePopupCommand()
    {
        IsRoutingProfilesPopupVisible = false;
    }

    #endregion

    #region OpenOnlineHelpCommand

    private ICommand openOnlineHelpCommand;

    /// <summary>
    /// The OpenOnlineHelpCommand.
    /// </summary>
    /// <returns></returns>
    public ICommand OpenOnlineHelpCommand
    {
        get
        {
            // Disabled while offline mode is active.
            return openOnlineHelpCommand ?? (openOnlineHelpCommand = new CommandHandler(
                () => ExecuteOpenOnlineHelpCommand(),
                () => !MainViewModel.Current.IsOfflineModeActive));
        }
    }

    /// <summary>
    /// The popup is hidden before the help topic is shown.
    /// </summary>
    private void ExecuteOpenOnlineHelpCommand()
    {
        IsRoutingProfilesPopupVisible = false;
        HelpManager.DisplayHelpTopic("http://www.routing-help.example/routing-profile");
    }

    #endregion

    #region RestoreFactoryDefaultsCommand

    private ICommand restoreFactoryDefaultsCommand;

    /// <summary>
    /// The RestoreFactoryDefaultsCommand.
    /// </summary>
    /// <returns></returns>
    public ICommand RestoreFactoryDefaultsCommand
    {
        get
        {
            return restoreFactoryDefaultsCommand ?? (restoreFactoryDefaultsCommand = new CommandHandler(
                () => ExecuteRestoreFactoryDefaultsCommand(),
                () => true));
        }
    }

    /// <summary>
    /// Only sends the message. The reset itself happens wherever RestoreFactorySettingsMessage is
    /// received.
    /// </summary>
    private void ExecuteRestoreFactoryDefaultsCommand()
    {
        Messenger.Default.Send(new RestoreFactorySettingsMessage());
    }

    #endregion

    /// <summary>
    /// Mirrors the profiles folder and its icons into a RoutingProfiles folder under the
    /// synchronize directory. Any failure is only traced, and files copied before the failure stay
    /// in place.
    /// </summary>
    internal void ExportAll()
    {
        try
        {
            // Settings.Default.SynchronizeAllDirectory must hold a usable path, or the combine or
            // the later folder calls throw into the catch.
            string exportAllDirectory = Path.Combine(Settings.Default.SynchronizeAllDirectory,"RoutingProfiles");

            //
            // Delete old export folder
            //
            if (!Directory.Exists(exportAllDirectory))
            {
                Directory.CreateDirectory(exportAllDirectory);
            }
            else
            {
                // Limit files to exported ones, only!
                foreach (string file in Directory.GetFiles(exportAllDirectory).ToList())
                {
                    // Only files at the top level are deleted. The Icons subfolder and its files
                    // stay, and icons are then overwritten by name.
                    File.Delete(file);
                }
            }

            //
            // Copy routing profiles to sync and export folder
            //
            foreach (string routingProfileFile in Directory.GetFiles(PathHelper.GetRoutingProfilesFolder()).ToList())
            {
                // Copies overwrite by file name, so the export folder ends up holding exactly the
                // current profile files plus any subfolders.
                string destinationRoutingProfileFile = Path.Combine(exportAllDirectory, Path.GetFileName(routingProfileFile));
                File.Copy(routingProfileFile, destinationRoutingProfileFile, true);
            }

            //
            // Create icons export folder
            //
            exportAllDirectory = Path.Combine(exportAllDirectory, "Icons");
            if (!Directory.Exists(exportAllDirectory))
            {
                Directory.CreateDirectory(exportAllDirectory);
            }

            //
            // Copy routing profile icons to sync and export folder
            //
            foreach (string routingProfileIconFile in Directory.GetFiles(PathHelper.GetRoutingProfilesIconFolder()).ToList())
            {
                // Icon copies overwrite too, so an exported icon always matches the local one of
                // the same name.
                string destinationRoutingProfileIconFile = Path.Combine(exportAllDirectory, Path.GetFileName(routingProfileIconFile));
                File.Copy(routingProfileIconFile, destinationRoutingProfileIconFile, true);
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"RoutingProfilesViewModel.ExportAll failed: {ex}", "Error");
        }
    }

    /// <summary>
    /// Copies profile files from a synchronize folder into the profiles folder, then rereads the
    /// list and restores the previous selection by GUID.
    /// </summary>
    internal void ImportAll(string importAllDirectory)
    {
        // The GUID is taken before anything changes, because the list and the selection are both
        // reset below.
        string? selectedRoutingProfileId = SelectedRoutingProfile?.GUID;

        try
        {
            // Returning here still runs the finally block, so the list is reread even when the
            // import folder is missing.
            if (!Directory.Exists(importAllDirectory))
            {
                return;
            }

            //
            // Delete first, as they might have changed
            //
            RoutingProfiles.Clear();
            // Clearing the selection raises the override, so listeners get a SelectionChanged
            // message with null during the import.
            SelectedRoutingProfile = null;

            foreach (string syncFile in Directory.GetFiles(importAllDirectory).ToList())
            {
                string destinationProfile = Path.Combine(PathHelper.GetRoutingProfilesFolder(), Path.GetFileName(syncFile));

                // Have to overwrite
                try
                {
                    // Existing profiles are overwritten. A failure on one file is ignored and the
                    // remaining files are still copied.
                    File.Copy(syncFile, destinationProfile, true);
                }
                catch (Exception) { }
            }

            //
            // Copy icons from synchronize folder
            //
            importAllDirectory = Path.Combine(importAllDirectory, "Icons");
            // With no Icons subfolder the profiles are still imported, and the finally block still
            // reloads.
            if (!Directory.Exists(importAllDirectory))
            {
                return;
            }

            foreach (string syncFile in Directory.GetFiles(importAllDirectory).ToList())
            {
                string destinationFile = Path.Combine(PathHelper.GetRoutingProfilesIconFolder(), Path.GetFileName(syncFile));

                // Do NOT overwrite, these are custom icons represented as embedded resources!
                try
                {
                    // Icons that already exist locally are kept. Copying onto an existing name
                    // throws, and that exception is swallowed.
                    File.Copy(syncFile, destinationFile, false);
                }
                catch { }
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"RoutingProfilesViewModel.ImportAll failed: {ex}", "Error");
        }
        finally
        {
            // Reload runs on every path out of the try, including after errors, so the list always
            // reflects what ended up in the folder.
            Reload();
            if (!string.IsNullOrEmpty(selectedRoutingProfileId))
            {
                // If the earlier GUID is gone after the import, FirstOrDefault yields null and
                // nothing stays selected.
                SelectedRoutingProfile = RoutingProfiles.FirstOrDefault(p => p.GUID == selectedRoutingProfileId);
            }
        }
    }

    /// <summary>
    /// Adds a profile to the list in memory only. No file is written and no message is sent.
    /// </summary>
    public void AddRoutingProfile(RoutingProfileViewModel profile)
    {
        if (profile == null)
        {
            return;
        }

        // A null profile or a GUID already in the list is ignored, which keeps GUIDs unique the
        // same way ReadRoutingProfiles does.
        if (RoutingProfiles.Any(p => p.GUID == profile.GUID))
        {
            return;
        }

        // The profile is added before its icon is checked, so it is listed even when it ends up
        // with the fallback icon.
        RoutingProfiles.Add(profile);
        string iconPath = Path.Combine(PathHelper.GetRoutingProfilesFolder(), profile.Icon ?? string.Empty);
        string iconPathNew = Path.Combine(PathHelper.GetRoutingProfilesFolder(), "Icons", profile.Icon ?? string.Empty);
        // The icon is looked for both directly in the profiles folder and in its Icons subfolder.
        // For "Car.png", the icon falls back to "Unknown.png" only when neither file exists.
        // IconPath is set only in that fallback case.
        if (string.IsNullOrWhiteSpace(profile.Icon) || (!File.Exists(iconPath) && !File.Exists(iconPathNew)))
        {
            // Fallback
            profile.Icon = "Unknown.png";
            profile.IconPath = Path.Combine(PathHelper.GetRoutingProfilesFolder(), "Icons", profile.Icon);
        }
    }

    #endregion
}
