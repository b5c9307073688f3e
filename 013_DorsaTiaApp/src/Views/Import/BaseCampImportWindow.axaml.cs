/*
 * Window for the BaseCamp import that runs on a BaseCampImportViewModel and lets that view model
 * close it.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using DorsaTia.App.ViewModels.Import;

namespace DorsaTia.App.Views.Import;

public partial class BaseCampImportWindow : Window
{
    public BaseCampImportWindow()
    {
        this.InitializeComponent();
    }

    public BaseCampImportWindow(BaseCampImportViewModel vm) : this()
    {
        DataContext = vm;
        // Hooking Close into the view model's Schliessen action lets view-model code end the
        // dialog without a reference to the window.
        vm.Schliessen = Close;
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
