/*
 * Tracks whether one dockable panel is docked or undocked and whether it is full screen. It raises
 * PropertyChanged for bindings and the typed PlacementChanged and FullScreenChanged events for
 * code. Full screen is kept possible only while undocked: docking clears it first, and turning it
 * on while docked is ignored.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Zustand genau einer Dockable: angedockt oder abgedockt, sowie Vollbild.
/// </summary>
public sealed class DockState : INotifyPropertyChanged
{
    private DockPlacement _placement;
    private bool _isFullScreen;

    public DockState(string name) { Name = name; }

    public string Name { get; }

    public DockPlacement Placement
    {
        get => _placement;
        set
        {
            // Setting the same placement again fires no events.
            if (_placement == value) return;
            _placement = value;
            // Full screen is cleared and announced before the placement notifications. Its
            // handlers already see Placement as Docked.
            if (_placement == DockPlacement.Docked && _isFullScreen)
            {
                _isFullScreen = false;
                Raise(nameof(IsFullScreen));
                FullScreenChanged?.Invoke(this, false);
            }
            // Every property computed from the placement is re-raised along with it.
            Raise(nameof(Placement));
            Raise(nameof(IsUndocked));
            Raise(nameof(IsDocked));
            Raise(nameof(CanToggleFullScreen));
            PlacementChanged?.Invoke(this, _placement);
        }
    }

    public bool IsUndocked
    {
        get => _placement == DockPlacement.Undocked;
        // Lets a two-way binding drive the placement: true undocks, false docks.
        set => Placement = value ? DockPlacement.Undocked : DockPlacement.Docked;
    }

    public bool IsDocked => _placement == DockPlacement.Docked;

    /// <summary>Vollbild ist nur im abgedockten Zustand zulaessig.</summary>
    public bool CanToggleFullScreen => _placement == DockPlacement.Undocked;

    public bool IsFullScreen
    {
        get => _isFullScreen;
        set
        {
            // Turning full screen on while docked is silently ignored; turning it off is always
            // allowed.
            if (value && !CanToggleFullScreen) return;
            if (_isFullScreen == value) return;
            _isFullScreen = value;
            Raise(nameof(IsFullScreen));
            FullScreenChanged?.Invoke(this, value);
        }
    }

    public void UnDock() => Placement = DockPlacement.Undocked;
    public void Dock() => Placement = DockPlacement.Docked;
    public void ToggleFullScreen() => IsFullScreen = !IsFullScreen;

    public event EventHandler<DockPlacement>? PlacementChanged;

    public event EventHandler<bool>? FullScreenChanged;

    public event PropertyChangedEventHandler? PropertyChanged;

    void Raise([CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
