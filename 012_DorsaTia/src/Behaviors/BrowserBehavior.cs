namespace DorsaTia.Behaviors
{
    #region Using Directives

    using System;
    using System.Windows;
    using System.Windows.Controls;

    #endregion Using Directives

    /// <summary>
    /// Provides a WebBrowser as dependency property (Added to support search with web browser (poi window)).
    /// </summary>
    public class BrowserBehavior
    {
        #region Public Fields

        /// <summary>
        /// Getter for the Html Property.
        /// </summary>
        public static readonly DependencyProperty HtmlProperty = DependencyProperty.RegisterAttached("Html", typeof(string), typeof(BrowserBehavior), new FrameworkPropertyMetadata(OnHtmlChanged));

        #endregion Public Fields

        #region Public Methods

        /// <summary>
        /// Gets the html.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <returns></returns>
        [System.Windows.AttachedPropertyBrowsableForType(typeof(WebBrowser))]
        public static string GetHtml(WebBrowser d)
        {
            return (string)d.GetValue(HtmlProperty);
        }

        /// <summary>
        /// Sets the html.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="value">The value.</param>
        public static void SetHtml(WebBrowser d, string value)
        {
            d.SetValue(HtmlProperty, value);
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Called when [HTML changed].
        /// </summary>
        /// <param name="dependencyObject">The dependency object.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnHtmlChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            WebBrowser webBrowser = dependencyObject as WebBrowser;
            // Null or empty values are ignored, so clearing the property leaves the current page
            // shown.
            if (webBrowser != null && !string.IsNullOrEmpty(e.NewValue as string))
            {
                // The Uri constructor throws on a relative or malformed string, which is not
                // caught here.
                webBrowser.Source = new Uri(e.NewValue as string);
            }
        }

        #endregion Private Methods
    }
}
