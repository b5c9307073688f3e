using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;
using System.Linq;
using Avalonia.VisualTree;
using Avalonia.Markup.Xaml;

namespace DorsaTia.App.Views;

/// <summary>
/// Popup to pick a candidate route and whether it goes before or after the target.
/// Choosing one, leaving the popup with the pointer, or closing it dismisses it.
/// </summary>
public partial class SelectRouteView : Window
{
    /// <summary>
    /// Rounds to whole seconds before formatting, so 83.6 s shows as "00:01:24" rather than
    /// "00:01:23.6000000"; a null duration shows as an empty string.
    /// </summary>
    public static readonly IValueConverter DauerWieWpf = new FuncValueConverter<TimeSpan?, string?>(span =>
    {
        if (span == null) return string.Empty;
        return TimeSpan.FromSeconds(Math.Round(span.Value.TotalSeconds)).ToString();
    });

    /// <summary>The candidate the user picked, or <c>null</c> if the popup was dismissed.</summary>
    public RouteItemViewModel? ChosenRoute { get; private set; }

    /// <summary>True when the chosen route should go in <i>before</i> the target; false = appended.</summary>
    public bool InsertBefore { get; private set; }

    private bool _schliesst;

    public SelectRouteView()
    {
        InitializeComponent();
        // Also set when something else closes the window, so a later pointer exit or click does
        // not call Close again.
        Closing += (_, _) => _schliesst = true;
    }

    private void OnCloseClick(object? sender, RoutedEventArgs e) => Schliessen();

    public SelectRouteView(IEnumerable<RouteItemViewModel> candidates) : this()
    {
        var list = this.FindControl<ListBox>("RouteList");
        if (list != null) list.ItemsSource = new List<RouteItemViewModel>(candidates);
    }

    private void OnInsertBeforeClick(object? sender, RoutedEventArgs e)
        => Choose(sender, true);

    private void OnAppendClick(object? sender, RoutedEventArgs e)
        => Choose(sender, false);

    private void Choose(object? sender, bool insertBefore)
    {
        // The row's buttons carry their item in Tag; a click from anything else leaves the choice
        // unset.
        if (sender is not Button { Tag: RouteItemViewModel routeItemViewModel }) return;
        ChosenRoute = routeItemViewModel;
        InsertBefore = insertBefore;
        Schliessen();
    }

    private void OnPointerExited(object? sender, PointerEventArgs e)
    {
        // An open tooltip can make the pointer count as leaving the window, which would otherwise
        // dismiss the popup while a button hint is showing.
        if (IstEineQuickInfoOffen())
        {
            return;
        }

        Schliessen();
    }

    private bool IstEineQuickInfoOffen()
    {
        return this.GetVisualDescendants().OfType<Control>().Any(ToolTip.GetIsOpen);
    }

    private void Schliessen()
    {
        // Guards against a second Close when several dismiss paths fire together.
        if (_schliesst)
        {
            return;
        }

        _schliesst = true;
        Close();
    }
}
