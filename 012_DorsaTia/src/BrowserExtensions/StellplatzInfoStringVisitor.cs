/*
 * Reads the page currently shown in a WebView2 browser on stellplatz.info. When it finds a Google
 * Maps directions link there, it publishes a StellplatzInfoLocationFoundMessage with the place's
 * name, URL and location. TryGetStellplatzDetails validates the browser, parent view and URL, then
 * fetches the live document's HTML by script. It takes the first coordinate link from that HTML,
 * and takes the name from the page heading through GetDetails. The message is sent on the parent
 * view's dispatcher. For BrowserView2 the DataContext is the sender, and for ModalBrowserView2 the
 * window itself is.
 */
namespace DorsaTia.BrowserExtensions
{
    #region Using Directives

    using GalaSoft.MvvmLight.Messaging;

    using Microsoft.Maps.MapControl.WPF;
    using Microsoft.Web.WebView2.Wpf;

    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows;

    using DorsaTia.Extensions;
    using DorsaTia.Messages;
    using DorsaTia.Views;

    #endregion Using Directives

    /// <summary>
    /// Provides a method to try get Stellplatz Details.
    /// </summary>
    public class StellplatzInfoStringVisitor
    {
        #region Private Properties

        /// <summary>
        /// Gets the location Regex Expression.
        /// </summary>
        private static Regex GoogleMapsLocationRegex
        {
            // Matches a maps.google.de directions link up to the & after its daddr value, which
            // must be two comma-separated runs of digits, minus signs and dots. Each access builds
            // a new Regex.
            get { return new Regex(@"https://maps.google.de/maps\?daddr\=[\-\d.\d]*,[\-\d.\d]*\&"); }
        }

        #endregion Private Properties

        #region Public Methods

        /// <summary>
        /// Tries to get the stellplatz details.
        /// </summary>
        /// <param name="parent">The browser window.</param>
        /// <param name="browser">The Webview2 browser.</param>
        public static async void TryGetStellplatzDetails(object parent, WebView2 browser)
        {
            // An async void method cannot be awaited, so callers get no signal of completion; each
            // outcome is silence, a message or a trace line.
            if (browser == null)
            {
                Trace.WriteLine("TryGetStellplatzDetails failed: Parameter 'Browser' cannot be null", "Error");
                return;
            }

            if (!(parent is BrowserView2) && !(parent is ModalBrowserView2))
            {
                Trace.WriteLine("TryGetStellplatzDetails failed: Parent must be 'BrowserView2' or 'ModalBrowserView2'", "Error");
                return;
            }

            // Source is null before any navigation, and such a browser has nothing to parse.
            if (browser.Source == null)
            {
                return;
            }

            string absoluteUri = browser.Source.AbsoluteUri;
            if (string.IsNullOrEmpty(absoluteUri))
            {
                return;
            }

            // Do not try get stellplatz location if not on stellplatz.info.
            if (!absoluteUri.ToLowerInvariant().Contains("://stellplatz.info/"))
            {
                return;
            }

            #region Try get stellplatz by js manipulation

            try
            {
                // Get html content of page.
                string content = await browser.CoreWebView2.ExecuteScriptAsync("document.documentElement.outerHTML;");
                // ExecuteScriptAsync returns the script's value as JSON, so the HTML arrives as
                // one quoted JSON string.
                if (content == null)
                {
                    return;
                }

                // Regex.Unescape undoes the JSON backslash escapes, such as \" and \n, so the
                // patterns below match the real markup. The enclosing quotes remain but do not
                // affect the searches.
                string html = Regex.Unescape(content);
                if (!string.IsNullOrEmpty(html))
                {
                    // Try get location from https://maps.google.de/maps?daddr=
                    if (GoogleMapsLocationRegex.IsMatch(html))
                    {
                        MatchCollection matchColl = GoogleMapsLocationRegex.Matches(html);
                        // Later links on the page are ignored; the first match decides the
                        // location.
                        if (matchColl != null && matchColl.Count >= 1)
                        {
                            // Try get Stellplatz Location if found.
                            if (matchColl[0].Value.IsLocation())
                            {
                                // Unlike the camping.info reader, this calls GetLocation on the
                                // whole matched link; a null result sends nothing.
                                Location stellplatzLocation = matchColl[0].Value.GetLocation();
                                if (stellplatzLocation != null)
                                {
                                    // The heading is looked up with two class attribute variants,
                                    // the plain one first. If neither is present, the name stays
                                    // null and the message is still sent with it.
                                    string name = GetDetails(html, @"<h1 id=""EntryPage"" class=""ep121"">", @"</h1>");
                                    if (string.IsNullOrEmpty(name))
                                    {
                                        name = GetDetails(html, @"<h1 id=""EntryPage"" class=""ep121 ep121--rating-on"">", @"</h1>");
                                    }

                                    // Invoke blocks until the send has run on the view's UI
                                    // thread, letting recipients update WPF objects directly.
                                    if (parent != null && parent is BrowserView2)
                                    {
                                        ((BrowserView2)parent).Dispatcher.Invoke(new Action(() =>
                                        {
                                            var browserVm = (parent as BrowserView2)?.DataContext;
                                            Messenger.Default.Send(new StellplatzInfoLocationFoundMessage(browserVm, name, absoluteUri, stellplatzLocation));
                                        }));
                                    }
                                    else if (parent != null && parent is ModalBrowserView2)
                                    {
                                        ((ModalBrowserView2)parent).Dispatcher.Invoke(new Action(() =>
                                        {
                                            // For the modal window, the view itself goes into the
                                            // message rather than its DataContext.
                                            var browserVm = parent as ModalBrowserView2;
                                            if (browserVm != null)
                                            {
                                                Messenger.Default.Send(new StellplatzInfoLocationFoundMessage(browserVm, name, absoluteUri, stellplatzLocation));
                                            }
                                        }));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from the script call, the unescaping or the parsing end here and are only
                // traced.
                Trace.WriteLine($"TryGetStellplatzDetails failed: {ex}", "Error");
            }

            #endregion Try get stellplatz by js manipulation
        }

        /// <summary>
        /// Gets any details text between two matches.
        /// </summary>
        /// <param name="source">The source html.</param>
        /// <param name="left">The start (left) Regex match.</param>
        /// <param name="right">The end (right) Regex match.</param>
        /// <returns>The text in between two matches.</returns>
        private static string GetDetails(string source, string left, string right)
        {
            // The markers are regular expressions; the heading markers used here contain no
            // pattern syntax, so they match literally.
            Regex regexLeft = new Regex(left);
            Regex regexRight = new Regex(right);

            if (regexLeft.IsMatch(source))
            {
                Match m = regexLeft.Match(source);
                // Example: in <h1 id="EntryPage" class="ep121">Stellplatz Foo</h1>, the extract
                // starts after the tag's closing >. The right marker </h1> then sits at offset 14
                // of the rest, giving "Stellplatz Foo".
                int startindex = source.IndexOf(m.Value) + m.Length;
                string rightText = source.Substring(startindex);

                if (regexRight.IsMatch(rightText))
                {
                    Match m2 = regexRight.Match(rightText);
                    int endIndex = rightText.IndexOf(m2.Value);

                    return rightText.Substring(0, endIndex);
                }
            }

            // Null means the opening tag, or a closing tag after it, is absent.
            return null;
        }

        #endregion Public Methods
    }
}
