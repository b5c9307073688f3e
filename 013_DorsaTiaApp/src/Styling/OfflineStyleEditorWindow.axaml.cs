using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using DorsaTia.App.Helpers;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Styling;

/// <summary>
/// Fenster des Kartenstil-Editors der Offline-Karte: Stilliste, Tag/Nacht und die
/// Bestandteile des gewählten Stils (<see cref="OfflineStyleEditorViewModel"/>).
/// </summary>
public partial class OfflineStyleEditorWindow : Window
{
    private readonly OfflineStyleEditorViewModel _vm;

    public OfflineStyleEditorWindow()
        : this(new OfflineStyleEditorViewModel(48.14, 11.58, 10))
    {
    }

    public OfflineStyleEditorWindow(OfflineStyleEditorViewModel vm)
    {
        _vm = vm;
        DataContext = vm;
        InitializeComponent();
        _vm.ProRequired += OnProRequired;
        Closed += (_, _) => _vm.ProRequired -= OnProRequired;
    }

    /// <summary>
    /// Öffnet den Editor als Dialog an der angegebenen Kartenmitte und Zoomstufe.
    /// </summary>
    public static async Task ShowEditorAsync(Window owner, double latitude, double longitude, double zoom)
    {
        var window = new OfflineStyleEditorWindow(new OfflineStyleEditorViewModel(latitude, longitude, zoom));
        await window.ShowDialog(owner);
    }

    /// <summary>Eigene Stile brauchen PRO: Hinweis zeigen.</summary>
    private async void OnProRequired()
    {
        await MessageBox.ShowAsync(this, OfflineStyleEditorViewModel.CloudText("MapStyle_ProRequired"),
            OfflineStyleEditorViewModel.CloudText("MapStyle_MenuItem"), MessageBoxIcon.Information);
    }

    /// <summary>Den gewählten eigenen Stil nach dem Namen im Textfeld umbenennen.</summary>
    private void OnRenameClick(object? sender, RoutedEventArgs e)
    {
        _vm.Rename(NameBox.Text ?? string.Empty);
    }

    private void OnCloseClick(object? sender, RoutedEventArgs e)
    {
        Close();
    }
}
