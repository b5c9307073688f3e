using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Maps.MapControl.WPF;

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
using LicenseManager = DorsaTia.Managers.LicenseManager;

namespace DorsaTia.ViewModels
{
	public class POIListEditorViewModel : ViewModelBase, IWindowPersistance
	{
		#region Window Persistance

		string IWindowPersistance.PersistanceName { get { return View?.Title; } }

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets/sets the action to invoke in order to close the view
		/// </summary>
		public Action CloseAction { get; set; }

		/// <summary>
		/// Gets the main view module
		/// </summary>
		public MainViewModel MainViewModel { get; }

		#endregion

		#region Constructor

		/// <summary>
		/// POIs and FilteredPOIs are separate collections that hold the same PoiViewModel
		/// instances. Edits made through either list affect both, but adding or removing an item
		/// affects only the collection it is applied to.
		/// </summary>
		public POIListEditorViewModel(MainViewModel mainViewModel, List<PoiViewModel> pois)
		{
			MainViewModel = mainViewModel;

			// Refresh lists
			POIExportProcedure.Refresh();
			// The managers are refreshed before FilterItems is first read, which happens lazily
			// from the category list.
			POIIconManager.Current.Refresh();
			POITypeManager.Current.Refresh();
			POICategoryManager.Current.Refresh();

			// Show all POIs that are in the database. Make a copy of the list so both collections are independent
			if (pois != null && pois.Count > 0)
			{
				foreach (var poi in pois)
				{
					POIs.Add(poi);
					FilteredPOIs.Add(poi);
				}
			}

			// Read settings
			AlarmDistance = Settings.Default.POIExportAlarmDistance;
			WarningSound = Settings.Default.POIExportWarningSound;
			// The stored integer is cast back to the enum without a range check.
			ExportProcedure = (POIExportProcedureEnum)Settings.Default.POIExportProcedure;
		}

		#endregion

		#region Overrides

		public override void OnViewChanged(Window view)
		{
			RestoreWindowPosition();
			base.OnViewChanged(view);
						
			// Offers to load the map's POIs only when this editor was opened empty while the map
			// has some.
			if (POIs.IsNullOrEmpty() && !MainViewModel.POIs.IsNullOrEmpty())
			{
				if (MessageBoxEx.Show(view,
					Properties.Resources.Hint_NoPOIsInMapSection,
					Properties.Resources.Hint_AddPOIs,
					MessageBoxButton.YesNo,
					MessageBoxImage.Question) == MessageBoxResult.Yes)
				{
					ReadAllPOIsOnMap();
				}
			}
		}

		public override void BeforeClose(object parameter = null)
		{
			RestoreWindowPosition();
			base.BeforeClose(parameter);
		}

		/// <summary>
		/// Called when property of any type changed
		/// </summary>
		public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			if (propertyName == nameof(Filter))
			{
				// Set category filter
				var filterItem = FilterItems.ElementAtOrDefault(Filter);
				// Only a category with an Id greater than zero filters, so the default item at
				// index 0 means no filter.
				if (filterItem != null && filterItem.POICategory.Id > 0)
				{
					SetPOIFilter(filterItem.POICategory.Id);
				}
				else
				{
					ClearPOIFilter();
				}
			}

			base.OnPropertyChanged(propertyName);
		}

		#endregion

		#region Public properties

		/// <summary>
		/// List of points of interest in the database
		/// </summary>
		private ObservableCollection<PoiViewModel> pois;
		public ObservableCollection<PoiViewModel> POIs
		{
			get
			{
				if (pois == null)
				{
					pois = new ObservableCollection<PoiViewModel>();
				}
				return pois;
			}
		}

		/// <summary>
		/// List of POIs after filter was applied
		/// </summary>
		private ObservableCollection<PoiViewModel> filteredpois;
		public ObservableCollection<PoiViewModel> FilteredPOIs
		{
			get
			{
				if (filteredpois == null)
				{
					filteredpois = new ObservableCollection<PoiViewModel>();
				}
				return filteredpois;
			}
		}

		/// <summary>
		/// Gets/sets currently selected POI from the list of POIs
		/// </summary>
		private PoiViewModel currentPOI;
		public PoiViewModel CurrentPOI
		{
			get { return currentPOI; }
			set { SetProperty(ref currentPOI, value); }
		}

		/// <summary>
		/// Gets/sets the POI category
		/// </summary>
		private string poiCategory;
		public string POICategory
		{
			get { return poiCategory; }
			set { SetProperty(ref poiCategory, value); }
		}

		/// <summary>
		/// Gets/sets the POI type
		/// </summary>
		private string poiType;
		public string POIType
		{
			get { return poiType; }
			set { SetProperty(ref poiType, value); }
		}

		/// <summary>
		/// Selected filters
		/// </summary>
		private ObservableCollection<POICategoryViewModel> filterItems;
		public ObservableCollection<POICategoryViewModel> FilterItems
		{
			get
			{
				if (filterItems == null)
				{
					filterItems = new ObservableCollection<POICategoryViewModel>();
					ReadCategoryFilterItems();
				}
				return filterItems;
			}
		}

