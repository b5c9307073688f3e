using System;
using System.IO;
using System.Linq;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Export;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Avalonia.Rendering;
using System.Threading.Tasks;
using DorsaTia.App.Services;
using DorsaTia.App.Helpers;
using Avalonia.Input;
using Avalonia.Layout;

namespace DorsaTia.App.Views;

public partial class MainWindow : Window
{
    private async void OnBatchExportClick(object? sender, RoutedEventArgs e)
    {
        // With no view model there is nowhere to report status, so the handler returns silently.
        // With an empty list it reports why nothing was exported.
        if (_vm == null || !_vm.AllItems.Any())
        {
            if (_vm != null) _vm.StatusText = Localization.Loc.Instance["Mw_NoRoutesToExport"];
            return;
        }

        var topLevel = TopLevel.GetTopLevel(this);
        if (topLevel == null) return;

        var folder = await topLevel.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
        {
            Title = Localization.Loc.Instance["Mw_SelectExportFolder"]
        });

        // An empty result means the picker was cancelled. A folder without a local path, such as a
        // sandboxed or remote location, cannot be used with File.Create, so that case is skipped
        // too.
        if (folder.Count == 0) return;
        var folderPath = folder[0].TryGetLocalPath();
        if (folderPath == null) return;

        int count = 0;
        // A snapshot of the list, so items added or removed while the loop runs do not change what
        // is written.
        var itemsToExport = _vm.AllItems.ToList(); // copy to avoid collection modification issues

        foreach (var item in itemsToExport)
        {
            // Safe filename
            var safeName = string.Join("_", item.Name.Split(Path.GetInvalidFileNameChars()));
            // Each invalid file-name character becomes an underscore, so "A/B" turns into
            // "A_B.gpx". When two items end up with the same name they target the same path.
            // File.Create truncates, so the later item replaces the earlier one, and both are
            // still counted.
            var path = Path.Combine(folderPath, safeName + ".gpx");

            // Each item is written on its own. One that throws is skipped and not counted, and the
            // loop goes on with the next.
            try
            {
                using var stream = File.Create(path);
                using var writer = new DorsaTia.Core.Gpx.GpxWriter(stream);
                
                // The original GPX object is preferred, route first and then track, so a loaded
                // file round-trips with its own structure. Only items with neither are rebuilt
                // from their points.
                if (item.SourceRoute != null)
                {
                    writer.WriteRoute(item.SourceRoute);
                }
                else if (item.SourceTrack != null)
                {
                    writer.WriteTrack(item.SourceTrack);
                }
                else
                {
                    // Fallback: build a simple route from GeoLocations
                    var route = new DorsaTia.Core.Gpx.GpxRoute { Name = item.Name };
                    foreach (var p in item.Points)
                    {
                        // Altitude maps to GPX elevation. No times or names are carried over in
                        // this path.
                        route.RoutePoints.Add(new DorsaTia.Core.Gpx.GpxRoutePoint
                        {
                            Latitude = p.Latitude,
                            Longitude = p.Longitude,
                            Elevation = p.Altitude
                        });
                    }
                    writer.WriteRoute(route);
                }
                // The count rises only after the write succeeds, so the status shows files
                // actually written, not items tried.
                count++;
            }
            catch
            {
                // ignore
            }
        }

