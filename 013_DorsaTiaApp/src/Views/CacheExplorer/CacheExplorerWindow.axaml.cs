/*
 * Shows the cache explorer view model in its own window, which closes itself once the model's
 * IsUndocked turns false. Every close runs Dock.Dock() and notifies the model; a close the user
 * starts also calls Main.ShowCacheExplorerView().
 */
using Avalonia.Controls;
using DorsaTia.App.ViewModels.CacheExplorer;

namespace DorsaTia.App.Views.CacheExplorer;

public partial class CacheExplorerWindow : DockableWindow
{
    private readonly CacheExplorerViewModel? _vm;
    /// <summary>
    /// Set just before a dock-triggered Close, so OnClosed skips ShowCacheExplorerView.
    /// </summary>
    private bool _closingByDock;

    public override string PersistanceName => "CacheExplorerWindow";

    public CacheExplorerWindow()
    {
        InitializeComponent();
        Closed += OnClosed;
    }

    public CacheExplorerWindow(CacheExplorerViewModel vm) : this()
    {
        _vm = vm;
        DataContext = vm;
        vm.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName != nameof(vm.IsUndocked) || vm.IsUndocked)
                return;

            // Only a visible window is closed here.
            if (!IsVisible)
                return;

            _closingByDock = true;
            Close();
        };
    }

    private void OnClosed(object? sender, System.EventArgs e)
    {
        Dock.Dock();
        _vm?.OnUndockedWindowClosed();

        if (!_closingByDock)
            _vm?.Main.ShowCacheExplorerView();
    }
}
