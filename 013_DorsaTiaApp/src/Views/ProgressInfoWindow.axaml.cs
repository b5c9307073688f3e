/*
 * Shows the progress of the shared ProgressInfoManager.Current instance by binding to its view
 * model. Cancel forwards a cancel request to that manager.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using DorsaTia.App.Services;

namespace DorsaTia.App.Views;

/// <summary>
/// Fenster mit Fortschrittsanzeige, haengt am <see cref="ProgressInfoManager"/>.
/// </summary>
public partial class ProgressInfoWindow : Window
{
    public ProgressInfoWindow()
    {
        InitializeComponent();
        DataContext = ProgressInfoManager.Current.ViewModel;
    }

    private void OnCancelClick(object? sender, RoutedEventArgs e)
    {
        ProgressInfoManager.Current.RequestCancel();
    }

    private void OnRootPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Only the left button starts a drag that moves the window.
        if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            BeginMoveDrag(e);
    }
}
