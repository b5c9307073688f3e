/*
 * Detachable editor window bound to the main view model; closing it docks it back and reports the
 * closure to that model.
 */
using Avalonia.Controls;
using DorsaTia.App.Localization;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views;

public partial class EditorWindow : DockableWindow
{
    private readonly MainWindowViewModel _vm;

    public override string PersistanceName => "EditorWindow";

    public EditorWindow()
    {
        InitializeComponent();
        Closed += OnClosed;
    }

    public EditorWindow(MainWindowViewModel vm) : this()
    {
        _vm = vm;
        DataContext = vm;
    }

    private void OnClosed(object? sender, System.EventArgs e)
    {
        Dock.Dock();
        // _vm stays null when the parameterless constructor is used, so the callback is skipped in
        // that case.
        _vm?.AbgedocktesEditorFensterGeschlossen();
    }
}
