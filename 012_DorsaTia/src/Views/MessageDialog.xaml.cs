/*
 * Modal message box whose static Show overloads create a dialog, set its owner and text, and block
 * in ShowDialog until the user dismisses it. When no owner or a null owner is given, the main
 * window from MainViewModel is used instead. On load it reads the edition flag from the license
 * manager and focuses the OK button; OK closes the dialog, and pressing on the root grid or the
 * window background drags it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    public partial class MessageDialog : Window
    {
        public static readonly DependencyProperty IsFreeEditionProperty = DependencyProperty.Register(nameof(IsFreeEdition), typeof(bool), typeof(MessageDialog), new PropertyMetadata(true));

        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(nameof(Message), typeof(string), typeof(MessageDialog), new PropertyMetadata(string.Empty));

        public static void Show(MainWindow owner, string message)
        {
            var dialog = new MessageDialog { Owner = owner, Message = message };
            dialog.ShowDialog();
        }

        public static void Show(Window owner, string message)
        {
            // A null owner is replaced by the main window, whereas the MainWindow overload above
            // passes its owner through unchanged.
            var dialog = new MessageDialog { Owner = owner != null ? owner : MainViewModel.GetMainWindow(), Message = message };
            dialog.ShowDialog();
        }

        public static void Show(string message)
        {
            var dialog = new MessageDialog { Owner = MainViewModel.GetMainWindow(), Message = message };
            dialog.ShowDialog();
        }

        public bool IsFreeEdition
        {
            get => (bool)GetValue(IsFreeEditionProperty);
            set => SetValue(IsFreeEditionProperty, value);
        }

        public string Message
        {
            get => (string)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        public MessageDialog()
        {
            InitializeComponent();

            // Scaling is skipped while no main view model exists, so a dialog shown before then
            // appears without the saved zoom factor.
            if (MainViewModel.Current != null)
                this.SetScaleFactor(this, Settings.Default.UIZoomFactor);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Overwrites the registered default of true with the license manager's value each time
            // the dialog loads.
            IsFreeEdition = LicenseManager.Current.IsFreeEdition;
            buttonOk.Focus();
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Presses on the root grid or on the window itself start a drag; presses on other
            // children, such as the OK button, do not.
            if ((e.Source as Grid)?.Name == "layoutRoot")
            {
                DragMove();
                return;
            }

            if ((e.Source as Window)?.Name == "this")
            {
                DragMove();
            }
        }
    }
}
