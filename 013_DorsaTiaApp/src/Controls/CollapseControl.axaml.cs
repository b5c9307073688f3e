/*
 * A user control with collapse and expand buttons in either a vertical or a horizontal layout.
 * Changes to Orientation or IsCollapsed, whether from a binding or from the buttons, pass through
 * OnPropertyChanged to UpdateVisualState. UpdateVisualState shows only the grid for the current
 * orientation and the one button that matches the state. Button clicks go through SetCollapsed,
 * which writes IsCollapsed and raises Toggled.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;

namespace DorsaTia.App.Controls;

public partial class CollapseControl : UserControl
{
    public static readonly StyledProperty<Orientation> OrientationProperty =
        AvaloniaProperty.Register<CollapseControl, Orientation>(nameof(Orientation), Orientation.Vertical);

    /// <summary>
    /// Binds two-way by default, so a collapse made with the buttons flows back to the bound
    /// source.
    /// </summary>
    public static readonly StyledProperty<bool> IsCollapsedProperty =
        AvaloniaProperty.Register<CollapseControl, bool>(nameof(IsCollapsed), defaultBindingMode: BindingMode.TwoWay);

    public Orientation Orientation
    {
        get => GetValue(OrientationProperty);
        set => SetValue(OrientationProperty, value);
    }

    public bool IsCollapsed
    {
        get => GetValue(IsCollapsedProperty);
        set => SetValue(IsCollapsedProperty, value);
    }

    public event EventHandler<bool>? Toggled;

    public CollapseControl()
    {
        InitializeComponent();
        // Syncs the buttons with the default values, because no property change fires for
        // defaults.
        UpdateVisualState();
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        if (change.Property == OrientationProperty || change.Property == IsCollapsedProperty)
        {
            UpdateVisualState();
        }
    }

    private void OnCollapseClick(object? sender, RoutedEventArgs e)
        => SetCollapsed(true);

    private void OnExpandClick(object? sender, RoutedEventArgs e)
        => SetCollapsed(false);

    private void SetCollapsed(bool collapsed)
    {
        // Toggled is still raised when the state is unchanged, so handlers hear every click while
        // IsCollapsed is left as is.
        if (IsCollapsed == collapsed)
        {
            Toggled?.Invoke(this, collapsed);
            return;
        }

        IsCollapsed = collapsed;
        Toggled?.Invoke(this, collapsed);
    }

    /// <summary>
    /// The host calls this after the column beside the control was resized by a splitter drag: the
    /// buttons are brought in line with the state and the control is laid out again, so it sits at
    /// the new edge of the expanded column.
    /// </summary>
    public void RecalcExpandedWidth()
    {
        UpdateVisualState();
        InvalidateMeasure();
        InvalidateArrange();
    }

    private void UpdateVisualState()
    {
        // Example: Horizontal and collapsed shows HorizontalGrid, with only HExpandButton visible.
        var isVertical = Orientation == Orientation.Vertical;

        VerticalGrid.IsVisible = isVertical;
        HorizontalGrid.IsVisible = !isVertical;

        VCollapseButton.IsVisible = isVertical && !IsCollapsed;
        VExpandButton.IsVisible = isVertical && IsCollapsed;

        HCollapseButton.IsVisible = !isVertical && !IsCollapsed;
        HExpandButton.IsVisible = !isVertical && IsCollapsed;
    }
}
