/*
 * Shows a modal rename dialog for a smart folder and returns the chosen name as the window result,
 * or null on cancel. OK and Enter both go through AcceptAsync, which turns the typed text into a
 * hashtag and closes only when HashTagHelper accepts it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using System.Threading.Tasks;
using DorsaTia.App.Helpers;
using DorsaTia.Data;
using Loc = DorsaTia.App.Localization.Loc;

namespace DorsaTia.App.Views.SmartFolders;

public partial class SmartFolderRenameDialog : Window
{
    public static readonly StyledProperty<string> CurrentNameProperty =
        AvaloniaProperty.Register<SmartFolderRenameDialog, string>(nameof(CurrentName), string.Empty);

    public static readonly StyledProperty<string> NewNameProperty =
        AvaloniaProperty.Register<SmartFolderRenameDialog, string>(nameof(NewName), string.Empty);

    public string CurrentName
    {
        get => GetValue(CurrentNameProperty);
        set => SetValue(CurrentNameProperty, value);
    }

    public string NewName
    {
        get => GetValue(NewNameProperty);
        set => SetValue(NewNameProperty, value);
    }

    public SmartFolderRenameDialog()
    {
        InitializeComponent();
        // Lets the XAML bindings read CurrentName and NewName straight from the window.
        DataContext = this;

        Opened += (_, _) =>
        {
            NewNameBox.Focus();
            NewNameBox.SelectAll();
        };
    }

    public SmartFolderRenameDialog(string currentName) : this()
    {
        CurrentName = currentName;
        // Pre-fills the box with the old name, which the Opened handler then selects for
        // overtyping.
        NewName = currentName;
    }

    private async void OnOkClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        await AcceptAsync();
    }

    private void OnCancelClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => Close(null);

    private async void OnNewNameKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter || e.Key == Key.Return)
        {
            // Set before the await, so the key is marked handled while the event is still being
            // routed.
            e.Handled = true;
            await AcceptAsync();
        }
        else if (e.Key == Key.Escape)
        {
            Close(null);
            e.Handled = true;
        }
    }

    private async Task AcceptAsync()
    {
        // Removes every space, not just the outer ones: " my tag " becomes "mytag".
        var newName = NewNameBox.Text?.Trim().Replace(" ", string.Empty);
        if (string.IsNullOrEmpty(newName))
        {
            // Blank input leaves the dialog open without any message.
            return;
        }

        if (!newName.StartsWith('#'))
        {
            // "work" becomes "#work".
            newName = '#' + newName;
        }

        if (!HashTagHelper.IsValidHashTag(newName))
        {
            await MessageBox.ShowAsync(this,
                Loc.Instance["Sf_HintNameNotValid"],
                Loc.Instance["Ht_Error"],
                MessageBoxIcon.Error);
            // Keeps the dialog open so the user can correct the name.
            return;
        }

        Close(newName);
    }
}
