namespace DorsaTia.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using DorsaTia.Extensions;
    using DorsaTia.ViewModels;

    /// <summary>
    /// Interaction logic for FindPOIsAlongRouteView.xaml.
    /// </summary>
    public partial class FindPOIsAlongRouteView : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FindPOIsAlongRouteView"/> class.
        /// </summary>
        public FindPOIsAlongRouteView()
        {
            // Must run before the scale factor is applied so the named elements exist.
            this.InitializeComponent();

            // Set zoom factor
            this.SetScaleFactor(this, Properties.Settings.Default.UIZoomFactor);

            // Register event handler for display-settings changed
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += this.SystemEvents_DisplaySettingsChanged;
            this.Closed += (s, e) => Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= this.SystemEvents_DisplaySettingsChanged;
        }

        /// <summary>
        /// Gets or sets the data context.
        /// </summary>
        public new FindPOIsAlongRouteViewModel DataContext
        {
            // Throws InvalidCastException if the base data context holds another type; a null
            // context returns null.
            get => (FindPOIsAlongRouteViewModel)base.DataContext;
            set => base.DataContext = value;
        }

        /// <summary>
        /// Called when the screen resolution is changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void SystemEvents_DisplaySettingsChanged(object sender, System.EventArgs e)
        {
            // The handler is static and holds this window, so the window stays reachable after
            // closing while the subscription lasts.
            this.FitToScreen();
        }

        /// <summary>
        /// Called when window is loaded.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">EventArgs.</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Fitting runs before the view is handed over so the view model sees the final size; a
            // null data context throws here.
            this.FitToScreen();

            // Assign data context
            this.DataContext.View = this;
        }

        /// <summary>
        /// Called when left ok button is clicked.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">RoutedEventArgs.</param>
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog already closes it; Close
            // follows to cover the path where it was not shown modally, which throws on
            // DialogResult.
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Called when cancel button is clicked.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">RoutedEventArgs.</param>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Called when the preview mouse left button is pressed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Dragging starts only from the bare background or the window itself, so clicks on
            // buttons keep their own behaviour.
            if ((e.Source as Grid)?.Name == "layoutRoot")
            {
                this.DragMove();
            }
            else if ((e.Source as Window)?.Name == "this")
            {
                this.DragMove();
            }
        }
    }
}
