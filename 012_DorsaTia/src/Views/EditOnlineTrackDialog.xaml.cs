/*
 * Modal dialog for editing an online track's name, description and hashtags, all held in string
 * dependency properties that the XAML edits. The OK button checks the hashtag text first: it is
 * split on spaces and every token must begin with '#', otherwise a warning box is shown and the
 * dialog stays open. When the check passes, or the hashtag text is empty, the dialog closes with
 * DialogResult true and the entered values are left in the properties. Cancel closes it with
 * false.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Properties;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic
    /// </summary>
    public partial class EditOnlineTrackDialog
    {
        #region Stored Properties

        /// <summary>
        /// All three default to null, so a hashtag field the user never touched skips validation
        /// entirely.
        /// </summary>
        public static readonly DependencyProperty TrackNameProperty = DependencyProperty.Register(nameof(TrackName), typeof(string), typeof(EditOnlineTrackDialog), new PropertyMetadata(null));
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(nameof(Description), typeof(string), typeof(EditOnlineTrackDialog), new PropertyMetadata(null));
        public static readonly DependencyProperty HashTagsProperty = DependencyProperty.Register(nameof(HashTags), typeof(string), typeof(EditOnlineTrackDialog), new PropertyMetadata(null));

        public string TrackName
        {
            get => (string)GetValue(TrackNameProperty);
            set => SetValue(TrackNameProperty, value);
        }

        public string Description
        {
            get => (string)GetValue(DescriptionProperty);
            set => SetValue(DescriptionProperty, value);
        }

        public string HashTags
        {
            get => (string)GetValue(HashTagsProperty);
            set => SetValue(HashTagsProperty, value);
        }

        #endregion

        #region Constructors

        public EditOnlineTrackDialog()
        {
            InitializeComponent();
            this.SetScaleFactor(this, Settings.Default.UIZoomFactor);
        }

        #endregion

        #region Methods

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(HashTags))
            {
                // Only spaces separate tokens, and RemoveEmptyEntries keeps double spaces from
                // producing empty tokens that would fail the '#' test. Example: "#hike  #alps"
                // gives two valid tokens, but "#hike alps" is rejected because of "alps".
                var hashTagStrings = HashTags.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (hashTagStrings?.Any(s => !s.StartsWith("#")) ?? false)
                {
                    MessageBoxEx.Show(this, Properties.Resources.Error_HashTagFormatting, Properties.Resources.Error_FormattingError, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            // Setting DialogResult is only allowed on a window opened with ShowDialog.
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
            // Dragging starts only when the press lands on the root grid or the window itself, so
            // presses on text boxes and buttons keep their normal behaviour; DragMove needs the
            // left button to be down, which this handler guarantees.
            if ((e.Source as Grid)?.Name == "layoutRoot") DragMove();
            else if ((e.Source as Window)?.Name == "this") DragMove();
        }

        #endregion
    }
}
