/*
 * Handles keyboard shortcuts and network changes for the main window. OnKeyDown first checks the
 * modal keys: Ctrl+Z and Esc for quick routing, then Ctrl+Z, Esc and Enter for route editing.
 * Anything they do not take passes to HandleGlobalShortcut, which maps keys and modifiers to map,
 * database, editing, view and routing actions. A typing flag, true while a TextBox has focus,
 * keeps many keys from firing while the user writes. The small helpers pick the selected route
 * before the track, and the full-screen handlers keep the view model's IsFullScreen in step with
 * the window state.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Pois;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Models;

namespace DorsaTia.App.Views;

public partial class MainWindow
{
    /// <summary>
    /// Netzwerkstatus geändert: Kartenebenen auf dem UI-Thread neu aufbauen.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen")]
    private void OnNetworkAvailabilityChanged(object? sender, System.Net.NetworkInformation.NetworkAvailabilityEventArgs e)
    {
        // The network event can arrive off the UI thread, so the rebuild is posted to the
        // dispatcher. Any exception during the rebuild is swallowed.
        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            if (_vm is null) return;
            try
            {
                // Online-Status in den Ebenentabellen aktualisieren
                RebuildMapLayers();
            }
            catch { }
        });
    }

    /// <summary>
    /// The order of checks matters: when quick routing and route editing are both active, quick
    /// routing gets Ctrl+Z and Esc.
    /// </summary>
    private void OnKeyDown(object? sender, KeyEventArgs e)
    {
        if (_vm is null) return;

        // Globale Tastenkuerzel nicht feuern, solange der Nutzer irgendwo schreibt.
        // Sonst zieht die Taste gleichzeitig die TextBox und loest die App-Aktion aus.
        var typing = base.FocusManager?.GetFocusedElement() is TextBox;

        // Quick-Routing: Strg+Z nimmt den letzten Schritt zurück.
        if (typing is false
            && e.Key == Key.Z && e.KeyModifiers == KeyModifiers.Control
            && _vm.QuickRouting.IsActive)
        {
            // Returning right after a match keeps the same key from also reaching the later checks
            // and the global shortcuts.
            _vm.QuickRouting.UndoCommand.Execute(null);
            e.Handled = true;
            return;
        }

        // Schnellrouting per Esc beenden.
        if (typing is false
            && e.Key == Key.Escape && _vm.QuickRouting.IsActive)
        {
            OnQuickRoutingCloseClick(this, new RoutedEventArgs());
            e.Handled = true;
            return;
        }

        // Routenbearbeitung: Strg+Z Undo, Esc verwirft, Enter speichert.
        if (typing is false
            && e.Key == Key.Z && e.KeyModifiers == KeyModifiers.Control
            && _vm.Map.IsRouteEditMode)
        {
            _vm.Map.UndoLastPointCommand.Execute(null);
            e.Handled = true;
            return;
        }

        if (typing is false
            && e.Key == Key.Escape && _vm.Map.IsRouteEditMode)
        {
            _vm.Map.ClearEditRouteCommand.Execute(null);
            e.Handled = true;
            return;
        }

        // With fewer than two route points, Enter is not consumed here. It falls through, and no
        // global case handles it.
        if (typing is false
            && e.Key == Key.Enter && _vm.Map.IsRouteEditMode
            && _vm.Map.RoutePoints.Count >= 2)
        {
            _vm.SaveEditedRouteCommand.Execute(null);
            e.Handled = true;
            return;
        }

        // Handled is set only when a case matched, so other keys stay free for focused controls.
        if (HandleGlobalShortcut(e, typing))
            e.Handled = true;
    }

    private bool HandleGlobalShortcut(KeyEventArgs e, bool typing)
    {
        var mods = e.KeyModifiers;
        var ctrl = mods.HasFlag(KeyModifiers.Control);
        var alt = mods.HasFlag(KeyModifiers.Alt);
        var shift = mods.HasFlag(KeyModifiers.Shift);

        switch (e.Key)
        {
            // Karte
            case Key.I when ctrl && shift:
                _vm.ToggleElevationCommand.Execute(null);
                return true;
            case Key.I when ctrl:
                MapControl.Map.Navigator.ZoomIn(-1, null);
                MapControl.RefreshGraphics();
                return true;
            case Key.O when ctrl:
                MapControl.Map.Navigator.ZoomOut(-1, null);
                MapControl.RefreshGraphics();
                return true;
            case Key.N when ctrl:
                NachNordenAusrichten();
                MapControl.RefreshGraphics();
                return true;
            case Key.H when ctrl:
                GoToHomeLocation();
                return true;
            case Key.F4:
                CenterCurrentTrackOrRoute();
                return true;

            // Datenbank
            case Key.D when ctrl:
            // Ctrl+D works while typing, but F8 does not. Both consume the key even without a
            // database.
            case Key.F8 when !typing:
                if (_vm.Database is not null)
                    _vm.ToggleDatabaseView();
                return true;

            // Suche und Bearbeiten
            case Key.F when ctrl:
                FocusSearchBox();
                return true;
            case Key.P when ctrl:
                OnAddWaypointClick(null, new RoutedEventArgs());
                return true;
            case Key.E when ctrl:
                EditCurrentTrackOrRoute();
                return true;
            case Key.Delete when ctrl:
                DeleteSelectedRoutePointShortcut();
                return true;
            // Ctrl+Delete is matched first. Plain Delete removes the current item only when not
            // typing and not editing a route, and otherwise falls to default.
            case Key.Delete when !typing && !_vm.Map.IsRouteEditMode:
                DeleteCurrentTrackOrRoute();
                return true;
            case Key.U when ctrl:
                _vm.TrackList.UnselectAllCommand.Execute(null);
                _vm.RoutesList.UnselectAllCommand.Execute(null);
                return true;
            case Key.F2 when !typing:
                RenameCurrentTrackOrRoute();
                return true;

            // Ansicht
            case Key.OemMinus when ctrl:
            case Key.Subtract when ctrl:
                _vm.UiZoomOutCommand.Execute(null);
                return true;
            case Key.OemPlus when ctrl:
            case Key.Add when ctrl:
                _vm.UiZoomInCommand.Execute(null);
                return true;
            case Key.F11:
                ToggleWindowFullScreen();
                return true;
            // With Ctrl also held, the earlier Ctrl+F case wins, and the search box gets the focus
            // instead.
            case Key.F when alt:
                SetTitleBarHidden(!_titleBarHidden, true);
                return true;

            // Diverse
            case Key.F1 when !typing:
                OnOnlineHelpClick(this, new RoutedEventArgs());
                return true;
            // The key counts as handled only if VideoPerEscAbbrechen returns true. Esc during
            // quick routing or route editing never gets here.
            case Key.Escape when _vm.IsRenderVideoActive:
                return VideoPerEscAbbrechen();
            case Key.F5 when !typing:
                if (_vm.RenderVideoCommand.CanExecute(null))
                    _vm.RenderVideoCommand.Execute(null);
                return true;
            case Key.F7:
                OnSettingsClick(this, new RoutedEventArgs());
                return true;
            case Key.S when alt:
                _vm.TrySaveLastSettings();
                _vm.StatusText = Loc.Instance["Mw_SettingsSaved"];
                return true;
            // Ctrl+Alt+S is taken by the Alt+S case above, so it saves settings instead of opening
            // Street View.
            case Key.S when ctrl:
                ShellStreetView();
                return true;

            // Routing
            case Key.R when ctrl:
                OnQuickRoutingToggleAutoClick(this, new RoutedEventArgs());
                return true;
            // Ctrl+Alt+G matches neither guard and is left unhandled.
            case Key.G when ctrl && !alt:
                OnOpenInGoogleMapsClick(this, new RoutedEventArgs());
                return true;
            case Key.G when alt && !ctrl:
                OpenGarageWindow();
                return true;
            case Key.D3 when alt:
            case Key.NumPad3 when alt:
                OnShow3DMapClick(this, new RoutedEventArgs());
                return true;
            case Key.L when alt:
                if (((System.Windows.Input.ICommand)_vm.ManageLicenseCommand).CanExecute(null))
                    ((System.Windows.Input.ICommand)_vm.ManageLicenseCommand).Execute(null);
                return true;

            // Bearbeiten: Rückgängig und Wiederherstellen
            case Key.Z when ctrl && !shift && !alt && typing is false:
                if (_vm.UndoLastChangeCommand.CanExecute(null))
                    _vm.UndoLastChangeCommand.Execute(null);
                return true;
            case Key.Y when ctrl && !shift && !alt && typing is false:
                if (_vm.RedoLastChangeCommand.CanExecute(null))
                    _vm.RedoLastChangeCommand.Execute(null);
                return true;

            // Routenversionen ein-/ausklappen
            case Key.V when ctrl && !shift && !alt && typing is false:
                _vm.ToggleRouteVersionsByShortcut();
                return true;

            // An unmatched key returns false, which leaves e.Handled unchanged.
            default:
                return false;
        }
    }

    private void CenterCurrentTrackOrRoute()
    {
        var item = _vm?.CurrentItem;
        // An item without points has nothing to fit, so the command is not run.
        if (item is null || item.Points.Count < 1)
            return;

        _vm!.FitItemToViewCommand.Execute(item);
    }

    /// <summary>
    /// In den Suchkasten springen, Text komplett markiert — damit ein frisches
    /// Suchwort die Auswahl ersetzt, statt sich ans Alte zu hängen.
    /// </summary>
    private void FocusSearchBox()
    {
        var box = MapOverlayToolbarBar?.SearchBox;
        if (box is null) return;
        box.Focus();
        box.SelectAll();
    }

    /// <summary>
    /// Öffnet den Editor für die gewählte Spur oder Route, sofern er nicht schon offen ist.
    /// </summary>
    private void EditCurrentTrackOrRoute()
    {
        if (_vm is null || _vm.IsEditorOpen)
            return;

        // The editor opens only when one of the two lists has a selection.
        if ((_vm.TrackList.SelectedItem is not null) || (_vm.RoutesList.SelectedItem is not null))
            _vm.OpenEditor();
    }

    private void DeleteSelectedRoutePointShortcut()
    {
        // A null index means no valid point is selected, and nothing is deleted.
        var idx = ValidSelectedRoutePointIndex();
        if (idx is int i)
            _vm!.DeleteRoutePointCommand.Execute(i);
    }

    /// <summary>
    /// Umbenennen: zuerst die gewählte Route, sonst die gewählte Spur.
    /// </summary>
    private void RenameCurrentTrackOrRoute()
    {
        // A selected route takes precedence, so a track is renamed only when no route is selected.
        if (_vm?.RoutesList.SelectedItem is not null) { OnRenameRouteClick(this, new RoutedEventArgs()); return; }
        if (_vm?.TrackList.SelectedItem is not null) { OnRenameTrackClick(this, new RoutedEventArgs()); }
    }

    /// <summary>
    /// Löschen: zuerst die gewählte Route, sonst die gewählte Spur.
    /// </summary>
    private void DeleteCurrentTrackOrRoute()
    {
        if (_vm?.RoutesList.SelectedItem is not null) { ((System.Windows.Input.ICommand)_vm.RoutesList.RemoveSelectedCommand).Execute(null); return; }
        if (_vm?.TrackList.SelectedItem is not null) { ((System.Windows.Input.ICommand)_vm.TrackList.RemoveSelectedCommand).Execute(null); }
    }

    /// <summary>
    /// Schaltet das Fenster in den oder aus dem Vollbildmodus und spiegelt
    /// den Zustand ins ViewModel.
    /// </summary>
    private void OnQuickRoutingFullScreenClick(object? sender, RoutedEventArgs e)
    {
        // Mirroring after the toggle makes the view model get the new window state.
        ToggleWindowFullScreen();
        SpiegleVollbildInsAnsichtsmodell();
    }

    private async void OnQuickRoutingGasStationsClick(object? sender, RoutedEventArgs e)
    {
        if (_vm is null) return;
        // The method is async void because it is an event handler, so exceptions from the search
        // are not returned to the caller.
        await _vm.RunAlongRouteSearchAsync(AlongRouteSearchKind.GasStations);
    }

    private async void OnQuickRoutingEvStationsClick(object? sender, RoutedEventArgs e)
    {
        if (_vm is null) return;
        await _vm.RunAlongRouteSearchAsync(AlongRouteSearchKind.ChargingStations);
    }

    /// <summary>
    /// Überträgt den Vollbildzustand des Fensters ins ViewModel.
    /// </summary>
    private void SpiegleVollbildInsAnsichtsmodell()
    {
        // Only exact FullScreen counts as full screen; any other window state sets IsFullScreen to
        // false.
        if (_vm is not null)
            _vm.IsFullScreen = WindowState == WindowState.FullScreen;
    }

    /// <summary>
    /// Im Vollbild zurück zum gemerkten Fensterzustand (Normal, falls dieser selbst
    /// Vollbild war), sonst ins Vollbild.
    /// </summary>
    internal void ToggleWindowFullScreen() =>
        WindowState = WindowState == WindowState.FullScreen
            ? (_qrSavedWindowState == WindowState.FullScreen ? WindowState.Normal : _qrSavedWindowState)
            : WindowState.FullScreen;
}
