using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using DorsaTia.App.Localization;
using DorsaTia.Core.Maps;

namespace DorsaTia.App.Views;

/// <summary>
/// The vertical map control bar.
///
/// It only <b>reports</b> what was clicked (<see cref="ActionRequested"/>) and <b>shows</b> what it is
/// given; it does not load maps and does not drive the camera. The host does that.
/// </summary>
public partial class MapControlsRight : UserControl
{
    private bool _syncingZoom;

    public event EventHandler<MapControlAction>? ActionRequested;
    public event EventHandler<double>? HeadingWheel;
    public event EventHandler<double>? ZoomLevelChanged;

    public MapControlsRight()
    {
        InitializeComponent();
        ZoomSlider.PropertyChanged += OnSliderPropertyChanged;
    }

    /// <summary>The host feeds the map's zoom level back to the slider.</summary>
    public void SetZoomLevelFromMap(double level)
    {
        // NaN or infinity would poison the clamp and the slider value, so such levels are dropped
        // and the slider keeps its last position.
        if (double.IsNaN(level) || double.IsInfinity(level))
            return;

        // Clamp to the slider range.
        var sichtbar = Math.Clamp(level, ZoomSlider.Minimum, ZoomSlider.Maximum);
        // The 0.01 tolerance skips writes the slider would not show anyway, so small camera jitter
        // does not raise a Value change on every map frame.
        if (Math.Abs(ZoomSlider.Value - sichtbar) < 0.01)
            return;

        // The flag makes OnSliderPropertyChanged ignore this write, so a zoom level pushed in by
        // the host is not reported back as a user zoom and cannot loop between map and slider. The
        // finally clears it even if setting Value throws.
        _syncingZoom = true;
        try { ZoomSlider.Value = sichtbar; }
        finally { _syncingZoom = false; }
    }

    /// <summary>
    /// Rotates the north glyph about its centre, as set by RenderTransformOrigin in the markup; the
    /// value is passed through unchanged.
    /// </summary>
    public void SetHeading(double degrees)
        => NorthButton.RenderTransform = new RotateTransform(degrees);

    public void SetMapModes(IReadOnlyList<MapModeDescriptor> modi, MapModeDescriptor? aktiv, Action<MapModeDescriptor> gewaehlt)
    {
        // SetMapModes may be called before the named menu exists; it then does nothing.
        if (MapModesMenu is null)
            return;
        MapModesMenu.ItemsSource = BaueKartenliste(modi, aktiv, gewaehlt);
    }

    /// <summary>
    /// Builds the entries of the map button context menu: one entry per map mode, the separators given by the
    /// ordering (the map style entry goes before the first one), then the fixed entries.
    /// </summary>
    public static System.Collections.Generic.List<Avalonia.Controls.Control> BaueKartenliste(
        System.Collections.Generic.IReadOnlyList<MapModeDescriptor> modi, MapModeDescriptor? aktiv,
        Action<MapModeDescriptor> gewaehlt)
    {
        var eintraege = new System.Collections.Generic.List<Avalonia.Controls.Control>();
        bool nachDemTrenner = false;

        var sortiert = MapModeOrder.ContextMenuEntries(modi);
        foreach (var akt in sortiert)
        {
            // A null entry in the ordered list marks a group boundary. At the first boundary after
            // at least one mode, the map style entry and an extra separator are inserted, so the
            // style entry sits right after the first group; a leading null only adds a separator.
            if (akt is null)
            {
                if (!nachDemTrenner && eintraege.Count > 0)
                {
                    eintraege.Add(KartenstilEintrag());
                    eintraege.Add(new Separator());
                    nachDemTrenner = true;
                }

                eintraege.Add(new Separator());
                continue;
            }

            var m = akt;
            // Entries are matched by Mode, not by reference, so a fresh descriptor for the active
            // mode is still checked.
            bool istAktiv = aktiv is not null && aktiv.Mode == m.Mode;
            var eintrag = new MenuItem
            {
                Header = KopfMitAbzeichen(m),
                Tag = m,
                IsEnabled = m.IsAvailableInFreeEdition,
                ToggleType = MenuItemToggleType.CheckBox,
                IsChecked = istAktiv,
                Icon = Vorschaubild(m),
            };
            // The mode is read back from Tag rather than captured, so the callback receives
            // whatever descriptor the entry carries when clicked.
            eintrag.Click += (_, _) => { if (eintrag.Tag is MapModeDescriptor modus) gewaehlt(modus); };
            eintraege.Add(eintrag);
        }

        FuegeFesteEintraegeAn(eintraege);
        return eintraege;
    }

