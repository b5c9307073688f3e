/*
 * Backs the database panel that lists tracks, routes and POIs from the shared GpxDataModel. It
 * keeps per-category collections, selections, search text, sort order and a lazily loaded POI
 * picture preview for the view to bind to. The constructor makes the three collections safe to
 * change from background threads, subscribes to messenger events and loads the saved filter
 * favorites. The message handlers drive the panel from outside: they jump to one item by Id,
 * filter POIs by a clicked hashtag, export the whole database to a folder, import chosen files,
 * and save the undocked window position on shutdown.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Drawing;
using System.Windows;
using GalaSoft.MvvmLight.CommandWpf;
using System.Collections.Generic;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Media.Imaging;
using System.Text.RegularExpressions;
using MetadataExtractor;
using SharpKml.Base;
using MetadataExtractor.Formats.Exif;
using Newtonsoft.Json;
using DorsaTia.Contracts;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Views;
using File = System.IO.File;
using Path = System.IO.Path;
using Point = System.Windows.Point;

namespace DorsaTia.ViewModels
{
	public partial class DatabaseViewModel : ViewModelBase, IWindowPersistance
	{
		/// <summary>
		/// Explicit interface implementation, so this key is reachable only through
		/// IWindowPersistance; it names the stored position that PersistWindowPosition writes on
		/// shutdown.
		/// </summary>
		string IWindowPersistance.PersistanceName => "DatabaseWindowView";

		private ObservableCollection<Track> tracks;
		/// <summary>
		/// Selections start as empty lists rather than null, so HasSelectedTracks,
		/// HasSelectedRoutes and HasSelectedPOIs read false before the view has bound anything.
		/// </summary>
		private IList selectedTracks = new ArrayList();
		private ObservableCollection<Route> routes;
		private IList selectedRoutes = new ArrayList();
		private ObservableCollection<POI> pois;
		private IList selectedPOIs = new ArrayList();
		private bool hasDuplicatePOIs;
		/// <summary>
		/// Lazy match, so each quoted phrase is captured separately: the text "a" "b c" gives two
		/// matches, with group 1 holding a and then b c.
		/// </summary>
		private Regex QuotedSearchParamsRegex = new Regex("\"(.+?)\"");
		/// <summary>
		/// Matches key="value" pairs whose key holds no dash or space; for name="Old Mill", group 1
		/// is Old Mill.
		/// </summary>
		private Regex FulltextSearchParamsRegex = new Regex("[^- ]*=\"(.+?)\"");
		private string searchParameters;
		private string searchResultDisplayText;
		private string selectedItemsDisplayText;
		private bool isVisible;
		private bool isUndocked;
		private bool isDatabaseItemPreviewActive;
		private bool isPOIImagePreviewVisible;
		private string currentPOIImagePreviewFilename;
		private BitmapSource currentPOIImagePreview;
		private double height;
		private DatabaseCategoryEnum selectedCategory;
		private DatabaseSortOrder databaseSortOrder;
		private ObservableCollection<string> databaseFilterFavorites;
		private string databaseFilterFavorite;
		private ICommand clearSearchCommand;
		private ICommand startSearchCommand;
		private ICommand unDockCommand;
		private ICommand closeCommand;
		private ICommand refreshCommand;
		private ICommand filterByBoundingBoxCommand;
		private ICommand switchToSmartFoldersCommand;
		private ICommand deleteSelectedCommand;
		private ICommand toggleSelectedRowCommand;
		private ICommand openSelectedCommand;
		private ICommand editSelectedCommand;
		private ICommand convertSelectedItemsCommand;
		private ICommand changeRatingCommand;
		private ICommand editPOITypesCommand;
		private ICommand editPOICategoriesCommand;
		private ICommand changePOITypeCommand;
		private ICommand changePOICategoryCommand;
		private ICommand validatePOIsCommand;
		private ICommand importTracksCommand;
		private ICommand deleteSelectedTracksCommand;
		private ICommand deleteSelectedRoutesCommand;
		private ICommand deleteSelectedPOIsCommand;
		private ICommand deleteAllOtherPOIsCommand;
		private ICommand deleteAllTracksCommand;
		private ICommand deleteAllRoutesCommand;
		private ICommand deleteAllPOIsCommand;
		private ICommand findDuplicatePOIsCommand;
		private ICommand deleteOlderDuplicatePOIsCommand;
		private ICommand deleteNewerDuplicatePOIsCommand;
		private ICommand importRoutesCommand;
		private ICommand importPOIsCommand;
		private ICommand exportAllTracksCommand;
		private ICommand uploadTrackToCloudCommand;
		private ICommand uploadRouteToCloudCommand;
		private ICommand exportSelectedTracksCommand;
		private ICommand exportAllRoutesCommand;
		private ICommand exportSelectedRoutesCommand;
		private ICommand exportAllPOIsCommand;
		private ICommand exportPOIsCommand;
		private ICommand exportPOIPictureCommand;
		private ICommand exportPOIPicturesCommand;
		private ICommand previewPOIImageCommand;
		private ICommand dragAndDropCommand;
		private ICommand manageHashTagsTrackCommand;
		private ICommand renameTrackCommand;
		private ICommand renameRouteCommand;
		private ICommand renamePOICommand;
		private ICommand manageHashTagsRouteCommand;
		private ICommand manageHashTagsPOICommand;

		public MainViewModel MainViewModel { get; }

		public GpxDataModel DB { get; private set; }

		/// <summary>
		/// Created on first read and returned unchanged after that. The constructor registers this
		/// same instance for collection synchronization, so it must stay the same object.
		/// </summary>
		public ObservableCollection<Track> Tracks
		{
			get
			{
				if (tracks == null)
					tracks = new ObservableCollection<Track>();
				return tracks;
			}
		}

		/// <summary>
		/// Replaces the whole list reference and notifies only SelectedTracks; HasSelectedTracks is
		/// recomputed on every read.
		/// </summary>
		public IList SelectedTracks
		{
			get { return selectedTracks; }
			set
			{
				selectedTracks = value;
				OnPropertyChanged(nameof(SelectedTracks));
			}
		}

		public bool HasSelectedTracks => SelectedTracks != null && SelectedTracks.Count > 0;

		public ObservableCollection<Route> Routes
		{
			get
			{
				if (routes == null)
					routes = new ObservableCollection<Route>();
				return routes;
			}
		}

		public IList SelectedRoutes
		{
			get { return selectedRoutes; }
			set
			{
				selectedRoutes = value;
				OnPropertyChanged(nameof(SelectedRoutes));
			}
		}

		public bool HasSelectedRoutes => SelectedRoutes != null && SelectedRoutes.Count > 0;


		public ObservableCollection<POI> POIs
		{
			get
			{
				if (pois == null)
					pois = new ObservableCollection<POI>();
				return pois;
			}
		}

		public IList SelectedPOIs
		{
			get => selectedPOIs; 
			set
			{
				selectedPOIs = value;
				OnPropertyChanged(nameof(SelectedPOIs));
			}
		}

		public bool HasSelectedPOIs => SelectedPOIs != null && SelectedPOIs.Count > 0;

		public bool HasDuplicatePOIs
		{
			get { return hasDuplicatePOIs; }
			set { SetProperty(ref hasDuplicatePOIs, value); }
		}

		/// <summary>
		/// IsSearchActive is derived from this value, so its change is raised as well. This happens
		/// even when SetProperty sees no change.
		/// </summary>
		public string SearchParameters
		{
			get { return searchParameters; }
			set
			{
				SetProperty(ref searchParameters, value);
				OnPropertyChanged(nameof(IsSearchActive));
			}
		}

		public bool IsSearchActive => !string.IsNullOrEmpty(SearchParameters);

		public string SearchResultDisplayText
		{
			get { return searchResultDisplayText; }
			set { SetProperty(ref searchResultDisplayText, value); }
		}

        public string SelectedItemsDisplayText
        {
            get { return selectedItemsDisplayText; }
            set { SetProperty(ref selectedItemsDisplayText, value); }
        }



        public bool IsVisible
		{
			get => isVisible;
			set
			{
				SetProperty(ref isVisible, value);
			}
		}

        public bool IsUndocked
        {
            get => isUndocked;
            set
            {
                SetProperty(ref isUndocked, value);
            }
        }

        /// <summary>
        /// Both buttons are enabled only while the panel is visible and still docked.
        /// </summary>
        public bool IsCloseButtonEnabled => IsVisible && !IsUndocked;
        public bool IsUndockButtonEnabled => IsVisible && !IsUndocked;

        public bool IsDatabaseItemPreviewActive
        {
            get { return isDatabaseItemPreviewActive; }
            set { SetProperty(ref isDatabaseItemPreviewActive, value); }
        }

        public bool IsPOIImagePreviewVisible
        {
            get { return isPOIImagePreviewVisible; }
            set { SetProperty(ref isPOIImagePreviewVisible, value); }
        }

        /// <summary>
        /// Setting a filename, even the same one again, drops the cached bitmap and notifies
        /// CurrentPOIImagePreview, so the next read loads the picture again.
        /// </summary>
        public string CurrentPOIImagePreviewFilename
        {
            get { return currentPOIImagePreviewFilename; }
            set
            {
                SetProperty(ref currentPOIImagePreviewFilename, value);
                currentPOIImagePreview = null;
                OnPropertyChanged(nameof(CurrentPOIImagePreview));
            }
        }

        /// <summary>
        /// Loads the bitmap on first read after the filename changes. It loads only if nothing is
        /// cached, the filename is non-empty and the file exists; otherwise it returns the cached
        /// value, which may be null.
        /// </summary>
        public BitmapSource CurrentPOIImagePreview
        {
            get
            {
                try
                {
                    if (currentPOIImagePreview == null && !string.IsNullOrEmpty(CurrentPOIImagePreviewFilename) && File.Exists(CurrentPOIImagePreviewFilename))
                    {
                        var bi = new BitmapImage();
                        bi.BeginInit();
                        // OnLoad reads the whole file during EndInit, so the file is not held open
                        // afterwards. IgnoreImageCache makes a replaced file under the same path
                        // load fresh.
                        bi.CacheOption = BitmapCacheOption.OnLoad;
                        bi.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                        // The picture is read from the path that
                        // CachedFileHelper.GetAttachedPicturePath returns for the filename, not
                        // from the filename itself.
                        bi.UriSource = new Uri(CachedFileHelper.GetAttachedPicturePath(CurrentPOIImagePreviewFilename));
                        bi.EndInit();
                        // Freezing makes the bitmap read-only, so threads other than the one that
                        // created it can use it.
                        bi.Freeze();

                        currentPOIImagePreview = bi;
                    }
                    return currentPOIImagePreview;
                }
                catch (Exception ex)
                {
                    // On failure the cache stays null, so every later read tries the load again.
                    Trace.WriteLine($"DatabaseViewModel.CurrentPOIImagePreview failed: {ex}", "Error");
                }
                return null;
            }
        }


        public double Height
		{
			get { return this.height; }
			set { SetProperty(ref height, value); }
		}

        public DatabaseCategoryEnum SelectedCategory
		{
			get { return selectedCategory; }
			set { SetProperty(ref selectedCategory, value); }
		}

		public List<DatabaseSortOrder> DatabaseSortOrderList
		{ 
			get
			{
				return DatabaseSortOrder.Values;
			}
		}

		/// <summary>
		/// On first read, falls back to DatabaseSortOrder.CurrentSortOrder when nothing has been
		/// set yet.
		/// </summary>
		public DatabaseSortOrder DatabaseSortOrder
		{
			get
			{
                if (databaseSortOrder == null)
                    databaseSortOrder = DatabaseSortOrder.CurrentSortOrder;
				return databaseSortOrder;
			}
			set
			{
				SetProperty(ref databaseSortOrder, value);
				// Every change is saved to user settings at once as the integer value of its enum.
				Properties.Settings.Default.DatabaseSortOrder = (int)databaseSortOrder.DatabaseSortOrderEnum;
				Properties.Settings.Default.Save();
			}
		}

		public ObservableCollection<string> DatabaseFilterFavorites
		{
			get
			{
				if (databaseFilterFavorites == null)
					databaseFilterFavorites = new ObservableCollection<string>();
				return databaseFilterFavorites;
			}
		}

		public string DatabaseFilterFavorite
		{
			get
			{
				return databaseFilterFavorite;
			}
			set
			{
				SetProperty(ref databaseFilterFavorite, value);
			}
		}

		/// <summary>
		/// The view model shares the main view model's database object instead of opening its own.
		/// </summary>
		public DatabaseViewModel(MainViewModel mainViewModel)
		{
			IsVisible = false;
			IsUndocked = false;
			this.MainViewModel = mainViewModel;
			this.DB = mainViewModel.DB;

			// After this, WPF bindings lock on tracksLock, routesLock and poisLock while reading.
			// Any background writer must take the same lock before changing the matching
			// collection.
			BindingOperations.EnableCollectionSynchronization(Tracks, tracksLock);
			BindingOperations.EnableCollectionSynchronization(Routes, routesLock);
			BindingOperations.EnableCollectionSynchronization(POIs, poisLock);

			Messenger.Default.Register<OnPOIImportFinishedMessage>(this, OnPOIImportFinished);
			Messenger.Default.Register<ExportAllDatabaseItemsRequestMessage>(this, OnExportAllDatabaseItemsRequest);
			Messenger.Default.Register<ImportDatabaseItemsRequestMessage>(this, OnImportDatabaseItemsRequest);
			Messenger.Default.Register<HashTagClickedMessage>(this, OnHashTagClicked);
			Messenger.Default.Register<ApplicationShutdownRequestMessage>(this, OnApplicationShutdownRequest);
			Messenger.Default.Register<SelectDatabaseItemMessage>(this, OnSelectDatabaseItem);

			// Favorites are loaded once, when the view model is built.
			ReadDatabaseFavorites();
		}

        private void OnApplicationShutdownRequest(ApplicationShutdownRequestMessage message)
        {
            if (IsUndocked)
                PersistWindowPosition();
        }

        /// <summary>
        /// Turns an outside request into an Id search. For example, a Track with Id 42 selects the
        /// Tracks category, sets the search text to "Id=42" and runs the search. An item type it
        /// does not handle throws NotSupportedException before any search starts.
        /// </summary>
        private void OnSelectDatabaseItem(SelectDatabaseItemMessage message)
        {
			switch (message.ItemType)
			{
				case GpxItemType.Track:
					SelectedCategory = DatabaseCategoryEnum.Tracks;
					SearchParameters = $"Id={message.Id}";
					break;

                case GpxItemType.Route:
                    SelectedCategory = DatabaseCategoryEnum.Routes;
                    SearchParameters = $"Id={message.Id}";
                    break;

                case GpxItemType.POI:
                    SelectedCategory = DatabaseCategoryEnum.POIs;
                    SearchParameters = $"Id={message.Id}";
                    break;

                default:
					throw new NotSupportedException();
			}

			ExecuteStartSearchCommand();
        }

		/// <summary>
		/// The favorites file holds a JSON list of strings. The current favorites are replaced only
		/// when the list deserializes and has at least one entry. A missing file, empty list or
		/// null result leaves them as they were, and read or parse errors are only traced.
		/// </summary>
		private void ReadDatabaseFavorites()
        {
			try
			{
				if (File.Exists(PathHelper.GetDatabaseFavoritesFilename()))
				{
					var json = File.ReadAllText(PathHelper.GetDatabaseFavoritesFilename());
					var list = JsonConvert.DeserializeObject(json, typeof(List<string>)) as List<string>;
					if (list != null && list.Any())
					{
						DatabaseFilterFavorites.Clear();
						foreach (var item in list)
							DatabaseFilterFavorites.Add(item);
					}
				}
			}
			catch (Exception ex)
            {
				Trace.WriteLine($"DatabaseViewModel.ReadDatabaseFavorites failed: {ex}", "Error");
			}
		}

		private void OnPOIImportFinished(OnPOIImportFinishedMessage obj)
        {
			try
			{
				// Reloads from a ToList snapshot, so the view sees the POI set as it was at that
				// moment.
				POIs.Reload(DB.POIs.ToList());
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"DatabaseViewModel.OnPOIImportFinished failed: {ex}", "Error");
			}
		}

		/// <summary>
		/// Asks for a target folder, starting from the last export folder or a default. Cancelling
		/// the dialog does nothing. Any exception is traced and its message is shown to the user.
		/// </summary>
		private void OnExportAllDatabaseItemsRequest(ExportAllDatabaseItemsRequestMessage message)
		{
			try
			{
				var dialog = new CommonOpenFileDialog
				{
					Title = Properties.Resources.Text_SelectFolder,
					IsFolderPicker = true,
					InitialDirectory = PathHelper.GetDirectoryOrDefault(Properties.Settings.Default.LastExportFolder)
				};

				if (CommonDialogHelper.ShowDialog(dialog) == CommonFileDialogResult.Ok)
				{
					var exportDirectory = dialog.FileName;

					var result = ExportAllDatabaseItemsCore(exportDirectory);

					MessageDialog.Show(MainViewModel.Parent, result);
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"DatabaseViewModel.OnExportAllDatabaseItemsRequest failed: {ex}", "Error");
				MessageDialog.Show(MainViewModel.Parent, ex.Message);
			}
		}

		/// <summary>
		/// Writes tracks, routes, POIs, POI types and POI categories into one directory in that
		/// order. It returns a summary with one count line per kind, shown by the caller.
		/// </summary>
		internal string ExportAllDatabaseItemsCore(string exportDirectory)
		{
			var tracksCount = ExportTracksCore(DB.Tracks.ToList(), exportDirectory, false);

			var routesCount = ExportRoutesCoreAsync(DB.Routes.ToList(), exportDirectory, false);

			var poisCount = ExportPOIsCore(DB.POIs.ToList(), exportDirectory, false);

			var poiTypesCount = ExportPOITypes(DB.POITypes.ToList(), exportDirectory);

			var poiCategoryCount = ExportPOICategories(DB.POICategories.ToList(), exportDirectory);

			return
				Properties.Resources.Text_ExportFinished + Environment.NewLine + Environment.NewLine +
				$"{tracksCount} {Properties.Resources.Text_TracksExported}" + Environment.NewLine +
				$"{routesCount} {Properties.Resources.Text_RoutesExported}" + Environment.NewLine +
				$"{poisCount} {Properties.Resources.Text_POIsExported}" + Environment.NewLine +
				$"{poiTypesCount} {Properties.Resources.Text_POITypesExported}" + Environment.NewLine +
				$"{poiCategoryCount} {Properties.Resources.Text_POICategoriesExported}";
		}

		/// <summary>
		/// Declared async void, so every exception has to be caught here; none can reach a caller.
		/// </summary>
		private async void OnImportDatabaseItemsRequest(ImportDatabaseItemsRequestMessage message)
		{
			try
			{
				var dialog = new CommonOpenFileDialog
				{
					Title = Properties.Resources.Text_SelectFolder,
					IsFolderPicker = false,
					Multiselect = true,
					EnsureFileExists = true,
					EnsurePathExists = true,
					DefaultExtension = "gpx",
					InitialDirectory = PathHelper.GetDirectoryOrDefault(Properties.Settings.Default.LastExportFolder)
				};

				if (CommonDialogHelper.ShowDialog(dialog) == CommonFileDialogResult.Ok)
				{
					if (!dialog.FileNames.Any())
						return;

					// POI types and categories are imported before any GPX data, picked out by
					// their file extensions.
					ImportPOITypes(dialog.FileNames.ToArray().Where(f => f.EndsWith(".POIType", StringComparison.InvariantCultureIgnoreCase))?.ToArray(), DB);

					ImportPOICategories(dialog.FileNames.ToArray().Where(f => f.EndsWith(".POICategory", StringComparison.InvariantCultureIgnoreCase))?.ToArray(), DB);

					// Matches names that end in gpx, with no dot required, ignoring case.
					var files = dialog.FileNames.ToArray().Where(f => f.EndsWith("gpx", StringComparison.InvariantCultureIgnoreCase))?.ToArray();
					// With no GPX files selected, it returns here without a refresh or a summary,
					// even if types or categories were just imported.
					if (!files.Any())
						return;

					// Counts are taken before the import so the summary can report the difference.
					// For example, 10 tracks before and 13 after reports 3.
					var tracksCount = DB.Tracks.Count();
					var routesCount = DB.Routes.Count();
					var poisCount = DB.POIs.Count();

					// Tracks, routes and POIs run one after another. Each later step is skipped
					// once the user has cancelled in the progress dialog.
					await ImportTracksCoreAsync(files, false);
					if (!ProgressInfoManager.Current.IsCancellationRequested)
					{
						await ImportRoutesCoreAsync(files, false);
						if (!ProgressInfoManager.Current.IsCancellationRequested)
							GpxHelper.ImportPOIsFromGpxFiles(MainViewModel.Parent, files.ToList(), DB, false);
					}

					// Refreshes the view before counting, so the panel shows the imported items.
					RefreshView();

					tracksCount = DB.Tracks.Count() - tracksCount;
					routesCount = DB.Routes.Count() - routesCount;
					poisCount = DB.POIs.Count() - poisCount;

					var resultMessage =
						Properties.Resources.Text_ImportFinished + Environment.NewLine + Environment.NewLine +
						$"{Properties.Resources.Text_TracksImported}: {tracksCount}" + Environment.NewLine +
						$"{Properties.Resources.Text_RoutesImported}: {routesCount}" + Environment.NewLine +
						$"{Properties.Resources.Text_POIsImported}: {poisCount}";

					MessageDialog.Show(MainViewModel.Parent, resultMessage);
				}
			}
			catch (Exception ex)
			{
				// Closes the progress dialog so a failure does not leave it open.
				ProgressInfoManager.Current.Close(false, "OnImportDatabaseItemsRequest");
				Trace.WriteLine($"DatabaseViewModel.OnImportDatabaseItemsRequest failed: {ex}", "Error");
				MessageDialog.Show(MainViewModel.Parent, ex.Message);
			}
		}
		/// <summary>
		/// Acts only on the FilterDatabase action. If the panel is neither shown nor undocked, it
		/// turns off street view and opens the database view first. It then uses the hashtag as the
		/// search text, switches to the POI category and filters.
		/// </summary>
		private void OnHashTagClicked(HashTagClickedMessage message)
		{
			if (message.ActionType == HashTagLinkView.ActionTypeEnum.FilterDatabase)
			{
				if (!IsVisible && !IsUndocked)
				{
					if (MainViewModel.Current.IsStreetViewActive)
						MainViewModel.Current.IsStreetViewActive = false;
					MainViewModel.Current.IsDatabaseViewActive = true;
				}
				SearchParameters = message.HashTag;
				SelectedCategory = DatabaseCategoryEnum.POIs;
				FilterPOIs();
			}
		}
	}
}
