using System.Threading.Tasks;
using Avalonia.Interactivity;
using DorsaTia.App.Services;
using DorsaTia.Core.Maps;

namespace DorsaTia.App.Views;

/// <summary>
/// Das Wetter-Fenster zeigt <see cref="WeatherMapUrl"/> in einer
/// <see cref="Avalonia.Controls.NativeWebView"/>. Die Seite wird nur beim ersten
/// Anzeigen geladen; danach wird ihr der gewünschte Ausschnitt per Skript mitgeteilt.
/// </summary>
public partial class WeatherWindow : DockableWindow
{
    public override string PersistanceName => "WeatherView";
    
    /// <summary>
    /// Null until the first Navigate; it marks whether the page has been loaded yet and holds the
    /// last requested URL.
    /// </summary>
    private string? _letzteUrl;
    
    public WeatherWindow()
    {
        InitializeComponent();

        RegisterTitleBar(TitleBar);

        // Only one of the two toggle buttons is visible at a time, matching the current
        // full-screen state.
        FullScreenChanged += (_, vollbild) =>
        {
            EnterFullScreenButton.IsVisible = !vollbild;
            LeaveFullScreenButton.IsVisible = vollbild;
        };
    }
    
    private void OnToggleFullScreenClick(object? sender, RoutedEventArgs e)
    {
        ToggleFullScreen();
    }


    /// <summary>
    /// Zeigt den Ausschnitt. Das erste Laden holt die Seite vom Server; spätere Aufrufe
    /// aktualisieren die Karte ohne Neuladen.
    /// </summary>
    public void Navigate(double latitude, double longitude, double zoomLevel)
    {
        string url = WeatherMapUrl.Fuer(latitude, longitude, zoomLevel);

        // An identical URL would only reload or re-apply the same view, so the call is skipped.
        if (string.Equals(url, _letzteUrl, System.StringComparison.Ordinal))
        {
            return;
        }

        bool ersteAnzeige = _letzteUrl == null;
        // Stored before loading, so a later call with the same URL returns early even if this load
        // or the script below fails.
        _letzteUrl = url;

        if (ersteAnzeige)
        {
            Browser.Source = new System.Uri(url);
            return;
        }
        
        // Not awaited; errors are caught and logged inside, so Navigate returns immediately.
        _ = ZeigeAusschnittAsync(WeatherMapUrl.Fragment(latitude, longitude, zoomLevel), url);
    }

    private async Task ZeigeAusschnittAsync(string fragment, string url)
    {
        // Hash-Wechsel ohne Neuladen. Geht JavaScript auf dem System-WebView nicht,
        // lädt die Seite die gewünschte Adresse neu.
        try
        {
            await Browser.InvokeScript($"window.location.hash = '{fragment}'");
        }
        catch (System.Exception ex)
        {
            DebugLog.Write($"[Wetter] Hash-Wechsel per Skript fehlgeschlagen: {ex.Message}");

            try
            {
                // Going to a blank page first forces a real reload, since setting the same page
                // with only a changed hash may not reload it.
                Browser.Source = new System.Uri("about:blank");
                Browser.Source = new System.Uri(url);
            }
            catch (System.Exception ex2)
            {
                DebugLog.Write($"[Wetter] Neuladen fehlgeschlagen: {ex2.Message}");
            }
        }
    }
    
    private void OnCloseClick(object? sender, RoutedEventArgs e)
    {
        // Full screen is left before the position is saved, so the normal window bounds are
        // stored.
        LeaveFullScreen();
        WindowPositionManager.Current.UpdateAndSave(this);
        Hide();
    }
}
