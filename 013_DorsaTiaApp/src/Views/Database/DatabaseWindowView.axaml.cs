using System;
using Avalonia.Controls;
using DorsaTia.App.ViewModels.Database;

namespace DorsaTia.App.Views.Database;

/// <summary>
/// Dockbares Undock-Fenster für die Datenbank-Ansicht (ohne Map). Bettet ein
/// <see cref="DatabaseView"/> ein.
/// </summary>
public partial class DatabaseWindowView : DockableWindow
{
    /// <summary>
    /// Only one undock window exists at a time; ShowFor reuses it and OnClosed clears it.
    /// </summary>
    private static DatabaseWindowView? _current;

    private DatabaseViewModel? _vm;
    private bool _closingByDock;

    public override string PersistanceName => "DatabaseWindow";

    public DatabaseWindowView()
    {
        InitializeComponent();
        // Tells the embedded panel it lives in the separate window rather than the main window.
        Panel.IsUndockedInstance = true;
        Closed += OnClosed;
    }

    /// <summary>
    /// Erzeugt (falls nötig) das Fenster und holt es in den Vordergrund. Nimmt das
    /// View-Modell als Parameter, damit die Instanz kein <c>App.Current</c> braucht.
    /// </summary>
    public static void ShowFor(DatabaseViewModel vm, Window? owner)
    {
        if (_current is not null)
        {
            _current.Activate();
            return;
        }

        var win = new DatabaseWindowView { DataContext = vm, _vm = vm };
        _current = win;
        win.Show();
    }

    /// <summary>Schließt das Undock-Fenster, falls geöffnet.</summary>
    public static void CloseCurrent()
    {
        if (_current is { } win)
        {
            // Marks a close started by code, so OnClosed does not show the database view in the
            // main window again.
            win._closingByDock = true;
            win.Close();
        }
    }

    private void OnClosed(object? sender, EventArgs e)
    {
        _current = null;

        Dock.Dock();

        if (_vm is null)
        {
            return;
        }

        // Only a manual close while still undocked returns the view to the main window.
        if (!_closingByDock && _vm.IsUndocked)
        {
            _vm.IsUndocked = false;
            _vm.Main.ShowDatabaseView();
        }
    }
}
