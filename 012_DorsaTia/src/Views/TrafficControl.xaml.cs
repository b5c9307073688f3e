/*
 * Code-behind for a user control that shows the HTML of a TrafficViewModel in a WebView2 control
 * named Browser. OnLoaded attaches the shared WebView2 environment and subscribes to the view
 * model's PropertyChanged. After that, each TrafficHTML change is loaded with NavigateToString.
 * OnUnloaded drops that subscription and the shutdown message registration. On an application
 * shutdown message the browser is disposed and its field cleared.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Win32.SafeHandles;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using DorsaTia.Controls;
using DorsaTia.Helpers;
using DorsaTia.Messages;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic for TrafficControl.xaml
    /// </summary>
    public partial class TrafficControl : UserControl, IDisposable
    {
        #region Public Properties

        public TrafficViewModel DataContext
        {
            get => (TrafficViewModel)base.DataContext;
            set => base.DataContext = value;
        }

        #endregion

        public void Dispose()
        {
            Dispose(true);
        }

        #region implement IDisposable
        private bool _disposed;

        /// <summary>
        /// The _disposed flag turns repeated calls into no-ops; the handle is released only when
        /// disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                // Release the native resource.
                _safeHandle?.Dispose();
            }

            _disposed = true;
        }

        /// <summary>
        /// Reports the Browser element's WPF IsInitialized flag, which is separate from whether its
        /// CoreWebView2 has been created.
        /// </summary>
        public bool IsBrowserInitialized => Browser.IsInitialized;

        #endregion

        #region Private Properties

        private SafeHandle _safeHandle = new SafeFileHandle(IntPtr.Zero, true);

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public TrafficControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Event Handlers


        /// <summary>
        /// Handle tile open operation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                try
                {
                    // Waits for the shared environment from WebView2Helper before creating the
                    // browser core; any exception is caught here and loading goes on to the
                    // subscription below.
                    await Browser.EnsureCoreWebView2Async(await WebView2Helper.Environment);
                }
                catch (Exception ex)
                {
                }

                // Removing before adding keeps exactly one subscription when Loaded fires more
                // than once, as it can for a user control that is re-parented; removing a handler
                // that isn't attached does nothing.
                DataContext.PropertyChanged -= new PropertyChangedEventHandler(DataContext_PropertyChanged);
                DataContext.PropertyChanged += new PropertyChangedEventHandler(DataContext_PropertyChanged);
            }

            Messenger.Default.Register<ApplicationShutdownRequestMessage>(this, OnApplicationShutdownRequest);
        }

        /// <summary>
        /// Handle tile close operation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                DataContext.PropertyChanged -= new PropertyChangedEventHandler(DataContext_PropertyChanged);
            }

            MouseCursorHelper.ShowMouseCursor(true);

            Messenger.Default.Unregister<ApplicationShutdownRequestMessage>(this);
        }

        /// <summary>
        /// Handle shutdown request from the system
        /// </summary>
        /// <param name="message"></param>
        private void OnApplicationShutdownRequest(ApplicationShutdownRequestMessage message)
        {
            // After this the field is null, so a later TrafficHTML change makes NavigateToString
            // throw, and the catch in DataContext_PropertyChanged takes that exception.
            if (Browser != null)
            {
                Browser.Dispose();
                Browser = null;
            }
        }

        /// <summary>
        /// Handle changes in DataContext properties; DataContext implements INotifyPropertyChanged interface
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The null check covers the handler still firing after the data context was cleared;
            // each TrafficHTML change reloads the whole page from the string.
            if (DataContext != null && e.PropertyName == "TrafficHTML")
            {
                try
                {
                    Browser.NavigateToString(DataContext.TrafficHTML);
                }
                catch(Exception ex)
                {
                }
            }
        }

        #endregion
    }
}
