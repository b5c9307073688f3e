/*
 * Drives a WPF dialog for exporting one or more routes with a saved export preset, either to a
 * file or device target or to the cloud. The preset list, the current preset and the filter flag
 * live in the shared ExportRouteManager, so this view model mostly forwards to it and raises
 * change notifications. Changing the current preset flows through the OnPropertyChanged override,
 * which reselects a matching connected device, persists the device name and rebuilds the image
 * swiper whose swipes step through the presets. Commands cover running the export, translating
 * presets into the UI language, pruning other languages, restoring defaults, editing presets and
 * browsing or clearing device storage.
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
using DorsaTia.Commands;
using DorsaTia.CustomControls;
using DorsaTia.Export;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Notifications.Core.Configuration;
using DorsaTia.Notifications.Model;
using DorsaTia.Notifications.Services;
using DorsaTia.Views;
using DorsaTia.Extensions;
using ResourcesMain = DorsaTia.Properties.Resources;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// View model behind the export options dialog. Callers must set CancelAction and CloseAction
    /// before the cancel, start or upload commands run, because those commands invoke them without
    /// a null check.
    /// </summary>
    public class ExportRouteOptionsViewModel : ViewModelBase
    {
        #region public Properties

        /// <summary>
        /// Backing field for IsExportToDeviceEnabled; it is held here and is not mirrored in the
        /// export or device managers.
        /// </summary>
        private bool? isExportToDeviceEnabled;
        public MainViewModel MainViewModel { get; set; }

        /// <summary>
        /// The routes the export loop walks; the success text uses its count, so a single entry
        /// shows the route's own name instead of a count.
        /// </summary>
        public List<RouteViewModel> Routes { get; private set; }

        public Action CancelAction { get; set; }

        public Action CloseAction { get; set; }

        /// <summary>
        /// Opens the shared export manager only when it is not yet open, so building a second
        /// dialog does not reload presets that are already in memory. A device that DeviceManager
        /// already remembers becomes the initial selection.
        /// </summary>
        public ExportRouteOptionsViewModel(MainViewModel mainViewModel, List<RouteViewModel> routes, bool? isExportToDeviceEnabled) : base()
        {
            MainViewModel = mainViewModel;
            Routes = routes;
            IsExportToDeviceEnabled = isExportToDeviceEnabled;

            if(!ExportRouteManager.Current.IsOpen)
            {
                ExportRouteManager.Current.Open();
            }
            if(DeviceManager.Current.HasCurrentDeviceDescription)
            {
                SelectedDeviceDescription = DeviceManager.Current.CurrentDeviceDescription;
            }
        }

        /// <summary>
        /// Single-route variant: wraps the route in a one-item list and enables device export;
        /// manager opening and device preselection follow the same steps as the other constructor.
        /// </summary>
        public ExportRouteOptionsViewModel(Window parent, RouteViewModel route)
        {
            Routes = new List<RouteViewModel>() { route };
            IsExportToDeviceEnabled = true;

            if(!ExportRouteManager.Current.IsOpen)
            {
                ExportRouteManager.Current.Open();
            }
            if(DeviceManager.Current.HasCurrentDeviceDescription)
            {
                SelectedDeviceDescription = DeviceManager.Current.CurrentDeviceDescription;
            }
        }

        /// <summary>
        /// Raises change notification through SetProperty, which passes through the
        /// OnPropertyChanged override below like every other property here.
        /// </summary>
        public bool? IsExportToDeviceEnabled { get => isExportToDeviceEnabled; set => SetProperty(ref isExportToDeviceEnabled, value); }

        /// <summary>
        /// Guards the messenger registration so that repeated view changes register each USB
        /// handler once; OnViewClosed only unregisters when this is set.
        /// </summary>
        private bool IsEventsRegistered { get; set; }

        /// <summary>
        /// Runs when a view is attached. It subscribes to USB messages, makes sure some preset is
        /// enabled and selected, refreshes the manager, fills the image swiper and may offer to
        /// translate presets. Any exception, including First on an empty SettingsList, is logged
        /// and also skips the base call at the end.
        /// </summary>
        public override void OnViewChanged(Window view)
        {
            try
            {
                if(!IsEventsRegistered)
                {
                    IsEventsRegistered = true;
                    Messenger.Default.Register<USBDeviceAttachedToComputerMessage>(this, OnUSBDeviceAttachedToComputer);
                    Messenger.Default.Register<USBDeviceRemovedFromComputerMessage>(this, OnUSBDeviceRemovedFromComputer);
                    Messenger.Default.Register<USBDevicesChangedMessage>(this, OnUSBDevicesChangedMessage);
                }
                // When no preset is enabled, the first one is enabled and chosen, so the dialog
                // never opens with nothing to export. Otherwise an existing choice is kept and
                // only a missing one is replaced by the first enabled preset.
                if(!SettingsList.Any(s => s.IsEnabled))
                {
                    SettingsList.First().IsEnabled = true;
                    CurrentSettings = SettingsList.First();
                }
                else if(CurrentSettings == null)
                {
                    CurrentSettings = SettingsList.First(s => s.IsEnabled);
                }
                // Refresh runs before the swiper is built so the images match the manager's
                // current preset list.
                ExportRouteManager.Current.Refresh();
                UpdateImageSwiper(CurrentSettings);

                // Only asks about translating when the view is already visible and the manager
                // reports that presets do not match the current language; a Yes answer starts the
                // asynchronous clone and translate.
                if(View != null && View.IsVisible && ExportRouteManager.Current.CheckCurrentLanguage() == false)
                {
                    if(MessageBoxEx.Show(MainViewModel.Parent, ResourcesMain.Question_TranslateExportSettings, ResourcesMain.Text_Translate, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        CloneAndTranslateSettings();
                    }
                }
                base.OnViewChanged(view);
            }
            catch(Exception ex)
            {
                Trace.WriteLine(string.Format("ExportRouteOptionsViewModel.OnViewChanged failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Clearing the swiper first releases the frozen bitmaps; then the messenger subscriptions
        /// taken in OnViewChanged are dropped so a closed dialog stops receiving USB messages.
        /// </summary>
        protected override void OnViewClosed(object sender, EventArgs e)
        {
            UpdateImageSwiper(null);
            if(IsEventsRegistered)
            {
                Messenger.Default.Unregister<USBDeviceAttachedToComputerMessage>(this);
                Messenger.Default.Unregister<USBDeviceRemovedFromComputerMessage>(this);
                Messenger.Default.Unregister<USBDevicesChangedMessage>(this);
            }
            base.OnViewClosed(sender, e);
        }

        /// <summary>
        /// USB attach, removal and change messages all re-raise the same two notifications so
        /// bindings re-read the device list from DeviceManager and the current selection.
        /// </summary>
        private void OnUSBDeviceAttachedToComputer(USBDeviceAttachedToComputerMessage message)
        {
            OnPropertyChanged("ConnectedDeviceDescriptions");
            OnPropertyChanged("SelectedDeviceDescription");
        }

        private void OnUSBDeviceRemovedFromComputer(USBDeviceRemovedFromComputerMessage message)
        {
            OnPropertyChanged("ConnectedDeviceDescriptions");
            OnPropertyChanged("SelectedDeviceDescription");
        }

        private void OnUSBDevicesChangedMessage(USBDevicesChangedMessage message)
        {
            OnPropertyChanged("ConnectedDeviceDescriptions");
            OnPropertyChanged("SelectedDeviceDescription");
        }

        /// <summary>
        /// Maps the saved format setting to a file format: only the ITN value yields ITN, every
        /// other stored value, including unknown ones, yields GPX.
        /// </summary>
        public static RouteExportFileFormatEnum RouteExportFileFormat
        {
            get
            {
                return DorsaTia.Properties.Settings.Default.ExportRouteFormat != (int)ExportRouteFormatEnum.ITN ? RouteExportFileFormatEnum.GPX : RouteExportFileFormatEnum.ITN;
            }
        }

        /// <summary>
        /// Called when the current preset changes. If the preset names a device and a connected
        /// device has the same friendly name, that device becomes the selection; otherwise the
        /// previous selection stays. Either way the selected name is written to the SupportedDevice
        /// setting and the swiper is rebuilt for the preset.
        /// </summary>
        private void CurrentSettingsChanged(ExportRouteSettings settings)
        {
            try
            {
                if(settings?.ExportRouteUSBDeviceDesription != null)
                {
                    // The comparison is by FriendlyName only; for example a preset naming "X"
                    // selects the first connected device whose friendly name is "X" even if
                    // several share it.
                    if(ConnectedDeviceDescriptions?.Any(d => d.FriendlyName == settings.ExportRouteUSBDeviceDesription.FriendlyName) == true)
                    {
                        SelectedDeviceDescription = ConnectedDeviceDescriptions.First(d => d.FriendlyName == settings.ExportRouteUSBDeviceDesription.FriendlyName);
                    }
                }
                Properties.Settings.Default.SupportedDevice = SelectedDeviceDescription?.FriendlyName;
                UpdateImageSwiper(settings);
            }
            catch(Exception ex)
            {
                Trace.WriteLine(string.Format("ExportRouteOptionsViewModel.CurrentSettingsChanged failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Keeps the SupportedDevice setting in step with the selection; a null selection clears
        /// the setting rather than keeping the last device name.
        /// </summary>
        private void SelectedDeviceDesriptionChanged(USBDeviceDescription deviceDescription)
        {
            try
            {
                if(deviceDescription != null)
                {
                    Properties.Settings.Default.SupportedDevice = deviceDescription.FriendlyName;
                }
                else
                {
                    Properties.Settings.Default.SupportedDevice = null;
                }
            }
            catch(Exception ex)
            {
                Trace.WriteLine(string.Format("ExportRouteOptionsViewModel.SelectedDeviceDesriptionChanged failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Public entry that rebuilds the swiper for the current preset, for callers outside this
        /// class.
        /// </summary>
        public void RefreshView()
        {
            UpdateImageSwiper(CurrentSettings);
        }

        /// <summary>
        /// Rebuilds the image swiper for a preset. The swiper is always cleared first, so a null
        /// preset or one without image names leaves it empty. Each stored image name is reduced by
        /// FilenameHelper and joined to the user export settings folder; files that do not exist
        /// there are skipped, so the row can end up with fewer images than names or none.
        /// </summary>
        private void UpdateImageSwiper(ExportRouteSettings settings)
        {
            try
            {
                ImageSwiperViewModel.Clear();
                if(settings != null)
                {
                    if(settings.ImageFilenames?.Any() == true)
                    {
                        // The row's owner is the preset itself; ImageSwiperViewModel_RowChanged
                        // reads it back to know which preset was swiped away from.
                        ImageRow imgRow = new ImageRow(settings);
                        foreach(string imgFilename in settings.ImageFilenames)
                        {
                            string file = FilenameHelper.GetFilenameAndParentDirectory(imgFilename);
                            string fname = Path.Combine(PathHelper.GetExportRouteSettingsUserFolder(), file);
                            if(File.Exists(fname))
                            {
                                BitmapImage bmp = new BitmapImage(new Uri(fname));
                                // Freezing makes the BitmapImage immutable, which WPF requires
                                // before a bitmap can be used from threads other than the one that
                                // created it.
                                bmp.Freeze();
                                imgRow.Images.Add(bmp);
                            }
                        }
                        ImageSwiperViewModel.CurrentRow = imgRow;
                    }
                }
            }
            catch(Exception ex)
            {
                Trace.WriteLine(string.Format("ExportRouteOptionsViewModel.InitializeImageSwiper failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Central fan-out for dependent properties. A change of CurrentSettings, ExportRouteOption
        /// or SelectedDeviceDescription also announces IsDeviceListVisible; a preset change
        /// additionally runs CurrentSettingsChanged and asks WPF to re-evaluate command CanExecute,
        /// and a device change persists the device name. The nested IsDeviceListVisible call
        /// re-enters this override but matches none of the branches.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            try
            {
                if(propertyName == "CurrentSettings")
                {
                    OnPropertyChanged("IsDeviceListVisible");
                    CurrentSettingsChanged(CurrentSettings);
                    CommandManager.InvalidateRequerySuggested();
                }
                if(propertyName == "ExportRouteOption")
                {
                    OnPropertyChanged("IsDeviceListVisible");
                }
                if(propertyName == "SelectedDeviceDescription")
                {
                    OnPropertyChanged("IsDeviceListVisible");
                    SelectedDeviceDesriptionChanged(SelectedDeviceDescription);
                }
            }
            catch(Exception ex)
            {
                Trace.WriteLine(string.Format("ExportRouteOptionsViewModel.OnPropertyChanged failed: {0}", ex), "Error");
            }
            // The base notification sits outside the try, so listeners are still told about the
            // change even when one of the side effects above throws.
            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Created lazily on first access and subscribed to RowChanged exactly once, because the
        /// null check means later reads reuse the same instance.
        /// </summary>
        public ImageSwiperViewModel ImageSwiperViewModel
        {
            get
            {
                if(imageSwiperViewModel == null)
                {
                    imageSwiperViewModel = new ImageSwiperViewModel();
                    imageSwiperViewModel.RowChanged += ImageSwiperViewModel_RowChanged;
                }
                return imageSwiperViewModel;
            }
        }

        /// <summary>
        /// Turns a swipe into a change of the current preset. The candidate list is either all
        /// presets or, with the filter on, only enabled ones, and is ordered by DisplayName. Up
        /// moves to the previous preset and wraps from the first to the last; Down moves to the
        /// next and wraps from the last to the first. Example with presets A, B, C: Up on A selects
        /// C, Down on C selects A, Down on A selects B.
        /// </summary>
        private void ImageSwiperViewModel_RowChanged(object sender, RowChangedEventArgs args)
        {
            try
            {
                // Rows not owned by a preset are ignored, so a cleared or foreign row causes no
                // selection change.
                if(args.ImageRow.Owner is ExportRouteSettings settings)
                {
                    List<ExportRouteSettings> list = null;
                    if(IsExportRouteSettingsFilterEnabled)
                    {
                        list = SettingsList.Where(s => s.IsEnabled == true).OrderBy(s => s.DisplayName).ToList();
                    }
                    else
                    {
                        list = SettingsList.OrderBy(s => s.DisplayName).ToList();
                    }
                    if(list?.Any() == true)
                    {
                        if(args.Direction == ImageSwipeDirectionEnum.Up)
                        {
                            if(list.IsFirst(settings))
                            {
                                CurrentSettings = list.LastOrDefault();
                            }
                            else
                            {
                                CurrentSettings = list.GetPrevious(settings);
                            }
                        }
                        else if(args.Direction == ImageSwipeDirectionEnum.Down)
                        {
                            if(list.IsLast(settings))
                            {
                                CurrentSettings = list.FirstOrDefault();
                            }
                            else
                            {
                                CurrentSettings = list.GetNext(settings);
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Trace.WriteLine(string.Format("ExportRouteOptionsViewModel.ImageSwiperViewModel_RowChanged failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Stored in the export manager, so the flag is shared with every other user of
        /// ExportRouteManager.Current. The setter only acts on a real change: it writes the flag,
        /// refreshes the manager and then raises notification.
        /// </summary>
        public bool IsExportRouteSettingsFilterEnabled
        {
            get
            {
                return ExportRouteManager.Current.IsExportRouteSettingsFilterEnabled;
            }
            set
            {
                if(ExportRouteManager.Current.IsExportRouteSettingsFilterEnabled != value)
                {
                    ExportRouteManager.Current.IsExportRouteSettingsFilterEnabled = value;
                    ExportRouteManager.Current.Refresh();
                    OnPropertyChanged("IsExportRouteSettingsFilterEnabled");
                }
            }
        }

        /// <summary>
        /// Returns the manager's own collection, so adding, removing or sorting here changes the
        /// shared preset list directly.
        /// </summary>
        public ObservableCollection<ExportRouteSettings> SettingsList
        {
            get { return ExportRouteManager.Current.SettingsList; }
        }

        /// <summary>
        /// The current preset also lives in the manager; the setter stores it and raises
        /// notification only when the reference differs, which is what triggers
        /// CurrentSettingsChanged through the OnPropertyChanged override.
        /// </summary>
        public ExportRouteSettings CurrentSettings
        {
            get { return ExportRouteManager.Current.CurrentSettings; }
            set
            {
                if(ExportRouteManager.Current.CurrentSettings != value)
                {
                    ExportRouteManager.Current.CurrentSettings = value;
                    OnPropertyChanged("CurrentSettings");
                }
            }
        }

        /// <summary>
        /// Read straight from DeviceManager on each access; the USB message handlers re-raise this
        /// name so bindings pick up the new list.
        /// </summary>
        public List<USBDeviceDescription> ConnectedDeviceDescriptions
        {
            get { return DeviceManager.Current.ConnectedDeviceDescriptions; }
        }

        /// <summary>
        /// The chosen device is held locally, not in DeviceManager; it is seeded in the
        /// constructors and changed by CurrentSettingsChanged or by the user.
        /// </summary>
        private USBDeviceDescription selectedDeviceDescription;
        public USBDeviceDescription SelectedDeviceDescription
        {
            get { return selectedDeviceDescription; }
            set
            {
                SetProperty(ref selectedDeviceDescription, value);
            }
        }

        /// <summary>
        /// True only for a non-null preset whose target is Device; recomputed on demand and
        /// announced via the OnPropertyChanged fan-out.
        /// </summary>
        public bool IsDeviceListVisible
        {
            get
            {
                return CurrentSettings != null && CurrentSettings.ExportRouteTarget == ExportRouteTargetEnum.Device;
            }
        }
        private ExportRouteFormatEnum exportRouteOption;
        /// <summary>
        /// Writes the format into the application settings before raising notification, and does
        /// neither when the value is unchanged.
        /// </summary>
        public ExportRouteFormatEnum ExportRouteOption
        {
            get { return exportRouteOption; }
            set
            {
                if(exportRouteOption != value)
                {
                    Properties.Settings.Default.ExportRouteFormat = (int)value;
                    SetProperty(ref exportRouteOption, value);
                }
            }
        }
        #endregion

        #region public Commands

        /// <summary>
        /// Backing field of the lazily created ImageSwiperViewModel property.
        /// </summary>
        private ImageSwiperViewModel imageSwiperViewModel;

        private ICommand toggleFilterCommand;
        /// <summary>
        /// Each command below is created on first access and cached in its field, so the same
        /// ICommand instance is returned to every binding.
        /// </summary>
        public ICommand ToggleFilterCommand
        {
            get
            {
                return toggleFilterCommand ?? (toggleFilterCommand = new CommandHandler(() => ExecuteToggleFilterCommand(), () => true));
            }
        }
        /// <summary>
        /// Goes through the property setter, so toggling also refreshes the manager and raises
        /// notification.
        /// </summary>
        private void ExecuteToggleFilterCommand()
        {
            IsExportRouteSettingsFilterEnabled = !IsExportRouteSettingsFilterEnabled;
        }

        private ICommand cancelCommand;
        public ICommand CancelCommand
        {
            get
            {
                return cancelCommand ?? (cancelCommand = new CommandHandler(() => ExecuteCancelCommand(), () => true));
            }
        }
        private void ExecuteCancelCommand()
        {
            CancelAction();
        }

        private ICommand startExportCommand;
        /// <summary>
        /// Free edition may only export with a TDNative provider. Beyond that the command needs a
        /// preset with a defined target, a selected device when the target is Device, and, while
        /// offline mode is active, a provider that reports offline support. A missing provider
        /// counts as no offline support.
        /// </summary>
        public ICommand StartExportCommand
        {
            get
            {
                return startExportCommand ?? (startExportCommand = new CommandHandler(() => ExecuteStartExportCommand(), () =>
                {
                    if((MainViewModel.IsFreeEdition == false) || ((MainViewModel.IsFreeEdition == true) && (CurrentSettings?.Provider?.ProviderType == ExportRouteProviderTypeEnum.TDNative)))
                    {
                        if((CurrentSettings != null) && (CurrentSettings.ExportRouteTarget != ExportRouteTargetEnum.Undefined) && ((CurrentSettings.ExportRouteTarget != ExportRouteTargetEnum.Device) || (CurrentSettings.ExportRouteTarget == ExportRouteTargetEnum.Device && SelectedDeviceDescription != null)) &&
                        (MainViewModel.IsOfflineModeActive == false || (CurrentSettings?.Provider?.IsOfflineSupported ?? false)))
                        {
                            return true;
                        }
                    }
                    return false;
                }));
            }
        }
        /// <summary>
        /// async void because it is a command handler; the dialog is closed only when RunExport
        /// reports full success, so on errors it stays open with the message shown.
        /// </summary>
        private async void ExecuteStartExportCommand()
        {
            if(await RunExport(false))
            {
                CloseAction();
            }
        }

        private ICommand uploadToCloudCommand;
        public ICommand UploadToCloudCommand
        {
            get
            {
                // Enabled only outside the free edition, outside offline mode and when the current
                // preset's provider reports IsOfflineSupported; a missing preset or provider
                // disables it.
                return uploadToCloudCommand ?? (uploadToCloudCommand = new CommandHandler(() => ExecuteUploadToCloudCommand(), () => MainViewModel.IsFreeEdition == false && MainViewModel.IsOfflineModeActive == false && (CurrentSettings?.Provider?.IsOfflineSupported ?? false)));
            }
        }
        private async void ExecuteUploadToCloudCommand()
        {
            if(await RunExport(true))
            {
                CloseAction();
            }
        }

        /// <summary>
        /// Exports every route in Routes with the current preset and returns true only when no
        /// route failed, none was cancelled and nothing threw. Before the loop the preset's options
        /// are copied into the application settings; the provider is bracketed by BeginExportRun
        /// and EndExportRun, and the finally block makes sure the end call happens even after an
        /// exception. On success a short notification is shown; otherwise a message box reports
        /// errors.
        /// </summary>
        internal async Task<bool> RunExport(bool isCloudExport)
        {
            DorsaTia.Export.IExportRouteProvider provider = null;
            try
            {
                // Resets the shared cancellation flag so a cancellation from an earlier progress
                // run does not abort this one.
                ProgressInfoManager.Current.IsCancellationRequested = false;

                if(CurrentSettings != null)
                {
                    DorsaTia.Properties.Settings.Default.RoutingPointsMaximum = CurrentSettings.RoutingPointsMaximum;
                    DorsaTia.Properties.Settings.Default.ExportRouteFormat = (int)CurrentSettings.ExportRouteFormat;
                    DorsaTia.Properties.Settings.Default.IsExportShapingPointsEnabled = CurrentSettings.IsExportShapingPointsEnabled;
                    DorsaTia.Properties.Settings.Default.IsExportToMemoryCardEnabled = CurrentSettings.IsExportToMemoryCardEnabled;
                    DorsaTia.Properties.Settings.Default.IsEmbedTrackIntoRouteEnabled = CurrentSettings.IsEmbedTrackIntoRouteEnabled;
                    DorsaTia.Properties.Settings.Default.IsRefineIgnoreHighwaysEnabled = CurrentSettings.IsRefineIgnoreHighwaysEnabled;
                }

                bool hasErrors = false;

                // The provider is captured in a local so the finally block ends the run on the
                // same provider even if CurrentSettings changes meanwhile.
                provider = CurrentSettings?.Provider;
                provider?.BeginExportRun();

                foreach(RouteViewModel route in Routes)
                {
                    bool isExported;
                    // While a hashtag filter is active, routes without hashtags or without a match
                    // are skipped silently and do not count as errors.
                    if(MainViewModel.IsHashTagFilterActive)
                    {
                        if(route.HasHashTags == false)
                            continue;
                        if(MainViewModel.HashTagFilter.IsHashTagMatch(route.HashTags) == false)
                            continue;
                    }

                    // A route whose source cannot be loaded is logged, reported to the main view
                    // model and counted as an error, and the loop moves on to the next route.
                    if((route == null) || (route.EnsureHydrated() == false))
                    {
                        Trace.WriteLine("ExportRouteOptionsViewModel.RunExport: '" + route?.Name + "' wurde NICHT exportiert - die Quelldatei liess sich nicht nachladen: " + route?.GpxSourceFilePath, "Error");
                        MainViewModel?.ReportFailedHydration(route?.Name);
                        hasErrors = true;
                        continue;
                    }

                    isExported = false;

                    // Cancellation is checked once per route after loading; it ends the loop and
                    // marks the run as failed, so the success notification is not shown.
                    if(ProgressInfoManager.Current.IsCancellationRequested)
                    {
                        hasErrors = true;
                        break;
                    }

                    if(isCloudExport == false)
                    {
                        isExported = await CurrentSettings.Provider.RunExportAsync(View, route, CurrentSettings);
                    }
                    else
                    {
                        isExported = await CurrentSettings.Provider.RunCloudExportAsync(View, route, CurrentSettings);
                        // Cloud exports change the set of cloud routes, so listeners are told to
                        // reload their route list after each upload.
                        Messenger.Default.Send<GpxItemsChangedMessage>(new GpxItemsChangedMessage(Contracts.GpxItemType.Route));
                    }
                    // Any single failed route makes the whole run report errors, while the
                    // remaining routes are still attempted.
                    if(isExported == false)
                    {
                        hasErrors = true;
                    }
                }
                if(hasErrors == false)
                {
                    // One route shows its own name; otherwise the count is joined with a resource
                    // text, for example three routes give "3" followed by Text_RoutesExported.
                    string routeName = Routes.Count() == 1 ? Routes.First().Name : string.Format("{0} {1}", Routes.Count(), ResourcesMain.Text_RoutesExported);
                    ShowNotification(ResourcesMain.Text_Success, ResourcesMain.Text_RouteExportedSuccessfully, routeName);
                    return true;
                }
                // The null-coalescing keeps MessageBoxEx from receiving a null text if the
                // resource is missing.
                MessageBoxEx.Show(View, ResourcesMain.Warning_ExportRoutesEndedWithErrors ?? "", ResourcesMain.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch(Exception ex)
            {
                Trace.WriteLine(string.Format("ExportRouteOptionsViewModel.ExecuteStartExportCommand failed: {0}", ex), "Error");
                MessageBoxEx.Show(View, ResourcesMain.Error_AnErrorOccured + " " + ex.Message, ResourcesMain.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                provider?.EndExportRun();
            }
            return false;
        }

        private ICommand openOnlineHelpCommand;
        public ICommand OpenOnlineHelpCommand
        {
            get
            {
                return openOnlineHelpCommand ?? (openOnlineHelpCommand = new CommandHandler(() => ExecuteOpenOnlineHelpCommand(), () => true));
            }
        }
        private void ExecuteOpenOnlineHelpCommand()
        {
            HelpManager.DisplayHelpTopic("https://www.help-portal.example/routen-exportieren");
        }

        private ICommand translateSettingsCommand;
        public ICommand TranslateSettingsCommand
        {
            get
            {
                // Enabled only while the manager is open, the presets do not match the current
                // language, and the manager reports presets in another language.
                return translateSettingsCommand ?? (translateSettingsCommand = new CommandHandler(() => ExecuteTranslateSettingsCommand(), () => ExportRouteManager.Current.IsOpen && ExportRouteManager.Current.CheckCurrentLanguage() == false && ExportRouteManager.Current.CheckOtherLanguage()));
            }
        }
        /// <summary>
        /// Confirmation caption names the target language from the current UI culture; on OK the
        /// same clone and translate path as the view-change prompt runs.
        /// </summary>
        private void ExecuteTranslateSettingsCommand()
        {
            try
            {
                if(MessageBoxEx.Show(View, ResourcesMain.Question_TranslateExportRouteSettings, string.Format("{0} {1}", ResourcesMain.Text_TranslateTo, UiCulture.CurrentCulture.DisplayName), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                {
                    CloneAndTranslateSettings();
                }
            }
            catch(Exception ex)
            {
                Trace.WriteLine(string.Format("ExportRouteOptionsViewModel.ExecuteTranslateSettingsCommand failed: {0}", ex), "Error");
            }
        }

        private ICommand deleteOtherLanguagesCommand;
        public ICommand DeleteOtherLanguagesCommand
        {
            get
            {
                // Enabled only when presets in the current language exist and presets in another
                // language also exist, so pruning never removes the only language present.
                return deleteOtherLanguagesCommand ?? (deleteOtherLanguagesCommand = new CommandHandler(() => ExecuteDeleteOtherLanguagesCommand(), () => ExportRouteManager.Current.IsOpen && ExportRouteManager.Current.CheckCurrentLanguage() && ExportRouteManager.Current.CheckOtherLanguage()));
            }
        }
        /// <summary>
        /// After deleting and saving, the current preset is re-chosen if it became null: first
        /// enabled preset, else the first preset, else null on an empty list. Notifications and a
        /// swiper rebuild follow so the view shows the pruned list.
        /// </summary>
        private void ExecuteDeleteOtherLanguagesCommand()
        {
            try
            {
                if(MessageBoxEx.Show(View, ResourcesMain.Question_DeleteOtherLanguages, ResourcesMain.Text_Warning, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                {
                    ExportRouteManager.Current.DeleteOtherLanguages();
                    ExportRouteManager.Current.SaveSettings();
                    if(CurrentSettings == null)
                    {
                        if(SettingsList.Any(s => s.IsEnabled))
                        {
                            CurrentSettings = SettingsList.FirstOrDefault(s => s.IsEnabled);
                        }
                        else
                        {
                            CurrentSettings = SettingsList.FirstOrDefault();
                        }
                    }
                    OnPropertyChanged("SettingsList");
                    OnPropertyChanged("CurrentSettings");
                    UpdateImageSwiper(CurrentSettings);
                }
            }
            catch(Exception ex)
            {
                Trace.WriteLine(string.Format("ExportRouteOptionsViewModel.ExecuteDeleteOtherLanguagesCommand failed: {0}", ex), "Error");
            }
        }
        /// <summary>
        /// Copies every preset sharing the current preset's culture into the UI culture. Each clone
        /// gets a fresh GUID, the UI ISO code and a machine-translated description, and its source
        /// preset is disabled. Progress runs against a count of the source presets; cancelling
        /// stops the loop, but clones made so far are still added. Example: four presets in one
        /// culture produce four clones in the UI culture.
        /// </summary>
        private async void CloneAndTranslateSettings()
        {
            try
            {
                if(CurrentSettings == null)
                {
                    return;
                }
                List<ExportRouteSettings> translatedSettings = new List<ExportRouteSettings>();
                // The source set is taken from the current preset's culture, so with no current
                // preset the method has already returned without doing anything.
                List<ExportRouteSettings> settings = SettingsList.Where(s => s.Culture == CurrentSettings.Culture).ToList();
                if(settings.IsNullOrEmpty())
                {
                    return;
                }
                ProgressInfoManager.Current.Open(View, 0, settings.Count(), 0, ResourcesMain.Progress_TranslatingSettings, null, "CloneAndTranslateSettings");
                foreach(ExportRouteSettings exportRouteSettings in settings)
                {
                    ProgressInfoManager.Current.IncrementProgress("CloneAndTranslateSettings");
                    if(ProgressInfoManager.Current.IsCancellationRequested)
                    {
                        break;
                    }
                    ExportRouteSettings clone = exportRouteSettings.Clone();
                    clone.GUID = Guid.NewGuid().ToString();
                    clone.Culture = UiCulture.CurrentCulture.ISOCode;
                    clone.Description = await TranslatorHelper.TranslateTextAsync(clone.Description, exportRouteSettings.Culture, clone.Culture);
                    translatedSettings.Add(clone);
                    exportRouteSettings.IsEnabled = false;
                }
                if(translatedSettings.Any())
                {
                    // The filter is switched off so the newly added, mostly disabled clones are
                    // visible in the list.
                    IsExportRouteSettingsFilterEnabled = false;
                    ExportRouteManager.Current.SettingsList.AddRange(translatedSettings);
                    // Every preset, including the new clones, is disabled and validated; then only
                    // the first clone in the UI culture is enabled and made current, leaving
                    // exactly one enabled preset when such a clone exists.
                    ExportRouteManager.Current.SettingsList.ToList().ForEach(s => s.IsEnabled = false);
                    ExportRouteManager.Current.SettingsList.ToList().ForEach(s => s.Validate());
                    ExportRouteManager.Current.CurrentSettings = translatedSettings.FirstOrDefault(s => s.Culture == UiCulture.CurrentCulture.ISOCode);
                    if(ExportRouteManager.Current.CurrentSettings != null)
                    {
                        ExportRouteManager.Current.CurrentSettings.IsEnabled = true;
                    }
                    OnPropertyChanged("IsExportRouteSettingsFilterEnabled");
                    OnPropertyChanged("SettingsList");
                    OnPropertyChanged("CurrentSettings");
                    // Saving happens after the in-memory list and selection are final, so the
                    // stored presets match what the view shows.
                    ExportRouteManager.Current.SaveSettings();
                }
                CommandManager.InvalidateRequerySuggested();
            }
            catch(Exception ex)
            {
                Trace.WriteLine(string.Format("ExportRouteOptionsViewModel.ExecuteTranslateSettingsCommand failed: {0}", ex), "Error");
            }
            finally
            {
                // The progress window is closed in finally, so it goes away after success,
                // cancellation or an exception alike.
                ProgressInfoManager.Current.Close(true, "CloneAndTranslateSettings");
            }
        }

        private ICommand restoreFactoryDefaultsCommand;
        public ICommand RestoreFactoryDefaultsCommand
        {
            get
            {
                return restoreFactoryDefaultsCommand ?? (restoreFactoryDefaultsCommand = new CommandHandler(() => ExecuteRestoreFactoryDefaultsCommand(), () => true));
            }
        }
        private void ExecuteRestoreFactoryDefaultsCommand()
        {
            RestoreFactoryDefaults();
        }

        /// <summary>
        /// Clears the selection, the list and the swiper before the static factory restore, then
        /// announces the new list and current preset and rebuilds the swiper. Setting
        /// CurrentSettings to null first runs CurrentSettingsChanged with null, which keeps the
        /// stored device name from the current selection.
        /// </summary>
        internal void RestoreFactoryDefaults()
        {
            try
            {
                CurrentSettings = null;
                SettingsList.Clear();
                ImageSwiperViewModel.Clear();
                ExportRouteManager.RestoreFactorySettings();
                OnPropertyChanged("SettingsList");
                OnPropertyChanged("CurrentSettings");
                UpdateImageSwiper(CurrentSettings);
            }
            catch(Exception ex)
            {
                Trace.WriteLine(string.Format("ExportRouteOptionsViewModel.ExecuteRestoreFactoryDefaultsCommand failed: {0}", ex), "Error");
            }
        }

        private ICommand manageExportSettingsCommand;
        public ICommand ManageExportSettingsCommand
        {
            get
            {
                // Enabled only when at least one preset exists; a null list also disables it.
                return manageExportSettingsCommand ?? (manageExportSettingsCommand = new CommandHandler(() => ExecuteManageExportSettingsCommand(), () => SettingsList?.Any() == true));
            }
        }

        /// <summary>
        /// Opens the preset editor modally on the current preset. Afterwards the editor's choice
        /// wins, falling back to the previous preset when the editor has none. The list is
        /// re-sorted by DisplayName and the filter flag captured before the dialog is put back,
        /// since the editor may change it through the shared manager.
        /// </summary>
        private void ExecuteManageExportSettingsCommand()
        {
            try
            {
                bool isFilteringEnabled = IsExportRouteSettingsFilterEnabled;
                ExportRouteOptionsEditView editView = new ExportRouteOptionsEditView()
                {
                    Owner = View
                };
                ExportRouteOptionsEditViewModel editViewModel = new ExportRouteOptionsEditViewModel(CurrentSettings);

                editView.DataContext = editViewModel;
                editView.ShowDialog();

                ExportRouteSettings selectedSetting = editViewModel.CurrentSettings == null ? CurrentSettings : editViewModel.CurrentSettings;
                SettingsList.Sort(e => e.DisplayName, new CompareHelperString());
                CurrentSettings = selectedSetting;
                IsExportRouteSettingsFilterEnabled = isFilteringEnabled;

                OnPropertyChanged("IsExportRouteSettingsFilterEnabled");
                UpdateImageSwiper(CurrentSettings);
            }
            catch(Exception ex)
            {
                Trace.WriteLine(string.Format("ExportRouteOptionsViewModel.ExecuteManageExportSettingsCommand failed: {0}", ex), "Error");
            }
        }

        private ICommand browseGpxFolderCommand;
        public ICommand BrowseGpxFolderCommand
        {
            get
            {
                // Needs a provider and a Device target; a selected device is checked inside the
                // handler rather than here.
                return browseGpxFolderCommand ?? (browseGpxFolderCommand = new CommandHandler(() => ExecuteBrowseGpxFolderCommand(), () => CurrentSettings?.Provider != null && CurrentSettings?.ExportRouteTarget == ExportRouteTargetEnum.Device));
            }
        }
        private void ExecuteBrowseGpxFolderCommand()
        {
            BrowseKnowDeviceGPXDirectory();
        }

        /// <summary>
        /// Opens a file browser on the selected device's GPX folder. It returns silently when no
        /// device is selected or none matches its id, tries to connect, and shows an error when the
        /// connection does not come up. Exceptions are shown to the user as well as logged.
        /// </summary>
        private async void BrowseKnowDeviceGPXDirectory()
        {
            try
            {
                if(SelectedDeviceDescription == null)
                {
                    return;
                }
                USBDeviceViewModel device = await DeviceManager.Current.GetDeviceByDeviceIdAsync(SelectedDeviceDescription.DeviceId, true);
                if(device == null)
                {
                    return;
                }
                await DeviceManager.Current.ConnectDeviceAsync(device);
                if(device.IsConnected == false)
                {
                    MessageBoxEx.Show(View, ResourcesMain.Error_FailedToConnectTheUSBDevice, ResourcesMain.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                USBFileExplorerViewModel viewModel = new USBFileExplorerViewModel(MainViewModel.Current, device, SelectedDeviceDescription.GpxFolder);
                USBFileExplorerView view = new USBFileExplorerView()
                {
                    Owner = View,
                    DataContext = viewModel
                };
                view.ShowDialog();
            }
            catch(Exception ex)
            {
                MessageBoxEx.Show(View, ResourcesMain.Error_AccessingTheUSBDevceFailed + "\n" + ex.Message, ResourcesMain.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                Trace.WriteLine(string.Format("DevicesViewModel.BrowseKnowDeviceGPXDirectory failed: {0}", ex), "Error");
            }
        }

        private ICommand browseMemoryCardCommand;
        public ICommand BrowseMemoryCardCommand
        {
            get
            {
                return browseMemoryCardCommand ?? (browseMemoryCardCommand = new CommandHandler(() => ExecuteBrowseMemoryCardCommand(), () => true));
            }
        }
        /// <summary>
        /// Shows an error and stops when DeviceHelper reports no memory card for the selected
        /// device; otherwise opens the file explorer constructed from the main view model only.
        /// </summary>
        private async void ExecuteBrowseMemoryCardCommand()
        {
            try
            {
                if(await DeviceHelper.IsGarminMemoryCardAvailable(SelectedDeviceDescription) == false)
                {
                    MessageBoxEx.Show(View, ResourcesMain.Error_MemoryCardNotAvailable, ResourcesMain.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                USBFileExplorerViewModel viewModel = new USBFileExplorerViewModel(MainViewModel.Current);
                USBFileExplorerView view = new USBFileExplorerView()
                {
                    Owner = View,
                    DataContext = viewModel
                };
                view.ShowDialog();
            }
            catch(Exception ex)
            {
                Trace.WriteLine(string.Format("ExportRouteOptionsViewModel.ExecuteBrowseMemoryCardCommand failed: {0}", ex), "Error");
            }
        }

        private ICommand deleteMemoryCardContentCommand;
        public ICommand DeleteMemoryCardContentCommand
        {
            get
            {
                return deleteMemoryCardContentCommand ?? (deleteMemoryCardContentCommand = new CommandHandler(() => ExecuteDeleteMemoryCardContentCommand(), () => true));
            }
        }
        /// <summary>
        /// Deletes every file in the selected device's memory card GPX folder after a Yes
        /// confirmation. It only acts when a device is connected and the selected description has a
        /// memory card folder; the device is looked up by the stored SupportedDevice name and a
        /// fixed manufacturer string and connected if needed. Missing devices or failed connections
        /// return silently.
        /// </summary>
        private async void ExecuteDeleteMemoryCardContentCommand()
        {
            try
            {
                if(MainViewModel.Current.IsDeviceConnected)
                {
                    if(SelectedDeviceDescription?.HasGpxFolderMemoryCard == true)
                    {
                        USBDeviceViewModel device = DeviceManager.Current.Devices.FirstOrDefault(d => d.Description == DorsaTia.Properties.Settings.Default.SupportedDevice && d.Manufacturer == "Garmin");
                        if(device != null)
                        {
                            if(device.IsConnected == false)
                            {
                                await DeviceManager.Current.ConnectDeviceAsync(device);
                                if(device.IsConnected == false)
                                {
                                    return;
                                }
                            }
                            MediaDevices.MediaDirectoryInfo directoryInfo = device.GetDirectoryInfo(SelectedDeviceDescription.GpxFolderMemoryCard);
                            if(directoryInfo != null)
                            {
                                if(MessageBoxEx.Show(View, ResourcesMain.Text_DeleteAllFilesOnMemoryCard, ResourcesMain.Text_Caution, MessageBoxButton.YesNo, MessageBoxImage.Hand) == MessageBoxResult.Yes)
                                {
                                    Mouse.OverrideCursor = Cursors.Wait;
                                    // The file list is copied with ToList before deleting so the
                                    // loop does not enumerate a directory that is being changed.
                                    foreach(MediaDevices.MediaFileInfo fileInfo in directoryInfo.EnumerateFiles().ToList())
                                    {
                                        device.DeleteFile(fileInfo.FullName);
                                    }
                                }
                            }
                            else
                            {
                                MessageBoxEx.Show(View, ResourcesMain.Error_MemoryCardNotAvailable, ResourcesMain.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Trace.WriteLine(string.Format("ExportRouteOptionsViewModel.ExecuteDeleteMemoryCardContentCommand failed: {0}", ex), "Error");
            }
            finally
            {
                // Runs on every path, including the early returns, so the wait cursor set before
                // deleting is always reset.
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }
        #endregion

        #region private Methods

        #region Notification

        /// <summary>
        /// Created on first use by InteractionNotification and reused for every later notification.
        /// </summary>
        private NotificationDialogService interactionNotification = null;

        public NotificationDialogService InteractionNotification
        {
            get
            {
                if(interactionNotification == null)
                {
                    interactionNotification = new NotificationDialogService();
                }
                return interactionNotification;
            }
        }

        private NotificationConfiguration interactionNotificationConfiguration = null;

        public NotificationConfiguration InteractionNotificationConfiguration
        {
            get
            {
                if(interactionNotificationConfiguration == null)
                {
                    // Success notifications last three seconds, use the success template and stack
                    // from the right bottom; the configuration is built once and reused.
                    interactionNotificationConfiguration = new NotificationConfiguration(TimeSpan.FromSeconds(3), 350, 150, "notificationTemplateSuccess", NotificationFlowDirection.RightBottom);
                }
                return interactionNotificationConfiguration;
            }
        }

        /// <summary>
        /// Returns without showing anything when any of the three texts is null or empty. Message
        /// and details are passed through MaxFirstChars with a limit of 64, and display failures
        /// are only logged.
        /// </summary>
        protected void ShowNotification(string title, string message, string description)
        {
            if(string.IsNullOrEmpty(title) || string.IsNullOrEmpty(message) || string.IsNullOrEmpty(description))
            {
                return;
            }
            try
            {
                RoutingNotification n = new RoutingNotification()
                {
                    Title = title,
                    Message = message.MaxFirstChars(64),
                    Details = description.MaxFirstChars(64),
                };
                InteractionNotification.ShowNotificationWindow(n, InteractionNotificationConfiguration);
            }
            catch(Exception ex)
            {
                Trace.WriteLine(string.Format("ExportProviderBase.ShowNotification failed: {0} ", ex), "Error");
            }
        }
        #endregion

        /// <summary>
        /// Mirrors the user export settings folder into an ExportRouteSettings folder under the
        /// synchronize-all directory. The target is deleted first, so files removed locally do not
        /// survive in the copy. Each file's destination is formed by replacing the source folder
        /// prefix in its path, for example "&lt;user folder&gt;\img\a.png" becomes
        /// "&lt;sync&gt;\ExportRouteSettings\img\a.png"; missing subfolders are created, and a
        /// failure on one file is swallowed so the rest are still copied.
        /// </summary>
        internal static void ExportAll()
        {
            try
            {
                string targetPath = PathHelper.GetExportRouteSettingsUserFolder();
                string destinationPath = Path.Combine(Properties.Settings.Default.SynchronizeAllDirectory, @"ExportRouteSettings");
                if(Directory.Exists(destinationPath))
                {
                    Directory.Delete(destinationPath, true);
                }
                Directory.CreateDirectory(destinationPath);
                foreach(string fname in Directory.GetFiles(targetPath, "*.*", SearchOption.AllDirectories))
                {
                    try
                    {
                        string destFileName = fname.Replace(targetPath, destinationPath);
                        string parentPath = Path.GetDirectoryName(destFileName);

                        if(Directory.Exists(parentPath) == false)
                        {
                            Directory.CreateDirectory(parentPath);
                        }
                        File.Copy(fname, destFileName, true);
                    }
                    catch(Exception)
                    {
                    }
                }
            }
            catch(Exception ex)
            {
                Trace.WriteLine(string.Format("ExportProviderBase.ExportAll failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Copies a previously exported settings tree back into the user folder, overwriting
        /// same-named files but leaving files that exist only locally. The manager is closed before
        /// copying and reopened in finally, which also runs on the early return for a missing
        /// source, so the presets are reloaded from disk in every case.
        /// </summary>
        internal static void ImportAll(string sourcePath)
        {
            try
            {
                if(Directory.Exists(sourcePath) == false)
                {
                    return;
                }
                if(ExportRouteManager.Current.IsOpen)
                {
                    ExportRouteManager.Current.Close();
                }
                string destinationPath = PathHelper.GetExportRouteSettingsUserFolder();

                foreach(string fname in Directory.GetFiles(sourcePath, "*.*", SearchOption.AllDirectories))
                {
                    try
                    {
                        // The destination path is built by replacing the source prefix, mirroring
                        // ExportAll, and failures on a single file are ignored so one locked or
                        // unreadable file does not stop the import.
                        string destFileName = fname.Replace(sourcePath, destinationPath);
                        string parentPath = Path.GetDirectoryName(destFileName);

                        if(Directory.Exists(parentPath) == false)
                        {
                            Directory.CreateDirectory(parentPath);
                        }
                        try
                        {
                            File.Copy(fname, destFileName, true);
                        }
                        catch
                        {

                        }
                    }
                    catch(Exception)
                    {
                    }
                }
            }
            catch(Exception ex)
            {
                Trace.WriteLine(string.Format("ExportProviderBase.ImportAll failed: {0} ", ex), "Error");
            }
            finally
            {
                ExportRouteManager.Current.Open();
            }
        }
        #endregion
    }
}
