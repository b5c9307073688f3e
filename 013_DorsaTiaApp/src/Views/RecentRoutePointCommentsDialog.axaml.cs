/*
 * Shows the recently used route-point comments from the settings in a modal list where the user
 * can take one over, remove one or clear them all. Fuellen binds a list to the ListBox, toggles
 * the empty hint and then calls KnoepfeNachziehen, so every refill and selection change ends with
 * updated button states. Selected becomes non-null only through Uebernehmen; ShowAsync reads it
 * after the dialog has closed.
 */
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Interactivity;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.Core.Services;

namespace DorsaTia.App.Views;

/// <summary>
/// Bietet die zuletzt verwendeten Kommentare für Routenpunkte aus den Einstellungen zur Wahl an.
/// Einträge lassen sich übernehmen, einzeln entfernen oder alle löschen.
/// </summary>
public partial class RecentRoutePointCommentsDialog : Window
{
    private readonly ISettingsService? _settings;

    public string? Selected { get; private set; }

    public RecentRoutePointCommentsDialog() => InitializeComponent();

    public RecentRoutePointCommentsDialog(ISettingsService settings) : this()
    {
        _settings = settings;
        Title = Loc.Instance["Re_CommentRecentTitle"];
        // Runs after InitializeComponent from the chained constructor, so the named controls
        // already exist when the list is filled.
        Fuellen(RecentRoutePointComments.Read(settings));
    }

    /// <summary>
    /// Öffnet den Dialog und liefert den angeklickten Kommentartext (oder null bei Abbrechen).
    /// </summary>
    public static async System.Threading.Tasks.Task<string?> ShowAsync(Window? owner, ISettingsService settings)
    {
        var dialog = new RecentRoutePointCommentsDialog(settings);
        // Awaits until Close is called, so Selected is only read once the dialog has ended.
        await dialog.ShowDialog(owner!);
        return dialog.Selected;
    }

    private void Fuellen(List<string> eintraege)
    {
        if (CommentList is { } liste)
        {
            liste.ItemsSource = eintraege;
            // Preselecting the first entry enables the Use and Remove buttons right away; with
            // three entries, index 0 is marked.
            if (eintraege.Count > 0)
                liste.SelectedIndex = 0;
        }

        if (EmptyHint is { } leerHinweis)
            leerHinweis.IsVisible = eintraege.Count == 0;

        KnoepfeNachziehen();
    }

    private string? Markiert() => (CommentList as ListBox)?.SelectedItem as string;

    private void KnoepfeNachziehen()
    {
        var hatAuswahl = Markiert() is not null;
        // Remove all depends only on the item count, so it stays enabled even when nothing is
        // selected.
        var hatEintraege = CommentList is ListBox { ItemCount: > 0 };

        if (UseButton is { } uebernehmen)
            uebernehmen.IsEnabled = hatAuswahl;
        if (RemoveButton is { } entfernen)
            entfernen.IsEnabled = hatAuswahl;
        if (RemoveAllButton is { } alleEntfernen)
            alleEntfernen.IsEnabled = hatEintraege;
    }

    private void OnSelectionChanged(object? sender, SelectionChangedEventArgs e) => KnoepfeNachziehen();

    private void OnListDoubleTapped(object? sender, Avalonia.Input.TappedEventArgs e) => Uebernehmen();

    private void OnUseClick(object? sender, RoutedEventArgs e) => Uebernehmen();

    private void OnRemoveClick(object? sender, RoutedEventArgs e)
    {
        if (Markiert() is not { } eintrag)
            return;

        RecentRoutePointComments.Remove(_settings!, eintrag);
        // Re-reads from the settings instead of editing the bound list, so the view matches the
        // stored state and the selection jumps back to the first entry.
        Fuellen(RecentRoutePointComments.Read(_settings!));
    }

    private void OnRemoveAllClick(object? sender, RoutedEventArgs e)
    {
        RecentRoutePointComments.Clear(_settings!);
        // An empty list shows the hint and disables all three buttons.
        Fuellen(new List<string>());
    }

    private void OnCancelClick(object? sender, RoutedEventArgs e)
    {
        Selected = null;
        Close();
    }

    private void Uebernehmen()
    {
        // A double-tap with nothing selected leaves the dialog open.
        if (Markiert() is not { } eintrag)
            return;

        Selected = eintrag;
        Close();
    }
}
