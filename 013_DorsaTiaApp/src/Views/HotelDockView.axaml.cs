using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Hotels;
using DorsaTia.Core.Models;

namespace DorsaTia.App.Views
{
    /// Das Hotel-Fenster: ein echtes Browserfenster fuer Hotelseiten.
    /// Liest die geladene Seite aus und reicht Adresse und Ortsdaten an das Kartenfenster weiter.
    public partial class HotelDockView : UserControl
    {
        /// Bittet den Besitzer, das Fenster zu schliessen.
        public event Action? CloseRequested;

        /// Bittet den Besitzer, das Fenster abzudocken.
        public event Action? UndockRequested;

        /// Den Fundpunkt als POI anlegen.
        public event Action<HotelFund>? CreatePoiRequested;

        /// Route am Fundort starten.
        public event Action<GeoLocation>? StartRouteHereRequested;

        /// Fundort als Zwischenziel.
        public event Action<GeoLocation>? ViaPointRequested;

        /// Route zum Fundort.
        public event Action<GeoLocation>? RouteToHereRequested;

        /// <summary>
        /// Centres the map on the found location.
        /// </summary>
        public event Action<GeoLocation>? CenterMapRequested;

        /// <summary>
        /// Set only through Verbinde; null until then, and every handler checks it.
        /// </summary>
        public HotelDockViewModel? Vm { get; private set; }

        /// Zuletzt gemeldete Seitenadresse; daran wird ein Seitenwechsel erkannt.
        private string? _letzteAdresse;
        /// <summary>
        /// Exists only while the panel is visible.
        /// </summary>
        private DispatcherTimer? _beobachter;

        public HotelDockView()
        {
            InitializeComponent();
            PropertyChanged += OnControlPropertyChanged;
        }

        public void Verbinde(HotelDockViewModel vm)
        {
            // Unhooks the previous view model, so rebinding does not leave two handlers navigating
            // the browser.
            if (Vm != null)
                Vm.PropertyChanged -= OnVmPropertyChanged;

            Vm = vm;
            DataContext = vm;
            vm.PropertyChanged += OnVmPropertyChanged;
            // Lets the view model steer the browser directly, besides the AktuelleAdresse change
            // notification.
            vm.Navigiere = Gehe;

            // Loads the view model's current address at once, as no change notification will
            // arrive for it.
            Gehe(vm.AktuelleAdresse);
        }

        private void OnControlPropertyChanged(object? sender, Avalonia.AvaloniaPropertyChangedEventArgs e)
        {
            // Die Seite wird nur abgefragt, solange das Fenster zu sehen ist. Eine
            // dauerhaft mitlaufende Abfrage wuerde ein auf den Hintergrund gestelltes
            // Hotelfenster weiter verfolgen.
            if (e.Property != IsVisibleProperty) return;

            if (Equals(e.NewValue, true))
                StarteBeobachter();
            else
                StoppeBeobachter();
        }

