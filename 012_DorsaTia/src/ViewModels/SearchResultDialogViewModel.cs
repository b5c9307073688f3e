/*
 * Backs a dialog that searches places by free text, lists the matches and lets the user act on one
 * of them. Each change to SearchParameter queues the text and restarts a 500 ms dispatcher timer,
 * so only the text present once typing pauses reaches WayPointResolver. Each returned Bing
 * location becomes a SearchResultItem in Items. Selecting a row centres the map on it, and the
 * commands pass the chosen item to MainViewModel or broadcast messages through the MvvmLight
 * Messenger. Most actions invoke CloseAction first unless IsPinned, which lives in application
 * settings, so CloseAction must be assigned before those commands run.
 */
using BingMapsRESTToolkit;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Routing;

namespace DorsaTia.ViewModels
{
    public class SearchResultDialogViewModel : ViewModelBase, IWindowPersistance
    {
        /// <summary>
        /// Created lazily through SearchQueueTimer; OnPropertyChanged reads the field directly, so
        /// clearing the text never creates a timer just to stop it.
        /// </summary>
        DispatcherTimer searchQueueTimer;
        ObservableCollection<SearchResultItem> items;
        string searchParameter;
        SearchResultItem selectedItem;
        ICommand clearSearchCommand;
        ICommand pinWindowCommand;
        ICommand unPinWindowCommand;
        ICommand startGoogleSearchCommand;
        ICommand showWaypointCommand;
        ICommand createRouteToLocationCommand;
        ICommand createRouteFromLocationCommand;
        ICommand createViaPointAtLocationCommand;
        ICommand createPOIAtLocationCommand;
        ICommand createAiRouteCommand;
        ICommand openLocationInGoogleStreetView;
        ICommand closeCommand;

        /// <summary>
        /// A constant, so every instance of this view model reports the same persistence name.
        /// </summary>
        string IWindowPersistance.PersistanceName => "SearchResultDialogViewModel";
        /// <summary>
        /// Assigned by whoever shows the window; the commands invoke it without a null check, so it
        /// must be set before any closing command runs.
        /// </summary>
        public Action CloseAction { get; set; }
        public MainViewModel MainViewModel { get; }
        public SearchTextBoxViewModel SearchTextBoxViewModel { get; }

        /// <summary>
        /// Collects every text entered since the last tick; only the last entry is searched and the
        /// earlier ones are discarded.
        /// </summary>
        readonly List<string> SearchQueue = new List<string>();

        public SearchResultDialogViewModel(MainViewModel mainViewModel, SearchTextBoxViewModel searchTextBoxViewModel)
        {
            MainViewModel = mainViewModel;
            SearchTextBoxViewModel = searchTextBoxViewModel;
        }

        /// <summary>
        /// Acts before raising the notification: a new SelectedItem is shown on the map, and a new
        /// SearchParameter either resets the search state or queues a search.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == nameof(SelectedItem))
            {
                // Selection alone behaves like the show-waypoint command, so even a change to null
                // invokes CloseAction when the window is not pinned.
                ExecuteShowWaypointCommand(SelectedItem);
            }

            if (propertyName == nameof(SearchParameter))
            {
                if (string.IsNullOrEmpty(SearchParameter))
                {
                    // Empty text cancels any pending tick and drops queued text, so a search typed
                    // just before clearing cannot refill the list.
                    searchQueueTimer?.Stop();
                    SearchQueue.Clear();
                    Items.Clear();
                }
                else if (View?.IsVisible == true)
                {
                    // Searches only while the view is visible; text set while it is hidden is kept
                    // in SearchParameter but never queued.
                    RunSearch(SearchParameter);
                }
            }

            base.OnPropertyChanged(propertyName);
        }

        void RunSearch(string searchparameter)
        {
            // Stopping and then starting restarts the 500 ms countdown. With keys pressed 200 ms
            // apart, no tick fires until 500 ms after the last key, and only that final text is
            // searched.
            SearchQueueTimer.Stop();
            SearchQueue.Add(searchparameter);
            SearchQueueTimer.Start();
        }

        DispatcherTimer SearchQueueTimer
        {
            get
            {
                if (searchQueueTimer == null)
                {
                    searchQueueTimer = new DispatcherTimer();
                    searchQueueTimer.Interval = TimeSpan.FromMilliseconds(500);
                    searchQueueTimer.Tick += SearchQueueTimer_Tick;
                }
                return searchQueueTimer;
            }
        }

