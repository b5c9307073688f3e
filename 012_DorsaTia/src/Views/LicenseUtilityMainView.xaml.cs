/*
 * Code-behind for a window that scales itself from the saved zoom setting and attaches itself to
 * its view model on load. It then awaits the model's initialization and supplies default close and
 * cancel actions, which end the dialog with a true or false result. Pressing the left button on
 * the layout root or on the window itself drags the window.
 */
using System.Windows;
using System.Windows.Input;
using DorsaTia.Extensions;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    public partial class LicenseUtilityMainView
    {
        #region Public properties

        public new LicenseUtilityMainViewModel DataContext
        {
            get => (LicenseUtilityMainViewModel)base.DataContext;
            set => base.DataContext = value;
        }

        #endregion

        #region Constructor

        public LicenseUtilityMainView()
        {
            InitializeComponent();
            this.SetScaleFactor(this, Settings.Default.UIZoomFactor);
        }

        #endregion

        #region Private methods

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.FitToScreen();

            DataContext.View = this;

            if (DataContext == null)
            {
                return;
            }

            //// Initialize the view model
            await DataContext.InitializeAsync();

            // Each default action is assigned only when the view model has none yet. The
            // visibility guard skips setting DialogResult and closing once the window is no longer
            // shown.
            DataContext.CloseAction ??= () =>
            {
                if (!IsVisible)
                {
                    return;
                }

                DialogResult = true;
                Close();
            };

            DataContext.CancelAction ??= () =>
            {
                if (!IsVisible)
                {
                    return;
                }

                DialogResult = false;
                Close();
            };
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if ((e.Source as System.Windows.Controls.Grid)?.Name == "layoutRoot")
            {
                DragMove();
            }
            else if ((e.Source as Window)?.Name == "this")
            {
                DragMove();
            }
        }

        #endregion
    }
}
