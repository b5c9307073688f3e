/*
 * Shows an info panel for a track or route that adapts its layout to its width and passes its
 * button clicks to the host as plain events. Only the metrics refresh acts directly on the bound
 * RouteItemViewModel. The other buttons only raise their event, so the subscriber decides what
 * happens.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using DorsaTia.App.ViewModels;


namespace DorsaTia.App.Views;

/// <summary>
/// Wiederverwendbares Info-Panel für Tracks und Routen.
/// Ab 1400 px Breite horizontal mit Kakimeter, darunter vertikal ohne.
/// </summary>
public partial class TrackRouteInfoView : UserControl
{
    /// <summary>
    /// Each event is raised with EventArgs.Empty by its matching click handler, and nothing happens
    /// if no one has subscribed.
    /// </summary>
    public event EventHandler? CloseRequested;
    public event EventHandler? DescriptionRequested;
    public event EventHandler? InspectorRequested;
    public event EventHandler? AnimationRequested;
    public event EventHandler? MapChannelsRequested;
    public event EventHandler? AiDescriptionRequested;

    private void OnSizeChanged(object? sender, SizeChangedEventArgs e)
        => PasseBreiteAn(e.NewSize.Width);

    private void PasseBreiteAn(double breite)
    {
        // A width of 1400 or more gives the horizontal layout with the Kakimeter shown and both
        // title caps at 35. At 1200 the panel stacks vertically, caps the title at 45 and the
        // subtitle at 25, and hides the Kakimeter.
        bool schmal = breite >= 1400;
        TopPanel.Orientation = schmal ? Orientation.Horizontal : Orientation.Vertical;
        TitleBox.MaxHeight = schmal ? 35 : 45;
        SubTitleBox.MaxHeight = schmal ? 35 : 25;
        KakimeterPanel.IsVisible = schmal;
    }

    /// <summary>
    /// Innenabstand links/rechts der Button-Zeile: 30 px mit Quellroute,
    /// 50 px ohne.
    /// </summary>
    private void PasseKnopfzeileAn()
    {
        // A null DataContext, or one that is not a RouteItemViewModel, counts as having no source
        // route and gets the 50 px margin.
        bool sourceRoute = (DataContext as RouteItemViewModel)?.SourceRoute is not null;
        ButtonRowBox.Margin = sourceRoute ? new Thickness(30, 0, 30, 8) : new Thickness(50, 0, 50, 8);
    }

    private void OnMapChannelsClick(object? sender, RoutedEventArgs e)
        => MapChannelsRequested?.Invoke(this, EventArgs.Empty);

    private void OnAiDescriptionClick(object? sender, RoutedEventArgs e)
        => AiDescriptionRequested?.Invoke(this, EventArgs.Empty);

    private void OnCloseClick(object? sender, RoutedEventArgs e)
        => CloseRequested?.Invoke(this, EventArgs.Empty);

    private void OnDescriptionClick(object? sender, RoutedEventArgs e)
        => DescriptionRequested?.Invoke(this, EventArgs.Empty);

    private void OnInspectorClick(object? sender, RoutedEventArgs e)
        => InspectorRequested?.Invoke(this, EventArgs.Empty);

    private void OnAnimateClick(object? sender, RoutedEventArgs e)
        => AnimationRequested?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// Does nothing when the DataContext is not a RouteItemViewModel.
    /// </summary>
    private void OnRefreshMetricsClick(object? sender, RoutedEventArgs e)
        => (DataContext as RouteItemViewModel)?.RefreshMetrics();
}
