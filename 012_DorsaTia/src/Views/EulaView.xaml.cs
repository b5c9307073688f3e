/*
 * Shows the end-user licence agreement as a dialog scaled by the UI zoom factor and refitted to
 * the screen whenever display settings change. On load it gives the view model the window and
 * default cancel and close actions. Both actions close ExportRouteManager.Current and, while the
 * window is still visible, set DialogResult to false or true and close it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic for EulaView.xaml
    /// </summary>
    public partial class EulaView
    {
        public EulaView()
        {
            this.InitializeComponent();
            WindowExtensions.SetScaleFactor(this, this, Properties.Settings.Default.UIZoomFactor);

            // SystemEvents is static and would keep this window referenced, so the handler is
            // removed when the window closes.
            SystemEvents.DisplaySettingsChanged += this.SystemEvents_DisplaySettingsChanged;
            this.Closed += (s, e) => SystemEvents.DisplaySettingsChanged -= this.SystemEvents_DisplaySettingsChanged;
        }

        public new EulaViewModel DataContext
        {
            get => (EulaViewModel)base.DataContext;
            set => base.DataContext = value;
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            WindowExtensions.FitToScreen(this);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            WindowExtensions.FitToScreen(this);
            this.DataContext.View = this;

            if (this.DataContext is not null)
            {
                // The ??= keeps an action the view model already set; only a missing one gets this
                // default.
                this.DataContext.CancelAction ??= new Action(() =>
                    {
                        ExportRouteManager.Current.Close();

                        // The visibility check skips setting DialogResult and closing once the
                        // window is no longer shown.
                        if (this.IsVisible)
                        {
                            this.DialogResult = false;
                            this.Close();
                        }
                    });

                this.DataContext.CloseAction ??= new Action(() =>
                    {
                        ExportRouteManager.Current.Close();

                        if (this.IsVisible)
                        {
                            this.DialogResult = true;
                            this.Close();
                        }
                    });
            }
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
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