        private void StarteBeobachter()
        {
            // Guards against a second timer when visibility is reported true twice in a row.
            // Otherwise two ticks would race on the same page.
            if (_beobachter != null) return;

            _beobachter = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1200) };
            // Ticks are not serialized. A slow script call can still be pending when the next
            // tick, 1.2 s later, starts another check.
            _beobachter.Tick += async (_, _) => await PruefeSeiteAsync();
            _beobachter.Start();
        }

        private void StoppeBeobachter()
        {
            _beobachter?.Stop();
            // Dropping the reference lets the next visible state build a fresh timer with its own
            // handler.
            _beobachter = null;
        }

        /// Liest die aktuelle Adresse und wertet Hotelseiten aus.
        private async Task PruefeSeiteAsync()
        {
            if (Vm == null) return;
            try
            {
                var rohAdresse = await Browser.InvokeScript("window.location.href") as string;
                // The script result comes back JSON-quoted, so the surrounding quotes are stripped
                // before the address is compared or classified.
                var adresse = rohAdresse?.Trim('"');
                if (string.IsNullOrEmpty(adresse)) return;

                // A change of page is detected by exact ordinal comparison with the last reported
                // address. Even a changed fragment or query counts as a new page.
                var seitenwechsel = !string.Equals(adresse, _letzteAdresse, StringComparison.Ordinal);
                _letzteAdresse = adresse;

                if (!HotelSeitenLeser.IstHotelseite(adresse))
                {
                    if (seitenwechsel)
                        Vm.WerteSeiteAus(adresse, null); // die fremde Seite hinterlaesst keinen Restfund
                    return;
                }

                // Gleiche Seite, schon ausgewertet: nicht erneut auswerten.
                if (!seitenwechsel && Vm.HatFund) return;

                // Only runs for a hotel page that is new, or whose earlier read gave no result.
                // The full HTML is fetched at most once per address while a result stands.
                var rohText = await Browser.InvokeScript("document.documentElement.outerHTML") as string;
                Vm.WerteSeiteAus(adresse, Entschluessele(rohText));
            }
            catch
            {
                // Die Seite ist nicht zugaenglich; der Beobachter probiert es beim naechsten Tick.
            }
        }

        /// Avalonia liefert die Seite JSON-escaped; ohne JsonSerializer blieben die Unicode-
        /// Escapes stehen. Ganz ohne JSON-Form ist der Rohtext die HTML-Quelle selbst.
        private static string? Entschluessele(string? roh)
        {
            if (string.IsNullOrEmpty(roh)) return null;
            // A JSON null yields null, which falls back to the raw text. Input that is not valid
            // JSON is passed on unchanged.
            try { return JsonSerializer.Deserialize<string>(roh) ?? roh; }
            catch (JsonException) { return roh; }
        }

        private void OnVmPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(HotelDockViewModel.AktuelleAdresse) && Vm != null)
                Gehe(Vm.AktuelleAdresse);
        }

        private void Gehe(string adresse)
        {
            if (string.IsNullOrWhiteSpace(adresse)) return;
            // Navigation is posted to the UI thread because Gehe is also reached through
            // vm.Navigiere and property changes, whose thread is not fixed.
            Dispatcher.UIThread.Post(() =>
            {
                try
                {
                    // Relative or malformed addresses are ignored silently rather than thrown.
                    if (Uri.TryCreate(adresse, UriKind.Absolute, out var uri))
                        Browser.Source = uri;
                }
                catch
                {
                    // WebView nicht verfuegbar oder Navigation fehlgeschlagen: kein Absturz.
                }
            });
        }

        private void OnBackClick(object? sender, RoutedEventArgs e)
        {
            try { if (Browser.CanGoBack) Browser.GoBack(); } catch { }
        }

        private void OnForwardClick(object? sender, RoutedEventArgs e)
        {
            try { if (Browser.CanGoForward) Browser.GoForward(); } catch { }
        }

        private void OnRefreshClick(object? sender, RoutedEventArgs e)
        {
            try { Browser.Refresh(); } catch { }
        }

        /// Oeffnet die im Kombinationsfeld gewaehlte Favoritenadresse.
        private void OnHomeClick(object? sender, RoutedEventArgs e)
        {
            if (Vm?.GewaehlterFavorit is { } favorit)
                Gehe(favorit.Adresse);
        }

        /// Oeffnet die zuletzt erfasste Seite im externen Browser; ohne erfasste Seite
        /// die aktuelle Adresse als Notnagel.
        private void OnOpenInBrowserClick(object? sender, RoutedEventArgs e)
        {
            // _letzteAdresse is only set by the timer, so before the first successful tick the
            // view model's address is used.
            var adresse = _letzteAdresse ?? Vm?.AktuelleAdresse;
            if (!string.IsNullOrWhiteSpace(adresse))
                SearchResultViewModel.OpenUrl(adresse);
        }

        private void OnCreatePoiClick(object? sender, RoutedEventArgs e)
        {
            if (Vm?.Fund is { HatOrt: true } fund)
                CreatePoiRequested?.Invoke(fund);
        }

        // Die Hotelseite bietet keine Routenfuehrung, darum werden ihre Orte hier an die
        // normalen Wegpunkt-Funktionen weitergereicht.
        private void OnStartRouteHereClick(object? sender, RoutedEventArgs e)
            => MeldeOrt(StartRouteHereRequested);

        private void OnViaPointClick(object? sender, RoutedEventArgs e)
            => MeldeOrt(ViaPointRequested);

        private void OnRouteToHereClick(object? sender, RoutedEventArgs e)
            => MeldeOrt(RouteToHereRequested);

        private void OnCenterMapClick(object? sender, RoutedEventArgs e)
            => MeldeOrt(CenterMapRequested);

        private void MeldeOrt(Action<GeoLocation>? ziel)
        {
            // Does nothing without a located result or without a subscriber, so the buttons never
            // raise a location they lack.
            if (Vm?.Fund is { HatOrt: true } fund && ziel is not null)
                ziel(new GeoLocation(fund.Breite!.Value, fund.Laenge!.Value));
        }

        private void OnUndockClick(object? sender, RoutedEventArgs e)
            => UndockRequested?.Invoke();

        private void OnCloseClick(object? sender, RoutedEventArgs e)
            => CloseRequested?.Invoke();
    }
}