    private static void FuegeFesteEintraegeAn(System.Collections.Generic.List<Avalonia.Controls.Control> eintraege)
    {
        var L = Loc.Instance;

        var auswahl = new MenuItem
        {
            Header = L["Mn_ManageMaps"],
            Margin = new Avalonia.Thickness(2),
            Icon = Glyphe("\uE81E", Brushes.Orange, FontWeight.Normal),
        };
        auswahl.Click += (_, _) => Hauptfenster(auswahl)?.ShellMapMode();
        // The enabled state is computed each time the menu entry enters the visual tree, that is
        // each time the menu opens, so it follows the current offline state without a binding.
        // Without a main window it counts as online.
        auswahl.AttachedToVisualTree += (_, _) =>
        {
            // Disabled while offline mode is active.
            var offline = (Hauptfenster(auswahl)?.DataContext as ViewModels.MainWindowViewModel)?.Map
                .IsOfflineModeActive ?? false;
            auswahl.IsEnabled = !offline;
        };
        eintraege.Add(auswahl);
        eintraege.Add(new Separator());

        var karte3D = new MenuItem
        {
            Header = L["Mn_Show3DMap"],
            Margin = new Avalonia.Thickness(2),
            InputGesture = new KeyGesture(Key.D3, KeyModifiers.Alt),
            Icon = Glyphe("\uE809", new SolidColorBrush(Color.Parse("#4FC3F7")), FontWeight.Heavy),
        };
        karte3D.Click += (_, _) => Hauptfenster(karte3D)?.ShellShow3DMap();
        // Recomputed on every menu open: header text follows whether the 3D window is open, and
        // the entry is enabled by default when no main window is found.
        karte3D.AttachedToVisualTree += (_, _) =>
        {
            var ansicht = Hauptfenster(karte3D);
            karte3D.IsEnabled = ansicht?.ShellKannKarte3DOeffnen ?? true;
            var offen = (ansicht?.DataContext as ViewModels.MainWindowViewModel)?.IsMap3DWindowOpen ?? false;
            karte3D.Header = Helpers.MenuToggleTexts.Map3D(offen);
            // With the window open the entry closes it again, so it must not stay disabled.
            if (offen)
                karte3D.IsEnabled = true;
        };
        eintraege.Add(karte3D);

        // Labels in the 3D map; only shown while the main window reports a label state.
        var beschriftung = new MenuItem
        {
            Header = L["Mc_Menu_3DMapLabels"],
            Margin = new Avalonia.Thickness(2),
            ToggleType = MenuItemToggleType.CheckBox,
            IsVisible = false,
        };
        // The toggle reads the current state from the main window rather than from IsChecked, so a
        // stale checkbox cannot set the wrong value.
        beschriftung.Click += (_, _) =>
        {
            var ansicht = Hauptfenster(beschriftung);
            if (ansicht?.ShellKarte3DBeschriftung is { } an)
                ansicht.ShellSetzeKarte3DBeschriftung(!an);
        };
        // The entry stays hidden unless the main window reports a label state; a null state means
        // there is nothing to toggle.
        beschriftung.AttachedToVisualTree += (_, _) =>
        {
            var an = Hauptfenster(beschriftung)?.ShellKarte3DBeschriftung;
            beschriftung.IsVisible = an.HasValue;
            beschriftung.IsChecked = an ?? false;
        };
        eintraege.Add(beschriftung);
    }