        /// <summary>
        /// An event handler, hence async void; RunSearchCore catches its own exceptions, so none
        /// escape to the dispatcher.
        /// </summary>
        async void SearchQueueTimer_Tick(object sender, EventArgs e)
        {
            // Stopping at once makes the timer one-shot: it fires once per pause in typing.
            SearchQueueTimer.Stop();

            var lastItem = SearchQueue.LastOrDefault();
            if (!string.IsNullOrEmpty(lastItem))
            {
                // The queue is emptied before the await, so text typed while the lookup runs
                // starts a fresh countdown and is searched on the next tick.
                SearchQueue.Clear();
                await RunSearchCore(lastItem);
            }
        }

        /// <summary>
        /// Clears the list, then adds each location the resolver returns. An empty or failed lookup
        /// leaves the list empty, and failures are only written to the trace.
        /// </summary>
        async Task RunSearchCore(string searchParameter)
        {
            try
            {
                Items.Clear();
                if (string.IsNullOrEmpty(searchParameter))
                {
                    return;
                }

                if (!string.IsNullOrEmpty(searchParameter))
                {
                    if (searchParameter.Length > 0)
                    {
                        var resolver = new WayPointResolver();
                        var result = await resolver.TryFindLocationAsync(searchParameter, 20);
                        if (result?.Count > 0)
                        {
                            foreach (var item in result)
                            {
                                Add(item);
                            }
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"Search failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Created on first use and never replaced, so bindings to this collection stay attached
        /// through every Clear.
        /// </summary>
        public ObservableCollection<SearchResultItem> Items
        {
            get
            {
                if (items == null)
                {
                    items = new ObservableCollection<SearchResultItem>();
                }
                return items;
            }
        }

        /// <summary>
        /// Backed by application settings rather than a field, so every instance of this view model
        /// shares one pinned state.
        /// </summary>
        public bool IsPinned
        {
            get => Properties.Settings.Default.SearchResultViewIsPinned;
            set
            {
                if (Properties.Settings.Default.SearchResultViewIsPinned != value)
                {
                    Properties.Settings.Default.SearchResultViewIsPinned = value;
                    // CallerMemberName makes this raise "IsPinned"; the can-execute checks of the
                    // pin and unpin commands read the same value.
                    OnPropertyChanged();
                }
            }
        }

        public string SearchParameter
        {
            get
            {
                return searchParameter;
            }
            set
            {
                SetProperty(ref searchParameter, value);
            }
        }

        public SearchResultItem SelectedItem
        {
            get
            {
                return selectedItem;
            }
            set
            {
                SetProperty(ref selectedItem, value);
            }
        }

        public void Clear()
        {
            Items.Clear();
        }

        /// <summary>
        /// Converts a Bing location into a row. The coordinate comes from Point.GetCoordinate, read
        /// once for latitude and once for longitude.
        /// </summary>
        public void Add(BingMapsRESTToolkit.Location location)
        {
            var item = new SearchResultItem
            {
                Name = location.Name,
                Type = location.EntityType,
                Address = location.Address.FormattedAddress,
                Location = new Microsoft.Maps.MapControl.WPF.Location(location.Point.GetCoordinate().Latitude, location.Point.GetCoordinate().Longitude)
            };
            // When Bing's name merely repeats the formatted address, the address is rebuilt from
            // its parts. Example: Locality "Irun", AdminDistrict "Guipuzcoa", AdminDistrict2
            // "Guipuzcoa" (skipped as a duplicate) and CountryRegion "Spain" give "Irun,
            // Guipuzcoa, Spain".
            if (item.Name == item.Address)
            {
                // - Brussels, Brussels, 1000, Belgium
                // - Irun, Guipuzcoa, Spain

                var addressList = new List<string>();
                if (location.Address.Locality != null) addressList.Add(location.Address.Locality);
                if (location.Address.AdminDistrict != null) addressList.Add(location.Address.AdminDistrict);
                // AdminDistrict2 is added only when it differs from every entry already collected,
                // so a name is never listed twice.
                if (location.Address.AdminDistrict2 != null && addressList.Contains(location.Address.AdminDistrict2) == false) addressList.Add(location.Address.AdminDistrict2);
                if (location.Address.CountryRegion != null) addressList.Add(location.Address.CountryRegion);
                // If all four parts are null the list stays empty and the original formatted
                // address is kept.
                if (addressList.IsNullOrEmpty() == false)
                {
                    item.Address = string.Join(", ", addressList);
                }
            }
            Items.Add(item);
        }

        /// <summary>
        /// A POI row keeps the POI object itself; its Location stays null unless both latitude and
        /// longitude pass IsValid.
        /// </summary>
        public void Add(POI poi)
        {
            Microsoft.Maps.MapControl.WPF.Location location = null;
            if (poi.Latitude.IsValid() && poi.Longitude.IsValid())
            {
                location = new Microsoft.Maps.MapControl.WPF.Location { Latitude = poi.Latitude.Value, Longitude = poi.Longitude.Value };
            }

            var item = new SearchResultItem
            {
                Name = poi.Name,
                Type = poi.POIType?.Name,
                Address = poi.Address,
                Location = location,
                POI = poi
            };
            Items.Add(item);
        }

        public ICommand ClearSearchCommand => clearSearchCommand ?? (clearSearchCommand = new CommandHandler(() => { ExecuteClearSearchCommand(); return; }, () => { return true; }));
        void ExecuteClearSearchCommand()
        {
            // Setting null goes through the empty branch of OnPropertyChanged, which stops the
            // timer and clears the queue and the list.
            SearchParameter = null;
        }

        /// <summary>
        /// The can-execute check mirrors IsPinned, so at any moment only one of pin and unpin is
        /// enabled.
        /// </summary>
        public ICommand PinWindowCommand => pinWindowCommand ?? (pinWindowCommand = new CommandHandler(() => { ExecutePinWindowCommand(); return; }, () => { return !IsPinned; }));
        void ExecutePinWindowCommand()
        {
            IsPinned = true;
        }

        public ICommand UnPinWindowCommand => unPinWindowCommand ?? (unPinWindowCommand = new CommandHandler(() => { ExecuteUnPinWindowCommand(); return; }, () => { return IsPinned; }));
        void ExecuteUnPinWindowCommand()
        {
            IsPinned = false;
        }

        public ICommand StartGoogleSearchCommand => startGoogleSearchCommand ?? (startGoogleSearchCommand = new CommandHandler(() => { ExecuteStartGoogleSearchCommand(); return; }, () => { return true; }));
        void ExecuteStartGoogleSearchCommand()
        {
            // An unpinned window closes before the text is handed to the web search.
            if (IsPinned == false)
            {
                CloseAction.Invoke();
            }
            SearchTextBoxViewModel.RunGoogleSearch(SearchParameter);
        }

        public ICommand ShowWaypointCommand => showWaypointCommand ?? (showWaypointCommand = new CommandHandler(searchResultItem => { ExecuteShowWaypointCommand((SearchResultItem)searchResultItem); return; }, () => { return true; }));
        void ExecuteShowWaypointCommand(SearchResultItem searchResultItem)
        {
            try
            {
                if (IsPinned == false)
                {
                    CloseAction.Invoke();
                }

                if (searchResultItem != null)
                {
                    MainViewModel.Map.Center = searchResultItem.Location;
                    MainViewModel.Map.ZoomLevel = 13;

                    // Results that come from the POI database are also opened as POI records,
                    // through a message that any listener may handle.
                    if (searchResultItem.IsPOI == true)
                    {
                        Messenger.Default.Send(new OpenPOIFromDatabaseMessage(searchResultItem.POI, false));
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is traced, not the stack trace.
                Trace.WriteLine("SearchResultDialogViewModel.ExecuteShowWaypointCommand failed: " + ex.Message, "Error");
            }
        }

        /// <summary>
        /// Enabled when MyLocation is set, valid and not the culture's default location, or when
        /// the current route already holds at least one point.
        /// </summary>
        public ICommand CreateRouteToLocationCommand => createRouteToLocationCommand ?? (createRouteToLocationCommand = new CommandHandler(searchResultItem => { ExecuteCreateRouteToLocationCommand((SearchResultItem)searchResultItem); return; }, () => { return (MainViewModel.MyLocation != null && MainViewModel.MyLocation.IsValid() && MainViewModel.MyLocation != UiCulture.DefaultLocation) || (MainViewModel.CurrentRoute != null && MainViewModel.CurrentRoute.RoutePoints != null && MainViewModel.CurrentRoute.RoutePoints.Count() >= 1); }));
        void ExecuteCreateRouteToLocationCommand(SearchResultItem searchResultItem)
        {
            if (IsPinned == false)
            {
                CloseAction.Invoke();
            }
            MainViewModel.CreateRouteToLocation(searchResultItem);
            // The route is redrawn after every change; all three route commands pass the same two
            // flags.
            MainViewModel.DisplayRouteOnMap(MainViewModel.CurrentRoute, true, false);
        }

        public ICommand CreateRouteFromLocationCommand => createRouteFromLocationCommand ?? (createRouteFromLocationCommand = new CommandHandler(searchResultItem => { ExecuteCreateRouteFromLocationCommand((SearchResultItem)searchResultItem); return; }, () => { return true; }));
        void ExecuteCreateRouteFromLocationCommand(SearchResultItem searchResultItem)
        {
            if (IsPinned == false)
            {
                CloseAction.Invoke();
            }
            MainViewModel.CreateRouteFromLocation(searchResultItem);
            MainViewModel.DisplayRouteOnMap(MainViewModel.CurrentRoute, true, false);
        }

        /// <summary>
        /// A via point is offered only once the current route has two or more points.
        /// </summary>
        public ICommand CreateViaPointAtLocationCommand => createViaPointAtLocationCommand ?? (createViaPointAtLocationCommand = new CommandHandler(item => { ExecuteCreateViaPointAtLocationCommand((SearchResultItem)item); return; }, () => { return MainViewModel.CurrentRoute != null && MainViewModel.CurrentRoute.RoutePoints != null && MainViewModel.CurrentRoute.RoutePoints.Count() >= 2; }));
        void ExecuteCreateViaPointAtLocationCommand(SearchResultItem item)
        {
            if (IsPinned == false)
            {
                CloseAction.Invoke();
            }
            MainViewModel.CreateViaPointFromLocation(item);
            MainViewModel.DisplayRouteOnMap(MainViewModel.CurrentRoute, true, false);
        }

        public ICommand CreatePOIAtLocationCommand => createPOIAtLocationCommand ?? (createPOIAtLocationCommand = new CommandHandler(searchResultItem => { ExecuteCreatePOIAtLocationCommand((SearchResultItem)searchResultItem); return; }, () => { return true; }));
        void ExecuteCreatePOIAtLocationCommand(SearchResultItem searchResultItem)
        {
            if (IsPinned == false)
            {
                CloseAction.Invoke();
            }

            // A result that is already a POI is only shown and opened, never added again. Any
            // other result is wrapped in a new PoiViewModel and sent to be edited before it is
            // added.
            if (searchResultItem.IsPOI == true)
            {
                MainViewModel.Map.Center = searchResultItem.Location;
                MainViewModel.Map.ZoomLevel = 13;

                if (searchResultItem.IsPOI == true)
                {
                    Messenger.Default.Send(new OpenPOIFromDatabaseMessage(searchResultItem.POI, false));
                }
            }
            else
            {
                var editPOIViewModel = new PoiViewModel(searchResultItem);
                Messenger.Default.Send(new AddPOIToPOIsMessage(editPOIViewModel, AddPOIAction.EditBeforeAdding));
            }
        }

        public ICommand CreateAiRouteCommand => createAiRouteCommand ?? (createAiRouteCommand = new CommandHandler(searchResultItem => { ExecuteCreateAiRouteCommand((SearchResultItem)searchResultItem); return; }, () => { return true; }));
        void ExecuteCreateAiRouteCommand(SearchResultItem searchResultItem)
        {
            if (IsPinned == false)
            {
                CloseAction.Invoke();
            }

            // A result without an address does nothing beyond closing an unpinned window.
            if (searchResultItem.Address != null)
            {
                MainViewModel.Map.Center = searchResultItem.Location;
                MainViewModel.Map.ZoomLevel = 13;

                if (searchResultItem.Address != null)
                {
                    Messenger.Default.Send(new CreateAiRouteMessage(searchResultItem));
                }
            }
        }

        public ICommand OpenLocationInGoogleStreetView => openLocationInGoogleStreetView ?? (openLocationInGoogleStreetView = new CommandHandler(item => { ExecuteOpenLocationInGoogleStreetView((SearchResultItem)item); return; }, () => { return true; }));
        void ExecuteOpenLocationInGoogleStreetView(SearchResultItem item)
        {
            try
            {
                // The Street View request is broadcast with the item's location; this command
                // never invokes CloseAction, so the dialog stays open.
                Messenger.Default.Send(new RouteMouseActionMessage(RouteMouseAction.StreetViewPopup, item.Location));
            }
            catch (Exception ex)
            {
                Trace.WriteLine("SearchResultDialogViewModel.ExecuteOpenLocationInGoogleStreetView failed: " + ex.Message, "Error");
            }
        }

        public ICommand CloseCommand => closeCommand ?? (closeCommand = new CommandHandler(() => { ExecuteCloseCommand(); return; }, () => { return true; }));
        void ExecuteCloseCommand()
        {
            // Closes the window whether or not it is pinned.
            CloseAction.Invoke();
        }
    }
}
