/*
 * Hosts a WebView2 browser in a WPF window and turns what it shows into map data for the rest of
 * the application. Setting Url navigates through OnUrlPropertyChanged. The browser's SourceChanged
 * writes the loaded address back into CurrentUrl and Url, and the CurrentUrl callback together
 * with UrlHelper derives the location and the Can… flags that gate the commands. The Messenger
 * connects it to other parts: page scanners report hotel, pitch and campsite locations that become
 * pending POI view models, and loading messages filtered by InstanceName drive IsLoading. The
 * constructor, then the Loaded, CoreWebView2 initialization and Unloaded handlers, set up and tear
 * down browser events and message registrations in that order, and the static NavigateTo methods
 * either reuse an open non-modal window, found by title or instance name, or create and show a new
 * one.
 */
namespace DorsaTia.Views
{
    using GalaSoft.MvvmLight.Messaging;

    using Microsoft.Web.WebView2.Core;

    using DorsaTia.Core.Gpx;

    using HtmlAgilityPack;

    using Microsoft.Win32.SafeHandles;

    using Newtonsoft.Json;

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using DorsaTia.BrowserExtensions;
    using DorsaTia.Commands;
    using DorsaTia.Contracts;
    using DorsaTia.CustomControls;
    using DorsaTia.Extensions;
    using DorsaTia.Helpers;
    using DorsaTia.Managers;
    using DorsaTia.Messages;
    using DorsaTia.Models;
    using DorsaTia.Properties;
    using DorsaTia.Routing;
    using DorsaTia.ViewModels;
    using System.Windows.Input;
    using Microsoft.Web.WebView2.Wpf;

    /// <summary>
    /// WebBrowser passend zum Aktion-Dialog.
    /// </summary>
    public partial class ModalBrowserView2 : Window, IDisposable, IWindowPersistance
    {
        /// <summary>
        /// Instance name that marks the Street View window: OnStreetviewUrlChanged follows a
        /// StreetviewUrlChangedMessage only in a window whose InstanceName equals this value, so
        /// callers must pass it to NavigateTo to get that behaviour.
        /// </summary>
        public const string InstanceNameStreetView = "StreetViewInstance";

        /// <summary>
        /// Shared by every window of this class, because it is static; each run of OnLoaded adds an
        /// F11 KeyGesture to its InputGestures collection.
        /// </summary>
        public static RoutedCommand ToggleFullScreenCommand = new RoutedCommand();
        /// <summary>
        /// False by default and set by NavigateToCore; it decides whether closing sets
        /// DialogResult, which WPF allows only for a window opened with ShowDialog.
        /// </summary>
        public static readonly DependencyProperty IsModalWindowProperty = DependencyProperty.Register("IsModalWindow", typeof(bool), typeof(ModalBrowserView2), new PropertyMetadata(false));
        public static readonly DependencyProperty IsFullScreenProperty = DependencyProperty.Register("IsFullScreen", typeof(bool), typeof(ModalBrowserView2), new PropertyMetadata(false));
        /// <summary>
        /// Starts true so the busy state shows before the first load; OnBrowserFrameLoadEnd clears
        /// it and OnBrowserFrameLoadStart sets it again, each only for messages carrying this
        /// window's InstanceName.
        /// </summary>
        public static readonly DependencyProperty IsLoadingProperty = DependencyProperty.Register("IsLoading", typeof(bool), typeof(ModalBrowserView2), new PropertyMetadata(true));
        /// <summary>
        /// Requested address. WPF calls OnUrlPropertyChanged only when the new value differs from
        /// the old one, so assigning the address Url already holds neither reloads the page nor
        /// withdraws POI previews.
        /// </summary>
        public static readonly DependencyProperty UrlProperty = DependencyProperty.Register("Url", typeof(string), typeof(ModalBrowserView2), new PropertyMetadata("", OnUrlPropertyChanged));
        /// <summary>
        /// Address actually loaded; each change runs OnCurrentUrlPropertyChanged, which recomputes
        /// the Can… flags and the Google Maps location from it.
        /// </summary>
        public static readonly DependencyProperty CurrentUrlProperty = DependencyProperty.Register("CurrentUrl", typeof(string), typeof(ModalBrowserView2), new PropertyMetadata(default(string), OnCurrentUrlPropertyChanged));
        /// <summary>
        /// Position in the map control's Location type; it is updated from Street View messages,
        /// URL parsing and the hotel, pitch and campsite handlers, and those handlers use it as the
        /// position of the POIs they build.
        /// </summary>
        public static readonly DependencyProperty CurrentLocationProperty = DependencyProperty.Register("CurrentLocation", typeof(Microsoft.Maps.MapControl.WPF.Location), typeof(ModalBrowserView2), new PropertyMetadata());
        /// <summary>
        /// Parsed Google Maps location; its validity is the CanExecute test of
        /// CenterMapAtKnownLocationCommand, and a null value disables that command.
        /// </summary>
        public static readonly DependencyProperty CurrentGoogleMapsLocationProperty = DependencyProperty.Register("CurrentGoogleMapsLocation", typeof(GoogleMapsLocation), typeof(ModalBrowserView2), new PropertyMetadata());
        public static readonly DependencyProperty IsCopyUrlAndExitEnabledProperty = DependencyProperty.Register("IsCopyUrlAndExitEnabled", typeof(bool), typeof(ModalBrowserView2), new PropertyMetadata(false));
        /// <summary>
        /// Set by NavigateToCore; while it is false, the CurrentUrl callback leaves CanCreatePOI
        /// alone and OnBookingComHotelLocationFound ignores hotel locations.
        /// </summary>
        public static readonly DependencyProperty IsCreatePOIEnabledProperty = DependencyProperty.Register("IsCreatePOIEnabled", typeof(bool), typeof(ModalBrowserView2), new PropertyMetadata(false));
        /// <summary>
        /// Gates POI creation and the start, via and end route commands; turning it false runs
        /// OnCanCreatePoiPropertyChanged, which drops both pending POIs.
        /// </summary>
        public static readonly DependencyProperty CanCreatePOIProperty = DependencyProperty.Register("CanCreatePOI", typeof(bool), typeof(ModalBrowserView2), new PropertyMetadata(false, OnCanCreatePoiPropertyChanged));
        /// <summary>
        /// True by default and reset to true on every source change; only a Google Earth location
        /// found in Browser_SourceChanged turns it off.
        /// </summary>
        public static readonly DependencyProperty CanStartOrEndRouteProperty = DependencyProperty.Register("CanStartOrEndRoute", typeof(bool), typeof(ModalBrowserView2), new PropertyMetadata(true));
        /// <summary>
        /// Recomputed from each CurrentUrl. It enables the Google Maps route import, the
        /// external-open command and the sharing command, and its true value disables the start,
        /// via and end route commands.
        /// </summary>
        public static readonly DependencyProperty CanCreateRouteFromGoogleMapsProperty = DependencyProperty.Register("CanCreateRouteFromGoogleMaps", typeof(bool), typeof(ModalBrowserView2), new PropertyMetadata(false));
        public static readonly DependencyProperty CanCreateRouteFromKurvigerProperty = DependencyProperty.Register("CanCreateRouteFromKurviger", typeof(bool), typeof(ModalBrowserView2), new PropertyMetadata(false));
        public static readonly DependencyProperty IsCrosshairEnabledProperty = DependencyProperty.Register("IsCrosshairEnabled", typeof(bool), typeof(ModalBrowserView2), new PropertyMetadata(false));

        /// <summary>
        /// Guard that makes Dispose(bool) run its release code only once.
        /// </summary>
        bool _disposed;
        /// <summary>
        /// Script queued through PendingScript. RunPendingScriptAsync takes it and runs it after
        /// the next successful navigation, so at most one script waits and a newer assignment
        /// replaces an older one.
        /// </summary>
        private string pendingScript;
        private BrowserFavorite poiSearchFavorite;
        /// <summary>
        /// User agent captured before the first override for a Google accounts navigation; it stays
        /// null until then, so the later restore returns to the browser's own agent.
        /// </summary>
        private string savedUserAgent;
        /// <summary>
        /// The command fields below are created on the first read of their properties and then
        /// reused, so each property returns the same ICommand instance for the window's lifetime.
        /// </summary>
        private ICommand startRouteHereCommand;
        private ICommand createViaPointHereCommand;
        private ICommand endRouteHereCommand;
        private ICommand centerMapAtKnownLocationCommand;
        private ICommand createRouteFromGoogleMapsRouteCommand;
        private ICommand createRouteFromKurvigerRouteCommand;
        private ICommand openRouteInExternalBrowserCommand;
        private ICommand shareRouteWithInstantSharingCommand;
        /// <summary>
        /// Handle wrapping IntPtr.Zero with ownsHandle set to true; it is the only member that
        /// Dispose(true) releases.
        /// </summary>
        private SafeHandle _safeHandle = new SafeFileHandle(IntPtr.Zero, true);

        #region IWindowPersistance...

        /// <summary>
        /// Name given to the constructor; the explicit PersistanceName below falls back to the
        /// class name when it is null or empty.
        /// </summary>
        public string PersistanceNameInternal { get; private set; }
        string IWindowPersistance.PersistanceName
        {
            get
            {
                // NavigateToCore creates windows with the name "ModalBrowserView" and looks for
                // reusable windows by that same string, so changing the name on either side stops
                // windows from being reused.
                if (!string.IsNullOrEmpty(this.PersistanceNameInternal)) { return this.PersistanceNameInternal; }
                return nameof(ModalBrowserView2);
            }
        }

        #endregion

        #region IDisposable members...

        /// <summary>
        /// Releases only the internal handle. The WebView2 control is disposed separately, by
        /// OnUnloaded or OnApplicationShutdownRequest, and the window itself is not closed here.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Dispose pattern: the first call with disposing true frees the handle, a call with false
        /// only marks the instance disposed, and any later call returns at once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this._disposed) return;
            if (disposing)
            {
                _safeHandle?.Dispose();
            }

            // Indicate that the instance has been disposed.
            _disposed = true;
        }
        #endregion

        /// <summary>
        /// Der WebBrowser soll als modale oder Fenster mit MPV-Integration angezeigt werden?
        /// </summary>
        public bool IsModalWindow
        {
            get
            {
                return (bool)this.GetValue(IsModalWindowProperty);
            }
            set
            {
                this.SetValue(IsModalWindowProperty, value);
            }
        }

        /// <summary>
        /// Der WebBrowser soll als Vollbild angezeigt werden?
        /// </summary>
        public bool IsFullScreen
        {
            get
            {
                return (bool)this.GetValue(IsFullScreenProperty);
            }
            set
            {
                this.SetValue(IsFullScreenProperty, value);
            }
        }

        /// <summary>
        /// Is the Browser currently in a loading/navigation state?
        /// </summary>
        public bool IsLoading
        {
            get
            {
                return (bool)this.GetValue(IsLoadingProperty);
            }

            set
            {
                this.SetValue(IsLoadingProperty, value);
            }
        }

        /// <summary>
        /// Die Adresse, die geladen / navigiert werden soll.
        /// Siehe auch <see cref="CurrentUrl"/>.
        ///  
        /// Eine Änderung löst die angeheftete Aktion <see cref="OnUrlPropertyChanged"/> aus.
        /// </summary>
        public string Url
        {
            get
            {
                return (string)this.GetValue(UrlProperty);
            }

            set
            {
                this.SetValue(UrlProperty, value);
            }
        }

        /// <summary>
        /// Target of OnHome and the first value in the ModalWebBrowserClosedMessage sent on close;
        /// only this class can set it.
        /// </summary>
        private string HomeUrl { get; set; }

        /// <summary>
        /// Die aktuell geladene / navigierte Adresse.
        /// Siehe auch <see cref="Url"/>.
        /// Siehe auch IWebBrowser.WebBrowser.
        /// </summary>
        public string CurrentUrl
        {
            get
            {
                return (string)this.GetValue(CurrentUrlProperty);
            }

            set
            {
                this.SetValue(CurrentUrlProperty, value);
            }
        }

