/*
 * Shows a pass dialog that closes with a PassDialogAction as its result. The view model ends the
 * dialog through its CloseRequested callback, while Escape and the window chrome's close button
 * both end it with PassDialogAction.None.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using DorsaTia.App.Helpers;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views;

public partial class PassDialogWindow : Window
{
    private readonly PassDialogViewModel? _vm;

    public PassDialogWindow()
    {
        InitializeComponent();
        // Registered for the tunnel phase so Escape reaches this window before any focused child
        // control can handle it.
        AddHandler(KeyDownEvent, OnPassDialogKeyDown, RoutingStrategies.Tunnel);
    }

    public PassDialogWindow(PassDialogViewModel vm) : this()
    {
        _vm = vm;
        DataContext = vm;
        // The action the view model passes becomes the dialog result returned to whoever awaited
        // ShowDialog.
        vm.CloseRequested = action => Close(action);
    }

    private void OnPassDialogKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key != Key.Escape) return;
        e.Handled = true;
        Close(PassDialogAction.None);
    }

    private void OnHelpClick(object? sender, RoutedEventArgs e)
    {
        Hilfe.Kapitel("paesse", "route");
    }

    private void OnChromeCloseRequested(object? sender, RoutedEventArgs e)
    {
        e.Handled = true;
        Close(PassDialogAction.None);
    }
}
