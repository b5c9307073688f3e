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
    /// Interaction logic for POITypeEditView.xaml
    /// </summary>
    public partial class POITypeEditView : Window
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
        public POITypeEditViewModel DataContext
        {
            // The cast throws if the base DataContext holds another non-null type. A null context
            // returns null.
            get
            {
                return (POITypeEditViewModel)base.DataContext;
            }

            set
            {
                base.DataContext = value;
            }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public POITypeEditView()
        {
            this.InitializeComponent();
            this.SetScaleFactor(this, Properties.Settings.Default.UIZoomFactor);
            // SystemEvents is static, so this handler stays attached for as long as the
            // subscription exists.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            this.Closed += (s, args) => Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
        }

        /// <summary>
        /// Called when the display settings change.
        /// </summary>
        /// <param name="sender">The event that invoked this function.</param>
        /// <param name="e">Unused event arguments.</param>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // Refits the dialog to the current screen after a display change.
            this.FitToScreen();
        }

        /// <summary>
        /// Executes the accept command.
        /// </summary>
        /// <param name="sender">The object that called the request.</param>
        /// <param name="e">The event arguments.</param>
        private void ExecuteAcceptCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Changes are committed before closing, so they are saved even if closing raises an
            // error later.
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
            // Edits are rolled back before closing, so the view model returns to its state before
            // the dialog opened.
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
                this.FitToScreen();
                // Enter accepts and Escape cancels through the shared static commands bound in the
                // window's CommandBindings.
                AcceptCommand.InputGestures.Add(new KeyGesture(Key.Enter, ModifierKeys.None));
                CancelCommand.InputGestures.Add(new KeyGesture(Key.Escape, ModifierKeys.None));

                if (this.DataContext != null)
                {
                    // The action is installed only when none exists, so an action supplied by the
                    // view model is kept.
                    if (this.DataContext.CloseDialogAction == null)
                    {
                        this.DataContext.CloseDialogAction = () =>
                        {
                            // This guard skips closing when the window is no longer visible.
                            // DialogResult true reaches the caller only for a window opened with
                            // ShowDialog.
                            if (this.IsVisible == true)
                            {
                                this.DialogResult = true;
                                this.Close();
                            }
                        };
                    }

                    // The cancel action mirrors the close action, but it reports false to the
                    // caller.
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
            // Dragging starts only on the background grid or the window itself, so clicks on the
            // list and buttons are left alone.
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
