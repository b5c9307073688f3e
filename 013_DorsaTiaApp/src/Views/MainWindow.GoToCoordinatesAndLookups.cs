using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Export;
using DorsaTia.App.ViewModels.Database;
using DorsaTia.App.Views.Database;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;

namespace DorsaTia.App.Views;

public partial class MainWindow : Window
{
    // Repeat of OnChangeTrackColorClick: the built copy is in MainWindow.Database.cs, beside its route/reset twins used by the track row menu.
#if MAINWINDOW_REPEATS
    private async void OnChangeTrackColorClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Without a route or track target there is nothing to recolour, so no dialog opens.
        if (_vm?.TrackRouteTarget is not { } item) return;

        var colors = new[] { "#FFA500", "#2196F3", "#4CAF50", "#E91E63", "#9C27B0", "#00BCD4", "#FF5722", "#795548", "#607D8B", "#FF9800" };
        var colorPanel = new StackPanel { Orientation = Avalonia.Layout.Orientation.Horizontal, Spacing = 4, Margin = new Thickness(0, LinienSchwelle, 0, 0) };
        Window? dlg = null;
        foreach (var c in colors)
        {
            var btn = new Button
            {
                Width = 32,
                Height = 32,
                Background = Brush.Parse(c),
                CornerRadius = new CornerRadius(16)
            };
            // Each button's handler closes over its own colour string, so the chosen colour is the
            // one on that button.
            btn.Click += (_, _) =>
            {
                // The colour is written straight onto the target item, so it stays set even if the
                // dialog is closed some other way afterwards.
                item.DisplayColor = c;
                // Courses are redrawn so the map shows the new colour at once instead of after the
                // next reload.
                _vm?.WsmpViewModel.RefreshCoursesForCurrentSwId();
                _vm?.StatusText = string.Format(Localization.Loc.Instance["Mw_StatusTrackColorSet"], _vm.CurrentTrackName, c);
                // The dialog is assigned only after all handlers are attached, so they read it
                // when clicked; by then it holds the open window.
                dlg?.Close();
            };
            colorPanel.Children.Add(btn);
        }

        dlg = new Window
        {
            Title = Localization.Loc.Instance["Mw_ChooseColor"],
            Width = 420,
            Height = 120,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            CanResize = false,
            Content = new StackPanel
            {
                Margin = new Thickness(16),
                Children =
                {
                    new TextBlock { Text = Localization.Loc.Instance["Mw_SelectRouteColor"], Foreground = Brush.Parse("#FFFFA500"), FontSize = 13 },
                    colorPanel
                }
            }
        };
        await dlg.ShowDialog(this);
    }
