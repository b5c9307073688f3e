using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using DorsaTia.App.Controls;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views;

/// <summary>
/// Einrichtungs-Assistent für den Offline-Ausbau. „Schließen" fragt bei einem
/// laufenden Vorgang nach, bevor abgebrochen wird.
/// </summary>
public partial class OfflineSetupWindow : Window
{
    private readonly OfflineSetupViewModel _vm;
    /// <summary>
    /// Set only when the close comes from the view model or is accepted by it, so the Closing
    /// handler does not cancel the work.
    /// </summary>
    private bool _darfSchliessen;

    private static OfflineSetupWindow? _current;

    /// <summary>
    /// Das schon offene Einrichtungs-Fenster nach vorn holen — true, wenn schon
    /// eins offen war.
    /// </summary>
    public static bool ActivateExisting()
    {
        if (_current == null) return false;
        _current.Activate();
        return true;
    }

    /// <summary>
    /// Öffnet den Verwalter über dem Assistenten; wird vom Aufrufer gesetzt.
    /// </summary>
    public Action<Window>? OpenManager { get; set; }

    public OfflineSetupWindow()
    {
        InitializeComponent();
        Opened += OnWindowOpened;
        Closed += OnWindowClosed;
        KeyDown += OnWindowKeyDown;
    }

    public OfflineSetupWindow(OfflineSetupViewModel vm) : this()
    {
        _vm = vm;
        DataContext = vm;
        vm.CloseRequested += () =>
        {
            _darfSchliessen = true;
            Close();
        };
        vm.OpenManagerRequested += () => OpenManager?.Invoke(this);
        // Schließen, das nicht vom ViewModel angestoßen wurde, bricht Offenes ab.
        Closing += (_, _) =>
        {
            // Every other close, whether by the system or the window manager, cancels the pending
            // work.
            if (!_darfSchliessen) _vm?.CancelPending();
        };
    }

    private void OnWindowOpened(object? sender, EventArgs e)
    {
        _current = this;
        // Posted at background priority so it runs after the first layout, once the window has a
        // screen and a width.
        Dispatcher.UIThread.Post(BegrenzeBreite, DispatcherPriority.Background);
    }

    private void OnWindowClosed(object? sender, EventArgs e)
    {
        if (_current == this) _current = null;
    }

    /// <summary>
    /// Fensterbreite auf die Arbeitsfläche begrenzen — sonst schneiden lange Texte
    /// die Knöpfe rechts ab.
    /// </summary>
    private void BegrenzeBreite()
    {
        try
        {
            var screen = Screens.ScreenFromWindow(this) ?? Screens.Primary;
            if (screen == null) return;
            var wa = screen.WorkingArea;
            // A 40-unit margin is kept. For example, 1280 logical units allow 1240.
            var maxLogical = wa.Width / screen.Scaling - 40;
            // Below 300 the width is left alone, and MaxWidth never drops under 300.
            if (maxLogical > 300 && maxLogical < Width) Width = maxLogical;
            MaxWidth = Math.Max(300, maxLogical);
        }
        catch { }
    }

    // „Schließen" = dasselbe wie das Kreuz: mit Abfrage bei laufendem Vorgang.
    private void OnChromeCloseRequested(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        e.Handled = true;
        SchliessenWieKreuz();
    }

    private async void SchliessenWieKreuz()
    {
        if (_vm == null)
        {
            Close();
            return;
        }
        // While work is running, only the confirmed answer is passed on. The window is not closed
        // here; it closes when the view model raises CloseRequested.
        if (_vm.IsRunning)
        {
            if (await MessageBox.ConfirmAsync(this,
                    Loc.Instance["Setup_ConfirmCancel"],
                    Loc.Instance["Setup_Title"],
                    MessageBoxIcon.Warning))
                _vm.HandleCloseButton();
            return;
        }
        // The view model decides whether the window may close now.
        if (_vm.HandleCloseButton())
        {
            _darfSchliessen = true;
            Close();
        }
    }

    // Esc bzw. Cmd+W schließen wie das Kreuz.
    private void OnWindowKeyDown(object? sender, KeyEventArgs e)
    {
        // Meta is the Command key on macOS.
        if (e.Key == Key.Escape || (e.Key == Key.W && e.KeyModifiers.HasFlag(KeyModifiers.Meta)))
        {
            e.Handled = true;
            SchliessenWieKreuz();
        }
    }
}
