/*
 * Hosts the routing-overlay tool window for a RoutingOverlaysViewModel. The constructor that takes
 * the view model gives it callbacks for closing, picking a colour, choosing an export file and
 * converting overlays to routes, so the view model can ask for dialogs without knowing the window.
 * A size handler switches a compact layout flag. Static helpers build a list entry bound to an
 * overlay's Pinsel brush and Name.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using DorsaTia.App.Localization;
using DorsaTia.App.Services.Routing;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views;

public partial class RoutingOverlaysWindow : DockableWindow
{
    public override string PersistanceName => "RoutingOverlaysView";

    /// <summary>
    /// Styled property, so markup can bind or style against it; it is updated from the window
    /// width.
    /// </summary>
    public static readonly StyledProperty<bool> IsTinyModeProperty =
        AvaloniaProperty.Register<RoutingOverlaysWindow, bool>(nameof(IsTinyMode));

    public bool IsTinyMode
    {
        get => GetValue(IsTinyModeProperty);
        set => SetValue(IsTinyModeProperty, value);
    }

    public RoutingOverlaysWindow()
    {
        InitializeComponent();
        PropertyChanged += (_, e) =>
        {
            // Recomputed on each resize: a width of 799 gives true, 800 gives false.
            if (e.Property == TopLevel.ClientSizeProperty || e.Property == Visual.BoundsProperty)
                IsTinyMode = Bounds.Width < 800;
        };
    }

    /// <summary>
    /// Chaining to this() sets up the components and the resize handler before the view model is
    /// attached.
    /// </summary>
    public RoutingOverlaysWindow(RoutingOverlaysViewModel vm) : this()
    {
        DataContext = vm;
        vm.CloseRequested = Close;
        vm.PickColor = WaehleFarbeAsync;
        vm.PickExportFile = WaehleZieldateiAsync;
        // If the owner is not a MainWindow, the conversion returns 0.
        vm.ConvertToRoutes = overlay => (Owner as MainWindow)?.WandleRoutingOverlayInRouten(overlay) ?? 0;
    }

    private async Task<string?> WaehleFarbeAsync(string bisher)
    {
        // Stays null if the palette closes without calling back, so the caller gets null on
        // cancel.
        string? gewaehlt = null;
        var fenster = new ColorPaletteWindow(bisher, hex => gewaehlt = hex);
        await fenster.ShowDialog(this);
        return gewaehlt;
    }

    private async Task<string?> WaehleZieldateiAsync(RoutingOverlay overlay)
    {
        var datei = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = Loc.Instance["Rt_Title_ExportOverlay"],
            SuggestedFileName = RoutingOverlayWriter.DateinameAus(overlay.Name, ".rov"),
            DefaultExtension = "rov",
            ShowOverwritePrompt = true,
            FileTypeChoices = new[]
            {
                new FilePickerFileType("RoutingOverlay") { Patterns = new[] { "*.rov" } }
            }
        });
        // Null when the picker is cancelled or the chosen file has no local path.
        return datei?.TryGetLocalPath();
    }

    private static Control ErstelleOverlayEintrag()
    {
        var farbe = new Border();
        farbe.Bind(Border.BackgroundProperty, new Binding("Pinsel"));

        var name = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(10, 0, 0, 0)
        };
        name.Bind(TextBlock.TextProperty, new Binding("Name"));

        // The 28-wide grid stacks the colour border under three 10-pixel dots placed by their
        // margins.
        var symbol = new Grid { Width = 28 };
        symbol.Children.Add(farbe);
        symbol.Children.Add(Punkt(Brushes.Red, new Thickness(0, 10, 10, 0)));
        symbol.Children.Add(Punkt(Brushes.Green, new Thickness(0, 0, 0, 10)));
        symbol.Children.Add(Punkt(Brushes.Blue, new Thickness(10, 10, 0, 0)));

        var eintrag = new StackPanel { Orientation = Orientation.Horizontal };
        eintrag.Children.Add(symbol);
        eintrag.Children.Add(name);
        return eintrag;
    }

    private static Ellipse Punkt(IBrush fuellung, Thickness rand) => new Ellipse
    {
        Width = 10,
        Height = 10,
        StrokeThickness = 1,
        Stroke = Brushes.White,
        Fill = fuellung,
        Margin = rand
    };
}