        /// <summary>
        /// Angeheftete Aktion, die ausgelöst wird, wenn sich <see cref="CurrentUrl"/> ändert. 
        /// Die Aktion der geänderten UI Variable <see cref="CurrentUrl"/>.
        /// </summary>
        /// <param name="d">Die geänderte Abhängigkeitsobjekteigenschaft.</param>
        /// <param name="e">Der Ereignisdatensatz, der die geänderten Eigenschaften beschreibt.</param>
        private static void OnCurrentUrlPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Recomputes derived state from the new CurrentUrl. CanCreatePOI is touched only when
            // POI creation is enabled, while the Google Maps and Kurviger route flags always take
            // whatever UrlHelper reports for the new address.
            try
            {
                // The property is registered with this class as owner, so d is this window; a
                // failed cast would land in the catch below.
                var browser = (ModalBrowserView2)(object)d;
                if (browser.IsCreatePOIEnabled)
                {
                    // The result replaces the flag. Moving from a POI page to one that UrlHelper
                    // rejects therefore sets it false and, through OnCanCreatePoiPropertyChanged,
                    // discards the pending hotel or pitch POI.
                    browser.CanCreatePOI = UrlHelper.CanCreatePOI(browser.CurrentUrl);
                }

                browser.CanCreateRouteFromGoogleMaps = UrlHelper.CanCreateRouteFromGoogleMaps(browser.CurrentUrl);
                browser.CanCreateRouteFromKurviger = UrlHelper.CanCreateRouteFromKurviger(browser.CurrentUrl);
                // The boolean result of this Street View check is discarded; only what the call
                // does with the window is wanted here.
                _ = UrlHelper.TryGetLocationFromStreetViewUrl(browser, browser.CurrentUrl);
                GoogleMapsLocation currentGoogleMapsLocation = UrlHelper.TryGetLocationFromGoogleMapsUrl(browser.CurrentUrl);

                // BeginInvoke queues the assignment on the dispatcher instead of running it inside
                // this callback. A null result, for an address that is not a Google Maps one,
                // clears CurrentGoogleMapsLocation and so disables centering the map.
                _ = browser.Dispatcher.BeginInvoke(() =>
                {
                    browser.CurrentGoogleMapsLocation = currentGoogleMapsLocation;
                });
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.OnCurrentUrlPropertyChanged failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Die aktuelle Position des Browsers.
        /// </summary>
        public Microsoft.Maps.MapControl.WPF.Location CurrentLocation
        {
            get
            {
                return (Microsoft.Maps.MapControl.WPF.Location)this.GetValue(CurrentLocationProperty);
            }

            set
            {
                this.SetValue(CurrentLocationProperty, value);
            }
        }

        /// <summary>
        /// Die aktuelle GoogleMapsLocation des Browsers.
        /// </summary>
        public GoogleMapsLocation CurrentGoogleMapsLocation
        {
            get
            {
                return (GoogleMapsLocation)this.GetValue(CurrentGoogleMapsLocationProperty);
            }

            set
            {
                this.SetValue(CurrentGoogleMapsLocationProperty, value);
            }
        }

        /// <summary>
        /// Take over the URL and exit browser?
        /// </summary>
        public bool IsCopyUrlAndExitEnabled
        {
            get
            {
                return (bool)this.GetValue(IsCopyUrlAndExitEnabledProperty);
            }

            set
            {
                this.SetValue(IsCopyUrlAndExitEnabledProperty, value);
            }
        }

        /// <summary>
        /// Take over the URL of the address box and exit the browser.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private void OnCopyCurrentUrlAndExit(object sender, RoutedEventArgs e)
        {
            // Takes the address typed in the text box, not the loaded one, as the final
            // CurrentUrl; this also reruns the CurrentUrl callback before the window closes.
            try
            {
                this.CurrentUrl = this.textboxUrl.Text;
                // DialogResult may be set only on a window shown with ShowDialog, otherwise WPF
                // throws, so a non-modal window just closes.
                if (this.IsModalWindow)
                {
                    this.DialogResult = true;
                }

                this.Close();
                // Sent after Close with the home address, the final address and InstanceName, so
                // listeners can tell which browser finished and where it ended.
                Messenger.Default.Send(new ModalWebBrowserClosedMessage(this.HomeUrl, this.CurrentUrl, this.InstanceName));
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.OnCopyCurrentUrlAndExit failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Die Eigenschaft der möglich ist, die URL und POI aus einer Google Maps URL zu erzeugen.
        /// </summary>
        public bool IsCreatePOIEnabled
        {
            get
            {
                return (bool)this.GetValue(IsCreatePOIEnabledProperty);
            }

            set
            {
                this.SetValue(IsCreatePOIEnabledProperty, value);
            }
        }

        /// <summary>
        /// <see langword="true"/> gibt an, dass die aktuell eingestellte Url ein Poi ständet,
        /// dann kann ein Poi in der Mitte des Browsers erzeugt werden.
        /// Danach wird das <see cref="POIHotel"/> oder <see cref="POIStellplatz"/> aufgefüllt
        /// </summary>
        public bool CanCreatePOI
        {
            get
            {
                return (bool)this.GetValue(CanCreatePOIProperty);
            }

            set
            {
                this.SetValue(CanCreatePOIProperty, value);
            }
        }

        /// <summary>
        /// Der auf einer Hotel-Seite erkannte POI.
        /// </summary>
        private PoiViewModel POIHotel { get; set; }

        /// <summary>
        /// Der auf einer Stellplatz- oder Camping-Seite erkannte POI.
        /// </summary>
        private PoiViewModel POIStellplatz { get; set; }

        /// <summary>
        /// Angeheftete Aktion, die ausgelöst wird, wenn sich <see cref="CanCreatePOI"/> ändert. 
        /// Die Aktion der geänderten UI Variable <see cref="CanCreatePOI"/>.
        /// </summary>
        /// <param name="d">Die geänderte Abhängigkeitsobjekteigenschaft.</param>
        /// <param name="e">Der Ereignisdatensatz, der die geänderten Eigenschaften beschreibt.</param>
        private static void OnCanCreatePoiPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Runs only on an actual change. When the flag becomes false both pending POIs are
            // dropped, so a later create action cannot reuse data from the previous page; turning
            // it true leaves them unchanged.
            if (d is ModalBrowserView2 browser && !(bool)e.NewValue)
            {
                browser.POIHotel = null;
                browser.POIStellplatz = null;
            }
        }

        /// <summary>
        /// <see langword="true"/> gibt an, dass die aktuell eingestellte Url einen Routenstart oder Routenende erzeugen kann,
        /// dann kann ein Poi in der Mitte des Browsers erzeugt werden.
        /// </summary>
        public bool CanStartOrEndRoute
        {
            get
            {
                return (bool)this.GetValue(CanStartOrEndRouteProperty);
            }

            set
            {
                this.SetValue(CanStartOrEndRouteProperty, value);
            }
        }

        /// <summary>
        /// <see langword="true"/> gibt an, dass die aktuell eingestellte Url eine Routenbeschreibung ist und kann.
        /// </summary>
        public bool CanCreateRouteFromGoogleMaps
        {
            get
            {
                return (bool)this.GetValue(CanCreateRouteFromGoogleMapsProperty);
            }

            set
            {
                this.SetValue(CanCreateRouteFromGoogleMapsProperty, value);
            }
        }

        /// <summary>
        /// <see langword="true"/> gibt an, dass die aktuell eingestellte Url einen Kurviger Route anzeigt und kann.
        /// </summary>
        public bool CanCreateRouteFromKurviger
        {
            get
            {
                return (bool)this.GetValue(CanCreateRouteFromKurvigerProperty);
            }

            set
            {
                this.SetValue(CanCreateRouteFromKurvigerProperty, value);
            }
        }

        /// <summary>
        /// Reacts to a new requested address. Previews of the current hotel or pitch POI are
        /// withdrawn and both POIs are cleared before anything loads. The browser loads only when
        /// the address differs from CurrentUrl. Browser_SourceChanged sets CurrentUrl before
        /// writing Url back, so its write-back, such as a redirect reported by the browser, finds
        /// both values equal and starts no second load, while an address the user types differs and
        /// is loaded.
        /// </summary>
        private static void OnUrlPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (d is ModalBrowserView2 browserView)
                {
                    // Nothing further happens until the WebView2 element reports IsInitialized;
                    // the value simply stays stored in the property.
                    if (!browserView.IsBrowserInitialized) { return; }

                    // Only one preview is withdrawn: the hotel POI when both exist, otherwise the
                    // pitch POI.
                    if (browserView.POIHotel != null)
                    {
                        Messenger.Default.Send(new HotelPreviewPOIChangedMessage(browserView.POIHotel, false));
                    }
                    else if (browserView.POIStellplatz != null)
                    {
                        Messenger.Default.Send(new HotelPreviewPOIChangedMessage(browserView.POIStellplatz, false));
                    }

                    // Versuch, die Informationen, die in der Url schon vorliegen zu füllen
                    browserView.POIHotel = null;
                    browserView.POIStellplatz = null;

                    var uri = (string)e.NewValue;
                    // Example: typing a new address sets Url while CurrentUrl still holds the old
                    // page, so CurrentUrl is updated first, which reruns its flag callback, and
                    // then Load starts.
                    if (uri != browserView.CurrentUrl)
                    {
                        browserView.CurrentUrl = uri;
                        browserView.Browser.Load(uri);
                    }

                    // Every non-empty address starts the campsite lookup, including write-backs
                    // from the browser.
                    if (!String.IsNullOrEmpty(uri))
                    {
                        // The lookup runs on a thread-pool thread and its task is discarded, so it
                        // does not block the UI and its exceptions never reach the catch below.
                        _ = Task.Run(() =>
                        {
                            CampingInfoStringVisitor.TryGetCampsiteDetailsAsync(browserView, uri);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.OnUrlPropertyChanged failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Fadenkreuz in der Mitte?
        /// </summary>
        public bool IsCrosshairEnabled
        {
            get
            {
                return (bool)this.GetValue(IsCrosshairEnabledProperty);
            }

            set
            {
                this.SetValue(IsCrosshairEnabledProperty, value);
            }
        }

        /// <summary>
        /// <see langword="true"/> wenn der Browser fertig initialisiert wurde. Für zusammengesetzte Initialisierungen.
        /// </summary>
        public bool IsBrowserInitialized => this.Browser?.IsInitialized ?? false;
        internal bool IsInitializeComplete { get; private set; }

        /// <summary>
        /// Die eindeutige InstanzId.
        /// </summary>
        internal string InstanceName { get; set; }

        /// <summary>
        /// Script to run after the next successful page load. Setting it again before then replaces
        /// the earlier script, and RunPendingScriptAsync clears it when it takes it.
        /// </summary>
        public string PendingScript
        {
            get => pendingScript;
            set => pendingScript = value;
        }

        /// <summary>
        /// Read-and-clear, so a queued script is handed out once; a second call returns null until
        /// a new script is set.
        /// </summary>
        private string TakePendingScript()
        {
            var script = pendingScript;
            pendingScript = null;
            return script;
        }

        /// <summary>
        /// Builds the XAML tree, applies the saved UI zoom and registers the two Street View
        /// messages. These two registrations are made here rather than in OnLoaded, and OnUnloaded
        /// does not remove them, so the window keeps receiving them after it unloads.
        /// </summary>
        public ModalBrowserView2(string persistanceName)
        {
            try
            {
                this.InitializeComponent();
                this.SetScaleFactor(this, Settings.Default.UIZoomFactor);
                Messenger.Default.Register<StreetviewLocationChangedMessage>(this, this.OnStreetviewLocationChanged);
                Messenger.Default.Register<StreetviewUrlChangedMessage>(this, this.OnStreetviewUrlChanged);
                this.PersistanceNameInternal = persistanceName;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.OnUrlPropertyChanged failed: {ex}", "Error");
                // The exception is logged and rethrown, so no partly built window is returned;
                // NavigateToCore catches it and opens nothing.
                throw;
            }

        }

        /// <summary>
        /// Declared without override, so it hides Window.Show and runs only through a
        /// ModalBrowserView2 reference. The first call registers the window with WindowObserver and
        /// shows it; a later call for a window already tracked only activates it, which is what
        /// lets NavigateToCore call Show again on a reused window.
        /// </summary>
        public void Show()
        {
            try
            {
                if (!WindowObserver.Current.Contains(this))
                {
                    WindowObserver.Current.Add(this);
                    base.Show();
                }
                else
                {
                    WindowObserver.Current.ActivateWindow(this);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.Show failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Der Streetviewbrowser hat Mausbewegungen durchgeführt.
        /// </summary>
        /// <param name="message">Die Message</param>
        private void OnStreetviewLocationChanged(StreetviewLocationChangedMessage message)
        {
            try
            {
                // The message can come from another thread, so Invoke sets the property on the UI
                // thread and waits. No instance filter is applied, so every open window takes the
                // Street View position.
                this.Dispatcher.Invoke(() =>
                {
                    this.CurrentLocation = new Microsoft.Maps.MapControl.WPF.Location
                    {
                        Latitude = message.Latitude,
                        Longitude = message.Longitude
                    };
                });
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.OnStreetviewLocationChanged failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Der Streetviewbrowser ist auf eine neue Url weitergeleitet worden, zeige sie im WebBrowser an.
        /// </summary>
        /// <param name="message">Die Message</param>
        private void OnStreetviewUrlChanged(StreetviewUrlChangedMessage message)
        {
            try
            {
                // Only the Street View instance follows the redirect; assigning Url runs
                // OnUrlPropertyChanged, which loads the new address when it differs from
                // CurrentUrl.
                if (this.InstanceName == InstanceNameStreetView)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        this.Url = message.StreetViewUrl;
                    });
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.OnStreetviewUrlChanged failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Runs after each change of the browser's source. It mirrors the source into CurrentUrl
        /// and Url, derives the location and capability flags from the address, announces the end
        /// of the load with this window's instance name and asks WPF to re-query commands.
        /// </summary>
        private void Browser_SourceChanged(object sender, CoreWebView2SourceChangedEventArgs e)
        {
            try
            {
                // Returns without updating only while the control is visible but not yet
                // initialized; in every other state the update goes ahead.
                if (!this.Browser.IsInitialized && this.Browser.IsVisible) { return; }

                // CurrentUrl is set first so the following Url assignment finds both values equal
                // in OnUrlPropertyChanged and does not load the page again. Each assignment still
                // runs its change callback, and the CurrentUrl callback sets CanCreatePOI from
                // UrlHelper when POI creation is enabled.
                this.CurrentUrl = this.Browser.Source.AbsoluteUri;
                this.Url = this.Browser.Source.AbsoluteUri;

                // Reset for every page; only the Google Earth branch below turns it off again.
                this.CanStartOrEndRoute = true;
                // Detection order is Street View, then a valid Google Maps location, then Google
                // Earth. A Google Maps hit sets CanCreatePOI and both locations. A Google Earth
                // hit sets CanCreatePOI and CurrentLocation but not the Google Maps location, and
                // it turns off route start and end.
                if (!UrlHelper.TryGetLocationFromStreetViewUrl(this.Browser, this.CurrentUrl))
                {
                    var currentGoogleMapsLocation = UrlHelper.TryGetLocationFromGoogleMapsUrl(this.CurrentUrl);
                    if (currentGoogleMapsLocation != null && LocationExtensions.IsValid(currentGoogleMapsLocation.Location))
                    {
                        this.CanCreatePOI = true;
                        this.CurrentGoogleMapsLocation = currentGoogleMapsLocation;
                        this.CurrentLocation = currentGoogleMapsLocation.Location;
                    }
                    else
                    {
                        var currentLocation = UrlHelper.TryGetLocationFromGoogleEarthUrl(this.CurrentUrl);
                        if (currentLocation != null)
                        {
                            this.CanCreatePOI = true;
                            this.CurrentLocation = currentLocation;
                            this.CanStartOrEndRoute = false;
                            this.CanCreateRouteFromGoogleMaps = false;
                        }
                    }
                }

                // Evaluated after the branches, so its final value is whatever UrlHelper reports
                // for this address, also after the Google Earth branch.
                this.CanCreateRouteFromGoogleMaps = UrlHelper.CanCreateRouteFromGoogleMaps(this.CurrentUrl);

                /// Notifiy all clients
                this.Browser.Dispatcher.Invoke(() =>
                {
                    var browser = this.Browser.DataContext as ModalBrowserView2;
                    var sourceChangedUrl = (sender as WebView2).Source?.AbsoluteUri;
                    Messenger.Default.Send(new BrowserFrameLoadEndMessage(browser?.InstanceName, sourceChangedUrl));
                });

                // Lets commands that listen to CommandManager.RequerySuggested re-evaluate
                // CanExecute against the flags just set, so command-bound buttons follow the new
                // page.
                CommandManager.InvalidateRequerySuggested();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.Browser_SourceChanged failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Create and initialize browser and register for messages.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Adds the F11 gesture, attaches CoreWebView2 from the shared environment, registers
            // the messages that OnUnloaded removes, and restores the window position.
            // Initialization failures are swallowed so the registrations and OnViewLoaded still
            // run; CoreWebView2 then stays null.
            try
            {
                ToggleFullScreenCommand.InputGestures.Add(new KeyGesture(Key.F11));
                try
                {
                    // Both awaits resume on the UI thread. The inner one waits for the shared
                    // environment and the outer one for CoreWebView2, whose completion raises
                    // CoreWebView2InitializationCompleted.
                    await this.Browser.EnsureCoreWebView2Async(await WebView2Helper.Environment);
                }
                catch (Exception)
                {
                }

                // Registration happens only after the await, so messages sent while the browser
                // initializes are not seen by this window. These eight registrations pair
                // one-to-one with the Unregister calls in OnUnloaded.
                Messenger.Default.Register<BrowserFrameLoadStartMessage>(this, this.OnBrowserFrameLoadStart);
                Messenger.Default.Register<BrowserFrameLoadEndMessage>(this, this.OnBrowserFrameLoadEnd);
                Messenger.Default.Register<BookingComHotelLocationFoundMessage>(this, this.OnBookingComHotelLocationFound);
                Messenger.Default.Register<StellplatzInfoLocationFoundMessage>(this, this.OnStellplatzInfoLocationFound);
                Messenger.Default.Register<CampingInfoLocationFoundMessage>(this, this.OnCampingInfoLocationFound);
                Messenger.Default.Register<UIZoomFactorChangedMessage>(this, this.OnUIZoomFactorChanged);
                Messenger.Default.Register<ApplicationShutdownRequestMessage>(this, this.OnApplicationShutdownRequest);
                Messenger.Default.Register<MainMapViewChangedMessage>(this, this.OnMainMapViewChanged);

                this.OnViewLoaded(this);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.OnLoaded failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Set the window size to the previous state.
        /// </summary>
        /// <param name="view">The window instance</param>
        private void OnViewLoaded(Window view)
        {
            // Restores the saved size and position, derives IsFullScreen from a maximized state,
            // and attaches the closing and closed handlers.
            try
            {
                WindowPositionManager.Current.RestoreWindowPosition(view);
                this.IsFullScreen = view.WindowState == WindowState.Maximized;
                // Removing each handler before adding it keeps a single subscription even when
                // Loaded fires more than once, for example after the window is loaded again.
                view.Closing -= this.OnViewClosing;
                view.Closing += this.OnViewClosing;
                view.Closed -= this.OnViewClosed;
                view.Closed += this.OnViewClosed;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.OnViewLoaded failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Save current window size to the global settings.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        protected virtual void OnViewClosing(object sender, EventArgs e)
        {
            try
            {
                // Saves the position together with the full-screen flag, so OnViewLoaded can
                // restore both next time, then detaches itself from Closing.
                WindowPositionManager.Current.UpdateWindowPosition(this, this.IsFullScreen);
                this.Closing -= this.OnViewClosing;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.OnViewClosing failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Let the main view be the activate wiindow (otherwise the map does not respond on any events).
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        protected virtual void OnViewClosed(object sender, EventArgs e)
        {
            try
            {
                this.Closing -= this.OnViewClosed;
                WindowUitilities.ActivateWindow(MainViewModel.GetMainWindow());
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.OnViewClosed failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Die Liste der regex für google maps
        /// </summary>
        public List<GoogleMapsSyncRegex> GoogleMapsSyncRegexList
        {
            // Built once, on first read. Order matters, because OnMainMapViewChanged stops at the
            // first pattern that matches: the specific patterns with a data postfix come before
            // the last, general one. Each entry carries a pattern, the postfix to keep and whether
            // the altitude is given in meters or as a zoom level.
            get
            {
                if (this.googleMapsSyncRegexList == null)
                {
                    this.googleMapsSyncRegexList = new List<GoogleMapsSyncRegex>
                    {
                        new GoogleMapsSyncRegex(@"http[s]?://www.google.[a-z]*/maps/@[-0-9]*.[0-9]*,[-0-9]*.[-0-9]*,[0-9]*.[0-9]m/data=!3m1!1e3", @"/data=!3m1!1e3", GoogleMapsSyncRegex.ElevationUnitEnum.Meters),
                        new GoogleMapsSyncRegex(@"http[s]?://www.google.[a-z]*/maps/@[-0-9]*.[0-9]*,[-0-9]*.[-0-9]*,[0-9]*.[0-9]*z/data=!5m1!1e4", @"/data=!5m1!1e4", GoogleMapsSyncRegex.ElevationUnitEnum.Zoom),
                        new GoogleMapsSyncRegex(@"http[s]?://www.google.[a-z]*/maps/@[-0-9]*.[0-9]*,[-0-9]*.[-0-9]*,[0-9]*.[0-9].[0-9]*z/data=!5m1!1e1", @"/data=!5m1!1e1", GoogleMapsSyncRegex.ElevationUnitEnum.Zoom),
                        new GoogleMapsSyncRegex(@"http[s]?://www.google.[a-z]*/maps/@[-0-9]*.[0-9]*,[-0-9]*.[-0-9]*,[0-9]*.[0-9]*z", String.Empty, GoogleMapsSyncRegex.ElevationUnitEnum.Zoom),
                    };
                }

                return this.googleMapsSyncRegexList;
            }
        }
        private List<GoogleMapsSyncRegex> googleMapsSyncRegexList;

        /// <summary>
        /// Die Liste der regex für google maps
        /// </summary>
        public List<GoogleMapsSyncRegex> GoogleMapsPOISyncRegexList
        {
            get
            {
                // Built once, on first read; its single entry matches place pages that carry an @
                // position and a data segment, and keeps the postfix and zoom unit in the same way
                // as the entries above.
                if (this.googleMapsPOISyncRegexList == null)
                {
                    this.googleMapsPOISyncRegexList = new List<GoogleMapsSyncRegex>
                    {
                        new GoogleMapsSyncRegex(@"http[s]?://www.google.[a-z]*/maps/place/(.)*/@(.)*/data=", @"/data=!5m1!1e4", GoogleMapsSyncRegex.ElevationUnitEnum.Zoom),
                    };
                }

                return this.googleMapsPOISyncRegexList;
            }
        }
        private List<GoogleMapsSyncRegex> googleMapsPOISyncRegexList;

        /// <summary>
        /// Start Search for POI near map center.
        /// </summary>
        /// <param name="message">The message payload</param>
        private void OnMainMapViewChanged(MainMapViewChangedMessage message)
        {
            // Tries the patterns in list order. The first one that matches the current Url reloads
            // the browser for the new map view and ends the loop; if none matches, nothing loads.
            // Example: with a Url ending in ",12z" and no data part, only the last pattern
            // matches, and the page reloads at the main map's center and zoom.
            try
            {
                foreach (var regex in this.GoogleMapsSyncRegexList)
                {
                    if (this.TrySyncGooglePOISearch(regex, this.Url, message.Center, message.ZoomLevel))
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.OnMainMapViewChanged failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Aktualisiere POI-Suche Seite im Browser mit für die aktuelle Kartenanzeige / Position
        /// </summary>
        /// <param name="url"></param>
        /// <param name="center"></param>
        private bool TrySyncGooglePOISearch(GoogleMapsSyncRegex regex, string url, Microsoft.Maps.MapControl.WPF.Location center, double zoomLevel)
        {
            try
            {
                // The match is made against this.Url, the same value the caller passes as url.
                if (url != null && regex.Regex.IsMatch(this.Url))
                {
                    // Example: the center formatted by ToFormattedString and a zoom of 12.46 give
                    // ".../maps/@<center>,12.5z"; the zoom is rounded to one decimal in the
                    // invariant culture, so the decimal separator stays a dot.
                    var url2 = @"https://www.google.de/maps/@" + center.ToFormattedString() + "," + zoomLevel.ToString("0.0", CultureInfo.InvariantCulture) + "z";

                    switch (regex.ElevationUnit)
                    {
                        case GoogleMapsSyncRegex.ElevationUnitEnum.Zoom:
                            url2 = @"https://www.google.de/maps/@" + center.ToFormattedString() + "," + zoomLevel.ToString("0.0", CultureInfo.InvariantCulture) + "z";
                            break;
                        case GoogleMapsSyncRegex.ElevationUnitEnum.Meters:
                            // Meters patterns need an altitude. The zoom is truncated to an
                            // integer key, so 12.9 becomes 12, and looked up in AltitudeMap; a
                            // missing key yields the default pair, whose Value is null, so
                            // "100000" is used.
                            var elevation = Terrain3DViewModel.AltitudeMap.FirstOrDefault(i => i.Key == (int)zoomLevel).Value ?? "100000";
                            url2 = @"https://www.google.de/maps/@" + center.ToFormattedString() + "," + elevation + "m";
                            break;
                        // Any other unit leaves the browser untouched and lets the caller try the
                        // next pattern.
                        default:
                            return false;
                    }

                    // Keeps the layer suffix of the current page. The last pattern has an empty
                    // postfix, and Contains with an empty string is always true, so nothing is
                    // appended for it.
                    if (this.Url.Contains(regex.Postfix))
                    {
                        url2 += regex.Postfix;
                    }

                    // Loads directly instead of assigning Url, so OnUrlPropertyChanged does not
                    // run now; Url catches up when Browser_SourceChanged reports the new source.
                    this.Browser.Load(url2);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.TrySyncGooglePOISearch failed: {ex}", "Error");
            }
            return false;
        }


        /// <summary>
        /// Create and initialize the actual browser instance.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private async void OnBrowserInitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            try
            {
                // Runs once CoreWebView2 exists, and only when the window itself reports
                // IsInitialized. It injects scripts that run in each new document and attaches the
                // navigation, source, download and new-window handlers.
                if (this.IsInitialized)
                {
                    var browser = (WebView2)sender;
                    _ = PresentationSource.FromVisual(browser);
                    _ = browser.CoreWebView2;
                    _ = browser.CoreWebView2.IsSuspended;

                    // The GoogleMaps.js asset is registered only if the file exists;
                    // AddScriptToExecuteOnDocumentCreatedAsync makes it run in every document
                    // created afterwards, not in a page that is already loaded.
                    var startupPath = Path.Combine(PathHelper.GetAssetsFolder(), "GoogleMaps.js");
                    if (File.Exists(startupPath))
                    {
                        await browser.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(File.ReadAllText(startupPath));
                    }

                    // Registrierung der erkannten Ereignisse auf der Google-Maps-Webseite
                    // Register the events of the recognized events on the Google Maps website
                    browser.NavigationStarting += Browser_NavigationStarting;
                    browser.NavigationCompleted += Browser_NavigationCompleted;
                    browser.SourceChanged += Browser_SourceChanged;
                    browser.CoreWebView2.DownloadStarting += CoreWebView2_DownloadStarting;

                    // With default dialogs disabled, WebView2 shows no built-in alert, confirm,
                    // prompt or beforeunload dialog and raises ScriptDialogOpening instead.
                    browser.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = false;

                    // Added to every new document. Setting returnValue in a beforeunload listener
                    // asks the host for a leave-page confirmation, which, with default dialogs
                    // off, arrives as a ScriptDialogOpening event.
                    await browser.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(
                        "window.addEventListener('beforeunload', function(e) { return event.returnValue = 'prompt';});");

                    if (browser.CoreWebView2 != null)
                    {
                        browser.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;
                    }

                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.OnBrowserInitializationCompleted failed: {ex}", "Error");
            }
        }

        private void Browser_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            try
            {
                // Only navigations whose address contains the Google accounts host, compared
                // case-insensitively, change the user agent. The original agent is saved once,
                // then replaced with a fixed string when that text is in the host, and restored
                // when it appears elsewhere in the address, such as in a query parameter of
                // another site. Navigations without the text leave the last agent in place.
                if (e.Uri?.ToLowerInvariant().Contains(@"accounts.google.com") ?? false)
                {
                    if (this.savedUserAgent == null)
                    {
                        this.savedUserAgent = this.Browser.CoreWebView2.Settings.UserAgent;
                    }

                    this.Browser.CoreWebView2.Settings.UserAgent = new Uri(e.Uri).Host.Contains(@"accounts.google.com") ? "could be anything" : this.savedUserAgent;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.Browser_NavigationStarting failed: {ex}", "Error");
            }
        }


        private void CoreWebView2_DownloadStarting(object sender, CoreWebView2DownloadStartingEventArgs e)
        {
            try
            {
                // The event is raised by CoreWebView2, so sender is cast to it and passed, with
                // the event data, to DownloadHandler.OnBeforeDownload.
                DownloadHandler.OnBeforeDownload((CoreWebView2)sender, e);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.CoreWebView2_DownloadStarting failed: {ex}", "Error");
            }
        }

        private async void Browser_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            try
            {
                // After each navigation ends, successful or not, the hotel and pitch page scanners
                // run on this window and browser, the main view model's zoom factor is applied
                // again, and only then does the queued script run.
                BookingComStringVisitor.TryGetHotelDetails(this, this.Browser);
                StellplatzInfoStringVisitor.TryGetStellplatzDetails(this, this.Browser);
                this.Browser.ZoomFactor = MainViewModel.Current.UIZoomFactor;

                // Erst jetzt – nachdem der Seitenaufbau wirklich abgeschlossen ist – das vorgemerkte
                // Skript (z.B. von booking.com oder stellplatz.info) ausführen.
                await this.RunPendingScriptAsync(e).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.Browser_NavigationCompleted failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Führt ein vorgemerktes / ausstehendes Skript aus – aber erst nachdem der Seitenaufbau
        /// fertig ist (CoreWebView2_NavigationCompleted).
        /// Ein nicht erfolgrereicher Seitenaufbau (e.IsSuccess == false) lässt das Skript unberührt,
        /// damit es beim nächsten erfolgreichen Seitenaufbau noch ausgeführt wird.
        ///
        /// Run a queued/pending script – but only after the page load has finished
        /// (CoreWebView2_NavigationCompleted).
        /// An unsuccessful page load (e.IsSuccess == false) leaves the script untouched,
        /// so that it is still executed on the next successful page load.
        /// </summary>
        /// <param name="e">Die Argumente des Browser-Ereignisses. /
        /// The browser event arguments.</param>
        private async System.Threading.Tasks.Task RunPendingScriptAsync(CoreWebView2NavigationCompletedEventArgs e)
        {
            try
            {
                // A null event argument counts as success. A failed load, for example with a
                // connection error, returns before taking the script, so the script stays queued
                // for the next load.
                if (e != null && !e.IsSuccess)
                {
                    Trace.WriteLine($"ModalBrowserView2.RunPendingScriptAsync: Seitenaufbau fehlgeschlagen ({e.WebErrorStatus}) - Vormerkung bleibt bestehen.", "Info");
                    return;
                }

                // The script is taken before the browser checks, so if Browser or its CoreWebView2
                // is null at this point, the script is already cleared and does not run.
                var script = this.TakePendingScript();
                if (string.IsNullOrEmpty(script)) { return; }

                if (this.Browser == null || this.Browser.CoreWebView2 == null) { return; }

                // ExecuteScriptAsync returns the script's result as JSON text, for example "null"
                // for a script without a value; here it is only traced.
                var result = await this.Browser.CoreWebView2.ExecuteScriptAsync(script).ConfigureAwait(true);
                Trace.WriteLine($"ModalBrowserView2.RunPendingScriptAsync: vorgemerktes Skript ausgefuehrt -> {result}", "Info");
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.RunPendingScriptAsync failed: {ex}", "Error");
            }
        }

        private void CoreWebView2_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            try
            {
                // Both branches mark the request handled, so no popup window opens and the address
                // loads in this browser instead. Google accounts addresses go to
                // CoreWebView2.Navigate and all others through the Browser.Load extension. A null
                // Uri throws here and is logged without details.
                if (e.Uri.Contains("accounts.google.com"))
                {
                    e.Handled = true;
                    this.Browser.CoreWebView2.Navigate(e.Uri);
                }
                else
                {
                    // Prevent creation and/or navigation of new window
                    e.Handled = true;

                    // In new Tab bzw. aktueller open.
                    this.Browser.Load(e.Uri);
                }
            }
            catch (Exception)
            {
                Trace.WriteLine($"ModalBrowserView2.CoreWebView2_NewWindowRequested", "Error");
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Removes exactly the eight registrations made in OnLoaded; the Street View
                // registrations from the constructor stay active.
                Messenger.Default.Unregister<BrowserFrameLoadStartMessage>(this);
                Messenger.Default.Unregister<BrowserFrameLoadEndMessage>(this);
                Messenger.Default.Unregister<BookingComHotelLocationFoundMessage>(this);
                Messenger.Default.Unregister<StellplatzInfoLocationFoundMessage>(this);
                Messenger.Default.Unregister<CampingInfoLocationFoundMessage>(this);
                Messenger.Default.Unregister<UIZoomFactorChangedMessage>(this);
                Messenger.Default.Unregister<ApplicationShutdownRequestMessage>(this);
                Messenger.Default.Unregister<MainMapViewChangedMessage>(this);

                MouseCursorHelper.ShowMouseCursor(true);
                if (this.Browser != null)
                {
                    // After disposing, Browser is set to null, so IsBrowserInitialized becomes
                    // false and any later handler that dereferences Browser throws a
                    // NullReferenceException.
                    this.Browser.Dispose();
                    this.Browser = null;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.OnUnloaded failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Update UI zoom factor of the browser.
        /// </summary>
        /// <param name="message">The message payload</param>
        private void OnUIZoomFactorChanged(UIZoomFactorChangedMessage message)
        {
            // Rescales the window with the new factor; the page zoom itself is applied again only
            // at the next NavigationCompleted.
            this.SetScaleFactor(this, message.UIZoomFactor);
        }

        /// <summary>
        /// Cleanup all resources.
        /// </summary>
        /// <param name="message">The message payload</param>
        private void OnApplicationShutdownRequest(ApplicationShutdownRequestMessage message)
        {
            try
            {
                // The browser is disposed before Close, which then raises Closing and Closed,
                // whose handlers save the position and activate the main window.
                if (this.Browser != null)
                {
                    this.Browser.Dispose();
                    this.Browser = null;
                }

                this.Close();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.OnApplicationShutdownRequest failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Display/update the busy indicator.
        /// </summary>
        /// <param name="message">The message payload</param>
        private void OnBrowserFrameLoadStart(BrowserFrameLoadStartMessage message)
        {
            try
            {
                // Only loads of this window's instance set the busy state; Invoke applies it on
                // the UI thread and waits. The finally block runs after that synchronous Invoke,
                // so Mouse.OverrideCursor is Arrow whenever this handler returns, whatever
                // instance name the message carried.
                if (message.InstanceName == this.InstanceName)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        this.IsLoading = true;
                        Mouse.OverrideCursor = Cursors.Wait;
                        CommandManager.InvalidateRequerySuggested();
                    });
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.OnBrowserFrameLoadStart failed: {ex}", "Error");
            }
            finally
            {
                // Stop loading
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Stop the busy indicator.
        /// </summary>
        /// <param name="message">The message payload</param>
        private void OnBrowserFrameLoadEnd(BrowserFrameLoadEndMessage message)
        {
            try
            {
                // Ends the busy state for this instance only: IsLoading becomes false and the
                // arrow cursor returns.
                if (message.InstanceName == this.InstanceName)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        this.IsLoading = false;
                        Mouse.OverrideCursor = Cursors.Arrow;
                    });
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.OnBrowserFrameLoadEnd failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Update POI properties.
        /// </summary>
        /// <param name="message">The message payload</param>
        private void OnBookingComHotelLocationFound(BookingComHotelLocationFoundMessage message)
        {
            // Hotel locations reported for other windows are ignored.
            if (message.Sender != this) { return; }

            try
            {
                // Runs on the UI thread, and only when POI creation is enabled and the message
                // carries a location. The main map is centered there, POI creation is enabled, a
                // hotel POI is built from the message's name, address and URL, and a preview with
                // the flag true is announced; OnUrlPropertyChanged withdraws it with false when
                // the address changes.
                this.Dispatcher.Invoke(() =>
                {
                    if (this.IsCreatePOIEnabled && message.Location != null)
                    {
                        this.CurrentLocation = new Microsoft.Maps.MapControl.WPF.Location
                        {
                            Latitude = message.Location.Latitude,
                            Longitude = message.Location.Longitude
                        };

                        MainViewModel.Current.Map.Center = this.CurrentLocation;
                        this.CanCreatePOI = true;
                        this.POIHotel = new PoiViewModel(MainViewModel.GetMainWindow(), this.CurrentLocation, message.Name, message.Address, "Hotel", message.Url);
                        Messenger.Default.Send(new HotelPreviewPOIChangedMessage(this.POIHotel, true));
                        CommandManager.InvalidateRequerySuggested();
                    }
                });
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.OnBookingComHotelLocationFound failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Update POI properties.
        /// </summary>
        /// <param name="message">The message payload</param>
        private void OnStellplatzInfoLocationFound(StellplatzInfoLocationFoundMessage message)
        {
            try
            {
                // Unlike the hotel handler, this one runs on the calling thread, does not check
                // IsCreatePOIEnabled and sends no preview.
                if (message.Sender != this) { return; }

                if (message.Location != null)
                {
                    this.CurrentLocation = new Microsoft.Maps.MapControl.WPF.Location
                    {
                        Latitude = message.Location.Latitude,
                        Longitude = message.Location.Longitude
                    };

                    MainViewModel.Current.Map.Center = this.CurrentLocation;
                    this.CanCreatePOI = true;
                    var wayPointResolver = new WayPointResolver();
                    // Blocks on .Result for the reverse address lookup wrapped by TimeoutAfter
                    // with five seconds; a null result leaves the POI address null.
                    var address = wayPointResolver.TryFindAddressAsync(this.CurrentLocation.Latitude, this.CurrentLocation.Longitude).TimeoutAfter(TimeSpan.FromSeconds(5)).Result;
                    // The category is the parking-pitch resource. The campsite handler writes the
                    // same POIStellplatz property, so whichever of the two messages arrives later
                    // decides the pending POI.
                    this.POIStellplatz = new PoiViewModel(MainViewModel.GetMainWindow(), this.CurrentLocation, message.Name, address?.FormattedAddress, Properties.Resources.POICategories_Items_ParkingPitch, message.Url);
                    this.CanCreatePOI = true;
                    CommandManager.InvalidateRequerySuggested();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.OnStellplatzInfoLocationFound failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Update POI properties.
        /// </summary>
        /// <param name="message">The message payload</param>
        private void OnCampingInfoLocationFound(CampingInfoLocationFoundMessage message)
        {
            try
            {
                if (message.Sender != this)
                {
                    return;
                }

                if (message.Location != null)
                {
                    // Same flow as the pitch handler, except that an address delivered with the
                    // message is kept.
                    this.CurrentLocation = new Microsoft.Maps.MapControl.WPF.Location(message.Location.Latitude, message.Location.Longitude);
                    MainViewModel.Current.Map.Center = this.CurrentLocation;
                    this.CanCreatePOI = true;
                    // Only a missing address triggers the blocking lookup, and a found address is
                    // written back into the message object itself.
                    if (String.IsNullOrEmpty(message.Address))
                    {
                        var wayPointResolver = new WayPointResolver();
                        var address = wayPointResolver.TryFindAddressAsync(this.CurrentLocation.Latitude, this.CurrentLocation.Longitude).TimeoutAfter(TimeSpan.FromSeconds(5)).Result;
                        if (address != null)
                        {
                            message.Address = address.FormattedAddress;
                        }
                    }

                    this.POIStellplatz = new PoiViewModel(MainViewModel.GetMainWindow(), this.CurrentLocation, message.Name, message.Address, Properties.Resources.POICategories_Items_ParkingPitch, message.Url);
                    this.CanCreatePOI = true;
                    CommandManager.InvalidateRequerySuggested();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.OnCampingInfoLocationFound failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Drag window to new position.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Drags only when the click lands directly on the root grid or the title text, so
            // clicks on buttons and on the browser keep their own behaviour. DragMove throws if
            // the left button is no longer pressed, and the catch logs that.
            try
            {
                /// Drag full browser window
                if ((e.Source as Grid)?.Name == "layoutRoot")
                {
                    this.DragMove();
                }
                else
                if ((e.Source as TextBlock)?.Name == "title")
                {
                    this.DragMove();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.OnMouseLeftButtonDown failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Catch return key to start search.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Return copies the text box into Url, and OnUrlPropertyChanged then loads it; if
                // the text equals the current Url, no change is raised and the page does not
                // reload.
                if (e.Key == Key.Return)
                {
                    this.Url = this.textboxUrl.Text;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.OnKeyDown failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Create a POI from the current browser URL.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private void OnCreatePOIFromUrl(object sender, RoutedEventArgs e)
        {
            // Übergibt die await-Invokierung in eine einmalige task continuation.
            this.OnCreatePOIFromUrlCoreAsync(sender, e).FireAndForgetSafe(
                exception =>
                Trace.WriteLine($"OnCreatePOIFromUrlCoreAsync failed: {exception}", "Error"));
        }

        /// <summary>
        /// Builds a POI from what the browser shows, in this order: a hotel POI found on the page,
        /// a pitch or campsite POI, then an address recognised as gas station, Google Maps, Street
        /// View or Google Earth. A screenshot is taken first, and nothing happens when it is null.
        /// Detected POIs get the screenshot attached and are sent with the main window as owner;
        /// POIs built from the address are sent with this window and the screenshot as a separate
        /// argument.
        /// </summary>
        private async Task OnCreatePOIFromUrlCoreAsync(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.CanCreatePOI)
                {
                    var screenShot = await this.Browser.TakeWebScreenshot(true);
                    if (screenShot != null)
                    {
                        if (this.POIHotel != null)
                        {
                            // The same pending POI object gets another attachment on each click
                            // for as long as it remains pending.
                            this.POIHotel.AddAttachment(screenShot);
                            Messenger.Default.Send(new AddPOIToPOIsMessage(MainViewModel.GetMainWindow(), this.POIHotel, AddPOIAction.EditBeforeAdding));
                        }
                        else if (this.POIStellplatz != null)
                        {
                            this.POIStellplatz.AddAttachment(screenShot);
                            Messenger.Default.Send(new AddPOIToPOIsMessage(MainViewModel.GetMainWindow(), this.POIStellplatz, AddPOIAction.EditBeforeAdding));
                        }
                        else
                        {
                            var wayPointResolver = new WayPointResolver();
                            Microsoft.Maps.MapControl.WPF.Location location = null;
                            string name = null;
                            string address = null;
                            string phone = null;
                            // Gas station path: the location comes from the address, while the
                            // name, phone and address are read from the page's info-window HTML.
                            if (UrlHelper.CanCreateGasStation(this.CurrentUrl))
                            {
                                location = UrlHelper.TryGetGasStationLocationFromUrl(this.CurrentUrl);
                                name = Properties.Resources.Text_GasStation;
                                // ExecuteScriptAsync returns the outerHTML as a JSON string
                                // literal, so deserializing it to a string removes the quotes and
                                // escapes before HtmlAgilityPack parses it.
                                var v = JsonConvert.DeserializeObject<string>(await this.Browser.CoreWebView2.ExecuteScriptAsync("document.documentElement.outerHTML").ConfigureAwait(true));
                                HtmlDocument doc = new HtmlDocument();
                                doc.LoadHtml(v);
                                if (doc != null)
                                {
                                    // Matches only elements whose whole class attribute equals the
                                    // given value; an element with additional classes does not
                                    // match, and the default name stays.
                                    var itemName = doc.DocumentNode.Descendants().FirstOrDefault(d => d.Attributes.Any(a => a.Name == "class" && a.Value == "info-window__name"));
                                    if (itemName != null)
                                    {
                                        name = itemName.InnerText;
                                    }

                                    var telephone = doc.DocumentNode.Descendants().FirstOrDefault(d => d.Attributes.Any(a => a.Name == "class" && a.Value == "info-window__telephone"));
                                    if (telephone != null)
                                    {
                                        phone = telephone.InnerText;
                                    }

                                    // Concatenating onto null yields the first part unchanged.
                                    // Example: address line "A", city "B" and postcode "C" give "A
                                    // B C"; without an address line the result starts with a
                                    // space, " B C".
                                    string addressSearch = null;
                                    var addressLine = doc.DocumentNode.Descendants().FirstOrDefault(d => d.Attributes.Any(a => a.Name == "class" && a.Value == "info-window__address"));
                                    if (addressLine != null)
                                    {
                                        addressSearch += addressLine.InnerText;
                                    }

                                    var addressCity = doc.DocumentNode.Descendants().FirstOrDefault(d => d.Attributes.Any(a => a.Name == "class" && a.Value == "info-window__city"));
                                    if (addressCity != null)
                                    {
                                        addressSearch += " " + addressCity.InnerText;
                                    }

                                    var addressPostcode = doc.DocumentNode.Descendants().FirstOrDefault(d => d.Attributes.Any(a => a.Name == "class" && a.Value == "info-window__postcode"));
                                    if (addressPostcode != null)
                                    {
                                        addressSearch += " " + addressPostcode.InnerText;
                                    }

                                    LocationHelper.Move(location, 90, 0.39);
                                    // When a snapped point is found, its location replaces the
                                    // station location, so the POI is placed on the road.
                                    var point = await WayPointResolver.SnapPointToRoadAsync(location).ConfigureAwait(true);
                                    if (point != null)
                                    {
                                        var distanceToRoad = point.GetLocation().DistanceFrom(location);
                                        location = point.GetLocation();
                                    }

                                    address = addressSearch;
                                }
                            }
                            else if (UrlHelper.IsGoogleMapsUrl(this.CurrentUrl))
                            {
                                // Name and location come from the address. With neither, nothing
                                // is created, and with only a name the final location check still
                                // stops creation.
                                name = UrlHelper.TryGetNameFromGoogleMapsUrl(this.CurrentUrl);
                                location = UrlHelper.TryGetPOILocationFromGoogleMapsUrl(this.CurrentUrl);
                                if (name == null && location == null) { return; }

                                if (location != null)
                                {
                                    if (String.IsNullOrEmpty(name))
                                    {
                                        // A missing name is looked up from the coordinates before
                                        // the address is.
                                        name = await wayPointResolver.TryFindLocationNameAsync(location.Latitude, location.Longitude).ConfigureAwait(true);
                                    }

                                    address = await wayPointResolver.TryFindLocationAddressAsync(location.Latitude, location.Longitude).ConfigureAwait(true);
                                }
                            }
                            else
                            if (UrlHelper.IsSteetviewUrl(this.CurrentUrl))
                            {
                                // Name chain: road name, then location name, then the fixed text
                                // "Streetview"; the address is always looked up from the
                                // coordinates.
                                location = UrlHelper.TryGetLocationFromStreetViewUrl(this.CurrentUrl);
                                if (location != null)
                                {
                                    name = await WayPointResolver.TryFindRoadName(location);
                                    if (String.IsNullOrEmpty(name))
                                    {
                                        name = await wayPointResolver.TryFindLocationNameAsync(location.Latitude, location.Longitude).ConfigureAwait(true);
                                    }

                                    if (String.IsNullOrEmpty(name))
                                    {
                                        name = "Streetview";
                                    }

                                    address = await wayPointResolver.TryFindLocationAddressAsync(location.Latitude, location.Longitude).ConfigureAwait(true);
                                }
                            }
                            else
                            if (UrlHelper.IsGoogleEarthUrl(this.CurrentUrl))
                            {
                                // Same chain as Street View, with "Google Earth" as the last
                                // fallback name.
                                location = UrlHelper.TryGetLocationFromGoogleEarthUrl(this.CurrentUrl);
                                if (location != null)
                                {
                                    name = await WayPointResolver.TryFindRoadName(location);
                                    if (String.IsNullOrEmpty(name))
                                    {
                                        name = await wayPointResolver.TryFindLocationNameAsync(location.Latitude, location.Longitude).ConfigureAwait(true);
                                    }

                                    if (String.IsNullOrEmpty(name))
                                    {
                                        name = "Google Earth";
                                    }

                                    address = await wayPointResolver.TryFindLocationAddressAsync(location.Latitude, location.Longitude).ConfigureAwait(true);
                                }
                            }

                            if (location != null)
                            {
                                // Address-based POIs use the scenic-point category; Phone is
                                // non-null only on the gas station path.
                                var poi = new PoiViewModel(this, location, name, address, Properties.Resources.POICategories_Items_Scenic_Point, this.CurrentUrl);
                                poi.Phone = phone;
                                Messenger.Default.Send(new AddPOIToPOIsMessage(this, poi, screenShot, AddPOIAction.EditBeforeAdding));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.OnCreatePOIFromUrl failed: {ex}", "Error");
                // Errors also reach the user in a message box, not only in the trace.
                MessageBoxEx.Show(Properties.Resources.Error_CreatingThePOIFailed + ": " + ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        ///  Reload the current page.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private void OnRefresh(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Browser.Reload();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.OnRefresh failed: {ex}", "Error");
            }
        }

        /// <summary>
        ///  Navigate to previous page.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private void OnGotoPreviousPage(object sender, RoutedEventArgs e)
        {
            try
            {
                // Guarded by CanGoBack, so an empty history does nothing.
                if (this.Browser.CanGoBack)
                {
                    this.Browser.GoBack();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.OnGotoPreviousPage failed: {ex}", "Error");
            }
        }

        /// <summary>
        ///  Navigate to next page.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private void OnGotoNextPage(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.Browser.CanGoForward)
                {
                    this.Browser.GoForward();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.OnGotoNextPage failed: {ex}", "Error");
            }
        }

        /// <summary>
        ///  Navigate to web home page.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private void OnHome(object sender, RoutedEventArgs e)
        {
            // Assigning Url runs OnUrlPropertyChanged; if HomeUrl equals the current Url, no
            // change is raised and nothing reloads.
            this.Url = this.HomeUrl;
        }

        /// <summary>
        ///  Start Browser with current URL
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private void OnOpenInExternalBrowser(object sender, RoutedEventArgs e)
        {
            try
            {
                // Hands the Url property, not the text box content, to Process.Start; failures are
                // only traced.
                _ = Process.Start(this.Url);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.OnOpenInExternalBrowser failed: {ex}", "Error");
            }
        }

        /// <summary>
        ///  Open current URL
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private void OnOpenUrl(object sender, RoutedEventArgs e)
        {
            try
            {
                // Loads Url directly, even when it is already the current page, without running
                // OnUrlPropertyChanged, so POI previews are not withdrawn.
                if (!String.IsNullOrEmpty(this.Url))
                {
                    this.Browser.Load(this.Url);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.OnOpenUrl failed: {ex}", "Error");
            }
        }

        public ICommand StartRouteHereCommand
        {
            get
            {
                // Enabled when the page supports a POI, is not a directions page and route start
                // is allowed.
                return this.startRouteHereCommand ?? (this.startRouteHereCommand = new CommandHandler(
                    async () => await this.ExecuteStartRouteHereCommand(),
                    () => this.CanCreatePOI && !this.CanCreateRouteFromGoogleMaps && this.CanStartOrEndRoute));
            }
        }

        /// <summary>
        /// Start the route at the current location.
        /// </summary>
        private async Task ExecuteStartRouteHereCommand()
        {
            try
            {
                // Tries the Google Maps address first; a null result or an invalid location falls
                // through to the gas station parser. The route is created from the first valid
                // POI, and the error dialog appears only when neither path produced one.
                var poi = await this.GetPOIFromGoogleMapsUrlAsync(this.CurrentUrl);
                if (poi != null && LocationExtensions.IsValid(poi.Location))
                {
                    MainViewModel.Current.CreateRouteFromLocation(new SearchResultItem(poi.Name, poi.Location, poi.Address));
                    MainViewModel.Current.DisplayRouteOnMapAndSetBounds(MainViewModel.Current.CurrentRoute);
                }
                else
                if (UrlHelper.CanCreateGasStation(this.CurrentUrl))
                {
                    // Einmalige Chance für GoogleMaps Tankstellen-UERL..
                    poi = await this.GetPOIFromGasStationUrlAsync(this.CurrentUrl);
                    if (poi != null && LocationExtensions.IsValid(poi.Location))
                    {
                        MainViewModel.Current.CreateRouteFromLocation(new SearchResultItem(poi.Name, poi.Location, poi.Address));
                        MainViewModel.Current.DisplayRouteOnMapAndSetBounds(MainViewModel.Current.CurrentRoute);
                    }
                }

                if (poi == null || !LocationExtensions.IsValid(poi.Location))
                {
                    MessageDialog.Show(Properties.Resources.Error_FailedToStartARoutePleaseSelectToAValidLocation);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.ExecuteStartRouteHereCommand failed: {ex}", "Error");
                MessageBoxEx.Show(Properties.Resources.Error_FailedToStartTheRouteAtThisPOI + ": " + ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand CreateViaPointHereCommand
        {
            get
            {
                // Besides the start-route conditions, this requires a current route with at least
                // two points, such as a start and an end, so a via point has something to sit
                // between.
                return this.createViaPointHereCommand ?? (this.createViaPointHereCommand = new CommandHandler(
                    async () => await this.ExecuteCreateViaPointHereCommand(),
                    () => this.CanCreatePOI && !this.CanCreateRouteFromGoogleMaps && this.CanStartOrEndRoute && MainViewModel.Current.CurrentRoute != null && MainViewModel.Current.CurrentRoute.RoutePoints.Count >= 2));
            }
        }

        /// <summary>
        /// Add a via point.
        /// </summary>
        private async Task ExecuteCreateViaPointHereCommand()
        {
            try
            {
                var poi = await this.GetPOIFromGoogleMapsUrlAsync(this.CurrentUrl);
                if (poi != null && LocationExtensions.IsValid(poi.Location))
                {
                    MainViewModel.Current.CreateViaPointFromLocation(new SearchResultItem(poi.Name, poi.Location, poi.Address));
                    MainViewModel.Current.DisplayRouteOnMapAndSetBounds(MainViewModel.Current.CurrentRoute);
                }
                else
                if (UrlHelper.CanCreateGasStation(this.CurrentUrl))
                {
                    // Einmalige Chance für GoogleMaps Tankstellen-UERL..
                    poi = await this.GetPOIFromGasStationUrlAsync(this.CurrentUrl);
                    if (poi != null && LocationExtensions.IsValid(poi.Location))
                    {
                        MainViewModel.Current.CreateViaPointFromLocation(new SearchResultItem(poi.Name, poi.Location, poi.Address));
                        MainViewModel.Current.DisplayRouteOnMapAndSetBounds(MainViewModel.Current.CurrentRoute);
                    }
                }

                if (poi == null || !LocationExtensions.IsValid(poi.Location))
                {
                    MessageDialog.Show(Properties.Resources.Error_FailedToStartARoutePleaseSelectToAValidLocation);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.ExecuteCreateViaPointHereCommand failed: {ex}", "Error");
                MessageBoxEx.Show(Properties.Resources.Error_FailedToStartTheRouteAtThisPOI + ": " + ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand EndRouteHereCommand
        {
            get
            {
                return this.endRouteHereCommand ?? (this.endRouteHereCommand = new CommandHandler(
                    async () => await this.ExecuteEndRouteHereCommand(),
                    () => this.CanCreatePOI && !this.CanCreateRouteFromGoogleMaps && this.CanStartOrEndRoute));
            }
        }

        /// <summary>
        /// End the route at the current location.
        /// </summary>
        private async Task ExecuteEndRouteHereCommand()
        {
            try
            {
                // Uses the same fallback as starting a route. A Google Maps POI is appended to the
                // current route as a plain route point, location only; a gas station POI goes
                // through CreateRouteToLocation with its name and address instead.
                var poi = await this.GetPOIFromGoogleMapsUrlAsync(this.CurrentUrl);
                if (poi != null && LocationExtensions.IsValid(poi.Location))
                {
                    await MainViewModel.Current.RouteEditor.AddRoutePointAsync(poi.Location).ConfigureAwait(true);
                    MainViewModel.Current.DisplayRouteOnMapAndSetBounds(MainViewModel.Current.CurrentRoute);
                }
                else
                if (UrlHelper.CanCreateGasStation(this.CurrentUrl))
                {
                    // Einmalige Chance für GoogleMaps Tankstellen-UERL..
                    poi = await this.GetPOIFromGasStationUrlAsync(this.CurrentUrl);
                    if (poi != null && LocationExtensions.IsValid(poi.Location))
                    {
                        MainViewModel.Current.CreateRouteToLocation(new SearchResultItem(poi.Name, poi.Location, poi.Address));
                        MainViewModel.Current.DisplayRouteOnMapAndSetBounds(MainViewModel.Current.CurrentRoute);
                    }
                }

                if (poi == null || !LocationExtensions.IsValid(poi.Location))
                {
                    MessageDialog.Show(Properties.Resources.Error_FailedToCreateARouteToThisLocationPleaseSelectAValidLocation);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.ExecuteEndRouteHereCommand failed: {ex}", "Error");
                MessageBoxEx.Show(Properties.Resources.Error_FailedToCreateARouteToThisPOI + ": " + ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand CenterMapAtKnownLocationCommand
        {
            get
            {
                // Enabled while CurrentGoogleMapsLocation is set and valid; the execute method
                // checks again because the location can change between the CanExecute query and
                // the click.
                return this.centerMapAtKnownLocationCommand ?? (this.centerMapAtKnownLocationCommand = new CommandHandler(
                    () => this.ExecuteCenterMapAtKnownLocationCommand(),
                    () => this.CurrentGoogleMapsLocation != null && LocationExtensions.IsValid(this.CurrentGoogleMapsLocation.Location)));
            }
        }

        /// <summary>
        ///  Center map at current bowser location.
        /// </summary>
        private void ExecuteCenterMapAtKnownLocationCommand()
        {
            try
            {
                if (this.CurrentGoogleMapsLocation != null && LocationExtensions.IsValid(this.CurrentGoogleMapsLocation.Location))
                {
                    Messenger.Default.Send(new CenterMapMessage(this.CurrentGoogleMapsLocation));
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.ExecuteCenterMapAtKnownLocationCommand failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Versucht aus der eingegebenen Google Maps Url eine POI zu extrahieren. Kann null sein
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private async Task<PoiViewModel> GetPOIFromGoogleMapsUrlAsync(string url)
        {
            try
            {
                // Returns a POI only when the address yields a location and a name is found,
                // either from the address or by reverse lookup; otherwise, and on any exception,
                // it returns null. The address is always looked up from the coordinates.
                var name = UrlHelper.TryGetNameFromGoogleMapsUrl(url);
                string address = null;
                var location = UrlHelper.TryGetPOILocationFromGoogleMapsUrl(url);
                if (location != null)
                {
                    var wayPointResolver = new WayPointResolver();
                    if (String.IsNullOrEmpty(name))
                    {
                        name = await wayPointResolver.TryFindLocationNameAsync(location.Latitude, location.Longitude).ConfigureAwait(true);
                    }

                    address = await wayPointResolver.TryFindLocationAddressAsync(location.Latitude, location.Longitude).ConfigureAwait(true);
                }

                if (location != null && !String.IsNullOrEmpty(name))
                {
                    return new PoiViewModel(this, location, name, address, Properties.Resources.POICategories_Items_Scenic_Point, url);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.GetPOIFromGoogleMapsUrl failed: {ex}", "Error");
            }

            return null;
        }

        /// <summary>
        /// Versucht aus der eingegebenen GoogleMaps Tankstellen Url eine POI zu extrahieren. Kann null sein.
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private async Task<PoiViewModel> GetPOIFromGasStationUrlAsync(string url)
        {
            try
            {
                // Reads the info-window fields from the page HTML, as OnCreatePOIFromUrlCoreAsync
                // does. It returns null when CoreWebView2 is missing or the HTML is empty;
                // otherwise it builds a POI in the gas station category, with the snapped location
                // when one is found.
                var location = UrlHelper.TryGetGasStationLocationFromUrl(url);
                var name = Properties.Resources.Text_GasStation;
                string address = null;
                string v = this.Browser.CoreWebView2 == null ? null : JsonConvert.DeserializeObject<string>(await this.Browser.CoreWebView2.ExecuteScriptAsync("document.documentElement.outerHTML").ConfigureAwait(true));
                if (String.IsNullOrEmpty(v))
                {
                    return null;
                }

                HtmlDocument doc = new HtmlDocument();
                doc.LoadHtml(v);
                if (doc != null)
                {
                    var itemName = doc.DocumentNode.Descendants().FirstOrDefault(d => d.Attributes.Any(a => a.Name == "class" && a.Value == "info-window__name"));
                    if (itemName != null)
                    {
                        name = itemName.InnerText;
                    }

                    var telephone = doc.DocumentNode.Descendants().FirstOrDefault(d => d.Attributes.Any(a => a.Name == "class" && a.Value == "info-window__telephone"));
                    if (telephone != null)
                    {
                        var phone = telephone.InnerText;
                    }

                    string addressSearch = null;
                    var addressLine = doc.DocumentNode.Descendants().FirstOrDefault(d => d.Attributes.Any(a => a.Name == "class" && a.Value == "info-window__address"));
                    if (addressLine != null)
                    {
                        addressSearch += addressLine.InnerText;
                    }

                    var addressCity = doc.DocumentNode.Descendants().FirstOrDefault(d => d.Attributes.Any(a => a.Name == "class" && a.Value == "info-window__city"));
                    if (addressCity != null)
                    {
                        addressSearch += " " + addressCity.InnerText;
                    }

                    var addressPostcode = doc.DocumentNode.Descendants().FirstOrDefault(d => d.Attributes.Any(a => a.Name == "class" && a.Value == "info-window__postcode"));
                    if (addressPostcode != null)
                    {
                        addressSearch += " " + addressPostcode.InnerText;
                    }

                    LocationHelper.Move(location, 90, 0.39);
                    var point = await WayPointResolver.SnapPointToRoadAsync(location).ConfigureAwait(true);
                    if (point != null)
                    {
                        var distanceToRoad = point.GetLocation().DistanceFrom(location);
                        location = point.GetLocation();
                    }

                    address = addressSearch;
                }

                if (location != null && !String.IsNullOrEmpty(name))
                {
                    return new PoiViewModel(this, location, name, address, Properties.Resources.Text_GasStation, url);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.GetPOIFromGasStationUrl failed: {ex}", "Error");
            }

            return null;
        }

        public ICommand CreateRouteFromGoogleMapsRouteCommand
        {
            get
            {
                // Enabled only on pages that UrlHelper recognises as Google Maps directions.
                return this.createRouteFromGoogleMapsRouteCommand ?? (this.createRouteFromGoogleMapsRouteCommand = new CommandHandler(
                    async () => await this.ExecuteCreateRouteFromGoogleMapsRouteCommand(),
                    () => this.CanCreateRouteFromGoogleMaps));
            }
        }

        /// <summary>
        /// Von GoogleMaps Direction URL zur Route probieren.
        /// - Auch verwenden, um GPX (Raceroute) von GoogleMaps Web Seite zu bekommen, wenn die Route im richtigen Format ist.
        /// </summary>
        private async Task ExecuteCreateRouteFromGoogleMapsRouteCommand()
        {
            try
            {
                // The V7 parser is tried first; a non-null list is sent at once as
                // CreateRouteFromRoutePointsMessage, and the method returns. The data= path
                // segment is examined only after the parser returns null.
                if (UrlHelper.CanCreateRouteFromGoogleMaps(this.CurrentUrl))
                {
                    var routePoints = await UrlHelper.GetRoutePointsFromGoogleMapsDirectionUrlAsyncV7(this.CurrentUrl);
                    if (routePoints != null)
                    {
                        Messenger.Default.Send(new CreateRouteFromRoutePointsMessage(routePoints));
                        return;
                    }
                    else
                    {
                        // Uri.Segments splits the path into parts that keep their trailing slash;
                        // the first part starting with "data=" is decoded by GoogleMapsQueryArgs
                        // once that prefix is removed.
                        var uri = new Uri(this.CurrentUrl);
                        if (uri.Segments.Any(s => s.StartsWith("data=")))
                        {
                            var queryArgs = GoogleMapsQueryArgs.Decode(uri.Segments.First(s => s.StartsWith("data=")).Replace("data=", ""));
                            if (!queryArgs.IsNullOrEmpty())
                            {
                                // Serialisiere die Query Args in Json
                                var json = JsonConvert.SerializeObject(queryArgs);
                                if (!String.IsNullOrEmpty(json))
                                {
                                    // Versuche alle lon-lat zu finden
                                    // 12.653232 = { "0":"d12.653232", "1":"d49.2947043", "2":"s0x0:0x0" },
                                    // 14.4515595 = { "0":"d14.4515595", "1":"d44.6802139", "2":"s0x0:0x0" },
                                    var regEx = new Regex(@"""[""[\""d\-\.\d\""]*,[\""d\-\.\d\""]*,[\""s0x.\""]*");
                                    var regExCoordinates = new Regex(@"-?\d+(?:\.\d+)");
                                    var matches = regEx.Matches(json);
                                    if (!matches.IsNullOrEmpty())
                                    {
                                        foreach (Group m in matches.OfType<Group>())
                                        {
                                            var latLon = regExCoordinates.Matches(m.Value);
                                            if (latLon.Count == 2)
                                            {
                                                var lon = Double.Parse(latLon[0].Value, CultureInfo.InvariantCulture);
                                                var lat = Double.Parse(latLon[1].Value, CultureInfo.InvariantCulture);
                                                var routePoint = new GpxRoutePoint { Latitude = lat, Longitude = lon };

                                                if (!routePoints.Any(p => p.GetDistanceFrom(routePoint) < 0.010))
                                                {
                                                    /// Die Punkte am Ende vor dem finalen QuerryArgs
                                                    /// landen angeblich, versuche deren Position zu finden (eine Vermutung)
                                                    routePoints.Insert(routePoints.Count - 1, routePoint);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    Messenger.Default.Send(new CreateRouteFromRoutePointsMessage(routePoints));
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.ExecuteCreateRouteFromGoogleMapsRouteCommand failed: {ex}", "Error");
                MessageBoxEx.Show(Properties.Resources.Error_ImportingTheGoogleMapsRouteFailed + ": " + ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand CreateRouteFromKurvigerRouteCommand
        {
            get
            {
                return this.createRouteFromKurvigerRouteCommand ?? (this.createRouteFromKurvigerRouteCommand = new CommandHandler(
                    () => this.ExecuteCreateRouteFromKurvigerRouteCommand(),
                    () => this.CanCreateRouteFromKurviger));
            }
        }

        /// <summary>
        /// Von KurviGer Direction URL zur Route probieren.
        /// </summary>
        private void ExecuteCreateRouteFromKurvigerRouteCommand()
        {
            try
            {
                if (UrlHelper.CanCreateRouteFromKurviger(this.CurrentUrl))
                {
                    // Starts from the points UrlHelper parses from the Kurviger address, then adds
                    // coordinates found in an optional data= path segment.
                    var routePoints = UrlHelper.GetRoutePointsFromKurigerDirectionUrl(this.CurrentUrl);
                    var uri = new Uri(this.CurrentUrl);
                    if (uri.Segments.Any(s => s.StartsWith("data=")))
                    {
                        var queryArgs = GoogleMapsQueryArgs.Decode(uri.Segments.First(s => s.StartsWith("data=")).Replace("data=", ""));
                        if (!queryArgs.IsNullOrEmpty())
                        {
                            // Serialisiere die Query Args in Json
                            var json = JsonConvert.SerializeObject(queryArgs);
                            if (!String.IsNullOrEmpty(json))
                            {
                                // Versuche alle lon-lat zu finden
                                // 12.653232 = { "0":"d12.653232", "1":"d49.2947043", "2":"s0x0:0x0" },
                                // 14.4515595 = { "0":"d14.4515595", "1":"d44.6802139", "2":"s0x0:0x0" },
                                var regEx = new Regex(@"""[""[\""d\-\.\d\""]*,[\""d\-\.\d\""]*,[\""s0x.\""]*");
                                // The first pattern picks JSON fragments that hold two d-prefixed
                                // numbers followed by an s0x entry, as in the example above. This
                                // one takes signed numbers that have a decimal part, so keys such
                                // as "1" and hex parts such as 0x0 are skipped; from the first
                                // example it leaves 12.653232 and 49.2947043.
                                var regExCoordinates = new Regex(@"-?\d+(?:\.\d+)");
                                var matches = regEx.Matches(json);
                                if (!matches.IsNullOrEmpty())
                                {
                                    foreach (Group m in matches.OfType<Group>())
                                    {
                                        var latLon = regExCoordinates.Matches(m.Value);
                                        // Only fragments with exactly two numbers count; the first
                                        // is used as longitude and the second as latitude, both
                                        // parsed in the invariant culture so the dot is the
                                        // decimal separator.
                                        if (latLon.Count == 2)
                                        {
                                            var lon = Double.Parse(latLon[0].Value, CultureInfo.InvariantCulture);
                                            var lat = Double.Parse(latLon[1].Value, CultureInfo.InvariantCulture);
                                            var routePoint = new GpxRoutePoint { Latitude = lat, Longitude = lon };

                                            // A point closer than 0.010, in the units of
                                            // GetDistanceFrom, to any existing point counts as a
                                            // duplicate and is skipped. New points go before the
                                            // last one, so the destination stays last: [A, B] plus
                                            // C becomes [A, C, B], and then D gives [A, C, D, B].
                                            if (!routePoints.Any(p => p.GetDistanceFrom(routePoint) < 0.010))
                                            {
                                                /// Die Punkte am Ende vor dem finalen QuerryArgs
                                                /// landen angeblich, versuche deren Position zu finden (eine Vermutung)
                                                routePoints.Insert(routePoints.Count - 1, routePoint);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    Messenger.Default.Send(new CreateRouteFromRoutePointsMessage(routePoints));
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.ExecuteCreateRouteFromGoogleMapsRouteCommand failed: {ex}", "Error");
                MessageBoxEx.Show(Properties.Resources.Error_ImportingTheGoogleMapsRouteFailed + ": " + ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand OpenRouteInExternalBrowserCommand
        {
            get
            {
                // Shares the directions-page condition with the import command.
                return this.openRouteInExternalBrowserCommand ?? (this.openRouteInExternalBrowserCommand = new CommandHandler(
                    () => this.ExecuteOpenRouteInExternalBrowserCommand(),
                    () => this.CanCreateRouteFromGoogleMaps));
            }
        }

        /// <summary>
        /// Öffne Google Maps.
        /// </summary>
        private void ExecuteOpenRouteInExternalBrowserCommand()
        {
            try
            {
                if (UrlHelper.CanCreateRouteFromGoogleMaps(this.CurrentUrl))
                {
                    // Passes the loaded address, CurrentUrl, to Process.Start rather than the Url
                    // property.
                    System.Diagnostics.Process.Start(this.CurrentUrl);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.ExecuteOpenRouteInExternalBrowserCommand failed: {ex}", "Error");
                MessageBoxEx.Show(ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand ShareRouteWithInstantSharingCommand
        {
            get
            {
                // Enabled on directions pages when at least one of the three instant sharing
                // targets is switched on in the settings.
                return this.shareRouteWithInstantSharingCommand ?? (this.shareRouteWithInstantSharingCommand = new CommandHandler(
                    () => this.ExecuteShareRouteWithInstantSharingCommand(),
                    () => this.CanCreateRouteFromGoogleMaps &&
                          (Settings.Default.IsInstantSharingEnabledOneDrive ||
                           Settings.Default.IsInstantSharingEnabledGoogleDrive ||
                           Settings.Default.IsInstantSharingEnabledICloudDrive)));
            }
        }

        /// <summary>
        /// Teile die Google Maps Route über Instant Sharing.
        /// </summary>
        private void ExecuteShareRouteWithInstantSharingCommand()
        {
            try
            {
                if (UrlHelper.CanCreateRouteFromGoogleMaps(this.CurrentUrl))
                {
                    // Passes this window, the main view model's current route and the directions
                    // address to GoogleMapsHelper.
                    GoogleMapsHelper.ExportRouteToInstantSharing(this, MainViewModel.Current.CurrentRoute, this.CurrentUrl, true);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.ExecuteShareRouteWithInstantSharingCommand failed: {ex}", "Error");
                MessageBoxEx.Show(ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        ///  Toggle fullscreen by mouse double click (needs a special border over the browser to release double clicks).
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Only double clicks within the top 40 device-independent pixels of the window
                // toggle full screen: at Y = 25 it toggles, while at Y = 300 the event is marked
                // handled and goes no further. The requery afterwards updates the full-screen
                // commands, whose CanExecute depends on IsFullScreen.
                if (e.GetPosition(this).Y < 40)
                {
                    this.IsFullScreen = !this.IsFullScreen;
                    WindowPositionManager.Current.SetWindowPosition(this, this.IsFullScreen);
                }
                else
                {
                    e.Handled = true;
                }
                CommandManager.InvalidateRequerySuggested();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.OnMouseDoubleClick failed: {ex}", "Error");
            }
        }

        public static List<string> FilePathList { get; set; }

        public ICommand FullScreenCommand
        {
            get
            {
                // Enabled only outside full screen, the mirror of QuitFullScreenCommand; both
                // apply and store the new state through WindowPositionManager.
                return this.fullScreenCommand ?? (this.fullScreenCommand = new CommandHandler(() => this.ExecuteFullScreenCommand(), () => !this.IsFullScreen));
            }
        }
        private void ExecuteFullScreenCommand()
        {
            try
            {
                this.IsFullScreen = true;
                WindowPositionManager.Current.SetWindowPosition(this, this.IsFullScreen);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.ExecuteFullScreenCommand failed: {ex}", "Error");
            }
        }
        private ICommand fullScreenCommand;

        public ICommand QuitFullScreenCommand
        {
            get
            {
                return this.quitFullScreenCommand ?? (this.quitFullScreenCommand = new CommandHandler(() => this.ExecuteQuitFullScreenCommand(), () => this.IsFullScreen));
            }
        }
        private void ExecuteQuitFullScreenCommand()
        {
            try
            {
                this.IsFullScreen = false;
                WindowPositionManager.Current.SetWindowPosition(this, this.IsFullScreen);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.ExecuteQuitFullScreenCommand failed: {ex}", "Error");
            }
        }
        private ICommand quitFullScreenCommand;

        public ICommand CloseCommand
        {
            get
            {
                // Always executable.
                return this.closeCommand ?? (this.closeCommand = new CommandHandler(() => this.ExecuteCloseCommand(), () => true));
            }
        }

        /// <summary>
        /// Schließe den Browser und melde die aktuelle Url.
        /// </summary>
        private void ExecuteCloseCommand()
        {
            try
            {
                // Closing this way reports DialogResult false for a modal window and keeps
                // CurrentUrl as loaded, unlike OnCopyCurrentUrlAndExit, which takes the text box
                // content and reports true; both send the closed message after Close.
                if (this.IsModalWindow)
                {
                    this.DialogResult = false;
                }

                this.Close();
                Messenger.Default.Send(new ModalWebBrowserClosedMessage(this.HomeUrl, this.CurrentUrl, this.InstanceName));
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.ExecuteCloseCommand failed: {ex}", "Error");
            }
        }
        private ICommand closeCommand;

        /// <summary>
        /// Umschalten auf Vollbild mit Menu.
        /// </summary>
        private void ExecuteToggleFullScreenCommand(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Flips IsFullScreen and applies it through WindowPositionManager, in the same way
                // as the double-click path.
                this.IsFullScreen = !this.IsFullScreen;
                WindowPositionManager.Current.SetWindowPosition(this, this.IsFullScreen);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.ExecuteToggleFullScreenCommand failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Hole das Fenster mit dem InstanceName <paramref name="instanceName"/>.
        /// Wenn es nicht exitiert null zurückgeben.
        /// </summary>
        /// <param name="instanceName">Der Name des Browsers.</param>
        /// <returns>Die gesuchte Instanz oder null.</returns>
        /// 
        public static ModalBrowserView2 GetExistingInstance(string instanceName)
        {
            // Searches the windows that WindowObserver tracks and returns the first match, or
            // null. Show above adds a window to that list, whereas ShowDialog in NavigateToCore
            // does not pass through that method.
            return WindowObserver.Current.ActiveWindows
                                         .OfType<ModalBrowserView2>()
                                         .FirstOrDefault(w => w.InstanceName == instanceName);
        }

        /// <summary>
        /// Aktiviert und bringt das Fenster für die Benutzung nach vorne.
        /// </summary>
        internal void BringToFront()
        {
            // Any failure while bringing the window forward is swallowed without logging.
            try
            {
                // A minimized window is restored first, so activation has a visible window to work
                // on.
                if (this.WindowState == WindowState.Minimized)
                {
                    this.WindowState = WindowState.Normal;
                }

                // Setting Topmost true and then back to its old value lifts the window above the
                // others without leaving it topmost.
                bool topMost = this.Topmost;
                this.Topmost = true;
                this.Topmost = topMost; // important
                this.Activate();
                _ = this.Focus();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Zeige den Browser auf der Fensteroberfläche an.
        /// </summary>
        /// <param name="title">The title for the browser window.</param>
        /// <param name="url">Url bzw. HTML string, der angezeigt werden soll.</param>
        /// <param name="isCopyUrlAndExitEnabled">Hat es einen OK button,
        /// der die URL übernimmt und das Fenster schließt?</param>
        /// <param name="isCreatePOIEnabled">Sollen die Buttons zur Erstellung von POI's erscheinen?</param>
        /// <param name="isModalWindow">Der Browser soll als Modal oder nicht modal mit VLC angezeigt werden.</param>
        /// <param name="instanceName">Der eindeutige InstanzName für Informationsrückgaben an die Browserinstanz.
        /// Wenn null oder empty wird ein neuer Guid verwendet.</param>
        public static void NavigateTo(string title, string url, bool isCopyUrlAndExitEnabled = false, bool isCreatePOIEnabled = false, bool isModalWindow = true, string instanceName = null)
        {
            try
            {
                // Logging wrapper around NavigateToCore that keeps the given title.
                ModalBrowserView2.NavigateToCore(title, url, isCopyUrlAndExitEnabled, isCreatePOIEnabled, isModalWindow, instanceName);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.NavigateTo failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Zeige den Browser auf den UI an.
        /// </summary>
        /// <param name="url">Url bzw. HTML string, der angezeigt werden soll.</param>
        public static void NavigateTo(string url, bool isCopyUrlAndExitEnabled = false, bool isCreatePOIEnabled = false, bool isModalWindow = true, string instanceName = null)
        {
            try
            {
                if (String.IsNullOrEmpty(url))
                {
                    return;
                }

                if (url.ToLowerInvariant().StartsWith("www."))
                {
                    url = "http://" + url;
                }

                var title = new Uri(url)?.Host;
                ModalBrowserView2.NavigateToCore(title, url, isCopyUrlAndExitEnabled, isCreatePOIEnabled, isModalWindow, instanceName);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.NavigateTo failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Zeige den Browser auf den UI an.
        /// </summary>
        /// <param name="title">The title for the browser window.</param>
        /// <param name="url">Url bzw. HTML string, der angezeigt werden soll.</param>
        /// <param name="isCopyUrlAndExitEnabled">Hat es einen OK button,
        /// der die URL übernimmt und das Fenster schließt?</param>
        /// <param name="isCreatePOIEnabled">Sollen die Buttons zur Erstellung von POI's erscheinen?</param>
        /// <param name="isModalWindow">Der Browser soll als Modal oder nicht modal angezeigt werden.</param>
        /// <param name="instanceName">Der eindeutige InstanzName für Informationsrückgaben an die Browserinstanz.
        /// Wenn null oder empty wird ein neuer Guid verwendet.</param>
        private static void NavigateToCore(string title, string url, bool isCopyUrlAndExitEnabled = false, bool isCreatePOIEnabled = false, bool isModalWindow = true, string instanceName = null)
        {
            try
            {
                // A missing instance name becomes a fresh GUID string, so such a window can later
                // be found again only by its title.
                if (String.IsNullOrEmpty(instanceName)) { instanceName = Guid.NewGuid().ToString(); }

                // Reuse applies to non-modal requests only. A window with the same title and the
                // persistence name this method assigns is found first; it only gets the new Url
                // and is shown again, and its flags stay. Because every window created below
                // carries that name, the instance-name branch runs only when no such window has
                // the title, and it then updates the title, Url and both flags. Modal requests
                // always create a new window.
                if (!isModalWindow && WindowObserver.Current.ActiveWindows.Any(w => w.Title == title && (w as IWindowPersistance).PersistanceName == "ModalBrowserView"))
                {
                    Window window = WindowObserver.Current.ActiveWindows.FirstOrDefault(w => w.Title == title && (w as IWindowPersistance).PersistanceName == "ModalBrowserView");
                    if (window != null)
                    {
                        (window as ModalBrowserView2).Url = url;
                        (window as ModalBrowserView2).Show();
                        return;
                    }
                }
                else
                if (!isModalWindow && WindowObserver.Current.ActiveWindows.Any(w => w is ModalBrowserView2 && (w as ModalBrowserView2).InstanceName == instanceName))
                {
                    if (WindowObserver.Current.ActiveWindows.FirstOrDefault(w => w is ModalBrowserView2 && (w as ModalBrowserView2).InstanceName == instanceName) is ModalBrowserView2 browserView)
                    {
                        browserView.Title = title;
                        browserView.Url = url;
                        browserView.IsCopyUrlAndExitEnabled = isCopyUrlAndExitEnabled;
                        browserView.IsCreatePOIEnabled = isCreatePOIEnabled;
                        browserView.Show();
                        return;
                    }
                }

                // New windows use the persistence name searched for above and the main window as
                // owner. Url is set in the initializer, so OnUrlPropertyChanged already runs
                // during construction and loads only if the browser element reports itself
                // initialized.
                var query = new ModalBrowserView2("ModalBrowserView")
                {
                    Owner = MainViewModel.GetMainWindow(),
                    InstanceName = instanceName,
                    Title = title,
                    Url = url
                };

                // Browser_SourceChanged reads the window back from this DataContext to stamp
                // BrowserFrameLoadEndMessage with its InstanceName.
                query.Browser.DataContext = query;

                query.IsCopyUrlAndExitEnabled = isCopyUrlAndExitEnabled;
                query.IsCreatePOIEnabled = isCreatePOIEnabled;
                // Set before the window is shown, so the close paths already know whether
                // DialogResult may be set.
                query.IsModalWindow = isModalWindow;

                if (isModalWindow)
                {
                    // ShowDialog blocks until the window closes; its result is not used here.
                    _ = query.ShowDialog();
                }
                else
                {
                    query.Show();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.NavigateToCore failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Die Favoriten der POI Suche.
        /// </summary>
        public List<BrowserFavorite> POISearchFavorites
        {
            get
            {
                // Builds a new list on each read, containing only the favorites for the current UI
                // culture.
                return BrowserFavorites.PoiSearchFavorites.Where(f => f.UiCulture == Settings.Default.CurrentUICulture).ToList();
            }
        }

        /// <summary>
        /// Die selektierte BrowserFavorite.
        /// </summary>
        public BrowserFavorite POISearchFavorite
        {
            get => this.poiSearchFavorite;
            set
            {
                this.poiSearchFavorite = value;
                // Selecting a favorite loads it at once; a null selection leaves the page as it
                // is.
                this.POISearchFavoriteSelectionChanged(value);
            }
        }

        /// <summary>
        /// Lade die Url der BrowserFavorite in den Browser
        /// </summary>
        /// <param name="favorite">Die Favorite mit der geladenen Url</param>
        private void POISearchFavoriteSelectionChanged(BrowserFavorite favorite)
        {
            try
            {
                if (favorite != null)
                {
                    // CurrentUrl is set before loading, which recomputes the flags. Url follows
                    // once Browser_SourceChanged reports the source, and because it then equals
                    // CurrentUrl, no second load starts.
                    this.CurrentUrl = favorite.Url;
                    this.Browser.Load(favorite.Url);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ModalBrowserView2.POISearchFavoriteSelectionChanged failed: {ex}", "Error");
            }
        }
    }
}
