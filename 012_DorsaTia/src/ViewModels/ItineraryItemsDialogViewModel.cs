/*
 * Keeps a dialog's list of itinerary items in step with the route being shown and lets the user
 * step through them, moving the map (and Street View, when it is active) to the selected item. The
 * constructor subscribes to four messenger messages. Route-point and calculation-progress messages
 * reload the list from MainViewModel.CurrentRoute. Selected-route and alternative-route messages
 * reload it from the route carried in the message, and can close an unpinned window when that
 * route is null. Selecting an item goes through the OnPropertyChanged override, which moves the
 * map. BeforeClose removes the subscriptions and saves the window position, so it has to run when
 * the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Views;
using MessageBox = DorsaTia.CustomControls.MessageBoxEx;
using Path = System.IO.Path;

namespace DorsaTia.ViewModels
{
    public class ItineraryItemsDialogViewModel : ViewModelBase, IPopupCommandProvider, IWindowPersistance
    {
        #region IWindowPersistance Members

        /// <summary>
        /// Fixed key for the window-persistence contract; every instance returns the same string,
        /// unlike views whose key is taken from their title.
        /// </summary>
        string IWindowPersistance.PersistanceName
        {
            get { return "ItineraryItemsDialogView"; }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Called without a null check by the First, Last, Previous and Next commands, so the view
        /// must assign it before any of those commands can run.
        /// </summary>
        public Action SelectionChangedAction { get; set; }

        ItineraryItemsDialogView ItineraryItemsDialogView { get; set; }

        /// <summary>
        /// Rebuilds the collection in place rather than replacing it, so bindings to ItineraryItems
        /// stay attached. A null route leaves the list empty. The selected ItineraryItem is not
        /// touched here, so it can still point at an item from the previous list.
        /// </summary>
        internal void RefreshItineraryItems(RouteViewModel route)
        {
            // Update the filtered list of ItineraryItems to show
            ItineraryItems.Clear();
            if (route != null)
            {
                ItineraryItems.AddRange(route.GetItineraryItems());
            }
        }

        #endregion

        #region Constructors

        public MainViewModel MainViewModel { get; }

        /// <summary>
        /// Each registration keeps this instance reachable from Messenger.Default until BeforeClose
        /// unregisters it.
        /// </summary>
        public ItineraryItemsDialogViewModel(MainViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;

            Messenger.Default.Register<RoutePointItemsChangedMessage>(this, OnRoutePointItemsChanged);
            Messenger.Default.Register<SelectedRouteChangedMessage>(this, OnSelectedRouteChanged);
            Messenger.Default.Register<AlternativeRouteChangedMessage>(this, OnAlternativeRouteChanged);
            Messenger.Default.Register<CalculateRouteProgressMessage>(this, OnCalculateRouteProgress);
        }

        public override void BeforeClose(object parameter = null)
        {
            // Unregister first so no message reaches this view model after its window is gone;
            // then save the position and let the base class finish closing.
            Messenger.Default.Unregister<RoutePointItemsChangedMessage>(this);
            Messenger.Default.Unregister<SelectedRouteChangedMessage>(this);
            Messenger.Default.Unregister<AlternativeRouteChangedMessage>(this);
            Messenger.Default.Unregister<CalculateRouteProgressMessage>(this);

            PersistWindowPosition();

            base.BeforeClose(parameter);
        }

        /// <summary>
        /// The progress message is not read; each report rebuilds the whole list from
        /// MainViewModel.CurrentRoute.
        /// </summary>
        private void OnCalculateRouteProgress(CalculateRouteProgressMessage message)
        {
            // Refresh the ItineraryItems
            RefreshItineraryItems(MainViewModel.CurrentRoute);
        }

        private void OnRoutePointItemsChanged(RoutePointItemsChangedMessage message)
        {
            // Refresh the ItineraryItems
            RefreshItineraryItems(MainViewModel.CurrentRoute);
        }

        /// <summary>
        /// Uses the route carried by the message, not MainViewModel.CurrentRoute, because this
        /// message announces which route is now current.
        /// </summary>
        void OnSelectedRouteChanged(SelectedRouteChangedMessage message)
        {
            RefreshItineraryItemList(message.Route);
        }

        void OnAlternativeRouteChanged(AlternativeRouteChangedMessage message)
        {
            RefreshItineraryItemList(message.Route);
        }

        /// <summary>
        /// A null route clears both the list and the selection. Clearing the selection goes through
        /// the OnPropertyChanged override, where a null item leaves the map alone. Only an unpinned
        /// window then closes itself; a pinned one stays open and empty.
        /// </summary>
        void RefreshItineraryItemList(RouteViewModel route)
        {
            if (route == null)
            {
                ItineraryItems.Clear();
                ItineraryItem = null;

                // Close window when unpinned
                if (!IsPinned)
                {
                    ExecuteCloseCommand();
                }
            }
            else
            {
                RefreshItineraryItems(route);
            }
        }

        /// <summary>
        /// Changes to ItineraryItem are intercepted to move the map, and the early return means
        /// base.OnPropertyChanged is not called for that property. Every other property name goes
        /// to the base implementation unchanged.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == nameof(ItineraryItem))
            {
                FocusMapToItineraryItem(ItineraryItem);
                return;
            }

            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// A null item does nothing, so clearing the selection never moves the map. Otherwise the
        /// map is centered on the item at a fixed zoom level of 17.
        /// </summary>
        void FocusMapToItineraryItem(ItineraryItem itineraryItem)
        {
            if (itineraryItem != null)
            {
                var location = new Location(itineraryItem.Latitude, itineraryItem.Longitude);

                // Focus Map on ItineraryItem:
                MainViewModel.Map.Center = location;
                MainViewModel.Map.ZoomLevel = 17;

                // Update StreetView Location to current ItineraryItem:
                if (MainViewModel.IsStreetViewActive || MainViewModel.IsExternalStreetViewActive)
                {
                    // A missing compass heading is sent as 0 degrees in the Street View message.
                    Messenger.Default.Send(new StreetviewLocationChangedMessage(this, location.Latitude, location.Longitude, (itineraryItem.CompassDegrees != null) ? itineraryItem.CompassDegrees.Value : 0));
                    // The invariant culture forces a dot as the decimal separator, whatever the
                    // user's locale. The pattern keeps six decimals and at least two integer
                    // digits: 48.1371548 becomes "48.137155" and 8.5 becomes "08.500000".
                    var position = location.Latitude.ToString("0,0.000000", CultureInfo.InvariantCulture) + "," + location.Longitude.ToString("0,0.000000", CultureInfo.InvariantCulture);
                    // The heading goes into the cbp parameter through string.Format. Unlike the
                    // message above, a null CompassDegrees is formatted here as an empty field
                    // rather than 0.
                    MainViewModel.StreetViewUrl = "https://maps.google.com/?cbll=" + position + string.Format("&cbp=11,{0},0,0,0&layer=c", itineraryItem.CompassDegrees);
                    MainViewModel.CurrentLocation = location;
                }
            }
        }

        private ObservableCollection<ItineraryItem> itineraryItems;
        public ObservableCollection<ItineraryItem> ItineraryItems
        {
            // Created lazily on first access and never replaced. Refreshes call Clear and AddRange
            // on this same instance.
            get { return itineraryItems ?? (itineraryItems = new ObservableCollection<ItineraryItem>()); }
        }

        ItineraryItem itineraryItem;

        public ItineraryItem ItineraryItem
        {
            get { return itineraryItem; }
            // SetProperty leads into the OnPropertyChanged override, so assigning an item is what
            // moves the map.
            set { SetProperty(ref itineraryItem, value); }
        }
        #endregion

        #region Methods

        void OnApplicationShutdownRequest(ApplicationShutdownRequestMessage obj)
        {
            PersistWindowPosition();
        }

        /// <summary>
        /// Stored in application settings rather than in a field, so every instance of this dialog
        /// reads and writes the same pin state. The setter raises a change only when the value
        /// actually differs.
        /// </summary>
        public bool IsPinned
        {
            get
            {
                return Settings.Default.ItineraryItemsDialogViewIsPinned;
            }
            set
            {
                if (Settings.Default.ItineraryItemsDialogViewIsPinned != value)
                {
                    Settings.Default.ItineraryItemsDialogViewIsPinned = value;
                    OnPropertyChanged();
                }
            }
        }

        private ICommand pinWindowCommand;
        public ICommand PinWindowCommand
        {
            get
            {
                // Enabled only while unpinned; the unpin command below is enabled only while
                // pinned, so exactly one of the two is available at a time.
                return pinWindowCommand ??
                       (pinWindowCommand = new CommandHandler(() => ExecutePinWindowCommand(), () => !IsPinned));
            }
        }

        private void ExecutePinWindowCommand()
        {
            IsPinned = true;
        }

        private ICommand unPinWindowCommand;
        public ICommand UnPinWindowCommand
        {
            get
            {
                return unPinWindowCommand ??
                       (unPinWindowCommand = new CommandHandler(() => ExecuteUnPinWindowCommand(), () => IsPinned));
            }
        }

        private void ExecuteUnPinWindowCommand()
        {
            IsPinned = false;
        }

        private ICommand streetViewCommand;
        public ICommand StreetViewCommand
        {
            get
            {
                return streetViewCommand ??
                       (streetViewCommand = new CommandHandler(() => ExecuteStreetViewCommand(), () => true));
            }
        }

        private void ExecuteStreetViewCommand()
        {
            // Read before toggling, so start is true when this call is meant to switch Street View
            // on.
            var start = !MainViewModel.IsStreetViewActive;
            if (MainViewModel.StreetViewCommand.CanExecute(null))
            {
                MainViewModel.StreetViewCommand.Execute(null);
            }

            // Select first ItineraryItem if none was selected
            if (start)
            {
                if (ItineraryItem == null)
                {
                    ItineraryItem = ItineraryItems.FirstOrDefault();
                }
            }
        }

        private ICommand firstItineraryCommand;
        public ICommand FirstItineraryCommand
        {
            get
            {
                // The First, Last, Previous and Next commands are enabled only while the list has
                // items.
                return firstItineraryCommand ??
                       (firstItineraryCommand = new CommandHandler(() => ExecuteFirstItineraryCommand(), () => !ItineraryItems.IsNullOrEmpty()));
            }
        }

        private void ExecuteFirstItineraryCommand()
        {
            ItineraryItem = ItineraryItems.FirstOrDefault();
            SelectionChangedAction();
        }

        private ICommand lastItineraryCommand;
        public ICommand LastItineraryCommand
        {
            get
            {
                return lastItineraryCommand ??
                       (lastItineraryCommand = new CommandHandler(() => ExecuteLastItineraryCommand(), () => !ItineraryItems.IsNullOrEmpty()));
            }
        }

        private void ExecuteLastItineraryCommand()
        {
            ItineraryItem = ItineraryItems.LastOrDefault();
            SelectionChangedAction();
        }

        private ICommand previousItineraryCommand;
        public ICommand PreviousItineraryCommand
        {
            get
            {
                return previousItineraryCommand ??
                       (previousItineraryCommand = new CommandHandler(() => ExecutePreviousItineraryCommand(), () => !ItineraryItems.IsNullOrEmpty()));
            }
        }

        private void ExecutePreviousItineraryCommand()
        {
            // Holds the neighbouring item itself, not a position in the list.
            var index = ItineraryItems.PrevOrDefault(ItineraryItem);
            if (index != null)
            {
                ItineraryItem = index;
            }
            else
            {
                ItineraryItem = ItineraryItems.LastOrDefault();
            }
            SelectionChangedAction();
        }

        private ICommand nextItineraryCommand;
        public ICommand NextItineraryCommand
        {
            get
            {
                return nextItineraryCommand ??
                       (nextItineraryCommand = new CommandHandler(() => ExecuteNextItineraryCommand(), () => !ItineraryItems.IsNullOrEmpty()));
            }
        }

        private void ExecuteNextItineraryCommand()
        {
            var index = ItineraryItems.NextOrDefault(ItineraryItem);
            if (index != null)
            {
                ItineraryItem = index;
            }
            else
            {
                ItineraryItem = ItineraryItems.FirstOrDefault();
            }
            SelectionChangedAction();
        }

        private ICommand refreshItineraryCommand;
        public ICommand RefreshItineraryCommand
        {
            get
            {
                // The null-conditional with "?? false" disables the command when there is no
                // current route, as well as when the route is invalid.
                return refreshItineraryCommand ??
                       (refreshItineraryCommand = new CommandHandler(() => ExecuteRefreshItineraryCommand(), () => MainViewModel.CurrentRoute?.IsValid ?? false));
            }
        }

        private void ExecuteRefreshItineraryCommand()
        {
            try
            {
                // Clears the calculated routes before recalculating. Each step runs only if its
                // command allows it, so a refused reset still lets the calculation run. Failures
                // are only traced, never shown to the user.
                if (MainViewModel.CurrentRoute.IsValid)
                {
                    if (MainViewModel.RouteEditor.ResetCalculatedRoutesCommand.CanExecute(null))
                    {
                        MainViewModel.RouteEditor.ResetCalculatedRoutesCommand.Execute(null);
                    }

                    if (MainViewModel.RouteEditor.CalculateRouteCommand.CanExecute(null))
                    {
                        // Do recalculation
                        MainViewModel.RouteEditor.CalculateRouteCommand.Execute(null);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{nameof(ItineraryItemsDialogViewModel)}.{nameof(ExecuteRefreshItineraryCommand)} failed: {ex}", "Error");
            }
        }

        private ICommand deleteItineraryCommand;
        public ICommand DeleteItineraryCommand
        {
            get
            {
                return deleteItineraryCommand ??
                       (deleteItineraryCommand =
                           new CommandHandler(() => ExecuteDeleteItineraryCommand(),
                               () => !ItineraryItems.IsNullOrEmpty()));
            }
        }

        private void ExecuteDeleteItineraryCommand()
        {
            try
            {
                // Empties only this dialog's collection; the route itself is left as it is, so the
                // next refresh message fills the list again.
                ItineraryItems?.Clear();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{nameof(ItineraryItemsDialogViewModel)}.{nameof(ExecuteDeleteItineraryCommand)} failed: {ex}", "Error");
            }
        }

        private ICommand closeCommand;
        public ICommand CloseCommand
        {
            get
            {
                return closeCommand ??
                       (closeCommand = new CommandHandler(() => ExecuteCloseCommand(),
                           () => true));
            }
        }

        private void ExecuteCloseCommand()
        {
            try
            {
                // Closing is delegated to ItineraryItemsManager.Current rather than done by this
                // view model. A failure is traced and the window stays open.
                ItineraryItemsManager.Current.Close();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{nameof(ItineraryItemsDialogViewModel)}.{nameof(ExecuteCloseCommand)} failed: {ex}", "Error");
            }
        }

        private ICommand openStreetViewPopupCommand;
        public ICommand OpenStreetViewPopupCommand
        {
            get
            {
                return openStreetViewPopupCommand ??
                       (openStreetViewPopupCommand = new CommandHandler((item) => ExecuteOpenStreetViewPopupCommand((ItineraryItem)item),
                           () => true));
            }
        }

        private void ExecuteOpenStreetViewPopupCommand(ItineraryItem item)
        {
            try
            {
                // Selecting the item first moves the map to it; the popup message then carries the
                // same coordinates. A null item clears the selection and then fails at
                // item.Latitude, and the catch only traces that failure.
                ItineraryItem = item;

                Messenger.Default.Send(new RouteMouseActionMessage(RouteMouseAction.StreetViewPopup, new Location(item.Latitude, item.Longitude)));
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{nameof(ItineraryItemsDialogViewModel)}.{nameof(ExecuteOpenStreetViewPopupCommand)} failed: {ex}", "Error");
            }
        }

        #endregion
    }
}