		/// <summary>
		/// Gets/sets the index of the selected category filter
		/// </summary>
		private int filter;
		public int Filter
		{
			get { return filter; }
			set { SetProperty(ref filter, value); }
		}

		/// <summary>
		/// Reads the category filter items from the database
		/// </summary>
		private void ReadCategoryFilterItems()
		{
			// Reset first so the index never points into a list that is being rebuilt.
			Filter = -1;
			FilterItems.Clear();

			// Add default item
			FilterItems.Add(new POICategoryViewModel());

			// Add category filters, but only when there are POIs in the list
			foreach (var category in POICategoryManager.Current.Items)
			{
				// Offers a category only when at least one loaded POI uses it, which keeps filters
				// from producing empty lists.
				if (POIs.Any(p => p.POICategory == category))
				{
					FilterItems.Add(new POICategoryViewModel(MainViewModel.DB, category));
				}
			}
		}

		/// <summary>
		/// Allowed alarm distances
		/// </summary>
		private Dictionary<int, string> alarmDistanceList;
		public Dictionary<int, string> AlarmDistanceList
		{
			get
			{
				if (alarmDistanceList == null)
				{
					alarmDistanceList = new Dictionary<int, string>
					{
						{ 0, string.Empty },
						{ 10, "10 " + Properties.Resources.Text_Metres },
						{ 20, "20 " + Properties.Resources.Text_Metres },
						{ 50, "50 " + Properties.Resources.Text_Metres },
						{ 100, "100 " + Properties.Resources.Text_Metres },
						{ 200, "200 " + Properties.Resources.Text_Metres },
						{ 500, "500 " + Properties.Resources.Text_Metres },
						{ 1000, "1000 " + Properties.Resources.Text_Metres },
					};
				}
				return alarmDistanceList;
			}
		}

		/// <summary>
		/// Gets/sets alarm distance for POIs
		/// </summary>
		private int alarmDistance;
		public int AlarmDistance
		{
			get { return alarmDistance; }
			set
			{
				// The setting is updated on every assignment, including from the constructor, but
				// is not saved here, unlike the options below.
				Settings.Default.POIExportAlarmDistance = value;
				SetProperty(ref alarmDistance, value);
			}
		}

		/// <summary>
		/// Selection of supported warning sounds
		/// </summary>
		private Dictionary<string, string> warningSounds;
		public Dictionary<string, string> WarningSounds
		{
			get
			{
				if (warningSounds == null)
				{
					warningSounds = new Dictionary<string, string>();

					// Get media files from warning sounds directory
					var mediaDir = PathHelper.GetWarningSoundsFolder();
					warningSounds.Add(string.Empty, string.Empty);
					// Throws if the folder does not exist.
					foreach (var filepath in Directory.EnumerateFiles(mediaDir))
					{
						if (Path.GetExtension(filepath).Equals(".wav", StringComparison.InvariantCultureIgnoreCase) ||
							Path.GetExtension(filepath).Equals(".mp3", StringComparison.InvariantCultureIgnoreCase))
						{
							warningSounds.Add(filepath, Path.GetFileName(filepath));
						}
					}
				}
				return warningSounds;
			}
		}

		/// <summary>
		/// Gets/sets the warning sound when approaching a POI
		/// </summary>
		private string warningSound;
		public string WarningSound
		{
			get { return warningSound; }
			set
			{
				Settings.Default.POIExportWarningSound = value;
				SetProperty(ref warningSound, value);
			}
		}

		/// <summary>
		/// Selectable POI icon sizes
		/// </summary>
		private Dictionary<int, string> iconSizeList;
		public Dictionary<int, string> IconSizeList
		{
			get
			{
				if (iconSizeList == null)
				{
					iconSizeList = new Dictionary<int, string>
					{
						{ 0, Properties.Resources.Text_DoNotExportPOIIcons },
						{ 20, "20x20 " + Properties.Resources.Text_Pixel },
						{ 24, "24x24 " + Properties.Resources.Text_Pixel },
						{ 32, "32x32 " + Properties.Resources.Text_Pixel },
						{ 48, "48x48 " + Properties.Resources.Text_Pixel },
						{ 64, "64x64 " + Properties.Resources.Text_Pixel },
						{ 80, "80x80 " + Properties.Resources.Text_Pixel },
					};
				}
				return iconSizeList;
			}
		}

		/// <summary>
		/// Icon size in pixels to export POI icon files to the device
		/// </summary>
		public int ExportPOIIconSize
		{
			get { return Settings.Default.ExportPOIIconSize; }
			set
			{
				if (Settings.Default.ExportPOIIconSize != value)
				{
					Settings.Default.ExportPOIIconSize = value;
					OnPropertyChanged(nameof(ExportPOIIconSize));
				}
			}
		}

