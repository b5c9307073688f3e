using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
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

namespace DorsaTia.ViewModels
{
	/// <summary>
	/// RoutingOverlaysViewModel
	/// </summary>
	public class RoutingOverlaysViewModel : ViewModelBase, IWindowPersistance
	{
		#region IWindowPersistance

		/// <summary>
		/// The window title serves as the persistence key, so renaming the title changes where the
		/// position is stored; with no view it is null.
		/// </summary>
		string IWindowPersistance.PersistanceName => View?.Title;

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="RoutingOverlaysViewModel"/> class.
		/// </summary>
		public RoutingOverlaysViewModel(MainViewModel mainViewModel)
		{
			MainViewModel = mainViewModel;
			Messenger.Default.Register<ApplicationShutdownRequestMessage>(this, OnApplicationShutdown);
		}

		/// <summary>
		/// Called when [application shutdown].
		/// </summary>
		/// <param name="obj">The object.</param>
		private void OnApplicationShutdown(ApplicationShutdownRequestMessage obj)
		{
			// The position is stored only when the window is open at shutdown; a closed window
			// keeps the position saved last.
			if (View?.IsVisible == true)
			{
				// Save last dialog position:
				PersistWindowPosition();
			}

		}

		#endregion

		#region Properties

		RoutingOverlaysView routingOverlaysView;
		public RoutingOverlaysView RoutingOverlaysView
		{
			get
			{
				if (routingOverlaysView == null)
				{
					// The view is created on first access and reused afterwards, owned by the main
					// window and bound to this view model.
					routingOverlaysView = new RoutingOverlaysView()
					{
						Owner = MainViewModel.Parent,
						DataContext = this
					};
				}

				return routingOverlaysView;
			}
		}

		public Action CloseAction { get; set; }

		/// <summary>
		/// Gets the main view model.
		/// </summary>
		/// <value>The main view model.</value>
		public MainViewModel MainViewModel { get; }

		#endregion

		#region View model methods

		/// <summary>
		/// Called when [property changed].
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			// Any change to colour, opacity or thickness redraws the map before listeners are
			// notified.
			if (propertyName == nameof(RoutingOverlayColor))
			{
				RefreshMap();
			}

			if (propertyName == nameof(RoutingOverlayOpacity))
			{
				RefreshMap();
			}

			if (propertyName == nameof(RoutingOverlayThickness))
			{
				RefreshMap();
			}

			base.OnPropertyChanged(propertyName);
		}

		#endregion

		#region RoutingOverlays

		ObservableCollection<RoutingOverlayViewModel> routingOverlays;
		public ObservableCollection<RoutingOverlayViewModel> RoutingOverlays
		{
			get
			{
				if (routingOverlays == null)
				{
					routingOverlays = new ObservableCollection<RoutingOverlayViewModel>();
					// Subscribed only when the collection is created lazily here; a collection
					// assigned through the setter does not get this handler, so HasRoutingOverlays
					// is not raised for its changes.
					routingOverlays.CollectionChanged += RoutingOverlays_CollectionChanged;
				}

				return routingOverlays;
			}

			set => SetProperty(ref routingOverlays, value);
		}

