/*
 * Reusable chip control whose styled properties supply the title, tooltips, button visibility
 * flags and title colour to its XAML, and whose click handlers re-raise clicks as TitleClicked,
 * EditClicked and RefreshClicked. SetzeKartenliste lets the host attach a context menu it built to
 * the title button.
 */
using System;
using Avalonia.Controls;
using Avalonia;
using Avalonia.Interactivity;
using Avalonia.Media;

namespace DorsaTia.App.Views;

public partial class MapModeChipView : UserControl
{
    /// <summary>
    /// Nullable and registered without a default, so the title stays null until it is set or bound.
    /// </summary>
    public static readonly StyledProperty<string?> TitleProperty =
        AvaloniaProperty.Register<MapModeChipView, string?>(nameof(Title));
    public string? Title
    {
        get => GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public static readonly StyledProperty<string?> TitleTipProperty =
        AvaloniaProperty.Register<MapModeChipView, string?>(nameof(TitleTip));
    public string? TitleTip
    {
        get => GetValue(TitleTipProperty);
        set => SetValue(TitleTipProperty, value);
    }

    public static readonly StyledProperty<string?> EditTipProperty =
        AvaloniaProperty.Register<MapModeChipView, string?>(nameof(EditTip));
    public string? EditTip
    {
        get => GetValue(EditTipProperty);
        set => SetValue(EditTipProperty, value);
    }

    public static readonly StyledProperty<string?> RefreshTipProperty =
        AvaloniaProperty.Register<MapModeChipView, string?>(nameof(RefreshTip));
    public string? RefreshTip
    {
        get => GetValue(RefreshTipProperty);
        set => SetValue(RefreshTipProperty, value);
    }

    /// <summary>
    /// Defaults to true, while IsRefreshVisible below defaults to false, so an unconfigured chip
    /// has the edit flag on and the refresh flag off.
    /// </summary>
    public static readonly StyledProperty<bool> IsEditVisibleProperty =
        AvaloniaProperty.Register<MapModeChipView, bool>(nameof(IsEditVisible), true);
    public bool IsEditVisible
    {
        get => GetValue(IsEditVisibleProperty);
        set => SetValue(IsEditVisibleProperty, value);
    }

    public static readonly StyledProperty<bool> IsRefreshVisibleProperty =
        AvaloniaProperty.Register<MapModeChipView, bool>(nameof(IsRefreshVisible), false);
    public bool IsRefreshVisible
    {
        get => GetValue(IsRefreshVisibleProperty);
        set => SetValue(IsRefreshVisibleProperty, value);
    }

    /// <summary>
    /// Falls back to Brushes.White when nothing sets or binds a brush.
    /// </summary>
    public static readonly StyledProperty<IBrush> TitleBrushProperty =
        AvaloniaProperty.Register<MapModeChipView, IBrush>(nameof(TitleBrush), Brushes.White);
    public IBrush TitleBrush
    {
        get => GetValue(TitleBrushProperty);
        set => SetValue(TitleBrushProperty, value);
    }

    /// <summary>
    /// Each event passes this chip as sender with EventArgs.Empty, so a handler shared by several
    /// chips can tell which one fired; with no subscriber the null-conditional call does nothing.
    /// </summary>
    public event EventHandler? TitleClicked;
    public event EventHandler? EditClicked;
    public event EventHandler? RefreshClicked;

    public MapModeChipView() => InitializeComponent();

    private void OnTitleClick(object? sender, RoutedEventArgs e) => TitleClicked?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// Assigns the given menu to TitleButton, replacing any menu set by an earlier call.
    /// </summary>
    public void SetzeKartenliste(ContextMenu menue)
    {
        TitleButton.ContextMenu = menue;
    }

    private void OnEditClick(object? sender, RoutedEventArgs e) => EditClicked?.Invoke(this, EventArgs.Empty);
    private void OnRefreshClick(object? sender, RoutedEventArgs e) => RefreshClicked?.Invoke(this, EventArgs.Empty);
}
