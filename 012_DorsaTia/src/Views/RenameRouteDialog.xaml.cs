/*
 * Modal dialog for renaming a route. CurrentName and NewName are dependency properties, so the
 * dialog's markup can bind to them, and both start as null. The new-name text box gets focus on
 * load, and OK or Cancel closes the window with a true or false DialogResult. Pressing the left
 * button on the root grid or on the window itself drags the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorsaTia.Extensions;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic for RenameRouteDialog.xaml
    /// </summary>
    public partial class RenameRouteDialog
    {
        /// <summary>
        /// These are registered with RenameRouteDialog as owner, so the same names registered on
        /// RenameTrackDialog do not clash.
        /// </summary>
        public static readonly DependencyProperty CurrentNameProperty = DependencyProperty.Register("CurrentName", typeof(string), typeof(RenameRouteDialog), new PropertyMetadata(default(string)));
        public static readonly DependencyProperty NewNameProperty = DependencyProperty.Register("NewName", typeof(string), typeof(RenameRouteDialog), new PropertyMetadata(default(string)));

        public string CurrentName
        {
            get
            {
                return (string)GetValue(CurrentNameProperty);
            }
            set
            {
                SetValue(CurrentNameProperty, value);
            }
        }

        public string NewName
        {
            get
            {
                return (string)GetValue(NewNameProperty);
            }
            set
            {
                SetValue(NewNameProperty, value);
            }
        }

        public RenameRouteDialog()
        {
            // The UI zoom factor from settings is applied right after the markup is loaded, before
            // the window is shown.
            this.InitializeComponent();
            this.SetScaleFactor(this, Properties.Settings.Default.UIZoomFactor);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.textboxNewName.Focus();
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Drags only when the press lands on the element named layoutRoot or on the window
            // named "this"; presses on buttons or text boxes are left to those controls.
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