        // The format gets the count as {0} and the folder as {1}.
        _vm.StatusText = string.Format(Localization.Loc.Instance["Mw_BatchExported"], count, folderPath);
    }

    private async void OnSaveScreenshotClick(object? sender, RoutedEventArgs e)
    {
        var topLevel = TopLevel.GetTopLevel(this);
        if (topLevel == null) return;

        var file = await topLevel.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = Localization.Loc.Instance["Mw_SaveScreenshot"],
            DefaultExtension = "png",
            SuggestedFileName = "DorsaTia-Map",
            FileTypeChoices = new[]
            {
                new FilePickerFileType(Localization.Loc.Instance["Mw_PngImageType"])
                {
                    Patterns = new[] { "*.png" }
                }
            }
        });

        // A null file means the dialog was cancelled, and nothing is rendered.
        if (file is null) return;

        try
        {
            // Bounds are in device-independent units and are truncated to whole pixels. A map with
            // zero width or height makes rendering fail, and the catch below reports that.
            var size = new PixelSize((int)MapControl.Bounds.Width, (int)MapControl.Bounds.Height);
            var renderTarget = new RenderTargetBitmap(size);
            // The control is rendered off-screen at its current size, so the image shows exactly
            // the visible map area.
            renderTarget.Render(MapControl);

            using var stream = await file.OpenWriteAsync();
            renderTarget.Save(stream);
            if (_vm != null) _vm.StatusText = string.Format(Localization.Loc.Instance["Mw_ScreenshotSaved"], file.Name);
        }
        catch (Exception ex)
        {
            if (_vm != null) _vm.StatusText = string.Format(Localization.Loc.Instance["Mw_ScreenshotError"], ex.Message);
        }
    }

    private async void OnCopyStatsClick(object? sender, RoutedEventArgs e)
    {
        if (_vm == null) return;

        var text = _vm.GetStatsClipboardText();

        // A missing clipboard or empty stats text leaves the status unchanged and gives no
        // feedback.
        if (Clipboard != null && !string.IsNullOrEmpty(text))
        {
            await Clipboard.SetTextAsync(text);
            _vm.StatusText = Localization.Loc.Instance["Mw_StatsCopied"];
        }
    }

    private async void OnExportScenicClick(object? sender, RoutedEventArgs e)
    {
        // Get selected/active item
        var item = _vm?.TrackRouteTarget;
        if (item == null)
        {
            if (_vm != null) _vm.StatusText = Localization.Loc.Instance["Mw_NoRouteSelected"];
            return;
        }

        var topLevel = TopLevel.GetTopLevel(this);
        if (topLevel == null) return;

        var file = await topLevel.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = Localization.Loc.Instance["Mw_ExportScenicGpx"],
            DefaultExtension = "gpx",
            SuggestedFileName = item.Name,
            FileTypeChoices = new[]
            {
                new FilePickerFileType(Localization.Loc.Instance["Mw_GpxFilesType"])
                {
                    Patterns = new[] { "*.gpx" }
                }
            }
        });

        if (file is null) return;

        try
        {
            using var stream = await file.OpenWriteAsync();
            ScenicExporter.Export(stream, item.Name, item.Points, item.Waypoints);
            if (_vm != null) _vm.StatusText = string.Format(Localization.Loc.Instance["Mw_ScenicExported"], file.Name);
        }
        catch (Exception ex)
        {
            if (_vm != null) _vm.StatusText = string.Format(Localization.Loc.Instance["Mw_ExportError"], ex.Message);
        }
    }

    private async void OnCopyGoogleMapsUrlClick(object? sender, RoutedEventArgs e)
    {
        var item = _vm?.TrackRouteTarget;
        if (item == null)
        {
            if (_vm != null) _vm.StatusText = Localization.Loc.Instance["Mw_NoRouteSelected"];
            return;
        }

        // Waypoints are used when there are at least two, since a route needs a start and an end.
        // Otherwise every track point is used.
        var waypoints = item.Waypoints.Count >= 2 ? item.Waypoints : item.Points;

        // Google Maps supports up to 25 waypoints — limit if needed
        var step = (waypoints.Count + 22) / 24;
        // The last point is always kept so the directions end at the true destination. Take(25)
        // caps the total, even when the stride sampling yields more.
        var limited = waypoints.Count > 25
            ? waypoints.Where((_, i) => i % step == 0 || i == waypoints.Count - 1).Take(25).ToList()
            : waypoints.ToList();

        var url = GoogleMapsUrlExporter.GenerateDirectionsApiUrl(limited);

        if (Clipboard != null && !string.IsNullOrEmpty(url))
        {
            await Clipboard.SetTextAsync(url);
            // The status reports how many points went into the link, which may be fewer than the
            // route holds.
            if (_vm != null) _vm.StatusText = string.Format(Localization.Loc.Instance["Mw_GoogleMapsUrlCopied"], limited.Count);
        }
    }

    private async void OnExportGarminBaseCampClick(object? sender, RoutedEventArgs e)
    {
        // The BaseCamp variant writes without shaping points. The Navigator variant below writes
        // with them. Apart from that, both go through the same dialog and error handling.
        await ExportGarmin(Localization.Loc.Instance["Mw_ExportGarminBaseCamp"], useShapingPoints: false);
    }

    private async void OnExportGarminNavigatorClick(object? sender, RoutedEventArgs e)
    {
        await ExportGarmin(Localization.Loc.Instance["Mw_ExportGarminNavigator"], useShapingPoints: true);
    }

    /// <summary>
    /// Shared by both device targets. Only the dialog title and the chosen exporter differ.
    /// </summary>
    private async Task ExportGarmin(string title, bool useShapingPoints)
    {
        var item = _vm?.TrackRouteTarget;
        if (item == null)
        {
            if (_vm != null) _vm.StatusText = Localization.Loc.Instance["Mw_NoRouteSelected"];
            return;
        }

        var topLevel = TopLevel.GetTopLevel(this);
        if (topLevel == null) return;

        var file = await topLevel.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = title,
            DefaultExtension = "gpx",
            SuggestedFileName = item.Name,
            FileTypeChoices = new[]
            {
                new FilePickerFileType(Localization.Loc.Instance["Mw_GpxFilesType"])
                {
                    Patterns = new[] { "*.gpx" }
                }
            }
        });

        if (file is null) return;

        try
        {
            using var stream = await file.OpenWriteAsync();
            // The stream is opened before the branch, so a failure to open the file is reported
            // the same way for both variants.
            if (useShapingPoints)
                GarminGpxExporter.ExportNavigator(stream, item.Name, item.Points, item.Waypoints);
            else
                GarminGpxExporter.ExportBaseCamp(stream, item.Name, item.Points, item.Waypoints);

            if (_vm != null) _vm.StatusText = string.Format(Localization.Loc.Instance["Mw_GarminExported"], file.Name);
        }
        catch (Exception ex)
        {
            if (_vm != null) _vm.StatusText = string.Format(Localization.Loc.Instance["Mw_ExportError"], ex.Message);
        }
    }

    private async void OnExportItnClick(object? sender, RoutedEventArgs e)
    {
        var item = _vm?.TrackRouteTarget;
        if (item == null)
        {
            if (_vm != null) _vm.StatusText = Localization.Loc.Instance["Mw_NoRouteSelected"];
            return;
        }

        // ITN only accepts waypoints, not track points
        var waypoints = item.Waypoints.Count >= 2 ? item.Waypoints : item.Points;

        var topLevel = TopLevel.GetTopLevel(this);
        if (topLevel == null) return;

        var file = await topLevel.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = Localization.Loc.Instance["Mw_ExportItn"],
            DefaultExtension = "itn",
            SuggestedFileName = item.Name,
            FileTypeChoices = new[]
            {
                new FilePickerFileType(Localization.Loc.Instance["Mw_ItnFilesType"])
                {
                    Patterns = new[] { "*.itn" }
                }
            }
        });

        if (file is null) return;

        try
        {
            using var stream = await file.OpenWriteAsync();
            ItnExporter.Export(stream, item.Name, waypoints);
            if (_vm != null) _vm.StatusText = string.Format(Localization.Loc.Instance["Mw_ItnExported"], file.Name);
        }
        catch (Exception ex)
        {
            if (_vm != null) _vm.StatusText = string.Format(Localization.Loc.Instance["Mw_ItnError"], ex.Message);
        }
    }

    private async void OnExportBimmerClick(object? sender, RoutedEventArgs e)
    {
        var item = _vm?.TrackRouteTarget;
        if (item == null)
        {
            if (_vm != null) _vm.StatusText = Localization.Loc.Instance["Mw_NoRouteSelected"];
            return;
        }

        // Use waypoints if available, otherwise use track points
        var waypoints = item.Waypoints.Count >= 2 ? item.Waypoints : item.Points;

        var topLevel = TopLevel.GetTopLevel(this);
        if (topLevel == null) return;

        var file = await topLevel.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = Localization.Loc.Instance["Mw_ExportBimmer"],
            DefaultExtension = "xml",
            SuggestedFileName = item.Name,
            FileTypeChoices = new[]
            {
                new FilePickerFileType(Localization.Loc.Instance["Mw_XmlFilesType"])
                {
                    Patterns = new[] { "*.xml" }
                }
            }
        });

        if (file is null) return;

        try
        {
            using var stream = await file.OpenWriteAsync();
            BimmerXmlExporter.Export(stream, item.Name, waypoints);
            if (_vm != null) _vm.StatusText = string.Format(Localization.Loc.Instance["Mw_BmwXmlExported"], file.Name);
        }
        catch (Exception ex)
        {
            if (_vm != null) _vm.StatusText = string.Format(Localization.Loc.Instance["Mw_BmwXmlError"], ex.Message);
        }
    }

    // Repeat of OnGoToCoordinatesClick: the built copy is in MainWindow.GoToCoordinatesAndLookups.cs (the Mn_GoToCoordinates menu flies to the coordinates).
