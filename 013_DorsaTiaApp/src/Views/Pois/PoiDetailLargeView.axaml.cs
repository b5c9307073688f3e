/*
 * Pointer presses on the website, coordinates and image are turned into commands on the
 * PoiInfoPopupViewModel found in DataContext. Each press is marked handled.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.VisualTree;
using DorsaTia.App.ViewModels.Pois;

namespace DorsaTia.App.Views.Pois;

public partial class PoiDetailLargeView : UserControl
{
    public PoiDetailLargeView()
    {
        this.InitializeComponent(true);
    }

    /// <summary>
    /// This is null when DataContext is any other type, so the handlers then run no command.
    /// </summary>
    private PoiInfoPopupViewModel? Vm => DataContext as PoiInfoPopupViewModel;

    private void OnWebSitePressed(object? sender, PointerPressedEventArgs e)
    {
        Vm?.OpenWebSiteCommand.Execute(null);
        // Marking the press handled keeps it from bubbling to parent controls, even when Vm is
        // null.
        e.Handled = true;
    }

    private void OnCoordinatesPressed(object? sender, PointerPressedEventArgs e)
    {
        Vm?.OpenLocationCommand.Execute(null);
        e.Handled = true;
    }

    private void OnImagePressed(object? sender, PointerPressedEventArgs e)
    {
        Vm?.ShrinkCommand.Execute(null);
        e.Handled = true;
    }
}
