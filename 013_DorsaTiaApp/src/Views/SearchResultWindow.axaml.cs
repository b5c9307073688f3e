using System;
using System.Windows.Input;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Input;
using Avalonia.Threading;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views;

/// <summary>
/// Fenster für die Suchmaske.
///   - Schließen                       → Lage wird gespeichert.
///   - CloseAction des ViewModels      → Fenster wird versteckt, Lage wird gespeichert.
///   - F11 / Doppelklick Titelleiste   → Fenster maximieren bzw. wiederherstellen.
///   - Position merken                 → über den WindowPositionManager.
/// </summary>
public partial class SearchResultWindow : Window, IWindowPersistance
{
    /// <summary>
    /// Opened fires again each time the hidden window is shown; this flag limits restoring the
    /// saved position to the first opening, so later shows keep the current position.
    /// </summary>
    private bool _lageWiederhergestellt;

    /// <summary>
    /// Key under which the position is stored; it must stay unchanged or previously saved positions
    /// are no longer found.
    /// </summary>
    public string PersistanceName => "SearchResultDialogViewModel";

    public SearchResultWindow()
    {
        InitializeComponent();

        Opened += (_, _) =>
        {
            if (_lageWiederhergestellt) return;      // einmalig
            _lageWiederhergestellt = true;

            // Gespeicherte Lage anwenden.
            WindowPositionManager.Current.RestoreWindowPosition(this);

            // Zustand des ViewModels gemäß aktuellem Fensterzustand initialisieren.
            if (DataContext is SearchResultViewModel vm)
                vm.IsFullScreen = WindowState == WindowState.Maximized;
        };

        // Beim Schließen die Lage speichern.
        Closing += (_, _) =>
        {
            WindowPositionManager.Current.UpdateAndSave(this);
        };
    }

    /// <summary>
    /// Beim Wechsel des DataContext die CloseAction des ViewModels auf Verstecken setzen.
    /// </summary>
    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        // Set on every DataContext change so that a newly assigned view model also hides the
        // window instead of closing it.
        if (DataContext is SearchResultViewModel vm)
            vm.CloseAction = HideAndSaveLocation;
    }

    /// <summary>Fenster verstecken und, falls sichtbar, vorher die Lage schreiben.</summary>
    private void HideAndSaveLocation()
    {
        // A hidden window is not saved again, so repeated hide calls keep the position from when
        // it was last visible.
        if (IsVisible)
            WindowPositionManager.Current.UpdateAndSave(this);
        Hide();
    }

    /// <summary>Schaltflächenleiste: „Schließen“. Als handled markieren und Close-Command auslösen.</summary>
    private void OnChromeCloseRequested(object? sender, RoutedEventArgs e)
    {
        // Marked handled so the event is not processed further; closing goes through the view
        // model's command instead.
        e.Handled = true;
        if (DataContext is SearchResultViewModel vm)
            vm.CloseCommand.Execute(null);
        else
            HideAndSaveLocation();   // Fallback
    }

    // ==========================================================
    //  Fenstergröße: F11, Doppelklick auf die Titelleiste, Schaltfläche
    // ==========================================================

    /// <summary>Doppelklick auf die Titelleiste schaltet zwischen maximiert und normal um.</summary>
    private void OnTitleBarDoubleTapped(object? sender, RoutedEventArgs e) => ToggleFullScreen();

    /// <summary>Schaltfläche in der Schaltflächenleiste.</summary>
    private void OnToggleFullScreen(object? sender, RoutedEventArgs e) => ToggleFullScreen();

    /// <summary>F11 (Fenster im Fokus).</summary>
    private void OnWindowKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key != Key.F11) return;
        e.Handled = true;
        ToggleFullScreen();
    }

    /// <summary>
    /// Eingabetaste im Suchfeld: Suche starten.
    /// </summary>
    private void OnSearchKeyDown(object? sender, KeyEventArgs e)
    {
        // Only Enter starts a search; all other keys reach the text box unchanged.
        if (e.Key != Key.Enter) return;
        e.Handled = true;
        if (DataContext is SearchResultViewModel vm)
            vm.StartSearchCommand.Execute(null);
    }

    /// <summary>Zwischen maximiert und normal umschalten; anschließend ViewModel und Lage aktualisieren.</summary>
    private void ToggleFullScreen()
    {
        WindowState = WindowState == WindowState.Maximized
            ? WindowState.Normal
            : WindowState.Maximized;

        // Keeps the view model's flag in step with the window after each toggle.
        if (DataContext is SearchResultViewModel vm)
            vm.IsFullScreen = WindowState == WindowState.Maximized;

        // When maximizing, save at once; when returning to normal, the save is queued at
        // background priority so it runs after the state change has been applied, not while the
        // window is still maximized.
        if (WindowState == WindowState.Maximized)
        {
            WindowPositionManager.Current.UpdateAndSave(this);
        }
        else
        {
            // Lage erst nach dem Zustandswechsel sichern.
            Dispatcher.UIThread.Post(() => WindowPositionManager.Current.UpdateAndSave(this),
                DispatcherPriority.Background);
        }
    }
}
