/*
 * A reusable control for a tile list of checkable items. It exposes styled properties for the
 * items, a summary text, check-all and uncheck-all commands, and an expand state. Callers bind to
 * these, and the markup loaded in InitializeComponent reads them through the registered
 * properties. The toggle handler flips IsExpanded on each call.
 */
using System.Collections;
using System.Windows.Input;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Interactivity;
using Avalonia.Controls.Primitives;

namespace DorsaTia.App.Views.Pois;

public partial class PoiCheckTilesView : UserControl
{
    /// <summary>
    /// The non-generic IEnumerable lets any collection be bound, and the value is null until set.
    /// </summary>
    public static readonly StyledProperty<IEnumerable?> ItemsSourceProperty =
        AvaloniaProperty.Register<PoiCheckTilesView, IEnumerable?>(nameof(ItemsSource));

    public static readonly StyledProperty<string?> SummaryProperty =
        AvaloniaProperty.Register<PoiCheckTilesView, string?>(nameof(Summary));

    public static readonly StyledProperty<ICommand?> CheckAllCommandProperty =
        AvaloniaProperty.Register<PoiCheckTilesView, ICommand?>(nameof(CheckAllCommand));

    public static readonly StyledProperty<ICommand?> UncheckAllCommandProperty =
        AvaloniaProperty.Register<PoiCheckTilesView, ICommand?>(nameof(UncheckAllCommand));

    /// <summary>
    /// The two expand flags start differently: the expand feature is off, but the content is
    /// expanded. A host that never sets either gets an expanded, non-collapsible view.
    /// </summary>
    public static readonly StyledProperty<bool> IsExpandEnabledProperty =
        AvaloniaProperty.Register<PoiCheckTilesView, bool>(nameof(IsExpandEnabled), false);

    public static readonly StyledProperty<bool> IsExpandedProperty =
        AvaloniaProperty.Register<PoiCheckTilesView, bool>(nameof(IsExpanded), true);

    public bool IsExpandEnabled
    {
        get => GetValue(IsExpandEnabledProperty);
        set => SetValue(IsExpandEnabledProperty, value);
    }

    public bool IsExpanded
    {
        get => GetValue(IsExpandedProperty);
        set => SetValue(IsExpandedProperty, value);
    }

    /// <summary>
    /// This handler does not check IsExpandEnabled. It flips the value through SetValue, so
    /// bindings on IsExpandedProperty see each change.
    /// </summary>
    private void OnToggleExpand(object? sender, RoutedEventArgs e)
    {
        IsExpanded = !IsExpanded;
    }

    public IEnumerable? ItemsSource
    {
        get => GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public string? Summary
    {
        get => GetValue(SummaryProperty);
        set => SetValue(SummaryProperty, value);
    }

    public ICommand? CheckAllCommand
    {
        get => GetValue(CheckAllCommandProperty);
        set => SetValue(CheckAllCommandProperty, value);
    }

    public ICommand? UncheckAllCommand
    {
        get => GetValue(UncheckAllCommandProperty);
        set => SetValue(UncheckAllCommandProperty, value);
    }

    public PoiCheckTilesView()
    {
        // The markup must load before the control is used, because its named parts and bindings
        // come from it.
        InitializeComponent();
    }

    /// <summary>
    /// AvaloniaXamlLoader.Load fills this existing instance from its paired axaml, rather than
    /// creating a new one.
    /// </summary>
    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
