/*
 * Hosts a lookup editor window that its view model closes through CloseRequested; any close that
 * base handlers do not cancel first commits the view model, unless it is already finished.
 */
using Avalonia.Controls;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels.Database;

namespace DorsaTia.App.Views.Database;

public partial class PoiLookupEditView : Window
{
    public PoiLookupEditView() => InitializeComponent();

    public PoiLookupEditView(PoiLookupEditViewModel vm) : this()
    {
        DataContext = vm;
        vm.CloseRequested = ok => Close(ok);
    }

    protected override void OnClosing(WindowClosingEventArgs e)
    {
        base.OnClosing(e);
        try
        {
            // Commit failures are only logged, and the window still closes.
            if (!e.Cancel
                && DataContext is PoiLookupEditViewModel vm
                && !vm.IsFinished)
                vm.Commit();
        }
        catch (System.Exception ex)
        {
            DebugLog.Write($"PoiLookupEditView.OnClosing failed: {ex}");
        }
    }
}
