/*
 * Handles clicks for a panel of map and point-of-interest buttons. Most handlers look up the
 * owning main window through MainWindow.ShellOwner and forward to one of its Shell methods. The
 * two name and icon handlers instead change state on the MainWindowViewModel found in DataContext.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace DorsaTia.App.Views;

public partial class ActionButtonGrid : UserControl
{
public ActionButtonGrid()
{
InitializeComponent();
}

    private void OnTogglePoisClick(object sender, RoutedEventArgs e)
    {
        // The null-conditional call makes the click do nothing when no owning window is found.
        MainWindow.ShellOwner(this)?.ShellTogglePois();
    }

    private void OnPoiLiveViewClick(object sender, RoutedEventArgs e)
    {
        MainWindow.ShellOwner(this)?.ShellTogglePoiLiveView();
    }

    private void OnTogglePoiNamesClick(object sender, RoutedEventArgs e)
    {
        // This only switches names on. The click is ignored unless DataContext is the main view
        // model and it has a PoiLive.
        if (DataContext is ViewModels.MainWindowViewModel vm && vm.PoiLive != null)
            vm.PoiLive.ShowNames = true;
    }

    private void OnUsePoiIconsClick(object sender, RoutedEventArgs e)
    {
        if (DataContext is not ViewModels.MainWindowViewModel vm) return;
        if (vm.PoiLive != null) vm.PoiLive.ShowNames = false;
        // This runs even when PoiLive is null, so the icon setting still changes without a live
        // POI view.
        vm.UseSmallPoiIcons = false;
    }

    private void OnMapModeClick(object sender, RoutedEventArgs e)
    {
        MainWindow.ShellOwner(this)?.ShellMapMode();
    }

    private void OnStrokeThicknessClick(object sender, RoutedEventArgs e)
    {
        MainWindow.ShellOwner(this)?.ShellStrokeThickness();
    }

    private void OnStrokeOpacityClick(object sender, RoutedEventArgs e)
    {
        MainWindow.ShellOwner(this)?.ShellStrokeOpacity();
    }

    private void OnSettingsClick(object sender, RoutedEventArgs e)
    {
        MainWindow.ShellOwner(this)?.ShellSettings();
    }

    private void OnEditCurrentClick(object sender, RoutedEventArgs e)
    {
        MainWindow.ShellOwner(this)?.ShellEditCurrent();
    }

    private void OnAnalysisClick(object sender, RoutedEventArgs e)
    {
        MainWindow.ShellOwner(this)?.ShellAnalysis();
    }

    private void OnStreetViewClick(object sender, RoutedEventArgs e)
    {
        MainWindow.ShellOwner(this)?.ShellStreetView();
    }
}
