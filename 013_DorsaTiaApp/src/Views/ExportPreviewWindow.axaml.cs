/*
 * Shows a title and a text in a modal dialog over an owner window; ShowAsync builds the view model
 * and returns a task that completes when the dialog closes.
 */
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views;

public partial class ExportPreviewWindow : Window
{
    /// <summary>
    /// Uses an empty title and text.
    /// </summary>
    public ExportPreviewWindow() : this(new ExportPreviewViewModel(string.Empty, string.Empty))
    {
    }

    public ExportPreviewWindow(ExportPreviewViewModel vm)
    {
        DataContext = vm;
        InitializeComponent();
    }

    public static Task ShowAsync(Window owner, string title, string text)
    {
        var dlg = new ExportPreviewWindow(new ExportPreviewViewModel(title, text));
        return dlg.ShowDialog(owner);
    }

    private void OnCloseClick(object? sender, RoutedEventArgs e) => Close();
}
