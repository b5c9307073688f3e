using Avalonia.Controls;
using Avalonia.Interactivity;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views;

/// <summary>
/// Bearbeitet die GPX-Beschreibung einer Route oder eines Tracks. Erst „OK" schreibt den Text
/// zurück; „Abbrechen" lässt die Beschreibung unverändert.
/// </summary>
public partial class DescriptionEditorWindow : Window
{
    private readonly RouteItemViewModel? _item;

    public DescriptionEditorWindow()
    {
        InitializeComponent();
    }

    public DescriptionEditorWindow(RouteItemViewModel item) : this()
    {
        _item = item;
        Title = item.Name;
        DescriptionBox.Text = item.Description;
    }

    private void OnOkClick(object? sender, RoutedEventArgs e)
    {
        if (_item != null) _item.Description = DescriptionBox.Text ?? string.Empty;
        Close(true);
    }

    private void OnCancelClick(object? sender, RoutedEventArgs e) => Close(false);
}
