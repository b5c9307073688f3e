/*
 * Avalonia dialog that binds import options to a view model, closes when that model invokes its
 * callback, and lets clicking a label toggle the checkbox it points to.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views;

public partial class ImportOptionsDialog : Window
{
    public ImportOptionsDialog()
    {
        InitializeComponent();
    }

    public ImportOptionsDialog(ImportOptionsViewModel vm) : this()
    {
        DataContext = vm;
        
        // Close passes ok on as the dialog result.
        vm.Schliessen = (ok) =>
        {
            Close(ok);
        };
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }

    private void OnLabelPressed(object? sender, PointerPressedEventArgs e)
    {
        // The label's Tag must hold the CheckBox; a null IsChecked counts as unchecked, so one
        // click checks it.
        if (sender is TextBlock tb && tb.Tag is CheckBox cb && cb.IsEnabled)
        {
            cb.IsChecked = !(cb.IsChecked ?? false);
            e.Handled = true;
        }
    }
}
