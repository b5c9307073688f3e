/*
 * Decides which WebView2 downloads the application takes over, redirects them into its cache
 * folder and shows their progress in a window over the main window. OnBeforeDownload runs when a
 * download starts. For accepted MIME types it sets the target path and opens the progress window.
 * It then takes a deferral and posts the rest to the current synchronization context, where the
 * event is marked handled and UpdateProgress subscribes to the operation's state changes.
 * UpdateProgress reports percentages, honours a cancel request from the progress window, closes
 * the window when the download is interrupted or completed, and broadcasts a FileDownloadedMessage
 * on completion. Downloads of other types are left to WebView2.
 */
namespace DorsaTia.BrowserExtensions
{
    #region Using Directives

    using GalaSoft.MvvmLight.Messaging;

    using Microsoft.Web.WebView2.Core;
    using Microsoft.Web.WebView2.Wpf;

    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;
    using System.Windows;

    using DorsaTia.Helpers;
    using DorsaTia.Messages;
    using DorsaTia.Properties;
    using DorsaTia.ViewModels;

    #endregion Using Directives

    /// <summary>
    /// Provides downloads from WebView2 browser.
    /// </summary>
    public class DownloadHandler
    {
        #region Public Methods

        /// <summary>
        /// Checks if file downloads can start.
        /// </summary>
        /// <param name="browser">The browser.</param>
        /// <param name="e">The download starting event args.</param>
        public static void OnBeforeDownload(CoreWebView2 browser, CoreWebView2DownloadStartingEventArgs e)
        {
            try
            {
                // This is the file name WebView2 proposes; an empty name means the download is
                // left alone.
                string fileName = Path.GetFileName(e.DownloadOperation.ResultFilePath);
                if (!string.IsNullOrEmpty(fileName))
                {
                    bool isValidDownloadOperation = false;
                    string downloadPath = null;
                    // Because && binds tighter than ||, this branch accepts any MIME type
                    // containing gpx (in any case), or exactly one of the listed XML, text and
                    // octet-stream types. All of these are saved as GPX.
                    if (!string.IsNullOrEmpty(e.DownloadOperation.MimeType)
                        && e.DownloadOperation.MimeType.ToLowerInvariant().Contains("gpx")
                        || e.DownloadOperation.MimeType == "application/gpx+xml"
                        || e.DownloadOperation.MimeType == "application/octet-stream"
                        || e.DownloadOperation.MimeType == "application/xml"
                        || e.DownloadOperation.MimeType == "text/xml"
                        || e.DownloadOperation.MimeType == "text/plain")
                    {
                        // A new GUID file name with a .gpx extension gives each download its own
                        // cache file, whatever name the server proposed.
                        downloadPath = Path.Combine(CachedFileHelper.GetCachePath(), $"{Guid.NewGuid()}.gpx");
                        isValidDownloadOperation = true;
                    }
                    else if (!string.IsNullOrEmpty(e.DownloadOperation.MimeType)
                        && e.DownloadOperation.MimeType == "text/html"
                        && browser.Source.Contains("www.motorradonline.de"))
                    {
                        downloadPath = Path.Combine(CachedFileHelper.GetCachePath(), $"{Guid.NewGuid()}.gpx");
                        isValidDownloadOperation = true;
                    }
                    else if (e.DownloadOperation.MimeType == "image/jpeg")
                    {
                        // Images, zip archives and vCards keep the proposed file name inside the
                        // cache folder.
                        downloadPath = Path.Combine(CachedFileHelper.GetCachePath(), fileName);
                        isValidDownloadOperation = true;
                    }
                    else if (e.DownloadOperation.MimeType == "application/zip")
                    {
                        downloadPath = Path.Combine(CachedFileHelper.GetCachePath(), fileName);
                        isValidDownloadOperation = true;
                    }
                    else if (e.DownloadOperation.MimeType == "text/x-vcard")
                    {
                        downloadPath = Path.Combine(CachedFileHelper.GetCachePath(), fileName);
                        isValidDownloadOperation = true;
                    }

                    // Any other MIME type leaves the event untouched, so WebView2 handles that
                    // download itself.
                    if (isValidDownloadOperation)
                    {
                        // Setting ResultFilePath before the handler returns is what redirects the
                        // file into the cache.
                        e.ResultFilePath = downloadPath;
                        MainViewModel.GetMainWindow().Dispatcher.Invoke(new Action(() =>
                        {
                            // The progress window is opened through the main window's dispatcher
                            // because WPF windows may only be touched on their own thread.
                            Managers.ProgressInfoManager.Current.Open((Window)MainViewModel.GetMainWindow(), 0, 2, 1, Resources.Progress_Downloading + "...");
                        }));
                        // The deferral keeps WebView2 waiting for the event's outcome until the
                        // posted callback disposes it.
                        CoreWebView2Deferral deferral = e.GetDeferral();
                        // Post queues the callback instead of running it now. It needs a
                        // synchronization context on the current thread, such as the WPF UI thread
                        // that raises WebView2 events.
                        SynchronizationContext.Current.Post(
                        _ =>
                        {
                            using (deferral)
                            {
                                // Handled = true keeps WebView2 from showing its own download UI
                                // for this file. Disposing the deferral at the end of the using
                                // block completes the event.
                                e.Handled = true;
                                UpdateProgress(e.DownloadOperation);
                            }
                        }, null);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are traced, not rethrown, so the WebView2 event always returns
                // normally.
                Trace.WriteLine($"DownloadHandler.OnBeforeDownload failed: {ex}", "Error");
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Updates progress (Added to support obtaining Gpx file download info).
        /// </summary>
        /// <param name="download">The download.</param>
        private static void UpdateProgress(CoreWebView2DownloadOperation download)
        {
            try
            {
                // The byte counter handler does nothing, so progress is recomputed only when
                // StateChanged fires.
                download.BytesReceivedChanged += (sender, e) => { };
                download.StateChanged += (sender, e) =>
                {
                    // The download's current State is read rather than the event arguments, so
                    // each call acts on the state that applies at that moment.
                    switch (download.State)
                    {
                        case CoreWebView2DownloadState.InProgress:
                            {
                                // A cancel request from the progress window stops the transfer;
                                // WebView2 then moves the download to Interrupted, where the
                                // window is closed.
                                if (Managers.ProgressInfoManager.Current.IsCancellationRequested)
                                {
                                    download.Cancel();
                                    Managers.ProgressInfoManager.Current.ReportProgress(Resources.Progress_DownloadAborted);
                                    Thread.Sleep(1000);
                                }
                                else if (download.TotalBytesToReceive.HasValue)
                                {
                                    // TotalBytesToReceive is null when the server sends no length;
                                    // no percentage is reported then. Example: 512 of 2048
                                    // bytes gives 25%.
                                    double progressPercentage = 100.0 * download.BytesReceived / (double)download.TotalBytesToReceive.Value;
                                    // The text shows the full double, while the bar gets it
                                    // truncated: 25.6 becomes 25 of 100.
                                    Managers.ProgressInfoManager.Current.ReportProgress($"{Resources.Progress_Downloading}... {progressPercentage}%", (int)progressPercentage, 100);
                                }

                                break;
                            }

                        case CoreWebView2DownloadState.Interrupted:
                            {
                                // Close progress info.
                                MainViewModel.GetMainWindow().Dispatcher.Invoke(new Action(() =>
                                {
                                    // This covers network failures and cancellations alike,
                                    // closing the window that OnBeforeDownload opened.
                                    Managers.ProgressInfoManager.Current.Close();
                                }));
                                break;
                            }

                        case CoreWebView2DownloadState.Completed:
                            {
                                // Send Message to update Poi with Gpx file content.
                                Messenger.Default.Send(new FileDownloadedMessage(download.Uri, download.ResultFilePath, download.MimeType));
                                // The message is sent before the window closes, on the thread that
                                // raised StateChanged. Recipients get the source URI, the cache
                                // path set in OnBeforeDownload and the MIME type.
                                MainViewModel.GetMainWindow().Dispatcher.Invoke(new Action(() =>
                                {
                                    Managers.ProgressInfoManager.Current.Close();
                                }));
                                break;
                            }
                    }
                };
            }
            catch (Exception ex)
            {
                // Only the subscription itself is guarded here; exceptions thrown later inside the
                // handlers are not caught by this block.
                Trace.WriteLine($"DownloadHandler.UpdateProgress failed: {ex}", "Error");
            }
        }

        #endregion Private Methods
    }
}
