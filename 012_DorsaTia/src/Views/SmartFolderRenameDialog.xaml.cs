/*
 * Dialog for renaming a smart folder. CurrentName and NewName are bindable dependency properties.
 * OK turns NewName into a tag with exactly one leading '#' before it accepts the name.
 */
using DorsaTia.CustomControls;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorsaTia.Extensions;
using DorsaTia.Properties;
using Settings = DorsaTia.Properties.Settings;

#nullable disable

namespace DorsaTia.Views {

    public partial class SmartFolderRenameDialog : Window {

        public static readonly DependencyProperty CurrentNameProperty = DependencyProperty.Register(
            nameof(CurrentName), typeof( string ), typeof( SmartFolderRenameDialog ) );

        public string CurrentName {
            get { return (string)GetValue( CurrentNameProperty ); }
            set { SetValue( CurrentNameProperty, value ); }
        }

        public static readonly DependencyProperty NewNameProperty = DependencyProperty.Register(
            nameof(NewName), typeof( string ), typeof( SmartFolderRenameDialog ) );

        public string NewName {
            get { return (string)GetValue( NewNameProperty ); }
            set { SetValue( NewNameProperty, value ); }
        }

        public SmartFolderRenameDialog() {
            InitializeComponent();
            this.SetScaleFactor( this, Settings.Default.UIZoomFactor );
        }

        void OnLoaded( object sender, RoutedEventArgs e ) {
            textboxNewName.Focus();
        }

        void buttonOk_Click( object sender, RoutedEventArgs e ) {
            // A null or empty NewName makes OK do nothing, and the dialog stays open.
            if (!string.IsNullOrEmpty( NewName )) {
                // Example: " my tag " is trimmed to "my tag", its inner space is removed to give
                // "mytag", and the prefix is added to give "#mytag".
                NewName = NewName.Trim();
                NewName = NewName.Replace( " ", "" );

                if (!NewName.StartsWith( "#" ))
                    NewName = "#" + NewName;

                // Exactly one '#' may remain after prefixing. "a#b" becomes "#a#b", which has two,
                // so an error box is shown and the dialog stays open with NewName already
                // normalized.
                if (NewName.Count( c => c == '#' ) != 1)
                    MessageBoxEx.Show( this, Properties.Resources.Hint_SmartFolderNameNotValid, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand );
                else {
                    // DialogResult becomes true only for a name that passed the single-hash check.
                    DialogResult = true;
                    Close();
                }
            }
        }

        void buttonCancel_Click( object sender, RoutedEventArgs e ) {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Dragging works from the root grid or the window itself, so presses on the text box or
        /// buttons are not taken as moves.
        /// </summary>
        void OnMouseLeftButtonDown( object sender, MouseButtonEventArgs e ) {
            if ((e.Source as Grid)?.Name == "layoutRoot")
                DragMove();
            else if ((e.Source as Window)?.Name == "this")
                DragMove();
        }
    }
}
