/*
 * Runs the window that searches for points of interest of a chosen entity type, lets the user
 * review and sort the hits, and imports them into the database. A search covers either the visible
 * map rectangle or search centres spaced along the current track or route. Each hit lands in
 * POIPreview with a type, category, icon and pushpin, and the window's map is redrawn through the
 * UpdateMapAction callback the view supplies. The OnPropertyChanged override chains changes:
 * search mode, distance, selection, sorting and map bounds each trigger list rebuilds, recentring
 * or resorting. Most options live in application settings, and the messenger subscriptions made in
 * the constructor are dropped when the view closes.
 */
using Microsoft.Maps.MapControl.WPF;
using Microsoft.Maps.MapControl.WPF.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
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
using DorsaTia.Views;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using Newtonsoft.Json;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// Implements IWindowPersistance so the window position is stored under the view's title. The
    /// position is also stored when an application shutdown message arrives while the window is
    /// open.
    /// </summary>
    public class POIPowerSearchViewModel : ViewModelBase, IWindowPersistance
    {
        #region Public properties

        /// <summary>
        /// Get the persistance name for the poi power search window
        /// </summary>
        string IWindowPersistance.PersistanceName => this.View?.Title;

        #endregion

        #region Action properties

        /// <summary>
        /// Supplied by the view. ExecuteCloseCommand invokes it without a null check, so it has to
        /// be set before CloseCommand runs.
        /// </summary>
        public Action CloseAction { get; set; }

        /// <summary>
        /// Redraws the window's map from the current POIPreview contents. The search, clear, import
        /// and delete paths call it directly, without a null check, each time they change the
        /// preview.
        /// </summary>
        public Action UpdateMapAction { get; set; }
        /// <summary>
        /// Invoked null-safely from OnPropertyChanged whenever MapZoomLevel changes, so zoom
        /// changes made before the view sets it do nothing.
        /// </summary>
        public Action UpdateMapZoomAction { get; set; }

        /// <summary>
        /// Show and hide pair for the search circle. OnViewChanged and the
        /// IsSearchAlongTrackOrRouteEnabled branch of OnPropertyChanged hide the circle only while
        /// a track-or-route search is both enabled and possible, and show it otherwise.
        /// </summary>
        public Action ShowSearchCircleMarker { get; set; }

        public Action HideSearchCircleMarker { get; set; }

        #endregion

        #region POI preview properties

        /// <summary>
        /// The PoiPowerSearchResultPushpinTemplate resource name 
        /// </summary>
        public const string PoiPowerSearchResultPushpinTemplate = "PoiPowerSearchResultPushpinTemplate";

        #endregion

        #region Private fields

        private CredentialsProvider credentialsProvider;
        private POIEntityType poiEntityType;
        /// <summary>
        /// Read through MapCenter, which replaces a null or (0,0) value with the main map's centre.
        /// The MapBoundingRectangle branch of OnPropertyChanged writes this field directly, so no
        /// change notification is raised.
        /// </summary>
        private Microsoft.Maps.MapControl.WPF.Location mapCenter;
        private double mapZoomLevel;
        private bool isMapFullscreen;
        private double singleSearchRadius;
        private LocationRect mapBoundingRectangle;
        private ObservableCollection<PoiViewModel> poiPreview;
        private PoiViewModel selectedPOIItem;
        /// <summary>
        /// Bound to the window's enabled state. ExecuteStartImportCommand clears it for the length
        /// of a batch import.
        /// </summary>
        private bool isViewEnabled;

        public ObservableCollection<POIType> poiTypes;
        private POIType poiType;
        public ObservableCollection<POICategory> poiCategories;
        private POICategory poiCategory;

        //SearchScope options
        private int? maxNumberOfSearchResults;
        /// <summary>
        /// Built once, on the first read of SearchDistanceList, and then kept for the life of the
        /// view model.
        /// </summary>
        private ObservableCollection<SearchDistance> searchDistanceList;
        private SearchDistance searchDistance;

        //SearchRadius options
        private ObservableCollection<SearchRadius> searchRadiusList;
        /// <summary>
        /// The selected radius. UpdateSearchRadiusList replaces it with an entry from the rebuilt
        /// list each time the options change.
        /// </summary>
        private SearchRadius searchRadius;

        /// <summary>
        /// Free text that ExecuteStartImportCommand parses into hash tags and appends to every
        /// imported POI.
        /// </summary>
        private string customHashtags;

        //commands
        private ICommand updatePreviewCommand;
        private ICommand runPowerSearchCommand;
        private ICommand clearSearchCommand;
        private ICommand filterCategoriesCommand;
        private ICommand preDefinedSearchCommand;
        private ICommand startImportCommand;
        private ICommand closeCommand;
        private ICommand previewPOICommand;
        private ICommand importPOICommand;
        private ICommand deletePOICommand;
        private ICommand createPOITypeCommand;
        private ICommand createPOICategoryCommand;
        private ICommand editPOITypeCommand;
        private ICommand editPOICategoryCommand;
        private ICommand openLocationCommand;

        //popup
        private POIPowerSearchPopupViewModel poiPowerSearchPopupViewModel;

        //commands
        private ICommand showOnlineHelpCommand;
        private ICommand setMapFullScreenCommand;
        private ICommand resetMapFullScreenCommand;

        //commands
        private bool isSortOrderAscending;
        private ICommand sortPreviewCommand;
        #endregion

        /// <summary>
        /// Set when a track or route is displayed, so the next main-map view change does not
        /// overwrite MapCenter and MapZoomLevel. OnMainMapViewChanged clears it after skipping one
        /// message.
        /// </summary>
        internal bool IsTrackOrRouteChangePending { get; set; }

        /// <summary>
        /// Source of the main map, the database, the current track and route, and the main window.
        /// It is set once in the constructor and read by almost every member.
        /// </summary>
        public MainViewModel MainViewModel { get; }

        public CredentialsProvider CredentialsProvider
        {
            get => credentialsProvider;
            set => SetProperty(ref credentialsProvider, value);
        }

        #region Constructor

        /// <summary>
        /// ViewModel constructor
        /// </summary>
        public POIPowerSearchViewModel(MainViewModel mainViewModel)
        {
            // Has to be assigned first, because MapCenter, HasTrackOrRoute and the map values read
            // below all go through it.
            this.MainViewModel = mainViewModel;

            // The field is still unset during construction, so the entity type used last is
            // restored from its category name in settings. Writing the field rather than the
            // property avoids saving the settings again, so the change notification is raised by
            // hand.
            if (this.poiEntityType == null)
            {
                this.poiEntityType = POIEntityTypes.FirstOrDefault(t => t.CategoryName == Settings.Default.LastPowerSearchCategory);
                OnPropertyChanged(nameof(this.POIEntityType));
            }

            // Starts from the main map's view, so the window's map opens on the same area and
            // zoom.
            this.MapCenter = this.MainViewModel.Map.Center;
            this.MapZoomLevel = this.MainViewModel.Map.ZoomLevel;
            this.IsViewEnabled = true;

            // Restores the saved distance and radius, falling back to the first list entry when
            // the saved value is not offered. The distance is set first because the SearchDistance
            // branch of OnPropertyChanged fills SearchRadiusList, which the next line searches.
            // For example, a saved 10 km distance offers radii of 1 to 5 km, and a saved 5 km
            // radius is found among them.
            this.SearchDistance = this.SearchDistanceList.FirstOrDefault(d => d.Distance == Settings.Default.POIPowerSearchDistance) ?? this.SearchDistanceList.First();
            this.SearchRadius = this.SearchRadiusList.FirstOrDefault(d => d.Radius == Settings.Default.POIPowerSearchRadius) ?? this.SearchRadiusList.First();

            // Subscribes to four message types: main-map moves, track or route display, database
            // POI changes and application shutdown. OnViewClosed unregisters each of the four for
            // this recipient.
            Messenger.Default.Register<MainMapViewChangedMessage>(this, OnMainMapViewChanged);
            Messenger.Default.Register<DisplaySingleTrackOrRouteOnMapMessage>(this, OnDisplaySingleTrackOrRouteOnMap);
            
            Messenger.Default.Register<POIDatabaseItemChangedMessage>(this, OnPOIDatabaseItemChanged);

            Messenger.Default.Register<ApplicationShutdownRequestMessage>(this, OnApplicationShutdownRequest);
        }

        /// <summary>
        /// Persist the window position on application shutdown
        /// </summary>
        private void OnApplicationShutdownRequest(ApplicationShutdownRequestMessage message)
        {
            PersistWindowPosition();
        }

        /// <summary>
        /// Called when a view is attached. The circle marker is hidden for an along-track-or-route
        /// search when a track or route exists, and shown otherwise, before the base class handles
        /// the view.
        /// </summary>
        public override void OnViewChanged(Window view)
        {
            if (this.IsSearchAlongTrackOrRouteEnabled && this.HasTrackOrRoute)
            {
                this.HideSearchCircleMarker?.Invoke();
            }
            else
            {
                this.ShowSearchCircleMarker?.Invoke();
            }

            base.OnViewChanged(view);
        }

        /// <summary>
        /// Drops the message subscriptions so a closed window stops reacting to the main map and
        /// the database. The chosen distance and radius are then written to settings; when no entry
        /// is selected, 10 and 5 are written instead.
        /// </summary>
        protected override void OnViewClosed(object sender, EventArgs e)
        {
            Messenger.Default.Unregister<MainMapViewChangedMessage>(this);
            Messenger.Default.Unregister<DisplaySingleTrackOrRouteOnMapMessage>(this);
            Messenger.Default.Unregister<POIDatabaseItemChangedMessage>(this);
            Messenger.Default.Unregister<ApplicationShutdownRequestMessage>(this);

            Settings.Default.POIPowerSearchDistance = this.SearchDistance?.Distance ?? 10;
            Settings.Default.POIPowerSearchRadius = this.SearchRadius?.Radius ?? 5;

            base.OnViewClosed(sender, e);
        }

        /// <summary>
        /// Returns 360 points, one per degree of bearing, on a circle of the given radius around
        /// center. It uses the spherical destination-point formula with an earth radius of 6378 km.
        /// Any exception is traced and the points computed so far are returned, so a caller can get
        /// a partial or empty ring.
        /// </summary>
        public static LocationCollection DrawCircle(Microsoft.Maps.MapControl.WPF.Location center, double radiusInKilometres)
        {
            LocationCollection locations = new LocationCollection();

            double EarthRadius = 6378;  // Radius of earth in KM

            try
            {
                double lat = LocationHelper.ConvertToRadians(center.Latitude);
                double lon = LocationHelper.ConvertToRadians(center.Longitude);
                // Angular distance in radians. For a 5 km radius, d = 5 / 6378 ≈ 0.000784.
                double d = radiusInKilometres / EarthRadius;
                for (int angle = 0; angle < 360; angle++)
                {
                    // Despite its name, this is the bearing: the loop angle in radians. Angle 0
                    // moves the point north (cosine 1) and angle 90 moves it east (sine 1).
                    double endLatRads = LocationHelper.ConvertToRadians(angle);

                    // Latitude, in radians, of the point reached by travelling the angular
                    // distance d from the centre along that bearing.
                    double newLatRads = Math.Asin(Math.Sin(lat) * Math.Cos(d) + Math.Cos(lat) * Math.Sin(d) * Math.Cos(endLatRads));
                    // Longitude, in radians, of that point. The atan2 term is the longitude offset
                    // from the centre; it grows as cos(lat) shrinks, which keeps the ring round on
                    // the ground at higher latitudes.
                    double endLonRads = lon + Math.Atan2(Math.Sin(endLatRads) * Math.Sin(d) * Math.Cos(lat), Math.Cos(d) - Math.Sin(lat) * Math.Sin(newLatRads));

                    // Converts both values from radians to degrees by multiplying by 180 / π.
                    Microsoft.Maps.MapControl.WPF.Location newlocation = new Microsoft.Maps.MapControl.WPF.Location(180 * newLatRads / Math.PI, 180 * endLonRads / Math.PI);
                    locations.Add(newlocation);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{nameof(DrawCircle)} failed: {ex}", "Error");
            }

            return locations;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Set to false only for the duration of ShowPOIDetailsPopup's selection change, so picking
        /// an item from its pushpin leaves the map where it is.
        /// </summary>
        private bool IsSetMapCenterEnabled { get; set; } = true;

        /// <summary>
        /// Copies the main map's centre and zoom into this window unless the message follows a
        /// track or route display. The pending flag is cleared in both cases, so exactly one
        /// message is skipped after each display.
        /// </summary>
        private void OnMainMapViewChanged(MainMapViewChangedMessage message)
        {
            if (message != null && !this.IsTrackOrRouteChangePending)
            {
                this.MapCenter = message.Center;
                this.MapZoomLevel = message.ZoomLevel;
            }

            this.IsTrackOrRouteChangePending = false;
        }

        /// <summary>
        /// A track or route may have appeared or disappeared, so the properties that depend on it
        /// are raised again. Raising HasTrackOrRoute also runs the override branch that rebuilds
        /// the radius options and sort criteria.
        /// </summary>
        private void OnDisplaySingleTrackOrRouteOnMap(DisplaySingleTrackOrRouteOnMapMessage message)
        {
            //track or route may be displayed or not displayed 
            this.OnPropertyChanged(nameof(this.HasTrackOrRoute));
            this.OnPropertyChanged(nameof(this.TrackOrRouteDisplayText));

            //ignore pending map center update tiggered by zoom to extend function
            this.IsTrackOrRouteChangePending = true;
        }

        /// <summary>
        /// When the add-to-map option is on, a POI that was just written to the database is looked
        /// up by GUID and placed on the main map, and POI display there is switched on. A GUID with
        /// no match is ignored, and exceptions are only traced.
        /// </summary>
        private void OnPOIDatabaseItemChanged(POIDatabaseItemChangedMessage message)
        {
            try
            {
                if (this.IsAddPOIsToMapEnabled)
                {
                    DataModel.POI poi = this.MainViewModel.DB.POIs.FirstOrDefault(p => p.GUID == message.GUID);
                    if (poi != null)
                    {
                        this.MainViewModel.Map.TryAddPOI(new PoiViewModel(poi));
                        this.MainViewModel.IsPOIsVisible = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{nameof(POIPowerSearchViewModel)}.{nameof(OnPOIDatabaseItemChanged)} failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// ViewModelBase override that is called when a view model value has changed
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // POIEntityTypes builds a new list on every read, so raising its name makes the bound
            // list read it again.
            if (propertyName == nameof(this.IsPowerSearchCategoryFilterActive))
            {
                //update displayed values
                this.OnPropertyChanged(nameof(this.POIEntityTypes));
            }

            // Search-mode switch. An along-track-or-route search with a track or route available
            // gets radius options limited by the selected distance and no circle marker. Otherwise
            // every radius option is offered and the circle marker is shown.
            if (propertyName == nameof(this.IsSearchAlongTrackOrRouteEnabled))
            {
                if (this.IsSearchAlongTrackOrRouteEnabled && this.HasTrackOrRoute)
                {
                    this.HideSearchCircleMarker?.Invoke();

                    this.UpdateSearchRadiusList(this.SearchDistance);
                }
                else
                {
                    this.ShowSearchCircleMarker?.Invoke();

                    this.UpdateSearchRadiusList();
                }

                // IsDistanceSearchEnabled is computed from this flag and from HasTrackOrRoute, so
                // it is raised whenever either of them changes.
                this.OnPropertyChanged(nameof(this.IsDistanceSearchEnabled));

                //reload sort options to have specific options per search mode
                this.RefreshSortingCriterias();
            }
            else if (propertyName == nameof(this.HasTrackOrRoute))
            {
                // Same radius-list handling as the mode switch, but keyed only on whether a track
                // or route exists; the circle marker is not touched here.
                if (this.HasTrackOrRoute)
                {
                    this.UpdateSearchRadiusList(this.SearchDistance);
                }
                else
                {
                    this.UpdateSearchRadiusList();
                }

                this.OnPropertyChanged(nameof(this.IsDistanceSearchEnabled));

                //reload sort options to have specific options per search mode
                this.RefreshSortingCriterias();
            }
            else if (propertyName == nameof(this.SearchDistance))
            {
                // Radius options shrink with the distance, because UpdateSearchRadiusList keeps
                // radii up to half of it. A 20 km distance offers 1 to 10 km, and the selected
                // radius is kept if it is still offered.
                this.UpdateSearchRadiusList(this.SearchDistance);
            }
            else if (propertyName == nameof(this.SelectedPOIItem))
            {
                //set map center again
                this.CenterMapAtPOILocation(this.SelectedPOIItem);
            }
            else if (propertyName == nameof(this.SelectedSorting))
            {
                //update all poi preview items
                this.UpdateSorting(this.SelectedSorting, this.IsSortOrderAscending);
            }
            else if (propertyName == nameof(this.MapZoomLevel))
            {
                // Lets the view apply the new zoom to its own map.
                this.UpdateMapZoomAction?.Invoke();
            }
            else if (propertyName == nameof(this.MapBoundingRectangle))
            {
                // A bounds change moves the sorting reference only for centre-distance sorting or
                // no sorting. The new rectangle's centre is written straight into the field, so no
                // MapCenter change is raised, and the preview is resorted against it.
                if (SelectedSorting == POISortingCriteriaEnum.DistanceToMapCenter || SelectedSorting == POISortingCriteriaEnum.None)
                {
                    this.mapCenter = this.MapBoundingRectangle.Center;
                    this.UpdateSorting(this.SelectedSorting, this.IsSortOrderAscending);
                }
            }

            //call base class 
            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Publish OnSortingCriterias change event
        /// </summary>
        private void RefreshSortingCriterias()
        {
            //refresh the selected sort order
            POISortingCriteriaEnum currentSorting = this.SelectedSorting;

            //refresh the list of sort order in combobox
            OnPropertyChanged(nameof(this.SortingCriterias));

            //if a sort order is no longer in the list, select the default entry
            if (!this.SortingCriterias.Any(c => c.Key == currentSorting))
            {
                // Falls back to Name when the previous criterion is missing from the list for the
                // new mode, for example a route-only criterion after leaving along-route mode.
                // Setting SelectedSorting also resorts the preview through the override.
                this.SelectedSorting = POISortingCriteriaEnum.Name;
            }

            //refresh the current sort order selection in combobox
            OnPropertyChanged(nameof(this.SelectedSorting));
        }

        /// <summary>
        /// Moves the window's map to a newly selected preview item unless ShowPOIDetailsPopup has
        /// switched recentring off. A null selection or an invalid location leaves the map where it
        /// is.
        /// </summary>
        private void CenterMapAtPOILocation(PoiViewModel selectedPOIItem)
        {
            if (this.IsSetMapCenterEnabled && selectedPOIItem != null)
            {
                if (selectedPOIItem.Location.IsValid())
                {
                    this.MapCenter = selectedPOIItem.Location;
                }
            }
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Builds a new list sorted by display text on every read, so bound lists only refresh when
        /// the property name is raised.
        /// </summary>
        public List<POIEntityType> POIEntityTypes => POIEntityType.Items.OrderBy(t => t.DisplayText).ToList();

        public POIEntityType POIEntityType
        {
            get => poiEntityType;
            // Every assignment, null included, saves the category name to settings at once, so the
            // next window opens with the same entity type. While it is null, RunPowerSearchCommand
            // is disabled.
            set
            {
                SetProperty(ref poiEntityType, value);
                Settings.Default.LastPowerSearchCategory = poiEntityType?.CategoryName;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Stored only in settings. The name is raised only when the value actually changes, and
        /// the override then refreshes POIEntityTypes as well.
        /// </summary>
        public bool IsPowerSearchCategoryFilterActive
        {
            get => Settings.Default.IsPowerSearchCategoryFilterActive;
            set
            {
                if (Settings.Default.IsPowerSearchCategoryFilterActive != value)
                {
                    Settings.Default.IsPowerSearchCategoryFilterActive = value;
                    OnPropertyChanged();
                }
            }
        }

        public Microsoft.Maps.MapControl.WPF.Location MapCenter
        {
            get
            {
                // A null or (0,0) centre is treated as unset and replaced by the main map's
                // current centre, so centre-based sorting measures from the main map instead of
                // from (0,0). The replacement is stored without a change notification.
                if (this.mapCenter == null || this.mapCenter.IsMatch(new Microsoft.Maps.MapControl.WPF.Location(0, 0)))
                {
                    this.mapCenter = this.MainViewModel.Map.Center;
                }

                return mapCenter;
            }
            set => SetProperty(ref mapCenter, value);
        }

        public double MapZoomLevel
        {
            get => mapZoomLevel;
            set => SetProperty(ref mapZoomLevel, value);
        }

        /// <summary>
        /// Also raises FullScreenRowSpan, because that value is derived from this one.
        /// </summary>
        public bool IsMapFullscreen
        {
            get => isMapFullscreen;
            set
            {
                SetProperty(ref isMapFullscreen, value);
                this.OnPropertyChanged(nameof(this.FullScreenRowSpan));
            }
        }

        /// <summary>
        /// A row span of 1 normally and 8 in full screen.
        /// </summary>
        public int FullScreenRowSpan
        {
            get
            {
                if (!this.IsMapFullscreen)
                {
                    return 1;
                }

                return 8;
            }
        }

        public double SingleSearchRadius
        {
            get => singleSearchRadius;
            set => SetProperty(ref singleSearchRadius, value);
        }

        /// <summary>
        /// Set from outside this class. The rectangle search uses it as its search area, and the
        /// override derives the centre for centre-distance sorting from it.
        /// </summary>
        public LocationRect MapBoundingRectangle
        {
            get => mapBoundingRectangle;
            set => SetProperty(ref mapBoundingRectangle, value);
        }

        /// <summary>
        /// Created on first read and not replaced afterwards, so bindings to it stay valid.
        /// Searches clear and refill this one instance.
        /// </summary>
        public ObservableCollection<PoiViewModel> POIPreview
        {
            get
            {
                if (this.poiPreview == null)
                {
                    this.poiPreview = new ObservableCollection<PoiViewModel>();
                }

                return this.poiPreview;
            }
        }

        /// <summary>
        /// A change recentres the window's map through the override, unless ShowPOIDetailsPopup has
        /// suppressed recentring.
        /// </summary>
        public PoiViewModel SelectedPOIItem
        {
            get => this.selectedPOIItem;
            set => SetProperty(ref this.selectedPOIItem, value);
        }

        public bool IsViewEnabled
        {
            get => isViewEnabled;
            set => SetProperty(ref isViewEnabled, value);
        }

        /// <summary>
        /// Returns the type manager's collection on every access. That collection can hold null
        /// entries, which RefreshPOITypeList skips when matching names.
        /// </summary>
        public ObservableCollection<POIType> POITypes => POITypeManager.Current.GetItemsInludingNullValue();

        public POIType POIType
        {
            get => poiType;
            set => SetProperty(ref poiType, value);
        }

        /// <summary>
        /// Returns the category manager's collection on every access. Null entries are skipped by
        /// RefreshPOICategoryList in the same way.
        /// </summary>
        public ObservableCollection<POICategory> POICategories => POICategoryManager.Current.GetItemsInludingNullValue();

        public POICategory POICategory
        {
            get => poiCategory;
            set => SetProperty(ref poiCategory, value);
        }

        /// <summary>
        /// Loaded from settings on the first read. An assignment writes the value back to settings,
        /// storing 1 for null; the field stays null, so the next read reloads 1. RunPowerSearch
        /// reads .Value, which this lazy load fills.
        /// </summary>
        public int? MaxNumberOfSearchResults
        {
            get
            {
                if (!this.maxNumberOfSearchResults.HasValue)
                {
                    this.maxNumberOfSearchResults = Settings.Default.MaxNumberOfSearchResults;
                }

                return this.maxNumberOfSearchResults;
            }
            set
            {
                SetProperty(ref maxNumberOfSearchResults, value);

                Settings.Default.MaxNumberOfSearchResults = this.maxNumberOfSearchResults.HasValue ? this.maxNumberOfSearchResults.Value : 1;
            }
        }

        /// <summary>
        /// Stored only in settings. A real change raises the name, and the override then swaps the
        /// circle marker, the radius options and the sort criteria.
        /// </summary>
        public bool IsSearchAlongTrackOrRouteEnabled
        {
            get => Settings.Default.POIPowerSearchIsAlongTrackOrRouteEnabled;
            set
            {
                if (Settings.Default.POIPowerSearchIsAlongTrackOrRouteEnabled != value)
                {
                    Settings.Default.POIPowerSearchIsAlongTrackOrRouteEnabled = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// When on, batch import tries to fetch a street-side image for each POI that has no
        /// attachment file yet.
        /// </summary>
        public bool IsFindStreetSideImagesEnabled
        {
            get => Settings.Default.IsPOIPowerSearchFindStreetSideImagesEnabled;
            set
            {
                if (Settings.Default.IsPOIPowerSearchFindStreetSideImagesEnabled != value)
                {
                    Settings.Default.IsPOIPowerSearchFindStreetSideImagesEnabled = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Stored only in settings, and raised only when the value actually changes, like the other
        /// flags.
        /// </summary>
        public bool IsSkipDuplicatePOIsEnabled
        {
            get => Settings.Default.IsSkipDuplicatePOIsEnabled;
            set
            {
                if (Settings.Default.IsSkipDuplicatePOIsEnabled != value)
                {
                    Settings.Default.IsSkipDuplicatePOIsEnabled = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// When on, POIs written to the database are also placed on the main map by
        /// OnPOIDatabaseItemChanged.
        /// </summary>
        public bool IsAddPOIsToMapEnabled
        {
            get => Settings.Default.IsPOIPowerSearchAddPOIsToMapEnabled;
            set
            {
                if (Settings.Default.IsPOIPowerSearchAddPOIsToMapEnabled != value)
                {
                    Settings.Default.IsPOIPowerSearchAddPOIsToMapEnabled = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// True when a current track or a current route exists, valid or not. RunPowerSearch also
        /// checks IsValid before it picks a track or route search.
        /// </summary>
        public bool HasTrackOrRoute => this.MainViewModel.CurrentTrack != null || this.MainViewModel.CurrentRoute != null;

        public bool IsDistanceSearchEnabled => this.HasTrackOrRoute && this.IsSearchAlongTrackOrRouteEnabled;

        /// <summary>
        /// A track takes precedence over a route when both exist; with neither, the not-available
        /// text is returned.
        /// </summary>
        public string TrackOrRouteDisplayText
        {
            get
            {
                if (this.MainViewModel.CurrentTrack != null)
                {
                    return Properties.Resources.Text_AlongTrack;
                }
                else if (this.MainViewModel.CurrentRoute != null)
                {
                    return Properties.Resources.Text_AlongRoute;
                }
                else
                {
                    return Properties.Resources.Text_NotAvailable;
                }
            }
        }

        public ObservableCollection<SearchDistance> SearchDistanceList
        {
            get
            {
                // Fourteen fixed distances from 5 to 500 km, each with a localised label. The
                // constructor selects the saved distance, or the first entry, 5 km.
                if (this.searchDistanceList == null)
                {
                    this.searchDistanceList = new ObservableCollection<SearchDistance>();

                    this.searchDistanceList.Add(new SearchDistance(5, Properties.Resources.Text_Distance + ": 5 " + Properties.Resources.Text_Kilometres));
                    this.searchDistanceList.Add(new SearchDistance(10, Properties.Resources.Text_Distance + ": 10 " + Properties.Resources.Text_Kilometres));
                    this.searchDistanceList.Add(new SearchDistance(20, Properties.Resources.Text_Distance + ": 20 " + Properties.Resources.Text_Kilometres));
                    this.searchDistanceList.Add(new SearchDistance(30, Properties.Resources.Text_Distance + ": 30 " + Properties.Resources.Text_Kilometres));
                    this.searchDistanceList.Add(new SearchDistance(50, Properties.Resources.Text_Distance + ": 50 " + Properties.Resources.Text_Kilometres));
                    this.searchDistanceList.Add(new SearchDistance(100, Properties.Resources.Text_Distance + ": 100 " + Properties.Resources.Text_Kilometres));
                    this.searchDistanceList.Add(new SearchDistance(150, Properties.Resources.Text_Distance + ": 150 " + Properties.Resources.Text_Kilometres));
                    this.searchDistanceList.Add(new SearchDistance(200, Properties.Resources.Text_Distance + ": 200 " + Properties.Resources.Text_Kilometres));
                    this.searchDistanceList.Add(new SearchDistance(250, Properties.Resources.Text_Distance + ": 250 " + Properties.Resources.Text_Kilometres));
                    this.searchDistanceList.Add(new SearchDistance(300, Properties.Resources.Text_Distance + ": 300 " + Properties.Resources.Text_Kilometres));
                    this.searchDistanceList.Add(new SearchDistance(350, Properties.Resources.Text_Distance + ": 350 " + Properties.Resources.Text_Kilometres));
                    this.searchDistanceList.Add(new SearchDistance(400, Properties.Resources.Text_Distance + ": 400 " + Properties.Resources.Text_Kilometres));
                    this.searchDistanceList.Add(new SearchDistance(450, Properties.Resources.Text_Distance + ": 450 " + Properties.Resources.Text_Kilometres));
                    this.searchDistanceList.Add(new SearchDistance(500, Properties.Resources.Text_Distance + ": 500 " + Properties.Resources.Text_Kilometres));
                }

                return this.searchDistanceList;
            }
        }

        /// <summary>
        /// A change rebuilds SearchRadiusList through the override, so the selected radius can
        /// change as a result.
        /// </summary>
        public SearchDistance SearchDistance
        {
            get => this.searchDistance;
            set => SetProperty(ref this.searchDistance, value);
        }

        /// <summary>
        /// Empty until UpdateSearchRadiusList fills it. The same instance is cleared and refilled
        /// on every update, so bindings to it stay valid.
        /// </summary>
        public ObservableCollection<SearchRadius> SearchRadiusList
        {
            get
            {
                if (this.searchRadiusList == null)
                {
                    this.searchRadiusList = new ObservableCollection<SearchRadius>();
                }

                return this.searchRadiusList;
            }
        }

        /// <summary>
        /// Rebuilds the radius options and keeps the previous radius when it is still offered;
        /// otherwise the largest remaining radius is selected. Without a distance, all nine radii
        /// from 1 to 50 km are offered. With a distance, the list stops at the first radius above
        /// half of that distance.
        /// </summary>
        private void UpdateSearchRadiusList(SearchDistance searchDistance = null)
        {
            // Read before the list is cleared, because the reselection below replaces SearchRadius
            // with an entry of the new list.
            int? selectedRadius = this.SearchRadius?.Radius;

            this.SearchRadiusList.Clear();

            //fill radius list based on given search distance to limit radius options
            List<int> m_radiuses = new List<int>()
            {
                1,
                2,
                3,
                4,
                5,
                10,
                15,
                25,
                50,
            };

            foreach (int radius in m_radiuses)
            {
                // The singular unit label is used only for a 1 km radius.
                string radiusSuffix = radius == 1 ? Properties.Resources.Text_Kilometre : Properties.Resources.Text_Kilometres;

                if (searchDistance == null)
                {
                    this.SearchRadiusList.Add(new SearchRadius(radius, $"{Properties.Resources.Text_Radius}: {radius} {radiusSuffix}"));
                }
                else
                {
                    // For a 10 km distance the half is 5, so 1 to 5 km are added and 10 stops the
                    // loop. For a 5 km distance only 1 and 2 km remain.
                    if (radius > searchDistance.Distance / 2)
                    {
                        break;
                    }

                    this.SearchRadiusList.Add(new SearchRadius(radius, $"{Properties.Resources.Text_Radius}: {radius} {radiusSuffix}"));
                }
            }
         
            //reset the previously selected radius, based on given distance and radius options
            if (selectedRadius.HasValue && this.SearchRadiusList.Any(r => r.Radius == selectedRadius.Value))
            {
                // Reselected by value, because the list now holds new SearchRadius objects and the
                // old one is no longer among them.
                this.SearchRadius = this.SearchRadiusList.First(r => r.Radius == selectedRadius.Value);
            }
            else
            {
                // Last is the largest radius still allowed. For example, after the distance
                // shrinks from 100 to 10 km, a 25 km radius becomes 5 km.
                this.SearchRadius = this.SearchRadiusList.Last();
            }
        }

        public SearchRadius SearchRadius
        {
            get => this.searchRadius;
            set => SetProperty(ref this.searchRadius, value);
        }

        public string CustomHashtags
        {
            get => this.customHashtags;
            set => SetProperty(ref this.customHashtags, value);
        }
        #endregion

        #region Commands

        /// <summary>
        /// Always executable. It reapplies the current type and category choice to the results
        /// already in the preview.
        /// </summary>
        public ICommand UpdatePreviewCommand =>
            this.updatePreviewCommand ?? (this.updatePreviewCommand = new CommandHandler(() => ExecuteUpdatePreviewCommand(), () => true));

        /// <summary>
        /// Unlike the search paths, this overwrites every preview item: it sets the selected type
        /// and category, or placeholders named after the entity type's display text when none is
        /// selected. Pushpins are rebuilt because their icon comes from the current selection, and
        /// the map callback runs once per item.
        /// </summary>
        private void ExecuteUpdatePreviewCommand()
        {
            //refresh POIPreview
            foreach (PoiViewModel poi in this.POIPreview)
            {
                        
                if (this.POIType != null)
                {
                    poi.POIType = this.POIType;
                }
                else
                {
                    poi.POIType = new POIType()
                    {
                        Name = this.POIEntityType?.DisplayText
                    };
                }
                
                if (this.POICategory != null)
                {
                    poi.POICategory = this.POICategory;
                }
                else
                {
                    poi.POICategory = new POICategory()
                    {
                        Name = this.POIEntityType?.DisplayText
                    };
                }

                //update the pushpin template in POIPreview list
                this.CreatePOIPushpin(poi);

                // Category and Type are raised by hand so bound text refreshes after POICategory
                // and POIType were replaced.
                poi.OnPropertyChanged(nameof(poi.Category));
                poi.OnPropertyChanged(nameof(poi.Type));

                this.UpdateMapAction();
            }
        }

        /// <summary>
        /// Enabled only while an entity type is chosen, because every search path reads it.
        /// </summary>
        public ICommand RunPowerSearchCommand =>
            this.runPowerSearchCommand ?? (this.runPowerSearchCommand = new CommandHandler(() => this.ExecuteRunPowerSearchCommand(), () =>
            {
                return this.POIEntityType != null;
            }));

        private void ExecuteRunPowerSearchCommand()
        {
            this.RunPowerSearch();
        }

        public ICommand ClearSearchCommand =>
            this.clearSearchCommand ?? (this.clearSearchCommand = new CommandHandler(() => this.ExecuteClearSearchCommand(), () =>
            {
                // Enabled only when the preview holds at least one item.
                return this.POIPreview != null && this.POIPreview.Any();
            }));

        private void ExecuteClearSearchCommand()
        {
            // Empties the preview, drops the temporary types and categories from both managers and
            // redraws the map. Both list names are raised at the end so the selectors reload.
            this.POIPreview.Clear();

            POITypeManager.Current.ClearTemporaryItems();
            POICategoryManager.Current.ClearTemporaryItems();

            this.POITypes.Clear();
            this.poiTypes = null;
            this.POICategories.Clear();
            this.poiCategories = null;

            this.UpdateMapAction();

            POITypeManager.Current.ClearTemporaryItems();
            POICategoryManager.Current.ClearTemporaryItems();

            OnPropertyChanged(nameof(this.POITypes));
            OnPropertyChanged(nameof(this.POICategories));
        }

        public ICommand FilterCategoriesCommand =>
           this.filterCategoriesCommand ?? (this.filterCategoriesCommand = new CommandHandler(() => this.ExecuteFilterCategoriesCommand(), () => true));
        
        private void ExecuteFilterCategoriesCommand()
        {
            // Flips the settings-backed filter flag; its setter raises the change, and the
            // override then refreshes the entity type list.
            this.IsPowerSearchCategoryFilterActive = !this.IsPowerSearchCategoryFilterActive;
        }
        
        /// <summary>
        /// The command parameter has to be a string holding the category id of the entity type to
        /// search for.
        /// </summary>
        public ICommand PreDefinedSearchCommand =>
            this.preDefinedSearchCommand ?? (this.preDefinedSearchCommand = new CommandHandler((categoryId) => ExecutePreDefinedSearchCommand((string)categoryId), () => true));

        /// <summary>
        /// Selects the entity type by id, which also saves it to settings, then runs the same
        /// search dispatch as RunPowerSearchCommand. Any failure is reported to the user in a
        /// message box.
        /// </summary>
        private void ExecutePreDefinedSearchCommand(string categoryId)
        {
            try
            {
                // A map-rectangle search is refused below zoom level 7 and only shows a hint.
                // Along-track-or-route searches skip this check. For example, at zoom 6.5 with
                // that mode off, nothing is searched.
                if (!this.IsSearchAlongTrackOrRouteEnabled && this.MapZoomLevel < 7)
                {
                    MessageDialog.Show(this.View, Properties.Resources.Hint_ZoomInStartSearchOperation);
                    return;
                }

                this.POIEntityType = POIEntityType.Items.FirstOrDefault(t => t.CategoryId == categoryId);

                this.RunPowerSearch();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show($"Failed to find pois of the given category: {ex.Message}",
                 new object[] { Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }
        }

        /// <summary>
        /// Chooses the search. A valid current track wins, then a valid current route, but only
        /// while along-track-or-route mode is on; otherwise the map rectangle is searched.
        /// Temporary types and categories from the previous search are dropped first.
        /// </summary>
        private void RunPowerSearch()
        {
            POITypeManager.Current.ClearTemporaryItems();
            POICategoryManager.Current.ClearTemporaryItems();

            OnPropertyChanged(nameof(this.POITypes));
            OnPropertyChanged(nameof(this.POICategories));

            //position the map centered to the location of the active track/route. But only if the track/route is visible
            if (this.IsSearchAlongTrackOrRouteEnabled &&
                this.MainViewModel.CurrentTrack != null && this.MainViewModel.CurrentTrack.IsValid)
            {
                // The track and route variants are async void, so control comes back here as soon
                // as they reach an await. The sorting set below can therefore be applied while
                // they still run; they sort again themselves after adding results.
                this.RunPowerSearch(this.MainViewModel.CurrentTrack, this.POIEntityType, this.MaxNumberOfSearchResults.Value, this.SearchDistance.Distance, this.SearchRadius.Radius);

                //set default sorting
                this.SelectedSorting = POISortingCriteriaEnum.DistanceToTrackOrRouteStart;
                // Along a track or route the preview defaults to ascending distance from the
                // start.
                this.IsSortOrderAscending = true;
            }
            else if (this.IsSearchAlongTrackOrRouteEnabled &&
                     this.MainViewModel.CurrentRoute != null && this.MainViewModel.CurrentRoute.IsValid)
            {
                this.RunPowerSearch(this.MainViewModel.CurrentRoute, this.POIEntityType, this.MaxNumberOfSearchResults.Value, this.SearchDistance.Distance, this.SearchRadius.Radius);

                //set default sorting
                this.SelectedSorting = POISortingCriteriaEnum.DistanceToTrackOrRouteStart;
                this.IsSortOrderAscending = true;
            }
            else
            {
                // The rectangle search runs synchronously, so its results are already in the
                // preview when the lists are raised below.
                this.RunPowerSearch(this.POIEntityType, this.MaxNumberOfSearchResults.Value, this.SearchRadius.Radius);
            }

            // Raised again so the selectors show types and categories the search added. For the
            // async variants this may happen before their results arrive, and they refresh the
            // managers themselves at the end.
            OnPropertyChanged(nameof(this.POITypes));
            OnPropertyChanged(nameof(this.POICategories));
        }

        /// <summary>
        /// Searches the current MapBoundingRectangle through RunPowerSearchHERE, then fills and
        /// sorts the preview. A wait cursor is shown, and finally resets it on every exit; failures
        /// are reported in a message box.
        /// </summary>
        private void RunPowerSearch(POIEntityType poiEntityType, int maxNumberOfSearchResults, double searchRadius)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                this.POIPreview.Clear();

                this.UpdateMapAction();

                List<PoiViewModel> newPois = POIHelper.RunPowerSearchHERE(MainViewModel, poiEntityType, this.MapBoundingRectangle, maxNumberOfSearchResults, true);
                if (newPois != null && newPois.Any())
                {
                    // Speed camera results get the type named "OSM", created when missing, and the
                    // category whose name equals the entity name. These selections then apply to
                    // every result that lacks its own type or category.
                    if (poiEntityType?.CategoryId == "SpeedCamera")
                    {
                        this.POIType = POITypeManager.Current.GetItemAddIfNotExists("OSM");
                        this.POICategory = POICategoryManager.Current.GetItemByName(poiEntityType?.EntityName?.ToString());
                    }

                    foreach (PoiViewModel poi in newPois)
                    {
                        // Here a type or category already set by the search is kept; only missing
                        // ones are filled, from the selection or with a placeholder named after
                        // the entity type.
                        if (poi.POIType == null)
                        {
                            if (this.POIType != null)
                            {
                                poi.POIType = this.POIType;
                            }
                            else
                            {
                                poi.POIType = new POIType() { Name = this.POIEntityType?.DisplayText };
                            }
                        }

                        if (poi.POICategory == null)
                        {
                            if (this.POICategory != null)
                            {
                                poi.POICategory = this.POICategory;
                            }
                            else
                            {
                                poi.POICategory = new POICategory() { Name = this.POIEntityType?.DisplayText };
                            }
                        }

                        this.CreatePOIPushpin(poi);

                        this.POIPreview.Add(poi);
                    }

                    // Redraws the map once all pushpins exist, then sorts, so that SortingId and
                    // the order match the chosen criterion.
                    this.UpdateMapAction();

                    this.UpdateSorting(this.SelectedSorting, this.IsSortOrderAscending);
                }

                // Refreshes the icons and both managers so entries the new results introduced can
                // appear in the selectors.
                POIIconManager.Current.RefreshAllIcons();

                POITypeManager.Current.Refresh();
                POICategoryManager.Current.Refresh();
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = Cursors.Arrow;

                MessageBoxEx.Show($"Failed to update the preview: {ex.Message}",
                    new object[] { Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Route search. With only user-placed points, each point is searched in turn. With
        /// calculated points, search centres every searchDistance km along the calculated line are
        /// searched in batches of five. Speed camera searches go to FindSpeedCamerasAlongRoute
        /// instead. Results are deduplicated against the preview, given the selected type and
        /// category, and added.
        /// </summary>
        private async void RunPowerSearch(RouteViewModel route, POIEntityType poiEntityType, int maxNumberOfSearchResults, double searchDistance, double searchRadius)
        {
            try
            {
                // Fewer than two route points leave no line to search along.
                if (route == null || route.RoutePoints?.Count < 2)
                {
                    return;
                }

                if (this.POIEntityType.CategoryId == "SpeedCamera")
                {
                    this.FindSpeedCamerasAlongRoute(route);
                    return;
                }

                Mouse.OverrideCursor = Cursors.Wait;

                this.POIPreview.Clear();

                this.UpdateMapAction();

                List<PoiViewModel> poisAlongTheRoute = new List<PoiViewModel>();
                // Without calculated points, the user's route points are searched directly and
                // synchronously, with no progress window and no fallback.
                if (!route.HasCalculatedPoints)
                {
                    foreach (EditGpxRoutePointViewModel routePoint in route.RoutePoints)
                    {
                        List<PoiViewModel> newPois = POIHelper.RunPowerSearch(this.MainViewModel, poiEntityType, routePoint.GetLocation(), searchRadius, maxNumberOfSearchResults);
                        if (newPois != null && newPois.Any())
                        {
                            poisAlongTheRoute.AddRange(newPois);
                        }
                    }
                }
                else
                {
                    try
                    {
                        List<Task> tasks = new List<Task>();
                        // Computing the centres recalculates the route metrics first, which is
                        // awaited.
                        List<GpxPoint> routePoints = await GetSearchCenterPoints(route, searchDistance);

                        // Each centre advances the progress twice, once before and once after its
                        // search, so the maximum is twice the centre count; 6 centres give 12
                        // steps.
                        ProgressInfoManager.Current.Open(this.View, 0, routePoints.Count * 2, 0, Properties.Resources.Progress_SearchingPOIsAlongTheRoute, null,
                            nameof(this.RunPowerSearch));

                        // BatchWithTail(5) yields groups of five centres, the last group holding
                        // the rest. Each group's tasks are started and awaited before the next
                        // group begins. The tasks list is not reset, so each await covers every
                        // task started so far.
                        foreach (IEnumerable<GpxPoint> batch in routePoints.BatchWithTail(5))
                        {
                            foreach (GpxPoint point in batch)
                            {
                                // Each task only hands its work to the main window's dispatcher
                                // with a synchronous Invoke. The searches therefore run one at a
                                // time on the UI thread, and poisAlongTheRoute is only touched
                                // there, while the pool thread waits for the call to finish.
                                Task t = new Task(() => this.MainViewModel.Parent.Dispatcher.Invoke(new Action(() =>
                                {
                                    ProgressInfoManager.Current.IncrementProgress(nameof(this.RunPowerSearch));
                                    // Once the progress window is cancelled, each remaining queued
                                    // delegate returns before searching.
                                    if (ProgressInfoManager.Current.IsCancellationRequested)
                                    {
                                        return;
                                    }

                                    List<PoiViewModel> newPois = POIHelper.RunPowerSearch(this.MainViewModel, poiEntityType, point.GetLocation(), searchRadius, maxNumberOfSearchResults);
                                    if (newPois != null && newPois.Any())
                                    {
                                        poisAlongTheRoute.AddRange(newPois);
                                    }
                                    else
                                    {
                                        //try to search for pois using next approach:
                                        //try to double the search distance step by step in case the first poi search didn't find relevant results
                                        List<GpxRoutePoint> calculatedPoints = route.CalculatedPoints.ToList();
                                        // When a centre finds nothing, points further along are
                                        // tried in steps of twice the radius, up to searchDistance
                                        // / (2 × radius) attempts. With a 20 km distance and a 5
                                        // km radius, searchCount is 2, so points 10 and 20 km past
                                        // the centre are tried. The first hit is kept and marked
                                        // as a fallback item.
                                        double searchCount = searchDistance / (searchRadius * 2);
                                        double searchDelta = 0;
                                        for (int i = 0; i < searchCount; i++)
                                        {
                                            searchDelta += searchRadius * 2;

                                            // Uses the first calculated point at or beyond the
                                            // target distance; when there is none, the route ends
                                            // first and the fallback stops. The centre's
                                            // DistanceFromStart has to have a value, since .Value
                                            // is read.
                                            GpxRoutePoint nextRoutePoint = calculatedPoints.FirstOrDefault(p => p.DistanceFromStart.HasValue && p.DistanceFromStart.Value >= point.DistanceFromStart.Value + searchDelta);
                                            if (nextRoutePoint == null)
                                            {
                                                break;
                                            }

                                            newPois = POIHelper.RunPowerSearch(this.MainViewModel, poiEntityType, nextRoutePoint.GetLocation(), searchRadius, maxNumberOfSearchResults);
                                            if (newPois != null && newPois.Any())
                                            {
                                                newPois.ForEach(p => p.IsPowerSearchFallbackItem = true);

                                                poisAlongTheRoute.AddRange(newPois);
                                                break;
                                            }
                                        }
                                    }

                                    ProgressInfoManager.Current.IncrementProgress(nameof(this.RunPowerSearch));
                                    if (ProgressInfoManager.Current.IsCancellationRequested)
                                    {
                                        return;
                                    }
                                })));

                                tasks.Add(t);
                                t.Start();
                            }

                            await Task.WhenAll(tasks);
                        }
                    }
                    finally
                    {
                        // The progress window closes however the batch loop ends, an exception
                        // included.
                        ProgressInfoManager.Current.Close(false, nameof(this.RunPowerSearch));
                    }
                }

                // A cancellation discards every collected result, so the preview, cleared above,
                // stays empty; the cursor is reset by finally.
                if (ProgressInfoManager.Current.IsCancellationRequested)
                {
                    return;
                }

                if (poisAlongTheRoute != null && poisAlongTheRoute.Any())
                {
                    foreach (PoiViewModel poi in poisAlongTheRoute)
                    {
                        // A result is skipped when a preview entry has the same name, the same
                        // address and a matching location. Each accepted result is added at once,
                        // so duplicates found by neighbouring centres are dropped too.
                        if (this.POIPreview.Any(p => p.Name == poi.Name && p.Address == poi.Address && p.Location.IsMatch(poi.Location)))
                        {
                            continue;
                        }
                        
                        // Unlike the rectangle search, this overwrites any type or category the
                        // search itself set.
                        if (this.POIType != null)
                        {
                            poi.POIType = this.POIType;
                        }
                        else
                        {
                            poi.POIType = new POIType() { Name = this.POIEntityType?.DisplayText };
                        }

                        if (this.POICategory != null)
                        {
                            poi.POICategory = this.POICategory;
                        }
                        else
                        {
                            poi.POICategory = new POICategory() { Name = this.POIEntityType?.DisplayText };
                        }

                        this.CreatePOIPushpin(poi);

                        this.POIPreview.Add(poi);
                    }

                    // Redraws and resorts once after all results are added, rather than per item.
                    this.UpdateMapAction();

                    this.UpdateSorting(this.SelectedSorting, this.IsSortOrderAscending);
                }

                POIIconManager.Current.RefreshAllIcons();

                POITypeManager.Current.Refresh();
                POICategoryManager.Current.Refresh();
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = Cursors.Arrow;

                MessageBoxEx.Show($"Failed to update the preview: {ex.Message}",
                    new object[] { Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Searches each valid track of the current track that has at least ten points, one track
        /// at a time, and merges the results, skipping any that Matches an entry already collected.
        /// A failure in one track is traced and the other tracks still run. The merged list is
        /// returned and not added to the preview.
        /// </summary>
        internal async Task<List<PoiViewModel>> FindPOIsAlongTrack(CurrentTrackViewModel currentTrack, POIEntityType poiEntityType, int maxNumberOfSearchResults, double searchDistance, double searchRadius)
        {
            // Fewer than two track points give null, so callers have to handle a null result as
            // well as an empty list.
            if (currentTrack == null || currentTrack.TrackPoints?.Count < 2)
            {
                return null;
            }

            List<PoiViewModel> poisAlongTheTrack = new List<PoiViewModel>();

            foreach (TrackViewModel track in currentTrack.TrackViewModels.Where(t => t?.IsValid == true && t.TrackPoints.Count >= 10))
            {
                try
                {
                    List<PoiViewModel> poiFoundList = await this.FindPOIsAlongTrack(track, poiEntityType, maxNumberOfSearchResults, searchDistance, searchRadius);
                    // A null list, returned by a cancelled or failed track search, adds nothing.
                    if (!poiFoundList.IsNullOrEmpty())
                    {
                        foreach (PoiViewModel poiFound in poiFoundList)
                        {
                            if (!poisAlongTheTrack.Any(p => p.Matches(poiFound)))
                            {
                                poisAlongTheTrack.Add(poiFound);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"{nameof(POIPowerSearchViewModel)}.{nameof(FindPOIsAlongTrack)} failed: {ex}", "Error");
                }
            }

            return poisAlongTheTrack;
        }

        /// <summary>
        /// Uses the same batched centre search and fallback as the route search, but over track
        /// points, with its progress named after this method. The results get the selected type and
        /// category, or placeholders, and pushpins, but are returned instead of being added to the
        /// preview. Null is returned for a short track, a cancellation or an exception.
        /// </summary>
        internal async Task<List<PoiViewModel>> FindPOIsAlongTrack(TrackViewModel track, POIEntityType poiEntityType, int maxNumberOfSearchResults, double searchDistance, double searchRadius)
        {
            try
            {
                if (track == null || track.TrackPoints?.Count < 2)
                {
                    return null;
                }

                Mouse.OverrideCursor = Cursors.Wait;

                List<PoiViewModel> poisAlongTheTrack = new List<PoiViewModel>();

                try
                {
                    List<Task> tasks = new List<Task>();
                    // Track metrics are computed on demand, so DistanceFromStart is available both
                    // for the centres and for the fallback.
                    List<GpxPoint> trackPoints = await GetSearchCenterPoints(track, searchDistance);

                    // Two progress steps per centre, as in the route search.
                    ProgressInfoManager.Current.Open(this.View, 0, trackPoints.Count * 2, 0, Properties.Resources.Progress_SearchingPOIsAlongTheTrack, null,
                        nameof(this.FindPOIsAlongTrack));

                    foreach (IEnumerable<GpxPoint> batch in trackPoints.BatchWithTail(5))
                    {
                        foreach (GpxPoint point in batch)
                        {
                            // As in the route search, the work is marshalled synchronously onto
                            // the UI thread, so poisAlongTheTrack is filled on one thread only.
                            Task t = new Task(() => this.MainViewModel.Parent.Dispatcher.Invoke(new Action(() =>
                            {
                                ProgressInfoManager.Current.IncrementProgress(nameof(this.FindPOIsAlongTrack));
                                if (ProgressInfoManager.Current.IsCancellationRequested)
                                {
                                    return;
                                }

                                List<PoiViewModel> newPois = POIHelper.RunPowerSearch(this.MainViewModel, poiEntityType, point.GetLocation(), searchRadius, maxNumberOfSearchResults);
                                if (newPois != null && newPois.Any())
                                {
                                    poisAlongTheTrack.AddRange(newPois);
                                }
                                else
                                {
                                    //try to search for pois using next approach:
                                    //try to double the search distance step by step in case the first poi search didn't find relevant results
                                    List<GpxTrackPoint> calculatedPoints = track.TrackPoints.ToList();
                                    // Here the fallback walks the track's own points, since a
                                    // track has no separate calculated line; the step is still
                                    // twice the radius.
                                    double searchCount = searchDistance / (searchRadius * 2);
                                    double searchDelta = 0;
                                    for (int i = 0; i < searchCount; i++)
                                    {
                                        searchDelta += searchRadius * 2;

                                        GpxTrackPoint nextRoutePoint = calculatedPoints.FirstOrDefault(p => p.DistanceFromStart.HasValue && p.DistanceFromStart.Value >= point.DistanceFromStart.Value + searchDelta);
                                        if (nextRoutePoint == null)
                                        {
                                            break;
                                        }

                                        newPois = POIHelper.RunPowerSearch(this.MainViewModel, poiEntityType, nextRoutePoint.GetLocation(), searchRadius, maxNumberOfSearchResults);
                                        if (newPois != null && newPois.Any())
                                        {
                                            newPois.ForEach(p => p.IsPowerSearchFallbackItem = true);

                                            poisAlongTheTrack.AddRange(newPois);
                                            break;
                                        }
                                    }
                                }

                                ProgressInfoManager.Current.IncrementProgress(nameof(this.FindPOIsAlongTrack));
                                if (ProgressInfoManager.Current.IsCancellationRequested)
                                {
                                    return;
                                }
                            })));

                            tasks.Add(t);
                            t.Start();
                        }

                        await Task.WhenAll(tasks);
                    }
                }
                finally
                {
                    ProgressInfoManager.Current.Close(false, nameof(this.FindPOIsAlongTrack));
                }

                // A cancellation returns null, which the caller treats as no result.
                if (ProgressInfoManager.Current.IsCancellationRequested)
                {
                    return null;
                }

                if (poisAlongTheTrack != null && poisAlongTheTrack.Any())
                {
                    foreach (PoiViewModel poi in poisAlongTheTrack)
                    {
                        // Skips results already shown in the preview. Accepted results are not
                        // added to the preview, so duplicates within this list remain;
                        // FindPOIsAlongTrack merges them afterwards by Matches.
                        if (this.POIPreview.Any(p => p.Name == poi.Name && p.Address == poi.Address && p.Location.IsMatch(poi.Location)))
                        {
                            continue;
                        }

                        if (this.POIType != null)
                        {
                            poi.POIType = this.POIType;
                        }
                        else
                        {
                            poi.POIType = new POIType() { Name = this.POIEntityType?.DisplayText };
                        }

                        if (this.POICategory != null)
                        {
                            poi.POICategory = this.POICategory;
                        }
                        else
                        {
                            poi.POICategory = new POICategory() { Name = this.POIEntityType?.DisplayText };
                        }

                        //update the pushpin template in POIPreview list
                        this.CreatePOIPushpin(poi);
                    }
                }

                POIIconManager.Current.RefreshAllIcons();

                POITypeManager.Current.Refresh();
                POICategoryManager.Current.Refresh();

                // The list holds the results that passed the preview check and also those skipped
                // by it; only the passing ones got a type, category and pushpin.
                return poisAlongTheTrack;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                Trace.WriteLine($"{nameof(POIPowerSearchViewModel)}.{nameof(this.FindPOIsAlongTrack)} failed: {ex}", "Error");
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }

            return null;
        }

        /// <summary>
        /// Returns route results instead of showing them. The search is the same as the route
        /// variant of RunPowerSearch, without its speed camera branch and without clearing the
        /// preview. The caller gets null for a short route, a cancellation or a failure.
        /// </summary>
        internal async Task<List<PoiViewModel>> FindPOIsAlongRoute(RouteViewModel route, POIEntityType poiEntityType, int maxNumberOfSearchResults,
            double searchDistance, double searchRadius)
        {
            try
            {
                if (route == null || route.RoutePoints?.Count < 2)
                {
                    return null;
                }

                Mouse.OverrideCursor = Cursors.Wait;

                List<PoiViewModel> poisAlongTheRoute = new List<PoiViewModel>();
                // Without calculated points, the user's route points are searched one after
                // another, without progress or fallback.
                if (!route.HasCalculatedPoints)
                {
                    foreach (EditGpxRoutePointViewModel routePoint in route.RoutePoints)
                    {
                        List<PoiViewModel> newPois = POIHelper.RunPowerSearch(this.MainViewModel, poiEntityType, routePoint.GetLocation(), searchRadius, maxNumberOfSearchResults);
                        if (newPois != null && newPois.Any())
                        {
                            poisAlongTheRoute.AddRange(newPois);
                        }
                    }
                }
                else
                {
                    try
                    {
                        List<Task> tasks = new List<Task>();
                        // Metrics are recalculated before the centres are chosen, so
                        // DistanceFromStart on the calculated points is current.
                        List<GpxPoint> routePoints = await GetSearchCenterPoints(route, searchDistance);

                        ProgressInfoManager.Current.Open(this.View, 0, routePoints.Count * 2, 0, Properties.Resources.Progress_SearchingPOIsAlongTheRoute, null,
                            nameof(this.FindPOIsAlongRoute));

                        foreach (IEnumerable<GpxPoint> batch in routePoints.BatchWithTail(5))
                        {
                            foreach (GpxPoint point in batch)
                            {
                                Task t = new Task(() => this.MainViewModel.Parent.Dispatcher.Invoke(new Action(() =>
                                {
                                    ProgressInfoManager.Current.IncrementProgress(nameof(this.FindPOIsAlongRoute));
                                    if (ProgressInfoManager.Current.IsCancellationRequested)
                                    {
                                        return;
                                    }

                                    List<PoiViewModel> newPois = POIHelper.RunPowerSearch(this.MainViewModel, poiEntityType, point.GetLocation(), searchRadius, maxNumberOfSearchResults);
                                    if (newPois != null && newPois.Any())
                                    {
                                        poisAlongTheRoute.AddRange(newPois);
                                    }
                                    else
                                    {
                                        //try to search for pois using next approach:
                                        //try to double the search distance step by step in case the first poi search didn't find relevant results
                                        List<GpxRoutePoint> calculatedPoints = route.CalculatedPoints.ToList();
                                        double searchCount = searchDistance / (searchRadius * 2);
                                        double searchDelta = 0;
                                        for (int i = 0; i < searchCount; i++)
                                        {
                                            searchDelta += searchRadius * 2;

                                            // As in the other variants, the fallback needs the
                                            // centre's DistanceFromStart, and it stops where the
                                            // calculated route ends.
                                            GpxRoutePoint nextRoutePoint = calculatedPoints.FirstOrDefault(p => p.DistanceFromStart.HasValue && p.DistanceFromStart.Value >= point.DistanceFromStart.Value + searchDelta);
                                            if (nextRoutePoint == null)
                                            {
                                                break;
                                            }

                                            newPois = POIHelper.RunPowerSearch(this.MainViewModel, poiEntityType, nextRoutePoint.GetLocation(), searchRadius, maxNumberOfSearchResults);
                                            if (newPois != null && newPois.Any())
                                            {
                                                newPois.ForEach(p => p.IsPowerSearchFallbackItem = true);

                                                poisAlongTheRoute.AddRange(newPois);
                                                break;
                                            }
                                        }
                                    }

                                    ProgressInfoManager.Current.IncrementProgress(nameof(this.FindPOIsAlongRoute));
                                    if (ProgressInfoManager.Current.IsCancellationRequested)
                                    {
                                        return;
                                    }
                                })));

                                tasks.Add(t);
                                t.Start();
                            }

                            await Task.WhenAll(tasks);
                        }
                    }
                    finally
                    {
                        ProgressInfoManager.Current.Close(false, nameof(this.FindPOIsAlongRoute));
                    }
                }

                if (ProgressInfoManager.Current.IsCancellationRequested)
                {
                    return null;
                }

                if (poisAlongTheRoute != null && poisAlongTheRoute.Any())
                {
                    foreach (PoiViewModel poi in poisAlongTheRoute)
                    {
                        // Results already in the preview get no type, category or pushpin, but
                        // they stay in the returned list.
                        if (this.POIPreview.Any(p => p.Name == poi.Name && p.Address == poi.Address && p.Location.IsMatch(poi.Location)))
                        {
                            continue;
                        }
                        
                        if (this.POIType != null)
                        {
                            poi.POIType = this.POIType;
                        }
                        else
                        {
                            poi.POIType = new POIType() { Name = this.POIEntityType?.DisplayText };
                        }

                        if (this.POICategory != null)
                        {
                            poi.POICategory = this.POICategory;
                        }
                        else
                        {
                            poi.POICategory = new POICategory() { Name = this.POIEntityType?.DisplayText };
                        }

                        //update the pushpin template in POIPreview list
                        this.CreatePOIPushpin(poi);
                    }
                }
                
                POIIconManager.Current.RefreshAllIcons();

                POITypeManager.Current.Refresh();
                POICategoryManager.Current.Refresh();

                return poisAlongTheRoute;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                Trace.WriteLine($"{nameof(POIPowerSearchViewModel)}.{nameof(this.FindPOIsAlongRoute)} failed: {ex}", "Error");
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }

            return null;
        }

        /// <summary>
        /// Needs calculated points, because candidates are filtered by their distance to them. A
        /// single query over the route's bounding rectangle replaces the per-centre searches, with
        /// 5000 as its last argument. The progress window is sized for three steps but is only
        /// opened and closed here.
        /// </summary>
        private void FindSpeedCamerasAlongRoute(RouteViewModel route)
        {
            try
            {
                if (route == null || route.RoutePoints?.Count < 2 || !route.HasCalculatedPoints)
                {
                    return;
                }

                Mouse.OverrideCursor = Cursors.Wait;

                this.POIPreview.Clear();

                this.UpdateMapAction();

                ProgressInfoManager.Current.Open(this.View, 0, 3, 0, DorsaTia.Properties.Resources.Progress_SearchingPOIsAlongTheRoute, null,
                    nameof(this.FindSpeedCamerasAlongRoute));

                //search along map bounds
                LocationRect bounds = new LocationRect();
                // The route's bounds become the search rectangle for the query.
                bounds.FromGpxBounds(route.GetBounds());

                // The query string selects relations of type enforcement whose enforcement kind is
                // maxspeed.
                List<PoiViewModel> newPois = POIHelper.RunPowerSearchOSM(MainViewModel.Current, "relation[\"type\"=\"enforcement\"][\"enforcement\"=\"maxspeed\"]", bounds, 5000);
                if (!newPois.IsNullOrEmpty())
                {
                    foreach (PoiViewModel poi in newPois)
                    {
                        if (this.POIPreview.Any(p => p.Name == poi.Name && p.Address == poi.Address && p.Location.IsMatch(poi.Location)))
                        {
                            continue;
                        }

                        //filter by distance to calculated route as there can be a lot of unrelated speed camera around 
                        if (route != null)
                        {
                            // Hits in the bounding box can lie far from the route, so only those
                            // within 0.1 of some calculated point, in the units GetDistanceFrom
                            // returns, are kept. The distance is measured to the nearest point,
                            // not to the segments between points.
                            double distance = this.GetMinDistanceToRoute(poi, route);
                            if (distance > 0.1)
                            {
                                continue;
                            }
                        }

                        if (this.POIType != null)
                        {
                            poi.POIType = this.POIType;
                        }
                        else
                        {
                            // Without a selection, both placeholders carry the localised speed
                            // camera name instead of the entity type's display text.
                            poi.POIType = new POIType() { Name = Properties.Resources.POIEntityType_SpeedCamera };
                        }

                        if (this.POICategory != null)
                        {
                            poi.POICategory = this.POICategory;
                        }
                        else
                        {
                            poi.POICategory = new POICategory() { Name = Properties.Resources.POIEntityType_SpeedCamera };
                        }
                        
                        //update the pushpin template in POIPreview list if already defined
                        this.CreatePOIPushpin(poi);

                        this.POIPreview.Add(poi);
                    }

                    this.UpdateMapAction();

                    this.UpdateSorting(this.SelectedSorting, this.IsSortOrderAscending);
                }

                POIIconManager.Current.RefreshAllIcons();

                POITypeManager.Current.Refresh();
                POICategoryManager.Current.Refresh();
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = Cursors.Arrow;

                MessageBoxEx.Show($"Failed to update the preview: {ex.Message}",
                    new object[] { Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                // Closes the progress window on every path, the early return before it was opened
                // included.
                ProgressInfoManager.Current.Close(false, nameof(this.FindSpeedCamerasAlongRoute));
            }
        }

        /// <summary>
        /// Variant that returns candidates instead of filling the preview. It passes 1000 as the
        /// last argument, removes candidates farther than 0.1 from the route, and labels the rest
        /// with an "OSM" type and a speed camera category that has its own thumbnail name. It
        /// returns null for a route it cannot use; on failure the message is shown and the list
        /// built so far is returned.
        /// </summary>
        internal List<PoiViewModel> TryFindSpeedCamerasAlongRoute(RouteViewModel route)
        {
            List<PoiViewModel> newPois = new List<PoiViewModel>();
            try
            {
                if (route == null || route.RoutePoints?.Count < 2 || !route.HasCalculatedPoints)
                {
                    return null;
                }

                Mouse.OverrideCursor = Cursors.Wait;

                //search along map bounds
                LocationRect bounds = new LocationRect();
                bounds.FromGpxBounds(route.GetBounds());

                newPois = POIHelper.RunPowerSearchOSM(MainViewModel.Current, "relation[\"type\"=\"enforcement\"][\"enforcement\"=\"maxspeed\"]", bounds, 1000);
                if (!newPois.IsNullOrEmpty())
                {
                    // Iterates a copy, so Remove on newPois does not disturb the loop. Entries
                    // already in the preview stay in the list without a type or category.
                    foreach (PoiViewModel poi in newPois.ToList())
                    {
                        if (this.POIPreview.Any(p => p.Name == poi.Name && p.Address == poi.Address && p.Location.IsMatch(poi.Location)))
                        {
                            continue;
                        }

                        //filter by distance to calculated route as there can be a lot of unrelated speed camera around 
                        if (route != null)
                        {
                            double distance = this.GetMinDistanceToRoute(poi, route);
                            if (distance > 0.1)
                            {
                                newPois.Remove(poi);
                            }
                            else
                            {
                                poi.POIType = new POIType()
                                { 
                                    Name = "OSM"
                                };

                                poi.POICategory = new POICategory()
                                {
                                    Name = DorsaTia.Properties.Resources.POIEntityType_SpeedCamera,
                                    ThumbnailName = "speed-camera.png"
                                };
                            }
                        }
                    }
                }

                POITypeManager.Current.Refresh();
                POICategoryManager.Current.Refresh();

                Mouse.OverrideCursor = Cursors.Arrow;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = Cursors.Arrow;

                MessageBoxEx.Show($"Failed to update the preview: {ex.Message}",new object[] { Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }

            return newPois;
        }

        /// <summary>
        /// Picks one centre every searchDistance km of track distance, plus the last track point.
        /// For 47 km and 10 km, searchCount = ceil(4.7) = 5, so the first points at or beyond 0,
        /// 10, 20, 30 and 40 km are taken, then the end point: six centres. track.Distance has to
        /// have a value once metrics exist.
        /// </summary>
        private static async Task<List<GpxPoint>> GetSearchCenterPoints(TrackViewModel track, double searchDistance)
        {
            List<GpxPoint> points = new List<GpxPoint>();

            if (!track.HasTrackMetrics)
            {
                await track.CalculateMetrics();
            }

            //calculate search radius based on given search distance in kilometers
            int searchCount = (int)Math.Ceiling(track.Distance.Value / searchDistance);

            //search along given distance interval
            double delta = 0;
            for (int i = 0; i < searchCount; i++)
            {
                // Points without a DistanceFromStart never match the comparison, and a delta past
                // the track's end finds nothing and adds no centre.
                GpxTrackPoint point = track.TrackPoints.FirstOrDefault(p => p.DistanceFromStart >= delta);
                if (point != null)
                {
                    points.Add(point.Clone());
                }

                delta += searchDistance;
            }

            points.Add(track.TrackPoints.Last().Clone());

            return points;
        }

        /// <summary>
        /// Same spacing as the track variant, but the route metrics are always recalculated first.
        /// Centres come from the calculated points, while the final centre is the last user route
        /// point.
        /// </summary>
        private static async Task<List<GpxPoint>> GetSearchCenterPoints(RouteViewModel route, double searchDistance)
        {
            List<GpxPoint> points = new List<GpxPoint>();

            // Awaited so that route.Distance and the DistanceFromStart values used below are
            // current.
            await RouteHelper.CalculateRouteMetricsAsync(route, true);

            //calculate search radius based on given search distance in kilometers
            int searchCount = (int)Math.Ceiling(route.Distance / searchDistance);

            //search along given distance interval
            double delta = 0;
            for (int i = 0; i < searchCount; i++)
            {
                GpxRoutePoint point = route.CalculatedPoints.FirstOrDefault(p => p.DistanceFromStart >= delta);
                if (point != null)
                {
                    points.Add(point.Clone());
                }

                delta += searchDistance;
            }

            points.Add(route.RoutePoints.Last().RoutePoint.Clone());

            return points;
        }

        /// <summary>
        /// Track search that samples the track's point list instead of stepping by distance,
        /// starting every task at once and awaiting them together. There is no batching, no
        /// fallback and no duplicate check here, and all results are added to the preview with the
        /// selected type and category, or placeholders.
        /// </summary>
        private async void RunPowerSearch(CurrentTrackViewModel track, POIEntityType poiEntityType, int maxNumberOfSearchResults, double searchDistance, double searchRadius)
        {
            try
            {
                if (track == null || !track.IsValid)
                {
                    return;
                }

                Mouse.OverrideCursor = Cursors.Wait;

                this.POIPreview.Clear();

                this.UpdateMapAction();

                List<PoiViewModel> poisAlongTheRoute = new List<PoiViewModel>();
                try
                {
                    //calculate search radius based on given parameter
                    double trackPointsCountOfSearchRadius = Math.Ceiling(track.TrackPoints.Count() / (track.Distance / searchDistance));     //average track points count per search distance 
                    // The stride is the average number of points per searchDistance: 1000 points
                    // over 50 km with a 10 km distance give 1000 / (50 / 10) = 200, so GetNth is
                    // asked for every 200th point.
                    List<GpxTrackPoint> trackPoints = track.TrackPoints.GetNth((int)trackPointsCountOfSearchRadius).ToList();
                    // An empty sample returns early, before a progress window is opened; the outer
                    // finally still closes it and resets the cursor.
                    if (trackPoints == null || !trackPoints.Any())
                    {
                        return;
                    }
                     
                    ProgressInfoManager.Current.Open(this.View, 0, trackPoints.Count * 2, 0, Properties.Resources.Progress_SearchingPOIsAlongTheTrack, null,
                        nameof(this.RunPowerSearch));

                    List<Task> tasks = new List<Task>();
                    foreach (GpxTrackPoint point in trackPoints)
                    {
                        Task t = new Task(() => this.MainViewModel.Parent.Dispatcher.Invoke(new Action(() =>
                        {
                            ProgressInfoManager.Current.IncrementProgress(nameof(this.RunPowerSearch));
                            if (ProgressInfoManager.Current.IsCancellationRequested)
                            {
                                // A cancelled search resets the cursor at once, and the remaining
                                // delegates return before searching.
                                Mouse.OverrideCursor = Cursors.Arrow;
                                return;
                            }

                            List<PoiViewModel> newPois = POIHelper.RunPowerSearch(this.MainViewModel, poiEntityType, point.GetLocation(), searchRadius, maxNumberOfSearchResults);
                            if (newPois != null && newPois.Any())
                            {
                                poisAlongTheRoute.AddRange(newPois);
                            }

                            ProgressInfoManager.Current.IncrementProgress(nameof(this.RunPowerSearch));
                        })));

                        tasks.Add(t);
                        t.Start();
                    }

                    await Task.WhenAll(tasks);
                }
                finally
                {
                    ProgressInfoManager.Current.Close(false, nameof(this.RunPowerSearch));
                }

                // After a cancellation nothing is added, so the preview stays cleared.
                if (ProgressInfoManager.Current.IsCancellationRequested)
                {
                    return;
                }

                if (poisAlongTheRoute != null && poisAlongTheRoute.Any())
                {
                    foreach (PoiViewModel poi in poisAlongTheRoute)
                    {                        
                        if (this.POIType != null)
                        {
                            poi.POIType = this.POIType;
                        }
                        else
                        {
                            poi.POIType = new POIType() { Name = this.POIEntityType?.DisplayText };
                        }

                        if (this.POICategory != null)
                        {
                            poi.POICategory = this.POICategory;
                        }
                        else
                        {
                            poi.POICategory = new POICategory() { Name = this.POIEntityType?.DisplayText };
                        }

                        //update the pushpin template in POIPreview list
                        this.CreatePOIPushpin(poi);

                        this.POIPreview.Add(poi);
                    }

                    this.UpdateMapAction();

                    this.UpdateSorting(this.SelectedSorting, this.IsSortOrderAscending);
                }
                
                POIIconManager.Current.RefreshAllIcons();

                POITypeManager.Current.Refresh();
                POICategoryManager.Current.Refresh();
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = Cursors.Arrow;

                MessageBoxEx.Show($"Failed to update the preview: {ex.Message}",
                    new object[] { Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// The icon comes from the currently selected category, or else from the selected type, not
        /// from the POI's own category or type; with neither selected, Thumbnail may stay null. A
        /// new Pushpin replaces any earlier one, and its DataContext wraps this view model and the
        /// POI for the template's bindings.
        /// </summary>
        private void CreatePOIPushpin(PoiViewModel poi)
        {
            poi.Thumbnail = POIIconManager.Current.TryGetCategoryIcon(this.POICategory);
            if (poi.Thumbnail == null)
            {
                poi.Thumbnail = POIIconManager.Current.TryGetTypeIcon(this.POIType);
            }
            
            // FindResource throws when the key cannot be found, so the template has to be
            // reachable from the main window's resources.
            ControlTemplate pushpinTemplate = (ControlTemplate)this.MainViewModel.Parent.FindResource(POIPowerSearchViewModel.PoiPowerSearchResultPushpinTemplate);

            //add selected poi 
            poi.Pushpin = new Pushpin();
            poi.Pushpin.Template = pushpinTemplate;
            poi.Pushpin.ClipToBounds = true;
            poi.Pushpin.Location = poi.Location;
            poi.Pushpin.DataContext = new POIPowerSearchResultItemViewModel(this, poi);
        }

        public ICommand StartImportCommand =>
            this.startImportCommand ?? (this.startImportCommand = new CommandHandler(() => this.ExecuteStartImportCommand(), () => true));

        /// <summary>
        /// Imports the whole preview into the database in order, with progress and cancellation. It
        /// can fill in type and category text, append custom hash tags and fetch street-side images
        /// along the way. Afterwards temporary types and categories are dropped, the managers
        /// refresh and the database view is told to reload.
        /// </summary>
        private void ExecuteStartImportCommand()
        {
            try
            {
                // The window stays disabled until finally turns it back on, on every exit.
                this.IsViewEnabled = false;

                int progress = 0;
                int total = this.POIPreview.Count;

                ProgressInfoManager.Current.Open(this.View ?? this.MainViewModel.Parent, 0, total, 0, Properties.Resources.Progress_ProcessingPOI, null,
                    nameof(this.ExecuteStartImportCommand));

                // Hash tags on every preview item are cleared first, so running the import twice
                // does not append the custom tags twice.
                this.POIPreview.ToList().ForEach(p => p.HashTags = null);

                foreach (PoiViewModel poi in this.POIPreview)
                {
                    // The progress text counts from zero: three POIs show 0/3, 1/3 and 2/3.
                    // Cancelling stops before the next POI is imported.
                    ProgressInfoManager.Current.ReportProgress($"{DorsaTia.Properties.Resources.Progress_ProcessingPOI} {progress++}/{total}", nameof(this.ExecuteStartImportCommand));
                    if (ProgressInfoManager.Current.IsCancellationRequested)
                    {
                        break;
                    }

                    // Type and category text are filled from the selection only when the POI has
                    // neither text nor object for them.
                    if (string.IsNullOrEmpty(poi.Type) && poi.POIType == null)
                    {
                        poi.Type = this.POIType?.Name;
                    }

                    if (string.IsNullOrEmpty(poi.Category) && poi.POICategory == null)
                    {
                        poi.Category = this.POICategory?.Name;
                    }

                    if (!string.IsNullOrEmpty(this.CustomHashtags))
                    {
                        List<string> customTags = this.CustomHashtags.ParseHashTags();
                        if (customTags != null && customTags.Any())
                        {
                            // HashTags was cleared above, so the result is a space followed by the
                            // parsed tags.
                            poi.HashTags = poi.HashTags + " " + customTags.GetHashTagsString();
                        }
                    }

                    if (this.IsFindStreetSideImagesEnabled)
                    {
                        //don't overwrite existing poi attachments
                        if (!DatabaseFileHelper.Exists(DatabaseFileKind.POI, poi.Attachment))
                        {
                            // The image file is named after the POI's GUID with a .jpg extension,
                            // and an existing attachment file is never replaced. The website field
                            // is reused to carry the image's base URL, and it is cleared when no
                            // file was written.
                            string pathname = DatabaseFileHelper.GetPathForNewFile(DatabaseFileKind.POI, poi.GUID + ".jpg");

                            string baseUrl = StreetSideImageHelper.TryFindStreetSideImage(poi.Location, pathname, 1, 0, 0);
                            if (File.Exists(pathname))
                            {
                                poi.Attachment = DatabaseFileHelper.ToAttachmentValue(pathname);
                                poi.WebSite = baseUrl;  //use Website property to display the street side url
                            }
                            else
                            {
                                poi.WebSite = null;
                            }
                        }
                    }

                    // Imported whether or not an image was found.
                    POIHelper.ImportPOI(poi, this.MainViewModel.DB);
                }

                POIIconManager.Current.RefreshAllIcons();

                // Temporary types and categories are dropped only after every POI has been
                // imported.
                POITypeManager.Current.ClearTemporaryItems();
                POICategoryManager.Current.ClearTemporaryItems();

                POITypeManager.Current.Refresh();
                POICategoryManager.Current.Refresh();

                OnPropertyChanged(nameof(this.POITypes));
                OnPropertyChanged(nameof(this.POICategories));

                Messenger.Default.Send(new RefreshDatabaseViewMessage());
            }
            catch (Exception ex)
            {
                // Closes the progress window before the error message so it does not stay over the
                // dialog; finally closes it again.
                ProgressInfoManager.Current.Close(false, nameof(this.ExecuteStartImportCommand));

                MessageBoxEx.Show($"Failed to update the preview: {ex.Message}",
                    new object[] { Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(this.ExecuteStartImportCommand));

                this.IsViewEnabled = true;
            }
        }

        public ICommand CloseCommand =>
            this.closeCommand ?? (this.closeCommand = new CommandHandler(() => this.ExecuteCloseCommand(), () => true));

        private void ExecuteCloseCommand()
        {
            // Invokes the view's close callback, which has to be set.
            this.CloseAction();
        }

        public ICommand PreviewPOICommand =>
            this.previewPOICommand ?? (this.previewPOICommand = new CommandHandler((poi) => ExecutePreviewPOICommand((PoiViewModel)poi), () => true));

        /// <summary>
        /// Opens a web map search for the POI's location text in the modal browser. The command
        /// parameter has to be a PoiViewModel.
        /// </summary>
        private void ExecutePreviewPOICommand(PoiViewModel poi)
        {
            try
            {
                string queryUrl = "https://maps.google.com/?q=" + poi.LocationDisplayText;
                ModalBrowserView2.NavigateTo("POI: " + poi.Name + " " + poi.LocationDisplayText, queryUrl, false, true, false, nameof(POIPowerSearchViewModel));
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show($"Failed to preview the selected poi: {ex.Message}",
                    new object[] { Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }
        }

        public ICommand ImportPOICommand =>
            this.importPOICommand ?? (this.importPOICommand = new CommandHandler((poi) => ExecuteImportPOICommand((PoiViewModel)poi), () => true));

        /// <summary>
        /// Imports a single item: it is written to the database, removed from the preview by GUID,
        /// and the map and managers refresh. If the database now holds a POI with that GUID, it is
        /// opened and the database view reloads. POI display on the main map is switched on either
        /// way.
        /// </summary>
        private void ExecuteImportPOICommand(PoiViewModel poi)
        {
            try
            {
                POIHelper.ImportPOI(poi, this.MainViewModel.DB);

                PoiViewModel matchingPoi = this.POIPreview.FirstOrDefault(p => p.GUID == poi.GUID);
                
                this.POIPreview.Remove(matchingPoi);
                
                this.UpdateMapAction();

                POIIconManager.Current.RefreshAllIcons();

                POITypeManager.Current.Refresh();
                POICategoryManager.Current.Refresh();
                
                var createdPoi = this.MainViewModel.DB.POIs.FirstOrDefault(p => p.GUID == poi.GUID);
                if (createdPoi != null)
                {
                    Messenger.Default.Send(new OpenPOIFromDatabaseMessage(createdPoi, true));
                    Messenger.Default.Send(new RefreshDatabaseViewMessage());
                }

                //display the imported poi on main map
                this.MainViewModel.IsPOIsVisible = true;
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show($"Failed to import the selected poi: {ex.Message}",
                    new object[] { Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }
        }

        public ICommand DeletePOICommand =>
            this.deletePOICommand ?? (this.deletePOICommand = new CommandHandler((poi) => ExecuteDeletePOICommand((PoiViewModel)poi), () => true));

        /// <summary>
        /// Removes the item from the preview only, not from the database. A GUID with no match
        /// passes null to Remove, which finds nothing and changes nothing.
        /// </summary>
        private void ExecuteDeletePOICommand(PoiViewModel poi)
        {
            try
            {
                //remove selected poi 
                PoiViewModel matchingPoi = this.POIPreview.FirstOrDefault(p => p.GUID == poi.GUID);

                this.POIPreview.Remove(matchingPoi);

                this.UpdateMapAction();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show($"Failed to remove the selected poi: {ex.Message}",
                    new object[] { Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }
        }

        public ICommand CreatePOITypeCommand =>
           this.createPOITypeCommand ??
           (this.createPOITypeCommand = new CommandHandler((importFile) => ExecuteCreatePOITypeCommand((ImportFile)importFile), () => true));

        /// <summary>
        /// Names a new type after a file: the thumbnail's file name when that file exists,
        /// otherwise the import file's name. A thumbnail at icons\fuel.png gives "fuel", which goes
        /// through CapitalizeFirstLetter; an existing type with that name is reused. The icon is
        /// registered only when the thumbnail exists and HasThumbnail is set.
        /// </summary>
        private void ExecuteCreatePOITypeCommand(ImportFile importFile)
        {
            try
            {
                if (importFile != null && 
                    File.Exists(importFile.Thumbnail))
                {
                    string typeName = Path.GetFileNameWithoutExtension(importFile.Thumbnail);
                    POIType type = POITypeManager.Current.GetItemAddIfNotExists(typeName.CapitalizeFirstLetter());
                    if (type != null && importFile.HasThumbnail)
                    {
                        POIIconManager.Current.AddIcon(type, importFile.Thumbnail);
                    }
                }
                else if (importFile != null)
                {
                    string typeName = Path.GetFileNameWithoutExtension(importFile.Pathname);
                    POITypeManager.Current.GetItemAddIfNotExists(typeName.CapitalizeFirstLetter());
                }

                //show created item
                this.RefreshPOITypeList();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show($"Failed to create POI-Type from filename: {ex.Message}",
                 new object[] { Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }
        }

        public ICommand CreatePOICategoryCommand =>
            this.createPOICategoryCommand ??
            (this.createPOICategoryCommand = new CommandHandler((importFile) => ExecuteCreatePOICategoryCommand((ImportFile)importFile), () => true));

        /// <summary>
        /// Same file-name rule as for types, applied to categories. A null import file creates
        /// nothing, but the list is reloaded anyway.
        /// </summary>
        private void ExecuteCreatePOICategoryCommand(ImportFile importFile)
        {
            try
            {
                if (importFile != null && 
                    File.Exists(importFile.Thumbnail))
                {
                    string categoryName = Path.GetFileNameWithoutExtension(importFile.Thumbnail);
                    POICategory category = POICategoryManager.Current.GetItemAddIfNotExists(categoryName.CapitalizeFirstLetter());
                    if (category != null && importFile.HasThumbnail)
                    {
                        POIIconManager.Current.AddIcon(category, importFile.Thumbnail);
                    }
                }
                else if (importFile != null)
                {
                    string categoryName = Path.GetFileNameWithoutExtension(importFile.Pathname);
                    POICategoryManager.Current.GetItemAddIfNotExists(categoryName.CapitalizeFirstLetter());
                }

                //show created item
                this.RefreshPOICategoryList();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show($"Failed to create POI-Category from filename: {ex.Message}",
                 new object[] { Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }
        }

        public ICommand EditPOITypeCommand =>
         this.editPOITypeCommand ?? (this.editPOITypeCommand = new CommandHandler(() => this.ExecuteEditPOITypeCommand(), () => true));

        /// <summary>
        /// Opens the type editor as a modal dialog over this window and reloads the list
        /// afterwards, whatever the dialog result.
        /// </summary>
        private void ExecuteEditPOITypeCommand()
        {
            POITypeEditViewModel viewModel = new POITypeEditViewModel(MainViewModel.Current);

            POITypeEditView view = new POITypeEditView() { Owner = this.View, DataContext = viewModel };
            view.ShowDialog();

            this.RefreshPOITypeList();
            OnPropertyChanged(nameof(this.POITypes));
        }

        /// <summary>
        /// Reloads the types and restores the earlier selection by Name, not by reference, skipping
        /// null entries. When that name is gone, the selection stays null. A restored type also
        /// gets its thumbnail refreshed.
        /// </summary>
        private void RefreshPOITypeList()
        {
            POIType selectedType = this.POIType;

            this.POITypes.Clear();
            this.poiTypes = null;
            OnPropertyChanged(nameof(this.POITypes));

            //reset selection
            this.POIType = null;

            //show created item
            if (this.POITypes != null && this.POITypes.Any() &&
                selectedType != null && this.POITypes.ToList().Any(t => t != null && t.Name == selectedType.Name))
            {
                this.POIType = this.POITypes.FirstOrDefault(t => t != null && t.Name == selectedType.Name);
                this.POIType?.RefreshThumbnail();
            }
        }

        public ICommand EditPOICategoryCommand =>
                 this.editPOICategoryCommand ?? (this.editPOICategoryCommand = new CommandHandler(() => this.ExecuteEditCategoryCommand(), () => true));

        /// <summary>
        /// Opens the category editor as a modal dialog and reloads the categories afterwards,
        /// whatever the dialog result.
        /// </summary>
        private void ExecuteEditCategoryCommand()
        {
            POICategoryEditViewModel viewModel = new POICategoryEditViewModel(MainViewModel.Current);

            POICategoryEditView view = new POICategoryEditView() { Owner = this.View, DataContext = viewModel };
            view.ShowDialog();

            this.RefreshPOICategoryList();
            OnPropertyChanged(nameof(this.POICategories));
        }

        /// <summary>
        /// Same reload and reselect-by-name logic as RefreshPOITypeList, applied to categories.
        /// </summary>
        private void RefreshPOICategoryList()
        {
            POICategory selectedCategory = this.POICategory;

            this.POICategories.Clear();
            this.poiCategories = null;
            OnPropertyChanged(nameof(this.POICategories));

            //reset selection
            this.POICategory = null;

            //show created item
            if (this.POICategories != null && this.POICategories.Any() &&
                selectedCategory != null && this.POICategories.ToList().Any(c => c != null && c.Name == selectedCategory.Name))
            {
                this.POICategory = this.POICategories.FirstOrDefault(c => c != null && c.Name == selectedCategory.Name);
                this.POICategory?.RefreshThumbnail();
            }
        }

        public ICommand OpenLocationCommand =>
           this.openLocationCommand ?? (this.openLocationCommand = new CommandHandler((poi) => ExecuteOpenLocationCommand((PoiViewModel)poi), () => true));

        /// <summary>
        /// Builds a street-level map URL from the POI's coordinates and opens it in the modal
        /// browser. The title joins type, name and category, each followed by " - " and left out
        /// when empty. A null POI or an invalid location does nothing.
        /// </summary>
        private void ExecuteOpenLocationCommand(PoiViewModel poi)
        {
            try
            {
                //open a browser window with givne poi location
                if (poi != null)
                {
                    if (poi.Location.IsValid())
                    {
                        string type = !string.IsNullOrEmpty(poi.Type) ? poi.Type + " - " : "";
                        string name = !string.IsNullOrEmpty(poi.Name) ? poi.Name + " - " : "";
                        string category = !string.IsNullOrEmpty(poi.Category) ? poi.Category + " - " : "";

                        //format coordinates using the invariant culture
                        string coordinates =
                            poi.Location.Latitude.ToString("0,0.000000", CultureInfo.InvariantCulture) + "," +
                            poi.Location.Longitude.ToString("0,0.000000", CultureInfo.InvariantCulture);

                        // Coordinates use the invariant culture so the decimal point is always
                        // '.'. The "0,0.000000" pattern gives six decimals and at least two
                        // integer digits: 48.1234567 becomes 48.123457, and 7.5 becomes 07.500000.
                        string queryUrl = "https://maps.google.com?cbll=" + coordinates + "&cbp=11,0,0,0,0&layer=c";

                        ModalBrowserView2.NavigateTo("POI: " + type + name + category + poi.Location.ToFormattedString(), queryUrl, false, false, false, nameof(POIPowerSearchViewModel));
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show($"Failed to open the location: {ex.Message}",
                    new object[] { Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }
        }

        public POIPowerSearchPopupViewModel POIPowerSearchPopupViewModel
        {
            get
            {
                // Created on first use with a reference back to this view model, then reused for
                // every popup.
                if (this.poiPowerSearchPopupViewModel == null)
                {
                    this.poiPowerSearchPopupViewModel = new POIPowerSearchPopupViewModel(this);
                }

                return this.poiPowerSearchPopupViewModel;
            }
        }
        
        /// <summary>
        /// Selects the matching preview item without moving the map, then opens the popup for the
        /// passed POI. A POI that is not in the preview does nothing. The finally turns recentring
        /// back on even if the selection change throws.
        /// </summary>
        public void ShowPOIDetailsPopup(PoiViewModel poi)
        {
            PoiViewModel matchingPoi = this.POIPreview.FirstOrDefault(p => p.GUID == poi.GUID);
            if (matchingPoi != null)
            {
                try
                {
                    this.IsSetMapCenterEnabled = false;
                    this.SelectedPOIItem = matchingPoi;
                }
                finally
                {
                    this.IsSetMapCenterEnabled = true;
                }
                
                this.POIPowerSearchPopupViewModel.POI = poi;
                this.POIPowerSearchPopupViewModel.IsPopupOpen = true;
            }
        }

        public ICommand ShowOnlineHelpCommand =>
            this.showOnlineHelpCommand ?? (this.showOnlineHelpCommand = new CommandHandler(() => this.ExecuteShowOnlineHelpCommand(), () => true));

        private void ExecuteShowOnlineHelpCommand()
        {
            //display the online help START page
            HelpManager.DisplayHelpTopic(@"https://www.help-site.example/poi-powersearch");
        }

        /// <summary>
        /// Enabled only outside full screen, while the reset command is enabled only inside it, so
        /// exactly one of the two is available at a time.
        /// </summary>
        public ICommand SetMapFullScreenCommand =>
           this.setMapFullScreenCommand ?? (this.setMapFullScreenCommand = new CommandHandler(() => this.ExecuteSetMapFullScreenCommand(), () => !this.IsMapFullscreen));

        private void ExecuteSetMapFullScreenCommand()
        {
            this.IsMapFullscreen = true;
        }

        public ICommand ResetMapFullScreenCommand =>
           this.resetMapFullScreenCommand ?? (this.resetMapFullScreenCommand = new CommandHandler(() => ExecuteResetMapFullScreenCommand(), () => this.IsMapFullscreen));

        private void ExecuteResetMapFullScreenCommand()
        {
            this.IsMapFullscreen = false;
        }

        #endregion

        #region Sorting properties

        /// <summary>
        /// Get the available sort options
        /// </summary>
        public Dictionary<POISortingCriteriaEnum, string> SortingCriterias
        {
            // With along-track-or-route mode on and a track or route present, a valid current
            // track gives the track set and anything else the route set. Otherwise the
            // radius-search set is returned. RefreshSortingCriterias reads this after a mode
            // change.
            get
            {
                //return sort options corresponding to current search mode
                if (this.IsSearchAlongTrackOrRouteEnabled && this.HasTrackOrRoute)
                {
                    if (this.MainViewModel.IsCurrentTrackValid)
                    {
                        return POISortingCriteria.AlongTrack;
                    }

                    return POISortingCriteria.AlongRoute;
                }

                return POISortingCriteria.RadiusSearch;
            }
        }

        /// <summary>
        /// Get/set the selected sorting index
        /// </summary>
        public POISortingCriteriaEnum SelectedSorting
        {
            // Stored as an int in the SelectedRouteSortingCriteria setting. Every assignment
            // raises the name, even without a change, and the override then resorts the preview.
            get => (POISortingCriteriaEnum)Settings.Default.SelectedRouteSortingCriteria;
            set
            {
                Settings.Default.SelectedRouteSortingCriteria = (int)value;
                OnPropertyChanged(nameof(this.SelectedSorting));
            }
        }

        /// <summary>
        /// Use custom setting to show ascending order descending order
        /// </summary>
        public bool IsSortOrderAscending
        {
            // Not persisted and false at start, so sorting runs descending until the user toggles
            // it or a track or route search sets it to true.
            get => this.isSortOrderAscending;
            set => this.SetProperty(ref this.isSortOrderAscending, value);
        }

        public ICommand SortPreviewCommand =>
            this.sortPreviewCommand ?? (this.sortPreviewCommand = new CommandHandler((direction) => ExecuteSortPreviewCommand((string)direction), () => true));

        private void ExecuteSortPreviewCommand(string direction)
        {
            // Each invocation flips the direction and resorts the current preview at once.
            this.IsSortOrderAscending = !this.IsSortOrderAscending;

            this.UpdateSorting(this.SelectedSorting, this.IsSortOrderAscending);
        }

        /// <summary>
        /// Computes SortingDistance against the reference the criterion needs, orders the preview,
        /// numbers the items 0, 1, 2… in that order and rearranges POIPreview by those numbers. A
        /// criterion without a case here, such as None, leaves the order unchanged. Exceptions are
        /// only traced.
        /// </summary>
        private void UpdateSorting(POISortingCriteriaEnum sorting, bool isAscending)
        {
            try
            {
                IOrderedEnumerable<PoiViewModel> sortedPois = null;
                switch (sorting)
                {
                    case POISortingCriteriaEnum.Name:
                        // Name sorting still refreshes distances from the map centre, so
                        // SortingDistance stays current even though it is not the sort key.
                        this.UpdatePOISortingDistance(this.MapCenter);

                        sortedPois = isAscending ? this.POIPreview.OrderBy(p => p.Name) : this.POIPreview.OrderByDescending(p => p.Name);
                        break;

                    case POISortingCriteriaEnum.DistanceToMapCenter:
                        this.UpdatePOISortingDistance(this.MapCenter);

                        sortedPois = isAscending ? this.POIPreview.OrderBy(p => p.SortingDistance) : this.POIPreview.OrderByDescending(p => p.SortingDistance);
                        break;

                    case POISortingCriteriaEnum.DistanceToMyLocation:
                        this.UpdatePOISortingDistance(this.MainViewModel.MyLocation);

                        sortedPois = isAscending ? this.POIPreview.OrderBy(p => p.SortingDistance) : this.POIPreview.OrderByDescending(p => p.SortingDistance);
                        break;

                    case POISortingCriteriaEnum.DistanceToTrackOrRoute:
                        // Uses a valid track first, then the route, and otherwise the map centre.
                        if (this.MainViewModel.IsCurrentTrackValid)
                        {
                            this.UpdatePOISortingDistance(this.MainViewModel.CurrentTrack);
                        }
                        else if (this.MainViewModel.CurrentRoute != null)
                        {
                            this.UpdatePOISortingDistance(this.MainViewModel.CurrentRoute);
                        }
                        else
                        {
                            this.UpdatePOISortingDistance(this.MapCenter);
                        }

                        sortedPois = isAscending ? this.POIPreview.OrderBy(p => p.SortingDistance) : this.POIPreview.OrderByDescending(p => p.SortingDistance);
                        break;

                    case POISortingCriteriaEnum.DistanceToTrackOrRouteStart:
                        // The start, end and centre criteria measure from the current route's
                        // points only. Without a route the location is null, and SortingDistance
                        // keeps its previous values.
                        this.UpdatePOISortingDistance(this.MainViewModel?.CurrentRoute?.StartPoint?.Location);

                        sortedPois = isAscending ? this.POIPreview.OrderBy(p => p.SortingDistance) : this.POIPreview.OrderByDescending(p => p.SortingDistance);
                        break;

                    case POISortingCriteriaEnum.DistanceToTrackOrRouteRouteEnd:
                        this.UpdatePOISortingDistance(this.MainViewModel?.CurrentRoute?.EndPoint?.Location);

                        sortedPois = isAscending ? this.POIPreview.OrderBy(p => p.SortingDistance) : this.POIPreview.OrderByDescending(p => p.SortingDistance);
                        break;

                    case POISortingCriteriaEnum.DistanceToTrackOrRouteCenter:
                        this.UpdatePOISortingDistance(this.MainViewModel?.CurrentRoute?.CenterPoint?.GetLocation());

                        sortedPois = isAscending ? this.POIPreview.OrderBy(p => p.SortingDistance) : this.POIPreview.OrderByDescending(p => p.SortingDistance);
                        break;
                }

                //update sorting id
                if (sortedPois != null)
                {
                    int count = 0;
                    
                    foreach (PoiViewModel item in sortedPois)
                    {
                        // If the ordered items are B, A, C, they get ids 0, 1 and 2, and the Sort
                        // call below arranges the collection by those ids.
                        item.SortingId = count++;
                    }

                    //sort collection
                    this.POIPreview.Sort(r => r.SortingId, new CompareHelperInt());
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{nameof(POIPowerSearchViewModel)}.{nameof(this.UpdateSorting)} failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Calculate distance to given location
        /// </summary>
        private void UpdatePOISortingDistance(Microsoft.Maps.MapControl.WPF.Location location)
        {
            // A null or invalid location leaves every SortingDistance unchanged.
            if (location != null)
            {
                if (location.IsValid())
                {
                    foreach (PoiViewModel poi in this.POIPreview)
                    {
                        poi.SortingDistance = poi.Location.DistanceFrom(location);
                    }
                }
            }
        }

        /// <summary>
        /// Calculate distance to given track
        /// </summary>
        private void UpdatePOISortingDistance(CurrentTrackViewModel track)
        {
            // Fewer than two track points leave every SortingDistance unchanged.
            if (track != null && track.TrackPoints.Count >= 2)
            {
                foreach (PoiViewModel poi in this.POIPreview)
                {
                    poi.SortingDistance = this.GetMinDistanceToTrack(poi, track);
                }
            }
        }

        /// <summary>
        /// Calculate distance to given route
        /// </summary>
        private void UpdatePOISortingDistance(RouteViewModel route)
        {
            // Fewer than two route points leave the distances unchanged. GetMinDistanceToRoute
            // also needs calculated points and otherwise returns positive infinity.
            if (route != null && route.RoutePoints.Count >= 2)
            {
                foreach (PoiViewModel poi in this.POIPreview)
                {
                    poi.SortingDistance = this.GetMinDistanceToRoute(poi, route);
                }
            }
        }

        /// <summary>
        /// Get the minimum distance between the given poi and the track route
        /// </summary>
        private double GetMinDistanceToTrack(PoiViewModel poi, CurrentTrackViewModel track)
        {
            // Checks every track point and keeps the smallest distance, so the result is the
            // distance to the nearest point rather than to the line between points. With no points
            // it stays positive infinity.
            double minDistance = double.PositiveInfinity;

            DorsaTia.Core.Gpx.GpxPoint poiGpxPoint = new GpxPoint() { Latitude = poi.Location.Latitude, Longitude = poi.Location.Longitude };
            if (track != null && track.TrackPoints != null && track.TrackPoints.Any())
            {
                foreach (GpxTrackPoint routePoint in track.TrackPoints)
                {
                    double currentDistance = routePoint.GetDistanceFrom(poiGpxPoint);
                    if (currentDistance < minDistance)
                    {
                        minDistance = currentDistance;
                    }
                }

            }
            return minDistance;
        }

         /// <summary>
        /// Get the minimum distance between the given poi and the calculated route
        /// </summary>
        private double GetMinDistanceToRoute(PoiViewModel poi, RouteViewModel route)
        {
            // Without calculated points the result stays positive infinity, which the 0.1 speed
            // camera filter always rejects.
            double minDistance = double.PositiveInfinity;

            DorsaTia.Core.Gpx.GpxPoint poiGpxPoint = new GpxPoint() { Latitude = poi.Location.Latitude, Longitude = poi.Location.Longitude };
            if (route != null && route.HasCalculatedPoints)
            {
                foreach (GpxRoutePoint routePoint in route.CalculatedPoints)
                {
                    double currentDistance = routePoint.GetDistanceFrom(poiGpxPoint);
                    if (currentDistance < minDistance)
                    {
                        minDistance = currentDistance;
                    }
                }

            }
            return minDistance;
        }
        #endregion

        /// <summary>
        /// Writes entity types per culture as JSON. English cultures reuse the current list; for
        /// every other supported culture, each type's CategoryName and Description are translated
        /// from en-EN, one awaited call at a time. The dictionary keyed by ISO code is written
        /// indented to POICategories.json in the user settings folder, replacing any earlier file.
        /// Being async void, it returns no task, so its exceptions never reach a caller.
        /// </summary>
        private async void LocalizePOIEntityTypes()
        {
            Dictionary<string, List<POIEntityType>> entityTypeList = new Dictionary<string, List<POIEntityType>>();

            List<string> isoCodeList = UiCulture.SupportedCultures.Select(c => c.ISOCode).ToList();

            foreach (string isoCode in isoCodeList)
            {
                if (isoCode == "en-EN" || isoCode == "en-US")
                {
                    entityTypeList.Add(isoCode, this.POIEntityTypes);
                    continue;
                }

                List<POIEntityType> localizedEntityTypes = new List<POIEntityType>();
                foreach (POIEntityType entityType in this.POIEntityTypes)
                {
                    string displayText = await TranslatorHelper.TranslateTextAsync(entityType.CategoryName, "en-EN", isoCode);
                    string description = await TranslatorHelper.TranslateTextAsync(entityType.Description, "en-EN", isoCode);

                    // The translated category name becomes the display text, while the id and the
                    // category name stay English, so lookups by CategoryId or CategoryName keep
                    // matching.
                    POIEntityType localizedEntityType = new POIEntityType(entityType.CategoryId, entityType.CategoryName, description, displayText);
                    localizedEntityTypes.Add(localizedEntityType);
                }

                entityTypeList.Add(isoCode, localizedEntityTypes);
            }

            string json = JsonConvert.SerializeObject(entityTypeList, Formatting.Indented);

            string pathname = Path.Combine(PathHelper.GetUserSettingsFolder(), "POICategories.json");
            File.WriteAllText(pathname, json);
        }
    }
}
