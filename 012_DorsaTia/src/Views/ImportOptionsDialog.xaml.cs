using System;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Extensions;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    /// <summary>
    /// Import options asked before "import all": MainViewModel opens it with ShowDialog and goes on
    /// only when it closes with a true result.
    /// </summary>
    public partial class ImportOptionsDialog : Window
    {
        public ImportOptionsDialog()
        {
            InitializeComponent();

            // Zoom scaling is applied only once the main view model exists.
            if (MainViewModel.Current is not null)
            {
                WindowExtensions.SetScaleFactor(this, this, Properties.Settings.Default.UIZoomFactor);
            }
        }

        public new ImportOptionsDialogViewModel DataContext
        {
            get => (ImportOptionsDialogViewModel)base.DataContext;
            set => base.DataContext = value;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.FitToScreen();

            if (DataContext is not null)
            {
                DataContext.View = this;

                // OK and Cancel invoke these actions; they close the dialog with the result that
                // ShowDialog hands back to the caller.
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
        }
    }
}
