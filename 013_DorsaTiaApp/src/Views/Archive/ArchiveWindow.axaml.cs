/*
 * Shows the archive view in its own dockable window and passes its item activations on through
 * ItemActivated; on closing it calls Dock.Dock() and then the view model's WiederAndocken.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using DorsaTia.App.Helpers;
using DorsaTia.App.ViewModels;
using DorsaTia.Data;

namespace DorsaTia.App.Views.Archive;

/// <summary>
/// Standalone-Fenster für die Aktenschrank-Ansicht.
/// </summary>
public partial class ArchiveWindow : DockableWindow
{
    private readonly ArchiveViewModel _vm;

    public override string PersistanceName => "ArchiveWindow";
    public event Action ItemActivated;
    public ArchiveView Ansicht => ArchiveInWindow;

    public ArchiveWindow()
    {
        InitializeComponent();
        // With no subscribers, the null check makes this a no-op.
        ArchiveInWindow.ItemActivated += () => ItemActivated?.Invoke();
        Closed += OnClosed;
    }

    public ArchiveWindow(ArchiveViewModel vm) : this()
    {
        _vm = vm;
        DataContext = vm;
    }

    private void OnClosed(object sender, EventArgs e)
    {
        Dock.Dock();
        // _vm is null when the parameterless constructor was used, so this call is skipped.
        _vm?.WiederAndocken();
    }
}
