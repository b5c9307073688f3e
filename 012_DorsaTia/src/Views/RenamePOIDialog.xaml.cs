/*
 * Modal dialog for renaming a point of interest, with the current and new names held in string
 * dependency properties. The new-name box gets focus on load. OK closes the dialog with
 * DialogResult true without checking the new name, so an empty or null name is returned as is;
 * Cancel closes it with false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorsaTia.Extensions;
using DorsaTia.Properties;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic
    /// </summary>
    public partial class RenamePOIDialog
    {
        #region Stored Properties

        public static readonly DependencyProperty CurrentNameProperty = DependencyProperty.Register(nameof(CurrentName), typeof(string), typeof(RenamePOIDialog), new PropertyMetadata(null));
        public static readonly DependencyProperty NewNameProperty = DependencyProperty.Register(nameof(NewName), typeof(string), typeof(RenamePOIDialog), new PropertyMetadata(null));

        public string CurrentName
        {
            get => (string)GetValue(CurrentNameProperty);
            set => SetValue(CurrentNameProperty, value);
        }

        public string NewName
        {
            get => (string)GetValue(NewNameProperty);
            set => SetValue(NewNameProperty, value);
        }

        #endregion

        #region Constructors

        public RenamePOIDialog()
        {
            InitializeComponent();
            this.SetScaleFactor(this, Settings.Default.UIZoomFactor);
        }

        #endregion

        #region Event Handling

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Focus goes to the new-name box so the user can type immediately.
            textboxNewName.Focus();
        }

        #endregion

        #region Methods

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the other rename dialog, no validation happens here before accepting.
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
            // Dragging starts only from the root grid or the window itself, so clicks on the text
            // box and buttons are not taken over.
            if ((e.Source as Grid)?.Name == "layoutRoot") DragMove();
            else if ((e.Source as Window)?.Name == "this") DragMove();
        }

        #endregion
    }
}
