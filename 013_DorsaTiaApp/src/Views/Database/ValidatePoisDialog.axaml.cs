/*
 * Window for a POI validation view model, which can close it through CloseRequested; Cancel closes
 * it with no result.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using DorsaTia.App.ViewModels.Database;

namespace DorsaTia.App.Views.Database;

public partial class ValidatePoisDialog : Window
{
    public ValidatePoisDialog() => InitializeComponent();

    public ValidatePoisDialog(ValidatePoisViewModel vm) : this()
    {
        DataContext = vm;
        vm.CloseRequested = Close;
    }

    private void OnCancelClick(object sender, RoutedEventArgs e) => Close();
}
