/*
 * Hosts an embedded web view in its own window and keeps track of its current address, both from
 * finished navigations and by polling the page every 700 ms while the window is visible.
 * AttachContext supplies the main view model and a map-centering callback, and subscribes to
 * navigation events. Navigate and NavigateThenRunOnce set the home address, and the second also
 * queues a script to run after the next completed navigation. The route buttons read the live
 * address from the page, parse a location and name from it with GoogleMapsUrlHelper, and hand them
 * to the view model. UpdateActionStates recomputes button availability on the UI thread after each
 * address or context change.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Models;

namespace DorsaTia.App.Views;

// Eigenständiges Browserfenster für die POI-Suche. In-Page-Navigation
// bleibt via NativeWebView aktiv, wird per URL-Polling erfasst und ermöglicht das Übernehmen der
// aktuell angezeigten Google-Maps-URL als Routenpunkt / Startpunkt / Via-Punkt / Endpunkt direkt hier
// im Fenster statt für jede Aktion erst zurück ins Hauptfenster wechseln zu müssen. Die Buttons
// Start-/Via-/Endpunkt werden nur sichtbar, sobald (a) aktuell eine Google-Maps-URL ausgewählt ist
// und (b) das zugehörige Hauptfenster bzw. eine Route mit genügend Punkten bekannt ist.
public partial class InternalBrowserWindow : Window, IWindowPersistance
{
    /// <summary>
    /// Set by AttachContext and null until then; while it is null, the route handlers return early
    /// and their buttons stay hidden.
    /// </summary>
    private MainWindowViewModel? _main;
    /// <summary>
    /// Called with latitude, longitude and zoom, in that order, by OnCenterMapClick.
    /// </summary>
    private Action<double, double, double>? _centerMap;
    /// <summary>
    /// Created on the first StartUrlPolling call and afterwards only enabled or disabled, so the
    /// Tick handler is subscribed once.
    /// </summary>
    private DispatcherTimer? _urlPollTimer;
    /// <summary>
    /// Last address seen by polling or set by Navigate; a tick touches the UI only when the page's
    /// address differs from it in an ordinal comparison.
    /// </summary>
    private string? _lastPolledUrl;
    /// <summary>
    /// Reentrancy guard: the awaited script call in a tick can outlast the 700 ms interval, so
    /// overlapping ticks return at once.
    /// </summary>
    private bool _isPolling;
    private bool _isFullScreen;
    /// <summary>
    /// Consumed and cleared by RunPendingScriptIfAny on the next NavigationCompleted, so a queued
    /// script runs at most once.
    /// </summary>
    private string? _pendingScript;
    /// <summary>
    /// True while SetFavorites assigns items and selection, so OnFavoriteSelected ignores the
    /// selection changes those assignments raise.
    /// </summary>
    private bool _favoritesSyncing;
    private Action<BrowserFavorite>? _onFavoriteSelected;

    public string PersistanceName { get; }

    public InternalBrowserWindow()
        : this("InternalBrowserView")
    {
    }

    public InternalBrowserWindow(string persistanceName)
    {
        // A blank or whitespace name falls back to the same default that the parameterless
        // constructor passes.
        PersistanceName = string.IsNullOrWhiteSpace(persistanceName) ? "InternalBrowserView" : persistanceName;
        InitializeComponent();
        WindowPositionManager.Current.Attach(this);

        // In-Page-Navigation (z.B. Google Maps aktualisiert Adressleiste nach Suche ohne neuen
        // HTML-Request) löst kein NavigationCompleted aus - die URL-Adressleiste und die
        // Sichtbarkeit der Kontextbuttons müssen wir daher zyklisch nachziehen.
        PropertyChanged += OnWindowPropertyChanged;
    }

    /// <summary>
    /// Polling follows visibility: showing the window resumes the timer and hiding it pauses it.
    /// </summary>
    private void OnWindowPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Property == IsVisibleProperty)
        {
            if (IsVisible)
            {
                StartUrlPolling();
            }
            else
            {
                StopUrlPolling();
            }
        }
    }

    public string? HomeUrl { get; private set; }
    public string? CurrentUrl { get; private set; }

    public void AttachContext(MainWindowViewModel main, Action<double, double, double>? centerMap)
    {
        _main = main;
        _centerMap = centerMap;
        // Address updates from finished navigations and queued scripts depend on this
        // subscription, so they only take effect once AttachContext has run.
        Browser.NavigationCompleted += OnNavigationCompleted;
        UpdateActionStates();
    }

    public void Navigate(string url, string title)
    {
        HomeUrl = url;
        CurrentUrl = url;
        Title = title;
        if (TitleText != null)
            TitleText.Text = title;
        if (UrlBox != null)
            UrlBox.Text = url;
        // Callers must pass an absolute URL, because new Uri throws for relative or malformed
        // input.
        Browser.Source = new Uri(url);
        // Seeding the polled value stops the next tick from treating the address just set as a
        // change.
        _lastPolledUrl = url;
        UpdateActionStates();

        // An already visible window gets no visibility change to start the timer, so it is enabled
        // here; StartUrlPolling just re-enables an existing timer.
        if (IsVisible)
        {
            StartUrlPolling();
        }
    }

    // Das Skript wird erst nach abgeschlossener Navigation einmalig ausgefuehrt.
    public void NavigateThenRunOnce(string url, string title, string script)
    {
        // Stored before navigating so the NavigationCompleted raised by this load finds it; a
        // second call before completion replaces the earlier script.
        _pendingScript = script;
        Navigate(url, title);
    }

    private async void RunPendingScriptIfAny()
    {
        var script = _pendingScript;
        if (string.IsNullOrEmpty(script)) return;
        // Cleared before the await, so a NavigationCompleted arriving during the await does not
        // run the same script again.
        _pendingScript = null;
        try
        {
            await Browser.InvokeScript(script);
        }
        catch (Exception ex)
        {
            Trace.WriteLine("InternalBrowserWindow: Skript nach Navigation fehlgeschlagen: " + ex.Message);
        }
    }

    private void StartUrlPolling()
    {
        if (Browser == null) return;
        if (_urlPollTimer != null)
        {
            _urlPollTimer.IsEnabled = true;
            return;
        }
        // Background priority lets input and rendering run ahead of the poll.
        _urlPollTimer = new DispatcherTimer(DispatcherPriority.Background) { Interval = TimeSpan.FromMilliseconds(700) };
        _urlPollTimer.Tick += OnUrlPollTick;
        _urlPollTimer.Start();
    }

    private void StopUrlPolling()
    {
        if (_urlPollTimer != null)
        {
            _urlPollTimer.IsEnabled = false;
        }
    }

    private async void OnUrlPollTick(object? sender, EventArgs e)
    {
        if (_isPolling || !IsVisible || Browser == null) return;
        _isPolling = true;
        try
        {
            // GetLiveUrlAsync also writes CurrentUrl, so the cached address is refreshed on every
            // successful tick even when it has not changed.
            var url = await GetLiveUrlAsync();
            // Returning here still passes through finally, which clears the guard.
            if (string.IsNullOrEmpty(url)) return;

            if (!string.Equals(url, _lastPolledUrl, StringComparison.Ordinal))
            {
                _lastPolledUrl = url;
                CurrentUrl = url;
                if (UrlBox != null) UrlBox.Text = url;
                UpdateActionStates();
            }
        }
        catch
        {
        }
        finally
        {
            _isPolling = false;
        }
    }

    public void SetFavorites(IReadOnlyList<BrowserFavorite> favorites, BrowserFavorite? selected, Action<BrowserFavorite>? onSelected)
    {
        if (FavoritesBox == null)
        {
            return;
        }
        _onFavoriteSelected = onSelected;
        _favoritesSyncing = true;
        try
        {
            // The guard is reset in finally, so an exception during assignment cannot leave later
            // user selections suppressed; the box is hidden when the list is empty.
            FavoritesBox.ItemsSource = favorites;
            FavoritesBox.SelectedItem = selected;
            FavoritesBox.IsVisible = favorites.Count > 0;
        }
        finally
        {
            _favoritesSyncing = false;
        }
    }

    private void OnFavoriteSelected(object? sender, SelectionChangedEventArgs e)
    {
        if (_favoritesSyncing)
        {
            return;
        }
        if (FavoritesBox?.SelectedItem is not BrowserFavorite fav)
        {
            return;
        }
        // A favorite whose Url is not absolute is ignored without navigating or invoking the
        // callback.
        if (!Uri.TryCreate(fav.Url, UriKind.Absolute, out var uri))
        {
            return;
        }
        // A chosen favorite becomes the new home address, just as Navigate sets it.
        HomeUrl = fav.Url;
        CurrentUrl = fav.Url;
        if (UrlBox != null)
        {
            UrlBox.Text = fav.Url;
        }
        Browser.Source = uri;
        _onFavoriteSelected?.Invoke(fav);
    }

    private void OnBackClick(object? sender, RoutedEventArgs e)
    {
        if (Browser.CanGoBack) Browser.GoBack();
    }

    private void OnForwardClick(object? sender, RoutedEventArgs e)
    {
        if (Browser.CanGoForward) Browser.GoForward();
    }

    private void OnRefreshClick(object? sender, RoutedEventArgs e)
    {
        Browser.Refresh();
    }

    private void OnHomeClick(object? sender, RoutedEventArgs e)
    {
        if (!string.IsNullOrEmpty(HomeUrl))
        {
            CurrentUrl = HomeUrl;
            if (UrlBox != null) UrlBox.Text = HomeUrl;
            Browser.Source = new Uri(HomeUrl);
        }
    }

    private async void OnOpenInBrowserClick(object? sender, RoutedEventArgs e)
    {
        // GetLiveUrlAsync already falls back to the cached address when the page cannot be
        // queried.
        var url = await GetLiveUrlAsync() ?? CurrentUrl;
        if (!string.IsNullOrEmpty(url))
        {
            SearchResultViewModel.OpenUrl(url);
        }
    }

    private void OnOpenUrlClick(object? sender, RoutedEventArgs e)
    {
        NavigateToUrlBox();
    }

    private void OnUrlBoxKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            NavigateToUrlBox();
        }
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

        // If the text still does not form an absolute URI, nothing happens and no message is
        // shown.
        if (Uri.TryCreate(text, UriKind.Absolute, out var uri))
        {
            CurrentUrl = text;
            Browser.Source = uri;
        }
    }

    private void OnToggleFullScreenClick(object? sender, RoutedEventArgs e)
    {
        _isFullScreen = !_isFullScreen;
        WindowState = _isFullScreen ? WindowState.FullScreen : WindowState.Normal;
        if (FullScreenButton != null)
        {
            // The button content switches between two icon characters to show the current mode.
            FullScreenButton.Content = _isFullScreen ? "\uE1D8" : "\uE1D9";
        }
    }

    private void OnCloseClick(object? sender, RoutedEventArgs e)
    {
        // Hide keeps the window instance for reuse; the visibility handler would pause the timer
        // as well.
        StopUrlPolling();
        Hide();
    }

    private void OnNavigationCompleted(object? sender, WebViewNavigationCompletedEventArgs e)
    {
        // Without a request the previous address is kept, but the buttons are still refreshed and
        // any queued script still runs.
        if (e.Request != null)
        {
            CurrentUrl = e.Request.ToString();
            if (UrlBox != null) UrlBox.Text = CurrentUrl;
        }
        UpdateActionStates();
        RunPendingScriptIfAny();
    }

    private async void OnStartRouteHereClick(object? sender, RoutedEventArgs e)
    {
        if (_main == null) return;
        // Resolving from the live page address matters because in-page navigation may have changed
        // the location since the last cached value.
        var (loc, name) = await ResolveLocationAndNameAsync();
        if (loc == null)
        {
            ShowInvalidLocation();
            return;
        }
        // A new route needs only a resolved location, which is why its button does not depend on
        // the route point count.
        _main.StartNewRouteAt(loc, name);
    }

    private async void OnViaPointClick(object? sender, RoutedEventArgs e)
    {
        if (_main == null) return;
        var (loc, name) = await ResolveLocationAndNameAsync();
        if (loc == null)
        {
            ShowInvalidLocation();
            return;
        }
        // The button for this action is shown only when the selected route has at least two
        // points, so there is a segment to insert into.
        await _main.InsertViaPointAtNearestSegmentAsync(loc, name);
    }

    private async void OnRouteToHereClick(object? sender, RoutedEventArgs e)
    {
        if (_main == null) return;
        var (loc, name) = await ResolveLocationAndNameAsync();
        if (loc == null)
        {
            ShowInvalidLocation();
            return;
        }
        // The button for this action needs at least one existing route point to append after.
        await _main.AppendPointToCurrentRouteAsync(loc, name);
    }

    private async void OnCenterMapClick(object? sender, RoutedEventArgs e)
    {
        if (_centerMap == null) return;
        var url = await GetLiveUrlAsync() ?? CurrentUrl;
        var position = GoogleMapsUrlHelper.TryGetLocationFromGoogleMapsUrl(url);
        // Only valid parsed positions move the map; otherwise the click does nothing and no status
        // message is set.
        if (position is { IsValid: true })
        {
            _centerMap(position.Latitude, position.Longitude, position.Zoom);
        }
    }

    // Bei In-Page-Navigation (z.B. Klick auf ein Suchergebnis im Google-Maps-Panel) ist der gecachte
    // Wert veraltet. Darum die URL hier frisch aus der Seite holen und nur als Rueckfall den
    // gecachten Wert verwenden.
    private async System.Threading.Tasks.Task<string?> GetLiveUrlAsync()
    {
        try
        {
            var result = await Browser.InvokeScript("window.location.href");
            if (!string.IsNullOrEmpty(result))
            {
                var trimmed = result.Trim();
                if (trimmed.Length >= 2 && trimmed[0] == '"' && trimmed[^1] == '"')
                {
                    trimmed = JsonSerializer.Deserialize<string>(trimmed) ?? trimmed;
                }
                CurrentUrl = trimmed;
                return trimmed;
            }
        }
        catch
        {
            // WebView-InvokeScript schlaegt z.B. vor dem ersten Laden fehl; auf den gecachten Wert zurueckfallen.
        }
        // Reached when the script returns nothing or throws; the result is then null if no address
        // was ever set.
        return CurrentUrl;
    }

    private async System.Threading.Tasks.Task<(GeoLocation? Location, string? Name)> ResolveLocationAndNameAsync()
    {
        var url = await GetLiveUrlAsync() ?? CurrentUrl;
        var location = GoogleMapsUrlHelper.TryGetLocationFromGoogleMapsUrl(url);
        // Returning (null, null) makes each caller show the status message; a valid location can
        // still come with a null name.
        if (location is not { IsValid: true })
        {
            return (null, null);
        }
        var name = GoogleMapsUrlHelper.TryGetNameFromGoogleMapsUrl(url);
        return (location.Location, name);
    }

    private void ShowInvalidLocation()
    {
        if (_main != null)
        {
            // The message goes to the main window's status text because this window has no status
            // area of its own.
            _main.StatusText = Loc.Instance["Browser_FailedToResolveLocation"];
        }
    }

    private void UpdateActionStates()
    {
        // Posting queues the work on the UI thread, so it runs after the current handler returns
        // and CanGoBack and CanGoForward reflect the finished navigation.
        Dispatcher.UIThread.Post(() =>
        {
            if (Browser == null) return;
            if (BackButton != null) BackButton.IsEnabled = Browser.CanGoBack;
            if (ForwardButton != null) ForwardButton.IsEnabled = Browser.CanGoForward;

            var hasGoogleMapsLocation = GoogleMapsUrlHelper.TryGetLocationFromGoogleMapsUrl(CurrentUrl) is { IsValid: true };
            // 0 when there is no context, no selected route or no source route. With one point
            // only Route-to-here is offered; with two or more, Via-point appears as well.
            var routePointCount = _main?.RoutesList.SelectedItem?.SourceRoute?.RoutePoints.Count ?? 0;
            var canAddViaOrEnd = routePointCount >= 1;
            var canAddViaPoint = routePointCount >= 2;

            if (StartRouteButton != null)
            {
                StartRouteButton.IsVisible = hasGoogleMapsLocation && _main != null;
            }
            if (ViaPointButton != null)
            {
                ViaPointButton.IsVisible = hasGoogleMapsLocation && canAddViaPoint;
            }
            if (RouteToHereButton != null)
            {
                RouteToHereButton.IsVisible = hasGoogleMapsLocation && canAddViaOrEnd;
            }
            if (CenterMapButton != null)
            {
                // Centering needs only the callback and a parsable map address, not a view model
                // or an existing route.
                CenterMapButton.IsVisible = hasGoogleMapsLocation && _centerMap != null;
            }
        });
    }
}
