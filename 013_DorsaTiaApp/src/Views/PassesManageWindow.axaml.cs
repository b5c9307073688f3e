/*
 * Window for managing passes, bound to a PassesManageViewModel. Every time it opens, it asks the
 * view model to recompute its statistics. Escape closes it, and the help button opens the
 * "filtern" topic of the "paesse" help chapter.
 */
using Avalonia.Input;
using Avalonia.Interactivity;
using DorsaTia.App.Helpers;
using DorsaTia.App.ViewModels;
using EventArgs = System.EventArgs;

namespace DorsaTia.App.Views;

/// <summary>
/// Fenster "Pässe verwalten".
/// </summary>
public partial class PassesManageWindow : DockableWindow
{
    private readonly PassesManageViewModel? _vm;

    public override string PersistanceName => "PassesManage";

    public PassesManageWindow()
    {
        InitializeComponent();
        Opened += OnPassesWindowOpened;
        // Tunnel routing catches Escape before focused child controls can consume it.
        AddHandler(KeyDownEvent, OnPassesWindowKeyDown, RoutingStrategies.Tunnel);
    }

    public PassesManageWindow(PassesManageViewModel vm) : this()
    {
        _vm = vm;
        DataContext = vm;
    }

    /// <summary>
    /// Aktualisiert bei jedem Oeffnen die Statistik.
    /// </summary>
    private void OnPassesWindowOpened(object? sender, EventArgs e)
    {
        // _vm is null when the parameterless constructor was used, so the refresh is skipped.
        _vm?.RefreshStatistics();
    }

    private void OnPassesWindowKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key != Key.Escape) return;
        e.Handled = true;
        Close();
    }

    private void OnHelpClick(object? sender, RoutedEventArgs e)
    {
        Hilfe.Kapitel("paesse", "filtern");
    }
}
