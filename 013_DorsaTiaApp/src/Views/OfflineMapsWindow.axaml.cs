using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Garmin;
using DorsaTia.App.Styling;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views;

/// <summary>
/// Fenster „Offline-Karten": der Kartenordner, die fertigen Karten und die
/// Zusatzpakete (Höhenlinien).
/// </summary>
public partial class OfflineMapsWindow : Window, IWindowPersistance
{
    public string PersistanceName => "OfflineMapsWindow";
    public static readonly StyledProperty<bool> IstVollbildProperty =
        AvaloniaProperty.Register<OfflineMapsWindow, bool>(nameof(IstVollbild));

    public bool IstVollbild { get => GetValue(IstVollbildProperty); set => SetValue(IstVollbildProperty, value); }

    /// <summary>
    /// Only one instance is tracked. It is set on Opened and cleared on Closed.
    /// </summary>
    private static OfflineMapsWindow? _current;

    /// <summary>True, wenn bereits ein Karten-Fenster offen war (und nach vorn geholt wurde).</summary>
    public static bool ActivateExisting() => ActivateExisting(zusatzpakete: false);

    /// <summary>
    /// Holt das offene Fenster nach vorn — <paramref name="zusatzpakete"/> klappt dabei den
    /// Höhenlinien-Bereich auf.
    /// </summary>
    public static bool ActivateExisting(bool zusatzpakete)
    {
        // False tells the caller that no window is open and a new one must be created.
        if (_current == null) return false;
        if (zusatzpakete) _current.ZusatzpaketeAufklappen();
        _current.Activate();
        return true;
    }

    /// <summary>Klappt die Zusatzpakete (Höhenlinien) auf.</summary>
    public void ZusatzpaketeAufklappen() => ExtrasExpander.IsExpanded = true;

    /// <summary>
    /// Verbindet die Zusatzpakete mit der Karte: geänderte Stufen bauen die Kurven-Ebene
    /// neu auf, eine Freigabe-Anfrage baut sie ab, ein Umschalten der Ebene lädt die
    /// Stufen nach. Beim Schließen des Fensters wird alles wieder gelöst.
    /// </summary>
    public void MitKarteVerbinden(SettingsViewModel settings, MapViewModel map)
    {
        // Without extras nothing is connected and no close handler is registered.
        var extras = settings.OfflineExtras;
        if (extras == null) return;

        // The delegates are kept in locals so the close handler removes exactly the instances
        // added here.
        Action neuAufbauen = map.RaiseCurvyOverlayToggled;
        Action dateiFreigeben = map.RequestCurvyOverlayTeardown;
        Action hakenNachziehen = extras.ReloadTiers;

        // A tier change and a general change both rebuild the curve layer.
        extras.TiersChanged += neuAufbauen;
        extras.Changed += neuAufbauen;
        extras.CurvyFileReleaseRequested += dateiFreigeben;
        map.CurvyOverlayToggled += hakenNachziehen;

        // Unsubscribing on close keeps the settings and map view models from calling into a closed
        // window.
        Closed += (_, _) =>
        {
            extras.TiersChanged -= neuAufbauen;
            extras.Changed -= neuAufbauen;
            extras.CurvyFileReleaseRequested -= dateiFreigeben;
            map.CurvyOverlayToggled -= hakenNachziehen;
        };
    }

    public OfflineMapsWindow()
    {
        InitializeComponent();

        // Das Karten-Fenster IST das Maps-Fenster: seine Liste wächst mit dem
        // Platz (alle Karten lassen sich ohne inneren Scrollbalken sichten).
        MapsSection.ListMaxHeight = double.PositiveInfinity;

        // Abschnittshöhen nachziehen: eingeklappt Auto-Höhe (Zeile = Kopfzeile),
        // aufgeklappt anteilig (Karten vs. Zusatzpakete).
        MapsExpander.GetObservable(Expander.IsExpandedProperty).Subscribe(new AnonymousObserver<bool>(_ => UpdateSectionRowHeights()));
        ExtrasExpander.GetObservable(Expander.IsExpandedProperty).Subscribe(new AnonymousObserver<bool>(_ => UpdateSectionRowHeights()));
        // Applies the initial state, because the subscriptions only react to later changes.
        UpdateSectionRowHeights();

        Opened += (_, _) => _current = this;
        // Only clear if this window is still the current one, so a newer window's reference
        // survives.
        Closed += (_, _) => { if (_current == this) _current = null; };

        UpdateGarminToolTip();

        PropertyChanged += (_, e) =>
        {
            if (e.Property == WindowStateProperty) IstVollbild = WindowState == WindowState.Maximized;
        };

        // Esc/F11: eigener Tunnel-Handler vor dem Handler der TitleBar.
        AddHandler(KeyDownEvent, OnWindowKeyDown, RoutingStrategies.Tunnel, false);
    }

    public OfflineMapsWindow(SettingsViewModel settings) : this()
    {
        DataContext = settings;
        FolderSection.Settings = settings;
        MapsSection.Settings = settings;
        MapsSection.Maps = settings.OfflineMaps;
        ExtrasSection.DataContext = settings.OfflineExtras;
    }

