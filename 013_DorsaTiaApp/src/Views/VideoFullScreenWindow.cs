/*
 * Shows a video in a borderless, black, full-screen modal window that starts at a given position.
 * The window closes on Escape or F11, or when the embedded player requests full screen, which here
 * acts as the exit toggle.
 */
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using DorsaTia.App.Controls;

namespace DorsaTia.App.Views;

/// <summary>
/// Borderless full-screen window for playing a video.
/// </summary>
public sealed class VideoFullScreenWindow : Window
{
    private readonly VideoPlayerView _player = new();

    public VideoFullScreenWindow()
    {
        SystemDecorations = SystemDecorations.None;
        WindowState = WindowState.FullScreen;
        Background = Brushes.Black;
        ShowInTaskbar = false;
        _player.UseFullScreenLayout();
        _player.FullScreenRequested += (_, _) => Close();
        Content = _player;
    }

    public static async Task ShowAsync(Window owner, string videoPath, double position)
    {
        var window = new VideoFullScreenWindow();
        window._player.Open(videoPath, position, false);
        await window.ShowDialog(owner);
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.Key == Key.Escape || e.Key == Key.F11)
        {
            Close();
            // Marking the key handled keeps it from reaching the base key handling after the
            // window closes.
            e.Handled = true;
            return;
        }
        base.OnKeyDown(e);
    }
}
