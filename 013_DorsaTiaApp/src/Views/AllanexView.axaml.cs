/*
 * Shows the figure, dims it with a reason tooltip when locked, and forwards its clicks to the
 * hosting MainWindow, which it finds through the control's top level.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using DorsaTia.App.Localization;

namespace DorsaTia.App.Views;

public partial class AllanexView : UserControl
{
    public AllanexView()
    {
        InitializeComponent();
    }

    protected override void OnAttachedToVisualTree(Avalonia.VisualTreeAttachmentEventArgs e)
    {
        base.OnAttachedToVisualTree(e);
        // This runs here rather than in the constructor because the window is only reachable once
        // the control is attached; if it isn't found, nothing is called.
        Hauptfenster?.AllanexFigurInitialisieren();
    }

    private MainWindow? Hauptfenster => TopLevel.GetTopLevel(this) as MainWindow;

    public void Gesperrt(string? grund)
    {
        // A null reason means unlocked, which gives full opacity and the greeting tooltip.
        Figur.Opacity = grund == null ? 1.0 : 0.5;
        ToolTip.SetTip(Figur, grund ?? Loc.Instance["AbKoord_AllanexHello"]);
    }

    private void OnFigurClick(object? sender, RoutedEventArgs e)
        => Hauptfenster?.AllanexFigurGeklickt();

    private void OnOptionenClick(object? sender, RoutedEventArgs e)
        => Hauptfenster?.AllanexOptionenOeffnen();

    private void OnSchlafenClick(object? sender, RoutedEventArgs e)
        => Hauptfenster?.AllanexSchlafenLegen();
}
