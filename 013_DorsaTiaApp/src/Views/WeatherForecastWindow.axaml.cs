/*
 * Shows the weather forecast window and keeps its placement and maximized state persisted through
 * WindowPositionManager. The placement is restored once on the first open, and it is saved on
 * closing, on hiding and on each fullscreen toggle. The view model's IsVisible and IsFullScreen
 * flags are kept in step with the window.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views;

public partial class WeatherForecastWindow : Window, IWindowPersistance
{
    public const string PersistenzName = "WeatherForecastView";
    /// <summary>
    /// Ensures the restore runs only on the first Opened, so reopening after Hide keeps the current
    /// placement.
    /// </summary>
    private bool _lageWiederhergestellt;

    public WeatherForecastWindow()
    {
        InitializeComponent();
        Opened += (_, _) =>
        {
            if (DataContext is WeatherForecastViewModel vm)
                vm.IsVisible = true;
            if (_lageWiederhergestellt)
                return;
            _lageWiederhergestellt = true;
            WindowPositionManager.Current.RestoreWindowPosition(this);
            if (DataContext is WeatherForecastViewModel vmState)
                vmState.IsFullScreen = WindowState == WindowState.Maximized;
        };
        Closing += (_, _) => WindowPositionManager.Current.UpdateAndSave(this);
    }

    public string PersistanceName => PersistenzName;

    protected override void OnDataContextChanged(System.EventArgs e)
    {
        base.OnDataContextChanged(e);
        // Gives the view model the hide routine as its CloseAction, and does so again on every
        // DataContext change.
        if (DataContext is WeatherForecastViewModel vm)
            vm.CloseAction = VerbergenUndLageMerken;
    }

    private void VerbergenUndLageMerken()
    {
        // Skipping the save when already hidden avoids storing a hidden window's placement.
        if (IsVisible)
            WindowPositionManager.Current.UpdateAndSave(this);
        if (DataContext is WeatherForecastViewModel vm)
            vm.IsVisible = false;
        Hide();
    }

    private void OnChromeCloseRequested(object? sender, RoutedEventArgs e)
    {
        // Marked handled so the chrome's default close does not also run.
        e.Handled = true;
        if (DataContext is WeatherForecastViewModel vm)
            vm.CloseCommand.Execute(null);
        else
            VerbergenUndLageMerken();
    }

    private void OnTitleBarDoubleTapped(object? sender, RoutedEventArgs e)
    {
        ToggleFullScreen();
    }

    private void OnToggleFullScreen(object? sender, RoutedEventArgs e)
    {
        ToggleFullScreen();
    }

    private void OnWindowKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key != Key.F11)
            return;
        e.Handled = true;
        ToggleFullScreen();
    }

    private void ToggleFullScreen()
    {
        WindowState = WindowState == WindowState.Maximized
            ? WindowState.Normal
            : WindowState.Maximized;
        if (DataContext is WeatherForecastViewModel vm)
            vm.IsFullScreen = WindowState == WindowState.Maximized;

        if (WindowState == WindowState.Maximized)
        {
            WindowPositionManager.Current.UpdateAndSave(this);
            return;
        }

        // Returning to Normal posts the save at Background priority, so it runs after pending
        // layout work has applied the restored bounds.
        Dispatcher.UIThread.Post(() =>
        {
            WindowPositionManager.Current.UpdateAndSave(this);
        }, DispatcherPriority.Background);
    }
}
