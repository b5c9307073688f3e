using Avalonia.Controls;
using Avalonia.Input;
using DorsaTia.App.Helpers;
using DorsaTia.App.ViewModels.HashTags;

namespace DorsaTia.App.Views.HashTags;

/// <summary>
/// Hosts <see cref="HashTagsManageViewModel"/>. The view model stays Avalonia-free by exposing
/// <c>ConfirmAsync</c>/<c>ShowErrorAsync</c> delegates and a <c>CloseAction</c> that we wire here.
/// Owns window-only concerns: Esc keyboard shortcut, chrome drag, and modal-close.
/// </summary>
public partial class HashTagsManageWindow : Window
{
    /// <summary>
    /// Null when the parameterless constructor was used, and then HasCommitted reports false.
    /// </summary>
    private readonly HashTagsManageViewModel? _vm;

    public HashTagsManageWindow()
    {
        InitializeComponent();
    }

    public HashTagsManageWindow(HashTagsManageViewModel vm) : this()
    {
        _vm = vm;

        vm.ConfirmAsync = (message, title) => MessageBox.ConfirmAsync(this, message, title, MessageBoxIcon.Warning);
        vm.ShowErrorAsync = message => MessageBox.ShowAsync(this, message, Localization.Loc.Instance["Ht_Error"], MessageBoxIcon.Error);
        // The close result passed by the view model becomes the modal's dialog result.
        vm.CloseAction = result => Close(result);

        DataContext = vm;
    }

    /// <summary>The VM's <c>HasCommitted</c> flag, surfaced for the caller to read after the modal closes.</summary>
    public bool HasCommitted => _vm?.HasCommitted ?? false;

    // ── Helper functions ──────────────────────────────────────────────────────

    private void OnChromePointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Only presses on bare layout surfaces start a drag, so presses on buttons or text boxes
        // keep their own behavior.
        if (e.Source is not (Border or Grid or TextBlock)) return;
        if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed) return;
        BeginMoveDrag(e);
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            // Escape closes with the committed flag, so the caller learns whether changes were
            // saved.
            Close(HasCommitted);
            e.Handled = true;
            return;
        }
        base.OnKeyDown(e);
    }
}
