/*
 * Hosts the WebView2 browser of the street view popup. On load, when the browser has no Source
 * yet, its core is initialized with the shared environment; the control is then handed to the view
 * model, zoomed to the UI factor, and the view subscribes to the application shutdown message.
 * That message disposes the browser. Unloading unsubscribes and makes the mouse cursor visible
 * again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Web.WebView2.Wpf;
using DorsaTia.Helpers;
using DorsaTia.Messages;
using DorsaTia.ViewModels;
using Trace = System.Diagnostics.Trace;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic for StreetViewPopupView.xaml
    /// </summary>
    public partial class StreetViewPopupView
    {

        /// <summary>
        /// Set to true only by the browser's initialized-changed handler; nothing here resets it.
        /// </summary>
        public bool IsBrowserInitialised { get; set; }

        public StreetViewPopupViewModel DataContext
        {
            get => (StreetViewPopupViewModel)base.DataContext;
            set => base.DataContext = value;
        }

        public StreetViewPopupView()
        {
            try
            {
                // A XAML loading failure is logged instead of thrown, so named elements such as
                // Browser may be null afterwards.
                InitializeComponent();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"StreetViewPopupView.InitializeComponent failed: {ex}", "Error");
            }
        }

        private void Browser_IsBrowserInitializedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any change of the property sets the flag, whatever the new value is.
            IsBrowserInitialised = true;
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DataContext != null)
                {
                    try
                    {
                        // Core initialization is attempted only when no Source is set; a failure
                        // is swallowed by the empty catch and the setup below still runs.
                        if (Browser.Source is null)
                        {
                            // The shared environment is awaited first and then passed to the core
                            // initialization.
                            await Browser.EnsureCoreWebView2Async(await WebView2Helper.Environment);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    DataContext.Browser = Browser;

                    Browser.ZoomFactor = DorsaTia.ViewModels.MainViewModel.Current.UIZoomFactor;
                }
                // Registration happens even without a view model, so shutdown can still dispose
                // the browser.
                Messenger.Default.Register<ApplicationShutdownRequestMessage>(this, OnApplicationShutdownRequest);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"StreetViewPopupView.OnLoaded failed: {ex}", "Error");
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Matches the registration in OnLoaded so the messenger drops this view.
                Messenger.Default.Unregister<ApplicationShutdownRequestMessage>(this);
                // Forces the mouse cursor visible whenever the popup leaves the visual tree.
                MouseCursorHelper.ShowMouseCursor(true);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"StreetViewPopupView.OnUnloaded failed: {ex}", "Error");
            }
        }

        private void OnApplicationShutdownRequest(ApplicationShutdownRequestMessage message)
        {
            // close the Browser control
            try
            {
                if (Browser != null)
                {
                    Browser.Dispose();
                    // Nulling after disposal makes a repeated shutdown message skip a second
                    // Dispose.
                    Browser = null;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"StreetViewPopupView.OnApplicationShutdownRequest failed: {ex}", "Error");
            }
        }
    }
}
