/*
 * User control whose click handler opens a mouse actions window, modal over its host window when
 * one exists.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using DorsaTia.App.Localization;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views;

public partial class StartPageShortcutsView : UserControl
{
    public StartPageShortcutsView()
    {
        InitializeComponent();
    }

    private void OnShowFullListClick(object? sender, RoutedEventArgs e)
    {
        var window = TopLevel.GetTopLevel(this) as Window;
        var listWindow = new MouseActionsWindow();
        // ShowDialog needs an owner Window, so without one the list opens non-modally with Show.
        if (window is not null)
            listWindow.ShowDialog(window);
        else
            listWindow.Show();
    }
}