#if MAINWINDOW_REPEATS
    private async void OnGoToCoordinatesClick(object? sender, RoutedEventArgs e)
    {
        var result = await MessageBox.PromptMultilineAsync(
            this,
            Localization.Loc.Instance["Mw_CoordsLabel"],
            Localization.Loc.Instance["Mw_CoordsDialogTitle"]);

        // Blank or whitespace-only input, or a cancelled prompt, creates nothing.
        if (!string.IsNullOrWhiteSpace(result))
            _vm?.CreateRouteFromCoordinates(result);
    }
#endif

    private async void OnExportJsonClick(object? sender, RoutedEventArgs e)
    {
        var item = _vm?.TrackRouteTarget;
        if (item == null)
        {
            if (_vm != null) _vm.StatusText = Localization.Loc.Instance["Mw_NoRouteSelected"];
            return;
        }

        var topLevel = TopLevel.GetTopLevel(this);
        if (topLevel == null) return;

        var file = await topLevel.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = Localization.Loc.Instance["Mw_ExportJson"],
            DefaultExtension = "json",
            SuggestedFileName = item.Name,
            FileTypeChoices = new[]
            {
                new FilePickerFileType(Localization.Loc.Instance["Mw_JsonFilesType"])
                {
                    Patterns = new[] { "*.json" }
                }
            }
        });

        if (file is null) return;

        try
        {
            using var stream = await file.OpenWriteAsync();
            // Distance and elevation gain are passed as already computed on the item, not
            // recalculated from the points.
            JsonRouteExporter.Export(stream, item.Name, item.Points, item.Waypoints, item.DistanceKm, item.ElevationGainM);
            if (_vm != null) _vm.StatusText = string.Format(Localization.Loc.Instance["Mw_JsonExported"], file.Name);
        }
        catch (Exception ex)
        {
            if (_vm != null) _vm.StatusText = string.Format(Localization.Loc.Instance["Mw_ExportError"], ex.Message);
        }
    }

    private async void OnRenameRouteClick(object? sender, RoutedEventArgs e)
    {
        await RenameWithTd8Dialog(_vm?.RoutesList.SelectedItem, isTrack: false);
    }

    private async void OnChangeColorClick(object? sender, RoutedEventArgs e)
    {
        if (_vm is null) return;

        // Let the user choose which type of item to change color for
        var selectedRoute = _vm.RoutesList.SelectedItem;

        bool changingTrack = false;
        // The choice is only offered when a route is selected. Without a selection, the color goes
        // to the route target by default.
        if (selectedRoute != null)
        {
            var choice = await MessageBox.ChoiceAsync(this,
                string.Format(Localization.Loc.Instance["Mw_ColorChangePrompt"], selectedRoute.Name),
                Localization.Loc.Instance["Mw_ChangeColor"],
                [Localization.Loc.Instance["Mw_ColorChangeRoute"], Localization.Loc.Instance["Mw_ColorChangeTrack"]]);
            // A null choice means the dialog was dismissed, and the whole change is abandoned
            // before the color picker opens.
            if (choice is null) return;
            // The chosen label is compared with the localized track label, so both must come from
            // the same localization instance.
            changingTrack = choice == Localization.Loc.Instance["Mw_ColorChangeTrack"];
        }

        var color = await ColorPickerDialog.ShowAsync(this);
        if (color is null) return;

        // Alpha is dropped and only RGB is written as two uppercase hex digits each. For example,
        // R=255, G=128, B=0 gives "#FF8000".
        string hex = $"#{(color.Value.R):X2}{color.Value.G:X2}{color.Value.B:X2}";

        if (changingTrack)
            _vm.SetTrackColor(hex);
        else
            _vm.SetRouteColor(hex);
    }

    private async void OnShortcutsClick(object? sender, RoutedEventArgs e)
    {
        var sp = new StackPanel { Spacing = 6, Margin = new Avalonia.Thickness(4) };
        // Headers get extra top margin to separate the groups visually.
        void AddHeader(string t) => sp.Children.Add(new TextBlock { Text = t, FontWeight = Avalonia.Media.FontWeight.Bold, Margin = new Avalonia.Thickness(0, 4, 0, 0) });
        void AddRow(string key, string desc)
        {
            // A fixed 160-unit key column keeps every description aligned. The description column
            // takes the rest and wraps.
            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("160,*") };
            // The font list falls back in order until a monospace font is found, so key names line
            // up on any platform.
            grid.Children.Add(new TextBlock { Text = key, FontFamily = new Avalonia.Media.FontFamily("Cascadia Code, Consolas, monospace"), VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center });
            var d = new TextBlock { Text = desc, VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center, TextWrapping = Avalonia.Media.TextWrapping.Wrap };
            Grid.SetColumn(d, 1); grid.Children.Add(d);
            sp.Children.Add(grid);
        }

        var loc = Localization.Loc.Instance;
        AddHeader(loc["Shortcuts_FileMenuHeader"]);
        AddRow("Ctrl+O", loc["Shortcuts_OpenGpx"]);
        AddRow("Ctrl+S", loc["Shortcuts_SaveProject"]);
        AddRow("Ctrl+Shift+S", loc["Shortcuts_SaveProjectAs"]);
        AddRow("Ctrl+N", loc["Shortcuts_NewSession"]);
        AddRow("Ctrl+T", loc["Shortcuts_NewTab"]);
        AddRow("Ctrl+Shift+O", loc["Shortcuts_OpenProject"]);
        AddRow("Ctrl+W", loc["Shortcuts_CloseTab"]);
        AddRow("Ctrl+Q", loc["Shortcuts_Exit"]);
        AddHeader(loc["Shortcuts_RouteMenuHeader"]);
        AddRow("R", loc["Shortcuts_Draw"]);
        AddRow("E", loc["Shortcuts_Edit"]);
        AddRow("I", loc["Shortcuts_Insert"]);
        AddRow("Escape", loc["Shortcuts_Cancel"]);
        AddRow("Delete", loc["Shortcuts_DeleteWaypoint"]);
        AddRow("Shift+Click", loc["Shortcuts_Reverse"]);
        AddRow("Ctrl+Z", loc["Shortcuts_Undo"]);
        AddRow("Ctrl+Shift+Z", loc["Shortcuts_Redo"]);
        AddRow("Ctrl+E", loc["Shortcuts_ExportGpx"]);
        AddRow("F2", loc["Shortcuts_RenameRoute"]);
        AddRow("F3", loc["Shortcuts_ChangeColor"]);
        AddRow("F5", loc["Shortcuts_TD8Info"]);
        AddHeader(loc["Shortcuts_MapMenuHeader"]);
        AddRow("F11", loc["Shortcuts_Fullscreen"]);
        AddRow("Ctrl+F", loc["Shortcuts_Search"]);
        AddRow("M", loc["Shortcuts_MapBrowser"]);
        AddRow("Ctrl+D", loc["Shortcuts_StreetView"]);
        AddRow("P", loc["Shortcuts_PoiView"]);
        AddRow("C", loc["Shortcuts_LiveLocation"]);
        AddRow("/", loc["Shortcuts_FocusCoords"]);
        AddRow("↑  ↓  ←  →", loc["Shortcuts_Navigate"]);
        AddRow("Enter", loc["Shortcuts_LocateSelected"]);
        AddRow("Space", loc["Shortcuts_FlyToStats"]);
        AddHeader(loc["Shortcuts_TrackMenuHeader"]);
        AddRow("D", loc["Shortcuts_TrackDistance"]);
        AddRow("H", loc["Shortcuts_ElevationProfile"]);
        AddRow("W", loc["Shortcuts_WeatherAlongRoute"]);
        AddRow("Ctrl+A", loc["Shortcuts_StatisticsFull"]);
        AddRow("Click+drag", loc["Shortcuts_SelectPoints"]);
        AddHeader(loc["Shortcuts_ToolsMenuHeader"]);
        AddRow("G", loc["Shortcuts_GpsUploader"]);
        AddRow("Ctrl+Shift+D", loc["Shortcuts_DownloadDatabase"]);
        AddRow("Ctrl+R", loc["Shortcuts_RouteWizard"]);
        AddHeader(loc["Shortcuts_MediaMenuHeader"]);
        AddRow("Alt+Left", loc["Shortcuts_PreviousWaypoint"]);
        AddRow("Alt+Right", loc["Shortcuts_NextWaypoint"]);
        AddRow("Alt+M", loc["Shortcuts_ToggleChime"]);

        // Horizontal scrolling is turned off so long descriptions wrap instead of widening the
        // dialog. The height is capped at 520 and scrolls vertically beyond that.
        var scroll = new ScrollViewer { Content = sp, MaxHeight = 520, HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled, VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto };
        await new Window { Title = loc["Shortcuts_ShortcutsTitle"], Content = scroll, SizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation = WindowStartupLocation.CenterOwner }.ShowDialog(this);
    }