		/// <summary>
		/// Supported POI export procedures
		/// </summary>
		public Dictionary<POIExportProcedureEnum, string> ExportProcedures
		{
			get { return POIExportProcedure.Procedures; }
		}

		/// <summary>
		/// Gets/sets the POI export procedure to upload waypoints to the device
		/// </summary>
		private POIExportProcedureEnum exportProcedure;
		public POIExportProcedureEnum ExportProcedure
		{
			get { return exportProcedure; }
			set
			{
				Settings.Default.POIExportProcedure = (int)value;
				SetProperty(ref exportProcedure, value);
				// IsTomTomExport reads the setting written just above, so the setting must be
				// updated before this notification.
				OnPropertyChanged(nameof(IsTomTomExport));
			}
		}

		/// <summary>
		/// Is TomTom export procedure set?
		/// </summary>
		public bool IsTomTomExport
		{
			// Reads the saved setting instead of the field, so this value matches the one used by
			// RunPOILoaderCommand and RunTomTomPlanCommand.
			get { return Settings.Default.POIExportProcedure == (int)POIExportProcedureEnum.GPSBabelToTomTomDevice; }
		}

		/// <summary>
		/// Gets/sets the is simple filenames enable export option
		/// </summary>
		public bool IsSimpleFilenamesEnabled
		{
			get { return Settings.Default.POIExportSimpleFilenames; }
			set
			{
				Settings.Default.POIExportSimpleFilenames = value;
				Settings.Default.Save();
				OnPropertyChanged(nameof(IsSimpleFilenamesEnabled));
			}
		}

		/// <summary>
		/// Gets/sets the is validate address enable export option
		/// </summary>
		public bool IsValidateAddressEnabled
		{
			get { return Settings.Default.POIExportIsValidateAddressEnabled; }
			set
			{
				Settings.Default.POIExportIsValidateAddressEnabled = value;
				Settings.Default.Save();
				OnPropertyChanged(nameof(IsValidateAddressEnabled));
			}
		}

		/// <summary>
		/// POI export directory
		/// </summary>
		public string POIExportDirectory
		{
			get { return Settings.Default.POIExportDirectory; }
			set
			{
				Settings.Default.POIExportDirectory = value;
				Settings.Default.Save();
				OnPropertyChanged(nameof(POIExportDirectory));
			}
		}

		/// <summary>
		/// Allowed maximum POI distances
		/// </summary>
		private Dictionary<int, string> poiMaxDistanceList;
		public Dictionary<int, string> POIMaxDistanceList
		{
			get
			{
				if (poiMaxDistanceList == null)
				{
					poiMaxDistanceList = new Dictionary<int, string>
					{
						{ 10, "10 " + Properties.Resources.Text_Metres },
						{ 50, "50 " + Properties.Resources.Text_Metres },
						{ 100, "100 " + Properties.Resources.Text_Metres },
						{ 250, "250 " + Properties.Resources.Text_Metres },
						{ 500, "500 " + Properties.Resources.Text_Metres },
						{ 1000, "1000 " + Properties.Resources.Text_Metres },
						{ 2000, "2000 " + Properties.Resources.Text_Metres },
					};
				}
				return poiMaxDistanceList;
			}
		}

		/// <summary>
		/// Gets/sets the maximum POI distance
		/// </summary>
		public int POIMaxDistance
		{
			get
			{
				// A stored value that is not among the offered choices is replaced with the first
				// entry, 10 m, and written back to the settings.
				if (!POIMaxDistanceList.Any(d => d.Key == Settings.Default.POIMaxDistance))
				{
					// Upgrade from a version without POI max distance setting
					Settings.Default.POIMaxDistance = POIMaxDistanceList.First().Key;
				}
				return Settings.Default.POIMaxDistance;
			}
			set
			{
				if (Settings.Default.POIMaxDistance != value)
				{
					Settings.Default.POIMaxDistance = value;
					OnPropertyChanged(nameof(POIMaxDistance));
				}
			}
		}

		#endregion

		#region Private implementation

