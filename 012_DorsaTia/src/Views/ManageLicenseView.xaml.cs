/*
 * Code-behind for the license dialog. It scales itself by the saved UI zoom factor, fits itself to
 * the screen on load, hands itself to its view model and focuses the key box. It gives the view
 * model default close and cancel actions that end the dialog with a true or false result, so the
 * view model can close the window without a reference to its type. Pressing the left button on the
 * root grid or the window itself drags the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using global::DorsaTia.Extensions;
using global::DorsaTia.Properties;
using global::DorsaTia.ViewModels;
using Cursors = System.Windows.Input.Cursors;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic for ManageLicenseView.xaml
    /// </summary>
    public partial class ManageLicenseView
    {
        public ManageLicenseViewModel? DataContext { get => (ManageLicenseViewModel?)base.DataContext; set => base.DataContext = value; }

        public ManageLicenseView()
        {
            this.InitializeComponent();
            this.SetScaleFactor(this, Properties.Settings.Default.UIZoomFactor);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.FitToScreen();

            DataContext.View = this;
            this.txtLicenseKey.Focus();

            if (DataContext != null)
            {
                if (DataContext.CloseAction == null)
                {
                    // The defaults are filled in only when the view model has none, so an action
                    // set elsewhere is kept. Each action does nothing once the window is no longer
                    // visible.
                    DataContext.CloseAction = () =>
                    {
                        if (this.IsVisible)
                        {
                            DialogResult = true;
                            Close();
                        }
                    };
                }

                if (DataContext.CancelAction == null)
                {
                    DataContext.CancelAction = () =>
                    {
                        if (this.IsVisible)
                        {
                            DialogResult = false;
                            Close();
                        }
                    };
                }
            }

        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Drags only when the press lands on the element named layoutRoot or on the window
            // named "this"; presses on child controls are left to those controls.
            if ((e.Source as Grid)?.Name == "layoutRoot")
            {
                DragMove();
            }
            else if ((e.Source as Window)?.Name == "this")
            {
                DragMove();
            }
        }
    }
}
