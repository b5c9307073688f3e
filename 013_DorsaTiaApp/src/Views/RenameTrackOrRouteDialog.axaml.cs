/*
 * Dialog window that asks for a new name for a track or route, prefilled with the current one. The
 * constructor localizes the titles and fills both text boxes. Enter or OK stores the trimmed text
 * in NewName and closes. Escape or Cancel close without storing a name, so callers read NewName
 * after closing.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using DorsaTia.App.Localization;

namespace DorsaTia.App.Views;

public partial class RenameTrackOrRouteDialog : Window
{
    public string? NewName { get; private set; }

    public RenameTrackOrRouteDialog() => InitializeComponent();

    public RenameTrackOrRouteDialog(string currentName, bool isTrack) : this()
    {
        this.Title = Loc.Instance[isTrack ? "Tr_Title_RenameTrack" : "Tr_Title_RenameRoute"];
        var chrome = this.FindControl<DorsaTia.App.Controls.DialogChrome>("Chrome");
        if (chrome is not null) chrome.DialogTitle = Loc.Instance[isTrack ? "Tr_Title_RenameTrack" : "Tr_Title_RenameRoute"];
        var currentBox = this.FindControl<TextBox>("CurrentNameBox");
        if (currentBox is not null) currentBox.Text = currentName;
        var input = this.FindControl<TextBox>("NewNameBox");
        // Without the input box there is nothing to prefill or focus, so setup stops here after
        // the titles and current-name box are set.
        if (input is null) return;
        input.Text = currentName;
        // Focus the input once the window is on screen, and select existing text.
        this.Opened += (_, _) => Dispatcher.UIThread.Post(() =>
        {
            input.Focus();
            input.SelectionStart = 0;
            input.SelectionEnd = currentName.Length;
        });
    }

    private void OnNewNameKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter) Accept();
        else if (e.Key == Key.Escape) Close();
    }

    private void OnOkClick(object? sender, RoutedEventArgs e) => Accept();
    /// <summary>
    /// Cancel clears NewName explicitly, while Escape in the key handler closes without touching
    /// it.
    /// </summary>
    private void OnCancelClick(object? sender, RoutedEventArgs e) { NewName = null; Close(); }

    private void Accept()
    {
        var text = this.FindControl<TextBox>("NewNameBox")?.Text?.Trim();
        // Empty or whitespace-only input yields null, the same result as cancelling; "  Ridge  "
        // becomes "Ridge".
        NewName = string.IsNullOrWhiteSpace(text) ? null : text;
        Close();
    }
}
