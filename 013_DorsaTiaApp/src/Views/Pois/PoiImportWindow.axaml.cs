/*
 * Code-behind for a POI import window that carries out dialog work for its view model. The
 * constructor gives the view model delegates for picking files, editing lookups and showing
 * messages, and closes the window when the view model asks. Changes to the CSV import flag
 * collapse or restore the CSV row in FormGrid. Full screen is toggled by F11, a title bar double
 * tap or a button, and every window state change re-syncs which full-screen button is shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using DorsaTia.App.Helpers;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels.Database;
using DorsaTia.App.ViewModels.Pois;
using DorsaTia.App.Views.Database;

namespace DorsaTia.App.Views.Pois;

public partial class PoiImportWindow : Window, IWindowPersistance
{
	// Zeilenindex der CSV-Zeile im FormGrid.
	private const int CsvRowIndex = 2;

	/// <summary>
	/// A star height shares leftover space with other star rows, while zero pixels hides the row
	/// but keeps it in place, so index 2 stays valid.
	/// </summary>
	private static readonly GridLength CsvRowOpen = new(180, GridUnitType.Star);
	private static readonly GridLength CsvRowClosed = new(0, GridUnitType.Pixel);

	public string PersistanceName => "POIImportView";

	private readonly PoiImportViewModel _vm;

	public PoiImportWindow(PoiImportViewModel vm)
	{
		_vm = vm;
		DataContext = vm;
		InitializeComponent();

		WindowPositionManager.Current.Attach(this);

		// The view model calls these delegates itself; messages always use the information icon
		// and the localized import title.
		vm.PickFilesAsync = PickFilesAsync;
		vm.EditLookupsAsync = ShowLookupEditorAsync;
		vm.ShowMessageAsync = message => MessageBox.ShowAsync(this, message, Localization.Loc.Instance["Poi_Title_POIImport"], MessageBoxIcon.Information);
		vm.CloseRequested += () => Close();
		vm.PropertyChanged += OnViewModelPropertyChanged;

		ZeigeCsvZeile(vm.IsCsvImportEnabled);
		Opened += (_, _) =>
		{
			// Applied again once the window is open, since ZeigeCsvZeile silently does nothing
			// while FormGrid or its rows cannot be found.
			ZeigeCsvZeile(_vm.IsCsvImportEnabled);
			VollbildKnoepfeAbgleichen();
		};

		// F11 schaltet den Vollbildmodus um.
		KeyBindings.Add(new KeyBinding
		{
			Gesture = new KeyGesture(Key.F11),
			Command = new CommunityToolkit.Mvvm.Input.RelayCommand(ToggleFullScreen)
		});

		// This catches state changes from any source, not only from ToggleFullScreen.
		PropertyChanged += (_, e) =>
		{
			if (e.Property == WindowStateProperty)
				VollbildKnoepfeAbgleichen();
		};
	}

	private void OnViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		if (e.PropertyName == nameof(PoiImportViewModel.IsCsvImportEnabled))
			ZeigeCsvZeile(_vm.IsCsvImportEnabled);
	}

	private void ZeigeCsvZeile(bool sichtbar)
	{
		var grid = this.FindControl<Grid>("FormGrid");
		if (grid == null || grid.RowDefinitions.Count <= CsvRowIndex) return;
		grid.RowDefinitions[CsvRowIndex].Height = sichtbar ? CsvRowOpen : CsvRowClosed;
	}

	private void OnTitleBarDoubleTapped(object? sender, RoutedEventArgs e)
	{
		ToggleFullScreen();
	}

	private void OnToggleFullScreen(object? sender, RoutedEventArgs e)
	{
		ToggleFullScreen();
	}

	private void ToggleFullScreen()
	{
		// Any non-full-screen state, including Maximized, goes to full screen; leaving always
		// returns to Normal.
		WindowState = WindowState == WindowState.FullScreen
			? WindowState.Normal
			: WindowState.FullScreen;
		VollbildKnoepfeAbgleichen();
	}

	private void VollbildKnoepfeAbgleichen()
	{
		bool vollbild = WindowState == WindowState.FullScreen;
		var oeffnen = this.FindControl<Button>("ButtonFullScreen");
		if (oeffnen != null) oeffnen.IsVisible = !vollbild;
		var beenden = this.FindControl<Button>("ButtonQuitFullScreen");
		if (beenden != null) beenden.IsVisible = vollbild;
	}

	private void OnChromeCloseRequested(object? sender, RoutedEventArgs e)
	{
		// Marking the event handled stops the chrome's own close, so the cancel command and
		// CloseRequested decide whether the window closes.
		e.Handled = true;
		_vm.CancelCommand.Execute(null);
	}

	private void OnImagePreviewPressed(object? sender, PointerPressedEventArgs e)
	{
		_vm.IsPoiImagePreviewVisible = false;
		// Handled keeps the press that hides the preview from reaching controls beneath it.
		e.Handled = true;
	}

	private void OnImagePreviewOpened(object? sender, EventArgs e)
		=> SetzeVorschauDeckkraft(sender, 1);

	private void OnImagePreviewClosed(object? sender, EventArgs e)
		=> SetzeVorschauDeckkraft(sender, 0);

	private static void SetzeVorschauDeckkraft(object? sender, double wert)
	{
		// Only a Popup whose child is a Border is faded; any other sender is ignored.
		if (sender is Popup { Child: Border rahmen })
			rahmen.Opacity = wert;
	}

	/// <summary>
	/// The list is reloaded on every open, so changes made since the last open show up.
	/// </summary>
	private void OnTypeDropDownOpened(object? sender, EventArgs e)
		=> _vm.RefreshTypesCommand.Execute(null);

	private void OnCategoryDropDownOpened(object? sender, EventArgs e)
		=> _vm.RefreshCategoriesCommand.Execute(null);

	private Task ShowLookupEditorAsync(PoiLookupKind kind)
	{
		var context = _vm.Main.Database;
		// With no open database this returns a completed task and shows no editor.
		if (context == null) return Task.CompletedTask;
		return DatabaseDialogs.ShowLookupEditorAsync(this, context, kind);
	}

	private async Task<IReadOnlyList<string>> PickFilesAsync(PoiImportFileType type)
	{
		var patterns = PoiImportViewModel.ExtensionsFor(type).ToList();
		IStorageFolder? start = null;
		var folder = _vm.CurrentImportFile?.DirectoryName;
		// The picker starts in the current import file's folder if it still exists; if resolving
		// it throws, the default location is used.
		if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
		{
			try { start = await StorageProvider.TryGetFolderFromPathAsync(folder); }
			catch { }
		}

		// First throws when the chosen type has no entry in FileTypeList.
		var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
		{
			Title = Localization.Loc.Instance["Poi_Title_ImportPOIs"],
			AllowMultiple = true,
			SuggestedStartLocation = start,
			FileTypeFilter = new[]
			{
				new FilePickerFileType(_vm.FileTypeList.First(f => f.Key == type).Value) { Patterns = patterns },
				new FilePickerFileType("POI files") { Patterns = new[] { "*.gpx", "*.csv", "*.json", "*.geojson", "*.kml", "*.kmz", "*.kak", "*.gpi" } },
				FilePickerFileTypes.All
			}
		});

		// Picks without a local path are dropped, so the list can be shorter than the selection,
		// and a cancelled picker gives an empty list.
		return files.Select(f => f.TryGetLocalPath()).Where(p => !string.IsNullOrEmpty(p)).Select(p => p!).ToList();
	}
}
