/*
 * Code-behind for a dialog window whose view model decides when it ends. On load the window fits
 * itself to the screen, attaches itself to the view model and supplies default commit and cancel
 * actions, which close it with a true or false DialogResult. It refits on display setting changes
 * and lets the user drag it by its root grid or window surface.
 */
using System.Windows;
using System.Windows.Input;
using DorsaTia.Extensions;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    public partial class RoundTripParametersView
    {
        #region Public properties

        /// <summary>
        /// Gets the ViewModel
        /// </summary>
        public new RoundTripParametersViewModel DataContext
        {
            get => (RoundTripParametersViewModel)base.DataContext;
            set => base.DataContext = value;
        }

        #endregion

        #region Constructor

        public RoundTripParametersView()
        {
            InitializeComponent();
            // The saved zoom factor is applied only when MainViewModel.Current exists; otherwise
            // the window keeps its default scale.
            if (MainViewModel.Current != null)
            {
                this.SetScaleFactor(this, Properties.Settings.Default.UIZoomFactor);
            }

            //// Register to the SystemEvents DisplaySettingsChanged
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            // SystemEvents is static, so its event keeps a reference to this window; unsubscribing
            // on Closed lets a closed window be collected.
            Closed += (s, e) => Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
        }

        #endregion

        #region Private Event handlers

        private void SystemEvents_DisplaySettingsChanged(object sender, System.EventArgs e)
        {
            this.FitToScreen();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.FitToScreen();

            //// Attach the view to the viewmodel
            if (DataContext != null)
            {
                DataContext.View = this;
            }

            //// Set the commmit and cancel actions
            if (DataContext != null)
            {
                // Assigned only if the view model has none. The IsVisible guard returns early once
                // the window is not shown, instead of setting DialogResult and closing again.
                DataContext.CommitAction ??= () =>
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
        }

        #region OnMouseLeftButtonDown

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

        #endregion
    }
}
