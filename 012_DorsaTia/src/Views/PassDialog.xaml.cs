/*
 * Backs a movable dialog window driven by a PassDialogViewModel. The constructor applies the saved
 * UI zoom factor; on load the window hands itself to the view model and, if none is set, supplies
 * a CloseAction that closes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic for PassDialog.xaml
    /// </summary>
    public partial class PassDialog : Window
    {
        public DorsaTia.ViewModels.PassDialogViewModel DataContext
        {
            get { return (DorsaTia.ViewModels.PassDialogViewModel)base.DataContext; }
            set { base.DataContext = value; }
        }

        public PassDialog()
        {
            InitializeComponent();
            Extensions.WindowExtensions.SetScaleFactor(this, this, Properties.Settings.Default.UIZoomFactor);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (DataContext == null)
                return;

            DataContext.View = this;

            if (DataContext.CloseAction == null)
            {
                // Closes only while visible, so calling the action after the window is hidden does
                // nothing.
                DataContext.CloseAction = new Action(() =>
                {
                    if (this.IsVisible)
                        Close();
                });
            }
        }

        /// <summary>
        /// Dragging starts only from the layoutRoot grid, any DockPanel or the window named "this",
        /// so presses on other controls behave normally.
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is Grid && ((Grid)e.Source).Name == "layoutRoot")
            {
                DragMove();
            }
            else if (e.Source is DockPanel)
            {
                DragMove();
            }
            else if (e.Source is Window && ((Window)e.Source).Name == "this")
            {
                DragMove();
            }
        }
    }
}
