/*
 * Code-behind for a dialog that scales by the saved zoom factor and refits to the screen on load
 * and on display changes. On Loaded it registers itself as the view model's View and, unless the
 * view model already has one, gives it a CloseAction that closes the window. Cancel reports false
 * as the dialog result, and pressing on the root grid or window background drags the window.
 */
using System.Windows;
using System;
using System.Windows.Controls;
using System.Windows.Input;
using DorsaTia.Extensions;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    public partial class ChangePOITypeDialog : Window
    {
        public ChangePOITypeDialogViewModel DataContext
        {
            get { return (ChangePOITypeDialogViewModel)base.DataContext; }
            set { base.DataContext = value; }
        }

        public ChangePOITypeDialog()
        {
            InitializeComponent();

            this.SetScaleFactor(this, Properties.Settings.Default.UIZoomFactor);
            // Static event, unsubscribed when the window closes so the handler stops refitting
            // this window after it closes.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            Closed += (s, e) => Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            this.FitToScreen();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.FitToScreen();

            DataContext.View = this;
            
            if (DataContext != null && DataContext.CloseAction == null)
            {
                // An existing CloseAction is kept, so a view model reused across dialogs keeps its
                // first callback. The IsVisible check makes a call after the window is hidden or
                // closed do nothing.
                DataContext.CloseAction = () => 
                {
                    if (this.IsVisible)
                    {
                        // default for bool? is null, so this path leaves the result unset, unlike
                        // Cancel, which reports false.
                        this.DialogResult = default;
                        Close();
                    }
                };
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }

        /// <summary>
        /// Source is the element that was hit, so presses on buttons or other child controls do not
        /// start a drag.
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is Grid grid && grid.Name == "layoutRoot")
            {
                DragMove();
                return;
            }

            if (e.Source is Window wnd && wnd.Name == "this")
            {
                DragMove();
                return;
            }
        }
    }
}
