/*
 * Dialog that asks for a subdirectory name under a given parent directory. Both values are
 * dependency properties so the XAML can bind them. OK and Cancel set DialogResult and close, which
 * makes a ShowDialog call return true or false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorsaTia.Extensions;
using DorsaTia.Properties;
using Settings = DorsaTia.Properties.Settings;

#nullable disable

namespace DorsaTia.Views {

    public partial class CreateSubDirectoryView : Window {
        public static readonly DependencyProperty ParentDirectoryProperty = DependencyProperty.Register(
            nameof(ParentDirectory), typeof( string ), typeof( CreateSubDirectoryView ) );

        public string ParentDirectory {
            get { return (string)GetValue( ParentDirectoryProperty ); }
            set { SetValue( ParentDirectoryProperty, value ); }
        }

        public static readonly DependencyProperty SubDirectoryProperty = DependencyProperty.Register(
            nameof(SubDirectory), typeof( string ), typeof( CreateSubDirectoryView ) );

        public string SubDirectory {
            get { return (string)GetValue( SubDirectoryProperty ); }
            set { SetValue( SubDirectoryProperty, value ); }
        }

        public CreateSubDirectoryView() {
            InitializeComponent();
            // Applies the stored UI zoom factor when the dialog is built, so it opens at the same
            // scale as the rest of the interface.
            this.SetScaleFactor( this, Settings.Default.UIZoomFactor );
        }

        void OnLoaded( object sender, RoutedEventArgs e ) {
            // Focus moves to the name box once the dialog is loaded, so the user can start typing
            // straight away.
            textboxSubDirectory.Focus();
        }

        void buttonOk_Click( object sender, RoutedEventArgs e ) {
            // DialogResult is set before Close so that ShowDialog returns true. No check is made
            // on SubDirectory here.
            DialogResult = true;
            Close();
        }

        void buttonCancel_Click( object sender, RoutedEventArgs e ) {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// A drag starts only when the press lands on the root grid or on the window itself, so
        /// clicks on the text box or the buttons keep working normally.
        /// </summary>
        void OnMouseLeftButtonDown( object sender, MouseButtonEventArgs e ) {
            if ((e.Source as Grid)?.Name == "layoutRoot")
                DragMove();
            else if ((e.Source as Window)?.Name == "this")
                DragMove();
        }
    }
}
