/*
 * Modal dialog for renaming a track. It holds the old and new names in the CurrentName and NewName
 * dependency properties, both null until set. It focuses the new-name text box on load and closes
 * with DialogResult true on OK and false on Cancel. Pressing the left button on the root grid or
 * on the window itself lets the user drag the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorsaTia.Extensions;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic for RenameTrackDialog.xaml
    /// </summary>
    public partial class RenameTrackDialog
    {
        /// <summary>
        /// These are registered with RenameTrackDialog as owner, which keeps them separate from the
        /// identically named properties of RenameRouteDialog.
        /// </summary>
        public static readonly DependencyProperty CurrentNameProperty = DependencyProperty.Register("CurrentName", typeof(string), typeof(RenameTrackDialog), new PropertyMetadata(default(string)));
        public static readonly DependencyProperty NewNameProperty = DependencyProperty.Register("NewName", typeof(string), typeof(RenameTrackDialog), new PropertyMetadata(default(string)));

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

        public RenameTrackDialog()
        {
            this.InitializeComponent();
            // Scales the window by the zoom factor saved in settings as soon as its markup has
            // been loaded.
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
            // A drag starts only for presses on layoutRoot or on the window named "this"; presses
            // on any other element are not turned into a drag.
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
