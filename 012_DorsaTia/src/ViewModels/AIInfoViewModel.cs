/*
 * Collects text answers from a cloud AI endpoint about places, points of interest, routes and
 * tracks, and keeps them as AIItemViewModel entries in AIItems. Map clicks reported by
 * MainViewModel are debounced by a two-second timer and reverse-geocoded into Locality and
 * CountryRegion, and the ask commands stay disabled until both are set. Each request is sent by
 * SendMessageToCloudService, which posts an AiRequest and either decodes a Base64 answer or
 * returns null. New entries go to the end or the start of AIItems according to SortOrderAscending.
 * AIItems is saved to a JSON file when the view closes or the application shuts down, and is
 * loaded back when a view is attached.
 */
using BingMapsRESTToolkit;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using HtmlAgilityPack;
using Microsoft.Maps.MapControl.WPF;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Routing;
using SnappedPoint = DorsaTia.Models.SnappedPoint;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// The constructor registers two handlers, one for the shutdown message and one for
    /// MainViewModel.PropertyChanged. OnViewClosed removes only the message registration.
    /// CreateAiRoute removes both for the short-lived instance it creates.
    /// </summary>
    public class AIInfoViewModel : ViewModelBase, IWindowPersistance
    {
        /// <summary>
        /// The Localized* strings are the category labels stored in result entries. The Category*
        /// constants below are the keys that arrive as the AskAidenCommand parameter.
        /// ExecuteAskAidenCommand maps each key to its label and to a prompt resource.
        /// </summary>
        public static string LocalizedCategoryTouristInformation { get; } =
            Properties.Resources.AiCategory_TouristInformation;

        public static string LocalizedCategoryMotorcycle { get; } =
            Properties.Resources.AiCategory_Motorcycle;

        public static string LocalizedCategoryHiking { get; } =
            Properties.Resources.AiCategory_Hiking;

        public static string LocalizedCategoryBicycle { get; } =
            Properties.Resources.AiCategory_Bicycle;

        public static string LocalizedCategoryCar { get; } =
            Properties.Resources.AiCategory_Car;

        public static string LocalizedCategoryPublicTransport { get; } =
            Properties.Resources.AiCategory_PublicTransport;

        public static string LocalizedCategoryPointsOfInterest { get; } =
            Properties.Resources.AiCategory_PointOfInterest;

        public static string LocalizedCategoryRegionalWeather { get; } =
            Properties.Resources.Ai_Category_RegionalWeather;

        public static string LocalizedCategoryRouteInformation { get; } =
            Properties.Resources.AiCategory_RouteInfo;

        /// <summary>
        /// Command parameters must match these values exactly, because ExecuteAskAidenCommand
        /// compares them in a string switch, which is case-sensitive. A parameter that matches none
        /// leaves both the label and the prompt null.
        /// </summary>
        public const string CategoryTouristInformation  = "TouristInformation";

        public const string CategoryMotorcycle          = "Motorcycle";

        public const string CategoryHiking              = "Hiking";

        public const string CategoryBicycle             = "Bicycle";

        public const string CategoryCar                 = "Car";

        public const string CategoryPublicTransport     = "PublicTransport";

        public const string CategoryPointsOfInterest    = "PointOfInterest";

        public const string CategoryRegionalWeather     = "RegionalWeather";

        /// <summary>
        /// Holds the map clicks that arrived since the last tick. The tick reads only the newest
        /// one and then empties the queue, so earlier clicks in the same burst are dropped. The
        /// queue is created lazily by MapClickedQueue.
        /// </summary>
        private Queue<Microsoft.Maps.MapControl.WPF.Location> mapClickedQueue;
        /// <summary>
        /// Created lazily by MapClickedQueueTimer, so it belongs to the dispatcher of the thread
        /// that first reads that property. It is stopped inside its own Tick, so it fires once per
        /// burst of clicks.
        /// </summary>
        private DispatcherTimer mapClickedQueueTimer;
        private bool isMapFullscreen;
        private ObservableCollection<AIItemViewModel> aiItems;
        private AIItemViewModel selectedAIItem;
        private bool isViewEnabled;
        private string locality;
        private string countryRegion;
        private int progressValue;
        private bool sortOrderAscending;
        private ICommand sortAscendingCommand;
        private ICommand sortDescendingCommand;
        private ICommand decreaseFontSizeCommand;
        private ICommand increaseFontSizeCommand;
        private ICommand getLocationInfosCommand;
        private ICommand askAidenCommand;
        private ICommand clearCommand;
        private ICommand closeCommand;
        private ICommand deleteAllItemsCommand;
        private ICommand saveAllItemsCommand;
        private ICommand copyToClipboadCommand;
        private ICommand copyItemToClipboardCommand;
        private ICommand saveItemCommand;
        private ICommand deleteItemCommand;
        private ICommand showOnlineHelpCommand;

        string IWindowPersistance.PersistanceName
        {
            get 
            {
                return nameof(Views.AIInfoView);
            }
        }

        public Action CloseAction { get; set; }
        /// <summary>
        /// Both actions are called directly: CloseAction by CloseCommand, and ScrollToItemAction
        /// after each new answer is added. The view must assign them before those paths run.
        /// </summary>
        public Action ScrollToItemAction { get; set; }

        public MainViewModel MainViewModel { get; }
        /// <summary>
        /// A shared resolver used only by the debounced map-click lookup. The other lookups in this
        /// class create their own WayPointResolver for each call.
        /// </summary>
        WayPointResolver wayPointResolver { get; } = new();

        /// <summary>
        /// IsViewEnabled starts as true. From the PropertyChanged subscription on, every map click
        /// recorded by MainViewModel reaches OnMapClicked of this instance.
        /// </summary>
        public AIInfoViewModel(MainViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;
            IsViewEnabled = true;
            Messenger.Default.Register<ApplicationShutdownRequestMessage>(this, OnApplicationShutdownRequest);
            mainViewModel.PropertyChanged += MainViewModel_PropertyChanged;
            
        }

        /// <summary>
        /// Only changes to LastClickedMapLocation start a lookup; every other property change of
        /// MainViewModel is ignored.
        /// </summary>
        private void MainViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if ( e.PropertyName == nameof(MainViewModel.LastClickedMapLocation) )
            {
                OnMapClicked(MainViewModel.LastClickedMapLocation);
            }
        }

        /// <summary>
        /// Created on first use. OnMapClicked goes through this property, so the field is already
        /// set before the timer can tick and read mapClickedQueue directly.
        /// </summary>
        protected  Queue<Microsoft.Maps.MapControl.WPF.Location> MapClickedQueue
        {
            get
            {
                if ( mapClickedQueue == null )
                {
                    mapClickedQueue = new Queue<Microsoft.Maps.MapControl.WPF.Location>();
                }
                return mapClickedQueue;
            }
        }

        /// <summary>
        /// The 2000 ms interval is the quiet period. Because each click stops and restarts the
        /// timer, the lookup runs two seconds after the last click of a burst.
        /// </summary>
        protected DispatcherTimer MapClickedQueueTimer
        {
            get
            {
                if ( mapClickedQueueTimer == null )
                {
                    mapClickedQueueTimer = new DispatcherTimer();
                    mapClickedQueueTimer.Interval = TimeSpan.FromMilliseconds(2000);
                    mapClickedQueueTimer.Tick += MapClickedQueueTimer_Tick;
                }
                return mapClickedQueueTimer;
            }
        }

        /// <summary>
        /// Runs on the dispatcher thread. For example, clicks at A, B and C, each less than two
        /// seconds apart, restart the timer each time. A single tick follows C, resolves only C,
        /// and discards A and B.
        /// </summary>
        private async void MapClickedQueueTimer_Tick(object sender, EventArgs e)
        {
            MapClickedQueueTimer.Stop();

            Microsoft.Maps.MapControl.WPF.Location location = mapClickedQueue.LastOrDefault();
            mapClickedQueue.Clear();

            // If IsValid rejects the newest location, no lookup is made and Locality and
            // CountryRegion keep their earlier values.
            if ( location.IsValid() )
            {
                try
                {
                    // Waits for up to five seconds without blocking the UI thread. A timeout or a
                    // faulted lookup throws here and is only traced, which leaves Locality and
                    // CountryRegion unchanged.
                    BingMapsRESTToolkit.Location result = await wayPointResolver.TryFindLocationAzureMapsAsync(location.Latitude, location.Longitude).TimeoutAfter(TimeSpan.FromSeconds(5.0));
                    if ( result != null )
                    {
                        // Both values must be non-null before either is assigned. A partial
                        // address therefore never pairs the locality of one place with the country
                        // or region of another.
                        if ( result.Address?.Locality != null && result != null && result.Address?.CountryRegion != null )
                        {
                            Locality = result?.Address?.Locality;
                            CountryRegion = result?.Address?.CountryRegion;
                        }
                    }
                }
                catch ( Exception ex2 )
                {
                    System.Diagnostics.Trace.WriteLine(string.Format("{0}.{1} failed: {2}", GetType().Name, "MapClickedQueueTimer_Tick", ex2), "Warning");
                }
            }
        }

        /// <summary>
        /// Stopping before starting resets the two-second wait instead of letting an earlier
        /// countdown finish. Any exception here is swallowed without a trace entry.
        /// </summary>
        private void OnMapClicked(Microsoft.Maps.MapControl.WPF.Location location)
        {
            try
            {
                MapClickedQueueTimer.Stop();
                MapClickedQueue.Enqueue(location);
                MapClickedQueueTimer.Start();
            }
            catch ( Exception )
            {
            }
        }

        /// <summary>
        /// Selecting an entry copies its Locality and CountryRegion into this view model, so the
        /// ask commands then target that entry's place. Those setters raise their own notifications
        /// before the base notification for SelectedAIItem. A null selection keeps the current
        /// place.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if ( propertyName == nameof(SelectedAIItem) )
            {
                if ( SelectedAIItem != null )
                {
                    Locality = SelectedAIItem.Locality;
                    CountryRegion = SelectedAIItem.CountryRegion;
                }
            }
            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Attaching a view reloads the saved entries. A null view only reaches the base
        /// implementation.
        /// </summary>
        public override void OnViewChanged(Window view)
        {
            if ( view != null )
            {
                RestoreItems();
            }
            base.OnViewChanged(view);
        }

        /// <summary>
        /// The window position is saved only while the view is visible, but the entries are saved
        /// whether or not it is. An exception from either step is traced as an error and not
        /// rethrown.
        /// </summary>
        private void OnApplicationShutdownRequest(ApplicationShutdownRequestMessage message)
        {
            try
            {
                if ( View?.IsVisible ?? false)
                {
                    PersistWindowPosition();
                }
                PersistItems();
            }
            catch ( Exception ex )
            {
                System.Diagnostics.Trace.WriteLine($"{GetType().Name}.OnApplicationShutdownRequest failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Writes all of AIItems as indented Json.NET text to the file named by
        /// PathHelper.GetAidenJsonFilename, deleting any earlier file first. An empty collection is
        /// written as an empty JSON array. Failures are only traced.
        /// </summary>
        private void PersistItems()
        {
            try
            {
                string fileName = PathHelper.GetAidenJsonFilename();
                string json = JsonConvert.SerializeObject(AIItems, Formatting.Indented);
                if ( File.Exists(fileName) )
                {
                    File.Delete(fileName);
                }
                File.WriteAllText(fileName, json);
            }
            catch ( Exception ex )
            {
                System.Diagnostics.Trace.WriteLine($"{GetType().Name}.PersistItems failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// A missing file, a null result and an empty list all leave the current entries as they
        /// are. Only a non-empty list replaces them; its Clear raises CollectionChanged, which
        /// refreshes AidenOpacity and the command states.
        /// </summary>
        private void RestoreItems()
        {
            try
            {
                string fileName = PathHelper.GetAidenJsonFilename();
                if ( File.Exists(fileName) )
                {
                    string json = File.ReadAllText(fileName);
                    List<AIItemViewModel>? itemList = JsonConvert.DeserializeObject<List<AIItemViewModel>>(json);
                    if ( itemList != null )
                    {
                        if ( itemList.Any() )
                        {
                            AIItems.Clear();
                            AIItems.AddRange(itemList);
                        }
                    }
                }
            }
            catch ( Exception ex )
            {
                System.Diagnostics.Trace.WriteLine($"{GetType().Name}.PersistItems failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Saves the entries first, then drops the shutdown subscription so that a later shutdown
        /// message no longer reaches this instance. It then removes the view from WindowObserver
        /// before the base handling. The MainViewModel.PropertyChanged handler stays attached.
        /// </summary>
        protected override void OnViewClosed(object sender, System.EventArgs e)
        {
            PersistItems();
            Messenger.Default.Unregister<ApplicationShutdownRequestMessage>(this);
            WindowObserver.Current.Remove(View);
            base.OnViewClosed(sender, e);
        }

        /// <summary>
        /// Changing this value also announces FullScreenRowSpan, which has no setter and is
        /// computed from this flag.
        /// </summary>
        public bool IsMapFullscreen
        {
            get
            {
                return isMapFullscreen;
            }
            set
            {
                SetProperty(ref isMapFullscreen, value);
                OnPropertyChanged(nameof(FullScreenRowSpan));
            }
        }

        /// <summary>
        /// The row span read by the view: 8 while IsMapFullscreen is set, otherwise 1.
        /// </summary>
        public int FullScreenRowSpan
        {
            get
            {
                if ( IsMapFullscreen )
                {
                    return 8;
                }
                return 1;
            }
        }

        /// <summary>
        /// Created on first access together with its CollectionChanged handler. The getter
        /// therefore never returns null, and every later change refreshes AidenOpacity and the
        /// command states.
        /// </summary>
        public ObservableCollection<AIItemViewModel> AIItems
        {
            get
            {
                if ( aiItems == null )
                {
                    aiItems = new ObservableCollection<AIItemViewModel>();
                    aiItems.CollectionChanged += AiItems_CollectionChanged;
                }

                return aiItems;
            }
        }


        /// <summary>
        /// InvalidateRequerySuggested is needed because several CanExecute checks depend on whether
        /// AIItems has entries. WPF does not requery commands on collection changes by itself.
        /// </summary>
        private void AiItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(AidenOpacity));
            CommandManager.InvalidateRequerySuggested();
        }

        public AIItemViewModel SelectedAIItem
        {
            get
            {
                return selectedAIItem;
            }
            set
            {
                SetProperty(ref selectedAIItem, value);
            }
        }

        /// <summary>
        /// With no entries, Any() is false, its negation is true, and the result is 1. With one or
        /// more entries the result is 0.2. AIItems never returns null, so the null-conditional path
        /// does not decide the value.
        /// </summary>
        public double AidenOpacity
        {
            get
            {
                if ( !AIItems?.Any() ?? false )
                {
                    return 1;
                }
                return 0.2;
            }
        }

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

        public string Locality
        {
            get
            {
                return locality;
            }
            set
            {
                SetProperty(ref locality, value);
            }
        }

        public string CountryRegion
        {
            get
            {
                return countryRegion;
            }
            set
            {
                SetProperty(ref countryRegion, value);
            }
        }

        public int ProgressValue
        {
            get
            {
                return progressValue;
            }
            set
            {
                SetProperty(ref progressValue, value);
            }
        }

        /// <summary>
        /// Decides whether new answers are appended (true) or inserted at index 0 (false). The flag
        /// starts false, so new answers appear on top until the order is switched.
        /// </summary>
        public bool SortOrderAscending
        {
            get
            {
                return sortOrderAscending;
            }
            set
            {
                SetProperty(ref sortOrderAscending, value);
            }
        }

        /// <summary>
        /// The value lives in the application settings. A stored size outside 8 to 24 is reset to
        /// 14 when read, but Save is not called here, so the reset stays in memory. The setter
        /// accepts any value; the two font commands keep the size between 8 and 24 in steps of 1.
        /// </summary>
        public double FontSize
        {
            get
            {
                if ( Properties.Settings.Default.AIViewFontSize < 8 ||
                    Properties.Settings.Default.AIViewFontSize > 24 )
                {
                    Properties.Settings.Default.AIViewFontSize = 14;
                }
                return Properties.Settings.Default.AIViewFontSize;
            }
            set
            {
                Properties.Settings.Default.AIViewFontSize = value;
                OnPropertyChanged(nameof(FontSize));
            }
        }

        /// <summary>
        /// Enabled only while the list is not already ascending, so the two sort commands alternate
        /// and each reversal matches a real change of order.
        /// </summary>
        public ICommand SortAscendingCommand
        {
            get
            {
                return sortAscendingCommand ?? (sortAscendingCommand = new CommandHandler(() => ExecuteSortAscendingCommand(), () => !SortOrderAscending));
            }
        }

        /// <summary>
        /// Reversing instead of sorting depends on the list being in the opposite order. For
        /// example, descending inserts give [C, B, A] for answers A, B, C; switching to ascending
        /// reverses this to [A, B, C], and later answers are appended after C.
        /// </summary>
        void ExecuteSortAscendingCommand()
        {
            SortOrderAscending = true;
            ReverseAiItems();
        }


        public ICommand SortDescendingCommand
        {
            get
            {
                return sortDescendingCommand ?? (sortDescendingCommand = new CommandHandler(() => ExecuteSortDescendingCommand(), () => SortOrderAscending));
            }
        }

        void ExecuteSortDescendingCommand()
        {
            SortOrderAscending = false;
            ReverseAiItems();
        }

        /// <summary>
        /// Rebuilds the collection with Clear and then one Add per entry, so bound views see a
        /// reset followed by individual additions.
        /// </summary>
        private void ReverseAiItems()
        {
            List<AIItemViewModel> lst = AIItems.ToList();
            lst.Reverse();
            AIItems.Clear();
            foreach ( AIItemViewModel item in lst )
            {
                AIItems.Add(item);
            }
        }

        public ICommand DecreaseFontSizeCommand
        {
            get
            {
                return decreaseFontSizeCommand ?? (decreaseFontSizeCommand = new CommandHandler(() => ExecuteDecreaseFontSizeCommand(), () => true));
            }
        }

        /// <summary>
        /// For example, at 9 one press gives 8; at 8 the check fails and the size stays 8.
        /// Increasing works the same way at the upper limit of 24.
        /// </summary>
        void ExecuteDecreaseFontSizeCommand()
        {
            if ( FontSize > 8 )
            {
                FontSize -= 1;
            }
        }

        public ICommand IncreaseFontSizeCommand
        {
            get
            {
                return increaseFontSizeCommand ?? (increaseFontSizeCommand = new CommandHandler(() => ExecuteIncreaseFontSizeCommand(), () => true));
            }
        }

        void ExecuteIncreaseFontSizeCommand()
        {
            if ( FontSize < 24 )
            {
                FontSize += 1;
            }
        }

        public ICommand GetLocationInfosCommand
        {
            get
            {
                // Enabled only when offline mode is off and a place is known. Both strings come
                // from a map click, a selected entry or ShowLocationInfo.
                return getLocationInfosCommand ?? (getLocationInfosCommand = new CommandHandler(() => ExecuteGetLocationInfosCommand(), () => MainViewModel.IsOfflineModeActive is false && !string.IsNullOrEmpty(Locality) && !string.IsNullOrEmpty(CountryRegion)));
            }
        }

        /// <summary>
        /// The prompt is fixed English text with Locality and CountryRegion inserted, asking for
        /// the answer in the English display name of the current UI culture. The entry is labelled
        /// with the motorcycle category.
        /// </summary>
        async void ExecuteGetLocationInfosCommand()
        {
            try
            {
                DisplayProgress();

                string prompt = $"What do you know about the location '{Locality}' in the country/region '{CountryRegion}'? " +
                    "Provide me some interesting information about this location " +
                    "that a motorcycle traveler would like to know. Format your response as plain text and do not ask any questions. " +
                    "Please respond in language '" + UiCulture.CurrentCulture.DisplayNameEnglish + "'";

                
                // A null or empty answer, which SendMessageToCloudService returns on any failure,
                // adds no entry and does not scroll. With displayProgressInfo false, only the
                // DisplayProgress bar runs during the request.
                string result = await SendMessageToCloudService(prompt, maxTokens: 2048, temperature: 1, displayProgressInfo: false);
                if ( string.IsNullOrEmpty(result) is false )
                {
                    if ( SortOrderAscending )
                    {
                        AIItems.Add(new AIItemViewModel(Locality, CountryRegion, LocalizedCategoryMotorcycle, result));
                    }
                    else
                    {
                        AIItems.Insert(0, new AIItemViewModel(Locality, CountryRegion, LocalizedCategoryMotorcycle, result));
                    }
                    ScrollToItemAction.Invoke();
                }

            }
            catch ( Exception ex )
            {
                MessageBoxEx.Show("Failed to ask Aiden: " + ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Setting 100 here ends the DisplayProgress loop. That loop runs while the value
                // is at most 100, so its next step raises it to 101 and stops.
                ProgressValue = 100;
            }
        }


        public ICommand AskAidenCommand
        {
            get
            {
                // The command parameter arrives as an object and is cast with as, so any value
                // that is not a string reaches the switch as null.
                return askAidenCommand ?? (askAidenCommand = new CommandHandler(category => ExecuteAskAidenCommand(category as string), () => MainViewModel.IsOfflineModeActive is false && !string.IsNullOrEmpty(Locality) && !string.IsNullOrEmpty(CountryRegion)));
            }
        }

        /// <summary>
        /// Chooses the prompt resource and the label by the category key, and formats the resource
        /// with Locality and CountryRegion as arguments 0 and 1. It then follows the same
        /// add-and-scroll path as ExecuteGetLocationInfosCommand.
        /// </summary>
        async void ExecuteAskAidenCommand(string category)
        {
            try
            {
                DisplayProgress();

                string? resultCategoryName = null;
                string prompt = null;
                switch ( category )
                {
                    case CategoryTouristInformation:
                        resultCategoryName = LocalizedCategoryTouristInformation;
                        prompt = string.Format(Properties.Resources.AiQuestion_TouristInformation, Locality, CountryRegion);
                        break;
                    case CategoryMotorcycle:
                        resultCategoryName = LocalizedCategoryMotorcycle;
                        prompt = string.Format(Properties.Resources.AiQuestion_Motorcycle, Locality, CountryRegion);
                        break;
                    case CategoryHiking:
                        resultCategoryName = LocalizedCategoryHiking;
                        prompt = string.Format(Properties.Resources.AiQuestion_Hiking, Locality, CountryRegion);
                        break;
                    case CategoryBicycle:
                        resultCategoryName = LocalizedCategoryBicycle;
                        prompt = string.Format(Properties.Resources.AiQuestion_Bicycle, Locality, CountryRegion);
                        break;
                    case CategoryCar:
                        resultCategoryName = LocalizedCategoryCar;
                        prompt = string.Format(Properties.Resources.AiQuestion_Car, Locality, CountryRegion);
                        break;
                    case CategoryPublicTransport:
                        resultCategoryName = LocalizedCategoryPublicTransport;
                        prompt = string.Format(Properties.Resources.AiQuestion_PublicTransport, Locality, CountryRegion);
                        break;
                    case CategoryPointsOfInterest:
                        resultCategoryName = LocalizedCategoryPointsOfInterest;
                        prompt = string.Format(Properties.Resources.AiQuestion_PointsOfInterest, Locality, CountryRegion);
                        break;
                    case CategoryRegionalWeather:
                        resultCategoryName = LocalizedCategoryRegionalWeather;
                        prompt = string.Format(Properties.Resources.AiQuestion_WeatherAtLocation, Locality, CountryRegion);
                        break;
                }

                string result = await SendMessageToCloudService(prompt, maxTokens: 2048, temperature: 1, displayProgressInfo: false);
                if ( string.IsNullOrEmpty(result) is false )
                {
                    if ( SortOrderAscending )
                    {
                        AIItems.Add(new AIItemViewModel(Locality, CountryRegion, resultCategoryName, result));
                    }
                    else
                    {
                        AIItems.Insert(0, new AIItemViewModel(Locality, CountryRegion, resultCategoryName, result));
                    }
                    ScrollToItemAction.Invoke();
                }

            }
            catch ( Exception ex )
            {
                MessageBoxEx.Show("Failed to ask Aiden: " + ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                ProgressValue = 100;
            }
        }

        public ICommand ClearCommand
        {
            get
            {
                // Clears the list without the try block and message box used by
                // DeleteAllItemsCommand. Both end with the same empty collection and the same
                // CollectionChanged refresh.
                return clearCommand ?? (clearCommand = new CommandHandler(() => ExecuteClearCommand(), () => AIItems != null && AIItems.Any() is true));
            }
        }

        void ExecuteClearCommand()
        {
            AIItems.Clear();
        }

        public ICommand CloseCommand
        {
            get
            {
                return closeCommand ?? (closeCommand = new CommandHandler(() => ExecuteCloseCommand(), () => true));
            }
        }

        void ExecuteCloseCommand()
        {
            CloseAction.Invoke();
        }

        public ICommand DeleteAllItemsCommand
        {
            get
            {
                return deleteAllItemsCommand ?? (deleteAllItemsCommand = new CommandHandler(() => ExecuteDeleteAllItemsCommand(), () => AIItems.Any() is true));
            }
        }

        private void ExecuteDeleteAllItemsCommand()
        {
            try
            {
                if ( AIItems.Any() )
                {
                    AIItems.Clear();
                }
            }
            catch ( Exception ex )
            {
                MessageBoxEx.Show("Failed to delete all items: " + ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand SaveAllItemsCommand
        {
            get
            {
                return saveAllItemsCommand ?? (saveAllItemsCommand = new CommandHandler(() => ExecuteSaveAllItemsCommand(), () => AIItems.Any() is true));
            }
        }

        /// <summary>
        /// The dialog opens in the last used folder, and the chosen folder is stored in the
        /// settings and saved before the file is written. Each entry's Result is followed by four
        /// line breaks, so entries are separated by three blank lines; the clipboard copy uses the
        /// same layout.
        /// </summary>
        private void ExecuteSaveAllItemsCommand()
        {
            try
            {
                SaveFileDialog dlg = new SaveFileDialog
                {
                    Title = Properties.Resources.Title_SaveToFile,
                    Filter = Properties.Resources.Filter_TextFilesTxtAllFiles,
                    DefaultExt = "txt",
                    CheckPathExists = true,
                    InitialDirectory = PathHelper.GetDirectoryOrDefault(Properties.Settings.Default.LastAidenFolder),
                };
                if ( CommonDialogHelper.ShowDialog(dlg) is true )
                {
                    Properties.Settings.Default.LastAidenFolder = Path.GetDirectoryName(dlg.FileName);
                    Properties.Settings.Default.Save();

                    StringBuilder sb = new StringBuilder();
                    // Iterates the field, which is already set because CanExecute read AIItems
                    // before the command could be enabled.
                    foreach ( AIItemViewModel item in aiItems )
                    {
                        sb.Append(item.Result);
                        sb.Append(Environment.NewLine);
                        sb.Append(Environment.NewLine);
                        sb.Append(Environment.NewLine);
                        sb.Append(Environment.NewLine);
                    }
                    File.WriteAllText(dlg.FileName, sb.ToString());
                }
            }
            catch ( Exception ex )
            {
                MessageBoxEx.Show("Save operation failed: " + ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand CopyToClipboadCommand
        {
            get
            {
                return copyToClipboadCommand ?? (copyToClipboadCommand = new CommandHandler(() => ExecuteCopyToClipboadCommand(), () => AIItems.Any() is true));
            }
        }

        /// <summary>
        /// Uses the same text layout as the save command. WPF's Clipboard.SetText can throw, for
        /// example when the clipboard cannot be opened, and the catch reports that in a message
        /// box.
        /// </summary>
        private void ExecuteCopyToClipboadCommand()
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                foreach ( AIItemViewModel item in aiItems )
                {
                    sb.Append(item.Result);
                    sb.Append(Environment.NewLine);
                    sb.Append(Environment.NewLine);
                    sb.Append(Environment.NewLine);
                    sb.Append(Environment.NewLine);
                }
                Clipboard.SetText(sb.ToString());
            }
            catch ( Exception ex )
            {
                MessageBoxEx.Show("Copy to clipboard failed: " + ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand CopyItemToClipboardCommand
        {
            get
            {
                return copyItemToClipboardCommand ?? (copyItemToClipboardCommand = new CommandHandler(item => ExecuteCopyItemToClipboardCommand(item as AIItemViewModel), () => true));
            }
        }

        /// <summary>
        /// The parameter is cast with as, so any value that is not an entry becomes null. Reading
        /// Result then throws, and the catch shows the message box.
        /// </summary>
        private void ExecuteCopyItemToClipboardCommand(AIItemViewModel? item)
        {
            try
            {
                Clipboard.SetText(item.Result);
            }
            catch ( Exception ex )
            {
                MessageBoxEx.Show("Failed to copy the selected item to clipboard: " + ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand SaveItemCommand
        {
            get
            {
                return saveItemCommand ?? (saveItemCommand = new CommandHandler(item => ExecuteSaveItemCommand(item as AIItemViewModel), () => true));
            }
        }

        /// <summary>
        /// A null parameter returns before any dialog opens. Otherwise only this entry's Result is
        /// written, and the chosen folder is stored as the next starting folder.
        /// </summary>
        private void ExecuteSaveItemCommand(AIItemViewModel? item)
        {
            try
            {
                if ( item == null )
                {
                    return;
                }

                SaveFileDialog dlg = new SaveFileDialog
                {
                    Title = Properties.Resources.Title_SaveToFile,
                    Filter = Properties.Resources.Filter_TextFilesTxtAllFiles,
                    DefaultExt = "txt",
                    CheckPathExists = true,
                    InitialDirectory = PathHelper.GetDirectoryOrDefault(Properties.Settings.Default.LastAidenFolder),
                };
                if ( CommonDialogHelper.ShowDialog(dlg) is true )
                {
                    Properties.Settings.Default.LastAidenFolder = Path.GetDirectoryName(dlg.FileName);
                    Properties.Settings.Default.Save();
                    File.WriteAllText(dlg.FileName, item.Result);
                }
            }
            catch ( Exception ex )
            {
                MessageBoxEx.Show("Failed to save the selected item: " + ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand DeleteItemCommand
        {
            get
            {
                return deleteItemCommand ?? (deleteItemCommand = new CommandHandler(item => ExecuteDeleteItemCommand(item as AIItemViewModel), () => true));
            }
        }

        /// <summary>
        /// Null, or an entry that is no longer in AIItems, is ignored.
        /// </summary>
        private void ExecuteDeleteItemCommand(AIItemViewModel? item)
        {
            try
            {
                if ( item != null && AIItems.Contains(item) )
                {
                    AIItems.Remove(item);
                }
            }
            catch ( Exception ex )
            {
                MessageBoxEx.Show("Failed to delete the selected item: " + ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand ShowOnlineHelpCommand
        {
            get
            {
                // Enabled only while offline mode is off.
                return showOnlineHelpCommand ?? (showOnlineHelpCommand = new CommandHandler(() => ExecuteShowOnlineHelpCommand(), () => !MainViewModel.IsOfflineModeActive));
            }
        }

        void ExecuteShowOnlineHelpCommand()
        {
            HelpManager.DisplayHelpTopic("https://www.routeplanner.example/aiden");
        }

        /// <summary>
        /// Resolves a coordinate with its own resolver, shows the result as the current place, asks
        /// the fixed motorcycle prompt and adds the answer. The displayed CountryRegion joins
        /// AdminDistrict, AdminDistrict2 and CountryRegion through StringHelper.GetCSVString with "
        /// - ", while the prompt uses address.CountryRegion alone. Unlike the commands, this path
        /// adds the entry even when the answer is null. Errors are only traced.
        /// </summary>
        public async void ShowLocationInfo(double latitude, double longitude)
        {
            try
            {
                string? result = null;
                Address address = null;
                DisplayProgress();
                WayPointResolver wayPointResolver = new WayPointResolver();
                address = await wayPointResolver.TryFindAddressAsync(latitude, longitude);
                if ( address != null )
                {
                    if ( address.Locality != null && address.CountryRegion != null )
                    {
                        // Awaiting the dispatcher operation ensures that Locality and
                        // CountryRegion are set before the new entry below reads the locality
                        // field and CountryRegion.
                        await View.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            Locality = address.Locality;
                            CountryRegion = StringHelper.GetCSVString(" - ", address.AdminDistrict, address.AdminDistrict2, address.CountryRegion);
                        }));

                        string prompt = $"What do you know about the location '{address.Locality}' in the country/region '{address.CountryRegion}'? " +
                            "Provide me some interesting information about this location " +
                            "that a motorcycle traveler would like to know. Format your response as plain text and do not ask any questions. " +
                            "Please respond in language '" + UiCulture.CurrentCulture.DisplayNameEnglish + "'";


                        result = await SendMessageToCloudService(prompt, maxTokens: 2048, temperature: 1, displayProgressInfo: false);
                        if ( SortOrderAscending )
                        {
                            AIItems.Add(new AIItemViewModel(locality, CountryRegion, LocalizedCategoryMotorcycle, result));
                        }
                        else
                        {
                            AIItems.Insert(0, new AIItemViewModel(locality, CountryRegion, LocalizedCategoryMotorcycle, result));
                        }
                        ScrollToItemAction.Invoke();
                    }
                }
            }
            catch ( Exception ex )
            {
                Trace.WriteLine($"{GetType().Name}.ShowLocationInfo failed: {ex}", "Error");
            }
            finally
            {
                ProgressValue = 100;
            }
        }

        /// <summary>
        /// The name and address fill the Locality and CountryRegion slots of the entry, under the
        /// points-of-interest label. An empty name or address skips the request, but finally still
        /// sets the progress bar to 100.
        /// </summary>
        public async void ShowPOIInfos(string name, string address)
        {
            try
            {
                string? result = null;
                DisplayProgress();
                if ( !string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(address) )
                {
                    string prompt = string.Format(Properties.Resources.AiQuestion_ShowPOIInfo, name, address);
                    result = await SendMessageToCloudService(prompt, maxTokens: 2048, temperature: 1, displayProgressInfo: false);
                    if ( SortOrderAscending )
                    {
                        AIItems.Add(new AIItemViewModel(name, address, LocalizedCategoryPointsOfInterest, result));
                    }
                    else
                    {
                        AIItems.Insert(0, new AIItemViewModel(name, address, LocalizedCategoryPointsOfInterest, result));
                    }
                    ScrollToItemAction.Invoke();
                }
            }
            catch ( Exception ex )
            {
                Trace.WriteLine($"{GetType().Name}.ShowPOIInfos failed: {ex}", "Error");
            }
            finally
            {
                ProgressValue = 100;
            }
        }

        /// <summary>
        /// Builds a landscape description for a track and returns it as an entry without adding it
        /// to AIItems. Stop names come from detected breaks, or from a random sample when no break
        /// yields a name, followed by the end point's name. The start and end addresses frame the
        /// region; for a round trip, the middle track point replaces the end. Cancelling in the
        /// progress dialog returns null, and finally closes the dialog on every exit.
        /// </summary>
        public async Task<AIItemViewModel> GenerateTrackDescription(TrackViewModel track, AIDescriptionOptionsViewModel aiDescriptionOptionsViewModel)
        {
            try
            {
                string? description = null;
                // Only an initial maximum. One of the SetMaximum calls below always replaces it
                // before the first increment.
                int maxProgress = track.TrackPoints.Count;
                WayPointResolver wr = new WayPointResolver();
                List<string> stopps = new List<string>();
                ProgressInfoManager.Current.Open(View, 0, maxProgress, 0, Properties.Resources.Progress_AidenIsWorkingForYou, null, nameof(GenerateTrackDescription));

                List<GpxTrackPointBreak> breaks = GpxTrackPointAnalysis.GetBreaks(track.TrackPoints);
                if ( breaks.IsNullOrEmpty() is false )
                {
                    // For example, 3 breaks set the maximum to 6, and the loop adds one step per
                    // break.
                    ProgressInfoManager.Current.SetMaximum(breaks.Count * 2, 0, nameof(GenerateTrackDescription));

                    foreach ( GpxTrackPointBreak gpxTrackPointBreak in breaks )
                    {
                        ProgressInfoManager.Current.IncrementProgress(nameof(GenerateTrackDescription));
                        if ( ProgressInfoManager.Current.IsCancellationRequested )
                        {
                            return null;
                        }

                        // Each name found is wrapped as " 'name' " so that the later join yields a
                        // quoted list. A break without a name adds nothing.
                        string? name = await wr.TryFindLocationNameAsync(gpxTrackPointBreak.Latitude, gpxTrackPointBreak.Longitude);
                        if ( string.IsNullOrEmpty(name) is false )
                        {
                            stopps.Add(" '" + name + "' ");
                        }
                    }
                }

                // 5 random
                if ( stopps.IsNullOrEmpty() is true )
                {
                    // Runs when no break was found or none of them resolved to a name. The maximum
                    // of 10 covers the sampled points, and SkipFirst leaves out the first point of
                    // the sample.
                    ProgressInfoManager.Current.SetMaximum(10, 0, nameof(GenerateTrackDescription));
                    List<GpxTrackPoint> sequence = track.TrackPoints.ToList().RandomReduce(5);
                    foreach ( GpxTrackPoint trackPointPoint in sequence.SkipFirst() )
                    {
                        ProgressInfoManager.Current.IncrementProgress(nameof(GenerateTrackDescription));
                        if ( ProgressInfoManager.Current.IsCancellationRequested )
                        {
                            return null;
                        }

                        string? name = await wr.TryFindLocationNameAsync(trackPointPoint.Latitude, trackPointPoint.Longitude);
                        if ( string.IsNullOrEmpty(name) is false )
                        {
                            stopps.Add(" '" + name + "' ");
                        }
                    }
                }

                // The end point's name is added whenever it resolves, so after this step the list
                // can hold that name alone.
                string? endName = await wr.TryFindLocationNameAsync(track.EndPoint.Latitude, track.EndPoint.Longitude);
                if ( string.IsNullOrEmpty(endName) is false )
                {
                    stopps.Add(" '" + endName + "' ");
                }

                // Both lookups must return an address, because FormattedAddress is read below
                // without a null check. A null address ends in the catch, and the method returns
                // null.
                Address pointA = await wr.TryFindAddressAsync(track.StartPoint.Latitude, track.StartPoint.Longitude);
                Address pointB = await wr.TryFindAddressAsync(track.EndPoint.Latitude, track.EndPoint.Longitude);

                // For example, a round trip with 101 track points takes index 50 for the second
                // address.
                if ( track.IsRoundtrip.GetValueOrDefault() )
                {
                    ProgressInfoManager.Current.IncrementProgress(nameof(GenerateTrackDescription));
                    GpxTrackPoint? trackPoint = track.TrackPoints.ElementAtOrDefault(track.TrackPoints.Count / 2);
                    if ( trackPoint != null )
                    {
                        pointB = await wr.TryFindAddressAsync(trackPoint.Latitude, trackPoint.Longitude);
                    }
                }

                string prompt;
                // The list is empty only when neither the breaks, the sample nor the end point
                // produced a name; the prompt then names only the two addresses. The MaxTokens
                // option is written into the text as a character limit, while the request itself
                // is capped at 2048 tokens.
                if ( stopps.IsNullOrEmpty() )
                {
                    prompt = string.Format("Describe of the landscape in the region between '{0}' and '{1}' from the perspective of a '{2}' in language '{3}' using a maximum of {4} characters", pointA.FormattedAddress, pointB.FormattedAddress, aiDescriptionOptionsViewModel.Perspective, aiDescriptionOptionsViewModel.Language.DisplayName, aiDescriptionOptionsViewModel.MaxTokens);
                }
                else
                {
                    string stoppList = string.Join(" ", stopps);
                    prompt = string.Format("Describe of the landscape in the region between '{0}' and '{1}' as well as the sights around {2} from the perspective of a '{3}' in language '{4}' using a maximum of {5} characters", pointA.FormattedAddress, pointB.FormattedAddress, stoppList, aiDescriptionOptionsViewModel.Perspective, aiDescriptionOptionsViewModel.Language.DisplayName, aiDescriptionOptionsViewModel.MaxTokens);
                }

                ProgressInfoManager.Current.IncrementProgress(nameof(GenerateTrackDescription));
                description = await SendMessageToCloudService(prompt, maxTokens: 2048, temperature: 1, displayProgressInfo: false);
                if ( description != null )
                {
                    // Trims spaces, carriage returns and line feeds at both ends. A null answer
                    // stays null and yields an entry with a null Result.
                    description = description.Trim(new char[] { ' ', '\r', '\n' });
                }
                // The track name goes in the Locality slot, CountryRegion is empty, and the label
                // is the fixed text "Track".
                return new AIItemViewModel(track.Name, "", "Track", description);
            }
            catch ( Exception ex )
            {
                Trace.WriteLine($"{GetType().Name}.ShowRouteDescription failed: {ex}", "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(GenerateTrackDescription));
            }
            return null;
        }

        /// <summary>
        /// Describes a route either as one region text (StartFinish) or leg by leg between its
        /// points (AllPoints, ViaPoints). All parts are joined with line breaks into one entry
        /// labelled with the perspective's display name. The entry is returned, not added to
        /// AIItems. Cancellation returns null, and finally closes the progress dialog.
        /// </summary>
        public async Task<AIItemViewModel> GenerateRouteDescription(RouteViewModel route, AIDescriptionOptionsViewModel aiDescriptionOptionsViewModel)
        {
            try
            {
                string? description = null;
                WayPointResolver wr = new WayPointResolver();
                List<string> sections = new List<string>();
                List<EditGpxRoutePointViewModel>? points = null;
                List<GpxRoutePoint> stopps = new List<GpxRoutePoint>();
                ProgressInfoManager.Current.Open(View, 0, route.RoutePoints.Count, 0, Properties.Resources.Progress_AidenIsWorkingForYou, null, nameof(GenerateRouteDescription));

                // A route with exactly two points is treated as StartFinish. This writes to the
                // caller's options object, so the setting remains after the call.
                if ( route.RoutePoints.Count == 2 )
                {
                    aiDescriptionOptionsViewModel.RoutePointType = AIDescriptionRoutePointTypeEnum.StartFinish;
                }

                switch ( aiDescriptionOptionsViewModel.RoutePointType )
                {
                    case AIDescriptionRoutePointTypeEnum.AllPoints:
                        points = route.RoutePoints.ToList();
                        break;
                    case AIDescriptionRoutePointTypeEnum.ViaPoints:
                        // ViaPoints leaves out shaping points, and the next point of each leg is
                        // taken from this filtered list in the loop below.
                        points = route.RoutePoints.Where(p => p.IsShapingPoint is not true).ToList();
                        break;
                    case AIDescriptionRoutePointTypeEnum.StartFinish:
                        // The points sampled from the calculated route by RandomReduce(5), plus
                        // the route's end point, become the stops named in the prompt.
                        stopps.AddRange(route.CalculatedPoints.ToList().RandomReduce(5));
                        stopps.Add(route.EndPoint.RoutePoint);
                        break;
                }

                if ( aiDescriptionOptionsViewModel.RoutePointType == AIDescriptionRoutePointTypeEnum.StartFinish )
                {
                    // A fixed maximum of 10 covers the stop lookups and the final step of this
                    // branch.
                    ProgressInfoManager.Current.SetMaximum(10, 0, nameof(GenerateRouteDescription));

                    Address pointA = await wr.TryFindAddressAsync(route.StartPoint.Location);
                    Address pointB = null;
                    // For a round trip, the second address is the middle calculated point. For
                    // example, 40 calculated points give index 20.
                    if ( route.IsRoundTrip() )
                    {
                        GpxRoutePoint? trackPoint = route.CalculatedPoints.ElementAt(route.CalculatedPoints.Count() / 2);
                        if ( trackPoint != null )
                        {
                            pointB = await wr.TryFindAddressAsync(trackPoint.GetLocation());
                        }
                    }
                    else
                    {
                        pointB = await wr.TryFindAddressAsync(route.EndPoint.Location);
                    }

                    // Starts as null; concatenating onto null yields the first name. If no name
                    // resolves it stays null, and string.Format writes nothing for placeholder 2.
                    string stoppList = null;
                    foreach ( GpxRoutePoint trackPointPoint in stopps )
                    {
                        ProgressInfoManager.Current.IncrementProgress(nameof(GenerateRouteDescription));
                        if ( ProgressInfoManager.Current.IsCancellationRequested )
                        {
                            return null;
                        }

                        string? name = await wr.TryFindLocationNameAsync(trackPointPoint.Latitude, trackPointPoint.Longitude);
                        if ( string.IsNullOrEmpty(name) is false )
                        {
                            stoppList += " '" + name + "' ";
                        }
                    }
                    string prompt = string.Format("Describe of the landscape in the region between '{0}' and '{1}' as well as the sights around {2} from the perspective of a '{3}' in language '{4}' using a maximum of {5} characters", pointA.FormattedAddress, pointB.FormattedAddress, stoppList, aiDescriptionOptionsViewModel.Perspective, aiDescriptionOptionsViewModel.Language.DisplayName, aiDescriptionOptionsViewModel.MaxTokens);
                    ProgressInfoManager.Current.IncrementProgress(nameof(GenerateRouteDescription));
                    // Here MaxTokens caps both the request and the character limit in the text,
                    // unlike the fixed 2048 cap in GenerateTrackDescription.
                    description = await SendMessageToCloudService(prompt, maxTokens: aiDescriptionOptionsViewModel.MaxTokens, temperature: 1, displayProgressInfo: false);

                    if ( description != null )
                    {
                        sections.Add(description.Trim(new char[] { ' ', '\r', '\n' }));
                    }
                }
                else
                {
                    // Walks every point except the last and pairs it with the following element of
                    // the same list. For example, with points 1, 2, 3: leg 1→2 adds "#1: name
                    // (address)", "#2: name" and the answer; leg 2→3 adds a line break plus "#2:
                    // name", then "#3: name (address)" and the answer.
                    foreach ( EditGpxRoutePointViewModel point in points.SkipLast() )
                    {
                        ProgressInfoManager.Current.IncrementProgress(nameof(GenerateRouteDescription));
                        if ( ProgressInfoManager.Current.IsCancellationRequested )
                        {
                            return null;
                        }

                        EditGpxRoutePointViewModel next = points.ElementAtOrDefault(points.IndexOf(point) + 1);
                        if ( point != null && next != null )
                        {
                            string pointA;
                            if ( point.IsFirst is true )
                            {

                                Address address = await wr.TryFindAddressAsync(point.Location);
                                pointA = address?.FormattedAddress;
                                sections.Add($"#{point.Number}: {point.Name} ({pointA})");
                            }
                            else
                            {
                                // Points that are not first use the snapped road name when
                                // SnapPointToRoadAsync returns one, and the formatted coordinates
                                // otherwise.
                                SnappedPoint snappedPoint = await WayPointResolver.SnapPointToRoadAsync(point.Location);
                                pointA = snappedPoint?.Name ?? point.Location.ToFormattedString();
                                sections.Add($"{Environment.NewLine}#{point.Number}: {point.Name}");
                            }

                            string pointB;
                            if ( next.IsLast is true )
                            {
                                Address address = await wr.TryFindAddressAsync(next.Location);
                                pointB = address?.FormattedAddress;
                                sections.Add($"#{next.Number}: {next.Name} ({pointB})");
                            }
                            else
                            {
                                SnappedPoint snappedPoint = await WayPointResolver.SnapPointToRoadAsync(next.Location);
                                pointB = snappedPoint?.Name ?? next.Location.ToFormattedString();
                                sections.Add($"#{next.Number}: {next.Name}");
                            }

                            // One request is sent per leg, each capped by MaxTokens and asking for
                            // at most MaxTokens characters.
                            string prompt = string.Format("Describe of the way from '{0}' to '{1}' from the perspective of a '{2}' in language '{3}' using a maximum of {4} characters", pointA, pointB, aiDescriptionOptionsViewModel.Perspective, aiDescriptionOptionsViewModel.Language.DisplayName, aiDescriptionOptionsViewModel.MaxTokens);
                            description = await SendMessageToCloudService(prompt, maxTokens: aiDescriptionOptionsViewModel.MaxTokens, temperature: 1, displayProgressInfo: false);
                            if ( description != null )
                            {
                                sections.Add(description.Trim(new char[] { ' ', '\r', '\n' }));
                            }
                        }
                    }
                }

                // A leg whose answer was null contributes only its header lines to the joined
                // text.
                description = string.Join(Environment.NewLine, sections);
                string rating = AIDescriptionPerspectives.GetDisplayName(aiDescriptionOptionsViewModel.Perspective);
                return new AIItemViewModel(route.Name, "", rating, description);
            }
            catch ( Exception ex )
            {
                Trace.WriteLine($"{GetType().Name}.ShowRouteDescription failed: {ex}", "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(GenerateRouteDescription));
            }
            return null;
        }

        /// <summary>
        /// Describes the way from a route point to the last point of its current calculated route.
        /// It returns null without a request when the route point, that route or its point list is
        /// null or empty. For null the expression yields null, for an empty list true, and both
        /// differ from false.
        /// </summary>
        public async Task<AIItemViewModel> GenerateRouteDescription(EditGpxRoutePointViewModel routePoint, AIDescriptionOptionsViewModel options)
        {
            try
            {
                string? description = null;

                if ( routePoint?.CurrentCalculatedRoute?.RoutePoints?.IsNullOrEmpty() != false )
                {
                    return null;
                }

                WayPointResolver wr = new WayPointResolver();
                string stoppList = null;
                Address pointA = await wr.TryFindAddressAsync(routePoint.Location);
                Address pointB = await wr.TryFindAddressAsync(routePoint.CurrentCalculatedRoute.RoutePoints.Last().GetLocation());
                string prompt;

                // For example, Medium detail on a 300-point route, or High detail on a 60-point
                // route, uses the shorter V2 prompt. Only a detail level other than Low or Medium
                // on 100 or more points samples stops: 2 for High and 5 for any other level.
                if ( options.Details is AIDescriptionDetailsEnum.Low or AIDescriptionDetailsEnum.Medium || routePoint.CurrentCalculatedRoute.RoutePoints.Count < 100)
                {
                    prompt = string.Format(Properties.Resources.AiQuestion_RouteDescriptionV2, pointA.FormattedAddress, pointB.FormattedAddress, options.Perspective, options.Language.DisplayName, options.MaxTokens);
                }
                else
                {
                    stoppList = null;
                    int stopps = options.Details == AIDescriptionDetailsEnum.High ? 2 : 5;
                    foreach (GpxRoutePoint trackPointPoint in routePoint.CurrentCalculatedRoute.RoutePoints.ToList().RandomReduce(stopps))
                    {
                        string? name = await wr.TryFindLocationNameAsync(trackPointPoint.Latitude, trackPointPoint.Longitude);
                        if (string.IsNullOrEmpty(name) is false)
                        {
                            stoppList += " '" + name + "' ";
                        }
                    }
                    prompt = string.Format(Properties.Resources.AiQuestion_RouteDescriptionV3, pointA.FormattedAddress, pointB.FormattedAddress, stoppList, options.Perspective, options.Language.DisplayName, options.MaxTokens);
                    stoppList = null;
                }

                // Uses MaxTokens and Temperature from the options. A null answer makes Trim throw,
                // which ends in the catch and returns null.
                description = await SendMessageToCloudService(prompt, options, displayProgressInfo:false);
                description = description.Trim(new char[] { ' ', '\r', '\n' });
                string rating = AIDescriptionPerspectives.GetDisplayName(options.Perspective);
                return new AIItemViewModel(routePoint.Name, "", rating, description);
            }
            catch ( Exception ex )
            {
                Trace.WriteLine($"{GetType().Name}.{nameof(GenerateRouteDescription)} failed: {ex}", "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(GenerateRouteDescription));
            }
            return null;
        }

        /// <summary>
        /// Forwards the options' MaxTokens and Temperature to the main overload.
        /// </summary>
        public async Task<string> SendMessageToCloudService(string prompt, AIDescriptionOptionsViewModel options, bool displayProgressInfo = false)
        {
            return await SendMessageToCloudService(prompt, options.MaxTokens, options.Temperature, displayProgressInfo);
        }

        /// <summary>
        /// Builds an AiRequest containing the license key passed through GetSHA1, the free-edition
        /// key when MainViewModel.IsFreeEdition is set, the prompt, the token limit, the
        /// temperature and the UI culture code. It then posts the request and decodes the Base64
        /// result. Any exception, and any response without HasResult, yields null, so callers see a
        /// failure only as a null answer.
        /// </summary>
        public async Task<string> SendMessageToCloudService(string prompt, int maxTokens, double? temperature = 1, bool displayProgressInfo = false)
        {
            CancellationTokenSource cts = new CancellationTokenSource();
            try
            {
                if ( displayProgressInfo )
                {
                    // The optional 30-second progress countdown runs on its own STA thread.
                    // Only the progress calls go through DispatcherHelper.Execute, so the Sleep
                    // calls stay on this thread. It stops early when the token is cancelled in
                    // finally.
                    Thread progressThread = new Thread(new ParameterizedThreadStart((obj) =>
                    {
                        try
                        {
                            // For example, seconds starts at 30 and the test seconds-- > 0 passes
                            // for 30, 29 and so on down to 1. The dialog therefore gets up to 30
                            // one-second steps before the thread exits and closes it.
                            CancellationToken ct = (CancellationToken)obj;
                            int seconds = 30;
                            int maxSeconds = seconds;
                            DispatcherHelper.Execute(() => ProgressInfoManager.Current.Open(null, 0, maxSeconds, 0, Properties.Resources.Text_WaitingForAiResults, 200, nameof(SendMessageToCloudService)));
                            while ( seconds-- > 0 )
                            {
                                if ( ct.IsCancellationRequested )
                                {
                                    return;
                                }
                                DispatcherHelper.Execute(() => ProgressInfoManager.Current.IncrementProgress(nameof(SendMessageToCloudService)));
                                Thread.Sleep(1000);
                            }
                        }
                        finally
                        {
                            DispatcherHelper.Execute(() => ProgressInfoManager.Current.Close(false, nameof(SendMessageToCloudService)));
                        }
                    }))
                    { Priority = ThreadPriority.Lowest };
                    progressThread.SetApartmentState(ApartmentState.STA);
                    progressThread.Start(cts.Token);
                }

                // CloudBaseUrl is joined as plain text, so it must end with a path separator for
                // "api/ai/" to follow it correctly.
                Uri serverUrl = new Uri(MainViewModel.CloudBaseUrl + "api/ai/");

                string license = LicenseManager.Current.GetLicenseKey();
                string licenseFreeEdition = MainViewModel.IsFreeEdition ? LicenseManager.Current.GetFreeCloudLicense() : null;
                // This plain-text request is appended to every prompt, including prompts that
                // already ask for plain text.
                prompt += " Please format the response as plain text.";
                AiRequest aiRequest = new AiRequest
                {
                    Key = license?.GetSHA1(),
                    KeyFreeEdition = licenseFreeEdition,
                    Action = AiRequest.ActionEnum.ProcessPrompt,
                    MaxTokens = maxTokens,
                    Temperature = temperature,
                    Prompt = prompt,
                    ISOCode = UiCulture.CurrentCulture.ISOCode,
                };

                AiResponse aiResponse = await PostAiRequestAsync(serverUrl, aiRequest);
                if ( aiResponse?.HasResult is true )
                {
                    return aiResponse.ResultBase64.FromBase64String();
                }
            }
            catch ( Exception )
            {
            }
            finally
            {
                if ( displayProgressInfo )
                {
                    // The token source is cancelled and disposed only when the countdown thread
                    // was started. Cancelling it makes that thread leave its loop and close its
                    // dialog.
                    cts.Cancel();
                    cts.Dispose();
                }
            }
            return null;
        }

        /// <summary>
        /// Json.NET first turns the request into a string, and PostAsJsonAsync then serializes that
        /// string again, so the body is a JSON string value containing the request JSON. The
        /// response is read with DataContractJsonSerializer whatever the status code, and a body
        /// that is not valid JSON throws into the caller's catch. Each call creates and disposes
        /// its own HttpClient.
        /// </summary>
        async Task<AiResponse> PostAiRequestAsync(Uri uri, AiRequest request)
        {
            string msg = JsonConvert.SerializeObject(request);
            using ( HttpClient client = new HttpClient() )
            {
                HttpResponseMessage response = await client.PostAsJsonAsync(uri, msg);
                using ( Stream stream = await response.Content.ReadAsStreamAsync() )
                {
                    DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(AiResponse));
                    return jsonSerializer.ReadObject(stream) as AiResponse;
                }
            }
        }

        /// <summary>
        /// ProgressValue is reset to 0, then a background task raises it by 1 on the dispatcher,
        /// sleeping 200 ms plus twice the value after each step. For example, the step at value 50
        /// sleeps 300 ms, and a full run from 1 to 101 takes about 30.5 seconds. Setting
        /// ProgressValue to 100 from elsewhere ends the loop after one more step.
        /// </summary>
        public void DisplayProgress()
        {
            try
            {
                // Requires an attached view. With View null this line throws, the exception is
                // only traced, and no progress runs.
                View.Dispatcher.Invoke(() => ProgressValue = 0);

                Task.Factory.StartNew(() =>
                {
                    while ( ProgressValue <= 100 )
                    {
                        View.Dispatcher.Invoke(() => ProgressValue++);

                        Thread.Sleep(200 + ProgressValue * 2);
                    }
                });
            }
            catch ( Exception ex )
            {
                Trace.WriteLine($"{GetType().Name}.DisplayProgress failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Same reset, but the loop never pauses, so the value climbs past maxValue as fast as the
        /// dispatcher runs the increments.
        /// </summary>
        public void DisplayProgress(int maxValue)
        {
            try
            {
                View.Dispatcher.Invoke(() => ProgressValue = 0);

                Task.Factory.StartNew(() =>
                {
                    while ( ProgressValue <= maxValue )
                    {
                        View.Dispatcher.Invoke(() => ProgressValue++);
                    }
                });
            }
            catch ( Exception ex )
            {
                Trace.WriteLine($"{GetType().Name}.DisplayProgress failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Turns the route's region names into a weather question. For example, regions [A, B, C,
        /// D] give "from A to D via B and C", and exactly two regions give only the from and to
        /// parts. Fewer than two regions, or an exception, give null.
        /// </summary>
        public static async Task<string?> CreateAiWeatherPromptAsync(MainViewModel mainViewModel, RouteViewModel route, AIDescriptionOptionsViewModel options)
        {
            try
            {
                List<string> regionNames = await route.RequestRegionNamesAsync();

                if (regionNames.Count == 2)
                {
                    return "Describe in " + options.Language.DisplayNameEnglish + " language which are the typical weather conditions in when traveling from " + regionNames.FirstOrDefault() + " to " + regionNames.LastOrDefault();
                }
                else if (regionNames.Count > 2)
                {
                    return "Describe in " + options.Language.DisplayNameEnglish + " language which are the typical weather conditions in when traveling from " + regionNames.FirstOrDefault() + " to " + regionNames.LastOrDefault() + " via " + string.Join(" and ", regionNames.SkipFirst().SkipLast());
                }
            }
            catch ( Exception ex )
            {
                System.Diagnostics.Trace.WriteLine(string.Format("{0}.{1} failed: {2}", "AIInfoViewModel", "CreateAiWeatherPrompt", ex), "Error");
            }
            return null;
        }

        /// <summary>
        /// Assembles one prompt from AIOptions templates in route order: an optional summary and
        /// intro, one part per route point, parts for nearby POIs in each leg, and an optional
        /// outro, all joined with spaces. Address data for the route and its POIs is requested
        /// first, because the templates receive those addresses and the POI filter reads
        /// DistanceToRoute. Cancelling returns null, and finally closes the progress dialog.
        /// </summary>
        public static async Task<string?> CreateAiRoutePromptV2(MainViewModel mainViewModel, RouteViewModel route, AIDescriptionOptionsViewModel options)
        {
            try
            {
                ProgressInfoManager.Current.Open(mainViewModel.Parent, 0, route.RoutePoints.Count, 1, Properties.Resources.Progress_AidenIsWorkingForYou, 200, nameof(CreateAiRoutePromptV2));
                WayPointResolver waypointResolver = new WayPointResolver();
                AIOptions.Open();

                if ( !route.IsAdressDataComplete )
                {
                    await route.RequestAddressData();
                }

                // Updates DistanceToRoute for each POI and fills in the missing addresses of
                // nearby ones, which the POI filter and templates below read. It does nothing when
                // there are no POIs or they are hidden.
                await RequestPOIAddressDataAsync(mainViewModel, route, waypointResolver);

                // Numbers the stops passed to the templates; it grows after each point that is not
                // a shaping point and after each POI that is included. For example, a via point
                // P1, one nearby POI in its leg, a shaping point S and a via point P2 get 0, 1, 2
                // and 2, because S does not advance the counter.
                int stopIndex = 0;
                List<string> promptParts = new List<string>();
                if ( options.IsAiCreateSummaryEnabled )
                {
                    string promptPart = AIOptions.GetPrompt(AIOption.AIOptionType.IsSummary);
                    if ( !string.IsNullOrEmpty(promptPart) )
                    {
                        promptPart = AIOptions.FormatPrompt(promptPart, route.StartPoint.Address, route.EndPoint.Address, string.Empty, AIDescriptionPerspectives.GetDisplayNameEnglish(options.Perspective), options.Language.DisplayNameEnglish, options.MaxTokens.ToString(), string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                        promptParts.Add(promptPart);
                    }

                }

                if ( options.IsAiCreateIntroEnabled )
                {
                    string promptPart = AIOptions.GetPrompt(AIOption.AIOptionType.IsIntro);
                    if ( !string.IsNullOrEmpty(promptPart) )
                    {
                        promptPart = AIOptions.FormatPrompt(promptPart, route.StartPoint.Address, route.EndPoint.Address, string.Empty, AIDescriptionPerspectives.GetDisplayNameEnglish(options.Perspective), options.Language.DisplayNameEnglish, options.MaxTokens.ToString(), string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                        promptParts.Add(promptPart);
                    }

                }

                foreach ( EditGpxRoutePointViewModel point in route.RoutePoints )
                {
                    ProgressInfoManager.Current.IncrementProgress(nameof(CreateAiRoutePromptV2));
                    if ( ProgressInfoManager.Current.IsCancellationRequested )
                    {
                        return null;
                    }

                    // A null template skips this point's prompt part, but the point still advances
                    // stopIndex and the POIs of its leg are still considered.
                    string promptPart = AIOptions.GetPrompt(point, options);
                    if ( promptPart != null )
                    {
                        if ( point.SnappedPoint == null )
                        {
                            // The snapped point is stored on the route point, so later runs reuse
                            // it without another lookup.
                            point.SnappedPoint = await WayPointResolver.SnapPointToRoadAsync(point.Location);
                        }

                        // The pause length in minutes as text, or null when the point has no pause
                        // duration set.
                        string? stopDuration = point.PauseViewModel.DurationInMinutes != null ? $"{point.PauseViewModel.DurationInMinutes}" : null;
                        // DistanceFromStart must have a value here. It is rounded to two decimals,
                        // so for example 12.3456 becomes 12.35.
                        promptParts.Add(AIOptions.FormatPrompt(promptPart, point.Address, point.Next?.Address, string.Empty, AIDescriptionPerspectives.GetDisplayNameEnglish(options.Perspective), options.Language.DisplayNameEnglish, options.MaxTokens.ToString(), string.Empty, string.Empty, stopIndex.ToString(), Math.Round(point.DistanceFromStart.Value, 2).ToString(), stopDuration));
                    }

                    if ( point.IsShapingPoint is not true )
                    {
                        stopIndex++;
                    }

                    // The POIs of a leg are those whose distance from the start lies in the
                    // half-open range from this point's distance to the next point's distance. On
                    // the last point, Next is null and all POIs from its distance onward are used.
                    List<PoiViewModel> poiList = mainViewModel.POIs.Where(p => p.DistanceToTrackOrRouteStart >= point.DistanceFromStart && (point.Next == null || p.DistanceToTrackOrRouteStart < point.Next.DistanceFromStart)).ToList();
                    // POIs are added only when the option is on, although the list is computed for
                    // every point.
                    if ( poiList.Any() == true && options.IsAiIncludePOIsEnabled )
                    {
                        foreach ( PoiViewModel poi in poiList )
                        {
                            ProgressInfoManager.Current.IncrementProgress(nameof(CreateAiRoutePromptV2));
                            if ( ProgressInfoManager.Current.IsCancellationRequested )
                            {
                                return null;
                            }

                            // Only POIs at most 1 from the route, the same limit that
                            // RequestPOIAddressDataAsync uses, get a prompt part and a stop
                            // number.
                            if ( !(poi.DistanceToRoute > 1) )
                            {
                                string promptPartPoi = AIOptions.GetPrompt(poi);
                                if ( promptPartPoi != null )
                                {
                                    if ( poi.SnappedPoint == null )
                                    {
                                        poi.SnappedPoint = await WayPointResolver.SnapPointToRoadAsync(poi.Location);
                                    }
                                    promptParts.Add(AIOptions.FormatPrompt(promptPartPoi, poi.Address, string.Empty, poi.RoadName, string.Empty, string.Empty, string.Empty, poi.Name, poi.Description, stopIndex.ToString(), Math.Round(poi.DistanceToTrackOrRouteStart.Value, 2).ToString(), null));
                                }
                                stopIndex++;
                            }
                        }
                    }
                }

                // The outro is included under the IsAiCreateIntroEnabled flag, the same flag that
                // controls the intro.
                if ( options.IsAiCreateIntroEnabled )
                {
                    string promptPart = AIOptions.GetPrompt(AIOption.AIOptionType.IsOutro);
                    if ( !string.IsNullOrEmpty(promptPart) )
                    {
                        promptPart = AIOptions.FormatPrompt(promptPart, route.StartPoint.Address, route.EndPoint.Address, string.Empty, AIDescriptionPerspectives.GetDisplayNameEnglish(options.Perspective), options.Language.DisplayNameEnglish, options.MaxTokens.ToString(), string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                        promptParts.Add(promptPart);
                    }
                }
                return string.Join(" ", promptParts);
            }
            catch ( Exception ex )
            {
                System.Diagnostics.Trace.WriteLine(string.Format("{0}.{1} failed: {2}", "AIInfoViewModel", "CreateAiRoutePrompt", ex), "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(CreateAiRoutePromptV2));
            }
            return null;
        }

        /// <summary>
        /// Asks the service for a CSV list of at most 10 stops from the home address to the search
        /// result. Every line with two or more decimal numbers is read as "lat,lon" from its first two
        /// numbers, and a valid route is added to the map and selected. Always returns null.
        /// </summary>
        public static async Task<RouteViewModel> CreateAiRoute(MainViewModel mainViewModel, SearchResultItem searchResultItem)
        {
            try
            {
                ProgressInfoManager.Current.Open(mainViewModel.Parent, 0, 2, 1, Properties.Resources.Progress_AidenIsWorkingForYou, 200, nameof(CreateAiRoute));
                WayPointResolver waypointResolver = new WayPointResolver();
                AIOptions.Open();

                List<string> promptParts = new List<string>();
                promptParts.Add($"Create a route for motorcyclists with a maximum of 10 stopps starting at:");
                promptParts.Add($"{mainViewModel.SettingsViewModel.HomeAddress ?? ""}");
                promptParts.Add($"ending at:");
                promptParts.Add($"{searchResultItem.Address}.");
                promptParts.Add($"Format the result as a list of comma separated values with the columns Number, Name, Latitude, Longitude, Description.");
                promptParts.Add($"Create the results in the language {UiCulture.CurrentCulture.DisplayNameEnglish}.");
                string prompt = string.Join(" ", promptParts);

                // A temporary instance is created only to call SendMessageToCloudService, and its
                // constructor subscriptions are removed right after the call. The 30-second
                // countdown dialog runs during the request.
                AIInfoViewModel aiInfoViewModel = new AIInfoViewModel(mainViewModel);
                string result = await aiInfoViewModel.SendMessageToCloudService(prompt, maxTokens: 1000, temperature: 1, displayProgressInfo: true);
                mainViewModel.PropertyChanged -= aiInfoViewModel.MainViewModel_PropertyChanged;
                Messenger.Default.Unregister<ApplicationShutdownRequestMessage>(aiInfoViewModel);
                // Parsing starts only when the answer contains "1,". A null answer throws here,
                // and the exception is traced.
                if ( result.Contains("1,") )
                {
                    List<string>lines = result.Split('\n').ToList();
                    // The pattern requires a fractional part, so whole numbers such as the row
                    // number do not match. For example, "3,Town,47.5,11.25,Nice view" yields 47.5
                    // and 11.25, read as latitude and longitude, while "1,Start,48,11" yields no
                    // match and is skipped.
                    Regex regex = new Regex(@"-?\d+(?:\.\d+)");

                    RouteViewModel route = new RouteViewModel();
                    route.Name = mainViewModel.SettingsViewModel.HomeAddress ?? "";
                    route.Description = result;
                    // Starts at 1 and grows with each accepted line. It is passed as the second
                    // constructor argument and as the index for ColorHelper.GetColor.
                    int color = 1;
                    foreach ( string line in lines )
                    {
                        if ( regex.Matches(line).Count > 1 )
                        {
                            MatchCollection? coordinates = regex.Matches(line);
                            Microsoft.Maps.MapControl.WPF.Location location = (coordinates[0].Value + "," + coordinates[1].Value).GetLocation();
                            route.RoutePoints.Add(new EditGpxRoutePointViewModel(new GpxRoutePoint(location.Latitude, location.Longitude), color, "", ColorHelper.GetColor(color)));
                            color++;
                        }
                    }

                    // Only a route that reports IsValid is added. The existing routes are
                    // deselected first, then the new route becomes the selected one.
                    if ( route.IsValid is true )
                    {
                        RouteViewModel.ClearSelection(mainViewModel.Routes);
                        mainViewModel.Routes.Add(route);
                        route.IsSelected = true;
                    }
                }

                // Completes the step and pauses the calling thread for 200 ms before closing the
                // dialog. The finally block closes it again under the same name.
                ProgressInfoManager.Current.IncrementProgress(nameof(CreateAiRoute));
                Thread.Sleep(200);
                ProgressInfoManager.Current.Close(false, nameof(CreateAiRoute));
            }
            catch ( Exception ex )
            {
                System.Diagnostics.Trace.WriteLine(string.Format("{0}.{1} failed: {2}", "AIInfoViewModel", "CreateAiRoutePromptV3", ex), "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(CreateAiRoute));
            }
            return null;
        }

        /// <summary>
        /// Prepares the POIs for CreateAiRoutePromptV2. It runs only when POIs exist and are shown,
        /// updates each POI's distance to the route, and reverse-geocodes POIs within 1 of the
        /// route that have no address. The address is stored as AddressLine, then a comma, then
        /// PostalCode and Locality. Cancellation returns early, leaving the remaining POIs without
        /// a refreshed distance.
        /// </summary>
        static async Task RequestPOIAddressDataAsync(MainViewModel mainViewModel, RouteViewModel route, WayPointResolver waypointResolver)
        {
            try
            {
                if ( mainViewModel.POIs.Any() is true && mainViewModel.IsPOIsVisible is true)
                {
                    ProgressInfoManager.Current.Open(null, 0, mainViewModel.POIs.Count, 0, Properties.Resources.Progress_ProcessingAddressData, null, nameof(RequestPOIAddressDataAsync));

                    foreach ( PoiViewModel poi in mainViewModel.POIs )
                    {
                        ProgressInfoManager.Current.IncrementProgress(nameof(RequestPOIAddressDataAsync));
                        if ( ProgressInfoManager.Current.IsCancellationRequested )
                        {
                            return;
                        }

                        poi.UpdateDistanceToRoute(route);
                        if ( !(poi.DistanceToRoute > 1) )
                        {
                            if ( !poi.HasAddress )
                            {
                                Address address = await waypointResolver.TryFindAddressAsync(poi.Location.Latitude, poi.Location.Longitude);
                                if ( address != null )
                                {
                                    poi.Address = $"{address.AddressLine}, {address.PostalCode} {address.Locality}";
                                }
                            }
                        }
                    }
                }
            }
            catch ( Exception ex )
            {
                System.Diagnostics.Trace.WriteLine(string.Format("{0}.{1} failed: {2}", "AIInfoViewModel", "RequestPOIAddressData", ex), "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(RequestPOIAddressDataAsync));
            }
        }
    }
}
