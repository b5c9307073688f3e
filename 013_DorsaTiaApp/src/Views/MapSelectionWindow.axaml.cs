/*
 * Shows the map modes of a MapViewModel as a selectable list and handles every action offered on
 * its rows and buttons: choosing a mode, editing its stored settings, managing offline maps,
 * restoring factory defaults, opening help and closing. FillList rebuilds the shared _choices list
 * from _map. The edit and restore paths call _map.RefreshModes before FillList, so the rows
 * reflect the refreshed modes. When the window opens, a clamp on its height is queued on the UI
 * dispatcher at background priority.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using DorsaTia.Core.Maps;
using DorsaTia.App.Maps;

namespace DorsaTia.App.Views
{
    /// <summary>
    /// Window containing the map selection list.
    /// </summary>
    public partial class MapSelectionWindow : Window
    {
        private readonly ViewModels.MapViewModel _map;
        /// <summary>
        /// Backing list for MapList; it is cleared and refilled in place by FillList rather than
        /// replaced.
        /// </summary>
        private readonly System.Collections.Generic.List<MapModeChoice> _choices = new();

        /// <summary>
        /// The parameterless constructor chains to the overload with a freshly created
        /// MapViewModel.
        /// </summary>
        public MapSelectionWindow() : this(new ViewModels.MapViewModel()) { }

        private void FillList()
        {
            _choices.Clear();
            var ordered = DorsaTia.Core.Maps.MapModeOrder.Ordered(_map.AvailableModes, m => m.Mode);
            // Marks the final pinned entry in display order. For example, if the first two ordered
            // modes are pinned, only the second gets IsLastPinned. If none are pinned, lastPinned
            // is null and every flag stays false.
            var lastPinned = ordered.LastOrDefault(m => m.IsPinnedTop);
            _choices.AddRange(ordered.Select(m => new MapModeChoice(m) { IsLastPinned = m == lastPinned }));
            // Force items-source refresh so the freshly built choices are shown.
            MapList.ItemsSource = null;
            MapList.ItemsSource = _choices;
            // Find returns null when no choice matches the selected mode, which leaves the list
            // with no selection.
            MapList.SelectedItem = _choices.Find(c => c.Mode == _map.SelectedMode);
        }

        /// <summary>
        /// Limits the dialog's height to the screen's usable height (taskbar/dock excluded),
        /// using <see cref="MapSelectionLayout"/>, so the close button can't run off screen.
        /// </summary>
        private void BegrenzeHoehe()
        {
            try
            {
                // ScreenFromWindow can return null, so it falls back to the primary screen.
                // Without any screen, MaxHeight is left unchanged.
                var screen = Screens.ScreenFromWindow(this) ?? Screens.Primary;
                if (screen == null) return;
                // WorkingArea is in physical pixels, so dividing by Scaling gives logical units.
                // For example, 1600 px at scaling 2 gives 800.
                var nutzbarLog = screen.WorkingArea.Height / screen.Scaling;
                MaxHeight = MapSelectionLayout.MaxDialogHeight(nutzbarLog);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("MapSelectionWindow.BegrenzeHoehe failed: " + ex.Message);
            }
        }

        private void OnOpenedClampHeight(object? sender, EventArgs e)
        {
            // Deferred to background priority so the clamp runs after higher-priority queued
            // dispatcher work.
            Dispatcher.UIThread.Post(BegrenzeHoehe, DispatcherPriority.Background);
        }

        private void OnWindowKeyDown(object? sender, KeyEventArgs e)
        {
            // Cmd+W on macOS closes the dialog. Marking the event handled stops further routing of
            // the key.
            if (e.Key == Key.W && e.KeyModifiers.HasFlag(KeyModifiers.Meta))
            {
                e.Handled = true;
                Close();
            }
        }

        private void Apply(MapModeChoice? choice)
        {
            // Locked choices are ignored. The row selection moves only when TrySelectMode reports
            // success, so a refused mode keeps the previous highlight.
            if (choice == null || choice.IsLocked) return;
            if (_map.TrySelectMode(choice.Mode))
            {
                MapList.SelectedItem = choice;
            }
        }

        private void OnSelectClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // Each row's button carries its MapModeChoice in Tag; a sender without one is passed
            // as null and ignored by Apply.
            Apply((sender as Control)?.Tag as MapModeChoice);
        }

        private void OnRowDoubleTapped(object? sender, Avalonia.Input.TappedEventArgs e)
        {
            Apply((sender as Control)?.Tag as MapModeChoice);
        }

        /// <summary>
        /// Opens the edit dialog for the tapped mode row without selecting it.
        /// </summary>
        private async void OnEditClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // Offline modes open no edit dialog.
            if ((sender as Control)?.Tag is not MapModeChoice choice || choice.IsOfflineMode) return;

            try
            {
                var viewModel = new ViewModels.MapModeEditViewModel(choice.Mode, _map);

                var dialog = new MapModeEditWindow(viewModel);
                await dialog.ShowDialog(this);

                // The list is rebuilt only when the edit dialog changed stored settings; otherwise
                // the current rows stay as they are.
                if (viewModel.HasChangedStoredSettings)
                {
                    _map.RefreshModes();
                    FillList();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"MapSelectionWindow.OnEditClick failed: {ex}");
            }
        }

        private async void OnManageOfflineMapsClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // Acts only for modes whose reload policy is ManageOfflineMaps.
            if ((sender as Control)?.Tag is MapModeChoice c
                && Maps.MapReloadPolicy.ActionFor(c.Mode.Mode) == Maps.MapReloadAction.ManageOfflineMaps)
            {
                // ActivateExisting returns true when a window is already open, so a second one is
                // not created.
                if (OfflineMapsWindow.ActivateExisting()) return;   // already open
                var sp = App.Services;
                // If the service provider or the settings service is unavailable, the click does
                // nothing.
                var settings = sp?.GetService(typeof(Core.Services.ISettingsService)) as Core.Services.ISettingsService;
                if (settings != null)
                {
                    var vm = new ViewModels.SettingsViewModel(settings);
                    vm.IsOfflineMapModeActive = _map.SelectedMode != null && Maps.OfflineMapStyle.IsOffline(_map.SelectedMode.Mode);
                    // Re-apply the terrain-relief mode live to the open map when the
                    // Online-Relief toggle changes.
                    vm.OnlineTerrainReliefToggled += _map.RaiseTerrainReliefToggled;

                    try
                    {
                        var offlineWindow = new OfflineMapsWindow(vm);
                        offlineWindow.MitKarteVerbinden(vm, _map);
                        await offlineWindow.ShowDialog(this);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine($"OnManageOfflineMapsClick failed: {ex}");
                    }
                    finally
                    {
                        // Runs even when the dialog throws: unsubscribing stops _map's handler
                        // from staying attached to a disposed view model.
                        vm.OnlineTerrainReliefToggled -= _map.RaiseTerrainReliefToggled;
                        vm.Dispose();
                    }
                }
            }
        }

        private void OnShowHelpClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            try
            {
                // UseShellExecute must be true for the address to open in the default browser
                // rather than be run as an executable.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://www.routeplanner.example/custom-maps") { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Open help failed: " + ex);
            }
        }

        private async void OnRestoreDefaultsClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            try
            {
                // Nothing is changed unless the user confirms.
                if (!await Helpers.MessageBox.ConfirmAsync(this, Localization.Loc.Instance["Text_RestoreMapDefaultsQuestion"], Localization.Loc.Instance["Text_Warning"], Helpers.MessageBoxIcon.Warning)) return;

                // First: tile cache, so the map reloads fresh.
                try
                {
                    var cache = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "DorsaTia-Mac", "TileCache");
                    // The cache is deleted recursively. A failure here is logged and the restore
                    // continues with the catalog.
                    if (System.IO.Directory.Exists(cache)) System.IO.Directory.Delete(cache, true);
                }
                catch (Exception ex) { System.Diagnostics.Trace.WriteLine("Restore map defaults (tile cache) failed: " + ex.Message); }

                // A result of zero shows the failure message instead of the success message,
                // although the list is refreshed in both cases.
                int restored = MapModeCatalog.RestoreFactoryDefaults();
                _map.RefreshModes();
                FillList();
                if (restored > 0) await Helpers.MessageBox.ShowAsync(this, Localization.Loc.Instance["Text_RestoreMapDefaultsDone"], Localization.Loc.Instance["Text_Information"], Helpers.MessageBoxIcon.Information);
                else await Helpers.MessageBox.ShowAsync(this, Localization.Loc.Instance["Text_RestoreMapDefaultsFailed"], Localization.Loc.Instance["Common_Error"], Helpers.MessageBoxIcon.Error);
            }
            catch (Exception ex) { System.Diagnostics.Trace.WriteLine($"Restore map defaults failed: {ex}"); }
        }

        private void OnCloseClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // Handles the close button; Cmd+W reaches the same Close through OnWindowKeyDown.
            Close();
        }
    }
}
