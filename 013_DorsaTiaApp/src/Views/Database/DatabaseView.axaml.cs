/*
 * Code-behind for an Avalonia database view that forwards grid selections, search keys, file drops
 * and image previews to a DatabaseViewModel, and lets that view model drive the grids back through
 * a DatabaseViewInteraction. On attach it records itself as the docked instance unless it is
 * flagged undocked, binds the view model from DataContext and then re-applies the view model's
 * stored selection to the matching grid. Width changes choose one of three toolbar layouts, with
 * the thresholds scaled by the UI zoom. A left click on an already selected row starts a short
 * delayed deselection, and a double tap inside that window cancels it and opens the row instead;
 * the two handlers coordinate through the _abwahlOffen flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;
using DorsaTia.App.ViewModels.Database;
using DorsaTia.Data.Search;

namespace DorsaTia.App.Views.Database;

/// <summary>
/// Datenbankansicht. Sondercode betrifft Karte-Bindung, Klick-Selektion,
/// Esc und das Dauerdisplay der Auswahl.
/// </summary>
public partial class DatabaseView : UserControl
{
    /// <summary>
    /// Thresholds are in unscaled units; LayoutFuer multiplies them by the current zoom before
    /// comparing.
    /// </summary>
    public const double WideLayoutWidth = 1310;
    public const double TinyLayoutWidth = 950;
    private DatabaseViewModel? _vm;
    private DatabaseViewInteraction? _interaction;
    /// <summary>
    /// A double tap that arrives within this many milliseconds of a click on a selected row keeps
    /// the row selected and opens it.
    /// </summary>
    public const int AbwahlVerzoegerungMs = 200;
    /// <summary>
    /// True while a deselection is pending; the double-tap handler and the timer itself both reset
    /// it.
    /// </summary>
    private bool _abwahlOffen;

    public DatabaseView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Holds the most recently attached instance not flagged as undocked; an undocked instance
    /// hands the view model back to its interaction on detach.
    /// </summary>
    internal static DatabaseView? Docked { get; private set; }
    internal bool IsUndockedInstance { get; set; }

    /// <summary>
    /// A zoom of zero or less is treated as 1. Example with zoom 1.5: the wide threshold is 1965
    /// and the tiny threshold is 1425, so width 1500 gives Narrow and 1400 gives Tiny.
    /// </summary>
    public static DatabaseToolbarLayout LayoutFuer(double breite, double zoom)
    {
        if (zoom <= 0) zoom = 1.0;
        if (breite >= WideLayoutWidth * zoom) return DatabaseToolbarLayout.Wide;
        return breite >= TinyLayoutWidth * zoom
            ? DatabaseToolbarLayout.Narrow
            : DatabaseToolbarLayout.Tiny;
    }

    protected override void OnAttachedToVisualTree(Avalonia.VisualTreeAttachmentEventArgs e)
    {
        base.OnAttachedToVisualTree(e);
        if (!IsUndockedInstance) Docked = this;
        AttachViewModel();
        // Runs after AttachViewModel because it needs _vm to read the stored selection.
        RestoreSelectionFromViewModel();
    }

    protected override void OnDetachedFromVisualTree(Avalonia.VisualTreeAttachmentEventArgs e)
    {
        base.OnDetachedFromVisualTree(e);
        // An undocked view that still owns the view model's Interaction gives it back to the
        // docked view's interaction, so the view model keeps talking to a view that is in the
        // tree.
        if (IsUndockedInstance && _vm != null)
        {
            if (Docked?._interaction != null && ReferenceEquals(_vm.Interaction, _interaction))
                _vm.Interaction = Docked._interaction;
        }
    }

    /// <summary>
    /// Gives a second chance when DataContext was not yet a DatabaseViewModel at attach time.
    /// </summary>
    private void OnLoaded(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => AttachViewModel();

    private void AttachViewModel()
    {
        if (DataContext is not DatabaseViewModel vm) return;
        _vm = vm;
        // Created once per view and reused across later attaches.
        _interaction ??= new DatabaseViewInteraction(this);
        // An undocked instance always claims the interaction; the docked one only does so when
        // none is set or the view model is not undocked.
        if (IsUndockedInstance || vm.Interaction == null || !vm.IsUndocked)
            vm.Interaction = _interaction;
    }

    internal DatabaseViewModel? ViewModel => _vm;

    private void OnSizeChanged(object? sender, SizeChangedEventArgs e)
    {
        var zoom = _vm?.Main?.UiScale ?? 1.0;
        var layout = LayoutFuer(e.NewSize.Width, zoom);
        var wide = layout == DatabaseToolbarLayout.Wide;
        // Wide puts tabs on top; Narrow and Tiny both put them on the left, show the compact
        // toolbar, and add their own sub-toolbar.
        Tabs.TabStripPlacement = wide ? Dock.Top : Dock.Left;
        Tabs.Classes.Set("tabs-top", wide);
        Tabs.Classes.Set("tabs-left", !wide);
        WideToolbar.IsVisible = wide;
        CompactToolbar.IsVisible = !wide;
        TinyToolbar.IsVisible = layout == DatabaseToolbarLayout.Tiny;
        NarrowToolbar.IsVisible = layout == DatabaseToolbarLayout.Narrow;
    }

    // ─── Enter in einer Such-Box startet den Suchlauf ───────────────────────
    private void OnSearchKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter || _vm == null) return;
        // Marking the key handled keeps Enter from reaching other handlers after the search
        // starts.
        _vm.StartSearchCommand.Execute(null);
        e.Handled = true;
    }

    // ─── Selektion an das ViewModel übergeben ──────────────────────────────
    private void OnTracksSelectionChanged(object? sender, SelectionChangedEventArgs e)
        => _vm?.SetSelection(DatabaseCategory.Tracks, TracksGrid.SelectedItems.Cast<object>());

    /// <summary>
    /// Each handler passes the grid's whole current selection, not the change set.
    /// </summary>
    private void OnRoutesSelectionChanged(object? sender, SelectionChangedEventArgs e)
        => _vm?.SetSelection(DatabaseCategory.Routes, RoutesGrid.SelectedItems.Cast<object>());

    private void OnPoisSelectionChanged(object? sender, SelectionChangedEventArgs e)
        => _vm?.SetSelection(DatabaseCategory.POIs, PoisGrid.SelectedItems.Cast<object>());

    // ─── Doppelklick öffnet die markierte Zeile ────────────────────────────
    private void OnGridDoubleTapped(object? sender, Avalonia.Input.TappedEventArgs e)
    {
        // Cancels a deselection started by the first click of this double tap.
        _abwahlOffen = false;
        e.Handled = true;
        if (_vm == null) return;
        if (_vm.OpenSelectedCommand.CanExecute(null))
            _vm.OpenSelectedCommand.Execute(null);
    }

    // ─── Linksklick auf eine markierte Zeile hebt deren Markierung auf ─────
    public static bool WaehltAb(bool linkeTaste, bool zeileWarGewaehlt, bool doppelklickKam)
        => linkeTaste && zeileWarGewaehlt && !doppelklickKam;

    private void OnGridPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (_vm == null) return;
        // Only left clicks on an already selected row are candidates; clicks on unselected rows
        // keep the grid's normal selection behavior.
        if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed) return;
        var row = (e.Source as Avalonia.Visual)?.FindAncestorOfType<DataGridRow>();
        if (row == null || !row.IsSelected) return;
        var grid = row.FindAncestorOfType<DataGrid>();
        if (grid == null) return;
        // Abwahl-Kandidat — erst nach kurzer Wartezeit ausführen, denn
        // ein Doppelklick-Tap kommt danach und soll die Abwahl verhindern +
        // Track öffnen.
        _ = AbwaehlenNachWartezeitAsync(grid, row);
    }

    private async Task AbwaehlenNachWartezeitAsync(DataGrid grid, DataGridRow row)
    {
        _abwahlOffen = true;
        await Task.Delay(AbwahlVerzoegerungMs);
        // The flag is false here if a double tap came during the wait.
        if (!_abwahlOffen) return;
        _abwahlOffen = false;
        var item = row.DataContext;
        // Removal goes by the row's data item and only if it is still selected, because the
        // selection may have changed during the delay.
        if (item != null && grid.SelectedItems.Contains(item))
            grid.SelectedItems.Remove(item);
    }

    // ─── Esc hebt alle Markierungen in der aktiven Grid auf ────────────────
    private void OnGridKeyUp(object? sender, KeyEventArgs e)
    {
        // Esc clears the grid that raised the event, the view model's selection and the preview
        // POIs on the map.
        if (e.Key != Key.Escape || _vm == null) return;
        (sender as DataGrid)?.SelectedItems.Clear();
        _vm.ClearSelection();
        _vm.Main.RemovePreviewPoisFromMap();
        e.Handled = true;
    }

    // ─── Selektion von außen setzen ────────────────────────────────────────
    internal void SelectRows(DatabaseCategory category, IReadOnlyList<int> ids)
    {
        // Any category other than Tracks or Routes falls to the POI grid.
        var grid = category switch
        {
            DatabaseCategory.Tracks => TracksGrid,
            DatabaseCategory.Routes => RoutesGrid,
            _ => PoisGrid,
        };
        // Clearing first means an empty ids list simply deselects everything.
        grid.SelectedItems.Clear();
        var rows = (grid.ItemsSource as System.Collections.IEnumerable)?.Cast<object>()
            ?? Array.Empty<object>();
        foreach (var row in rows)
        {
            // Rows that are neither GpxItemRow nor PoiRow get id -1 and match only if ids contains
            // -1.
            int id = row is GpxItemRow g ? g.Id : (row is PoiRow p ? p.Id : -1);
            if (ids.Contains(id)) grid.SelectedItems.Add(row);
        }
        if (grid.SelectedItems.Count > 0)
            grid.ScrollIntoView(grid.SelectedItems[0], null);
    }

    internal DockStateSnapshot CaptureState()
    {
        // Without a view model an empty snapshot is returned.
        if (_vm == null) return DockStateSnapshot.Empty;
        return DockStateSnapshot.Capture(
            _vm.SelectedTabIndex,
            _vm.SortOrder?.Name,
            _vm.SearchParameters,
            SelectedIds(_vm));
    }

    /// <summary>
    /// Only ids from the view model's currently selected category are returned.
    /// </summary>
    private static IEnumerable<int> SelectedIds(DatabaseViewModel vm) => vm.SelectedCategory switch
    {
        DatabaseCategory.Tracks => vm.SelectedTracks.Select(r => r.Id),
        DatabaseCategory.Routes => vm.SelectedRoutes.Select(r => r.Id),
        _ => vm.SelectedPois.Select(r => r.Id),
    };

    internal void RestoreSelectionFromViewModel()
    {
        if (_vm == null) return;
        var ids = SelectedIds(_vm).ToList();
        // With nothing stored the grid's current selection is left as it is.
        if (ids.Count == 0) return;
        SelectRows(_vm.SelectedCategory, ids);
    }

    // ─── Drag & Drop von Explorer & Co. ────────────────────────────────────
    private void OnDragOver(object? sender, DragEventArgs e)
    {
        // Copy is offered only when the drag carries files.
        e.DragEffects = e.Data.Contains(DataFormats.Files) ? DragDropEffects.Copy : DragDropEffects.None;
        e.Handled = true;
    }

    private async void OnDrop(object? sender, DragEventArgs e)
    {
        if (_vm == null) return;
        var files = e.Data.GetFiles();
        if (files == null) return;
        e.Handled = true;
        // Keeps only storage files that resolve to a non-empty local path; folders and non-local
        // items are dropped.
        var paths = files.OfType<IStorageFile>()
            .Select(f => f.TryGetLocalPath())
            .Where(p => !string.IsNullOrEmpty(p))
            .Select(p => p!)
            .ToList();
        if (paths.Count == 0) return;
        // The handler is async void, so exceptions are caught and logged here instead of escaping.
        try { await _vm.DropFilesAsync(paths); }
        catch (Exception ex) { DebugLog.Write($"DatabaseView.OnDrop failed: {ex}"); }
    }

    // ─── Bildvorschau beim Hover über "Bild-Pfade" ─────────────────────────
    internal void ShowImagePreview(string? path)
    {
        try
        {
            PathToBitmapConverter.Invalidate(path);
            ImagePreview.Source = PathToBitmapConverter.Load(path);
            // The popup opens only when loading produced an image; exceptions are logged with
            // their message only.
            ImagePreviewPopup.IsOpen = ImagePreview.Source != null;
        }
        catch (Exception ex) { DebugLog.Write($"DatabaseView.ShowImagePreview failed: {ex.Message}"); }
    }
}