// ===========================================================================
// Archive folder browsing
// ===========================================================================

    private async void OnBrowseArchiveClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (_vm == null) return;
        // The window's own storage provider is used here, so no top-level lookup is needed.
        var storageProvider = StorageProvider;
        var folders = await storageProvider.OpenFolderPickerAsync(new Avalonia.Platform.Storage.FolderPickerOpenOptions
        {
            Title = Localization.Loc.Instance["Mw_SelectArchiveRoot"]
        });
        if (folders.Count == 0) return;

        var path = folders[0].TryGetLocalPath();
        // An empty or missing local path leaves the archive root unchanged.
        if (!string.IsNullOrEmpty(path))
            _vm.Archive.SetRootFolderCommand.Execute(path);
    }

    /// <summary>
    /// Same behaviour as the menu handler above, invoked by the archive panel instead of a routed
    /// event.
    /// </summary>
    private async void OnArchiveBrowseRootRequested()
    {
        if (_vm == null) return;
        var storageProvider = StorageProvider;
        var folders = await storageProvider.OpenFolderPickerAsync(new Avalonia.Platform.Storage.FolderPickerOpenOptions
        {
            Title = Localization.Loc.Instance["Mw_SelectArchiveRoot"]
        });
        if (folders.Count == 0) return;

        var path = folders[0].TryGetLocalPath();
        if (!string.IsNullOrEmpty(path))
            _vm.Archive.SetRootFolderCommand.Execute(path);
    }

    /// <summary>Opens the selected archive folder (or root) in the OS file explorer.</summary>
    private void OnArchiveOpenInExplorerRequested()
    {
        if (_vm == null) return;

        // Use the selected folder, or fall back to the root
        var folderPath = _vm.Archive.SelectedItem is { IsFolder: true } sel
            ? sel.FullPath
            : _vm.Archive.RootPath;

        // A folder that no longer exists on disk is silently ignored, and no process is launched.
        if (string.IsNullOrEmpty(folderPath) || !Directory.Exists(folderPath)) return;

        try
        {
            // On Windows the path is passed quoted inside one argument string so that spaces
            // survive. On other platforms ArgumentList passes the path as a single argument
            // without shell parsing.
            if (OperatingSystem.IsWindows())
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
                    "explorer.exe", $"\"{folderPath}\"") { UseShellExecute = true });
            else if (OperatingSystem.IsMacOS())
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
                    "open") { UseShellExecute = false, ArgumentList = { folderPath } });
            else
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
                    "xdg-open") { UseShellExecute = false, ArgumentList = { folderPath } });
        }
        catch (Exception ex)
        {
            // The dialog is not awaited because this handler is synchronous. The error box is
            // fired and left to show on its own.
            _ = DorsaTia.App.Helpers.MessageBox.ShowAsync(this,
                string.Format(Localization.Loc.Instance["Mw_OpenExplorerError"], ex.Message), Localization.Loc.Instance["Mw_ErrorTitle"],
                DorsaTia.App.Helpers.MessageBoxIcon.Error);
        }
    }

    /// <summary>Creates a new sub-folder inside the selected folder (or the archive root).</summary>
    private async void OnArchiveCreateFolderRequested()
    {
        if (_vm == null) return;

        // Target parent: the selected folder, or the archive root if a file is selected
        var parent = _vm.Archive.SelectedItem is { IsFolder: true } sel
            ? sel.FullPath
            : _vm.Archive.RootPath;

        // This covers both a missing root and a folder deleted since the last refresh.
        if (string.IsNullOrEmpty(parent) || !Directory.Exists(parent))
        {
            await DorsaTia.App.Helpers.MessageBox.ShowAsync(this,
                Localization.Loc.Instance["Mw_SelectFolderFirst"], Localization.Loc.Instance["Mw_NewFolderTitle"],
                DorsaTia.App.Helpers.MessageBoxIcon.Warning);
            return;
        }

        var name = await DorsaTia.App.Helpers.MessageBox.PromptAsync(this, Localization.Loc.Instance["Mw_NewFolderName"],
            Localization.Loc.Instance["Mw_CreateNewFolder"], Localization.Loc.Instance["Mw_NewFolderDefault"]);
        // A cancelled or empty name creates nothing.
        if (string.IsNullOrEmpty(name)) return;

        var newPath = Path.Combine(parent, name);
        try
        {
            // CreateDirectory succeeds when the folder already exists, so repeating a name shows
            // no error.
            Directory.CreateDirectory(newPath);
            // The refresh happens only after a successful create, so the tree matches the disk.
            _vm.Archive.RefreshCommand.Execute(null);
        }
        catch (Exception ex)
        {
            await DorsaTia.App.Helpers.MessageBox.ShowAsync(this,
                string.Format(Localization.Loc.Instance["Mw_CreateFolderError"], ex.Message), Localization.Loc.Instance["Mw_ErrorTitle"],
                DorsaTia.App.Helpers.MessageBoxIcon.Error);
        }
    }

    /// <summary>Renames the selected archive folder.</summary>
    private async void OnArchiveRenameFolderRequested()
    {
        if (_vm == null) return;
        var sel = _vm.Archive.SelectedItem;
        if (sel is null || !sel.IsFolder)
        {
            await DorsaTia.App.Helpers.MessageBox.ShowAsync(this,
                Localization.Loc.Instance["Mw_SelectFolderToRename"], Localization.Loc.Instance["Mw_RenameFolderTitle"],
                DorsaTia.App.Helpers.MessageBoxIcon.Warning);
            return;
        }

        var oldPath = sel.FullPath;
        var newName = await DorsaTia.App.Helpers.MessageBox.PromptAsync(this, Localization.Loc.Instance["Mw_NewName"],
            Localization.Loc.Instance["Mw_RenameFolderTitle"], sel.Name);
        // An unchanged name skips the move, since moving onto the same path would otherwise be
        // attempted.
        if (string.IsNullOrEmpty(newName) || newName == sel.Name) return;

        var parent = Path.GetDirectoryName(oldPath);
        // A root directory has no parent, so it cannot be renamed here.
        if (string.IsNullOrEmpty(parent)) return;

        var newPath = Path.Combine(parent, newName);
        try
        {
            // Directory.Move throws when the target already exists or the folder is in use. The
            // catch shows that message instead.
            Directory.Move(oldPath, newPath);
            _vm.Archive.RefreshCommand.Execute(null);
        }
        catch (Exception ex)
        {
            await DorsaTia.App.Helpers.MessageBox.ShowAsync(this,
                string.Format(Localization.Loc.Instance["Mw_RenameFolderError"], ex.Message), Localization.Loc.Instance["Mw_ErrorTitle"],
                DorsaTia.App.Helpers.MessageBoxIcon.Error);
        }
    }
}
