/*
 * Hosts a WebView2 browser for a BrowserViewModel2, links the two and reacts to browser events.
 * Once the core is initialized it injects an optional GoogleMaps.js script, keeps popups in this
 * control, swaps the user agent for Google account pages, reports frame loads through the
 * messenger and hands downloads to DownloadHandler. Source changes and completed navigations pass
 * the page to site-specific visitors; a completed navigation also applies the UI zoom and runs a
 * script queued in the view model. When the view model turns visible, a start URL is chosen from
 * settings or favorites. Handlers catch their exceptions, mostly tracing them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.BrowserExtensions;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.ViewModels;
using CheckBox = System.Windows.Controls.CheckBox;
using CoreWebView2HostResourceAccessKind = Microsoft.Web.WebView2.Core.CoreWebView2HostResourceAccessKind;
using UserControl = System.Windows.Controls.UserControl;

namespace DorsaTia.Views
{
    public partial class BrowserView2 : UserControl
    {
        private static Regex RegexLoginWidthGoogle { get; } = new Regex(@"^(http|https)://accounts.google.[a-z]*/ServiceLogin");

        /// <summary>
        /// User agent in effect before the first Google account navigation; captured once and
        /// restored for matching URLs whose host is not the account host.
        /// </summary>
        private string savedUserAgent;

        /// <summary>
        /// Typed view of the inherited DataContext; the hard cast throws if another object type is
        /// set.
        /// </summary>
        public new BrowserViewModel2 DataContext
        {
            get
            {
                return (BrowserViewModel2)base.DataContext;
            }
            set
            {
                base.DataContext = value;
            }
        }

        
        public BrowserView2()
        {
            // A failure here is traced and not rethrown, so the control is still constructed even
            // if its markup could not be loaded.
            try
            {
                this.InitializeComponent();
            }
            catch (System.Exception exe)
            {
                Trace.WriteLine($"BrowserView2.InitializeComponent failed: {exe}", "Error");                
            }                        
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The view model's View is the main window, not this control; the shutdown
                // registration made here is removed in OnUnloaded.
                if (this.DataContext != null)
                {
                    // set browser control reference
                    this.DataContext.View = MainViewModel.GetMainWindow();

                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<ApplicationShutdownRequestMessage>(this, this.OnApplicationShutdownRequest);
                }
            }
            catch (System.Exception exe)
            {
                Trace.WriteLine($"BrowserView2.OnLoaded failed: {exe}", "Error");
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<ApplicationShutdownRequestMessage>(this);

            try
            {
                // Disposing and nulling Browser here and in OnApplicationShutdownRequest lets
                // whichever runs second skip a second Dispose.
                if (this.Browser != null)
                {
                    this.Browser.Dispose();
                    this.Browser = null;
                }

                // The mouse cursor is made visible again whenever the control unloads.
                MouseCursorHelper.ShowMouseCursor(true);
            }
            catch (System.Exception exe)
            {
                Trace.WriteLine($"BrowserView2.OnUnloaded failed: {exe}", "Error");
            }
        }

        private void OnApplicationShutdownRequest(ApplicationShutdownRequestMessage message)
        {            
            try
            {
                if (this.Browser != null)
                {
                    this.Browser.Dispose();
                    this.Browser = null;
                }
            }
            catch (System.Exception exe)
            {
                Trace.WriteLine($"BrowserView2.OnApplicationShutdownRequest failed: {exe}", "Error");
            }
        }

        private void OnBrowserInitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            
            try
            {
                // Handlers are attached only once the control itself has finished initializing.
                if (this.IsInitialized)
                {
                    WebView2 chromiumWebBrowser = (WebView2)sender;
                    
                    // The asset script is optional; when present, its text is registered to run at
                    // the creation of every later document, before that page's own scripts.
                    var js2 = Path.Combine(PathHelper.GetAssetsFolder(), "GoogleMaps.js");                                        

                    if (File.Exists(js2))
                        chromiumWebBrowser.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(File.ReadAllText(js2));
                   
                    // Events on both the WPF control and its CoreWebView2 are subscribed, so this
                    // step needs CoreWebView2 to exist already.
                    chromiumWebBrowser.NavigationStarting += this.Browser_NavigationStarting;
                    chromiumWebBrowser.NavigationCompleted += this.Browser_NavigationCompleted;
                    chromiumWebBrowser.SourceChanged += this.Browser_SourceChanged;
                    chromiumWebBrowser.CoreWebView2.DownloadStarting += CoreWebView2_DownloadStarting;
                    chromiumWebBrowser.CoreWebView2.FrameNavigationStarting += this.CoreWebView2_FrameNavigationStarting;
                    chromiumWebBrowser.CoreWebView2.FrameNavigationCompleted += this.CoreWebView2_FrameNavigationCompleted;

                    chromiumWebBrowser.GotFocus += this.Browser_GotFocus;
                    chromiumWebBrowser.LostFocus += this.Browser_LostFocus;

                    if (chromiumWebBrowser.CoreWebView2 != null)
                    {
                        // disable popups!
                        chromiumWebBrowser.CoreWebView2.NewWindowRequested += this.CoreWebView2_NewWindowRequested; 
                    }
                }
            }
            catch (System.Exception)
            {
                Trace.WriteLine("ModalBrowserView2.OnBrowserInitializationCompleted", "Error");

            }
        }

        private void Browser_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.DataContext != null)
                {
                    this.DataContext.IsFocused = false;
                    MainViewModel.GetMainWindow().Focus();
                }
            }
            catch (System.Exception)
            {
                Trace.WriteLine("ModalBrowserView2.Browser_LostFocus", "Error");

            }
        }

        private void Browser_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.DataContext != null)
                {
                    this.DataContext.IsFocused = true;
                }
            }
            catch (System.Exception)
            {
                Trace.WriteLine("ModalBrowserView2.Browser_GotFocus", "Error");

            }
        }

        /// <summary>
        /// Marks every new-window request handled so no popup window opens, and loads the target in
        /// this browser instead: URLs containing accounts.google.com go directly through
        /// CoreWebView2.Navigate, all others through Load.
        /// </summary>
        private void CoreWebView2_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            try
            {
                if (e.Uri.Contains("accounts.google.com"))
                {
                    e.Handled = true;
                    this.Browser.CoreWebView2.Navigate(e.Uri);
                }
                else
                {
                    e.Handled = true;
                    this.Browser.Load(e.Uri);
                }
            }
            catch (System.Exception)
            {
                Trace.WriteLine("ModalBrowserView2.CoreWebView2_NewWindowRequested", "Error");

            }
        }

        private void Browser_SourceChanged(object sender, CoreWebView2SourceChangedEventArgs e)
        {
            try
            {                
                WebView2 browser = (WebView2)sender;
                // CurrentUrl becomes null when the browser has no source.
                this.DataContext.CurrentUrl = browser.Source?.AbsoluteUri;

                // Visibility follows URL validity only while street view is active; otherwise it
                // is left unchanged.
                if (MainViewModel.Current.IsStreetViewActive && !MainViewModel.Current.IsStreetViewUrlValid)
                {                    
                    this.Browser.Visibility = Visibility.Hidden;
                }
                else if (MainViewModel.Current.IsStreetViewActive && MainViewModel.Current.IsStreetViewUrlValid)
                {                    
                    this.Browser.Visibility = Visibility.Visible;
                }

                // The URL is copied to a local so the background lookup uses the page that
                // triggered it, even if navigation moves on.
                string loadUrl = this.DataContext.CurrentUrl;
                if (!string.IsNullOrEmpty(loadUrl))
                {
                    // The campsite lookup runs on a thread pool thread and is not awaited, so it
                    // does not delay navigation handling.
                    _ = Task.Run(() =>
                    {
                        CampingInfoStringVisitor.TryGetCampsiteDetailsAsync(this, loadUrl);                        
                    });
                }
            }
            catch (System.Exception exe)
            {
                Trace.WriteLine($"BrowserView2.Browser_SourceChanged failed: {exe}", "Error");
            }
        }

        private void CoreWebView2_FrameNavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            try
            {
                // Frame events that arrive before the control is initialized are skipped, and any
                // exception in this handler is swallowed without a trace.
                if (!this.Browser.IsInitialized)
                    return;

                if (e.Uri != null)
                {
                    // Dispatcher.Invoke sends the start message synchronously on the UI thread,
                    // tagged with this browser's instance kind so listeners can tell browsers
                    // apart.
                    this.Browser.Dispatcher.Invoke(() =>
                    {                        
                        Messenger.Default.Send(new BrowserFrameLoadStartMessage(this.DataContext.BrowserInstance));
                    });
                }
            }
            catch (System.Exception)
            {
            }
        }

        private void CoreWebView2_FrameNavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            try
            {
                if (!this.Browser.IsInitialized)
                    return;


                string currentUrl = null;
                // Only successful frame loads are reported, and the URL sent is the top-level
                // Browser.Source, not the frame's own address.
                if (e.IsSuccess)
                {
                    currentUrl = this.Browser.Source?.AbsoluteUri;

                    this.Browser.Dispatcher.Invoke(() =>
                    {
                        BrowserViewModel2 viewModel = (BrowserViewModel2)this.Browser.DataContext;
                        Messenger.Default.Send(new BrowserFrameLoadEndMessage(viewModel.BrowserInstance, currentUrl));
                    });
                }
            }
            catch (System.Exception exe)
            {                                
                // Unlike the other handlers, a failure here is shown to the user in a message box.
                MessageBoxEx.Show("CoreWebView2_FrameNavigationCompleted failed: " + exe.Message, new object[] { "Error", MessageBoxButton.OK, MessageBoxImage.Hand });
            }
        }

        private void CoreWebView2_DownloadStarting(object sender, CoreWebView2DownloadStartingEventArgs e)
        {
            try
            {                
                // The sender is the CoreWebView2, passed on together with the download arguments.
                DownloadHandler.OnBeforeDownload((CoreWebView2)sender, e);              
            }
            catch (System.Exception exe)
            {
                Trace.WriteLine($"BrowserView2.CoreWebView2_DownloadStarting failed: {exe}", "Error");
            }
        }

        private void Browser_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            try
            {
                // When the lowercased URL mentions accounts.google.com, the original agent is
                // saved once. A fixed agent string is then used if the host contains that name; if
                // the name appears only elsewhere, e.g. in a query parameter, the saved agent is
                // restored.
                if (e.Uri?.ToLowerInvariant().Contains("accounts.google.com") ?? false)
                {                    
                    if (this.savedUserAgent == null)
                    {
                        this.savedUserAgent = this.Browser.CoreWebView2.Settings.UserAgent;
                    }

                    this.Browser.CoreWebView2.Settings.UserAgent = new Uri(e.Uri).Host.Contains("accounts.google.com") ? "could be anything" : this.savedUserAgent;                    
                }
            }
            catch (System.Exception exe)
            {
                Trace.WriteLine($"BrowserView2.Browser_NavigationStarting failed: {exe}", "Error");
            }

        }

        /// <summary>
        /// async void event handler, so all its work sits inside try/catch; an escaping exception
        /// would otherwise be raised on the UI synchronization context. The BookingCom and
        /// Stellplatz visitors inspect the loaded page, the zoom is reapplied from the main view
        /// model, then the queued script runs.
        /// </summary>
        private async void Browser_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            try
            {
                BookingComStringVisitor.TryGetHotelDetails(this, this.Browser);

               StellplatzInfoStringVisitor.TryGetStellplatzDetails(this, this.Browser);
                              
                this.Browser.ZoomFactor = MainViewModel.Current.UIZoomFactor;

                // ConfigureAwait(true) keeps the continuation on the UI thread, where WebView2
                // calls must run.
                await this.RunPendingScriptAsync(e).ConfigureAwait(true);
            }
            catch (System.Exception exe)
            {
                Trace.WriteLine($"BrowserView2.Browser_NavigationCompleted failed: {exe}", "Error");
            }
        }

        /// <summary>
        /// Runs the script queued in the view model after a navigation; a null argument counts as
        /// success.
        /// </summary>
        private async Task RunPendingScriptAsync(CoreWebView2NavigationCompletedEventArgs e)
        {
            try
            {
                if (this.DataContext == null)
                    return;

                // A failed load returns before TakePendingScript is called, so this method leaves
                // the view model's queued script untouched for a later successful navigation.
                if (e != null && !e.IsSuccess)
                {
                    Trace.WriteLine(
                        $"BrowserView2.RunPendingScriptAsync: Seitenaufbau fehlgeschlagen ({e.WebErrorStatus}) - " +
                        "Vormerkung bleibt bestehen.",
                        "Info");
                    return;
                }

                string script = this.DataContext.TakePendingScript();
                if (string.IsNullOrEmpty(script))
                    return;

                if (this.Browser == null || this.Browser.CoreWebView2 == null)
                    return;

                // ExecuteScriptAsync yields the script's result as a JSON string, which is only
                // traced.
                string result = await this.Browser.CoreWebView2.ExecuteScriptAsync(script).ConfigureAwait(true);
                Trace.WriteLine($"BrowserView2.RunPendingScriptAsync: vorgemerktes Skript ausgefuehrt -> {result}", "Info");
            }
            catch (System.Exception exe)
            {
                Trace.WriteLine($"BrowserView2.RunPendingScriptAsync failed: {exe}", "Error");
            }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (this.DataContext != null)
                {
                    // Gives the view model direct access to the browser control, then listens for
                    // its visibility changes.
                    this.DataContext.Browser = this.Browser;

                    this.DataContext.VisibleChanged += this.DataContext_VisibleChanged;
                }                
            }
            catch (System.Exception exe)
            {
                Trace.WriteLine($"BrowserView2.OnDataContextChanged failed: {exe}", "Error");
            }
        }

        /// <summary>
        /// Resolves what to load when the view model's visibility changes. First, a Url that is not
        /// a valid URI but equals the DisplayText of a hotel map favorite is replaced by that
        /// favorite's Url. Then a browser without a source loads the Url. If Url is empty and
        /// favorites exist, a default is chosen by instance: StreetView takes the StreetViewUrl
        /// setting, HotelSearch takes HotelSearchUrl, and any other instance takes
        /// InfoSitesFavoriteUrl. All but StreetView fall back to the first favorite.
        /// </summary>
        private void DataContext_VisibleChanged(object sender, EventArgs e)
        {
            try
            {
                if (this.DataContext != null && !string.IsNullOrEmpty(this.DataContext.Url) && !this.DataContext.Url.IsValidUri())
                {
                    if (BrowserFavorites.HotelMapFavorites.Any(f => f.DisplayText == this.DataContext.Url))
                    {
                        BrowserFavorite fav = BrowserFavorites.HotelMapFavorites.FirstOrDefault(f => f.DisplayText == this.DataContext.Url);
                        if (fav != null)
                            this.DataContext.Url = fav.Url;
                    }
                }

                // Loading happens only while the browser has no source yet.
                if (this.Browser.Source == null && this.DataContext != null && !string.IsNullOrEmpty(this.DataContext.Url))
                {
                    this.Browser.Load(this.DataContext.Url);
                }
                else if (this.DataContext != null && string.IsNullOrEmpty(this.DataContext.Url) && this.DataContext.Favorites != null && this.DataContext.Favorites.Any())
                {
                    // This branch also runs when the browser already shows a page but Url is
                    // empty; it only sets Url or CurrentFavorite on the view model and loads
                    // nothing itself.
                    if (this.DataContext.BrowserInstance == BrowserInstanceEnum.StreetView)
                    {
                        if (!string.IsNullOrEmpty(Settings.Default.StreetViewUrl))
                        {
                            this.DataContext.Url = Settings.Default.StreetViewUrl;
                        }
                    }
                    else if (this.DataContext.BrowserInstance == BrowserInstanceEnum.HotelSearch)
                    {
                        if (!string.IsNullOrEmpty(Settings.Default.HotelSearchUrl))
                        {
                            this.DataContext.Url = Settings.Default.HotelSearchUrl;
                        }
                        else
                        {
                            this.DataContext.CurrentFavorite = this.DataContext.Favorites.First();
                        }
                    }
                    else if (!string.IsNullOrEmpty(Settings.Default.InfoSitesFavoriteUrl))
                    {
                        this.DataContext.Url = Settings.Default.InfoSitesFavoriteUrl;
                    }
                    else
                    {
                        this.DataContext.CurrentFavorite = this.DataContext.Favorites.First();
                    }
                }
            }
            catch (System.Exception exe)
            {
                Trace.WriteLine($"BrowserView2.DataContext_VisibleChanged failed: {exe}", "Error");
            }
        }
    }
}
