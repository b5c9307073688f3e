using System;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform;
using Avalonia.Threading;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Models;

namespace DorsaTia.App.Views;

/// <summary>
/// Non-modal window embedding Google Street View in a native webview.
/// </summary>
/// <remarks>
/// The window has no system decorations. The chrome (title bar incl. close button) is the
/// compact <see cref="DockableWindow.RegisterTitleBar"/> title bar, surrounded by a thin
/// themed border.
/// </remarks>
public partial class StreetViewWindow : DockableWindow
{
    public override string PersistanceName => "StreetViewWindow";

    public StreetViewWindow()
    {
        InitializeComponent();

        // Register the themed title bar as the drag surface and keep the
        // fullscreen buttons in sync.
        RegisterTitleBar(TitleBar);

        // The handler receives the new full-screen state, so exactly one of the two toggle buttons
        // is shown.
        FullScreenChanged += (_, fullScreen) =>
        {
            // Toggle between expand & leave.
            EnterFullScreenButton.IsVisible = !fullScreen;
            LeaveFullScreenButton.IsVisible = fullScreen;
        };
    }

    private void OnToggleFullScreenClick(object? sender, RoutedEventArgs e) => ToggleFullScreen();

    /// <summary>
    /// Gets the embedded browser control for external initialization.
    /// </summary>
    public NativeWebView BrowserSteuerelement => Browser;

    #region Auftrags-Schnappschuss (Snapshot Request Capture)

    /// <summary>
    /// Ob der Schnappschuss-Modus aktiv ist.
    /// </summary>
    public bool IstSchnappschussModus { get; private set; }

    /// <summary>
    /// Event feuert, wenn der Schnappschuss-Button (Camera Icon) gedrückt wird.
    /// </summary>
    public event Action? SchnappschussRequested;

    /// <summary>
    /// Schnappschuss-Modus ein/ausschalten (blendet den Schnappschuss-Button ein/aus).
    /// </summary>
    public void SchnappschussModus(bool an)
    {
        // Only the button's visibility changes, and SchnappschussRequested is raised only from
        // that button.
        IstSchnappschussModus = an;
        SnapshotButton.IsVisible = an;
    }

    private void OnSnapshotClick(object? sender, RoutedEventArgs e) => SchnappschussRequested?.Invoke();

    #endregion

    /// <summary>
    /// Positioniert das Fenster neben dem angegebenen Bildschirmpunkt (Pixel),
    /// begrenzt auf den Arbeitsbereich des Bildschirms.
    /// </summary>
    /// <param name="bildschirmPunkt">Bildschirmpunkt in Pixeln.</param>
    public void ZeigeAm(PixelPoint bildschirmPunkt)
    {
        // The 5-pixel offset keeps the window from opening directly under the pointer.
        PixelPoint ziel = new(bildschirmPunkt.X + 5, bildschirmPunkt.Y + 5);

        // When the point lies on no screen, the unclamped offset point is used as is.
        Screen? arbeitsbereiche = Screens.ScreenFromPoint(bildschirmPunkt);
        if (arbeitsbereiche != null)
        {
            PixelRect r = arbeitsbereiche.WorkingArea;
            // WorkingArea is in physical pixels while Width and Height are device-independent, so
            // the size is scaled first; at Scaling 1.5 an 804 x 654 window spans 1206 x 981
            // pixels.
            int xx = (int)(Width * arbeitsbereiche.Scaling);
            int yy = (int)(Height * arbeitsbereiche.Scaling);
            // Min keeps the right edge inside the working area and Max then wins for the left
            // edge, so a window wider than the screen sits flush at the left rather than off
            // screen.
            int x = Math.Max(r.X, Math.Min(ziel.X, r.Right - xx));
            int y = Math.Max(r.Y, Math.Min(ziel.Y, r.Bottom - yy));
            ziel = new PixelPoint(x, y);
        }

        // Position is set at background priority after pending layout and show work, so an earlier
        // placement such as CenterOwner is not applied over it.
        Dispatcher.UIThread.Post(() => { Position = ziel; }, DispatcherPriority.Background);
    }

