using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorsaTia.Extensions;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    /// <summary>
    /// Asks for the POI type and category that imported contacts (vCard, Outlook .msg) get.
    /// </summary>
    public partial class ContactImportDialog : Window
    {
        public ContactImportDialog()
        {
            InitializeComponent();

            this.SetScaleFactor(this, Properties.Settings.Default.UIZoomFactor);
        }

        public new ContactImportDialogViewModel DataContext
        {
            get => (ContactImportDialogViewModel)base.DataContext;
            set => base.DataContext = value;
        }

        /// <summary>
        /// Shows the dialog over the main window. True when the user confirmed; the chosen type and
        /// category are then saved in the settings by the view model.
        /// </summary>
        public static bool? ShowDialog(MainViewModel mainViewModel)
        {
            var dialog = new ContactImportDialog { Owner = MainViewModel.GetMainWindow() };
            var viewModel = new ContactImportDialogViewModel(dialog, mainViewModel);

            viewModel.CloseAction = () =>
            {
                dialog.DialogResult = true;
                dialog.Close();
            };
            viewModel.CancelAction = () =>
            {
                dialog.DialogResult = false;
                dialog.Close();
            };

            dialog.DataContext = viewModel;
            return dialog.ShowDialog();
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is Grid grid && grid.Name == "layoutRoot")
            {
                DragMove();
            }
        }
    }
}