		/// <summary>
		/// Sets POI filter
		/// </summary>
		/// <param name="categoryId">POI filter category</param>
		private void SetPOIFilter(int categoryId)
		{
			try
			{
				// Filter POIs
				FilteredPOIs.Clear();
				foreach (var poi in POIs.Where(p => p.POICategory != null && p.POICategory.Id == categoryId))
				{
					FilteredPOIs.Add(poi);
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("POIListEditorViewModel: Filtering the POIs failed: " + ex.Message, "Error");
			}
		}

		/// <summary>
		/// Clears POI filter
		/// </summary>
		private void ClearPOIFilter()
		{
			try
			{
				// Filter POIs
				FilteredPOIs.Clear();
				foreach (var poi in POIs)
				{
					FilteredPOIs.Add(poi);
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("POIListEditorViewModel: Clearing the POI filter failed: " + ex.Message, "Error");
			}
		}

		#endregion

		#region Commands

		/// <summary>
		/// The command to play warning sound
		/// </summary>
		private ICommand playWarningSoundCommand;
		public ICommand PlayWarningSoundCommand
		{
			get
			{
				if (playWarningSoundCommand == null)
				{
					playWarningSoundCommand = new CommandHandler(() => ExecutePlayWarningSoundCommand(),
						() => { return !string.IsNullOrEmpty(WarningSound); });
				}
				return playWarningSoundCommand;
			}
		}
		private void ExecutePlayWarningSoundCommand()
		{
			try
			{
				if (!string.IsNullOrEmpty(WarningSound) && File.Exists(WarningSound))
				{
					// A new player is created for each play and no reference is kept.
					MediaPlayer mediaPlayer = new MediaPlayer();
					mediaPlayer.Open(new Uri(WarningSound));
					mediaPlayer.Play();
				}
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("Failed to play the warning sound: " + ex.Message,
					Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// The command to reset the export directory
		/// </summary>
		private ICommand resetExportDirCommand;
		public ICommand ResetExportDirCommand
		{
			get
			{
				if (resetExportDirCommand == null)
				{
					resetExportDirCommand = new CommandHandler(() => ExecuteResetExportDirCommand(),
						() => { return true; });
				}
				return resetExportDirCommand;
			}
		}
		private void ExecuteResetExportDirCommand()
		{
			// Clearing the setting disables the cleanup and open commands, whose CanExecute checks
			// for an empty directory.
			POIExportDirectory = null;
		}

		/// <summary>
		/// The command to delete all files in the export directory
		/// </summary>
		private ICommand cleanupExportDirCommand;
		public ICommand CleanupExportDirCommand
		{
			get
			{
				if (cleanupExportDirCommand == null)
				{
					cleanupExportDirCommand = new CommandHandler(() => ExecuteCleanupExportDirCommand(),
						() => { return !string.IsNullOrEmpty(Settings.Default.POIExportDirectory); });
				}
				return cleanupExportDirCommand;
			}
		}
		/// <summary>
		/// Deletes only the files at the top level of the directory. A file that cannot be deleted
		/// is skipped silently, so the other files are still removed.
		/// </summary>
		private void ExecuteCleanupExportDirCommand()
		{
			try
			{
				if (!string.IsNullOrEmpty(Settings.Default.POIExportDirectory) &&
					Directory.Exists(Settings.Default.POIExportDirectory))
				{
					foreach (var filepath in Directory.EnumerateFiles(Settings.Default.POIExportDirectory))
					{
						try
						{
							File.Delete(filepath);
						}
						catch
						{ }
					}
				}
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("Failed to play the warning sound: " + ex.Message,
					Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// The command to select the export directory (the command frontend is shown in a dialog)
		/// </summary>
		private ICommand browseExportDirCommand;
		public ICommand BrowseExportDirCommand
		{
			get
			{
				if (browseExportDirCommand == null)
				{
					browseExportDirCommand = new CommandHandler(() => ExecuteBrowseExportDirCommand(),
						() => { return true; });
				}
				return browseExportDirCommand;
			}
		}
		private void ExecuteBrowseExportDirCommand()
		{
			try
			{
				var dlg = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog
				{
					Title = Properties.Resources.Title_SelectTheExportDirectory,
					IsFolderPicker = true,
					InitialDirectory = PathHelper.GetDirectoryOrDefault(Settings.Default.POIExportDirectory),
				};
				if (CommonDialogHelper.ShowDialog(dlg) == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok &&
					!string.IsNullOrEmpty(dlg.FileName))
				{
					// Create the directory if it does not exist
					if (!Directory.Exists(dlg.FileName))
					{
						Directory.CreateDirectory(dlg.FileName);
					}

					// Save the directory
					POIExportDirectory = dlg.FileName;
				}
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("Failed to select the POI export directory: " + ex.Message,
					Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// The command to show the POI export directory in file explorer
		/// </summary>
		private ICommand openExportDirCommand;
		public ICommand OpenExportDirCommand
		{
			get
			{
				if (openExportDirCommand == null)
				{
					openExportDirCommand = new CommandHandler(() => ExecuteOpenExportDirCommand(),
						() => { return !string.IsNullOrEmpty(Settings.Default.POIExportDirectory); });
				}
				return openExportDirCommand;
			}
		}
		private void ExecuteOpenExportDirCommand()
		{
			try
			{
				// Get the directory
				var dir = Settings.Default.POIExportDirectory;
				if (string.IsNullOrEmpty(dir))
				{
					return;
				}

				// Create the directory if it does not exist
				if (!Directory.Exists(dir))
				{
					// The directory is created first so that opening it in Explorer does not fail
					// when it is missing.
					Directory.CreateDirectory(dir);
				}

				// Open the directory in the file explorer
				Process.Start(dir);
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("Failed to open the POI export directory: " + ex.Message,
					Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// The command to copy POI the category and wanted-type to the copy buffer
		/// </summary>
		private ICommand copyCategoryAndTypeCommand;
		public ICommand CopyCategoryAndTypeCommand
		{
			get
			{
				if (copyCategoryAndTypeCommand == null)
				{
					copyCategoryAndTypeCommand = new CommandHandler((poi) => ExecuteCopyCategoryAndTypeCommand((PoiViewModel)poi),
						() => { return true; });
				}
				return copyCategoryAndTypeCommand;
			}
		}
		/// <summary>
		/// Copies the POI's type and category into the editor's own fields, which the paste command
		/// then writes to another POI.
		/// </summary>
		private void ExecuteCopyCategoryAndTypeCommand(PoiViewModel poi)
		{
			try
			{
				// Copy current values
				POIType = poi.Type;
				POICategory = poi.Category;
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("Copying the POI type and category failed: " + ex.Message,
					Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// The command to paste POI category and wanted-type from the copy buffer
		/// </summary>
		private ICommand pasteCategoryAndTypeCommand;
		public ICommand PasteCategoryAndTypeCommand
		{
			get
			{
				if (pasteCategoryAndTypeCommand == null)
				{
					pasteCategoryAndTypeCommand = new CommandHandler((poi) => ExecutePasteCategoryAndTypeCommand((PoiViewModel)poi),
						() => { return true; });
				}
				return pasteCategoryAndTypeCommand;
			}
		}
		private void ExecutePasteCategoryAndTypeCommand(PoiViewModel poi)
		{
			try
			{
				// Paste values to category an type
				poi.Type = POIType;
				poi.Category = POICategory;
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("Pasting the POI type and category failed: " + ex.Message,
					Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// The command to edit the POI
		/// </summary>
		private ICommand editPOICommand;
		public ICommand EditPOICommand
		{
			get
			{
				if (editPOICommand == null)
				{
					editPOICommand = new CommandHandler((poi) => ExecuteEditPOICommand((PoiViewModel)poi),
						() => { return true; });
				}
				return editPOICommand;
			}
		}
		private void ExecuteEditPOICommand(PoiViewModel poi)
		{
			try
			{
				// The edit is handled by the message recipient. The fresh database values are read
				// afterwards, so any edit saved by then is applied to the shown item.
				Messenger.Default.Send(new EditPOIMessage(poi.GUID));

				// Read the edited POI from the database
				var dbPoi = MainViewModel.DB.POIs.FirstOrDefault(p => p.GUID == poi.GUID);
				if (dbPoi != null)
				{
					// Update the view from the database values
					poi.Update(dbPoi);
				}
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("Editing the POI failed: " + ex.Message,
					Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// The command to show the POI, when already loaded to the map section
		/// </summary>
		private ICommand showWaypointCommand;
		public ICommand ShowWaypointCommand
		{
			get
			{
				if (showWaypointCommand == null)
				{
					showWaypointCommand = new CommandHandler((poi) => ExecuteShowWaypointCommand((PoiViewModel)poi),
						() => { return true; });
				}
				return showWaypointCommand;
			}
		}
		private void ExecuteShowWaypointCommand(PoiViewModel poi)
		{
			try
			{
				// Make POI layer visible
				MainViewModel.IsPOIsVisible = true;

				// Jump to new location
				var map = MainViewModel.Map;
				map.Center = poi.Location;
				// Fixed zoom level used when jumping to a POI.
				map.ZoomLevel = 13;
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("Failed to open POI from database: " + ex.Message,
					Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// The command to remove point of interest from the list
		/// </summary>
		private ICommand removeFromPOIsCommand;
		public ICommand RemoveFromPOIsCommand
		{
			get
			{
				if (removeFromPOIsCommand == null)
				{
					removeFromPOIsCommand = new CommandHandler((poi) => ExecuteRemoveFromPOIsCommand((PoiViewModel)poi),
						() => { return true; });
				}
				return removeFromPOIsCommand;
			}
		}
		private void ExecuteRemoveFromPOIsCommand(PoiViewModel poi)
		{
			RemovePOI(poi);
		}
		/// <summary>
		/// Removes the POI from this list and from the map only; it stays in the database.
		/// </summary>
		private void RemovePOI(PoiViewModel poi)
		{
			if (POIs.Contains(poi))
			{
				POIs.Remove(poi);
			}
			if (FilteredPOIs.Contains(poi))
			{
				FilteredPOIs.Remove(poi);
			}

			// Remove from map
			MainViewModel.Map.TryRemovePOIByGUID(poi.GUID);
		}

		/// <summary>
		/// The command to remove point of interest from the database
		/// </summary>
		private ICommand removeFromDatabaseCommand;
		public ICommand RemoveFromDatabaseCommand
		{
			get
			{
				if (removeFromDatabaseCommand == null)
				{
					removeFromDatabaseCommand = new CommandHandler((poi) => ExecuteRemoveFromDatabaseCommand((PoiViewModel)poi),
						() => { return true; });
				}
				return removeFromDatabaseCommand;
			}
		}
		private void ExecuteRemoveFromDatabaseCommand(PoiViewModel poi)
		{
			DeletePOI(poi);
		}
		private void DeletePOI(PoiViewModel poi)
		{
			try
			{
				// Remove POI from lists
				if (POIs.Contains(poi))
				{
					POIs.Remove(poi);
				}
				if (FilteredPOIs.Contains(poi))
				{
					FilteredPOIs.Remove(poi);
				}

				// Delete POI from database
				Messenger.Default.Send(new DeletePOIMessage(poi, true));

				// Remove from map
				MainViewModel.Map.TryRemovePOIByGUID(poi.GUID);
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("Failed to delete this POI: " + ex.Message,
					Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// The command to run POILoader
		/// </summary>
		private ICommand runPOILoaderCommand;
		public ICommand RunPOILoaderCommand
		{
			get
			{
				if (runPOILoaderCommand == null)
				{
					runPOILoaderCommand = new CommandHandler(() => ExecuteRunPOILoaderCommand(),
						() => { return MainViewModel.IsPOILoaderInstalled && !IsTomTomExport; });
				}
				return runPOILoaderCommand;
			}
		}
		private void ExecuteRunPOILoaderCommand()
		{
			if (MainViewModel.IsPOILoaderInstalled)
			{
				var exePath = MainViewModel.GetPOILoaderExecutable();
				if (!string.IsNullOrEmpty(exePath) &&
					File.Exists(exePath))
				{
					var process = Process.Start(exePath);
					// Blocks the UI thread until the external loader exits.
					process.WaitForExit();
				}
			}
		}

		/// <summary>
		/// The command to run TomTom plan
		/// </summary>
		private ICommand runTomTomPlanCommand;
		public ICommand RunTomTomPlanCommand
		{
			get
			{
				if (runTomTomPlanCommand == null)
				{
					runTomTomPlanCommand = new CommandHandler(() => ExecuteRunTomTomPlanCommand(),
						() => { return IsTomTomExport; });
				}
				return runTomTomPlanCommand;
			}
		}
		private void ExecuteRunTomTomPlanCommand()
		{
			try
			{
				// Delete watched files
				if (ModalBrowserView2.FilePathList != null && 
					ModalBrowserView2.FilePathList.Count > 0)
				{
					ModalBrowserView2.FilePathList.Clear();
				}

				// Start browser for TomTom plan
				ModalBrowserView2.NavigateTo("TomTom Plan", "https://plan.tomtom.com", false, false, true, null);
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show(ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// The command to export POI list from database
		/// </summary>
		private ICommand exportPOIsCommand;
		public ICommand ExportPOIsCommand
		{
			get
			{
				if (exportPOIsCommand == null)
				{
					exportPOIsCommand = new CommandHandler(() => ExecuteExportPOIsCommand(),
						() => { return true; });
				}
				return exportPOIsCommand;
			}
		}
		private void ExecuteExportPOIsCommand()
		{
			try
			{
				// Check edition
				if (LicenseManager.Current.IsFreeEdition)
				{
					// In the free edition, export continues only if the upgrade prompt returns
					// true.
					if (!EditionHelper.ShowGoPro(MainViewModel.GetMainWindow()))
					{
						return;
					}
				}

				// Garmin is chosen only when the procedure is neither the TomTom device nor the
				// file system export and the configured device name matches one of the Garmin
				// family names. TomTom is chosen by device name or by the TomTom procedure.
				// Anything else stays Undefined.
				POITargetDeviceType targetDeviceType = POITargetDeviceType.Undefined;
				if (ExportProcedure != POIExportProcedureEnum.GPSBabelToTomTomDevice &&
					ExportProcedure != POIExportProcedureEnum.ASCToFileSystem &&
					(Settings.Default.SupportedDevice?.Contains("BMW Motorrad") == true ||
					Settings.Default.SupportedDevice?.Contains("Garmin") == true ||
					Settings.Default.SupportedDevice?.Contains("zumo") == true ||
					Settings.Default.SupportedDevice?.Contains("zümo") == true ||
					Settings.Default.SupportedDevice?.Contains("zūmo") == true))
				{
					targetDeviceType = POITargetDeviceType.Garmin;
				}
				else if (
					Settings.Default.SupportedDevice?.Contains("TomTom") == true ||
					ExportProcedure == POIExportProcedureEnum.GPSBabelToTomTomDevice)
				{
					targetDeviceType = POITargetDeviceType.TomTom;
				}

				// Update alarm distance in all POIs before export
				foreach (var poi in FilteredPOIs.ToList())
				{
					if (AlarmDistance == 0)
					{
						poi.Proximity = null;
					}
					else
					{
						poi.Proximity = alarmDistance;
					}
				}

				// Start export
				if (ExportProcedure == POIExportProcedureEnum.ASCToFileSystem)
				{
					// The message carries a snapshot of the filtered list, so later edits to
					// FilteredPOIs do not change what is exported.
					Messenger.Default.Send(new StartExportPOIsToComputerMessage(targetDeviceType, FilteredPOIs.ToList()));
				}
				else
				{
					Messenger.Default.Send(new StartExportPOIsToDeviceMessage(targetDeviceType, FilteredPOIs.ToList(), ExportProcedure));
				}

				// Notify path changed
				OnPropertyChanged(nameof(POIExportDirectory));
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show(ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// The command to close the editor
		/// </summary>
		private ICommand closeCommand;
		public ICommand CloseCommand
		{
			get
			{
				if (closeCommand == null)
				{
					closeCommand = new CommandHandler(() => ExecuteCloseCommand(),
						() => { return true; });
				}
				return closeCommand;
			}
		}
		private void ExecuteCloseCommand()
		{
			// Close the window
			CloseAction();
		}

		/// <summary>
		/// The command to cleanup all filtered POIs that are far away from the track
		/// </summary>
		private ICommand poiCleanupCommand;
		public ICommand POICleanupCommand
		{
			get
			{
				if (poiCleanupCommand == null)
				{
					poiCleanupCommand = new CommandHandler(() => ExecutePOICleanupCommand(),
						() => { return true; });
				}
				return poiCleanupCommand;
			}
		}
		/// <summary>
		/// Removes every POI in the full list, not only the filtered ones, whose distance from the
		/// current track, or else from the calculated route, exceeds POIMaxDistance. A track is
		/// preferred when both are valid; when neither is valid nothing is removed. Removed POIs
		/// leave this list and the map, but are not deleted from the database.
		/// </summary>
		private void ExecutePOICleanupCommand()
		{
			try
			{
				// The setting is in metres and the comparison is in kilometres, so 250 m becomes
				// 0.25. Example: a POI 0.3 km from the track is removed, one at 0.25 km is kept.
				var maxDistance = POIMaxDistance / 1000d;
				if (MainViewModel.IsCurrentTrackValid)
				{
					// Iterates a snapshot because RemovePOI changes POIs during the loop, and
					// changing an ObservableCollection while enumerating it throws.
					foreach (PoiViewModel poi in POIs.ToList())
					{
						// Get distance from track
						var trackDistance = MainViewModel.CurrentTrack.GetMinDistanceToTrack(poi.Location.Latitude, poi.Location.Longitude);

						// Remove POI when too far away from track
						if (trackDistance != null && trackDistance.Value > maxDistance)
						{
							RemovePOI(poi);
						}
					}
				}
				else if (MainViewModel.IsCurrentRouteValid)
				{
					foreach (PoiViewModel poi in POIs.ToList())
					{
						// Get distance from route
						var trackDistance = MainViewModel.CurrentRoute.GetMinDistanceToCalculatedRoute(poi.Location.Latitude, poi.Location.Longitude);

						// Remove POI when too far away from route
						if (trackDistance > maxDistance)
						{
							RemovePOI(poi);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(string.Format("POIListEditorViewModel.ExecutePOICleanupCommand failed: {0}", ex), "Error");
			}
		}

		/// <summary>
		/// The command to read all POIs from the map section
		/// </summary>
		private ICommand readAllPOIsOnMapCommand;
		public ICommand ReadAllPOIsOnMapCommand
		{
			get
			{
				if (readAllPOIsOnMapCommand == null)
				{
					readAllPOIsOnMapCommand = new CommandHandler(() => ExecuteReadAllPOIsOnMapCommand(),
						() => { return true; });
				}
				return readAllPOIsOnMapCommand;
			}
		}
		private void ExecuteReadAllPOIsOnMapCommand()
		{
			ReadAllPOIsOnMap();
		}
		/// <summary>
		/// Replaces both lists with the POIs currently loaded in the main view, then rebuilds the
		/// category filters so they list only the categories present.
		/// </summary>
		private void ReadAllPOIsOnMap()
		{
			try
			{
				// Read all loaded POIs from the map section
				POIs.Clear();
				FilteredPOIs.Clear();
				// Resets the filtered view to match the empty full list before the new POIs are
				// added to both.
				ClearPOIFilter();

				// Copy all POIs from the main view model
				foreach (var poi in MainViewModel.POIs)
				{
					POIs.Add(poi);
					FilteredPOIs.Add(poi);
				}

				// Refresh category filters
				ReadCategoryFilterItems();
			}
			catch (Exception ex)
			{
				Trace.WriteLine(string.Format("POIListEditorViewModel.ReadAllPOIsOnMap failed: {0}", ex), "Error");
			}
		}

		/// <summary>
		/// The command to remove object from the map section
		/// </summary>
		private ICommand removeAllPOIsOnMap;
		public ICommand RemoveAllPOIsOnMap
		{
			get
			{
				if (removeAllPOIsOnMap == null)
				{
					removeAllPOIsOnMap = new CommandHandler(() => ExecuteRemoveAllPOIsOnMap(),
						() => { return true; });
				}
				return removeAllPOIsOnMap;
			}
		}
		/// <summary>
		/// Removes the filtered POIs from this list and from the map, then drops the active filter
		/// entry and resets the index to -1. Setting Filter to -1 goes through OnPropertyChanged
		/// and so repopulates FilteredPOIs from the remaining POIs.
		/// </summary>
		private void ExecuteRemoveAllPOIsOnMap()
		{
			try
			{
				// Remove all loaded POIs from the map section
				foreach (var poi in FilteredPOIs.ToList())
				{
					RemovePOI(poi);
				}

				// Remove filter
				var filterItem = FilterItems.ElementAtOrDefault(Filter);
				if (filterItem != null)
				{
					FilterItems.Remove(filterItem);
				}
				Filter = -1;
			}
			catch (Exception ex)
			{
				Trace.WriteLine(string.Format("POIListEditorViewModel.ExecuteRemoveAllPOIsOnMap failed: {0}", ex), "Error");
			}
		}

		/// <summary>
		/// The command to permanently delete all filtered POIs
		/// </summary>
		private ICommand deleteAllPOIsOnMap;
		public ICommand DeleteAllPOIsOnMap
		{
			get
			{
				if (deleteAllPOIsOnMap == null)
				{
					deleteAllPOIsOnMap = new CommandHandler(() => ExecuteDeleteAllPOIsOnMap(),
						() => { return true; });
				}
				return deleteAllPOIsOnMap;
			}
		}
		/// <summary>
		/// Deletes the filtered POIs permanently after confirmation, showing progress. Cancelling
		/// stops before the next deletion, and POIs already deleted stay deleted.
		/// </summary>
		private void ExecuteDeleteAllPOIsOnMap()
		{
			try
			{
				if (MessageBoxEx.Show(
						View,
						Properties.Resources.Warning_DeleteThesePOIsPermanently,
						Properties.Resources.Text_Warning,
						MessageBoxButton.YesNo, 
						MessageBoxImage.Warning
					) == MessageBoxResult.Yes)
				{
					// Make a local copy of POIs because the filtered POI list should not be changed on closing the progress indicator
					var pois = FilteredPOIs.ToList();
					if (!pois.IsNullOrEmpty())
					{
						// Delete all POIs with a progress indicator
						ProgressInfoManager.Current.Open(View, 0, pois.Count, 0, Properties.Resources.Progress_DeletingPOIs,
							instanceName: nameof(ExecuteDeleteAllPOIsOnMap));
						foreach (var poi in pois)
						{
							// The progress is incremented before the cancellation check, so the
							// indicator counts the item that is about to be deleted.
							ProgressInfoManager.Current.IncrementProgress(nameof(ExecuteDeleteAllPOIsOnMap));
							if (ProgressInfoManager.Current.IsCancellationRequested)
							{
								break;
							}

							DeletePOI(poi);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(string.Format("POIListEditorViewModel.ExecuteRemoveAllPOIsOnMap failed: {0}", ex), "Error");
			}
			finally
			{
				// Runs on every path, including when the user answers No and no indicator was
				// opened, so Close must tolerate being called without a matching Open.
				ProgressInfoManager.Current.Close(instanceName: nameof(ExecuteDeleteAllPOIsOnMap));
			}
		}

		/// <summary>
		/// The command to open the POI location in Google Street View in a browser
		/// </summary>
		private ICommand openStreetViewLocationCommand;
		public ICommand OpenStreetViewLocationCommand
		{
			get
			{
				if (openStreetViewLocationCommand == null)
				{
					openStreetViewLocationCommand = new CommandHandler((poi) => ExecuteOpenStreetViewLocationCommand((PoiViewModel)poi),
						() => { return true; });
				}
				return openStreetViewLocationCommand;
			}
		}
		private void ExecuteOpenStreetViewLocationCommand(PoiViewModel poi)
		{
			try
			{
				if (poi != null)
				{
					if (poi.Location.IsValid())
					{
						var type = !string.IsNullOrEmpty(poi.Type) ? poi.Type + " - " : string.Empty;
						var name = !string.IsNullOrEmpty(poi.Name) ? poi.Name + " - " : string.Empty;
						var category = !string.IsNullOrEmpty(poi.Category) ? poi.Category + " - " : string.Empty;
						// The invariant culture keeps the decimal separator a point whatever the
						// user's locale. The comma in the format string adds thousands separators
						// to the integer part, which does not affect latitude or longitude values
						// because they are below 1000.
						var location = poi.Location.Latitude.ToString("0,0.000000", CultureInfo.InvariantCulture) + "," + poi.Location.Longitude.ToString("0,0.000000", CultureInfo.InvariantCulture);
						var url = $"https://maps.google.com?cbll={location}&cbp=11,0,0,0,0&layer=c";

						ModalBrowserView2.NavigateTo(
							"POI: " + type + name + category + poi.Location.ToFormattedString(),
							url,
							false, false, false,
							nameof(POIListEditorViewModel));
					}
				}
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("Failed to open the location: " + ex.Message,
					Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		#endregion
	}
}
