using System.Windows;
using System.Windows.Controls;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic for HtmlViewer.xaml
    /// </summary>
    public partial class HtmlViewer
    {
        public static readonly DependencyProperty HtmlProperty = DependencyProperty.Register(
            nameof(Html), 
            typeof(string), 
            typeof(HtmlViewer), 
            new PropertyMetadata(null, OnHtmlChanged));

        public static readonly DependencyProperty ZoomFactorProperty = DependencyProperty.Register(
            nameof(ZoomFactor),
            typeof(double),
            typeof(HtmlViewer),
            new PropertyMetadata(1.0, OnZoomFactorChanged));

        public string Html
        {
            get => (string)GetValue(HtmlProperty);
            set => SetValue(HtmlProperty, value);
        }

        public double ZoomFactor
        {
            get => (double)GetValue(ZoomFactorProperty);
            set => SetValue(ZoomFactorProperty, value);
        }

        private static void OnZoomFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HtmlViewer control = (HtmlViewer)d;
            // Before WebView2 is initialised the zoom is not pushed to the browser; the
            // initialisation path below applies the current value once the core is ready.
            if (control.Browser?.CoreWebView2 is not null)
            {
                control.Browser.ZoomFactor = (double)e.NewValue;
            }
        }

        public HtmlViewer()
        {
            InitializeComponent();

            // Html set before initialisation is ignored by UpdateHtml, so once the core is ready
            // the current value is rendered here.
            Loaded += async (_, _) =>
            {
                await Browser.EnsureCoreWebView2Async();
                Browser.ZoomFactor = ZoomFactor;
                UpdateHtml();
            };

            SizeChanged += HtmlViewer_SizeChanged;
        }

        /// <summary>
        /// async void because it is an event handler; exceptions from the script call are caught so
        /// they cannot crash the dispatcher.
        /// </summary>
        private async void HtmlViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (Browser?.CoreWebView2 is null)
            {
                return;
            }

            // Dispatch a resize event to the document so embedded content (iframes, JS sizing)
            // can respond to the new container dimensions.
            try
            {
                await Browser.ExecuteScriptAsync("document.body.dispatchEvent(new Event('resize'));");
            }
            catch
            {
                // Ignore errors if WebView2 is still initializing or document isn't ready.
            }
        }

        /// <summary>
        /// Each change renders the whole document again through NavigateToString.
        /// </summary>
        private static void OnHtmlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (HtmlViewer)d;
            control.UpdateHtml();
        }

        private void UpdateHtml()
        {
            // A null Html leaves the page that is already shown in place; an empty string is still
            // navigated to.
            if (Browser?.CoreWebView2 is not null && Html is not null)
            {
                Browser.NavigateToString(Html);
            }
        }
    }
}
