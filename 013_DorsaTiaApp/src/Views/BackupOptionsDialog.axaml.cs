/*
 * Shows a modal window for choosing backup options from a view model and reports whether the user
 * confirmed. ShowAsync opens it over an owner window, and the OK and Cancel handlers set the
 * result through Close. Select-all and deselect-all are passed on to the view model, and OK does
 * nothing while the view model's CanCommit is false.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views;

public partial class BackupOptionsDialog : Window
{
    public BackupOptionsDialog()
    {
        InitializeComponent();
    }

    public static async Task<bool> ShowAsync(Window owner, BackupOptionsDialogViewModel vm)
    {
        var dlg = new BackupOptionsDialog { DataContext = vm };
        bool? result = await dlg.ShowDialog<bool>(owner);
        // Closing through the window frame gives no value, which is treated as a cancel.
        return result ?? false;
    }

    private void OnSelectAllClick(object? sender, RoutedEventArgs e)
        => (DataContext as BackupOptionsDialogViewModel)?.SelectAll();

    private void OnDeselectAllClick(object? sender, RoutedEventArgs e)
        => (DataContext as BackupOptionsDialogViewModel)?.DeselectAll();

    private void OnOkClick(object? sender, RoutedEventArgs e)
    {
        // If the data context is not this view model, the check is skipped and OK still closes
        // with true.
        if (DataContext is BackupOptionsDialogViewModel vm && !vm.CanCommit)
            return;
        Close(true);
    }

    private void OnCancelClick(object? sender, RoutedEventArgs e)
        => Close(false);

    private static Control BuildOptionItem()
    {
        var panel = new StackPanel { Margin = new Thickness(0, 2, 0, 6) };
        // IsAvailable disables the whole item, including its description, while IsEnabled disables
        // only the check box.
        panel.Bind(IsEnabledProperty, new Binding("IsAvailable"));

        var check = new CheckBox
        {
            Foreground = new ImmutableSolidColorBrush(Color.FromUInt32(0xFFF5F5F5)),
            FontSize = 16
        };
        check.Bind(ContentProperty, new Binding("Label"));
        check.Bind(IsEnabledProperty, new Binding("IsEnabled"));
        // The two-way binding writes a tick straight back to IsSelected.
        check.Bind(ToggleButton.IsCheckedProperty, new Binding("IsSelected") { Mode = BindingMode.TwoWay });
        panel.Children.Add(check);

        var description = new TextBlock
        {
            Margin = new Thickness(40, -4, 0, 0),
            Foreground = new ImmutableSolidColorBrush(Color.FromUInt32(0xFFC0C0C0)),
            FontSize = 14,
            FontWeight = FontWeight.Light,
            TextWrapping = TextWrapping.Wrap
        };
        description.Bind(TextBlock.TextProperty, new Binding("Description"));
        panel.Children.Add(description);

        return panel;
    }
}
