using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using DorsaTia.App.ViewModels;
using DorsaTia.Core;

namespace DorsaTia.App.Views;

/// <summary>
/// Gemeinsamer Offline-Dialog.
/// Code-behind ausschließlich für Plattform-Mechanik: Fensterbreite auf den Monitor begrenzen, Zeilenklick,
/// Schließen und Tastenkürzel an das ViewModel weiterreichen.
/// </summary>
public partial class SharedOfflineWindow : Window
{
    private readonly SharedOfflineViewModel? _vm;

    // Erlaubt das echte Schließen, nachdem das ViewModel zugestimmt hat.
    private bool _darfSchliessen;

    /// <summary>Konstruktor ohne ViewModel.</summary>
    public SharedOfflineWindow()
    {
        InitializeComponent();

        // Posting at background priority runs the width check after opening and layout have
        // finished, when the screen and the final width are known.
        Opened += (_, _) => Dispatcher.UIThread.Post(BegrenzeBreite, DispatcherPriority.Background);
    }

    /// <summary>
    /// Echter Aufruf: zeigt den Dialog mit den Daten des ViewModels und begrenzt die Breite auf den Bildschirm.
    /// </summary>
    public SharedOfflineWindow(SharedOfflineViewModel vm)
    {
        InitializeComponent();
        _vm = vm;
        DataContext = vm;

        // Same deferred width check as the parameterless constructor.
        Opened += (_, _) => Dispatcher.UIThread.Post(BegrenzeBreite, DispatcherPriority.Background);

        // Closing also fires for the Close() issued by the chrome button. The flag keeps the view
        // model from being asked a second time once it has agreed.
        Closing += (_, e) =>
        {
            if (_darfSchliessen) return;
            // Any other close, such as the system shortcut, is cancelled unless the view model
            // allows it.
            if (!vm.HandleCloseButton())
                e.Cancel = true;
        };

        // Cmd+W: Dialog abbrechen.
        KeyDown += (_, e) =>
        {
            // Meta is the Command key on macOS. The shortcut only cancels through the view model
            // and does not close the window directly.
            if (e.Key == Key.W && e.KeyModifiers.HasFlag(KeyModifiers.Meta))
            {
                e.Handled = true;
                vm.CancelCommand.Execute(null);
            }
        };
    }

    /// <summary>
    /// Hält die Fensterbreite innerhalb des Arbeitsbereichs des Monitors (abzüglich 40, mindestens 400).
    /// </summary>
    private void BegrenzeBreite()
    {
        try
        {
            var monitor = Screens.ScreenFromWindow(this) ?? Screens.Primary;
            if (monitor is null) return;
            // For example, a working area 2880 pixels wide at scaling 2 gives 1440 - 40 = 1400
            // usable units.
            var nutzbar = monitor.WorkingArea.Width / monitor.Scaling - 40;
            // The window only shrinks, and only if the usable width exceeds 400. A NaN width never
            // changes it.
            if (nutzbar > 400 && (double.IsNaN(nutzbar) ? false : nutzbar < Width))
                Width = nutzbar;
            // Even on very small screens the maximum stays at least 400.
            MaxWidth = Math.Max(400, nutzbar);
        }
        catch
        {
            // Begrenzung ist nur Komfort.
        }
    }

    /// <summary>Klick auf eine Zeile: wählt die Zeile im ViewModel aus.</summary>
    private void OnRowPressed(object? sender, PointerPressedEventArgs e)
    {
        // Each row control carries its row view model in Tag. Other senders are ignored.
        var row = (sender as Avalonia.Controls.Control)?.Tag as SharedOfflineRowViewModel;
        if (row is not null)
            _vm?.SelectRow(row);
    }

    /// <summary>
    /// X-Schließknopf des Fensterchromes: fragt das ViewModel; erlaubt es das Schließen, wird das Fenster geschlossen.
    /// </summary>
    private void OnChromeCloseRequested(object? sender, RoutedEventArgs e)
    {
        e.Handled = true;
        // Without a view model the window closes unconditionally.
        if (_vm is null || _vm.HandleCloseButton())
        {
            _darfSchliessen = true;
            Close();
        }
    }
}