    /// <summary>
    /// The map style entry in the map button context menu. Free editions see it with a PRO badge.
    /// </summary>
    private static Avalonia.Controls.MenuItem KartenstilEintrag()
    {
        var L = Loc.Instance;

        // Free editions see the entry with the PRO badge.
        bool frei = !Core.Licensing.ProFeatures.IsProValid;

        // Red "PRO" badge at the right of the label:
        var kopf = new DockPanel { LastChildFill = true };
        if (frei)
        {
            var abzeichen = new Border
            {
                Background = new SolidColorBrush(Color.Parse("#CC0000")),
                CornerRadius = new Avalonia.CornerRadius(3),
                Padding = new Avalonia.Thickness(6, 0, 6, 1),
                Margin = new Avalonia.Thickness(16, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock
                {
                    Text = L["Text_ProBadge"],
                    Foreground = Brushes.White,
                    FontWeight = FontWeight.Bold,
                    FontSize = 13,
                },
            };
            DockPanel.SetDock(abzeichen, Dock.Right);
            kopf.Children.Add(abzeichen);
        }
        kopf.Children.Add(new TextBlock
        {
            Text = L["MapStyle_MenuItem"],
            VerticalAlignment = VerticalAlignment.Center,
        });

        var eintrag = new MenuItem
        {
            Header = kopf,
            Margin = new Avalonia.Thickness(2),
            // Same look as "Manage maps".
            Icon = Glyphe("\uE790", Brushes.Orange, FontWeight.Normal),
        };
        ToolTip.SetTip(eintrag, frei ? L["Tooltip_RequiresProLicense"] : L["MapStyle_OpenTooltip"]);
        eintrag.Click += (_, _) =>
        {
            if (Hauptfenster(eintrag) is { } ansicht)
                _ = ansicht.OeffneKartenstilEditorAsync(ansicht);
        };
        return eintrag;
    }

    private static TextBlock Glyphe(string zeichen, IBrush farbe, FontWeight gewicht) => new()
    {
        Text = zeichen,
        FontFamily = new FontFamily("Segoe MDL2 Assets"),
        FontSize = 16,
        FontWeight = gewicht,
        Foreground = farbe,
    };

    /// <summary>
    /// Lookup order: logical ancestor first, then the window's shell owner, then the desktop
    /// lifetime's main window. Menu entries live in a popup, so the first step alone can fail.
    /// Returns null outside a classic desktop lifetime.
    /// </summary>
    private static MainWindow? Hauptfenster(Avalonia.Controls.Control c)
        => c.FindLogicalAncestorOfType<MainWindow>()
        ?? MainWindow.ShellOwner(c)
        // Fallback: the main window of the desktop lifetime.
        ?? (Avalonia.Application.Current?.ApplicationLifetime
            as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.MainWindow as MainWindow;

    /// <summary>
    /// Header for a map mode entry: plain text, or the name with a small red "PRO" badge docked right
    /// for modes that show one; the badge's tooltip explains that a PRO licence is required.
    /// </summary>
    private static object KopfMitAbzeichen(MapModeDescriptor m)
    {
        if (!m.ShowsProBadge)
            return m.DisplayName;

        var panel = new DockPanel { LastChildFill = true };
        var badge = new Border
        {
            Background = new SolidColorBrush(Color.Parse("#CC0000")),
            CornerRadius = new Avalonia.CornerRadius(3),
            Padding = new Avalonia.Thickness(6, 0, 6, 1),
            Margin = new Avalonia.Thickness(16, 0, 0, 0),   // gap to the name
            VerticalAlignment = VerticalAlignment.Center,
            Child = new TextBlock
            {
                Text = Loc.Instance["Text_ProBadge"],
                Foreground = Brushes.White,
                FontWeight = FontWeight.Bold,
                FontSize = 13,
            },
        };
        ToolTip.SetTip(badge, Loc.Instance["Tooltip_RequiresProLicense"]);
        DockPanel.SetDock(badge, Dock.Right);
        panel.Children.Add(badge);
        panel.Children.Add(new TextBlock { Text = m.DisplayName, VerticalAlignment = VerticalAlignment.Center });
        return panel;
    }

    /// <summary>
    /// The mode's thumbnail as the small context menu icon; <c>null</c> if there is no image.
    /// </summary>
    private static Avalonia.Controls.Control? Vorschaubild(MapModeDescriptor m)
    {
        var preview = MapModeChoice.LoadThumbnail(m.ThumbnailAsset);
        return preview is null ? null : new Avalonia.Controls.Image { Source = preview, Width = 16, Height = 16 };
    }

    public void SetHeadingLocked(bool locked)
        => NorthButton.Foreground = locked ? Brushes.Orange : Brushes.White;

    /// <summary>
    /// Exactly one of the paired buttons is visible at a time; both raise the same toggle action,
    /// so the host decides the new state and calls back here.
    /// </summary>
    public void SetZoomLocked(bool locked)
    {
        ZoomLockButton.IsVisible = !locked;
        ZoomUnlockButton.IsVisible = locked;
    }

    public void SetRubberBandMode(bool enabled)
    {
        RubberBandOnButton.IsVisible = !enabled;
        RubberBandOffButton.IsVisible = enabled;
    }

    public void SetFullScreen(bool fullScreen)
    {
        EnterFullScreenButton.IsVisible = !fullScreen;
        LeaveFullScreenButton.IsVisible = fullScreen;
    }

    private void Raise(MapControlAction action) => ActionRequested?.Invoke(this, action);

    private void OnCenterTrackOrRouteClick(object? sender, RoutedEventArgs e) => Raise(MapControlAction.CenterTrackOrRoute);
    private void OnMapModesClick(object? sender, RoutedEventArgs e) => Raise(MapControlAction.MapModes);
    private void OnHomeClick(object? sender, RoutedEventArgs e) => Raise(MapControlAction.HomeLocation);
    private void OnNorthClick(object? sender, RoutedEventArgs e) => Raise(MapControlAction.HeadingNorth);
    private void OnZoomInClick(object? sender, RoutedEventArgs e) => Raise(MapControlAction.ZoomIn);
    private void OnZoomOutClick(object? sender, RoutedEventArgs e) => Raise(MapControlAction.ZoomOut);
    private void OnToggleZoomLockClick(object? sender, RoutedEventArgs e) => Raise(MapControlAction.ToggleZoomLock);
    private void OnToggleRubberBandClick(object? sender, RoutedEventArgs e) => Raise(MapControlAction.ToggleRubberBand);
    private void OnToggleFullScreenClick(object? sender, RoutedEventArgs e) => Raise(MapControlAction.ToggleFullScreen);

    private void OnNorthDoubleTapped(object? sender, TappedEventArgs e)
    {
        // Marked handled so the double tap does not also reach the map beneath the bar.
        e.Handled = true;
        Raise(MapControlAction.ToggleHeadingLock);
    }

    private void OnNorthPointerWheel(object? sender, PointerWheelEventArgs e)
    {
        // Handled so the wheel turns the heading instead of zooming the map underneath.
        e.Handled = true;
        // Delta.Y is in wheel clicks, so one notch reports 15 degrees and a reversed notch reports
        // -15; sign gives the direction.
        HeadingWheel?.Invoke(this, e.Delta.Y * 15); // one wheel click = 15 degrees
    }

    private void OnSliderPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        // Only Value changes matter; every other slider property change also arrives here. While
        // _syncingZoom is set the change came from SetZoomLevelFromMap and must not be raised
        // again.
        if (e.Property != RangeBase.ValueProperty || _syncingZoom)
            return;

        if (e.NewValue is double value)
            ZoomLevelChanged?.Invoke(this, value);
    }

    /// <summary>Narrow mode hides the zoom slider block.</summary>
    internal void SetzeSchmalenModus(bool schmal)
    {
        // The named block may not be resolved yet when called early; then the call is a no-op.
        if (ZoomSliderBlock is not null)
            ZoomSliderBlock.IsVisible = !schmal;
    }
}
