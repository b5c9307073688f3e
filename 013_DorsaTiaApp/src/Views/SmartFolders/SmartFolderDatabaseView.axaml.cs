using System.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using DorsaTia.App.ViewModels.SmartFolders;
using DorsaTia.Data;

namespace DorsaTia.App.Views.SmartFolders;

/// <summary>
/// View for the Smart Folder Database tab.
///
/// The view code-behind forwards the untagged grids' SelectionChanged
/// events into the view-model, one item type per grid, and opens the
/// preview when an untagged item is double-tapped.
/// </summary>
public partial class SmartFolderDatabaseView : UserControl
{
    public SmartFolderDatabaseView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Null while DataContext is unset or of another type; the handlers then do nothing.
    /// </summary>
    private SmartFolderDatabaseViewModel? Vm => DataContext as SmartFolderDatabaseViewModel;

    private void OnUntaggedSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (sender is not DataGrid grid || Vm is null) return;
        // SelectedItems is copied into a new list so the view-model gets a snapshot, not the
        // grid's live collection, which changes with the next selection event.
        var items = grid.SelectedItems.Cast<object>().ToList();

        // Grids are matched by reference, and a grid that matches none of the three changes no
        // selection.
        if (ReferenceEquals(grid, UntaggedTracksGrid))
        {
            Vm.SetSelection(GpxItemType.Track, items);
        }
        else if (ReferenceEquals(grid, UntaggedRoutesGrid))
        {
            Vm.SetSelection(GpxItemType.Route, items);
        }
        else if (ReferenceEquals(grid, UntaggedPoisGrid))
        {
            Vm.SetSelection(GpxItemType.POI, items);
        }
    }

    private void OnUntaggedDoubleTapped(object? sender, TappedEventArgs e)
    {
        var vm = Vm;
        if (vm is null) return;
        // Execute runs with a null parameter, so the preview acts on what the view-model already
        // holds, not on the tapped row.
        if (vm.PreviewItemCommand.CanExecute(null))
        {
            vm.PreviewItemCommand.Execute(null);
        }
    }
}
