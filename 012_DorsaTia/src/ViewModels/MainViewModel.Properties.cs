/*
 * Holds the main view model's bindable state. Child view models are created on first read, each
 * given this instance, and then reused. Flags are kept either in fields through SetProperty or in
 * the persisted Settings. Tracks and routes sit behind default collection views that filter by
 * hashtag and deselect whatever the filter hides; their change handlers record adds and removes
 * with the versioning managers and then refresh the filter. POI file paths are queued and imported
 * in one batch after a 200 ms quiet period, and changing CurrentTrack or CurrentRoute broadcasts
 * the old and new value before the field is updated.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using GalaSoft.MvvmLight.Messaging;
using System.Linq;
using System.Windows.Data;
using System.Collections.Generic;
using System.Diagnostics;
using DorsaTia.Controls;
using DorsaTia.Models;
using MediaDevices;
using DorsaTia.Core.Gpx;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using System.Threading.Tasks;
using Microsoft.WindowsAPICodePack.Dialogs;
using DorsaTia.Properties;

namespace DorsaTia.ViewModels
{
	public partial class MainViewModel : ViewModelBase, Contracts.IPopupCommandProvider, Contracts.IPopupProvider
	{
		#region Properties

		public string ApplicationTitle
		{
			get => applicationTitle;
			set => SetProperty(ref applicationTitle, value);
		}

		public bool IsDeviceConnected
		{
			get => isDeviceConnected;
			set => SetProperty(ref isDeviceConnected, value);
		}

		public POIDisplayTypeEnum POIDisplayType
		{
			get => poiDisplayType;
			set => SetProperty(ref poiDisplayType, value);
		}

		/// <summary>
		/// Computed from POIDisplayType on every read and has no backing field of its own.
		/// </summary>
		public bool IsSimplePOIIconsEnabled => POIDisplayType == POIDisplayTypeEnum.Small;

		/// <summary>
		/// Live gps viewmodel
		/// </summary>
		public CockpitViewModel Cockpit
		{
			get
			{
				// Created on the first read with this view model passed as its owner, then the
				// same instance is returned for the life of this object; the other lazily built
				// child view models below follow the same pattern.
				if (cockpit == null)
				{
					cockpit = new CockpitViewModel(this);
				}
				return cockpit;
			}
		}

		/// <summary>
		/// Watermark viewmodel
		/// </summary>
		public WatermarkViewModel Watermark
		{
			get
			{
				if (watermark == null)
				{
					watermark = new WatermarkViewModel(this);
				}

				return watermark;
			}
		}

		/// <summary>
		/// Track info viewmodel
		/// </summary>
		public TrackInfoViewModel TrackInfo
		{
			get
			{
				if (trackInfo == null)
				{
					trackInfo = new TrackInfoViewModel(this);
				}
				return trackInfo;
			}
		}

		/// <summary>
		/// Route info viewmodel
		/// </summary>
		public RouteInfoViewModel RouteInfo
		{
			get
			{
				if (routeInfo == null)
				{
					routeInfo = new RouteInfoViewModel(this);
				}
				return routeInfo;
			}
		}

		/// <summary>
		/// Track or route info preview viewmodel
		/// </summary>
		public TrackOrRouteInfoPreviewViewModel TrackOrRouteInfoPreview
		{
			get
			{
				if (trackOrRouteInfoPreview == null)
				{
					trackOrRouteInfoPreview = new TrackOrRouteInfoPreviewViewModel(this);
				}
				return trackOrRouteInfoPreview;
			}
		}

		/// <summary>
		/// Quick routing info viewmodel
		/// </summary>
		public QuickRoutingInfoViewModel QuickRoutingInfo
		{
			get
			{
				if (quickRoutingInfo == null)
				{
					quickRoutingInfo = new QuickRoutingInfoViewModel(this);
				}
				return quickRoutingInfo;
			}
		}

		public CurrentTrackViewModel CurrentTrack
		{
			get => currentTrack;
			set
			{
				// The message goes out only when the value really changes, and before SetProperty,
				// so receivers get both the outgoing and incoming track while CurrentTrack still
				// returns the old one.
				if (currentTrack != value)
				{
					Messenger.Default.Send(new CurrentTrackChangingMessage(currentTrack, value));
				}

				SetProperty(ref currentTrack, value);
			}
		}

		/// <summary>
		/// False for a null track, so bindings never dereference a missing track.
		/// </summary>
		public bool IsCurrentTrackValid => CurrentTrack != null && CurrentTrack.IsValid;

		public bool IsCurrentRouteValid => CurrentRoute?.IsValid ?? false;

		/// <summary>
		/// True when a valid track or route exists and neither the preview, video rendering nor
		/// sharing is active; for example, a valid route with no track, no visible preview and
		/// nothing rendering or sharing gives true. Reading it creates the preview view model if
		/// none exists yet.
		/// </summary>
		public bool IsRoutingOptionsInfoViewEnabled => ((CurrentTrack?.IsValid ?? false) || (CurrentRoute?.IsValid ?? false)) && !TrackOrRouteInfoPreview.IsVisible && !IsRenderVideoActive && !IsSharingActive;

		/// <summary>
		/// Reading this goes through the Tracks and Routes getters, which build the collections and
		/// their views on first use.
		/// </summary>
		public bool HasSelectedTrackOrRoute => Tracks.Any(t => t.IsSelected) || Routes.Any(r => r.IsSelected);

		/// <summary>
		/// The track editor
		/// </summary>
		public TrackEditorViewModel TrackEditor
		{
			get
			{
				if (trackEditor == null)
				{
					trackEditor = new TrackEditorViewModel(this);
				}

				return trackEditor;
			}
		}

		/// <summary>
		/// The route editor
		/// </summary>
		public RouteEditorViewModel RouteEditor
		{
			get
			{
				if (routeEditor == null)
				{
					routeEditor = new RouteEditorViewModel(this);
				}

				return routeEditor;
			}
		}

		public AllanexViewModel Allanex
		{
			get
			{
				if (allanex == null)
				{
					allanex = new AllanexViewModel(this);
				}

				return allanex;
			}
		}

		public ObservableCollection<TrackViewModel> Tracks
		{
			get
			{
				// The collection, its change handler and its default view are set up together and
				// only once, so every track added later is versioned and filtered.
				if (tracks == null)
				{
					tracks = new ObservableCollection<TrackViewModel>();
					tracks.CollectionChanged += Tracks_CollectionChanged;

					tracksCollectionView = CollectionViewSource.GetDefaultView(tracks);
					// An empty HashTagFilter shows every track. Otherwise a track is shown only if
					// its HashTags contain the filter. For example, with the filter "alps" a track
					// whose HashTags is null is hidden, and if it was selected it is also
					// deselected, so a hidden track cannot stay selected.
					tracksCollectionView.Filter = t =>
					{
						var track = t as TrackViewModel;
						if (string.IsNullOrEmpty(HashTagFilter))
						{
							return true;
						}
						else if (track.HashTags != null && track.HashTags.Contains(HashTagFilter))
						{
							return true;
						}
						else
						{
							if (track.IsSelected)
							{
								track.IsSelected = false;
							}

							return false;
						}
					};
				}
				return tracks;
			}
		}

		void Tracks_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// While a sort is in progress, none of the versioning, recoloring or filter refresh
			// below runs.
			if (IsTrackSortingActive)
			{
				return;
			}

			try
			{
				// Each removed track is handed to the versioning manager with the action name
				// "Remove". Replace, Move and Reset actions record nothing and only lead to the
				// filter refresh.
				if (e.Action == NotifyCollectionChangedAction.Remove)
				{
					if (e.OldItems != null)
					{
						foreach (TrackViewModel trackViewModel in e.OldItems.OfType<TrackViewModel>())
						{
							TrackVersioningManager.Current.Add(trackViewModel, e.Action.ToString());
						}
					}
				}

				// After the added tracks are versioned, every track is recolored by its position:
				// the third track in the collection gets ColorHelper.GetColor(2). This runs inside
				// Tracks.Add, so it replaces the color AddTrackToTracks assigned just before.
				if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
				{
					if (e.NewItems != null)
					{
						foreach (TrackViewModel trackViewModel in e.NewItems.OfType<TrackViewModel>())
						{
							TrackVersioningManager.Current.Add(trackViewModel, e.Action.ToString());
						}
					}

					var index = 0;
					foreach (TrackViewModel trackViewModel in Tracks)
					{
						trackViewModel.Color = ColorHelper.GetColor(index++);
					}
				}
			}
			catch (Exception ex)
			{
				// A failure is only traced, and the filter refresh below still runs.
				Trace.WriteLine(string.Format("Tracks_CollectionChanged failed: {0}", ex), "Error");
			}

			// Runs after every change outside sorting, including one that threw above.
			RefreshHashTagFilter(false);
		}

		/// <summary>
		/// If sorting is handled from inside the collection add process, the ui will break,
		/// so this is a helper property that gets set true from inside a sort in order to bypass
		/// the clean up process that usually happens after adding a track.
		/// </summary>
		private bool IsTrackSortingActive { get; set; } = false;

		/// <summary>
		/// Null input is ignored. Metrics are awaited before the track joins the collection, so
		/// sorting and the change handler already see computed values. The sort then uses the
		/// persisted criterion and the current ascending flag.
		/// </summary>
		private async Task AddTrackToTracks(TrackViewModel track)
		{
			if (track != null)
			{
				if (!track.HasTrackMetrics)
				{
					await track.CalculateMetrics();
				}

				track.Color = ColorHelper.GetNewTrackColor(Tracks);

				// Add to list
				Tracks.Add(track);

				UpdateTrackSorting(SelectedTrackSorting, isTrackSortOrderAscending);
			}
		}

		public TrackViewModel SelectedTrack
		{
			get => selectedTrack;
			set => SetProperty(ref selectedTrack, value);
		}

		public ObservableCollection<TrackViewModel> SelectedTracks
		{
			get
			{
				// Created empty on first read. After the setter assigns null, the next read
				// creates a new empty collection.
				if (selectedTracks == null)
				{
					selectedTracks = new ObservableCollection<TrackViewModel>();
				}
				return selectedTracks;
			}

			set => SetProperty(ref selectedTracks, value);
		}

		/// <summary>
		/// The track sorting criterias
		/// </summary>
		public Dictionary<TrackSortingCriteriaEnum, string> TrackSortingCriterias => TrackSortingCriteria.Criteria;

		/// <summary>
		/// Get or seth the currently selected sorting
		/// </summary>
		public TrackSortingCriteriaEnum SelectedTrackSorting
		{
			// The criterion is stored in Settings as an int and cast back on read. The setter
			// updates Settings but does not call Save.
			get => (TrackSortingCriteriaEnum)Settings.Default.SelectedTrackSortingCriteria;
			set
			{
				Settings.Default.SelectedTrackSortingCriteria = (int)value;
				OnPropertyChanged(nameof(SelectedTrackSorting));
			}
		}

		/// <summary>
		/// The route sorting criterias
		/// </summary>
		public Dictionary<RouteSortingCriteriaEnum, string> RouteSortingCriterias => RouteSortingCriteria.Criteria;

		/// <summary>
		/// Get or seth the currently selected sorting
		/// </summary>
		public RouteSortingCriteriaEnum SelectedRouteSorting
		{
			get => (RouteSortingCriteriaEnum)Settings.Default.SelectedRouteSortingCriteria;
			set
			{
				Settings.Default.SelectedRouteSortingCriteria = (int)value;
				OnPropertyChanged(nameof(SelectedRouteSorting));
			}
		}

		/// <summary>
		/// Get or set the sort order; ascending or descending (true or false)
		/// </summary>
		public bool IsTrackSortOrderAscending
		{
			// Kept only in a field and not persisted, unlike the sorting criterion.
			get => isTrackSortOrderAscending;
			set => SetProperty(ref isTrackSortOrderAscending, value);
		}

		/// <summary>
		/// Get or set the sort order; ascending or descending (true or false)
		/// </summary>
		public bool IsRouteSortOrderAscending
		{
			get => isRouteSortOrderAscending;
			set => SetProperty(ref isRouteSortOrderAscending, value);
		}

		public ObservableCollection<RouteViewModel> Routes
		{
			get
			{
				// Same hashtag filter and deselect rule as Tracks. A collection assigned through
				// the setter gets neither the change handler nor the filter, because both are
				// attached only here.
				if (routes == null)
				{
					routes = new ObservableCollection<RouteViewModel>();
					routes.CollectionChanged += Routes_CollectionChanged;

					routesCollectionView = CollectionViewSource.GetDefaultView(routes);
					routesCollectionView.Filter = r =>
					{
						var route = r as RouteViewModel;
						if (string.IsNullOrEmpty(HashTagFilter))
						{
							return true;
						}
						else if (route.HashTags != null && route.HashTags.Contains(HashTagFilter))
						{
							return true;
						}
						else
						{
							if (route.IsSelected)
							{
								route.IsSelected = false;
							}

							return false;
						}
					};
				}

				return routes;
			}

			set => SetProperty(ref routes, value);
		}

		/// <summary>
		/// Builds a new list on every read, holding the routes that pass the current filter in view
		/// order. For example, with the filter "alps", only the routes whose HashTags contain it
		/// are returned.
		/// </summary>
		public List<RouteViewModel> FilteredRoutes => CollectionViewSource.GetDefaultView(Routes).OfType<RouteViewModel>().ToList();

		/// <summary>
		/// Unlike the track handler, this one has no sorting guard, no recoloring and no exception
		/// handling. Only Add and Remove are versioned, but the filter is refreshed after every
		/// change.
		/// </summary>
		void Routes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Remove)
			{
				if (e.OldItems != null)
				{
					foreach (RouteViewModel routeViewModel in e.OldItems.OfType<RouteViewModel>())
					{
						RouteVersioningManager.Current.Add(routeViewModel, e.Action.ToString());
					}
				}
			}
			if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
			{
				if (e.NewItems != null)
				{
					foreach (RouteViewModel routeViewModel in e.NewItems.OfType<RouteViewModel>())
					{
						RouteVersioningManager.Current.Add(routeViewModel, e.Action.ToString());
					}
				}
			}

			RefreshHashTagFilter(false);
		}

		private void AddRouteToRoutes(RouteViewModel route)
		{
			if (route != null)
			{
				// ClearSelection is applied to the existing routes before the new route is added,
				// and the persisted sort order is applied afterwards.
				RouteViewModel.ClearSelection(Routes);
				Routes.Add(route);
				UpdateRouteSorting(SelectedRouteSorting, isRouteSortOrderAscending);
			}
		}

		/// <summary>
		/// Helper method that returns the next sorting id for an added route
		/// </summary>
		/// <returns></returns>
		public int GetRouteNextSortingId()
		{
			// An empty collection starts the numbering at 0.
			if (!Routes.Any())
			{
				return 0;
			}

			// One more than the highest existing id, so gaps are not reused: ids 0, 3 and 1 give
			// 4.
			return Routes.Select(r => r.SortingId).Max() + 1;
		}

		public ObservableCollection<PoiViewModel> POIs
		{
			get
			{
				if (pois == null)
				{
					pois = new ObservableCollection<PoiViewModel>();
					pois.CollectionChanged += Pois_CollectionChanged;
				}

				return pois;
			}
		}

		void Pois_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Recomputed on every change, so clearing the collection sets it to false.
			HasPOIs = POIs.Count() > 0;
		}

		/// <summary>
		/// The live poi view model.
		/// </summary>
		public POILiveViewModel POILiveViewModel
		{
			get
			{
				if (poiLiveViewModel == null)
				{
					poiLiveViewModel = new POILiveViewModel(this);
				}

				return poiLiveViewModel;
			}
		}

		/// <summary>
		/// Measure distances viewmodel
		/// </summary>
		public MeasureDistancesViewModel MeasureDistancesViewModel
		{
			get
			{
				if (measureDistanceViewModel == null)
				{
					measureDistanceViewModel = new MeasureDistancesViewModel(this);
				}
				return measureDistanceViewModel;
			}
		}

		public ObservableCollection<String> POIImportQueue
		{
			get
			{
				if (poiImportQueue == null)
				{
					poiImportQueue = new ObservableCollection<string>();
					poiImportQueue.CollectionChanged += POIImportQueue_CollectionChanged;
				}

				return poiImportQueue;
			}
		}

		public List<USBDevicesChangedMessage> USBDevicesChangesQueue
		{
			get 
			{ 
				if (usbDevicesChangesQueue == null)
				{
					// A plain list created on first read; adding to it raises no change
					// notification.
					usbDevicesChangesQueue = new List<USBDevicesChangedMessage>();
				}
				
				return usbDevicesChangesQueue; 
			}
		}


		void POIImportQueue_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Only Add restarts the timer, which debounces the imports. Paths added at 0, 50 and
			// 100 ms lead to a single import of all three at about 300 ms. Removing or clearing
			// does not restart it.
			if (e.Action == NotifyCollectionChangedAction.Add)
			{
				if (POIImportQueueTimer.IsEnabled)
				{
					POIImportQueueTimer.Stop();
				}

				POIImportQueueTimer.Start();
			}
		}

		DispatcherTimer POIImportQueueTimer
		{
			get
			{
				if (poiImportQueueTimer == null)
				{
					poiImportQueueTimer = new DispatcherTimer();
					// The 200 ms interval is the quiet period that must pass after the last queued
					// path.
					poiImportQueueTimer.Interval = TimeSpan.FromMilliseconds(200);
					poiImportQueueTimer.Tick += PoiImportQueueTimer_Tick;
				}

				return poiImportQueueTimer;
			}
		}

		void PoiImportQueueTimer_Tick(object sender, EventArgs e)
		{
			string[] files;
			try
			{
				// Stopped first so each batch ends in exactly one tick. The queue is copied and
				// then cleared, so paths that arrive later go into the next batch.
				POIImportQueueTimer.Stop();
				files = POIImportQueue.ToArray();
				POIImportQueue.Clear();

				// The STA thread at lowest priority only posts the import to the application
				// dispatcher with BeginInvoke and then ends, so ImportPOIsFromFiles itself runs on
				// the UI dispatcher thread.
				Thread thread = new Thread(() =>
				{
					try
					{
						Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
						{
							POIHelper.ImportPOIsFromFiles(this, files);
						}));
					}
					catch (Exception ex)
					{
						// This catch covers only the posting; an exception inside
						// ImportPOIsFromFiles is raised on the dispatcher, not here.
						Trace.WriteLine(string.Format("PoiImportQueueTimer_Tick failed: {0}", ex), "Error");
					}
				});
				thread.SetApartmentState(ApartmentState.STA);
				thread.Priority = ThreadPriority.Lowest;
				thread.Start();
			}
			catch (Exception ex)
			{
				Trace.WriteLine(string.Format("MainViewModel.PoiImportQueueTimer_Tick failed: {0}", ex), "Error");
			}
		}

		public bool HasPOIs
		{
			get => hasPOIs;
			set => SetProperty(ref hasPOIs, value);
		}

		public bool IsPOIsVisible
		{
			get => isPOIsVisible;
			set
			{
				// Written to Settings and saved on every assignment, even an unchanged one, before
				// the field and notification are updated; IsBreaksVisible below works the same
				// way.
				Settings.Default.IsPOIsVisible = value;
				Settings.Default.Save();
				SetProperty(ref isPOIsVisible, value);
			}
		}

		public bool IsBreaksVisible
		{
			get => isBreaksVisible;
			set
			{
				Settings.Default.IsBreaksVisible = value;
				Settings.Default.Save();
				SetProperty(ref isBreaksVisible, value);
			}
		}

		public bool IsGpxTrackPreviewVisible
		{
			get => isGpxTrackPreviewVisible;
			set => SetProperty(ref isGpxTrackPreviewVisible, value);
		}

		public string GpxTrackPreviewText
		{
			get => gpxTrackPreviewText;
			set => SetProperty(ref gpxTrackPreviewText, value);
		}

		public bool IsGpxRoutePreviewVisible
		{
			get => isGpxRoutePreviewVisible;
			set => SetProperty(ref isGpxRoutePreviewVisible, value);
		}

		public string GpxRoutePreviewText
		{
			get => gpxRoutePreviewText;
			set => SetProperty(ref gpxRoutePreviewText, value);
		}

		public Dictionary<int, string> RangeMarkerOptions
		{
			get
			{
				if (rangeMarkerOptions == null)
				{
					// Keys are distances in kilometres, and each label is the number followed by
					// the localized resource text. The dictionary is built once on first read.
					rangeMarkerOptions = new Dictionary<int, string>()
					{
						{25, "25 " + Properties.Resources.Text_KmRadiusAroundHomeLocation},
						{50, "50 " + Properties.Resources.Text_KmRadiusAroundHomeLocation},
						{75, "75 " + Properties.Resources.Text_KmRadiusAroundHomeLocation},
						{100, "100 " + Properties.Resources.Text_KmRadiusAroundHomeLocation},
						{125, "125 " + Properties.Resources.Text_KmRadiusAroundHomeLocation},
						{150, "150 " + Properties.Resources.Text_KmRadiusAroundHomeLocation},
						{175, "175 " + Properties.Resources.Text_KmRadiusAroundHomeLocation},
						{200, "200 " + Properties.Resources.Text_KmRadiusAroundHomeLocation},
						{250, "250 " + Properties.Resources.Text_KmRadiusAroundHomeLocation},
						{300, "300 " + Properties.Resources.Text_KmRadiusAroundHomeLocation},
						{400, "400 " + Properties.Resources.Text_KmRadiusAroundHomeLocation},
						{500, "500 " + Properties.Resources.Text_KmRadiusAroundHomeLocation}
					};
				}

				return rangeMarkerOptions;
			}
		}

		public int RangeMarkerDistance
		{
			get => Settings.Default.RangeMarkerDistance;
			set
			{
				// Nothing happens when the value is unchanged. Otherwise the marker is switched on
				// for any value above zero and off for zero or below: 50 enables it, 0 disables
				// it. Settings.Default.Save is not called here.
				if (Settings.Default.RangeMarkerDistance != value)
				{
					Settings.Default.RangeMarkerDistance = value;
					OnPropertyChanged(nameof(RangeMarkerDistance));
					IsRangeMarkerEnabled = Settings.Default.RangeMarkerDistance > 0;
				}
			}
		}

		public bool IsRangeMarkerEnabled
		{
			get => Settings.Default.IsRangeMarkerEnabled;
			set
			{
				// Changes Settings and notifies only on a real change; saving is left to other
				// code.
				if (Settings.Default.IsRangeMarkerEnabled != value)
				{
					Settings.Default.IsRangeMarkerEnabled = value;
					OnPropertyChanged(nameof(IsRangeMarkerEnabled));
				}
			}
		}

		/// <summary>
		/// Viewmodel for the color picker control
		/// </summary>
		public ColorPickerViewModel ColorPickerViewModel
		{
			get
			{
				if (colorPickerViewModel == null)
				{
					colorPickerViewModel = new ColorPickerViewModel(this);
				}

				return colorPickerViewModel;
			}
		}

		/// <summary>
		/// Viewmodel for the search textbox control
		/// </summary>
		public SearchTextBoxViewModel SearchTextBoxViewModel
		{
			get
			{
				if (searchTextBoxViewModel == null)
				{
					searchTextBoxViewModel = new SearchTextBoxViewModel(this);
				}

				return searchTextBoxViewModel;
			}
		}

		/// <summary>
		/// Viewmodel describing the presentation of the routing options for the selected route in a popup
		/// </summary>
		public SelectRoutePopupViewModel SelectRoutePopupViewModel
		{
			get
			{
				if (selectRoutePopupViewModel == null)
				{
					selectRoutePopupViewModel = new SelectRoutePopupViewModel(this);
				}

				return selectRoutePopupViewModel;
			}
		}

		/// <summary>
		/// Viewmodel for presntation in a popup.
		/// </summary>
		public InfoPopupViewModel InfoPopupViewModel
		{
			get
			{
				if (infoPopupViewModel == null)
				{
					infoPopupViewModel = new InfoPopupViewModel();
				}

				return infoPopupViewModel;
			}
		}

		/// <summary>
		/// Viewmodel for presentation in a popup.
		/// </summary>
		public PhotoPopupViewModel PhotoPopupViewModel
		{
			get
			{
				if (photoPopupViewModel == null)
				{
					photoPopupViewModel = new PhotoPopupViewModel();
				}

				return photoPopupViewModel;
			}
		}

		/// <summary>
		/// Viewmodel for presentation in a popup.
		/// </summary>
		public TrafficIncidentPopupViewModel TrafficIncidentPopupViewModel
		{
			get
			{
				if (trafficIncidentPopupViewModel == null)
				{
					trafficIncidentPopupViewModel = new TrafficIncidentPopupViewModel(this);
				}

				return trafficIncidentPopupViewModel;
			}
		}

		/// <summary>
		/// Viewmodel for presentation in a popup.
		/// </summary>
		public StreetViewPopupViewModel StreetviewPopupViewModel
		{
			get
			{
				if (streetviewPopupViewModel == null)
				{
					streetviewPopupViewModel = new StreetViewPopupViewModel(this);
				}

				return streetviewPopupViewModel;
			}
		}

		/// <summary>
		/// Viewmodel for presentation in a popup.
		/// </summary>
		public StreetViewPopupViewModel StreetviewSnapshotPopupViewModel
		{
			get
			{
				if (streetviewSnapshotPopupViewModel == null)
				{
					streetviewSnapshotPopupViewModel = new StreetViewPopupViewModel(this);
					// When the snapshot popup refreshes and has a POI, a message asks for that
					// POI's database record to be refreshed by GUID and type. With no POI it does
					// nothing.
					streetviewSnapshotPopupViewModel.RefreshAction = () =>
					{
						if (streetviewSnapshotPopupViewModel.POI != null)
						{
							Messenger.Default.Send(new RefreshDatabaseItemMessage(streetviewSnapshotPopupViewModel.POI.GUID, typeof(DorsaTia.DataModel.POI)));
						}
					};
				}

				return streetviewSnapshotPopupViewModel;
			}
		}

		public RouteViewModel CurrentRoute
		{
			get => currentRoute;
			set
			{
				// Same ordering as CurrentTrack: the changing message carries the old and new
				// route and is sent before the field changes.
				if (currentRoute != value)
				{
					Messenger.Default.Send(new CurrentRouteChangingMessage(currentRoute, value));
				}

				SetProperty(ref currentRoute, value);
			}
		}

		public ShapingPointSizeEnum ShapingPointSize
		{
			get => (ShapingPointSizeEnum)Settings.Default.ShapingPointSize;
			set
			{
				// Stored as an int in Settings; the notification is raised only when the stored
				// number differs.
				if (Settings.Default.ShapingPointSize != (int)value)
				{
					Settings.Default.ShapingPointSize = (int)value;
					OnPropertyChanged(nameof(ShapingPointSize));
				}
			}
		}

		/// <summary>
		/// Read from Settings on every access. No change notification is raised for it here, and
		/// the same holds for IsRouteVersioningEnabled.
		/// </summary>
		public bool IsTrackVersioningEnabled => Settings.Default.IsTrackVersioningEnabled;

		public bool IsRouteVersioningEnabled => Settings.Default.IsRouteVersioningEnabled;

		public bool IsTrackEditorVisible
		{
			get => isTrackEditorVisible;
			set => SetProperty(ref isTrackEditorVisible, value);
		}

		public bool IsRouteEditorVisible
		{
			get => isRouteEditorVisible;
			set => SetProperty(ref isRouteEditorVisible, value);
		}

		public bool IsSharingActive
		{
			get => isSharingActive;
			set => SetProperty(ref isSharingActive, value);
		}

		public bool IsInfoSitesViewActive
		{
			get => isInfoSitesViewActive;
			set
			{
				SetProperty(ref isInfoSitesViewActive, value);
				// Switching the info sites view on turns the 3D map off, and hotel map and street
				// view below follow the same rule. Switching any of them off does not turn 3D back
				// on.
				if (value && IsMap3DViewActive)
				{
					IsMap3DViewActive = false;
				}
			}
		}

		public string InfoSiteUrl
		{
			get => infoSiteUrl;
			set => SetProperty(ref infoSiteUrl, value);
		}

		public bool IsAnimateTrackActive
		{
			get => isAnimateTrackActive;
			set => SetProperty(ref isAnimateTrackActive, value);
		}

		public bool IsRenderVideoActive
		{
			get => isRenderVideoActive;
			set => SetProperty(ref isRenderVideoActive, value);
		}

		public bool IsMapControlsEnabled
		{
			get => isMapControlsEnabled;
			set => SetProperty(ref isMapControlsEnabled, value);
		}

		public bool IsTrackOrRouteInfoVisible
		{
			get => isTrackOrRouteInfoVisible;
			set => SetProperty(ref isTrackOrRouteInfoVisible, value);
		}

		public bool IsMultiTrackInfoVisible
		{
			get => isMultiTrackInfoVisible;
			set => SetProperty(ref isMultiTrackInfoVisible, value);
		}

		public bool IsSpeedMappingActive
		{
			get => isSpeedMappingActive;
			set => SetProperty(ref isSpeedMappingActive, value);
		}

		public bool IsElevationMappingActive
		{
			get => isElevationMappingActive;
			set => SetProperty(ref isElevationMappingActive, value);
		}

		public bool IsHotelMapActive
		{
			get => isHotelMapActive;
			set
			{
				SetProperty(ref isHotelMapActive, value);
				if(value && IsMap3DViewActive)
				{
					IsMap3DViewActive = false;
				}
			}
		}

		public bool IsStreetViewActive
		{
			get => isStreetViewActive;
			set
			{
				SetProperty(ref isStreetViewActive, value);
				if (value && IsMap3DViewActive)
				{
					IsMap3DViewActive = false;
				}
			}
		}

		public bool IsExternalStreetViewActive
		{
			get => isExternalStreetViewActive;
			set => SetProperty(ref isExternalStreetViewActive, value);
		}

		public bool IsStreetViewUrlValid
		{
			set => SetProperty(ref isStreetViewUrlValid, value);
			get => isStreetViewUrlValid;
		}

		/// <summary>
		/// Viewmodel describing the presentation quick routing options in a popup
		/// </summary>
		public QuickRoutingPopupViewModel QuickRoutingPopupViewModel
		{
			get
			{
				if (quickRoutingPopupViewModel == null)
				{
					quickRoutingPopupViewModel = new QuickRoutingPopupViewModel(this);
				}

				return quickRoutingPopupViewModel;
			}
		}

		public bool IsQuickRoutingActive
		{
			get => isQuickRoutingActive;
			set => SetProperty(ref isQuickRoutingActive, value);
		}

		public bool IsMainMenuEnabled
		{
			get => Settings.Default.IsMainMenuEnabled;
			set
			{
				if (Settings.Default.IsMainMenuEnabled != value)
				{
					Settings.Default.IsMainMenuEnabled = value;
					OnPropertyChanged(nameof(IsMainMenuEnabled));
				}
			}
		}

		/// <summary>
		/// Returns IsFreeEdition on every read.
		/// </summary>
		public bool IsFreeEditionProperty => IsFreeEdition;

		public bool IsSideMenuVisible
		{
			get => isSideMenuVisible;
			set => SetProperty(ref isSideMenuVisible, value);
		}

		public bool IsShowRoutingResultsEnabled
		{
			get => isShowRoutingResultsEnabled;
			set => SetProperty(ref isShowRoutingResultsEnabled, value);
		}

		public bool IsSpeedMappingInActive => !IsSpeedMappingActive; 

		/// <summary>
		/// Reads the field directly, which gives the same value as negating
		/// IsElevationMappingActive.
		/// </summary>
		public bool IsElevationMappingInActive => !isElevationMappingActive;
		#endregion // Properties
	}
}
