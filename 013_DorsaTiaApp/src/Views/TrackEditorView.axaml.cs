using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;

using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views;

/// <summary>
/// Eingebettete Track-Bearbeitungsmaske mit Escape-Key-Handling.
/// </summary>
public partial class TrackEditorView : UserControl
{
    /// <summary>Wurzel des visuellen Baums, an der der Escape-Handler hängt (zum Abmelden).</summary>
    private InputElement? _wurzel;

    public TrackEditorView()
    {
        InitializeComponent();

        // Tunnel routing lets the Alt state be recorded before the button runs its own click
        // handling, so the view model sees the modifier when the command executes.
        hoehenKnoepfe.AddHandler(PointerPressedEvent,
            OnHoehenKnopfGedrueckt, RoutingStrategies.Tunnel);

        // Tunnel routing sees the press before the TextBox takes focus and marks the event
        // handled, which would hide it from a bubbling handler.
        listViewTrackPoints.AddHandler(PointerPressedEvent,
            OnTrackPunktZellePointerPressed, RoutingStrategies.Tunnel);
    }

    /// <summary>
    /// Klick auf einen Höhen-Button: merkt im TrackEditorViewModel, ob dabei Alt gedrückt war.
    /// </summary>
    private void OnHoehenKnopfGedrueckt(object? sender, PointerPressedEventArgs e)
    {
        if (DataContext is not TrackEditorViewModel vm)
        {
            return;
        }
        vm.IstAltGedrueckt = e.KeyModifiers.HasFlag(KeyModifiers.Alt);
    }

    /// <summary>
    /// Per-cell Punkt-Auswahl: Linksklick in eine TextBox einer Trackpunkt-Zeile
    /// schaltet nur diesen einen Punkt um (VM: IsSelected-Toggle).
    /// </summary>
    private void OnTrackPunktZellePointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (!e.GetCurrentPoint(listViewTrackPoints).Properties.IsLeftButtonPressed)
        {
            return;
        }

        // Quelle muss innerhalb einer TextBox der Zeile liegen.
        if (e.Source is not Visual source)
        {
            return;
        }
        // Clicks outside a TextBox, such as on row padding, are left to the ListBox's normal
        // selection.
        if (source.FindAncestorOfType<TextBox>(includeSelf: true) is null)
        {
            return;
        }

        ListBoxItem? item = source.FindAncestorOfType<ListBoxItem>(includeSelf: true);
        if (item?.DataContext is not EditTrackPointViewModel punkt)
        {
            return;
        }

        // Only this one point is toggled; other selected points keep their state, and the event is
        // not marked handled, so the TextBox still gets focus.
        punkt.IsSelected = !punkt.IsSelected;
    }

    private void OnSliderPositionValueChanged(object? sender,
        Avalonia.Controls.Primitives.RangeBaseValueChangedEventArgs e)
    {
        // The slider value is rounded to the nearest index; values outside 0 to ItemCount - 1,
        // including any value when the list is empty, are ignored.
        int slider = (int)Math.Round(e.NewValue);
        if (slider < 0 || slider >= listViewTrackPoints.ItemCount)
        {
            return;
        }
        listViewTrackPoints.ScrollIntoView(slider);
    }

    /// <summary>
    /// Beim Anhaengen Escape-Handler direkt am Wurzel-Element (TopLevel) registrieren.
    /// </summary>
    protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
    {
        base.OnAttachedToVisualTree(e);

        // The handler sits on the root so Escape is caught even when focus is outside this view;
        // the root is kept so the same element can be unhooked on detach.
        if (e.Root is InputElement wurzel)
        {
            _wurzel = wurzel;
            wurzel.AddHandler(KeyDownEvent, OnWurzelKeyDown, RoutingStrategies.Bubble);
        }
    }

    protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
    {
        // Removing the handler on detach stops a detached view from reacting to Escape and keeps
        // the root from holding a reference to it.
        _wurzel?.RemoveHandler(KeyDownEvent, OnWurzelKeyDown);
        _wurzel = null;
        base.OnDetachedFromVisualTree(e);
    }

    /// <summary>Escape am Wurzel-Element: nur reagieren wenn diese View sichtbar ist.</summary>
    private void OnWurzelKeyDown(object? sender, KeyEventArgs e)
    {
        // Escape already handled by an inner control, such as a closing dropdown, must not also
        // close the editor.
        if (e.Handled || e.Key != Key.Escape)
        {
            return;
        }
        if (!IsEffectivelyVisible)
        {
            return;
        }

        // Both the visual tree and the view model must say the editor is shown, because the view
        // can stay attached while hidden.
        if (DataContext is not TrackEditorViewModel vm || !vm.IsVisible)
        {
            return;
        }

        vm.CloseCommand.Execute(null);
        e.Handled = true;
    }

    /// <summary>Wandelt den bearbeiteten Track in eine Route.</summary>
    private void OnConvertTrackToRouteClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not TrackEditorViewModel)
        {
            return;
        }
        // The conversion command lives on the main window's view model, not on the editor's own.
        if (TopLevel.GetTopLevel(this)?.DataContext is MainWindowViewModel mvm)
        {
            mvm.ConvertTrackToRouteCommand.Execute(null);
        }
    }

    /// <summary>
    /// Berechnet die Höhe des aktuellen Tracks neu und meldet, wenn keine Daten gefunden wurden.
    /// </summary>
    private async void OnRecalcElevationClick(object? sender, RoutedEventArgs e)
    {
        TopLevel? top = TopLevel.GetTopLevel(this);
        if (top?.DataContext is not MainWindowViewModel mvm)
        {
            return;
        }
        if (mvm.CurrentItem is null)
        {
            return;
        }

        // A result of 0 means no elevation values were added; only then is a warning shown.
        int hinzugefuegt = await mvm.CalculateElevationForCurrentAsync();
        if (hinzugefuegt == 0)
        {
            // If the top level is not a Window, the owner passed is null.
            await MessageBox.ShowAsync(top as Window,
                Loc.Instance["Elev_NoData"],
                Loc.Instance["MapCtx_CalculateElevation"],
                MessageBoxIcon.Warning);
        }
    }
}
