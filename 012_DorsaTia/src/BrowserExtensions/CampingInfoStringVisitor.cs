/*
 * Reads a camping.info page and, when it finds a campsite's map position, publishes a
 * CampingInfoLocationFoundMessage with the campsite's name, address line, URL and location.
 * TryGetCampsiteDetailsAsync checks its inputs and downloads the page itself with WebClient,
 * rather than reading it from a browser control. It then takes the coordinates from a maptiler
 * static-map srcset, and takes the name and address from the text between fixed markers, using
 * GetDetails. The message is sent on the parent view's dispatcher. For BrowserView2 the view's
 * DataContext is the sender, and for ModalBrowserView2 the window itself is. Failures during the
 * download and parsing are written to Trace instead of being thrown.
 */
namespace DorsaTia.BrowserExtensions
{
    #region Using Directives

    using GalaSoft.MvvmLight.Messaging;

    using Microsoft.Maps.MapControl.WPF;

    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows;

    using DorsaTia.Extensions;
    using DorsaTia.Messages;
    using DorsaTia.Views;

    #endregion Using Directives

    /// <summary>
    /// Provides a method to try get Campsite Details.
    /// </summary>
    public class CampingInfoStringVisitor
    {
        #region Private Properties

        /// <summary>
        /// Gets the location Regex Expression.
        /// </summary>
        private static Regex CampgroundLocationRegex
        {
            // A new Regex is built on each access, so the IsMatch and Matches calls below each get
            // their own instance. It matches the srcset attribute up to two comma-separated runs
            // of digits, minus signs and dots after a /static/ path segment.
            get { return new Regex(@"srcset=""https://api.maptiler.com/maps/[-a-z0-9]*/static/[\-\d.\d]*,[\-\d.\d]*"); }
        }

        #endregion Private Properties

        #region Public Methods

        /// <summary>
        /// Tries to get the campsite details.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="absoluteUri">The web address url.</param>
        public static void TryGetCampsiteDetailsAsync(object parent, string absoluteUri)
        {
            // A null or empty URL ends the call silently, before the parent is even checked.
            if (string.IsNullOrEmpty(absoluteUri))
            {
                return;
            }

            // Only these two view types can carry the result, because the message is dispatched
            // through one of them below.
            if (!(parent is BrowserView2) && !(parent is ModalBrowserView2))
            {
                Trace.WriteLine("TryGetCampsiteDetailsAsync failed: Parent must be 'BrowserView2' or 'ModalBrowserView2'", "Error");
                return;
            }

            // Do not try get campsite location if not on camping.info.
            if (!absoluteUri.ToLowerInvariant().Contains("://www.camping.info/"))
            {
                return;
            }

            #region Try get campsite from page content

            try
            {
                // DownloadString blocks the calling thread until the whole page has arrived; a
                // network or HTTP error lands in the catch below.
                WebClient wc = new WebClient();
                string html = Regex.Unescape(wc.DownloadString(absoluteUri));
                if (!string.IsNullOrEmpty(html))
                {
                    // Try get campground location from https://api.maptiler.com/maps
                    if (CampgroundLocationRegex.IsMatch(html))
                    {
                        MatchCollection matchColl = CampgroundLocationRegex.Matches(html);
                        // Only the first match is used, even when the page holds several map
                        // images.
                        if (matchColl != null && matchColl.Count >= 1)
                        {
                            // Try get campground Location if found.
                            if (matchColl[0].Value.IsLocation())
                            {
                                // A null result skips the message entirely, so a page without a
                                // usable position sends nothing.
                                Location campgroundLocation = matchColl[0].Value.GetLocationReverseOrder();
                                if (campgroundLocation != null)
                                {
                                    // Example: <title>Foo - camping.info</title> gives "Foo -
                                    // camping.info", which the next step shortens to "Foo".
                                    string name = GetDetails(html, @"<title>", @"</title>");
                                    if (!string.IsNullOrEmpty(name))
                                    {
                                        name = name.Replace(" - camping.info", string.Empty);
                                        // Encoding the title as Windows-1252 and decoding those
                                        // bytes as UTF-8 restores characters whose UTF-8 bytes
                                        // were read as separate Windows-1252 characters; plain
                                        // ASCII text passes through unchanged.
                                        var bytes = Encoding.GetEncoding(1252).GetBytes(name);
                                        name = Encoding.UTF8.GetString(bytes);
                                    }

                                    // The address is the text after the labelled span, up to the
                                    // next tag opening. It is null when the label is missing, and
                                    // the message is still sent.
                                    string addressline = GetDetails(html, @"data-original-html=""Address"">Adresse</span>:", @"<");
                                    if (!string.IsNullOrEmpty(addressline))
                                    {
                                        addressline = addressline.Trim();
                                    }

                                    // Invoke runs the send synchronously on the view's UI thread,
                                    // so message recipients may touch WPF objects.
                                    if (parent != null && parent is BrowserView2)
                                    {
                                        ((BrowserView2)parent).Dispatcher.Invoke(new Action(() =>
                                        {
                                            var browserVm = (parent as BrowserView2)?.DataContext;
                                            Messenger.Default.Send(new CampingInfoLocationFoundMessage(browserVm, name, addressline, absoluteUri, campgroundLocation));
                                        }));
                                    }
                                    else if (parent != null && parent is ModalBrowserView2)
                                    {
                                        ((ModalBrowserView2)parent).Dispatcher.Invoke(new Action(() =>
                                        {
                                            var browserVm = parent as ModalBrowserView2;
                                            if (browserVm != null)
                                            {
                                                Messenger.Default.Send(new CampingInfoLocationFoundMessage(browserVm, name, addressline, absoluteUri, campgroundLocation));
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
                Trace.WriteLine($"TryGetCampsiteDetailsAsync failed: {ex}", "Error");
            }

            #endregion Try get campsite from page content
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
            // Both markers are regular expressions, so characters such as ., ( or + in them act as
            // pattern syntax.
            Regex regexLeft = new Regex(left);
            Regex regexRight = new Regex(right);

            if (regexLeft.IsMatch(source))
            {
                Match m = regexLeft.Match(source);
                // IndexOf finds the first occurrence of the matched text, which equals the match
                // position whenever the pattern is literal; the extract starts right after it.
                int startindex = source.IndexOf(m.Value) + m.Length;
                string rightText = source.Substring(startindex);

                if (regexRight.IsMatch(rightText))
                {
                    Match m2 = regexRight.Match(rightText);
                    // Example: rightText "Foo</title>..." with right "</title>" gives endIndex 3
                    // and returns "Foo".
                    int endIndex = rightText.IndexOf(m2.Value);

                    return rightText.Substring(0, endIndex);
                }
            }

            // Null means the left marker, or the right marker after it, was not found.
            return null;
        }

        #endregion Public Methods
    }
}
