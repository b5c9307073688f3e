namespace DorsaTia.Views
{
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using DorsaTia.CustomControls;
    using DorsaTia.ViewModels;
    using DorsaTia.Extensions;

    /// <summary>
    /// Interaction logic for ChangePOICategoryDialog.xaml
    /// </summary>
    public partial class ChangePOICategoryDialog : Window
    {
        /// <summary>
        /// Gets or sets the view model which holds the view data.
        /// </summary>
        public ChangePOICategoryDialogViewModel DataContext
        {
            get
            {
                // The cast throws if the base DataContext is any other non-null type. Code that
                // reads through the base class sees the untyped value.
                return (ChangePOICategoryDialogViewModel)base.DataContext;
            }

            set
            {
                base.DataContext = value;
            }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ChangePOICategoryDialog()
        {
            this.InitializeComponent();
            // Scales the whole window by the stored UI zoom factor before it is first measured, so
            // the dialog sizes to content at that scale.
            this.SetScaleFactor(this, Properties.Settings.Default.UIZoomFactor);
        }

        /// <summary>
        /// Called when the window is loaded.
        /// </summary>
        /// <param name="sender">The object that called this function.</param>
        /// <param name="e">The event args.</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.DataContext.View = this;

            if (this.DataContext != null)
            {
                // The action is installed only when none exists, so a close handler supplied by
                // the view model takes precedence.
                if (this.DataContext.CloseAction == null)
                {
                    this.DataContext.CloseAction = () =>
                    {
                        // This guard stops the action from acting on a window that is already
                        // hidden or closed when the view model calls it late.
                        if (this.IsVisible == true)
                        {
                            // A null DialogResult tells the caller that neither Cancel nor an
                            // explicit accept ended the dialog. Setting DialogResult works only on
                            // a window opened with ShowDialog.
                            this.DialogResult = null;
                            this.Close();
                        }
                    };
                }
            }
        }

        /// <summary>
        /// Called when the cancel button is pressed.
        /// </summary>
        /// <param name="sender">The object that called this function.</param>
        /// <param name="e">The event args.</param>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a modal window already ends ShowDialog with false. The
            // explicit Close covers a window shown without ShowDialog.
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Called when the mouse is clicked on the window movement panel.
        /// </summary>
        /// <param name="sender">The object that called this function.</param>
        /// <param name="e">The event args.</param>
        private void OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Dragging starts only when the click lands on the background grid or the window
            // itself. Clicks on combo boxes and buttons go to those controls instead of moving the
            // window.
            if ((e.Source as Grid)?.Name == this.layoutRoot.Name)
            {
                this.DragMove();
            }
            else if ((e.Source as Window)?.Name == this.@this.Name)
            {
                this.DragMove();
            }
        }
    }
}
