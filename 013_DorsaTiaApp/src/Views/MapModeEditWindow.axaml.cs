/*
 * Edit window for a MapModeEditViewModel that turns the view model's close request into Close,
 * shows its messages in an information box, and routes any other close, or Meta+W, through
 * CancelCommand.
 */
using Avalonia.Controls;
using Avalonia.Input;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views;

public partial class MapModeEditWindow : Window
{
    /// <summary>
    /// Set before any close it starts, so the Closing handler and CloseRequested callback skip each
    /// other instead of cancelling or closing twice.
    /// </summary>
    private bool _closingByCommand;

    public MapModeEditWindow()
    {
        InitializeComponent();
    }

    public MapModeEditWindow(MapModeEditViewModel vm) : this()
    {
        DataContext = vm;
        vm.CloseRequested += () =>
        {
            if (_closingByCommand)
                return;

            _closingByCommand = true;
            Close();
        };
        vm.ShowMessage = text =>
            MessageBox.ShowAsync(this, text, Loc.Instance["Title_MapSettings"], MessageBoxIcon.Information);
        Closing += (_, _) =>
        {
            // Window closed but not by command: perform a cancel
            if (_closingByCommand)
                return;

            _closingByCommand = true;
            vm.CancelCommand.Execute(null);
        };
        KeyDown += (_, e) =>
        {
            if (e.Key != Key.W || !e.KeyModifiers.HasFlag(KeyModifiers.Meta)) return;
            e.Handled = true;
            vm.CancelCommand.Execute(null);
        };
    }
}