#endif

    private async void OnGoToCoordinatesClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        var latBox = new TextBox
        {
            Watermark = Localization.Loc.Instance["Mw_LatitudeWatermark"],
            FontSize = 13,
            Margin = new Thickness(0, 0, 0, 8)
        };
        var lonBox = new TextBox
        {
            Watermark = Localization.Loc.Instance["Mw_LongitudeWatermark"],
            FontSize = 13
        };

        var goBtn = new Button
        {
            Content = Localization.Loc.Instance["Mw_Go"],
            HorizontalAlignment = HorizontalAlignment.Right,
            Padding = new Thickness(20, 6),
            Margin = new Thickness(0, LinienSchwelle, 0, 0)
        };

        var dialog = new Window
        {
            Title = Localization.Loc.Instance["Mw_GoToCoordinates"],
            Width = 350,
            Height = 220,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            CanResize = false,
            Content = new StackPanel
            {
                Margin = new Thickness(20),
                Children =
                {
                    new TextBlock
                    {
                        Text = Localization.Loc.Instance["Mw_GoToCoordinates"],
                        FontSize = 16,
                        FontWeight = FontWeight.SemiBold,
                        Foreground = Brush.Parse("#FFFFA500"),
                        Margin = new Thickness(0, 0, 0, LinienSchwelle)
                    },
                    latBox,
                    lonBox,
                    goBtn
                }
            }
        };

        goBtn.Click += (_, _) =>
        {
            // On bad input the dialog stays open, so the user can correct the values without
            // typing them all again.
            if (TryParseCoordinateParts(latBox.Text, lonBox.Text, out var lat, out var lon))
            {
                _vm?.RequestFlyTo(lat, lon);
                dialog.Close();
            }
            else
            {
                // Only the status text reports the error; the dialog shows nothing itself.
                _vm?.StatusText = Localization.Loc.Instance["Mw_InvalidCoords"];
            }
        };

        await dialog.ShowDialog(this);
    }

    private async void OnEditPoiCategoriesClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // If no database is available, both lookup editors return before opening.
        if (!await EnsureDatabaseAsync()) return;
        try
        {
            var result = await DatabaseDialogs.ShowLookupEditorAsync(this, _vm!.Database, PoiLookupKind.Category);
            // The map and the database view are refreshed only when the editor reports a change,
            // which avoids reloading on cancel.
            if (result.ok)
            {
                _vm.RefreshPoisOnMapFromDatabase();
                _vm.DatabaseVm?.RefreshView();
            }
        }
        catch (Exception ex)
        {
            await ShowDatabaseErrorAsync(ex, "EditPoiCategories");
        }
    }

    private async void OnEditPoiTypesClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (!await EnsureDatabaseAsync()) return;
        try
        {
            var result = await DatabaseDialogs.ShowLookupEditorAsync(this, _vm!.Database, PoiLookupKind.Type);
            if (result.ok)
            {
                _vm.RefreshPoisOnMapFromDatabase();
                _vm.DatabaseVm?.RefreshView();
            }
        }
        catch (Exception ex)
        {
            await ShowDatabaseErrorAsync(ex, "EditPoiTypes");
        }
    }

    private async void OnNavigateWithViewerClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (_vm is null) return;
        // A button inside a list row passes its own route through its DataContext; any other
        // caller falls back to the route selected in the list.
        var route = (sender as Control)?.DataContext as RouteItemViewModel ?? _vm.RoutesList.SelectedItem;
        if (route is null)
        {
            _vm.StatusText = Localization.Loc.Instance["Mw_NoRouteSelectedDe"];
            return;
        }
        var exportStore = App.Services?.GetService<ExportProfileStore>();
        var detection = App.Services?.GetService<DorsaTia.Core.Services.IDeviceDetectionService>();
        var fileTransfer = App.Services?.GetService<DorsaTia.Core.Services.IDeviceFileTransfer>();
        var settings = App.Services?.GetService<DorsaTia.Core.Services.ISettingsService>();
        // If any required service is not registered, the method quietly returns and no dialog or
        // message appears.
        if (exportStore is null || detection is null || fileTransfer is null || settings is null) return;

        var vm = new ExportRouteOptionsViewModel(exportStore.Profiles);
        var window = new ExportRouteWindow(vm, route, settings, detection, fileTransfer);
        await window.ShowDialog(this);
    }

    private async void OnListItemDragStart(object? sender, PointerPressedEventArgs e)
    {
        if (_vm is null) return;
        var point = e.GetCurrentPoint(this);
        // Only a left button press starts a drag, so right clicks still reach the context menu.
        if (!point.Properties.IsLeftButtonPressed) return;

        var border = sender as Control;
        if (border?.DataContext is not RouteItemViewModel route) return;

        var data = new DataObject();
        // The route is wrapped in an array so a drop target can treat one route and several routes
        // the same way.
        data.Set(FormatEintraege, new[] { route });

        try
        {
            // Both Copy and Move are offered; the drop target decides which one applies.
            await DragDrop.DoDragDrop(e, data, DragDropEffects.Copy | DragDropEffects.Move);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"OnListItemDragStart failed: {ex}");
        }
    }

    private async void OnDeviceFolderClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // The Tag holds the settings key under which the folder path is stored.
        if (sender is Control { Tag: string key })
        {
            var settings = Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetRequiredService<DorsaTia.Core.Services.ISettingsService>(App.Services);
            var path = settings.Get<string?>(key);
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                // The message is picked by matching a substring of the key; any key naming neither
                // OneDrive nor Google gets the iCloud message.
                var messageKey = key.Contains("OneDrive")
                    ? "Settings_OneDriveNotAvailable"
                    : key.Contains("Google")
                        ? "Settings_GoogleDriveNotAvailable"
                        : "Settings_ICloudNotAvailable";
                await Helpers.MessageBox.ShowAsync(this, Localization.Loc.Instance[messageKey], "", Helpers.MessageBoxIcon.Warning);
                return;
            }

            try
            {
                // UseShellExecute lets the operating system open the folder in its file manager
                // instead of running it as a program.
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
            catch
            {
                // Explorer konnte nicht gestartet werden
            }
        }
    }
}
