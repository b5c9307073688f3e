using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Models;

namespace DorsaTia.App.Views;

/// <summary>
/// Rechtsdock für den eingebetteten Google Street View Browser
/// (links die Karte, rechts das StreetView).
///
/// <c>Browser.Source</c> wird bewusst NICHT per XAML-Binding gesetzt. Der Code
/// setzt die Eigenschaft explizit und beobachtet die
/// <see cref="StreetViewDockViewModel.CurrentUrl"/> per PropertyChanged.
/// </summary>
public partial class StreetViewDockView : UserControl
{
    public StreetViewDockView()
    {
        InitializeComponent();
        // The view owns its view model; subscribing here ties its lifetime to this control.
        DataContext = Vm;
        Vm.PropertyChanged += OnVmPropertyChanged;
        PropertyChanged += OnControlPropertyChanged;
    }

    public StreetViewDockViewModel Vm { get; } = new();

    /// <summary>Aktion: Fenster schließen.</summary>
    public event Action? CloseRequested;

    /// <summary>Aktion: StreetView loslösen (zurück ins normale Fenster).</summary>
    public event Action? UndockRequested;

    /// <summary>Aktion: POI am zuletzt bekannten Standort anlegen.</summary>
    public event Action<GeoLocation>? CreatePoiRequested;

    /// <summary>Aktion: Route hier beginnen.</summary>
    public event Action<GeoLocation>? StartRouteHereRequested;

    /// <summary>Aktion: Über diesen Punkt fahren.</summary>
    public event Action<GeoLocation>? ViaPointRequested;

    /// <summary>Aktion: Route hierher planen.</summary>
    public event Action<GeoLocation>? RouteToHereRequested;

    /// <summary>Aktion: Karte auf die StreetView-Position zentrieren.</summary>
    public event Action<GeoLocation>? CenterMapRequested;

    /// <summary>
    /// Aktion: die angezeigte StreetView-Seite ist einer Kartenposition zugeordnet
    /// worden — Karte live nachführen. Bool: hat der Browser gerade den Fokus.
    /// </summary>
    public event Action<StreetViewFix, bool>? LiveFixChanged;

    private DispatcherTimer? _urlPollTimer;

    /// <summary>Zuletzt vom Poll gemeldete Ziel-URL (gegen Endlosschleife).</summary>
    private string? _lastPolledUrl;

    private bool _isPolling;

    /// <summary>
    /// Ob der Browser <c>document.hasFocus()</c> je mit <c>true</c>
    /// gemeldet hat. Erst dann wird der Fokuswert des Browsers ausgewertet.
    /// </summary>
    private bool _fokusErwiesen;

    /// <summary>
    /// Ob die Karte bedient wurde, nachdem der Browser zuletzt den Fokus hatte.
    /// </summary>
    /// <remarks>
    /// Ohne diesen Hebel meldete die Abfrage dauerhaft „Browser fokussiert“,
    /// nachdem einmal direkt in die WebView geklickt wurde.
    /// </remarks>
    private bool _karteZuletztAngefasst;

    /// <summary>
    /// Merkt, dass die echte Karte nach einem Browserzustand bedient wurde.
    /// </summary>
    internal void KarteWurdeAngefasst() => _karteZuletztAngefasst = true;

