using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.VisualTree;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views;

/// <summary>
/// Basis der abdockbaren Fenster (Datenbank, Aktenschrank, Cache-Explorer, Smart-Folder, Editor …).
/// Das Fenster steht für den abgedockten Zustand seiner Ansicht: geöffnet ist es abgedockt,
/// <see cref="Dock"/>.Dock() beim Schließen dockt die Ansicht wieder an. Vollbild ist nur im
/// abgedockten Zustand zulässig (siehe <see cref="DockState"/>).
/// </summary>
public class DockableWindow : Window, IWindowPersistance
{
    private DockState? _dock;

    /// <summary>
    /// Schlüssel, unter dem Position und Größe gespeichert werden.
    /// </summary>
    public virtual string PersistanceName => GetType().Name;

    /// <summary>
    /// Andock-Zustand dieses Fensters; beim ersten Zugriff unter dem Persistenznamen angelegt.
    /// </summary>
    public DockState Dock
    {
        get
        {
            if (_dock == null)
            {
                _dock = new DockState(PersistanceName);
                _dock.FullScreenChanged += OnDockFullScreenChanged;
            }
            return _dock;
        }
    }

    public bool IsFullScreen => Dock.IsFullScreen;

    /// <summary>
    /// Meldet den neuen Vollbild-Zustand.
    /// </summary>
    public event EventHandler<bool>? FullScreenChanged;

    public DockableWindow()
    {
        WindowPositionManager.Current.Attach(this);
        Opened += (_, _) => Dock.UnDock();
    }

    public void ToggleFullScreen()
    {
        // Opening happens asynchronously; a visible window is undocked in any case.
        if (IsVisible) Dock.UnDock();
        Dock.ToggleFullScreen();
    }

    public void LeaveFullScreen() => Dock.IsFullScreen = false;

    /// <summary>
    /// Macht das übergebene Element zur Titelleiste: Ziehen verschiebt das Fenster,
    /// Doppelklick schaltet Vollbild um.
    /// </summary>
    protected void RegisterTitleBar(Control? titleBar)
    {
        if (titleBar == null) return;
        titleBar.PointerPressed += (_, e) =>
        {
            if (e.ClickCount != 1 || !e.GetCurrentPoint(titleBar).Properties.IsLeftButtonPressed) return;
            // Buttons in the title bar keep their clicks.
            if (e.Source is Control quelle && quelle.FindAncestorOfType<Button>(true) != null) return;
            if (IsFullScreen) return;
            BeginMoveDrag(e);
        };
        titleBar.DoubleTapped += (_, e) =>
        {
            if (e.Source is Control quelle && quelle.FindAncestorOfType<Button>(true) != null) return;
            ToggleFullScreen();
        };
    }

    private void OnDockFullScreenChanged(object? sender, bool vollbild)
    {
        WindowState = vollbild ? WindowState.FullScreen : WindowState.Normal;
        FullScreenChanged?.Invoke(this, vollbild);
    }
}
