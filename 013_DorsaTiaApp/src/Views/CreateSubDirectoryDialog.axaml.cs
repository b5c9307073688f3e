using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace DorsaTia.App.Views;

/// <summary>
/// Small modal dialog for creating a new subdirectory. Takes the parent directory as fixed
/// context (read-only) so only the leaf name has to be typed.
/// </summary>
public partial class CreateSubDirectoryDialog : Window
{
    /// <summary>
    /// Parameterless constructor chains to the parent-directory overload with an empty parent, so
    /// both construction paths share one setup.
    /// </summary>
    public CreateSubDirectoryDialog()
        : this(string.Empty) { }

    /// <summary>
    /// Shows the dialog modally with the given parent directory pre-filled. Resolves with the
    /// trimmed entered name, or <c>null</c> on cancel or when the name is blank.
    /// </summary>
    public static Task<string?> ShowAsync(Window owner, string parentDirectory)
    {
        var dialog = new CreateSubDirectoryDialog(parentDirectory);
        return dialog.ShowDialog<string?>(owner);
    }

    private void OnOkClick(object? sender, RoutedEventArgs e)
    {
        // Trim before the blank check so whitespace-only input resolves to null, not an empty
        // name.
        var name = NameBox.Text?.Trim();
        Close(string.IsNullOrWhiteSpace(name) ? null : name);
    }

    private void OnCancelClick(object? sender, RoutedEventArgs e) => Close(null);

    private void FocusNameBoxOnLoaded(object? sender, RoutedEventArgs e)
    {
        // Runs on Loaded because focus requests before the window is shown can be ignored.
        NameBox.Focus();
    }

    private void OnNameBoxPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Property == TextBox.TextProperty)
        {
            // OK follows Text changes, so whitespace-only input keeps it disabled; OnOkClick still
            // rejects blanks if it is triggered anyway.
            OkButton.IsEnabled = !string.IsNullOrWhiteSpace(NameBox.Text);
        }
    }
}
