namespace DorsaTia.BrowserExtensions
{
    #region Using Directives

    using GalaSoft.MvvmLight.Messaging;

    using Microsoft.Maps.MapControl.WPF;
    using Microsoft.Web.WebView2.Wpf;

    using Newtonsoft.Json;

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows;

    using DorsaTia.Messages;
    using DorsaTia.Views;

    #endregion Using Directives

    /// <summary>
    /// Provides a method to try get Hotel Details.
    /// </summary>
    public class BookingComStringVisitor
    {
        #region Public Methods

        /// <summary>
        /// Tries to get the hotel details.
        /// </summary>
        /// <param name="parent">The Browser window.</param>
        /// <param name="browser">The Webview2 browser.</param>
        public static async void TryGetHotelDetails(object parent, WebView2 browser)
        {
            if (browser == null)
            {
                Trace.WriteLine("TryGetHotelDetails failed: Parameter 'Browser' cannot be null", "Error");
                return;
            }

            if (!(parent is BrowserView2) && !(parent is ModalBrowserView2))
            {
                Trace.WriteLine("TryGetHotelDetails failed: Parent must be 'BrowserView2' or 'ModalBrowserView2'", "Error");
                return;
            }

            // Do not try get hotel if no url available.
            if (browser.Source == null)
            {
                return;
            }

            // Do not try get hotel if no url available.
            string absoluteUri = browser.Source.AbsoluteUri;
            if (string.IsNullOrEmpty(absoluteUri))
            {
                return;
            }

            // Do not try get hotel location if not on booking.com/hotel.
            if (!absoluteUri.ToLowerInvariant().Contains("www.booking.com/hotel"))
            {
                return;
            }

            // Try get hotel by js manipulation
            try
            {
                // Get html content of page.
                string content = await browser.CoreWebView2.ExecuteScriptAsync("document.documentElement.outerHTML;");
                if (content == null)
                {
                    return;
                }

                string html = Regex.Unescape(content);
                if (!string.IsNullOrEmpty(html))
                {
                    // The ld+json block carries a per-page nonce, so any alphanumeric nonce is
                    // accepted; the first such block is taken.
                    string ldJson = GetHotelDetails(html, @"<(?<=\<)script type=""application/ld\+json"" nonce=""[0-9a-zA-Z]*"">", @"</script>");

                    // Try get Hotel Location from the map center if found.
                    Location hotelLocation = null;
                    if (!string.IsNullOrEmpty(ldJson))
                    {
                        // The decimal group is required, so integer coordinates like
                        // "center=48,11" do not match.
                        Regex siteCenterRegex = new Regex(@"center=-?\d+(?:\.\d+),-?\d+(?:\.\d+)");
                        if (siteCenterRegex.IsMatch(html))
                        {
                            MatchCollection matchColl = siteCenterRegex.Matches(html);
                            // Exactly one center is required; with none or several the location
                            // stays null but the name and address are still sent.
                            if (matchColl != null && matchColl.Count == 1)
                            {
                                Regex regex = new Regex(@"-?[0-9]+(\.[0-9]+)?");
                                // After removing "center=" the two numbers are latitude then
                                // longitude, e.g. "48.1,11.5" gives 48.1 and 11.5.
                                MatchCollection matchCoord = regex.Matches(matchColl[0].Value.Replace("center=", ""));
                                if (matchCoord != null && matchCoord.Count == 2)
                                {
                                    double latitude = double.Parse(matchCoord[0].Value, CultureInfo.InvariantCulture);
                                    double longitude = double.Parse(matchCoord[1].Value, CultureInfo.InvariantCulture);

                                    hotelLocation = new Location(latitude, longitude);
                                }
                            }
                        }

                        Dictionary<string, object> values = JsonConvert.DeserializeObject<Dictionary<string, object>>(ldJson);
                        if (values != null && values.Count > 0)
                        {
                            // Keys match case-insensitively; a missing key yields null from the
                            // default pair.
                            string name = (string)values.FirstOrDefault(d => d.Key.Equals("name", StringComparison.InvariantCultureIgnoreCase)).Value;
                            string url = (string)values.FirstOrDefault(d => d.Key.Equals("url", StringComparison.InvariantCultureIgnoreCase)).Value;
                            // A missing address key gives a null value and ToString throws, which
                            // ends in the catch with nothing sent.
                            string address = values.FirstOrDefault(d => d.Key.Equals("address", StringComparison.InvariantCultureIgnoreCase)).Value.ToString();
                            // The address object is serialised back to JSON and read as flat
                            // strings; a nested object inside it makes this throw.
                            Dictionary<string, string> addressValues = JsonConvert.DeserializeObject<Dictionary<string, string>>(address);
                            if (addressValues != null && addressValues.Count > 0)
                            {
                                string streetAddress = addressValues.FirstOrDefault(d => d.Key.Equals("streetAddress", StringComparison.InvariantCultureIgnoreCase)).Value;

                                if (parent != null && parent is BrowserView2)
                                {
                                    ((BrowserView2)parent).Dispatcher.Invoke(new Action(() =>
                                    {
                                        var browserVm = (parent as BrowserView2)?.DataContext;
                                        Messenger.Default.Send(new BookingComHotelLocationFoundMessage(browserVm, name, url, streetAddress, hotelLocation));
                                    }));
                                }
                                else if (parent != null && parent is ModalBrowserView2)
                                {
                                    ((ModalBrowserView2)parent).Dispatcher.Invoke(new Action(() =>
                                    {
                                        var browserVm = parent as ModalBrowserView2;
                                        if (browserVm != null)
                                        {
                                            Messenger.Default.Send(new BookingComHotelLocationFoundMessage(browserVm, name, url, streetAddress, hotelLocation));
                                        }
                                    }));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"TryGetHotelDetails failed: {ex}", "Error");
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Gets any details text between two matches.
        /// </summary>
        /// <param name="source">The source html.</param>
        /// <param name="left">The start (left) Regex match.</param>
        /// <param name="right">The end (right) Regex match.</param>
        /// <returns>The text in between two matches.</returns>
        private static string GetHotelDetails(string source, string left, string right)
        {
            Regex regexLeft = new Regex(left);
            Regex regexRight = new Regex(right);

            if (regexLeft.IsMatch(source))
            {
                Match m = regexLeft.Match(source);
                int startindex = source.IndexOf(m.Value) + m.Length;
                string rightText = source.Substring(startindex);

                if (regexRight.IsMatch(rightText))
                {
                    Match m2 = regexRight.Match(rightText);
                    int endIndex = rightText.IndexOf(m2.Value);

                    return rightText.Substring(0, endIndex);
                }
            }

            return null;
        }

        #endregion Private Methods
    }

    #region Public Types

    /// <summary>
    /// Url replacement (Added to support show with web browser inside POI window).
    /// </summary>
    public class UrlReplacement
    {
        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="UrlReplacement"/> class.
        /// </summary>
        /// <param name="address">The url address.</param>
        /// <param name="search">The url search text.</param>
        /// <param name="replace">The url replacement text.</param>
        public UrlReplacement(string address, string search, string replace)
        {
            Address = address;
            Search = search;
            Replace = replace;
        }

        #endregion Ctor

        #region Public Properties

        /// <summary>
        /// Gets or sets the Url Address.
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// Gets or sets the Url Search text.
        /// </summary>
        public string Search { get; set; }

        /// <summary>
        /// Gets or sets the Url Replace text.
        /// </summary>
        public string Replace { get; set; }

        #endregion Public Properties
    }

    #endregion Public Types
}
