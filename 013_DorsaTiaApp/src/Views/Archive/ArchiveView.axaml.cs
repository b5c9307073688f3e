using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using System.Diagnostics.CodeAnalysis;
using DorsaTia.App.Converters;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views.Archive;

/// <summary>
/// UI-Sicht für das Archiv-Panel: Dateibaum des Archiv-Roots.
/// </summary>
public partial class ArchiveView : UserControl
{
    /// <summary>Wird ausgelöst, wenn ein Archiv-Item per Doppelklick (Desktop) oder Tap (mobil) aktiviert wird.</summary>
    [SuppressMessage("Aufrufen", "AXN0018:Class member is not NameScoped and doesn't have EventArgs", Justification = "<Ausstehend>")]
    public event Action? ItemActivated;

    /// <summary>Initialisiert das Archiv-View und lädt seine XAML-Ressourcen.</summary>
    public ArchiveView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The TreeView raises this for any double tap inside it; the activated item is not passed, so
    /// subscribers read the selection.
    /// </summary>
    private void OnArchiveDoubleTapped(object? sender, TappedEventArgs e)
    {
        ItemActivated?.Invoke();
    }

    /// <summary>
    /// Wird aufgerufen, wenn ein Drag-Vorgang den Archiv-Baum überfliegt.
    /// </summary>
    [SuppressMessage("Aufrufen", "AXN0018:Class member is not NameScoped and doesn't have EventArgs", Justification = "<Ausstehend>")]
    public event Action<DragEventArgs>? ZiehtUeberDenBaum;

    /// <summary>
    /// Wird aufgerufen, wenn eine Datei auf dem Archiv-Baum abgelegt wird (Drop).
    /// </summary>
    [SuppressMessage("Aufrufen", "AXN0018:Class member is not NameScoped and doesn't have EventArgs", Justification = "<Ausstehend>")]
    public event Action<DragEventArgs>? AufDemBaumAbgelegt;

    /// <summary>
    /// Wird aufgerufen, wenn ein Knoten im Archiv-Baum mit der Maus gezogen wird.
    /// </summary>
    [SuppressMessage("Aufrufen", "AXN0018:Class member is not NameScoped and doesn't have EventArgs", Justification = "<Ausstehend>")]
    public event Action<ArchiveItemViewModel, PointerPressedEventArgs>? KnotenWirdGezogen;

    /// <summary>
    /// Drop acceptance is decided by subscribers; with none attached, the drag effects stay
    /// unchanged.
    /// </summary>
    private void OnArchivDragOver(object? sender, DragEventArgs e)
    {
        ZiehtUeberDenBaum?.Invoke(e);
    }

    private void OnArchivDrop(object? sender, DragEventArgs e)
    {
        AufDemBaumAbgelegt?.Invoke(e);
    }

    /// <summary>
    /// Handler für PointerPressed auf ein Archiv-Element.
    /// Startet den Drag-Vorgang.
    /// </summary>
    private void OnArchiveItemDragStart(object? sender, PointerPressedEventArgs e)
    {
        // Only a left-button press may start a drag, so a right-click for a context menu or a
        // middle-click never reaches KnotenWirdGezogen.
        if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
        {
            return;
        }

        // The handler sits on the row template, so DataContext is the tree node; anything else,
        // such as a press outside a bound row, is ignored.
        if (sender is not Control control ||
            control.DataContext is not ArchiveItemViewModel archiveItem)
        {
            return;
        }

        // The original event args are forwarded because starting the drag later needs the press
        // event.
        KnotenWirdGezogen?.Invoke(archiveItem, e);
    }
}