    /// <summary>
    /// Verteilungsregel für die Abschnittshöhen: eingeklappt Auto-Höhe (die Zeile
    /// wird zur Kopfzeile), aufgeklappt anteilig (Karten 2 : 1 Zusatzpakete).
    /// </summary>
    private void UpdateSectionRowHeights()
    {
        // This can run while InitializeComponent is still building the tree, so it bails out until
        // the grid has rows 0 to 2 and both expanders exist.
        if (SectionsGrid == null || SectionsGrid.RowDefinitions.Count < 3
            || MapsExpander == null || ExtrasExpander == null)
            return;

        // When both are expanded and 600 px are left, the maps get 400 and the extras 200.
        SectionsGrid.RowDefinitions[1].Height = MapsExpander.IsExpanded ? new GridLength(2, GridUnitType.Star) : GridLength.Auto;
        SectionsGrid.RowDefinitions[2].Height = ExtrasExpander.IsExpanded ? new GridLength(1, GridUnitType.Star) : GridLength.Auto;
    }

    private void OnFullScreenClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => WindowState = WindowState.Maximized;
    private void OnQuitFullScreenClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => WindowState = WindowState.Normal;

    private void OnTitleBarDoubleTapped(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => ToggleFullScreen();

    private void ToggleFullScreen()
        => WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;

    private void OnWindowKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            e.Handled = true;
            Close();
        }
        else if (e.Key == Key.F11)
        {
            e.Handled = true;
            ToggleFullScreen();
        }
    }

    protected override void OnOpened(System.EventArgs e)
    {
        base.OnOpened(e);

        var screen = Screens.ScreenFromWindow(this) ?? Screens.Primary;
        if (screen == null) return;

        // A scaling of zero or less would divide by zero, so it falls back to 1.
        var scaling = screen.Scaling <= 0 ? 1 : screen.Scaling;
        // The working area is in device pixels. It is converted to logical units to compare it
        // with Width and Height.
        var workingW = screen.WorkingArea.Width / scaling;
        var workingH = screen.WorkingArea.Height / scaling;
        // Größe auf höchstens 95 % der Arbeitsfläche begrenzen.
        double width = System.Math.Max(MinWidth, System.Math.Min(Width, workingW * 0.95));
        double height = System.Math.Max(MinHeight, System.Math.Min(Height, workingH * 0.95));

        if (!width.Equals(Width) || !height.Equals(Height))
        {
            Width = width;
            Height = height;
            // Nur bei geänderter Größe neu zentrieren (auf den Vater).
            if (Owner is Window owner)
                Position = new PixelPoint(
                    owner.Position.X + (int)((owner.Bounds.Width - width) * scaling / 2),
                    owner.Position.Y + (int)((owner.Bounds.Height - height) * scaling / 2));
        }

        // Runs even when the size was unchanged, since the saved or initial position may still lie
        // off-screen.
        ClampIntoWorkingArea(screen, width, height, scaling);
    }

    /// <summary>
    /// Schiebt das Fenster vollständig in die Arbeitsfläche seiner Anzeige; ist es
    /// größer als diese, bleibt die linke/obere Kante sichtbar.
    /// </summary>
    private void ClampIntoWorkingArea(Avalonia.Platform.Screen screen, double width, double height, double scaling)
    {
        var wa = screen.WorkingArea;
        int wPx = (int)System.Math.Round(width * scaling);
        int hPx = (int)System.Math.Round(height * scaling);
        // For an area at x 0 and 1920 wide with a 2000 px window, the right limit becomes 0, and
        // the left edge stays visible.
        int x = System.Math.Min(Position.X, wa.X + System.Math.Max(wa.Width - wPx, 0));
        int y = System.Math.Min(Position.Y, wa.Y + System.Math.Max(wa.Height - hPx, 0));
        // Linke/obere Kante nicht vor die Arbeitsfläche schieben.
        x = System.Math.Max(x, wa.X);
        // Applied after the right and bottom limit, so for an oversized window the top-left corner
        // takes priority.
        y = System.Math.Max(y, wa.Y);
        if (x != Position.X || y != Position.Y)
            Position = new PixelPoint(x, y);
    }

    private void OnOpenFolderClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => FolderSection.OpenOfflineMapsFolder();

    private void OnCloseClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => Close();

    private void UpdateGarminToolTip()
    {
        var name = OfflineMapsViewModel.GarminOpenToolTip;
        ToolTip.SetTip(GarminButton, name);
        Avalonia.Automation.AutomationProperties.SetName(GarminButton, name); // barrierefrei
    }

    private void OnGarminClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        => GarminExportManager.Current.ShowDialog(this, null);

    // Kartenstil-Editor: über das Hauptfenster, wenn es der Besitzer ist; sonst
    // eigenständig mit fester Startansicht.
    private void OnMapStyleClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (Owner is MainWindow mw) _ = mw.OeffneKartenstilEditorAsync(this);
        else _ = OfflineStyleEditorWindow.ShowEditorAsync(this, 48.14, 11.58, 10);
    }

    /// <summary>Beobachter, der nur die neuen Werte an eine Aktion weiterreicht.</summary>
    private sealed class AnonymousObserver<T> : IObserver<T>
    {
        private readonly Action<T> _onNext;

        public AnonymousObserver(Action<T> onNext) => _onNext = onNext;

        public void OnCompleted() { }

        public void OnError(Exception error) { }

        public void OnNext(T value) => _onNext(value);
    }

}
