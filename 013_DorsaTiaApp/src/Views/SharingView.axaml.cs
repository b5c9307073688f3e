/*
 * Routes each button click of the sharing panel to a matching ShellSharing method of the main
 * window that hosts it. The host is looked up again on every click through MainWindow.ShellOwner,
 * so a panel without a host simply ignores clicks.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using DorsaTia.App.Helpers;

namespace DorsaTia.App.Views;

/// <summary>
/// Freigabe-Panel des Hauptfensters. Die Knöpfe delegieren an die <c>ShellSharing*</c>-Methoden des Hauptfensters.
/// </summary>
public partial class SharingView : UserControl
{
    public SharingView()
    {
        // InitializeComponent must run first so the named controls from the markup exist before
        // FindControl looks them up.
        InitializeComponent();
        // If no button named ClipboardButton is found, this step is skipped and the markup's
        // enabled state stays. Otherwise the button is enabled only when
        // ZwischenablageBild.Unterstuetzt is true.
        if (this.FindControl<Button>("ClipboardButton") is { } clipboardButton)
            clipboardButton.IsEnabled = ZwischenablageBild.Unterstuetzt;
    }

    /// <summary>Hauptfenster, zu dem das Panel gehört; sonst <c>null</c>.</summary>
    private MainWindow? Haupt => MainWindow.ShellOwner(this);

    /// <summary>X-Knopf der Titelzeile: schließt das Panel.</summary>
    private void OnCloseClick(object? sender, RoutedEventArgs e) => Haupt?.ShellSharingClose();

    private void OnClipboardClick(object? sender, RoutedEventArgs e) => Haupt?.ShellSharingCopyToClipboard();

    private void OnJpgClick(object? sender, RoutedEventArgs e) => Haupt?.ShellSharingSaveAsJpgAsync();

    private void OnExportTrackClick(object? sender, RoutedEventArgs e) => Haupt?.ShellSharingExportTrackAsync();

    private void OnExportAllTracksClick(object? sender, RoutedEventArgs e) => Haupt?.ShellSharingExportAllTracksAsync();

    private void OnExportRouteClick(object? sender, RoutedEventArgs e) => Haupt?.ShellSharingExportRoute();

    private void OnExportPoisClick(object? sender, RoutedEventArgs e) => Haupt?.ShellSharingExportPois();

    private void OnEmailClick(object? sender, RoutedEventArgs e) => Haupt?.ShellSharingSendViaEmailAsync();

    private void OnDocxClick(object? sender, RoutedEventArgs e) => Haupt?.ShellSharingCreateDocxAsync();

    private void OnAiDocxClick(object? sender, RoutedEventArgs e) => Haupt?.ShellSharingCreateAiDocxAsync();

    /// <summary>
    /// Like every handler here, this does nothing when no host window is found.
    /// </summary>
    private void OnXlsxClick(object? sender, RoutedEventArgs e) => Haupt?.ShellSharingCreateXlsxAsync();
}
