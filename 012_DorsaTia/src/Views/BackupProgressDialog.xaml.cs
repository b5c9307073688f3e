using System.ComponentModel;
using System.Windows;
using DorsaTia.Extensions;

namespace DorsaTia.Views
{
    /// <summary>
    /// Modal dialog that displays progress of a database backup operation.
    /// Does not support cancellation - the user must wait for the operation to complete.
    /// </summary>
    public partial class BackupProgressDialog
    {
        /// <summary>
        /// Message and Status default to an empty string, never null, so bindings show blank text
        /// before the first update.
        /// </summary>
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register(
                nameof(Message),
                typeof(string),
                typeof(BackupProgressDialog),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty StatusProperty =
            DependencyProperty.Register(
                nameof(Status),
                typeof(string),
                typeof(BackupProgressDialog),
                new PropertyMetadata(string.Empty));

        private bool completed;
        private bool loaded;

        public BackupProgressDialog()
        {
            InitializeComponent();

            if (ViewModels.MainViewModel.Current is not null)
            {
                WindowExtensions.SetScaleFactor(this, this, Properties.Settings.Default.UIZoomFactor);
            }
        }

        /// <summary>
        /// Gets or sets the progress message to display below the progress indicator.
        /// </summary>
        public string Message
        {
            get => (string)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        /// <summary>
        /// Gets or sets the status text to display in the progress bar area.
        /// </summary>
        public string Status
        {
            get => (string)GetValue(StatusProperty);
            set => SetValue(StatusProperty, value);
        }

        /// <summary>
        /// Closes the dialog when the operation has completed.
        /// If the dialog has not finished loading yet, the close is deferred.
        /// </summary>
        public void CompleteAndClose()
        {
            // Completion can be signalled before Loaded fires; the flag lets OnLoaded close the
            // window then, so a fast backup never leaves the dialog stuck open.
            this.completed = true;

            // Close is skipped before Loaded and left to OnLoaded, which checks the same flag.
            if (this.loaded)
            {
                this.Close();
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Set before checking completed, so a later CompleteAndClose call closes at once.
            this.loaded = true;

            if (this.completed)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Any close attempt is cancelled until completed is true, so only CompleteAndClose,
        /// directly or through OnLoaded, can shut the dialog.
        /// </summary>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            // Prevent the user from closing the dialog manually - only allow programmatic close via CompleteAndClose()
            if (!this.completed)
            {
                e.Cancel = true;
            }
        }
    }
}
