/*
 * Handles tile clicks by taking the tile view model from the clicked control's Tag and passing it
 * to the hosting StartPageWindow.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace DorsaTia.App.Views;

public partial class StartPageAssistantView : UserControl
{
    public StartPageAssistantView()
    {
        InitializeComponent();
    }

    private void OnTileClick(object? sender, RoutedEventArgs e)
    {
        var tile = (sender as Control)?.Tag as ViewModels.StartPageTileViewModel;
        if (tile is null) return;
        // Nothing opens when this view's top level is not a StartPageWindow.
        var window = TopLevel.GetTopLevel(this) as StartPageWindow;
        window?.OpenTile(tile);
    }
}