    #region Ausgehende Ereignisse (Outbound Events)

    /// <summary>
    /// Zuletzt angesteuerter Punkt (Last Navigated Location).
    /// </summary>
    public GeoLocation? Location { get; private set; }

    /// <summary>
    /// Ereignis: Tourstart hier (Event: Start Route Here).
    /// </summary>
    public event Action? StartRouteHereRequested;

    /// <summary>
    /// Ereignis: Hier Zwischenpunkt (Via Waypoint) anhängen (Event: Add Waypoint Here).
    /// </summary>
    public event Action? ViaPointRequested;

    /// <summary>
    /// Ereignis: Tour hierher (Event: Route To Here).
    /// </summary>
    public event Action? RouteToHereRequested;

    /// <summary>
    /// Ereignis: Hier Position (POI) anlegen (Event: Create POI Here).
    /// </summary>
    public event Action? CreatePoiRequested;

    /// <summary>
    /// Navigiert zur angegebenen Koordinate (Navigate to Coordinate).
    /// </summary>
    public void Navigate(GeoLocation location)
    {
        Location = location;
        // Invariant culture keeps the decimal point, since a comma decimal separator would merge
        // into the comma between latitude and longitude.
        string lat = location.Latitude.ToString(CultureInfo.InvariantCulture);
        string lon = location.Longitude.ToString(CultureInfo.InvariantCulture);

        // Navigates to Google Maps Street View centered on the marked location.
        Browser.Source = new Uri("https://maps.google.com/?cbll=" + lat + "," + lon + "&cbp=11,0,0,0,0&layer=c");
    }

    /// <summary>
    /// Rebuilds the same URL that Navigate sets, from the stored Location rather than the page the
    /// webview now shows, so panning inside Street View is not carried over. Returns null before
    /// the first Navigate.
    /// </summary>
    private string? CurrentUrl()
    {
        if (Location == null)
            return null;
        string lat = Location.Latitude.ToString(CultureInfo.InvariantCulture);
        string lon = Location.Longitude.ToString(CultureInfo.InvariantCulture);
        return "https://maps.google.com/?cbll=" + lat + "," + lon + "&cbp=11,0,0,0,0&layer=c";
    }

    private void OnOpenInBrowserClick(object? sender, RoutedEventArgs e)
    {
        string? url = CurrentUrl();
        if (url != null)
            SearchResultViewModel.OpenUrl(url);
    }

    private void OnOpenInStreetViewClick(object? sender, RoutedEventArgs e)
    {
        // Before the first Navigate there is no point to open, so the click does nothing.
        if (Location == null)
            return;
        // Opened at the map point (Lat/Lon).
        string lat = Location.Latitude.ToString(CultureInfo.InvariantCulture);
        string lon = Location.Longitude.ToString(CultureInfo.InvariantCulture);
        SearchResultViewModel.OpenUrl("https://www.google.com/maps/@?api=1&map_action=pano&viewpoint=" + lat + "," + lon);
    }

    private void OnCreatePoiClick(object? sender, RoutedEventArgs e) => CreatePoiRequested?.Invoke();

    private void OnStartRouteHereClick(object? sender, RoutedEventArgs e) => StartRouteHereRequested?.Invoke();

    private void OnViaPointClick(object? sender, RoutedEventArgs e) => ViaPointRequested?.Invoke();

    private void OnRouteToHereClick(object? sender, RoutedEventArgs e) => RouteToHereRequested?.Invoke();

    private void OnCloseClick(object? sender, RoutedEventArgs e)
    {
        // Snapshot mode and full screen are reset on close, so a reopened window starts with the
        // snapshot button hidden and in normal size.
        SchnappschussModus(false);
        LeaveFullScreen();

        // Save the window position, then hide.
        WindowPositionManager.Current.UpdateAndSave(this);
        // Hide rather than Close keeps the instance and its webview for reuse.
        Hide();
    }

    #endregion
}
