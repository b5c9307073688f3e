/*
 * A secondary inspector window that works on the main window's view model (its DataContext) and on
 * its owning MainWindow, turning toolbar clicks and shortcuts into commands and calls on those
 * two. It keeps its own fullscreen state in step with two toggle buttons and steps the selection
 * through the route or track list with wraparound. It also exports the current elevation profile
 * as tab-separated text to the clipboard or as a PNG rendered from the chart control. Async
 * handlers report results and errors through the view model's StatusText.
 */
using System;
using System.Linq;
using System.Text;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Avalonia.VisualTree;
using DorsaTia.App.Controls;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Models;

namespace DorsaTia.App.Views;

public partial class InspectorWindow : Window, IWindowPersistance
{
    public string PersistanceName => "InspectorViewModel";

    /// <summary>
    /// At most one analysis window is kept; the Closed handler clears this so the next click
    /// creates a fresh one.
    /// </summary>
    private AnalysisWindow? _analysisWindow;
    /// <summary>
    /// Written only by SetzeVollbild, so F11, double tap and both buttons all toggle from the same
    /// value.
    /// </summary>
    private bool _istVollbild;

    public InspectorWindow()
    {
        InitializeComponent();

        WindowPositionManager.Current.Attach(this);
    }

    /// <summary>
    /// Both casts yield null when DataContext or Owner is unset or of another type, which is why
    /// every handler checks for null first.
    /// </summary>
    private MainWindowViewModel? Vm => DataContext as MainWindowViewModel;
    private MainWindow? Hauptfenster => Owner as MainWindow;

    private void OnCloseClick(object? sender, RoutedEventArgs e)
    {
        Close();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.Key == Key.F11)
        {
            SetzeVollbild(!_istVollbild);
            e.Handled = true;
            return;
        }

        if (e.Key == Key.I && e.KeyModifiers.HasFlag(KeyModifiers.Control)
                           && e.KeyModifiers.HasFlag(KeyModifiers.Shift))
        {
            Close();
            e.Handled = true;
            return;
        }

