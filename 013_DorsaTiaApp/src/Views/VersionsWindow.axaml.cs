/*
 * Shows a versions view model in a window registered with WindowPositionManager. The model can
 * close the window through CloseRequested and is detached once the window closes.
 */
using Avalonia.Controls;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views;

public partial class VersionsWindow : Window, IWindowPersistance
{
    public string PersistanceName => Title ?? "VersionsWindow";

    public VersionsWindow()
    {
        InitializeComponent();
        WindowPositionManager.Current.Attach(this);
    }

    public VersionsWindow(VersionsViewModel vm) : this()
    {
        DataContext = vm;
        vm.CloseRequested = Close;
        Closed += (_, _) => vm.Detach();
    }
}
