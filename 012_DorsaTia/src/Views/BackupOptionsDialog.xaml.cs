/*
 * Hosts the backup options view model in a modal window scaled by the UI zoom factor. On load it
 * fits the window to the screen, gives the view model a reference to the window, and supplies
 * default commit and cancel actions that set DialogResult to true or false and close it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Extensions;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic for BackupOptionsDialog.xaml
    /// </summary>
    public partial class BackupOptionsDialog
    {
        public BackupOptionsDialog()
        {
            InitializeComponent();

            if (MainViewModel.Current is not null)
            {
                WindowExtensions.SetScaleFactor(this, this, Properties.Settings.Default.UIZoomFactor);
            }
        }

        /// <summary>
        /// Shadows the base DataContext with a typed accessor; the getter casts, so a context of
        /// another type throws InvalidCastException.
        /// </summary>
        public new BackupOptionsDialogViewModel DataContext
        {
            get => (BackupOptionsDialogViewModel)base.DataContext;
            set => base.DataContext = value;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.FitToScreen();

            if (DataContext is not null)
            {
                DataContext.View = this;

                // The ??= keeps any action the view model already set; only missing ones get the
                // default closing behaviour.
                DataContext.CommitAction ??= new Action(() =>
                    {
                        this.DialogResult = true;
                        this.Close();
                    });

                DataContext.CancelAction ??= new Action(() =>
                    {
                        this.DialogResult = false;
                        this.Close();
                    });
            }
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if ((e.Source as System.Windows.Controls.Grid)?.Name == "layoutRoot")
            {
                this.DragMove();
            }
            else if ((e.Source as Window)?.Name == "this")
            {
                this.DragMove();
            }
        }
    }
}