        // Only keys not handled above reach the base handler; the two shortcuts are marked handled
        // and stop here.
        base.OnKeyDown(e);
    }

    private void OnTitleBarDoubleTapped(object? sender, TappedEventArgs e)
    {
        // A double tap on a title-bar button must not also toggle fullscreen, so taps inside any
        // Button are ignored.
        if ((e.Source as Visual)?.FindAncestorOfType<Button>(true) != null)
        {
            return;
        }

        // Only the top 40 units count as title bar: a tap at Y = 39.5 toggles, one at Y = 40 does
        // nothing.
        if (e.GetPosition(this).Y >= 40d)
        {
            return;
        }

        SetzeVollbild(!_istVollbild);
    }

    private void OnFullScreenClick(object? sender, RoutedEventArgs e)
    {
        SetzeVollbild(true);
    }

    private void OnQuitFullScreenClick(object? sender, RoutedEventArgs e)
    {
        SetzeVollbild(false);
    }

    /// <summary>
    /// Keeps the flag, the window state and the buttons together, so exactly one of the two
    /// fullscreen buttons is visible.
    /// </summary>
    private void SetzeVollbild(bool vollbild)
    {
        _istVollbild = vollbild;
        WindowState = vollbild ? WindowState.FullScreen : WindowState.Normal;
        FullScreenButton.IsVisible = !vollbild;
        QuitFullScreenButton.IsVisible = vollbild;
    }

    private void OnToggleMainMenuClick(object? sender, RoutedEventArgs e)
    {        
        Hauptfenster?.ToggleSidebar();
    }

    private void OnEnterMainFullScreenClick(object? sender, RoutedEventArgs e)
    {
        // Comparing with false means a missing view model (null) never toggles, and the main
        // window is toggled only when it is not already fullscreen.
        if (Vm?.IsFullScreen == false)
        {
            Hauptfenster?.ToggleWindowFullScreen();
        }
    }

    private void OnLeaveMainFullScreenClick(object? sender, RoutedEventArgs e)
    {
        if (Vm?.IsFullScreen == true)
        {
            Hauptfenster?.ToggleWindowFullScreen();
        }
    }

    private void OnToggleMapControlsClick(object? sender, RoutedEventArgs e)
    {
        if (Vm is { } vm)
        {
            vm.ToggleMapControlsCommand.Execute(null);
        }
    }

    private void OnShowInfosClick(object? sender, RoutedEventArgs e)
    {
        if (Vm?.CurrentItem is null)
        {
            return;
        }

        Vm.ToggleTrackOrRouteInfoCommand.Execute(null);
    }

    private void OnStreetViewClick(object? sender, RoutedEventArgs e)
    {
        Hauptfenster?.ToggleStreetViewDock(AktuellerProfilpunkt());
    }

    private void OnEditTrackOrRouteClick(object? sender, RoutedEventArgs e)
    {
        if (Vm?.CurrentItem is null)
        {
            return;
        }

        // This check comes before the close branch, so while opening is disallowed an open editor
        // cannot be closed from here either.
        if (!Vm.IsEditorOpeningAllowed)
        {
            return;
        }

        if (Vm.IsEditorOpen)
        {
            Vm.CloseEditor();
            return;
        }

        Vm.OpenEditor();
    }

    private void OnCalculateRouteClick(object? sender, RoutedEventArgs e)
    {
        if (Vm is { } vm)
        {
            vm.CalculateCurrentRouteCommand.Execute(null);
        }
    }

    /// Punkt des Profil-Cursors.
    private GeoLocation? AktuellerProfilpunkt()
    {
        // Returns the track point under ProfileIndex; a negative or too-large index gives null,
        // e.g. index 5 with 5 points.
        var vm = Vm;
        var punkte = vm?.CurrentItem?.Points;
        if (vm == null || punkte == null)
        {
            return null;
        }

        var index = vm.ProfileIndex;
        return index < 0 || index >= punkte.Count ? null : punkte[index];
    }

    /// <summary>
    /// Chooses the list to cycle: a selected route first, then a selected track, then any routes,
    /// then any tracks; null when both lists are empty. The list is a snapshot and istRoute says
    /// which selection to write back.
    /// </summary>
    private (System.Collections.Generic.List<RouteItemViewModel> liste, bool istRoute)? CycleList()
    {
        var vm = Vm;
        if (vm is null)
        {
            return null;
        }

        if (vm.RoutesList.SelectedItem is not null)
        {
            return (vm.RoutesList.Items.ToList(), true);
        }

        if (vm.TrackList.SelectedItem is not null)
        {
            return (vm.TrackList.Items.ToList(), false);
        }

        if (vm.RoutesList.Items.Count > 0)
        {
            return (vm.RoutesList.Items.ToList(), true);
        }

        return vm.TrackList.Items.Count > 0 ? (vm.TrackList.Items.ToList(), false) : null;
    }

    private void StepItem(int delta)
    {
        var vm = Vm;
        // The positional var pattern only matches a non-null tuple, so a null from CycleList
        // returns here.
        if (vm is null || CycleList() is not var (liste, istRoute) || liste.Count == 0)
        {
            return;
        }

        var selektiert = istRoute ? vm.RoutesList.SelectedItem : vm.TrackList.SelectedItem;
        // Without a selection in the chosen list, for example when picked by the fallback, index
        // stays -1 and the first item is selected.
        var index = selektiert == null ? -1 : liste.IndexOf(selektiert);
        // Adding Count before the second modulo keeps negative steps in range: with 4 items, index
        // 0 and delta -1 gives (-1 + 4) % 4 = 3; index 3 and delta +1 gives 0.
        var neu = index < 0 ? 0 : ((index + delta) % liste.Count + liste.Count) % liste.Count;

        if (istRoute)
        {
            vm.RoutesList.SelectedItem = liste[neu];
            return;
        }

        vm.TrackList.SelectedItem = liste[neu];
    }

    private void OnPreviousItemClick(object? sender, RoutedEventArgs e)
    {
        StepItem(-1);
    }

    private void OnNextItemClick(object? sender, RoutedEventArgs e)
    {
        StepItem(1);
    }

    private void OnCenterOnMapClick(object? sender, RoutedEventArgs e)
    {
        if (Vm?.CurrentItem is not { } item)
        {
            return;
        }

        if (Vm.FitItemToViewCommand.CanExecute(item))
        {
            Vm.FitItemToViewCommand.Execute(item);
        }
    }

    private async void OnRecalculateElevationClick(object? sender, RoutedEventArgs e)
    {
        var vm = Vm;
        if (vm?.CurrentItem is null)
        {
            return;
        }

        // The exception is caught here because an async void handler has no caller that could
        // await it; full details go to the log and the message to the status line.
        try
        {
            await vm.CalculateElevationForCurrentAsync();
        }
        catch (Exception ex)
        {
            DebugLog.Write($"InspectorWindow.Recalculate failed: {ex}");
            vm.StatusText = ex.Message;
        }
    }

    private void OnAnalysisClick(object? sender, RoutedEventArgs e)
    {
        if (Vm is not { } vm)
        {
            return;
        }

        if (_analysisWindow is not null)
        {
            _analysisWindow.Activate();
            return;
        }

        // The window gets the item current at creation time, possibly null; later clicks only
        // activate it.
        _analysisWindow = new AnalysisWindow(vm.CurrentItem);
        _analysisWindow.Closed += (_, _) => _analysisWindow = null;
        _analysisWindow.Show(this);
    }

    private async void OnCopyElevationProfileClick(object? sender, RoutedEventArgs e)
    {
        var vm = Vm;
        if (vm is null || Clipboard is null)
        {
            return;
        }

        // An empty profile copies nothing and leaves the status unchanged.
        var punkte = vm.ElevationProfile.Points;
        if (punkte.Count == 0)
        {
            return;
        }

        var sb = new StringBuilder();
        sb.AppendLine(vm.InspectorTitle);
        sb.AppendLine($"{Einheiten.DistanzEinheit}\t{Einheiten.HoehenEinheit}");
        foreach (var punkt in punkte)
        {
            // Values are converted to the display units and formatted with the current culture,
            // giving rows like distance with 3 decimals, a tab, elevation with 1 decimal.
            sb.AppendLine($"{Einheiten.DistanzWert(punkt.DistanceKm):F3}\t{Einheiten.HoeheWert(punkt.ElevationM):F1}");
        }

        await Clipboard.SetTextAsync(sb.ToString());
        vm.StatusText = Loc.Instance["Elev_Copied"];
    }

    private async void OnSaveElevationProfileClick(object? sender, RoutedEventArgs e)
    {
        var vm = Vm;
        var chart = this.FindControl<ElevationProfileControl>("ElevationChart");
        // Skips export while the chart is missing or smaller than 1×1, such as before layout or
        // when collapsed.
        if (vm is null || chart is null || chart.Bounds.Width < 1 || chart.Bounds.Height < 1)
        {
            return;
        }

        var options = new FilePickerSaveOptions
        {
            Title = Loc.Instance["Elev_SaveImage"],
            DefaultExtension = "png",
            SuggestedFileName = "DorsaTia-Elevation",
            FileTypeChoices = new[]
            {
                new FilePickerFileType(Loc.Instance["Mw_PngImageType"]) { Patterns = new[] { "*.png" } }
            }
        };

        var file = await StorageProvider.SaveFilePickerAsync(options);
        // A null file means the picker was cancelled.
        if (file is null)
        {
            return;
        }

        try
        {
            // Bounds are truncated to whole pixels, so a 640.7 × 300.2 chart renders at 640 × 300.
            var groesse = new PixelSize((int)chart.Bounds.Width, (int)chart.Bounds.Height);
            var bild = new RenderTargetBitmap(groesse);
            bild.Render(chart);

            // The stream is disposed after Save returns; any failure in rendering, opening or
            // saving ends up in the catch below.
            await using var stream = await file.OpenWriteAsync();
            bild.Save(stream);

            vm.StatusText = string.Format(Loc.Instance["Mw_ScreenshotSaved"], file.Name);
        }
        catch (Exception ex)
        {
            vm.StatusText = string.Format(Loc.Instance["Mw_ScreenshotError"], ex.Message);
        }
    }
}
