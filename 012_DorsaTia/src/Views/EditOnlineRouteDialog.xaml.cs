/*
 * Dialog that collects a route's name, description and space-separated hash tags through three
 * string dependency properties. OK checks that every tag starts with "#", warns and keeps the
 * dialog open if one does not, and otherwise closes with DialogResult true. Cancel closes with
 * DialogResult false, and the dialog can be dragged from its background.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    public partial class EditOnlineRouteDialog : Window
    {
        #region Dependency properties

        /// <summary>
        /// Registered without metadata, so the value starts as null until set; buttonOk_Click
        /// treats null like empty.
        /// </summary>
        public static readonly DependencyProperty RouteNameProperty = DependencyProperty.Register( "RouteName",
            typeof( string ),
            typeof( EditOnlineRouteDialog ) );


        /// <summary>
        ///     Gets or sets route name
        /// </summary>
        public string RouteName
        {
            get { return (string)GetValue( RouteNameProperty ); }
            set { SetValue( RouteNameProperty, value ); }
        }

        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register( "Description",
            typeof( string ),
            typeof( EditOnlineRouteDialog ) );


        /// <summary>
        ///     Gets or sets route description
        /// </summary>
        public string Description
        {
            get { return (string)GetValue( DescriptionProperty ); }
            set { SetValue( DescriptionProperty, value ); }
        }

        public static readonly DependencyProperty HashTagsProperty = DependencyProperty.Register( "HashTags",
            typeof( string ),
            typeof( EditOnlineRouteDialog ) );


        /// <summary>
        ///     Gets or sets route hash tags
        /// </summary>
        public string HashTags
        {
            get { return (string)GetValue( HashTagsProperty ); }
            set { SetValue( HashTagsProperty, value ); }
        }

        #endregion

        public EditOnlineRouteDialog()
        {
            InitializeComponent();
            // Scales once from the persisted zoom; this dialog registers for no zoom messages, so
            // later zoom changes do not reach it.
            this.SetScaleFactor( this, Settings.Default.UIZoomFactor );
        }

        private void buttonOk_Click( object sender, RoutedEventArgs e )
        {
            // validate hash tag formatting
            if( !string.IsNullOrEmpty( HashTags ) )
            {
                // Only spaces separate tags and empty entries are dropped: "#a  #b" gives two
                // valid tags, "#a b" fails on "b", and "#a,#b" is a single token that passes.
                string [] tags = HashTags.Split( new [] { ' ' }, StringSplitOptions.RemoveEmptyEntries );
                // Split never returns null, so the "== true" comparison only turns the nullable
                // result into a plain bool.
                if( tags?.Any( s => !s.StartsWith( "#" ) ) == true )
                {
                    MessageBoxEx.Show( this,
                        Properties.Resources.Error_HashTagFormatting,
                        Properties.Resources.Error_FormattingError,
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning );
                    // Returns without setting DialogResult so the dialog stays open for the user
                    // to correct the tags.
                    return;
                }
            }

            // A true result tells the caller to accept the edited RouteName, Description and
            // HashTags.
            DialogResult = true;
            Close();
        }

        private void buttonCancel_Click( object sender, RoutedEventArgs e )
        {
            DialogResult = false;
            Close();
        }

        #region Event handlers

        #region Private event handlers

        private void OnMouseLeftButtonDown( object sender, MouseButtonEventArgs e )
        {
            // A drag starts only from the root grid or from a press whose source is the window
            // itself, named "this".
            if( (e.Source as Grid)?.Name == "layoutRoot" )
            {
                DragMove();
                return;
            }

            if( (e.Source as Window)?.Name == "this" )
            {
                DragMove();
            }
        }

        #endregion

        #endregion
    }
}
