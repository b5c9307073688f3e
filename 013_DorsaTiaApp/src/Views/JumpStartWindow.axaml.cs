using System.ComponentModel;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views;

/// <summary>
/// Hilfe → JumpStart: die heruntergeladenen Tutorial-Videos mit eingebettetem Player;
/// weitere Videos kommen über den <see cref="JumpStartDownloadWindow"/>.
/// </summary>
public partial class JumpStartWindow : Window
{
    private readonly JumpStartViewModel _vm;

    public JumpStartWindow()
        : this(new JumpStartViewModel())
    {
    }

    public JumpStartWindow(JumpStartViewModel vm)
    {
        _vm = vm;
        DataContext = vm;
        InitializeComponent();
        _vm.PropertyChanged += OnViewModelPropertyChanged;
        Player.FullScreenRequested += OnFullScreenRequested;
        // The player is only ready once the window is shown.
        Opened += (_, _) => PlaySelected();
        Closed += (_, _) =>
        {
            _vm.PropertyChanged -= OnViewModelPropertyChanged;
            Player.Close();
        };
    }

    /// <summary>Zeigt die JumpStart-Videos als modalen Dialog.</summary>
    public static async Task ShowAsync(Window owner)
    {
        var window = new JumpStartWindow();
        await window.ShowDialog(owner);
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(JumpStartViewModel.SelectedTutorial))
            PlaySelected();
    }

    /// <summary>Spielt das gewählte Video, wenn es lokal vorliegt; sonst hält der Player an.</summary>
    private void PlaySelected()
    {
        var tutorial = _vm.SelectedTutorial;
        if (tutorial is { ExistsLocally: true })
            Player.Open(tutorial.LocalPath, 0, IsVisible);
        else
            Player.Close();
    }

    private async void OnFullScreenRequested(object? sender, System.EventArgs e)
    {
        var path = Player.VideoPath;
        if (string.IsNullOrEmpty(path))
            return;
        await VideoFullScreenWindow.ShowAsync(this, path, Player.CurrentPosition);
    }

    /// <summary>Öffnet den Download-Dialog; ein dort zum Ansehen gewähltes Video wird ausgewählt.</summary>
    private async void OnDownloadClick(object? sender, RoutedEventArgs e)
    {
        var watch = await JumpStartDownloadWindow.ShowAsync(this);
        _vm.Reload();
        if (watch is not null)
        {
            foreach (var tutorial in _vm.Tutorials)
            {
                if (tutorial.FileName == watch.FileName)
                {
                    _vm.SelectedTutorial = tutorial;
                    break;
                }
            }
        }
    }

    private void OnCloseClick(object? sender, RoutedEventArgs e)
    {
        Close();
    }
}
