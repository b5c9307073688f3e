namespace DorsaTia.Views
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using DorsaTia.CustomControls;
    using DorsaTia.ViewModels;
    using DorsaTia.Extensions;

    /// <summary>
    /// Interaction logic for POICategoryEditView.xaml
    /// </summary>
    public partial class POICategoryEditView : Window
    {
        /// <summary>
        /// The AcceptCommand.
        /// </summary>
        public static RoutedCommand AcceptCommand = new RoutedCommand();

        /// <summary>
        /// The CancelCommand.
        /// </summary>
        public static RoutedCommand CancelCommand = new RoutedCommand();

        /// <summary>
        /// Gets or sets the view model which holds the view data.
        /// </summary>
        public POICategoryEditViewModel DataContext
        {
            get
            {
                // The cast throws if the base DataContext holds another non-null type. A null
                // context returns null.
                return (POICategoryEditViewModel)base.DataContext;
            }

            set
            {
                base.DataContext = value;
            }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public POICategoryEditView()
        {
            this.InitializeComponent();
            // Scales the window by the stored UI zoom factor before it is first shown.
            this.SetScaleFactor(this, Properties.Settings.Default.UIZoomFactor);
        }

        /// <summary>
        /// Executes the accept command.
        /// </summary>
        /// <param name="sender">The object that called the request.</param>
        /// <param name="e">The event arguments.</param>
        private void ExecuteAcceptCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // DialogResult is set first, so the caller sees true even though Commit runs while the
            // modal close is already under way.
            this.DialogResult = true;
            this.DataContext.Commit();
            this.Close();
        }

        /// <summary>
        /// Executes the cancel command.
        /// </summary>
        /// <param name="sender">The object that called the request.</param>
        /// <param name="e">The event arguments.</param>
        private void ExecuteCancelCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // False is recorded for the caller before the edits are rolled back.
            this.DialogResult = false;
            this.DataContext.Rollback();
            this.Close();
        }

        /// <summary>
        /// Called when the window is loaded.
        /// </summary>
        /// <param name="sender">The object that called this function.</param>
        /// <param name="e">The event args.</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Errors during setup are shown to the user instead of escaping the Loaded event.
            try
            {
                // Enter accepts and Escape cancels through the static commands bound in the
                // window's CommandBindings.
                AcceptCommand.InputGestures.Add(new KeyGesture(Key.Enter, ModifierKeys.None));
                CancelCommand.InputGestures.Add(new KeyGesture(Key.Escape, ModifierKeys.None));

                if (this.DataContext != null)
                {
                    // The action is installed only when none exists, so an action from the view
                    // model takes precedence.
                    if (this.DataContext.CloseDialogAction == null)
                    {
                        this.DataContext.CloseDialogAction = () =>
                        {
                            // This guard skips closing a window that is already hidden. The action
                            // reports true to a ShowDialog caller.
                            if (this.IsVisible == true)
                            {
                                this.DialogResult = true;
                                this.Close();
                            }
                        };
                    }

                    // The cancel action mirrors the close action, but it reports false.
                    if (this.DataContext.CancelDialogAction == null)
                    {
                        this.DataContext.CancelDialogAction = () =>
                        {
                            if (this.IsVisible == true)
                            {
                                this.DialogResult = false;
                                this.Close();
                            }
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Called when the mouse is clicked on the window movement panel.
        /// </summary>
        /// <param name="sender">The object that called this function.</param>
        /// <param name="e">The event args.</param>
        private void OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Dragging starts only on the background grid or the window, so clicks on list items
            // and buttons are not taken over.
            if ((e.Source as Grid)?.Name == this.layoutRoot.Name)
            {
                this.DragMove();
            }
            else if ((e.Source as Window)?.Name == this.@this.Name)
            {
                this.DragMove();
            }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext != null)
            {
                // The view model gets a back-reference on every context change.
                this.DataContext.View = this;
            }
        }
    }
}