    /// <summary>
    /// Liest den Live-Zustand direkt aus dem Browser: die aktuelle Adresse und
    /// <c>document.hasFocus()</c>; siehe <see cref="OnUrlPollTick"/>.
    /// </summary>
    /// <returns>
    /// Die aktuelle <see cref="StreetViewLebendStand"/> oder <see langword="null"/>,
    /// wenn keine Adresse aus dem Browser gelesen werden kann.
    /// </returns>
    private async Task<StreetViewLebendStand?> GetLiveStandAsync()
    {
        string? adresse;
        try
        {
            // Browser is non-null here because the poll tick checks it before starting; a thrown
            // script call means no state this round, not an error.
            var result = await Browser!.InvokeScript("window.location.href");
            adresse = StreetViewLebendAbfrage.LiesAdresse(result);
        }
        catch
        {
            return null; // Laufzeit zeitweise nicht bereit
        }
        if (adresse is null) return null;

        // Defaults to focused: without a proven focus report, or when hasFocus() throws, the
        // browser is treated as active.
        var browserHatFokus = true;
        try
        {
            var fokus = StreetViewLebendAbfrage.LiesFokus(
                await Browser.InvokeScript("document.hasFocus()"));
            // Only a reported true proves the browser can report focus at all; it also clears the
            // map-touched flag, so later map use must set it again.
            if (fokus == true)
            {
                _fokusErwiesen = true;
                _karteZuletztAngefasst = false;
            }

            if (_fokusErwiesen)
            {
                // A map touch after the last focused report overrides whatever the browser says;
                // hasFocus() could otherwise keep returning true after a single click into the
                // WebView.
                if (_karteZuletztAngefasst)
                    browserHatFokus = false;
                else if (fokus is not null)
                    browserHatFokus = fokus.Value;
                // null: Browser meldet nichts → Browser gilt als Aktiv (Altverhalten)
            }
        }
        catch
        {
            // Scheitert document.hasFocus(), gilt der Browser als aktiv.
        }

        return new StreetViewLebendStand(adresse, browserHatFokus);
    }

    /// <summary>
    /// Pollt die URL und den document-Fokus des Browsers (alle 700 ms, solange
    /// das Dock sichtbar ist).
    /// </summary>
    private void OnUrlPollTick(object? sender, EventArgs e)
    {
        // _isPolling keeps at most one poll in flight, since a 700 ms tick can fire while a slow
        // script call is still awaited; ticks during that time are simply dropped.
        if (_isPolling || !IsVisible || Browser is null) return;
        _isPolling = true;
        _ = PollUrlAsync();
    }

    /// <summary>
    /// Liest die URL des Browsers einmal ab. Bei jeder neuen Adresse:
    /// Adressleiste nachführen und (wenn sie parsbar ist)
    /// <see cref="LiveFixChanged"/> auslösen.
    /// </summary>
    private async Task PollUrlAsync()
    {
        try
        {
            var stand = await GetLiveStandAsync();
            if (stand is null) return;
            var url = stand.Value.Adresse;

            // Only a changed address is reported, so an unchanged page does not re-fire
            // LiveFixChanged every tick.
            if (string.Equals(url, _lastPolledUrl, StringComparison.Ordinal)) return;
            // Stored before parsing, so an unparsable address is also not retried on every tick.
            _lastPolledUrl = url;

            // Adressleiste nachführen (bewusst NICHT über Vm.CurrentUrl, sonst
            // würde LoadCurrentUrl den Browser hier noch einmal navigieren).
            if (UrlBox is not null) UrlBox.Text = url;

            // An address that does not parse to a fix still updates the address box but raises no
            // event.
            if (StreetViewUrlParser.TryParse(url) is { } fix)
                LiveFixChanged?.Invoke(fix, stand.Value.BrowserHatFokus);
        }
        catch
        {
            // Live folgen ist optional — Lesefehler still schlucken.
        }
        finally
        {
            // Reset in finally so a failed or early-returning poll cannot block all later ticks.
            _isPolling = false;
        }
    }

    private void StartUrlPolling()
    {
        if (Browser is null) return;
        // The timer is created once and afterwards only toggled, so hiding and showing the dock
        // never adds a second Tick handler.
        if (_urlPollTimer is not null)
        {
            _urlPollTimer.IsEnabled = true;
            return;
        }

        // Background priority keeps polling behind input and rendering on the UI thread.
        _urlPollTimer = new DispatcherTimer(DispatcherPriority.Background)
        {
            Interval = TimeSpan.FromMilliseconds(700),
        };
        _urlPollTimer.Tick += OnUrlPollTick;
        _urlPollTimer.Start();
    }

    private void StopUrlPolling()
    {
        if (_urlPollTimer is not null) _urlPollTimer.IsEnabled = false;
    }