		/// <summary>
		/// Handles the CollectionChanged event of the RoutingOverlays control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
		private void RoutingOverlays_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Any add, remove or clear raises HasRoutingOverlays so the commands that depend on it
			// re-evaluate.
			OnPropertyChanged(nameof(HasRoutingOverlays));
		}

		public bool HasRoutingOverlays => RoutingOverlays.Count > 0;

		public bool IsRoutingOverlayActive
		{
			get => Settings.Default.IsRoutingOverlayActive;
			set
			{
				// The setting is changed and notified only on an actual change, and it is not
				// saved here, unlike colour, opacity and thickness.
				if (Settings.Default.IsRoutingOverlayActive != value)
				{
					Settings.Default.IsRoutingOverlayActive = value;
					OnPropertyChanged(nameof(IsRoutingOverlayActive));
				}
			}
		}

		/// <summary>
		/// Refreshes the map.
		/// </summary>
		private void RefreshMap()
		{
			// The map is refreshed only once the main view model's Current instance exists.
			if (MainViewModel.Current != null)
			{
				MainViewModel.Current.RefreshMapElements(true);
			}
		}

		#endregion

		#region Routing Overlay Color

		Dictionary<Color, string> routingOverlayColorList;
		public Dictionary<Color, string> RoutingOverlayColorList
		{
			get
			{
				if (routingOverlayColorList == null)
				{
					// These colours are the only ones the colour getter accepts; a colour removed
					// from this list falls back to pink.
					routingOverlayColorList = new Dictionary<Color, string>()
					{
						[Color.FromRgb(255, 0, 255)] = Resources.Text_ColorPink,
						[Color.FromRgb(255, 0, 0)] = Resources.Text_ColorRed,
						[Color.FromRgb(0, 255, 0)] = Resources.Text_ColorGreen,
						[Color.FromRgb(0, 0, 255)] = Resources.Text_ColorBlue,
						[Color.FromRgb(255, 255, 0)] = Resources.Text_ColorYellow,
						[Color.FromRgb(255, 165, 0)] = Resources.Text_ColorOrange,
						[Color.FromRgb(64, 224, 208)] = Resources.Text_ColorTurquoise,
						[Color.FromRgb(0, 0, 0)] = Resources.Text_ColorBlack,
						[Color.FromRgb(255, 255, 255)] = Resources.Text_ColorWhite,
					};
				}

				return routingOverlayColorList;
			}
		}

		public Color RoutingOverlayColor
		{
			get
			{
				// A stored colour that is not in the offered list is replaced by the first entry,
				// pink, and the replacement is written back to the settings without saving them.
				if (!RoutingOverlayColorList.Any(c => c.Key == Settings.Default.RoutingOverlayColor))
				{
					Settings.Default.RoutingOverlayColor = RoutingOverlayColorList.First().Key;
				}

				return Settings.Default.RoutingOverlayColor;
			}
			set
			{
				Settings.Default.RoutingOverlayColor = value;
				Settings.Default.Save();

				OnPropertyChanged(nameof(RoutingOverlayColor));
			}
		}

		#endregion

		#region Routing Overlay Opacity

		Dictionary<double, string> routingOverlayOpacityList;
		public Dictionary<double, string> RoutingOverlayOpacityList
		{
			get
			{
				if (routingOverlayOpacityList == null)
				{
					// The keys are the opacity values stored in the settings and passed to the
					// map; unlike the colour, a stored value missing from this list is returned
					// unchanged.
					routingOverlayOpacityList = new Dictionary<double, string>()
					{
						[0.1] = $"10% {Resources.Text_Opacity}",
						[0.2] = $"20% {Resources.Text_Opacity}",
						[0.3] = $"30% {Resources.Text_Opacity}",
						[0.4] = $"40% {Resources.Text_Opacity}",
						[0.5] = $"50% {Resources.Text_Opacity}",
						[0.6] = $"60% {Resources.Text_Opacity}",
						[0.7] = $"70% {Resources.Text_Opacity}",
						[0.8] = $"80% {Resources.Text_Opacity}",
						[0.9] = $"90% {Resources.Text_Opacity}",
						[1.0] = $"100% {Resources.Text_Opacity}"
					};
				}

				return routingOverlayOpacityList;
			}
		}

		public double RoutingOverlayOpacity
		{
			get => Settings.Default.RoutingOverlayOpacity;
			set
			{
				Settings.Default.RoutingOverlayOpacity = value;
				Settings.Default.Save();

				OnPropertyChanged(nameof(RoutingOverlayOpacity));
			}
		}

		#endregion

		#region Routing Overlay Thickness

		Dictionary<double, string> routingOverlayThicknessList;
		public Dictionary<double, string> RoutingOverlayThicknessList
		{
			get
			{
				if (routingOverlayThicknessList == null)
				{
					// Keys are line thicknesses in pixels; the steps widen above 5, so 6, 8 and 10
					// are not offered.
					routingOverlayThicknessList = new Dictionary<double, string>()
					{
						[1.0] = Resources.Text_ThicknessPixels_1,
						[2.0] = Resources.Text_ThicknessPixels_2,
						[3.0] = Resources.Text_ThicknessPixels_3,
						[4.0] = Resources.Text_ThicknessPixels_4,
						[5.0] = Resources.Text_ThicknessPixels_5,
						[7.0] = Resources.Text_ThicknessPixels_7,
						[9.0] = Resources.Text_ThicknessPixels_9,
						[11.0] = Resources.Text_ThicknessPixels_11
					};
				}

				return routingOverlayThicknessList;
			}
		}

		public double RoutingOverlayThickness
		{
			get => Settings.Default.RoutingOverlayThickness;
			set
			{
				Settings.Default.RoutingOverlayThickness = value;
				Settings.Default.Save();

				OnPropertyChanged(nameof(RoutingOverlayThickness));
			}
		}

		#endregion


		#region CloseCommand

		/// <summary>
		/// Contains the CloseCommand for mvvm cross binding
		/// </summary>
		ICommand closeCommand;
		public ICommand CloseCommand =>
				closeCommand ??
				(closeCommand = new CommandHandler(() => ExecuteCloseCommand(), () => true));

		/// <summary>
		/// Executes the close command.
		/// </summary>
		private void ExecuteCloseCommand()
		{
			// Closing the manager with no overlay selected switches the overlay layer off, since
			// nothing would be shown.
			if (!RoutingOverlays.Any(o => o.IsSelected))
			{
				IsRoutingOverlayActive = false;
			}

			MainViewModel.RefreshMap();
			// CloseAction must be assigned by whoever shows the view; if it is null, this line
			// throws.
			CloseAction.Invoke();
		}

		#endregion

		#region AddRoutingOverlayCommand

		/// <summary>
		/// Contains the AddRoutingOverlayCommand for mvvm cross binding
		/// </summary>
		ICommand addRoutingOverlayCommand;
		public ICommand AddRoutingOverlayCommand =>
				addRoutingOverlayCommand ??
				(addRoutingOverlayCommand = new CommandHandler(() => ExecuteAddRoutingOverlayCommand(), () => CanAddRoutingOverlayCommand()));

		/// <summary>
		/// Executes the add routing overlay command.
		/// </summary>
		private void ExecuteAddRoutingOverlayCommand()
		{
			try
			{
				// Seeds the remembered folder on first use so the dialog opens in the application
				// data folder.
				if (string.IsNullOrEmpty(Settings.Default.LastRoutingOverlayFolder))
				{
					Settings.Default.LastRoutingOverlayFolder = PathHelper.GetAppDataFolder();
				}

				// Configure open file dialog box
				OpenFileDialog dlg = new OpenFileDialog
				{
					Title = Resources.Text_SelectGpxFilesToOpen,
					Filter = "Routing-Overlays|*.rov|All files|*.*",
					DefaultExt = "rov",
					CheckFileExists = true,
					CheckPathExists = true,
					ShowReadOnly = true,
					Multiselect = true,
					InitialDirectory = PathHelper.GetDirectoryOrDefault(Settings.Default.LastRoutingOverlayFolder)
				};
				// Show open file dialog box
				bool? dialogResult = CommonDialogHelper.ShowDialog(dlg);

				// Process open file dialog box results
				if (dialogResult == true)
				{
					// With Multiselect, FileName is the first selected file; all files come from
					// the same folder, so its directory is remembered.
					Settings.Default.LastRoutingOverlayFolder = Path.GetDirectoryName(dlg.FileName);

					if (dlg.FileNames.Count() > 0)
					{
						foreach (var filename in dlg.FileNames)
						{
							// Only files with the exact lower-case ".rov" extension are loaded;
							// "All files" in the filter lets others be picked, and they are
							// skipped here. A file named "x.ROV" is skipped too.
							if (Path.GetExtension(filename) != ".rov")
							{
								continue;
							}

							AddRoutingOverlay(filename);
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show(ex.Message, 
																			 Resources.Text_Error, 
																			 MessageBoxButton.OK, 
																			 MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// Determines whether this instance [can add routing overlay command].
		/// </summary>
		/// <returns><c>true</c> if this instance [can add routing overlay command]; otherwise, <c>false</c>.</returns>
		private bool CanAddRoutingOverlayCommand()
		{
			return true;
		}

		/// <summary>
		/// Adds the routing overlay.
		/// </summary>
		/// <param name="filename">The filename.</param>
		internal void AddRoutingOverlay(string filename)
		{
			// Load the GPX document:
			RoutingOverlayViewModel overlay = GpxHelper.ReadRoutingOverlay(filename);
			// A file that reads back as null is ignored without any message.
			if (overlay != null)
			{
				// Test GUID:
				if (RoutingOverlays.Any(o => o.Matches(overlay)))
				{
					// Same track already exists
					var existingOverlay = RoutingOverlays.First(o => o.Matches(overlay));
					RoutingOverlays.Remove(existingOverlay);
				}

				// The loaded overlay is always appended at the end, so a replaced overlay moves to
				// the bottom of the list.
				RoutingOverlays.Add(overlay);
			}
		}

		#endregion

		#region DownloadRoutingOverlaysCommand

		/// <summary>
		/// Contains the DownloadRoutingOverlaysCommand for mvvm cross binding
		/// </summary>
		ICommand downloadRoutingOverlaysCommand;
		public ICommand DownloadRoutingOverlaysCommand =>
				downloadRoutingOverlaysCommand ??
				(downloadRoutingOverlaysCommand = new CommandHandler(() => ExecuteDownloadRoutingOverlaysCommand(), () => CanDownloadRoutingOverlaysCommand()));

		/// <summary>
		/// Executes the download routing overlays command.
		/// </summary>
		private void ExecuteDownloadRoutingOverlaysCommand()
		{
			HelpManager.DisplayHelpTopic("https://www.overlay-portal.example/routing-overlays");
		}

		/// <summary>
		/// Determines whether this instance [can download routing overlays command].
		/// </summary>
		/// <returns><c>true</c> if this instance [can download routing overlays command]; otherwise, <c>false</c>.</returns>
		private bool CanDownloadRoutingOverlaysCommand()
		{
			return true;
		}

		#endregion


		#region DisplayRoutingOverlayCommand

		/// <summary>
		/// Contains the DisplayRoutingOverlayCommand for mvvm cross binding
		/// </summary>
		ICommand displayRoutingOverlayCommand;
		public ICommand DisplayRoutingOverlayCommand =>
				displayRoutingOverlayCommand ??
				(displayRoutingOverlayCommand = new CommandHandler((overlay) => ExecuteDisplayRoutingOverlayCommand((RoutingOverlayViewModel)overlay), () => CanDisplayRoutingOverlayCommand()));

		/// <summary>
		/// Executes the display routing overlay command.
		/// </summary>
		private void ExecuteDisplayRoutingOverlayCommand(RoutingOverlayViewModel overlay)
		{
			if (overlay != null)
			{
				// Displaying one overlay makes it the only selected one; all others are deselected
				// first.
				RoutingOverlays.ToList().ForEach(o => o.IsSelected = false);

				overlay.IsSelected = true;

				// Turns the overlay layer on before drawing so the map shows the chosen overlay
				// and then zooms to its bounds.
				IsRoutingOverlayActive = true;
				MainViewModel.DisplayRoutingOverlayOnMap(overlay);
				MainViewModel.SetMapBoundsToOverlay(overlay, true);
			}
		}

		/// <summary>
		/// Determines whether this instance [can display routing overlay command].
		/// </summary>
		/// <returns><c>true</c> if this instance [can display routing overlay command]; otherwise, <c>false</c>.</returns>
		private bool CanDisplayRoutingOverlayCommand()
		{
			return true;
		}

		#endregion

		#region Rename and save Routing overlays

		#region SaveRoutingOverlayCommand

		/// <summary>
		/// Contains the SaveRoutingOverlayCommand for mvvm cross binding
		/// </summary>
		ICommand saveRoutingOverlayCommand;
		public ICommand SaveRoutingOverlayCommand =>
				saveRoutingOverlayCommand ??
				(saveRoutingOverlayCommand = new CommandHandler((overlay) => ExecuteSaveRoutingOverlayCommand((RoutingOverlayViewModel)overlay), () => CanSaveRoutingOverlayCommand()));

		/// <summary>
		/// Executes the save routing overlay command.
		/// </summary>
		private void ExecuteSaveRoutingOverlayCommand(RoutingOverlayViewModel overlay)
		{
			if (overlay != null)
			{
				RoutingOverlayViewModel.Save(overlay);
			}
		}

		/// <summary>
		/// Determines whether this instance [can save routing overlay command].
		/// </summary>
		/// <returns><c>true</c> if this instance [can save routing overlay command]; otherwise, <c>false</c>.</returns>
		private bool CanSaveRoutingOverlayCommand()
		{
			return true;
		}

		#endregion

		#region DeleteRoutingOverlayCommand

		/// <summary>
		/// Contains the DeleteRoutingOverlayCommand for mvvm cross binding
		/// </summary>
		ICommand deleteRoutingOverlayCommand;
		public ICommand DeleteRoutingOverlayCommand =>
				deleteRoutingOverlayCommand ??
				(deleteRoutingOverlayCommand = new CommandHandler((overlay) => ExecuteDeleteRoutingOverlayCommand((RoutingOverlayViewModel)overlay), () => CanDeleteRoutingOverlayCommand()));

		/// <summary>
		/// Executes the delete routing overlay command.
		/// </summary>
		private void ExecuteDeleteRoutingOverlayCommand(RoutingOverlayViewModel overlay)
		{
			if (overlay != null)
			{
				RoutingOverlays.Remove(overlay);
			}

			// Raised again here so the delete-related command states re-evaluate even when nothing
			// was removed because the argument was null.
			OnPropertyChanged(nameof(HasRoutingOverlays));

			// Removing the last overlay also turns the overlay layer off.
			if (!HasRoutingOverlays)
			{
				IsRoutingOverlayActive = false;
			}

			RefreshMap();
		}

		/// <summary>
		/// Determines whether this instance [can delete routing overlay command].
		/// </summary>
		/// <returns><c>true</c> if this instance [can delete routing overlay command]; otherwise, <c>false</c>.</returns>
		private bool CanDeleteRoutingOverlayCommand()
		{
			return HasRoutingOverlays;
		}

		#endregion

		#region SelectAllRoutingOverlaysCommand

		/// <summary>
		/// Contains the SelectAllRoutingOverlaysCommand for mvvm cross binding
		/// </summary>
		ICommand selectAllRoutingOverlaysCommand;
		public ICommand SelectAllRoutingOverlaysCommand =>
				selectAllRoutingOverlaysCommand ??
				(selectAllRoutingOverlaysCommand = new CommandHandler(() => ExecuteSelectAllRoutingOverlaysCommand(), () => CanSelectAllRoutingOverlaysCommand()));

		/// <summary>
		/// Executes the select all routing overlays command.
		/// </summary>
		private void ExecuteSelectAllRoutingOverlaysCommand()
		{
			RoutingOverlays.ToList().ForEach(o => o.IsSelected = true);
		}

		/// <summary>
		/// Determines whether this instance [can select all routing overlays command].
		/// </summary>
		/// <returns><c>true</c> if this instance [can select all routing overlays command]; otherwise, <c>false</c>.</returns>
		private bool CanSelectAllRoutingOverlaysCommand()
		{
			return HasRoutingOverlays;
		}

		#endregion

		#region UnselectAllRoutingOverlaysCommand

		/// <summary>
		/// Contains the UnselectAllRoutingOverlaysCommand for mvvm cross binding
		/// </summary>
		ICommand unselectAllRoutingOverlaysCommand;
		public ICommand UnselectAllRoutingOverlaysCommand =>
				unselectAllRoutingOverlaysCommand ??
				(unselectAllRoutingOverlaysCommand = new CommandHandler(() => ExecuteUnselectAllRoutingOverlaysCommand(), () => CanUnselectAllRoutingOverlaysCommand()));

		/// <summary>
		/// Executes the unselect all routing overlays command.
		/// </summary>
		private void ExecuteUnselectAllRoutingOverlaysCommand()
		{
			RoutingOverlays.ToList().ForEach(o => o.IsSelected = false);
		}

		/// <summary>
		/// Determines whether this instance [can unselect all routing overlays command].
		/// </summary>
		/// <returns><c>true</c> if this instance [can unselect all routing overlays command]; otherwise, <c>false</c>.</returns>
		private bool CanUnselectAllRoutingOverlaysCommand()
		{
			return HasRoutingOverlays;
		}

		#endregion

		#region RenameRoutingOverlayCommand

		/// <summary>
		/// Contains the RenameRoutingOverlayCommand for mvvm cross binding
		/// </summary>
		ICommand renameRoutingOverlayCommand;
		public ICommand RenameRoutingOverlayCommand =>
				renameRoutingOverlayCommand ??
				(renameRoutingOverlayCommand = new CommandHandler((overlay) => ExecuteRenameRoutingOverlayCommand((RoutingOverlayViewModel)overlay), () => CanRenameRoutingOverlayCommand()));

		/// <summary>
		/// Executes the rename routing overlay command.
		/// </summary>
		private void ExecuteRenameRoutingOverlayCommand(RoutingOverlayViewModel overlay)
		{
			if (overlay != null)
			{
				RoutingOverlayViewModel.Save(overlay);
			}
		}

		/// <summary>
		/// Determines whether this instance [can rename routing overlay command].
		/// </summary>
		/// <returns><c>true</c> if this instance [can rename routing overlay command]; otherwise, <c>false</c>.</returns>
		private bool CanRenameRoutingOverlayCommand()
		{
			return true;
		}

		#endregion

		#region RemoveRoutingOverlayCommand

		/// <summary>
		/// Contains the RemoveRoutingOverlayCommand for mvvm cross binding
		/// </summary>
		ICommand removeRoutingOverlayCommand;
		public ICommand RemoveRoutingOverlayCommand =>
				removeRoutingOverlayCommand ??
				(removeRoutingOverlayCommand = new CommandHandler((name) => ExecuteRemoveRoutingOverlayCommand((string)name), () => CanRemoveRoutingOverlayCommand()));

		/// <summary>
		/// Executes the remove routing overlay command.
		/// </summary>
		private void ExecuteRemoveRoutingOverlayCommand(string name)
		{
			// Removes only the first overlay with this name; others with the same name stay.
			var overlay = RoutingOverlays.FirstOrDefault(o => o.Name == name);
			if (overlay != null)
			{
				RoutingOverlays.Remove(overlay);
			}
		}

		/// <summary>
		/// Determines whether this instance [can remove routing overlay command].
		/// </summary>
		/// <returns><c>true</c> if this instance [can remove routing overlay command]; otherwise, <c>false</c>.</returns>
		private bool CanRemoveRoutingOverlayCommand()
		{
			return true;
		}

		#endregion

		#endregion

		#region ShowRoutingOverlayCommand

		/// <summary>
		/// Contains the ShowRoutingOverlayCommand for mvvm cross binding
		/// </summary>
		ICommand showRoutingOverlayCommand;
		public ICommand ShowRoutingOverlayCommand =>
				showRoutingOverlayCommand ??
				(showRoutingOverlayCommand = new CommandHandler(() => ExecuteShowRoutingOverlayCommand(), () => CanShowRoutingOverlayCommand()));

		/// <summary>
		/// Executes the show routing overlay command.
		/// </summary>
		private void ExecuteShowRoutingOverlayCommand()
		{
			if (HasRoutingOverlays)
			{
				// With at least one selected overlay, showing just activates the layer and
				// redraws; the manager window is not opened.
				if (RoutingOverlays.Any(o => o.IsSelected))
				{
					IsRoutingOverlayActive = true;
					MainViewModel.RefreshMapElements(true);
					return;
				}
			}

			// The manager window opens only when the list is empty. With overlays present but none
			// selected, the command does nothing.
			if (!RoutingOverlays.Any() && !RoutingOverlaysView.IsVisible)
			{
				RoutingOverlaysView.Show();
			}
		}

		/// <summary>
		/// Determines whether this instance [can show routing overlay command].
		/// </summary>
		/// <returns><c>true</c> if this instance [can show routing overlay command]; otherwise, <c>false</c>.</returns>
		private bool CanShowRoutingOverlayCommand()
		{
			// Show and Hide are mutually exclusive through IsRoutingOverlayActive, and both are
			// blocked during animation, video rendering, info sites, quick routing and start-up.
			return !IsRoutingOverlayActive &&
						 !MainViewModel.IsAnimateTrackActive &&
						 !MainViewModel.IsRenderVideoActive &&
						 !MainViewModel.IsInfoSitesViewActive &&
						 !MainViewModel.IsQuickRoutingActive &&
						 !MainViewModel.IsInitializing;
		}

		#endregion

		#region HideRoutingOverlayCommand

		/// <summary>
		/// Contains the HideRoutingOverlayCommand for mvvm cross binding
		/// </summary>
		ICommand hideRoutingOverlayCommand;
		public ICommand HideRoutingOverlayCommand =>
				hideRoutingOverlayCommand ??
				(hideRoutingOverlayCommand = new CommandHandler(() => ExecuteHideRoutingOverlayCommand(), () => CanHideRoutingOverlayCommand()));

		/// <summary>
		/// Executes the hide routing overlay command.
		/// </summary>
		private void ExecuteHideRoutingOverlayCommand()
		{
			// Hiding does nothing when the list is empty, so IsRoutingOverlayActive can stay true
			// with no overlays.
			if (HasRoutingOverlays)
			{
				IsRoutingOverlayActive = false;
				MainViewModel.RefreshMapElements(true);
			}
		}

		/// <summary>
		/// Determines whether this instance [can hide routing overlay command].
		/// </summary>
		/// <returns><c>true</c> if this instance [can hide routing overlay command]; otherwise, <c>false</c>.</returns>
		private bool CanHideRoutingOverlayCommand()
		{
			return IsRoutingOverlayActive &&
						 !MainViewModel.IsAnimateTrackActive &&
						 !MainViewModel.IsRenderVideoActive &&
						 !MainViewModel.IsInfoSitesViewActive &&
						 !MainViewModel.IsQuickRoutingActive &&
						 !MainViewModel.IsInitializing;
		}

		#endregion


		#region CreateRoutingOverlayCommand

		/// <summary>
		/// Contains the CreateRoutingOverlayCommand for mvvm cross binding
		/// </summary>
		ICommand createRoutingOverlayCommand;
		public ICommand CreateRoutingOverlayCommand =>
				createRoutingOverlayCommand ??
				(createRoutingOverlayCommand = new CommandHandler(() => ExecuteCreateRoutingOverlayCommand(), () => CanCreateRoutingOverlayCommand()));

		/// <summary>
		/// Executes the create routing overlay command.
		/// </summary>
		private void ExecuteCreateRoutingOverlayCommand()
		{
			try
			{
				// A valid current track takes precedence over a valid current route; if neither is
				// valid nothing is created, yet overlays are still switched on and drawn.
				if (MainViewModel.CurrentTrack != null && MainViewModel.CurrentTrack.IsValid)
				{
					var filename = GpxHelper.CreateRoutingOverlay(MainViewModel.Parent, MainViewModel.CurrentTrack);
					AddRoutingOverlay(filename);
				}
				else if (MainViewModel.CurrentRoute != null && MainViewModel.CurrentRoute.IsValid)
				{
					var filename = GpxHelper.CreateRoutingOverlay(MainViewModel.Parent, MainViewModel.CurrentRoute);
					AddRoutingOverlay(filename);
				}

				// Overlays are activated and drawn even when no new overlay was created or the
				// creation returned nothing loadable.
				IsRoutingOverlayActive = true;
				MainViewModel.DisplayRoutingOverlaysOnMap(RoutingOverlays.ToList());
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show(MainViewModel.Parent,
																			 ex.Message,
																			 Resources.Text_Error,
																			 MessageBoxButton.OK,
																			 MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// Determines whether this instance [can create routing overlay command].
		/// </summary>
		/// <returns><c>true</c> if this instance [can create routing overlay command]; otherwise, <c>false</c>.</returns>
		private bool CanCreateRoutingOverlayCommand()
		{
			return UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Expert) &&
						 (MainViewModel.IsCurrentTrackValid || MainViewModel.IsCurrentRouteValid) &&
						 !MainViewModel.IsAnimateTrackActive &&
						 !MainViewModel.IsRenderVideoActive &&
						 !MainViewModel.IsInfoSitesViewActive &&
						 !MainViewModel.IsQuickRoutingActive &&
						 !MainViewModel.IsInitializing;
		}

		#endregion

		#region CreateRoutingOverlayFromTrackCommand

		/// <summary>
		/// Contains the CreateRoutingOverlayFromTrackCommand for mvvm cross binding
		/// </summary>
		ICommand createRoutingOverlayFromTrackCommand;
		public ICommand CreateRoutingOverlayFromTrackCommand =>
				createRoutingOverlayFromTrackCommand ??
				(createRoutingOverlayFromTrackCommand = new CommandHandler((guid) => ExecuteCreateRoutingOverlayFromTrackCommand((string)guid), () => CanCreateRoutingOverlayFromTrackCommand()));

		/// <summary>
		/// Executes the create routing overlay from track command.
		/// </summary>
		private void ExecuteCreateRoutingOverlayFromTrackCommand(string guid)
		{
			try
			{
				var track = MainViewModel.Tracks.FirstOrDefault(t => t.GUID == guid);
				if (track != null && track.IsValid)
				{
					var filename = GpxHelper.CreateRoutingOverlay(MainViewModel.Parent, track);
					AddRoutingOverlay(filename);
				}

				// Runs even when no track with the given GUID exists or it is invalid, so the
				// command then only shows the existing overlays.
				IsRoutingOverlayActive = true;
				MainViewModel.DisplayRoutingOverlaysOnMap(RoutingOverlays.ToList());
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show(MainViewModel.Parent,
																			 ex.Message,
																			 Resources.Text_Error,
																			 MessageBoxButton.OK,
																			 MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// Determines whether this instance [can create routing overlay from track command].
		/// </summary>
		/// <returns><c>true</c> if this instance [can create routing overlay from track command]; otherwise, <c>false</c>.</returns>
		private bool CanCreateRoutingOverlayFromTrackCommand()
		{
			return UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Expert) &&
						 !MainViewModel.IsAnimateTrackActive &&
						 !MainViewModel.IsRenderVideoActive &&
						 !MainViewModel.IsInfoSitesViewActive &&
						 !MainViewModel.IsQuickRoutingActive &&
						 !MainViewModel.IsInitializing;
		}

		#endregion

		#region CreateRoutingOverlayFromRouteCommand

		/// <summary>
		/// Contains the CreateRoutingOverlayFromRouteCommand for mvvm cross binding
		/// </summary>
		ICommand createRoutingOverlayFromRouteCommand;
		public ICommand CreateRoutingOverlayFromRouteCommand =>
				createRoutingOverlayFromRouteCommand ??
				(createRoutingOverlayFromRouteCommand = new CommandHandler((guid) => ExecuteCreateRoutingOverlayFromRouteCommand((string)guid), () => CanCreateRoutingOverlayFromRouteCommand()));

		/// <summary>
		/// Executes the create routing overlay from route command.
		/// </summary>
		private void ExecuteCreateRoutingOverlayFromRouteCommand(string guid)
		{
			try
			{
				var route = MainViewModel.Routes.FirstOrDefault(t => t.GUID == guid);
				if (route != null && route.IsValid)
				{
					var filename = GpxHelper.CreateRoutingOverlay(MainViewModel.Parent, route);
					AddRoutingOverlay(filename);
				}

				// Runs even when no route with the given GUID was found, so the command then only
				// shows the existing overlays.
				IsRoutingOverlayActive = true;
				MainViewModel.DisplayRoutingOverlaysOnMap(RoutingOverlays.ToList());
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show(MainViewModel.Parent,
																			 ex.Message,
																			 Resources.Text_Error,
																			 MessageBoxButton.OK,
																			 MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// Determines whether this instance [can create routing overlay from route command].
		/// </summary>
		/// <returns><c>true</c> if this instance [can create routing overlay from route command]; otherwise, <c>false</c>.</returns>
		private bool CanCreateRoutingOverlayFromRouteCommand()
		{
			return UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Expert) &&
						 MainViewModel.IsCurrentRouteValid &&
						 MainViewModel.CurrentRoute.HasCalculatedPoints &&
						 !MainViewModel.IsAnimateTrackActive &&
						 !MainViewModel.IsRenderVideoActive &&
						 !MainViewModel.IsInfoSitesViewActive &&
						 !MainViewModel.IsQuickRoutingActive &&
						 !MainViewModel.IsInitializing;
		}

		#endregion


		#region ManageRoutingOverlaysCommand

		/// <summary>
		/// Contains the ManageRoutingOverlaysCommand for mvvm cross binding
		/// </summary>
		ICommand manageRoutingOverlaysCommand;
		public ICommand ManageRoutingOverlaysCommand =>
				manageRoutingOverlaysCommand ??
				(manageRoutingOverlaysCommand = new CommandHandler(() => ExecuteManageRoutingOverlaysCommand(), () => CanManageRoutingOverlaysCommand()));

		/// <summary>
		/// Executes the manage routing overlays command.
		/// </summary>
		private void ExecuteManageRoutingOverlaysCommand()
		{
			try
			{
				if (!RoutingOverlaysView.IsVisible)
				{
					RoutingOverlaysView.Show();
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"RoutingOverlaysViewModel.ExecuteManageRoutingOverlaysCommand failed: {ex}", "Error");
			}
		}

		/// <summary>
		/// Determines whether this instance [can manage routing overlays command].
		/// </summary>
		/// <returns><c>true</c> if this instance [can manage routing overlays command]; otherwise, <c>false</c>.</returns>
		private bool CanManageRoutingOverlaysCommand()
		{
			return true;
		}

		#endregion

		#region DeleteAllRoutingOverlaysCommand

		/// <summary>
		/// Contains the DeleteAllRoutingOverlaysCommand for mvvm cross binding
		/// </summary>
		ICommand deleteAllRoutingOverlaysCommand;
		public ICommand DeleteAllRoutingOverlaysCommand =>
				deleteAllRoutingOverlaysCommand ??
				(deleteAllRoutingOverlaysCommand = new CommandHandler(() => ExecuteDeleteAllRoutingOverlaysCommand(), () => CanDeleteAllRoutingOverlaysCommand()));

		/// <summary>
		/// Executes the delete all routing overlays command.
		/// </summary>
		private void ExecuteDeleteAllRoutingOverlaysCommand()
		{
			try
			{
				// Clearing the list does not change IsRoutingOverlayActive, unlike deleting the
				// last overlay one by one.
				if (HasRoutingOverlays)
				{
					RoutingOverlays.Clear();
					MainViewModel.RefreshMapElements(true);
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"RoutingOverlaysViewModel.ExecuteDeleteAllRoutingOverlaysCommand failed: {ex}", "Error");
			}
		}

		/// <summary>
		/// Determines whether this instance [can delete all routing overlays command].
		/// </summary>
		/// <returns><c>true</c> if this instance [can delete all routing overlays command]; otherwise, <c>false</c>.</returns>
		private bool CanDeleteAllRoutingOverlaysCommand()
		{
			return HasRoutingOverlays;
		}

		#endregion

		#region ExportSelectedOverlaysOverlaysCommand

		/// <summary>
		/// Contains the ExportSelectedOverlaysOverlaysCommand for mvvm cross binding
		/// </summary>
		ICommand exportSelectedOverlaysOverlaysCommand;
		public ICommand ExportSelectedOverlaysOverlaysCommand =>
				exportSelectedOverlaysOverlaysCommand ??
				(exportSelectedOverlaysOverlaysCommand = new CommandHandler(() => ExecuteExportSelectedOverlaysOverlaysCommand(), () => CanExportSelectedOverlaysOverlaysCommand()));

		/// <summary>
		/// Executes the export selected overlays overlays command.
		/// </summary>
		private void ExecuteExportSelectedOverlaysOverlaysCommand()
		{
			try
			{
				bool? overwriteExistingFiles = null;

				var dlg = new CommonOpenFileDialog()
				{
					Title = Resources.Text_SelectFolder,
					IsFolderPicker = true,
					InitialDirectory = PathHelper.GetDirectoryOrDefault(Settings.Default.LastRoutingOverlayFolder)
				};

				if (CommonDialogHelper.ShowDialog(dlg) == CommonFileDialogResult.Ok)
				{
					// A chosen folder that does not exist ends the export without saving anything.
					if (!Directory.Exists(dlg.FileName))
					{
						return;
					}

					// The picked item is itself the folder, so GetDirectoryName stores its parent
					// rather than the folder chosen.
					Settings.Default.LastRoutingOverlayFolder = Path.GetDirectoryName(dlg.FileName);

					foreach (var overlay in RoutingOverlays.Where(o => o.IsSelected).ToList())
					{
						var filename = Path.Combine(dlg.FileName, FilenameHelper.RemoveInvalidCharactersFromPath($"{overlay.Name}.rov"));

						// The overwrite question is asked at most once, on the first existing
						// file; the answer then applies to every later file in this export.
						if (File.Exists(filename) && overwriteExistingFiles is null)
						{
							var messageBoxResult = MessageBoxEx.Show(View,
																											 Resources.Text_OverwriteExistingFiles,
																											 Resources.Text_Caution,
																											 MessageBoxButton.YesNo,
																											 MessageBoxImage.Exclamation);
							overwriteExistingFiles = messageBoxResult == MessageBoxResult.Yes;
						}

						// When the user declines overwriting, a free file name is used instead of
						// skipping the overlay. Before any existing file is met the value is still
						// null, which takes the else branch and writes to the plain name.
						if (overwriteExistingFiles == false)
						{
							// Export changes the overlay's Filename, so later saves of the overlay
							// go to the exported location.
							overlay.Filename = FilenameHelper.NextAvailableFilename(filename);
						}
						else
						{
							overlay.Filename = filename;
						}

						GpxHelper.SaveRoutingOverlay(overlay);
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"RoutingOverlaysViewModel.ExecuteExportSelectedOverlaysOverlaysCommand failed: {ex}", "Error");
			}
		}

		/// <summary>
		/// Determines whether this instance [can export selected overlays overlays command].
		/// </summary>
		/// <returns><c>true</c> if this instance [can export selected overlays overlays command]; otherwise, <c>false</c>.</returns>
		private bool CanExportSelectedOverlaysOverlaysCommand()
		{
			return RoutingOverlays.Any(o => o.IsSelected);
		}

		#endregion

		#region ExportRoutingOverlayCommand

		/// <summary>
		/// Contains the ExportRoutingOverlayCommand for mvvm cross binding
		/// </summary>
		ICommand exportRoutingOverlayCommand;
		public ICommand ExportRoutingOverlayCommand =>
				exportRoutingOverlayCommand ??
				(exportRoutingOverlayCommand = new CommandHandler((overlay) => ExecuteExportRoutingOverlayCommand((RoutingOverlayViewModel)overlay), () => CanExportRoutingOverlayCommand()));

		/// <summary>
		/// Executes the export routing overlay command.
		/// </summary>
		private void ExecuteExportRoutingOverlayCommand(RoutingOverlayViewModel overlay)
		{
			try
			{
				// The file name is built from the overlay name without its path, so characters
				// invalid in a file name are removed.
				var filename = FilenameHelper.RemoveInvalidCharactersFromFilename($"{overlay.Name}.rov");

				CommonSaveFileDialog dlg = new CommonSaveFileDialog
				{
					Title = Resources.Title_ExportRoutingOverlay,
					DefaultExtension = ".rov",
					EnsureFileExists = false,
					EnsurePathExists = true,
					OverwritePrompt = true,
					DefaultFileName = filename,
					InitialDirectory = PathHelper.GetDirectoryOrDefault(Settings.Default.LastRoutingOverlayFolder)
				};
				dlg.Filters.Add(new CommonFileDialogFilter("RoutingOverlay", "rov"));

				if (CommonDialogHelper.ShowDialog(dlg) == CommonFileDialogResult.Ok)
				{
					Settings.Default.LastRoutingOverlayFolder = Path.GetDirectoryName(dlg.FileName);

					// As with the bulk export, the overlay now points at the exported file for any
					// later save.
					overlay.Filename = dlg.FileName;

					GpxHelper.SaveRoutingOverlay(overlay);
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"RoutingOverlaysViewModel.ExecuteExportRoutingOverlayCommand failed: {ex}", "Error");
			}
		}

		/// <summary>
		/// Determines whether this instance [can export routing overlay command].
		/// </summary>
		/// <returns><c>true</c> if this instance [can export routing overlay command]; otherwise, <c>false</c>.</returns>
		private bool CanExportRoutingOverlayCommand()
		{
			return true;
		}

		#endregion


		#region ConvertOverlayToRouteCommand

		/// <summary>
		/// Contains the ConvertOverlayToRouteCommand for mvvm cross binding
		/// </summary>
		ICommand convertOverlayToRouteCommand;
		public ICommand ConvertOverlayToRouteCommand =>
			convertOverlayToRouteCommand ??
			(convertOverlayToRouteCommand = new CommandHandler(new System.Action<object>((overlay) => ExecuteConvertOverlayToRouteCommand((RoutingOverlayViewModel)overlay)), () => true));

		/// <summary>
		/// Executes the convert overlay to route command.
		/// </summary>
		private void ExecuteConvertOverlayToRouteCommand(RoutingOverlayViewModel overlay)
		{
			try
			{
				// An overlay needs at least two points to make a route; with fewer the command
				// does nothing.
				if (overlay == null || overlay.Points == null || overlay.Points.Count() < 2)
				{
					return;
				}

				RouteViewModel firstRoute = null;
				var routeNumber = 0;
				foreach (var segments in overlay.GetSegments())
				{
					// Convert the overlay points into track points:
					var track = new TrackViewModel();
					// Each segment becomes its own route, numbered from 1, e.g. "Alps #1", "Alps
					// #2".
					track.Name = $"{overlay.Name} #{++routeNumber}";

					foreach (var point in segments)
					{
						var trackPoint = new DorsaTia.Core.Gpx.GpxTrackPoint();
						trackPoint.Latitude = point.Latitude;
						trackPoint.Longitude = point.Longitude;

						track.Segment.TrackPoints.Add(trackPoint);
					}

					// Create a new route for the loaded track:
					int sortingId = MainViewModel.Current.Routes.Any() ? MainViewModel.Current.Routes.Select(r => r.SortingId).Max() + 1 : 0;
					var route = RoutingHelper.ConvertTrackToRoute(track, sortingId, Settings.Default.TrackConversionWayPointNumber);
					// A segment that cannot be converted is skipped without a message, and later
					// segments are still converted.
					if (route != null)
					{
						route.DoAutoShaping();
						MainViewModel.Current.Routes.Add(route);

						// Only the first successfully converted route is remembered; it is the one
						// selected and shown once all segments are processed.
						firstRoute ??= route;
					}
				}

				if (firstRoute != null)
				{
					// All routes are deselected before the first new one is selected, so exactly
					// one route is selected afterwards.
					RouteViewModel.SelectRoutes(MainViewModel.Current.Routes.ToList(), false);
					firstRoute.IsSelected = true;

					MainViewModel.Current.DisplayRouteOnMap(firstRoute, true, false);
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"RoutingOverlaysViewModel.ExecuteConvertOverlayToRouteCommand failed: {ex}", "Error");
			}
		}

		#endregion

		#region ExportAll

		/// <summary>
		/// Exports all routing overlays.
		/// </summary>
		internal void ExportAll()
		{
			try
			{
				// With no overlays the method returns before touching the folder, so a previous
				// export stays on disk rather than being emptied.
				if (RoutingOverlays.IsNullOrEmpty())
				{
					return;
				}

				// Sync export target: everything already in this folder is deleted first, so the
				// folder ends up holding exactly the current overlays. Any other file placed there
				// is lost on the next export.
				var routingOverlayDirectory = Path.Combine(Settings.Default.SynchronizeAllDirectory, "RoutingOverlays");

				if (!Directory.Exists(routingOverlayDirectory))
				{
					Directory.CreateDirectory(routingOverlayDirectory);
				}
				else
				{
					// Clear Directory:
					var files = Directory.GetFiles(routingOverlayDirectory);
					if (files != null && files.Any())
					{
						foreach (var file in files)
						{
							File.Delete(file);
						}
					}
				}

				foreach (var overlay in RoutingOverlays)
				{
					var filename = Path.Combine(routingOverlayDirectory, FilenameHelper.RemoveInvalidCharactersFromPath(overlay.Name) + ".rov");
					// Two overlays whose names reduce to the same file name after invalid
					// characters are removed would collide; a unique name is requested so the
					// second one does not overwrite the first.
					GpxHelper.SaveRoutingOverlay(overlay, FileHelper.GetUniqueFilename(filename));
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"RoutingOverlaysViewModel.ExportAll failed: {ex}", "Error");
			}
		}

		/// <summary>
		/// Imports all routing overlays from the specified directory.
		/// </summary>
		/// <param name="overlayExportDirectory">
		/// The directory of the exported routing overlays.
		/// </param>
		internal void ImportAll(string overlayExportDirectory)
		{
			try
			{
				if (!Directory.Exists(overlayExportDirectory))
				{
					return;
				}

				var files = Directory.GetFiles(overlayExportDirectory);
				if (files != null && files.Any())
				{
					// The list is cleared only when the folder contains at least one file; an
					// existing but empty folder leaves the current overlays untouched. A folder
					// holding only non-.rov files still clears the list and adds nothing.
					RoutingOverlays.Clear();

					// The suffix test is case-sensitive, so files ending in ".ROV" are skipped
					// here.
					foreach (var file in files.Where(f => f.EndsWith(".rov")))
					{
						// A file that fails to load is skipped silently so one unreadable file
						// does not stop the rest of the import.
						try
						{
							var overlay = GpxHelper.ReadRoutingOverlay(file);
							if (overlay != null)
							{
								// Imported overlays arrive selected, so they are shown as soon as
								// overlays are active.
								overlay.IsSelected = true;
								RoutingOverlays.Add(overlay);
							}
						}
						catch
						{
						}
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"RoutingOverlaysViewModel.ImportAll failed: {ex}", "Error");
			}
		}

		#endregion
	}
}
