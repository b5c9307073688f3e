/*
 * Holds one shared WebView2 control and adds extension methods that drive any WebView2.
 * IntitialCreateAsync builds the shared control with the lazily built CreationProperties and
 * creates a core environment. It defers core initialization until the control's Loaded event, and
 * a shutdown message later disposes the control. Navigate and Load set the browser's Source from a
 * string. TakeWebScreenshot sizes a capture area and passes it to GetWebBrowserBitmap, which
 * returns a JPEG bitmap from the DevTools protocol. Apart from the shutdown handler, failures are
 * written to Trace instead of thrown.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using DorsaTia.Helpers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;

namespace DorsaTia.Extensions
{
    public static class WebView2Extensions
    {
        public static WebView2 WebView { get; private set; }

        private static CoreWebView2CreationProperties creationProperties;
        public static CoreWebView2CreationProperties CreationProperties
        {
            get
            {
                // The properties are built on the first read and the same object is returned on
                // every later read.
                if (creationProperties == null)
                {
                    try
                    {
                        // WebView2 cache data folder
                        creationProperties = new CoreWebView2CreationProperties();
                        creationProperties.BrowserExecutableFolder = PathHelper.GetStartupDir();
                        creationProperties.Language = UiCulture.CurrentCulture.ISOCode;
                        creationProperties.UserDataFolder = PathHelper.EnsureDirectoryExists(Path.Combine(Path.GetTempPath(), "DorsaTia"));
                    }
                    catch (Exception ex) { System.Diagnostics.Trace.WriteLine($"WebView2Extensions.GetCreationProperties failed: {ex} ", "Error"); }
                }
                // This is null only when the constructor itself threw.
                return creationProperties;
            }
        }

        /// <summary>
        /// Required to get WebView to work in WPF
        /// Normally better to use but using System.Windows.Forms.WebBrowser... does not work for most websites???
        /// </summary>
        public static async Task IntitialCreateAsync()
        {
            try
            {
                // The detected runtime version is only logged.
                var version = CoreWebView2Environment.GetAvailableBrowserVersionString();
                Trace.WriteLine($"WebView2Extensions.IntitialCreate detected WebView2 Version: '{version}'", "Info");

                WebView = new WebView2();
                WebView.CreationProperties = CreationProperties;

                var options = new CoreWebView2EnvironmentOptions(null, null, 
                    null, false, null);

                // This environment uses the folder from PathHelper.GetWebView2UserDataFolder, not
                // the temp folder that CreationProperties names.
                var environment = await CoreWebView2Environment.CreateAsync(null, 
                    PathHelper.GetWebView2UserDataFolder(), options);

                // Core initialization waits until the control is loaded. Until then
                // browser.CoreWebView2 is null, so screenshot calls made earlier fail and return
                // null.
                WebView.Loaded += async (sender, e) =>
                {
                    await WebView.EnsureCoreWebView2Async(environment);
                };

                // The shared control is the recipient, so the shutdown message reaches
                // OnApplicationShutdown.
                Messenger.Default.Register<ApplicationShutdownRequestMessage>(WebView, OnApplicationShutdown);
            }
            catch (Exception ex) { Trace.WriteLine($"WebView2Extension.IntitialCreateAsync failed: {ex}", "Error"); }
        }

        public static void OnApplicationShutdown(ApplicationShutdownRequestMessage message)
        {
            // Clearing the reference makes a repeated shutdown message do nothing.
            if (WebView != null) { WebView.Dispose(); WebView = null; }
        }

        public static void Navigate(this WebView2 browser, string url)
        {
            try
            {
                // A null or empty url is ignored. A non-absolute string makes the Uri constructor
                // throw, and that is logged as a warning.
                if (!string.IsNullOrEmpty(url))
                {
                    browser.Source = new Uri(url);
                }
            }
            catch (Exception ex) { Trace.WriteLine($"WebView2Extensions.Navigate failed: {ex} url: '{url}'", "Warning"); }
        }

        public static void Load(this WebView2 browser, string url)
        {
            try
            {
                if (string.IsNullOrEmpty(url)) { return; }

                // Ensure a server address of some sort
                if (!string.IsNullOrEmpty(url) && !url.ToLowerInvariant().StartsWith("http://") && 
                    !url.ToLowerInvariant().StartsWith("https://") && !url.ToLowerInvariant().StartsWith("file://"))
                {
                    url = "https://" + url;
                }

                Uri target = null;
                // If TryCreate fails, the current page is left as it is.
                if (Uri.TryCreate(url, UriKind.Absolute, out target))
                {
                    browser.Source = target;
                }
            }
            catch (Exception ex) { Trace.WriteLine($"WebView2Extensions.Load failed: {ex} url: '{url}'", "Warning"); }
        }

        public static async Task<BitmapImage> TakeWebScreenshot(this WebView2 browser, bool currentControlClipOnly = false)
        {
            try
            {
                dynamic parameters = null;

                if (!currentControlClipOnly)
                {
                    // For a full-page capture, the page reports its scroll size as JSON such as
                    // {"w":1200,"h":3000}.
                    var jsonParams = await browser.CoreWebView2.ExecuteScriptAsync("var v = {\"w\":document.body.scrollWidth, \"h\":document.body.scrollHeight}; v;");
                    try
                    {
                        parameters = JObject.Parse(jsonParams);
                    }
                    catch { }
                }

                // Each side takes the larger of the page's scroll size and the control's actual
                // size. For example, a 1200x3000 page in a 1000x700 control gives 1200x3000.
                var clipSize = (parameters != null) ? new Size(
                   ((int)parameters.w) > browser.ActualWidth ? (int)parameters.w : browser.ActualWidth,
                   ((int)parameters.h) > browser.ActualHeight ? (int)parameters.h : browser.ActualHeight) : 
                    browser.RenderSize;

                // Both sides are scaled by the UI zoom setting. A factor of 1.25 turns 1200x3000
                // into 1500x3750.
                clipSize.Height = clipSize.Height * Settings.Default.UIZoomFactor;
                clipSize.Width = clipSize.Width  * Settings.Default.UIZoomFactor;
                return await GetWebBrowserBitmap(browser, clipSize);
            }
            catch (Exception ex) { Trace.WriteLine($"WebView2Extension.TakeWebScreenshot failed: {ex}", "Error"); }

            return null;
        }

        private static async Task<BitmapImage> GetWebBrowserBitmap(WebView2 browser, Size clipSize)
        {
            try
            {
                // The clip starts at the page origin with scale 1, so the image covers the given
                // size in pixels.
                dynamic clip = new JObject();
                clip.x = 0;
                clip.y = 0;
                clip.width = clipSize.Width;
                clip.height = clipSize.Height;
                clip.scale = 1;

                dynamic parameters = new JObject();
                parameters.format = "jpeg";
                parameters.clip = clip;
                parameters.fromSurface = true;
                // Together with fromSurface, this lets the capture include content outside the
                // visible viewport.
                parameters.captureBeyondViewport = true;

                var jsonString = parameters.ToString(Formatting.None);

                // The protocol replies with JSON whose data field holds the image as Base64.
                var result = await browser.CoreWebView2.CallDevToolsProtocolMethodAsync("Page.captureScreenshot", jsonString);

                // Convert Base64 string to byte[]
                string base64string = (string)JObject.Parse(result).data;
                // The decoded JPEG bytes are turned into a BitmapImage. Any failure on the way
                // returns null.
                return ImageHelper.BytesToBitmapImage(new MemoryStream(
                    System.Convert.FromBase64String(base64string)).ToArray());
            }
            catch (Exception ex) { Trace.WriteLine($"WebView2Extension.GetWebBrowserBitmap failed: {ex}", "Error"); }

            return null;
        }
    }
}
