/*
 * Code-behind for a UserControl that hosts the Map3DBrowser WebView2 for a Map3DViewModel. It
 * passes the browser control to each assigned view model and creates the browser core on load with
 * the environment from WebView2Helper. Once core creation succeeds, it tells the view model
 * through OnBrowserReady.
 */
using System.Windows;
using System.Windows.Controls;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    /// <summary>
    /// UserControl zur WebView2-basierten 3D-Ansicht.
    /// </summary>
    public partial class Map3DView : UserControl
    {
        public Map3DView()
        {
            this.InitializeComponent();
            this.DataContextChanged += this.OnDataContextChanged;

            // WebView2 explizit initialisieren, damit CoreWebView2 nicht null ist.
            this.Loaded += this.OnLoaded;
        }

        /// <summary>
        /// async void, so failures are caught and traced; the core is created only if it does not
        /// exist yet, after awaiting the environment task from WebView2Helper.
        /// </summary>
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.Map3DBrowser?.CoreWebView2 == null)
                {
                    await this.Map3DBrowser.EnsureCoreWebView2Async(await Helpers.WebView2Helper.Environment);
                }
            }
            catch (System.Exception exe)
            {
                System.Diagnostics.Trace.WriteLine($"Map3DView.OnLoaded failed: {exe}", "Error");
            }
        }

        /// <summary>
        /// Uses as, so a view model of another type reads as null instead of throwing.
        /// </summary>
        public Map3DViewModel DataContext
        {
            get
            {
                return base.DataContext as Map3DViewModel;
            }

            set
            {
                base.DataContext = value;
            }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (this.DataContext != null)
                {
                    this.DataContext.Browser = this.Map3DBrowser;
                }
            }
            catch (System.Exception exe)
            {
                System.Diagnostics.Trace.WriteLine($"Map3DView.OnDataContextChanged failed: {exe}", "Error");
            }
        }

        /// <summary>
        /// On failure the initialization exception is traced and the view model is never told the
        /// browser is ready.
        /// </summary>
        private void OnBrowserInitializationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2InitializationCompletedEventArgs e)
        {
            try
            {
                if (!e.IsSuccess)
                {
                    System.Diagnostics.Trace.WriteLine($"Map3DView: WebView2 konnte nicht erzeugt werden: {e.InitializationException}", "Error");
                    return;
                }

                this.DataContext?.OnBrowserReady();
            }
            catch (System.Exception exe)
            {
                System.Diagnostics.Trace.WriteLine($"Map3DView.OnBrowserInitializationCompleted failed: {exe}", "Error");
            }
        }
    }
}
