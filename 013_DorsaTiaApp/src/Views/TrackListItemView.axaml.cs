/*
 * Turns a double-tap on a track list row into a call on the main window's view model, ignoring
 * taps that land on a button inside the row.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views;

public partial class TrackListItemView : UserControl
{
    public TrackListItemView()
    {
        InitializeComponent();
    }

    private void OnRowDoubleTapped(object? sender, TappedEventArgs e)
    {
        // A double-tap on a button, or on anything inside one, is left to that button so the row
        // action does not fire as well.
        if (e.Source is Visual source && source.FindAncestorOfType<Button>(includeSelf: true) is not null)
        {
            return;
        }

        if (VisualAncestor.FindAncestorOfType<ListBox>(this)?.DataContext is not MainWindowViewModel main)
        {
            return;
        }

        // The event is marked handled only once the main view model is found; otherwise it keeps
        // bubbling.
        e.Handled = true;
        main.OnTrackRowDoubleClicked();
    }
}
