using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using DorsaTia.App.Localization;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views;

public partial class MainWindow : Window
{
    // Sort option label: the bound key is localized with the "Sort_" prefix and right-aligned.
    private static readonly FuncDataTemplate<object> SortOptionTemplate = new((_, _) =>
    {
        // Stretch plus right text alignment lets the label fill the item width, so text is
        // right-aligned against the item edge rather than the box shrinking to its content.
        var textBlock = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            TextAlignment = TextAlignment.Right
        };
        // No Path is set, so the binding uses the item itself as the key passed to the converter.
        textBlock.Bind(TextBlock.TextProperty, new Binding
        {
            Converter = LocKeyConverter.Instance,
            ConverterParameter = "Sort_"
        });
        return textBlock;
    });

    public MainWindow()
    {
        InitializeComponent();

        // The track and route rows are built by their row builders, which give every row its
        // context menu; the builders read the window from the template's root object.
        var zeilenDienste = new ZeilenDienste(this);
        TrackListBox.ItemTemplate = new FuncDataTemplate<RouteItemViewModel>((_, _) => (Control)TrackRowTemplate.Build(zeilenDienste), true);
        RouteListBox.ItemTemplate = new FuncDataTemplate<RouteItemViewModel>((_, _) => BuildRouteListItem(zeilenDienste), true);

        // Text changes can fire inside the DataGrid's own collection processing,
        // causing reentrant change notifications. Defer the filter refresh
        // to the next dispatcher tick to break the chain.
        AddHandler(TextBox.TextChangedEvent, (_, _) =>
        {
            // Runs even when the DataContext is not the main view model; the check then skips the
            // refresh.
            Dispatcher.UIThread.Post(() =>
            {
                if (DataContext is MainWindowViewModel vm)
                    vm.TrackList.RefreshFilter();
            });
        }, RoutingStrategies.Bubble);
    }

    /// <summary>The services a row builder asks of its template: the window as the root object.</summary>
    private sealed class ZeilenDienste(MainWindow fenster) : System.IServiceProvider, Avalonia.Markup.Xaml.IRootObjectProvider
    {
        public object RootObject => fenster;
        public object IntermediateRootObject => fenster;
        public object? GetService(System.Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;
    }
}