    private void OnControlPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        // Visibility alone drives polling; a hidden dock never queries the browser.
        if (e.Property != IsVisibleProperty) return;
        if (IsVisible) StartUrlPolling();
        else StopUrlPolling();
    }

    private void OnVmPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(StreetViewDockViewModel.CurrentUrl)) return;
        // Die hier geladene URL merken, damit der nächste Poll sie nicht als
        // Browser-Wechsel meldet (verhindert die Map→StreetView→Map-Schleife).
        _lastPolledUrl = Vm.CurrentUrl;
        LoadCurrentUrl();
    }

    private void LoadCurrentUrl()
    {
        // Posted to the UI thread so setting Source works even when CurrentUrl changes from
        // another thread; Browser is read inside the callback.
        Dispatcher.UIThread.Post(() =>
        {
            try
            {
                if (Browser is null) return;
                var url = Vm.CurrentUrl;
                // Empty, whitespace or relative addresses are ignored and the current page stays
                // loaded.
                if (string.IsNullOrWhiteSpace(url)) return;
                if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)) return;
                Browser.Source = uri;
            }
            catch (Exception ex)
            {
                DebugLog.Write($"[StreetView] Adresse konnte nicht geladen werden: {ex.Message}");
            }
        });
    }

    // ── Toolbar ──────────────────────────────────────────────────────────

    private void OnBackClick(object? sender, RoutedEventArgs e)
    {
        try { if (Browser!.CanGoBack) Browser.GoBack(); } catch { /* ignore */ }
    }

    private void OnForwardClick(object? sender, RoutedEventArgs e)
    {
        try { if (Browser!.CanGoForward) Browser.GoForward(); } catch { /* ignore */ }
    }

    private void OnRefreshClick(object? sender, RoutedEventArgs e)
    {
        try { Browser!.Refresh(); } catch { /* ignore */ }
    }

    /// <summary>
    /// Home reloads Vm.CurrentUrl, which may differ from the page the user has navigated to inside
    /// the browser.
    /// </summary>
    private void OnHomeClick(object? sender, RoutedEventArgs e) => LoadCurrentUrl();

    private void OnOpenInBrowserClick(object? sender, RoutedEventArgs e)
    {
        if (!string.IsNullOrWhiteSpace(Vm.CurrentUrl))
            SearchResultViewModel.OpenUrl(Vm.CurrentUrl);
    }

    private void OnOpenUrlClick(object? sender, RoutedEventArgs e) => NavigateToUrlBox();

    private void OnUrlBoxKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
            NavigateToUrlBox();
    }

    private void NavigateToUrlBox()
    {
        var text = UrlBox?.Text;
        if (string.IsNullOrWhiteSpace(text)) return;
        if (!text.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
            !text.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            text = "https://" + text;
        }
        // Assigning CurrentUrl triggers OnVmPropertyChanged, which records the address and loads
        // it.
        Vm.CurrentUrl = text;
    }

    private void OnCreatePoiClick(object? sender, RoutedEventArgs e)
        => Raise(CreatePoiRequested);

    private void OnStartRouteHereClick(object? sender, RoutedEventArgs e)
        => Raise(StartRouteHereRequested);

    private void OnViaPointClick(object? sender, RoutedEventArgs e)
        => Raise(ViaPointRequested);

    private void OnRouteToHereClick(object? sender, RoutedEventArgs e)
        => Raise(RouteToHereRequested);

    private void OnCenterMapClick(object? sender, RoutedEventArgs e)
        => Raise(CenterMapRequested);

    private void Raise(Action<GeoLocation>? handler)
    {
        // With no known location all location actions do nothing rather than raising with null.
        var loc = Vm.Location;
        if (loc is not null) handler?.Invoke(loc);
    }

    private void OnUndockClick(object? sender, RoutedEventArgs e) => UndockRequested?.Invoke();

    private void OnCloseClick(object? sender, RoutedEventArgs e) => CloseRequested?.Invoke();
}
