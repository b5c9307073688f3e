/*
 * Keeps a live, filterable list of the main window's points of interest in step with the map, and
 * offers commands to browse, sort, preview, remove and delete them. Changes to the shared POI
 * collection, map moves, category changes and search text are queued and handled together by one
 * 200 ms debounce timer. Each refresh rebuilds FilteredPOIs from the POIs inside the current map
 * bounds and re-sorts it. The collection view over FilteredPOIs then applies the category and
 * search filter, and ShowListedPOIs redraws the pins. Nearly all of this work runs only while
 * IsVisible is true, and ShowDialog sets it before opening the window.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace DorsaTia.ViewModels
{
	using CustomControls;
	using DataModel;
	using Extensions;
	using GalaSoft.MvvmLight.Messaging;
	using DorsaTia.Core.Gpx;
	using Helpers;
	using Managers;
	using Microsoft.Maps.MapControl.WPF;
	using Models;
	using Properties;
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Runtime.CompilerServices;
	using System.Windows;
	using System.Windows.Data;
	using System.Windows.Input;
	using System.Windows.Media.Imaging;
	using System.Windows.Threading;
	using Views;
	using System.Windows.Interactivity;
	using System.Device.Location;

	public class POILiveViewModel : ViewModelBase, DorsaTia.Contracts.IWindowPersistance
	{
		#region Fields

		/// <summary>
		/// Debounce timer shared by every queued event source. Each event stops and restarts it, so
		/// one tick runs 200 ms after the last event of a burst.
		/// </summary>
		private DispatcherTimer delayedExecutionTimer;
		/// <summary>
		/// Hides the image preview popup three seconds after it is shown.
		/// </summary>
		private DispatcherTimer closePopupTimer;

		/// <summary>
		/// Each queue collects events between timer ticks. The tick acts on the last entry only and
		/// then empties the queue.
		/// </summary>
		private Queue<Messages.MainMapViewChangedMessage> mapViewChangedQueue;
		private Queue<Messages.POICategoryChangedMessage> poiCategoryChangedQueue;
		private Queue<NotifyCollectionChangedEventArgs> poiSyncQueue;
		private Queue<string> searchParametersQueue;
		/// <summary>
		/// Maps a distance in metres to its display label. It is built on first use and read by
		/// POIMaxDistance.
		/// </summary>
		private Dictionary<int, string> poiMaxDistanceList;
		/// <summary>
		/// Filtered view over FilteredPOIs. It is assigned only inside the FilteredPOIs getter, so
		/// that property must be read before this field is used.
		/// </summary>
		private ICollectionView poisCollectionView;
		private ObservableCollection<PoiViewModel> filteredPOIs;
		private POICategoriesViewModel poiCategoriesViewModel;
		private PoiViewModel selectedPOI;
		private string searchParameter;
		private bool isVisible;

		private ICommand showCommand;
		private ICommand findPOIsInMapSectionCommand;
		private ICommand hideCommand;
		private ICommand poiCleanupCommand;
		private ICommand selectPOICommand;
		private ICommand startRouteHereCommand;
		private ICommand createViaPointHereCommand;
		private ICommand endRouteHereCommand;
		private ICommand removePOICommand;
		private ICommand deletePOICommand;
		private ICommand removeUnreferencedPOIsCommand;
		private ICommand deleteUnreferencedPOIsCommand;
		private ICommand removePOIsCommand;
		private ICommand removeListedPOIsCommand;
		private ICommand removeUnselectedPOIsCommand;
		private ICommand removeUnlistedPOIsCommand;
		private ICommand deletePOIsCommand;
		private ICommand deleteUnlistedPOIsCommand;
		private ICommand deleteListedPOIsCommand;
		private ICommand centerMapAtPOICommand;
		private ICommand resetHighlightedPOIsCommand;
		private ICommand firstPOICommand;
		private ICommand lastPOICommand;
		private ICommand prevPOICommand;
		private ICommand nextPOICommand;
		private bool isPOIImagePreviewVisible;
		private string currentPOIImagePreviewFilename;
		private BitmapSource currentPOIImagePreview;
		private bool isSortOrderAscending;
		private ICommand sortPreviewCommand;
		private ICommand previewPOIImageCommand;

		#endregion

		#region Interface: IWindowPersistance

		/// <summary>
		/// The window title serves as the persistence key. It is null when no view is attached.
		/// </summary>
		string Contracts.IWindowPersistance.PersistanceName => View?.Title;

		#endregion

		#region DelayedExecutionTimer

		public DispatcherTimer DelayedExecutionTimer
		{
			get
			{
				if (delayedExecutionTimer is null)
				{
					delayedExecutionTimer = new DispatcherTimer();
					delayedExecutionTimer.Interval = TimeSpan.FromMilliseconds(200);
					delayedExecutionTimer.Tick += DelayedExecutionTimer_Tick;
				}
				return delayedExecutionTimer;
			}
		}
		/// <summary>
		/// Handles all four queues in a fixed order: collection changes, then search, then map
		/// view, then category changes. Because only the last entry of each queue counts, a burst
		/// of ten map moves costs a single refresh.
		/// </summary>
		private void DelayedExecutionTimer_Tick(object sender, EventArgs args)
		{
			DelayedExecutionTimer.Stop();

			if (POISyncQueue.Any())
			{
				// Any Reset in the batch empties both the list and the categories, even if later
				// changes follow it.
				if (POISyncQueue.Any(e => e.Action == NotifyCollectionChangedAction.Reset))
				{
					FilteredPOIs.Clear();
					POICategoriesViewModel.Categories.Clear();
				}

				// The rebuild runs only when the last queued change is Add, Remove, Replace or
				// Move. When the last change is a Reset, the lists stay empty until another
				// trigger refreshes them.
				var args1 = POISyncQueue.LastOrDefault();
				if (args1 is not null)
				{
					switch (args1.Action)
					{
						case NotifyCollectionChangedAction.Add:
						case NotifyCollectionChangedAction.Remove:
						case NotifyCollectionChangedAction.Replace:
						case NotifyCollectionChangedAction.Move:
							SynchronizeFilteredPOIs();
							RefreshPOICategories();
							break;
					}
				}
				POISyncQueue.Clear();
			}

			if (SearchParametersQueue.Any())
			{
				// Only the latest text matters, because the view filter reads SearchParameter
				// directly and not the queued value.
				var parameter = SearchParametersQueue.LastOrDefault();
				SearchParametersQueue.Clear();
				poisCollectionView.Refresh();
				ShowListedPOIs();
			}

			var mapViewChangedMessage = MapViewChangedQueue.LastOrDefault();
			if (mapViewChangedMessage is not null)
			{
				MapViewChangedQueue.Clear();
				MainMapViewChanged(mapViewChangedMessage);
			}

			var poiCategoryChangedMessage = POICategoryChangedQueue.LastOrDefault();
			if (poiCategoryChangedMessage is not null)
			{
				POICategoryChangedQueue.Clear();
				POICategoryChanged(poiCategoryChangedMessage);
			}
		}

		#endregion

		#region ClosePopupTimer

		/// <summary>
		/// Lazily created one-shot timer. OnPropertyChanged starts it when the preview becomes
		/// visible and stops it when the preview is hidden.
		/// </summary>
		public DispatcherTimer ClosePopupTimer
		{
			get
			{
				if (closePopupTimer is null)
				{
					closePopupTimer = new DispatcherTimer();
					closePopupTimer.Interval = TimeSpan.FromSeconds(3);
					closePopupTimer.Tick += ClosePopupTimer_Tick;
				}
				return closePopupTimer;
			}
		}
		private void ClosePopupTimer_Tick(object sender, EventArgs e)
		{
			ClosePopupTimer.Stop();
			IsPOIImagePreviewVisible = false;
		}

		#endregion

		#region Services

		#region CloseAction
		public Action CloseAction { get; set; }
		#endregion

		#region POILiveView
		public POILiveView POILiveView { get; set; }
		#endregion

		#region MainViewModel
		public MainViewModel MainViewModel { get; }
		#endregion

		#region EmptyCategory
		/// <summary>
		/// Placeholder with Id 0 that stands for POIs without a category. RefreshPOIList matches
		/// uncategorized POIs against a category entry with Id 0.
		/// </summary>
		private POICategory EmptyCategory { get; } = new POICategory { Id = 0, Name = "Undefined" };
		#endregion

		#endregion

		#region Constructor

		/// <summary>
		/// Subscribes to changes of the main window's shared POI collection and to the application
		/// messages this list reacts to. Every handler checks IsVisible before doing any work.
		/// </summary>
		public POILiveViewModel(MainViewModel mainViewModel)
		{
			MainViewModel = mainViewModel;
			MainViewModel.POIs.CollectionChanged += POIs_CollectionChanged;

			Messenger.Default.Register<Messages.MainMapViewChangedMessage>(this, OnMainMapViewChanged);
			Messenger.Default.Register<Messages.InfoPopupActionMessage>(this, OnInfoPopupAction);
			Messenger.Default.Register<Messages.POICategoryChangedMessage>(this, OnPOICategoryChanged);
			Messenger.Default.Register<Messages.RefreshDatabaseItemMessage>(this, OnRefreshDatabaseItem);
			Messenger.Default.Register<Messages.DisplaySingleTrackOrRouteOnMapMessage>(this, OnDisplaySingleTrackOrRouteOnMap);
			Messenger.Default.Register<Messages.ApplicationShutdownRequestMessage>(this, OnApplicationShutdownRequest);
		}

		private void OnApplicationShutdownRequest(Messages.ApplicationShutdownRequestMessage message)
		{
			PersistWindowPosition();
		}

		#endregion

		#region Epilog

		/// <summary>
		/// Re-checks every category and clears the preview flag on the selection, so that no
		/// filtering or highlight is left behind. It then saves the window position before the base
		/// close runs.
		/// </summary>
		public override void BeforeClose(object parameter = null)
		{
			foreach (var c in POICategoriesViewModel.Categories)
				c.IsChecked = true;

			if (SelectedPOI is not null)
				SelectedPOI.IsPreviewItem = false;

			PersistWindowPosition();

			base.BeforeClose(parameter);
		}

		#endregion

		#region EventHandler

		/// <summary>
		/// Debounces collection changes. While the list is hidden the changes are dropped, and the
		/// next OnViewChanged or IsVisible change rebuilds everything anyway.
		/// </summary>
		private void POIs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (IsVisible)
			{
				DelayedExecutionTimer.Stop();
				POISyncQueue.Enqueue(e);
				DelayedExecutionTimer.Start();
			}
		}

		#endregion

		#region OnViewChanged
		/// <summary>
		/// When a view is attached while visible, it restores its position, rebuilds the categories
		/// with all of them checked, then rebuilds the list and the map pins. This happens before
		/// the base handler runs.
		/// </summary>
		public override void OnViewChanged(Window view)
		{
			if (view is not null && IsVisible)
			{
				RestoreWindowPosition();
				RefreshPOICategories();
				POICategoriesViewModel.Categories.ToList().ForEach(c => c.IsChecked = true);
				RefreshPOIList();
				ShowListedPOIs();
			}
			base.OnViewChanged(view);
		}
		#endregion

		/// <summary>
		/// Centre of the main map. It is null when there is no main view model or no map.
		/// </summary>
		public Location MapCenter => MainViewModel?.Map?.Center;

		#region OnViewClosed
		protected override void OnViewClosed(object sender, EventArgs e)
		{
			base.OnViewClosed(sender, e);
		}
		#endregion

		#region MapViewChangedQueue
		internal Queue<Messages.MainMapViewChangedMessage> MapViewChangedQueue
		{
			get
			{
				if (mapViewChangedQueue is null)
				{
					mapViewChangedQueue = new Queue<Messages.MainMapViewChangedMessage>();
				}
				return mapViewChangedQueue;
			}
		}
		#endregion

		#region POICategoryChangedQueue
		internal Queue<Messages.POICategoryChangedMessage> POICategoryChangedQueue
		{
			get
			{
				if (poiCategoryChangedQueue is null)
				{
					poiCategoryChangedQueue = new Queue<Messages.POICategoryChangedMessage>();
				}
				return poiCategoryChangedQueue;
			}
		}
		#endregion

		#region POISyncQueue
		internal Queue<NotifyCollectionChangedEventArgs> POISyncQueue
		{
			get
			{
				if (poiSyncQueue is null)
				{
					poiSyncQueue = new Queue<NotifyCollectionChangedEventArgs>();
				}
				return poiSyncQueue;
			}
		}
		#endregion

		#region SearchParametersQueue
		internal Queue<string> SearchParametersQueue
		{
			get
			{
				if (searchParametersQueue is null)
				{
					searchParametersQueue = new Queue<string>();
				}
				return searchParametersQueue;
			}
		}
		#endregion

		#region OnMainMapViewChanged
		/// <summary>
		/// Map moves arrive often while the user pans, so they are only queued here and handled on
		/// the next timer tick.
		/// </summary>
		private void OnMainMapViewChanged(Messages.MainMapViewChangedMessage message)
		{
			if (IsVisible)
			{
				DelayedExecutionTimer.Stop();
				MapViewChangedQueue.Enqueue(message);
				DelayedExecutionTimer.Start();
			}
		}

		/// <summary>
		/// Runs from the timer tick. Categories come first so that the list rebuild filters against
		/// the current category set.
		/// </summary>
		private void MainMapViewChanged(Messages.MainMapViewChangedMessage message)
		{
			if (IsVisible)
			{
				RefreshPOICategories();
				RefreshPOIList();
				ShowListedPOIs();
			}
		}

		#endregion

		#region OnInfoPopupAction

		/// <summary>
		/// When an info popup opens for a provider, the POI with the same GUID becomes the
		/// selection, and setting SelectedPOI highlights its pin. A closing popup leaves the
		/// selection unchanged.
		/// </summary>
		private void OnInfoPopupAction(Messages.InfoPopupActionMessage message)
		{
			if (IsVisible && message != null)
			{
				if (message.IsOpen && message.InfoProvider is not null)
				{
					SelectedPOI = POIs.FirstOrDefault(p => p.GUID == message.InfoProvider.GUID);
				}
			}
		}

		#endregion

		#region OnPOICategoryChanged

		private void OnPOICategoryChanged(Messages.POICategoryChangedMessage message)
		{
			if (IsVisible && message != null && message.Category is not null)
			{
				DelayedExecutionTimer.Stop();
				POICategoryChangedQueue.Enqueue(message);
				DelayedExecutionTimer.Start();
			}
		}

		private void POICategoryChanged(Messages.POICategoryChangedMessage message)
		{
			// After the list is rebuilt, command availability is re-queried, because several
			// CanExecute checks depend on the list contents.
			if (IsVisible && message != null && message.Category is not null)
			{
				RefreshPOIList();
				ShowListedPOIs();

				CommandManager.InvalidateRequerySuggested();
			}
		}

		#endregion

		#region OnRefreshDatabaseItem

		/// <summary>
		/// Only POI refreshes matter here. The matching POI reloads itself from the database and
		/// the list is rebuilt so that changed names or categories take effect.
		/// </summary>
		private void OnRefreshDatabaseItem(Messages.RefreshDatabaseItemMessage message)
		{
			if (IsVisible && message != null)
			{
				if (message.Type == typeof(POI))
				{ 
					var poi = POIs.FirstOrDefault(p => p.GUID == message.GUID);
					if (poi is not null)
					{
						poi.Reload(MainViewModel.Current.DB);
						RefreshPOIList();
					}
				}
			}
		}

		#endregion

		#region OnDisplaySingleTrackOrRouteOnMap
		/// <summary>
		/// The sort options depend on whether a track or route is shown, so the change to
		/// SortingCriterias is raised first. With two or fewer options the current choice is kept
		/// as is. Otherwise only the three general criteria are kept, and any other choice falls
		/// back to Name.
		/// </summary>
		private void OnDisplaySingleTrackOrRouteOnMap(Messages.DisplaySingleTrackOrRouteOnMapMessage message)
		{
			var sorting = SelectedSorting;
			this.OnPropertyChanged(nameof(SortingCriterias));
			if (SortingCriterias.Count <= 2)
			{
				SelectedSorting = sorting;
			}
			else
			{
				switch (sorting)
				{
					case POISortingCriteriaEnum.Name:
					case POISortingCriteriaEnum.DistanceToMapCenter:
					case POISortingCriteriaEnum.DistanceToMyLocation:
						SelectedSorting = sorting;
						break;
					default:
						SelectedSorting = POISortingCriteriaEnum.Name;
						break;
				}
			}
		}
		#endregion

		#region OnPropertyChanged
		/// <summary>
		/// Side effects are keyed by property name and run whenever that name is raised through
		/// this method, before the base raises the event. Becoming visible triggers a full rebuild,
		/// and a sorting change re-sorts with the current direction.
		/// </summary>
		public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			if (propertyName == nameof(IsVisible))
			{
				// Bindings on POIs are refreshed whenever visibility changes in either direction.
				OnPropertyChanged(nameof(POIs));
				if (IsVisible)
				{
					RefreshPOICategories();
					RefreshPOIList();
					ShowListedPOIs();
				}
			}
			if (propertyName == nameof(SelectedSorting))
			{
				UpdateSorting(SelectedSorting, IsSortOrderAscending);
			}
			if (propertyName == nameof(SelectedPOI))
			{
				HighlightPOI(SelectedPOI);
			}
			if (propertyName == nameof(SearchParameter))
			{
				OnSearchParameteChanged(SearchParameter);
			}
			if (propertyName == nameof(IsPOIImagePreviewVisible))
			{
				// Showing the preview starts the three-second auto-hide. Hiding it stops any timer
				// that is still running.
				if (IsPOIImagePreviewVisible)
				{
					ClosePopupTimer.Start();
				}
				else
				{
					if (ClosePopupTimer.IsEnabled)
						ClosePopupTimer.Stop();
				}
			}
			base.OnPropertyChanged(propertyName);
		}
		#endregion

		#region OnSearchParameteChanged
		/// <summary>
		/// Search text is debounced like the other events. Typing "cafe" queues four values, and
		/// only the final "cafe" triggers a refresh.
		/// </summary>
		private void OnSearchParameteChanged(string searchParameter)
		{
			if (IsVisible)
			{
				DelayedExecutionTimer.Stop();
				SearchParametersQueue.Enqueue(searchParameter);
				DelayedExecutionTimer.Start();
			}
		}

		#endregion
		#region POIMaxDistanceList
		/// <summary>
		/// Offered radii in metres, from 10 to 2000, each with a localized unit label.
		/// </summary>
		public Dictionary<int, string> POIMaxDistanceList
		{
			get
			{
				if (poiMaxDistanceList is null)
				{
					poiMaxDistanceList = new Dictionary<int, string>
					{
						{10, "10 "+Resources.Text_Metres},
						{50, "50 "+Resources.Text_Metres},
						{100, "100 "+Resources.Text_Metres},
						{250, "250 "+Resources.Text_Metres},
						{500, "500 "+Resources.Text_Metres},
						{1000, "1000 "+Resources.Text_Metres},
						{2000, "2000 "+Resources.Text_Metres}
					};
				}
				return poiMaxDistanceList;
			}
		}
		#endregion

		#region POIMaxDistance
		/// <summary>
		/// Backed by the user settings. A stored value that is not a key of the list, such as 75,
		/// is replaced by the first enumerated key before it is returned.
		/// </summary>
		public int POIMaxDistance
		{
			get
			{
				if (!POIMaxDistanceList.Any(d => d.Key == Settings.Default.POIMaxDistance))
					Settings.Default.POIMaxDistance = POIMaxDistanceList.First().Key;

				return Settings.Default.POIMaxDistance;
			}
			set
			{
				if (Settings.Default.POIMaxDistance != value)
				{
					Settings.Default.POIMaxDistance = value;
					OnPropertyChanged();
				}
			}
		}
		#endregion

		#region GetFilteredPOIs
		/// <summary>
		/// While hidden, all POIs are returned. While visible, only the list entries that pass the
		/// view filter are returned, in list order.
		/// </summary>
		public List<PoiViewModel> GetFilteredPOIs()
		{
			if (!IsVisible)
				return POIs.ToList();

			return FilteredPOIs.Where(p => poisCollectionView.Contains(p)).ToList();
		}
		#endregion

		#region POIs
		public ObservableCollection<PoiViewModel> POIs => MainViewModel.POIs;
		#endregion

		#region FilteredPOIs

		public ObservableCollection<PoiViewModel> FilteredPOIs
		{
			get
			{
				if (filteredPOIs is null)
				{
					filteredPOIs = new ObservableCollection<PoiViewModel>();
					poisCollectionView = CollectionViewSource.GetDefaultView(filteredPOIs);
					// Filter rules: a categorized POI whose category is unchecked is hidden. An
					// uncategorized POI is always shown, even when it does not match the search.
					// Everything else must contain the search text, ignoring case; for example
					// "ROMA" matches "Cafe Roma".
					poisCollectionView.Filter = p =>
					{
						var poi = p as PoiViewModel;
						// When no categories exist, categorized POIs skip the category test and go
						// straight to the search check.
						if (poi.HasPOICategory && POICategoriesViewModel.Categories.Any())
						{
							if (!POICategoriesViewModel.Categories.Any(c => c.POICategory.Id == poi.POICategory.Id && c.IsChecked))
								return false;
						}
						else if (!poi.HasPOICategory)
						{
							return true;
						}
						if (string.IsNullOrEmpty(SearchParameter))
							return true;

						if (poi.Name != null && poi.Name.ToLowerInvariant().Contains(SearchParameter.ToLowerInvariant()))
							return true;

						return false;
					};
				}
				return filteredPOIs;
			}
		}

		#endregion

		#region POICategoriesViewModel

		/// <summary>
		/// Lazily created category list. Persisting CSV values is disabled, and its refresh action
		/// redraws the map pins after a category toggle.
		/// </summary>
		public POICategoriesViewModel POICategoriesViewModel
		{
			get
			{
				if (poiCategoriesViewModel is null)
				{
					poiCategoriesViewModel = new POICategoriesViewModel();
					poiCategoriesViewModel.IsPersistCSVValuesEnabled = false;
					if (poiCategoriesViewModel.RefreshAction == null)
					{
						poiCategoriesViewModel.RefreshAction = () =>
						{
							ShowListedPOIs();
						};
					}
				}
				return poiCategoriesViewModel;
			}
		}

		/// <summary>
		/// True only when the categories are mixed. When all are checked or all are unchecked there
		/// is no effective category filter.
		/// </summary>
		private bool IsPOICategoryFilterActive => POICategoriesViewModel.Categories.Any(c => c.IsChecked) && POICategoriesViewModel.Categories.Any(c => !c.IsChecked);

		/// <summary>
		/// Brings the category list in line with the categories currently used by the POIs. Entries
		/// that are no longer used are removed, new ones are added checked, and existing ones keep
		/// their check state. An existing category is re-checked when a visible POI of that
		/// category is in the view. Failures are only traced.
		/// </summary>
		private void RefreshPOICategories()
		{
			try
			{
				// With no POIs at all, the category list is emptied rather than reconciled.
				if (!MainViewModel.POIs.Any())
				{
					POICategoriesViewModel.Categories.Clear();
					POICategoriesViewModel.Refresh();
					return;
				}

				// Distinct categories of all POIs, with the Id 0 placeholder added when any POI
				// has none. Removal and matching below compare by Id.
				List<POICategory> newCategories = MainViewModel.POIs
					.Where(p => p.POICategory is not null)
					.Select(p => p.POICategory)
					.Distinct()
					.ToList();

				if (MainViewModel.POIs.Any(p => p.POICategory is null))
					newCategories.Add(EmptyCategory);

				if (newCategories.Any())
				{
					foreach (var category in POICategoriesViewModel.Categories.ToList())
					{
						if (!newCategories.Any(c => (c is null && (category.POICategory is null || category.POICategory.Id == 0)) ||
								(c is not null && c.Id == category.POICategory.Id)))
						{
							POICategoriesViewModel.Categories.Remove(category);
						}
					}

					foreach (var category in newCategories)
					{
						if (!POICategoriesViewModel.Categories.Any(c => category is not null && c.POICategory.Id == category.Id))
						{
							var cat = new POICategoryViewModel(POICategoriesViewModel, category);
							POICategoriesViewModel.Categories.Add(cat);
							cat.IsChecked = true;
						}
						else
						{
							if (poisCollectionView is not null && poisCollectionView.OfType<PoiViewModel>().Any(p => p.POICategory is not null && p.POICategory.Id == category.Id && p.IsVisible))
								POICategoriesViewModel.Categories.First(c => c.POICategory is not null && c.POICategory.Id == category.Id).IsChecked = true;
						}
					}
				}
				POICategoriesViewModel.Refresh();
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"POILiveViewModel failed: {ex}", "Error");
			}
		}


		#endregion

		#region SelectedPOI

		/// <summary>
		/// Setting this property highlights the matching pin on the map through OnPropertyChanged.
		/// </summary>
		public PoiViewModel SelectedPOI
		{
			get { return selectedPOI; }
			set
			{
				SetProperty(ref selectedPOI, value);
			}
		}

		#endregion

		#region SearchParameter

		public string SearchParameter
		{
			get { return searchParameter; }
			set
			{
				SetProperty(ref searchParameter, value);
			}
		}

		#endregion

		#region HighlightPOI

		/// <summary>
		/// Clears every preview highlight first, so at most the matching pin is marked. An open
		/// info popup stays open only if it belongs to the selected POI. The pin is marked only
		/// when its provider reports a non-empty Category.
		/// </summary>
		private void HighlightPOI(PoiViewModel selectedPOI)
		{
			try
			{
				ResetHighlightedPOIs();

				if (selectedPOI is null)
					return;

				if (MainViewModel.InfoPopupViewModel != null && MainViewModel.InfoPopupViewModel.IsOpen)
				{
					MainViewModel.InfoPopupViewModel.IsOpen = (MainViewModel.InfoPopupViewModel.GUID == selectedPOI.GUID);
				}

				var poi = MainViewModel.Map.Children.OfType<Pushpin>().FirstOrDefault(p => p.DataContext is Contracts.IInfoProvider ip && ip.GUID == selectedPOI.GUID);
				if (poi is not null && !string.IsNullOrEmpty((poi.DataContext as Contracts.IInfoProvider).Category))
				{
					if (poi.DataContext is PushpinViewModel)
					{
						(poi.DataContext as PushpinViewModel).IsPreviewItem = true;
					}
					else if (poi.DataContext is PoiViewModel)
					{
						(poi.DataContext as PoiViewModel).IsPreviewItem = true;
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"POILiveViewModel.HighlightPOI: {ex}", "Error");
			}
		}

		/// <summary>
		/// Clears the preview flag on every map pin whose data context is either a pushpin or a POI
		/// view model.
		/// </summary>
		private void ResetHighlightedPOIs()
		{
			var pushpins = MainViewModel.Map.Children.OfType<Pushpin>()
					.Where(p => p.DataContext is PushpinViewModel)
					.Select(p => p.DataContext).Cast<PushpinViewModel>().ToList();

			if (pushpins.Any())
				pushpins.ForEach(p => p.IsPreviewItem = false);

			var pois = MainViewModel.Map.Children.OfType<Pushpin>()
					.Where(p => p.DataContext is PoiViewModel)
					.Select(p => p.DataContext).Cast<PoiViewModel>().ToList();

			if (pois.Any())
				pois.ForEach(p => p.IsPreviewItem = false);
		}

		#endregion

		#region ShowListedPOIs

		/// <summary>
		/// Removes all POI pins from the map and has the main view model draw them again. This runs
		/// after every list or filter change.
		/// </summary>
		private void ShowListedPOIs()
		{
			try
			{
				MainViewModel.Map.RemoveItemsOfType<PoiViewModel>();
				MainViewModel.DisplayPOIsOnMap(null);
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"POILiveCiewModel.ShowListedPOIs failed: {ex}", "Error");
			}
		}

		#endregion

		#region IsVisible

		public bool IsVisible
		{
			get
			{
				return isVisible;
			}
			set
			{
				SetProperty(ref isVisible, value);
			}
		}

		#endregion

		#region ShowCommand

		/// <summary>
		/// Enabled only while hidden, so the window cannot be opened twice.
		/// </summary>
		public ICommand ShowCommand => showCommand ??= new Commands.CommandHandler(() => ExecuteShowCommand(), () => !IsVisible);

		private void ExecuteShowCommand()
		{
			try
			{
				RefreshPOIList();
				ShowDialog();
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Rebuilds FilteredPOIs from the POIs whose location lies inside the map bounds and whose
		/// category entry is not unchecked. Uncategorized POIs are tested against the Id 0 entry.
		/// The selection is put back afterwards, the list is always re-sorted ascending, and
		/// commands are re-queried.
		/// </summary>
		private void RefreshPOIList()
		{
			try
			{
				if (!IsVisible)
					return;

				var lastSelected = SelectedPOI;
				FilteredPOIs.Clear();

				if (POIs.Any())
				{
					LocationRect boundingRectangle = MainViewModel.Map.BoundingRectangle;
					foreach (var poi in POIs.Where(p => p.Location != null))
					{
						if (poi.Location.GetLocationRect().Intersects(boundingRectangle))
						{
							if (poi.HasPOICategory)
							{
								if (!POICategoriesViewModel.Categories.Any(c => !c.IsChecked && c.POICategory.Id == poi.POICategory.Id))
								{
									FilteredPOIs.Add(poi);
								}
							}
							else
							{
								if (!POICategoriesViewModel.Categories.Any(c => !c.IsChecked && c.POICategory.Id == 0))
								{
									FilteredPOIs.Add(poi);
								}
							}
						}
					}
				}
				SelectedPOI = lastSelected;
				UpdateSorting(SelectedSorting, true);
				CommandManager.InvalidateRequerySuggested();
			}
			catch (Exception e)
			{
				Trace.WriteLine($"POILiveViewModel.RefreshPOIList failed: {e}", "Error");
			}
		}

		/// <summary>
		/// Variant used after collection changes. Categories not yet in the list are added, with
		/// their check state taken from the POI's IsVisible, and the POI is listed. Uncategorized
		/// POIs are always listed. The selection is not restored here.
		/// </summary>
		private void SynchronizeFilteredPOIs()
		{
			try
			{
				if (!IsVisible)
					return;

				LocationRect boundingRectangle = MainViewModel.Map.BoundingRectangle;
				FilteredPOIs.Clear();

				foreach (var poi in POIs)
				{
					if (boundingRectangle.Intersects(poi.Location.GetLocationRect()))
					{
						if (poi.HasPOICategory)
						{
							if (POICategoriesViewModel.Categories.Any(c => c.POICategory.Id == poi.POICategory.Id && c.IsChecked))
							{
								FilteredPOIs.Add(poi);
							}
							else if (!POICategoriesViewModel.Categories.Any(c => c.POICategory.Id == poi.POICategory.Id))
							{
								POICategoriesViewModel.AddCategory(poi.POICategory).IsChecked = poi.IsVisible;
								FilteredPOIs.Add(poi);
							}
						}
						else
						{
							FilteredPOIs.Add(poi);
						}
					}
				}
				UpdateSorting(SelectedSorting, true);
				CommandManager.InvalidateRequerySuggested();
			}
			catch (Exception e)
			{
				Trace.WriteLine($"POILiveViewModel.AddPOIsToFilteredPOIs failed: {e}", "Error");
			}
		}

		private void FilterPOIList(string searchParamter)
		{
			if (!IsVisible)
				return;

			poisCollectionView.Refresh();
		}

		/// <summary>
		/// IsVisible is set before the window opens, so the property change triggers the initial
		/// rebuild. The window is created once and reused, and the sidebar and pinned settings are
		/// applied on each show. If anything fails, visibility is reset.
		/// </summary>
		private void ShowDialog()
		{
			try
			{
				IsVisible = true;
				if (POILiveView is null)
				{
					POILiveView = new POILiveView();
					POILiveView.Owner = MainViewModel.Parent;
					POILiveView.DataContext = this;
				}
				POILiveView.IsSideBar = Settings.Default.POILiveViewSideBar;
				POILiveView.IsPinned = Settings.Default.POILiveViewIsPinned;
				POILiveView.Show();
			}
			catch (Exception e)
			{
				IsVisible = false;
			}
		}

		#endregion

		#region FindPOIsInMapSectionCommand

		public ICommand FindPOIsInMapSectionCommand => findPOIsInMapSectionCommand ??= new Commands.CommandHandler(() => ExecuteFindPOIsInMapSectionCommand(), () => IsVisible);

		/// <summary>
		/// Delegates the search to the main view model, then rebuilds the categories for the POIs
		/// it found. On failure the cursor override is reset to the arrow before the error is
		/// shown.
		/// </summary>
		private void ExecuteFindPOIsInMapSectionCommand()
		{
			try
			{
				if (MainViewModel.FindPOIsInMapSectionCommand.CanExecute(null))
				{
					MainViewModel.FindPOIsInMapSectionCommand.Execute(null);
					RefreshPOICategories();
				}
			}
			catch (Exception ex)
			{
				Mouse.OverrideCursor = Cursors.Arrow;
				MessageBoxEx.Show("Failed to find POIs in map bounds: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
		#endregion

		#region HideCommand

		public ICommand HideCommand => hideCommand ??= new Commands.CommandHandler(() => ExecuteHideCommand(), () => IsVisible);

		/// <summary>
		/// Closes the window through the supplied action first, then marks the list hidden so that
		/// later events are ignored.
		/// </summary>
		private void ExecuteHideCommand()
		{
			CloseAction.Invoke();
			IsVisible = false;
		}

		#endregion

		#region POICleanupCommand

		public ICommand POICleanupCommand => poiCleanupCommand ??= new Commands.CommandHandler(() => ExecutePOICleanupCommand(), () => MainViewModel.IsCurrentRouteValid);

		/// <summary>
		/// Converts the metre setting by dividing by 1000, so 250 becomes 0.25. POIs whose minimum
		/// distance to the track, or else to the calculated route, exceeds that value are removed.
		/// A track takes precedence over a route, and a track distance without a value keeps the
		/// POI.
		/// </summary>
		private void ExecutePOICleanupCommand()
		{
			try
			{
				var requiredDistance = POIMaxDistance / 1000d;
				if (MainViewModel.IsCurrentTrackValid)
				{
					// Iterating a snapshot lets TryRemovePOI change the shared collection during
					// the loop.
					foreach (var poi in POIs.ToList())
					{
						var distance = MainViewModel.CurrentTrack.GetMinDistanceToTrack(poi.Location.Latitude, poi.Location.Longitude);
						if (distance.HasValue && distance.Value > requiredDistance)
						{
							POIs.TryRemovePOI(poi);
						}
					}
				}
				else if (MainViewModel.IsCurrentRouteValid)
				{
					foreach (var poi in POIs.ToList())
					{
						var distance = MainViewModel.CurrentRoute.GetMinDistanceToCalculatedRoute(poi.Location.Latitude, poi.Location.Longitude);
						if (distance > requiredDistance)
						{
							POIs.TryRemovePOI(poi);
						}
					}
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine($"POILiveViewModel.ExecutePOICleanupCommand failed: {e}", "Error");
			}
		}

		#endregion

		#region SelectPOICommand

		public ICommand SelectPOICommand => selectPOICommand ??= new Commands.CommandHandler(poi => ExecuteSelectPOICommand((PoiViewModel)poi), () => IsVisible);

		/// <summary>
		/// Opens Google Street View at the POI. Coordinates are formatted with six decimals in the
		/// invariant culture, so 48.1372 becomes "48.137200" whatever the user's locale is.
		/// </summary>
		private void ExecuteSelectPOICommand(PoiViewModel poi)
		{
			try
			{
				string str = poi.Location.Latitude.ToString("0,0.000000", CultureInfo.InvariantCulture) + "," + poi.Location.Longitude.ToString("0,0.000000", CultureInfo.InvariantCulture);
				string page = "https://maps.google.com/?cbll=" + str + $"&cbp=11,{0},0,0,0&layer=c";
				ModalBrowserView2.NavigateTo(page, false, true, false, Guid.NewGuid().ToString());
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("Failed to open this POI with google streetview: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		#endregion

		#region StartRouteHereCommand

		public ICommand StartRouteHereCommand => startRouteHereCommand ??= new Commands.CommandHandler(poi => ExecuteStartRouteHereCommand((PoiViewModel)poi), () => true);

		/// <summary>
		/// Builds a new route starting at the POI through the static main view model, then redraws
		/// that route.
		/// </summary>
		private void ExecuteStartRouteHereCommand(PoiViewModel poi)
		{
			try
			{
				MainViewModel.Current.CreateRouteFromPOI(poi);
				MainViewModel.Current.DisplayRouteOnMap(MainViewModel.Current.CurrentRoute, false, false);
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("Failed to start the route at this POI: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		#endregion

		#region CreateViaPointHereCommand

		public ICommand CreateViaPointHereCommand => createViaPointHereCommand ??= new Commands.CommandHandler(poi => ExecuteCreateViaPointHereCommand((PoiViewModel)poi), () => true);

		private void ExecuteCreateViaPointHereCommand(PoiViewModel poi)
		{
			try
			{
				MainViewModel.Current.CreateViaPointFromPOI(poi);
				MainViewModel.Current.DisplayRouteOnMap(MainViewModel.Current.CurrentRoute, false, false);
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("Failed to start the route at this POI: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		#endregion

		#region EndRouteHereCommand

		public ICommand EndRouteHereCommand => endRouteHereCommand ??= new Commands.CommandHandler(poi => ExecuteEndRouteHereCommand((PoiViewModel)poi), () => true);

		private void ExecuteEndRouteHereCommand(PoiViewModel poi)
		{
			try
			{
				MainViewModel.Current.CreateRouteToPOI(poi);
				MainViewModel.Current.DisplayRouteOnMap(MainViewModel.Current.CurrentRoute, false, false);
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("Failed to craete a route to this POI: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		#endregion

		#region RemovePOICommand

		public ICommand RemovePOICommand => removePOICommand ??= new Commands.CommandHandler(poi => ExecuteRemovePOICommand((PoiViewModel)poi), () => true);

		/// <summary>
		/// Removal and deletion send the same message and differ only in its flag: false here, true
		/// for DeletePOICommand. The receiver acts on the flag.
		/// </summary>
		private void ExecuteRemovePOICommand(PoiViewModel poi)
		{
			try
			{
				Messenger.Default.Send(new Messages.DeletePOIMessage(poi, false));
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("Failed to remote this POI: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		#endregion

		#region DeletePOICommand

		public ICommand DeletePOICommand => deletePOICommand ??= new Commands.CommandHandler(poi => ExecuteDeletePOICommand((PoiViewModel)poi), () => true);

		private void ExecuteDeletePOICommand(PoiViewModel poi)
		{
			try
			{
				Messenger.Default.Send(new Messages.DeletePOIMessage(poi, true));
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("Failed to delete this POI: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
		#endregion

		#region RemoveUnreferencedPOIsCommand

		/// <summary>
		/// Unlike the delete variant, removal is enabled only while a valid route exists.
		/// </summary>
		public ICommand RemoveUnreferencedPOIsCommand => removeUnreferencedPOIsCommand ??= new Commands.CommandHandler(() => ExecuteRemoveUnreferencedPOIsCommand(), () => (MainViewModel.CurrentRoute?.IsValid ?? false) && IsVisible && POIs.Any());
		private void ExecuteRemoveUnreferencedPOIsCommand()
		{
			RemoveUnreferencedPOIs(false);
		}
		#endregion

		#region DeleteUnreferencedPOIsCommand

		public ICommand DeleteUnreferencedPOIsCommand => deleteUnreferencedPOIsCommand ??= new Commands.CommandHandler(() => ExecuteDeleteUnreferencedPOIsCommand(), () => IsVisible && POIs.Any());
		private void ExecuteDeleteUnreferencedPOIsCommand()
		{
			RemoveUnreferencedPOIs(true);
		}

		/// <summary>
		/// A POI counts as referenced if a route point carries its GUID. Matching falls back to
		/// names only when no route point has a GUID. Without a route, every POI is unreferenced.
		/// </summary>
		private void RemoveUnreferencedPOIs(bool permanently)
		{
			try
			{
				List<PoiViewModel> referenced = new List<PoiViewModel>();

				if (MainViewModel?.CurrentRoute?.RoutePoints?.Any() ?? false)
				{
					var routePoints = MainViewModel.CurrentRoute.RoutePoints.ToList();
					if (routePoints.Any(p => p.HasPOIGuid))
					{
						foreach (var poi in MainViewModel.POIs)
						{
							if (routePoints.Any(p => p.HasPOIGuid && p.POIGuid == poi.GUID))
								referenced.Add(poi);
						}
					}
					else
					{
						foreach (var poi in MainViewModel.POIs)
						{
							if (routePoints.Any(p => p.Name == poi.Name))
								referenced.Add(poi);
						}
					}
				}

				// Referenced POIs are compared by instance. Every other POI is taken off the map,
				// and in permanent mode its images and database row are also deleted, saving once
				// per POI. The database view is told to refresh at the end either way.
				foreach (var poi in MainViewModel.POIs.ToList())
				{
					if (!referenced.Contains(poi))
					{
						MainViewModel.Map.TryRemovePOI(poi);
						if (permanently)
						{
							POI poiObj = MainViewModel.DB.POIs.FirstOrDefault(p => p.GUID == poi.GUID);
							if (poiObj is not null)
							{
								DatabaseFileHelper.DeletePoiImages(poiObj.Attachment, poiObj.GUID);
								this.MainViewModel.DB.POIs.Remove(poiObj);
								this.MainViewModel.DB.SaveChanges();
							}
						}
					}
				}

				Messenger.Default.Send(new Messages.RefreshDatabaseViewMessage());

			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("Failed to remove POIs: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		#endregion

		#region RemovePOIsCommand

		public ICommand RemovePOIsCommand => removePOIsCommand ??= new Commands.CommandHandler(() => ExecuteRemovePOIsCommand(), () => IsVisible && POIs.Any());

		/// <summary>
		/// Runs the main window's remove command, then also clears the shared collection that this
		/// list mirrors.
		/// </summary>
		private void ExecuteRemovePOIsCommand()
		{
			try
			{
				if (MainViewModel.RemovePOIsCommand.CanExecute(null))
				{
					MainViewModel.RemovePOIsCommand.Execute(null);
					this.POIs.Clear();
				}
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("Failed to remove POIs: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		#endregion

		#region RemoveListedPOIsCommand

		public ICommand RemoveListedPOIsCommand => removeListedPOIsCommand ??= new Commands.CommandHandler(() => ExecuteRemoveListedPOIsCommand(), () => IsVisible && POIs.Any());

		/// <summary>
		/// With a mixed category filter, only POIs that pass the view and lie inside the map bounds
		/// are removed, and the category list is refreshed afterwards. Otherwise every POI inside
		/// the map bounds is removed.
		/// </summary>
		private void ExecuteRemoveListedPOIsCommand()
		{
			try
			{
				if (IsPOICategoryFilterActive && poisCollectionView.OfType<PoiViewModel>().Any())
				{
					foreach (var poi in poisCollectionView.OfType<PoiViewModel>().ToList())
					{
						if (MainViewModel.Map.BoundingRectangeContainsLocation(poi.Location))
							Messenger.Default.Send(new Messages.RemovePOIFromPOIsMessage(poi));
					}
					POICategoriesViewModel.Refresh();
				}
				else
				{
					foreach (var poi in MainViewModel.POIs.ToList())
					{
						if (MainViewModel.Map.BoundingRectangeContainsLocation(poi.Location))
							Messenger.Default.Send(new Messages.RemovePOIFromPOIsMessage(poi));
					}
				}
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("Failed to remove POIs: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		#endregion

		#region RemoveUnselectedPOIsCommand

		public ICommand RemoveUnselectedPOIsCommand => removeUnselectedPOIsCommand ??= new Commands.CommandHandler(() => ExecuteRemoveUnselectedPOIsCommand(), () => IsVisible && SelectedPOI is not null && POIs.Any());

		/// <summary>
		/// Removes every POI in the filtered view except the current selection, compared by
		/// instance.
		/// </summary>
		private void ExecuteRemoveUnselectedPOIsCommand()
		{
			try
			{
				foreach (var poi in poisCollectionView.OfType<PoiViewModel>().Where(p => p != SelectedPOI).ToList())
				{
					Messenger.Default.Send(new Messages.RemovePOIFromPOIsMessage(poi));
				}
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("Failed to remove unselected POIs: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		#endregion

		#region RemoveUnlistedPOIsCommand

		public ICommand RemoveUnlistedPOIsCommand => removeUnlistedPOIsCommand ??= new Commands.CommandHandler(() => ExecuteRemoveUnlistedPOIsCommand(), () => IsVisible && POIs.Any());

		/// <summary>
		/// A POI counts as listed when a POI with the same GUID passes the view, and every other
		/// POI is removed.
		/// </summary>
		private void ExecuteRemoveUnlistedPOIsCommand()
		{
			try
			{
				foreach (var poi in this.MainViewModel.POIs.ToList())
				{
					if (!poisCollectionView.OfType<PoiViewModel>().Any(p => p.GUID == poi.GUID))
					{
						Messenger.Default.Send(new Messages.RemovePOIFromPOIsMessage(poi));
					}
				}
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("Failed to remove POIs: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		#endregion

		#region DeletePOIsCommand

		public ICommand DeletePOIsCommand => deletePOIsCommand ??= new Commands.CommandHandler(() => ExecuteDeletePOIsCommand(), () => IsVisible && POIs.Any());

		/// <summary>
		/// After confirmation, every POI is sent for permanent deletion. The progress dialog counts
		/// one step per POI and stops at the next item once cancellation is requested. The finally
		/// block closes the dialog on every path.
		/// </summary>
		private void ExecuteDeletePOIsCommand()
		{
			try
			{
				if (MessageBoxEx.Show(this.View, Resources.Warning_DeleteThesePOIsPermanently, Resources.Text_Warning, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
				{
					ProgressInfoManager.Current.Open(this.View, 0, this.POIs.Count(), 0, Resources.Progress_DeletingPOIs, null, nameof(ExecuteDeletePOIsCommand));
					foreach (var poi in POIs.ToList())
					{
						Messenger.Default.Send(new Messages.DeletePOIMessage(poi, true));
						ProgressInfoManager.Current.IncrementProgress(nameof(ExecuteDeletePOIsCommand));
						if (ProgressInfoManager.Current.IsCancellationRequested)
							break;
					}
				}
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("Failed to delete POIs: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
			finally
			{
				ProgressInfoManager.Current.Close(false, nameof(ExecuteDeletePOIsCommand));
			}
		}

		#endregion

		#region DeleteUnlistedPOIsCommand

		public ICommand DeleteUnlistedPOIsCommand => deleteUnlistedPOIsCommand ??= new Commands.CommandHandler(() => ExecuteDeleteUnlistedPOIsCommand(), () => IsVisible && POIs.Any());

		/// <summary>
		/// Here "unlisted" means outside the current map bounds. The progress dialog still counts
		/// every POI, including the ones that are skipped.
		/// </summary>
		private void ExecuteDeleteUnlistedPOIsCommand()
		{
			try
			{
				if (MessageBoxEx.Show(this.View, Resources.Warning_DeleteThesePOIsPermanently, Resources.Text_Warning, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
				{
					ProgressInfoManager.Current.Open(this.View, 0, this.POIs.Count(), 0, Resources.Progress_DeletingPOIs, null, nameof(ExecuteDeleteUnlistedPOIsCommand));
					foreach (var poi in this.MainViewModel.POIs.ToList())
					{
						if (!MainViewModel.Map.BoundingRectangeContainsLocation(poi.Location))
							Messenger.Default.Send(new Messages.DeletePOIMessage(poi, true));
						ProgressInfoManager.Current.IncrementProgress(nameof(ExecuteDeleteUnlistedPOIsCommand));
						if (ProgressInfoManager.Current.IsCancellationRequested)
							break;
					}
				}

			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("Failed to delete POIs: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
			finally
			{
				ProgressInfoManager.Current.Close(false, nameof(ExecuteDeleteUnlistedPOIsCommand));
			}
		}

		#endregion

		#region DeleteListedPOIsCommand

		public ICommand DeleteListedPOIsCommand => deleteListedPOIsCommand ??= new Commands.CommandHandler(() => ExecuteDeleteListedPOIsCommand(), () => IsVisible && POIs.Any());

		/// <summary>
		/// Mirrors ExecuteRemoveListedPOIsCommand with permanent deletion and progress. In both
		/// branches only POIs inside the map bounds are deleted. The database view is refreshed
		/// once the loop ends or is cancelled.
		/// </summary>
		private void ExecuteDeleteListedPOIsCommand()
		{
			try
			{
				if (MessageBoxEx.Show(this.View, Resources.Warning_DeleteThesePOIsPermanently, Resources.Text_Warning, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
				{
					if (IsPOICategoryFilterActive && poisCollectionView.OfType<PoiViewModel>().Any())
					{
						var listedItems = this.poisCollectionView.OfType<PoiViewModel>().ToList();
						ProgressInfoManager.Current.Open(this.MainViewModel.Parent, 0, listedItems.Count, 0, Resources.Progress_DeletingPOIs, null, nameof(ExecuteDeleteListedPOIsCommand));
						foreach (var poi in listedItems)
						{
							if (this.MainViewModel.Map.BoundingRectangeContainsLocation(poi.Location))
								Messenger.Default.Send(new Messages.DeletePOIMessage(poi, true));

							ProgressInfoManager.Current.IncrementProgress(nameof(ExecuteDeleteListedPOIsCommand));
							if (ProgressInfoManager.Current.IsCancellationRequested)
								break;
						}
						POICategoriesViewModel.Refresh();
					}
					else
					{
						var listedItems = this.POIs.ToList();
						ProgressInfoManager.Current.Open(this.MainViewModel.Parent, 0, listedItems.Count, 0, Resources.Progress_DeletingPOIs, null, nameof(ExecuteDeleteListedPOIsCommand));
						foreach (var poi in listedItems)
						{
							if (this.MainViewModel.Map.BoundingRectangeContainsLocation(poi.Location))
								Messenger.Default.Send(new Messages.DeletePOIMessage(poi, true));
							ProgressInfoManager.Current.IncrementProgress(nameof(ExecuteDeleteListedPOIsCommand));
							if (ProgressInfoManager.Current.IsCancellationRequested)
								break;
						}
					}
					Messenger.Default.Send(new DorsaTia.Messages.RefreshDatabaseViewMessage());
				}
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("Failed to delete POIs: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
			finally
			{
				ProgressInfoManager.Current.Close(false, nameof(ExecuteDeleteListedPOIsCommand));
			}
		}

		#endregion

		#region CenterMapAtPOICommand

		public ICommand CenterMapAtPOICommand => centerMapAtPOICommand ??= new Commands.CommandHandler(args => ExecuteCenterMapAtPOICommand((MouseButtonEventArgs)args), () => IsVisible && POIs.Any());

		/// <summary>
		/// The mouse arguments are not used; the current selection is centred instead. The zoom is
		/// raised to at least 12, so 9 becomes 12 while 15 stays. The POI layer is switched on if
		/// it is hidden.
		/// </summary>
		private void ExecuteCenterMapAtPOICommand(MouseButtonEventArgs args)
		{
			try
			{
				if (SelectedPOI is not null)
				{
					MainViewModel.Map.Center = SelectedPOI.Location;
					if (MainViewModel.Map.ZoomLevel < 12)
						MainViewModel.Map.ZoomLevel = 12;

					if (!MainViewModel.IsPOIsVisible)
					{
						if (MainViewModel.ShowPOIsCommand.CanExecute(null))
							MainViewModel.ShowPOIsCommand.Execute(null);
					}
				}
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("Failed to center the map at the double clicked POI: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		#endregion

		#region ResetHighlightedPOIsCommand

		public ICommand ResetHighlightedPOIsCommand => resetHighlightedPOIsCommand ??= new Commands.CommandHandler(() => ExecuteResetHighlightedPOIsCommand(), () => true);

		private void ExecuteResetHighlightedPOIsCommand()
		{
			try
			{
				ResetHighlightedPOIs();
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("Failed to reset the preview POI: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		#endregion

		#region FirstPOICommand
		public ICommand FirstPOICommand => firstPOICommand ?? (firstPOICommand = new Commands.CommandHandler(() => ExecuteFirstPOICommand(), () => IsVisible && FilteredPOIs.Any()));

		private void ExecuteFirstPOICommand()
		{
			try
			{
				SelectedPOI = FilteredPOIs.FirstOrDefault();
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("This action failed POI: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
		#endregion

		#region LastPOICommand
		public ICommand LastPOICommand => lastPOICommand ?? (lastPOICommand = new Commands.CommandHandler(() => ExecuteLastPOICommand(), () => IsVisible && FilteredPOIs.Any()));

		private void ExecuteLastPOICommand()
		{
			try
			{
				SelectedPOI = FilteredPOIs.LastOrDefault();
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("This action failed POI: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
		#endregion

		#region PrevPOICommand
		public ICommand PrevPOICommand => prevPOICommand ?? (prevPOICommand = new Commands.CommandHandler(() => ExecutePrevPOICommand(), () => IsVisible && FilteredPOIs.Any()));

		/// <summary>
		/// With zero or one entries there is nothing to step to. Otherwise navigation wraps: from
		/// the entry the list reports as first, it goes to the last. NextPOICommand does the same
		/// in reverse.
		/// </summary>
		private void ExecutePrevPOICommand()
		{
			try
			{
				if (FilteredPOIs.Count() <= 1)
					return;
				if (FilteredPOIs.IsFirst(SelectedPOI))
					SelectedPOI = FilteredPOIs.LastOrDefault();
				else
					SelectedPOI = FilteredPOIs.GetPrevious(SelectedPOI);
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("This action failed POI: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
		#endregion

		#region NextPOICommand
		public ICommand NextPOICommand => nextPOICommand ?? (nextPOICommand = new Commands.CommandHandler(() => ExecuteNextPOICommand(), () => IsVisible && FilteredPOIs.Any()));

		private void ExecuteNextPOICommand()
		{
			try
			{
				if (FilteredPOIs.Count() <= 1)
					return;
				if (FilteredPOIs.IsLast(SelectedPOI))
					SelectedPOI = FilteredPOIs.FirstOrDefault();
				else
					SelectedPOI = FilteredPOIs.GetNext(SelectedPOI);
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("This action failed POI: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
		#endregion

		#region PreviewPOIImageCommand

		public ICommand PreviewPOIImageCommand => previewPOIImageCommand ?? (previewPOIImageCommand = new Commands.CommandHandler(poi => ExecutePreviewPOIImageCommand((PoiViewModel)poi), () => true));

		/// <summary>
		/// Selects the POI and resets the cached image. The popup opens only when the attachment
		/// resolves to an existing file. Without an attachment the popup is hidden, and when the
		/// file is missing its visibility is left unchanged.
		/// </summary>
		private void ExecutePreviewPOIImageCommand(PoiViewModel poi)
		{
			SelectedPOI = poi;
			RefreshImage();
			if (poi is not null && !string.IsNullOrEmpty(poi.Attachment))
			{
				var filename = DatabaseFileHelper.ResolvePoiFile(poi.Attachment);
				if (!string.IsNullOrEmpty(filename))
				{
					if (File.Exists(filename))
					{
						CurrentPOIImagePreviewFilename = filename;
						IsPOIImagePreviewVisible = true;
					}
				}
			}
			else
				IsPOIImagePreviewVisible = false;
		}

		public bool IsPOIImagePreviewVisible
		{
			get => isPOIImagePreviewVisible;
			set
			{
				SetProperty(ref isPOIImagePreviewVisible, value);
			}
		}

		/// <summary>
		/// Changing the file name drops the cached bitmap, so the next read of
		/// CurrentPOIImagePreview loads the new file.
		/// </summary>
		public string CurrentPOIImagePreviewFilename
		{
			get
			{
				return currentPOIImagePreviewFilename;
			}
			set
			{
				SetProperty(ref currentPOIImagePreviewFilename, value);

				currentPOIImagePreview = null;
				OnPropertyChanged(nameof(CurrentPOIImagePreview));
			}
		}

		/// <summary>
		/// Drops the cached bitmap and raises the changes for the image-related properties that
		/// depend on SelectedPOI.
		/// </summary>
		private void RefreshImage()
		{
			currentPOIImagePreview = null;
			OnPropertyChanged(nameof(CurrentPOIImagePreview));
			OnPropertyChanged(nameof(HasImage));
			OnPropertyChanged(nameof(HasStreetSideImage));
		}

		public bool HasImage => SelectedPOI is not null && (SelectedPOI.HasStreetSideImage || SelectedPOI.IsAttachmentTypePhoto);

		public bool HasStreetSideImage => SelectedPOI is not null && SelectedPOI.HasStreetSideImage;

		/// <summary>
		/// Extensions are lowered before comparison, so "photo.JPG" counts and "map.png" does not.
		/// </summary>
		public bool IsAttachmentTypePhoto
		{
			get
			{
				if (SelectedPOI is null || !SelectedPOI.IsAttachmentValid)
					return false;
				var extension = Path.GetExtension(SelectedPOI.Attachment.ToLowerInvariant());
				if (extension == ".jpg" || extension == ".jpeg" || extension == ".heic")
					return true;
				return false;
			}
		}

		/// <summary>
		/// Loads the bitmap lazily and caches it until the file name changes. OnLoad reads the
		/// whole file during EndInit, so the file is not kept open. IgnoreImageCache forces a fresh
		/// read, and Freeze makes the bitmap immutable and usable across threads. On failure the
		/// error is traced and null is returned.
		/// </summary>
		public BitmapSource CurrentPOIImagePreview
		{
			get
			{
				try
				{
					if (currentPOIImagePreview is null && !string.IsNullOrEmpty(CurrentPOIImagePreviewFilename) && File.Exists(CurrentPOIImagePreviewFilename))
					{
						var bitmapImage = new BitmapImage();
						bitmapImage.BeginInit();
						bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
						bitmapImage.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
						bitmapImage.UriSource = new Uri(CachedFileHelper.GetAttachedPicturePath(CurrentPOIImagePreviewFilename));
						bitmapImage.EndInit();
						bitmapImage.Freeze();
						currentPOIImagePreview = bitmapImage;
					}
					return currentPOIImagePreview;
				}
				catch (Exception ex)
				{
					Trace.WriteLine($"POILiveView.CurrentPOIImagePreview failed: {ex}", "Error");
				}
				return null;
			}
		}

		#endregion

		#region SortingCriteria

		/// <summary>
		/// The offered criteria depend on context: a valid track wins, then a valid route, and
		/// otherwise the radius-search set is used.
		/// </summary>
		public Dictionary<POISortingCriteriaEnum, string> SortingCriterias
		{
			get
			{
				if (MainViewModel.IsCurrentTrackValid)
				{
					return POISortingCriteria.AlongTrack;
				}
				if (MainViewModel.IsCurrentRouteValid)
				{
					return POISortingCriteria.AlongRoute;
				}
				return POISortingCriteria.RadiusSearch;
			}
		}

		/// <summary>
		/// Stored as an int in the user settings. The setter always raises the change, which
		/// re-sorts through OnPropertyChanged even when the value is unchanged.
		/// </summary>
		public POISortingCriteriaEnum SelectedSorting
		{
			get { return (POISortingCriteriaEnum)Settings.Default.SelectedRouteSortingCriteria; }
			set
			{
				Settings.Default.SelectedRouteSortingCriteria = (int)value;
				OnPropertyChanged(nameof(SelectedSorting));
			}
		}

		public bool IsSortOrderAscending
		{
			get { return isSortOrderAscending; }
			set
			{
				SetProperty(ref isSortOrderAscending, value);
			}
		}
		#endregion

		#region SortPreviewCommand

		public ICommand SortPreviewCommand => sortPreviewCommand ??= new Commands.CommandHandler(direction => ExecuteSortPreviewCommand((string)direction), () => true);

		/// <summary>
		/// The direction argument is not used. Each call flips the order and re-sorts.
		/// </summary>
		private void ExecuteSortPreviewCommand(string direction)
		{
			IsSortOrderAscending = !IsSortOrderAscending;
			UpdateSorting(SelectedSorting, IsSortOrderAscending);
		}

		/// <summary>
		/// Computes a SortingDistance, or clears it for Name, builds the order for the chosen
		/// criterion, numbers the items 0..n-1 in that order and sorts the collection in place by
		/// that number. For names B, A, C ascending: A gets 0, B 1, C 2. The selection is put back
		/// after the in-place sort.
		/// </summary>
		private void UpdateSorting(POISortingCriteriaEnum sorting, bool isAscending)
		{
			try
			{
				if (!FilteredPOIs.Any())
					return;

				IOrderedEnumerable<PoiViewModel> sortedPreview = null;
				switch (sorting)
				{
					case POISortingCriteriaEnum.Name:
						// Clear all other sorting values.
						FilteredPOIs.ToList().ForEach(p => p.SortingDistance = null);
						sortedPreview = isAscending
							? FilteredPOIs.OrderBy(p => p.Name)
							: FilteredPOIs.OrderByDescending(p => p.Name);
						break;
					case POISortingCriteriaEnum.DistanceToMapCenter:
						// Ascending order puts POIs whose distance is null before all others,
						// because nullable comparison ranks null lowest.
						UpdatePOISortingDistance(MapCenter);

						sortedPreview = isAscending
							? FilteredPOIs.OrderBy(p => p.SortingDistance)
							: FilteredPOIs.OrderByDescending(p => p.SortingDistance);
						break;
					case POISortingCriteriaEnum.DistanceToMyLocation:
						UpdatePOISortingDistance(MainViewModel.MyLocation);

						sortedPreview = isAscending
							? FilteredPOIs.OrderBy(p => p.SortingDistance)
							: FilteredPOIs.OrderByDescending(p => p.SortingDistance);
						break;
					case POISortingCriteriaEnum.DistanceToTrackOrRoute:
						// A track is preferred over a route. Without either, the map centre is
						// used.
						if (MainViewModel.IsCurrentTrackValid)
						{
							UpdatePOISortingDistance(MainViewModel.CurrentTrack);
						}
						else if (MainViewModel.IsCurrentRouteValid)
						{
							UpdatePOISortingDistance(MainViewModel.CurrentRoute);
						}
						else
						{
							UpdatePOISortingDistance(MapCenter);
						}
						sortedPreview = isAscending
							? FilteredPOIs.OrderBy(p => p.SortingDistance)
							: FilteredPOIs.OrderByDescending(p => p.SortingDistance);
						break;
					case POISortingCriteriaEnum.DistanceToTrackOrRouteStart:
						// When the route or its start point is missing, no distances are updated
						// and earlier values decide the order.
						UpdatePOISortingDistance(MainViewModel?.CurrentRoute?.StartPoint?.Location);
						sortedPreview = isAscending
							? FilteredPOIs.OrderBy(p => p.SortingDistance)
							: FilteredPOIs.OrderByDescending(p => p.SortingDistance);
						break;
					case POISortingCriteriaEnum.DistanceToTrackOrRouteRouteEnd:
						UpdatePOISortingDistance(MainViewModel?.CurrentRoute?.EndPoint?.Location);
						sortedPreview = isAscending
							? FilteredPOIs.OrderBy(p => p.SortingDistance)
							: FilteredPOIs.OrderByDescending(p => p.SortingDistance);
						break;
					case POISortingCriteriaEnum.DistanceToTrackOrRouteCenter:
						// Without a centre point, distances are cleared and the list order is left
						// unchanged. Otherwise the distances come from the route's centre point.
						if (GetCenterPoint() == null)
						{
							FilteredPOIs.ToList().ForEach(p => p.SortingDistance = null);
						}
						else
						{

							UpdatePOISortingDistance(MainViewModel?.CurrentRoute?.CenterPoint?.GetLocation());

							sortedPreview = isAscending
								? FilteredPOIs.OrderBy(p => p.SortingDistance)
								: FilteredPOIs.OrderByDescending(p => p.SortingDistance);
						}
						break;
				}

				if (sortedPreview is not null)
				{
					int sortId = 0;
					foreach (var p in sortedPreview)
					{
						p.SortingId = sortId++;
					}
					var lastSelectedPOI = SelectedPOI;
					FilteredPOIs.Sort(r => r.SortingId, new DorsaTia.Helpers.CompareHelperInt());
					SelectedPOI = lastSelectedPOI;
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"POIPowerSearchViewModel.UpdateSorting failed: {ex}", "Error");
			}
		}

		/// <summary>
		/// The route's centre point is used when the route is valid, otherwise the track's. It
		/// returns null when neither is valid or the chosen one has no centre.
		/// </summary>
		private Location GetCenterPoint()
		{
			if (MainViewModel.IsCurrentRouteValid)
			{
				GpxRoutePoint point = MainViewModel.CurrentRoute.CenterPoint;
				if (point == null)
					return null;
				return point.GetLocation();
			}
			else if (MainViewModel.IsCurrentTrackValid)
			{
				GpxTrackPoint point = MainViewModel.CurrentTrack.CenterPoint;
				if (point == null)
					return null;
				return point.GetLocation();
			}
			return null;
		}

		/// <summary>
		/// Null or invalid locations leave all distances as they were.
		/// </summary>
		private void UpdatePOISortingDistance(Location location)
		{
			if (location != null)
			{
				if (location.IsValid())
				{
					foreach (var poi in FilteredPOIs)
					{
						poi.SortingDistance = poi.Location.DistanceFrom(location);
					}
				}
			}
		}

		/// <summary>
		/// A track needs at least two points. Each POI's distance is its distance to the nearest
		/// track point, not to a segment between points.
		/// </summary>
		private void UpdatePOISortingDistance(CurrentTrackViewModel track)
		{
			if (track is not null && track.TrackPoints.Count >= 2)
			{
				foreach (var poi in FilteredPOIs)
				{
					poi.SortingDistance = GetMinDistanceToTrack(poi, track);
				}
			}
		}

		private void UpdatePOISortingDistance(RouteViewModel route)
		{
			if (route is not null && route.RoutePoints.Count >= 2)
			{
				foreach (var poi in FilteredPOIs)
				{
					poi.SortingDistance = GetMinDistanceToRoute(poi, route);
				}
			}
		}

		/// <summary>
		/// Starts from positive infinity, so a track without points yields infinity and such POIs
		/// sort last in ascending order.
		/// </summary>
		private double GetMinDistanceToTrack(PoiViewModel poi, CurrentTrackViewModel track)
		{
			double distance = double.PositiveInfinity;
			var location = new GpxPoint()
			{
				Latitude = poi.Location.Latitude,
				Longitude = poi.Location.Longitude
			};

			if (track != null && track.TrackPoints != null && track.TrackPoints.Any())
			{
				foreach (var point in track.TrackPoints)
				{
					var d = point.GetDistanceFrom(location);
					if (d < distance)
					{
						distance = d;
					}
				}
			}

			return distance;
		}

		/// <summary>
		/// Uses the calculated route points, not the user's route points. Without calculated points
		/// the result is positive infinity.
		/// </summary>
		private double GetMinDistanceToRoute(PoiViewModel poi, RouteViewModel route)
		{
			double distance = double.PositiveInfinity;
			var location = new GpxPoint()
			{
				Latitude = poi.Location.Latitude,
				Longitude = poi.Location.Longitude
			};

			if (route != null && route.HasCalculatedPoints)
			{
				foreach (var point in route.CalculatedPoints)
				{
					var d = point.GetDistanceFrom(location);
					if (d < distance)
					{
						distance = d;
					}
				}
			}

			return distance;
		}
		#endregion
	}
}
