/*
 * Code-behind for a borderless options window that sizes itself by the saved UI zoom factor and
 * refits to the screen on load and whenever display settings change. On load it hands itself to
 * its view model through View, so the view model can reach the window. The user can drag the
 * window by pressing on the root grid or on the window itself, and Cancel closes it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorsaTia.Extensions;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    public partial class AllanexOptionsView : Window
    {
        public AllanexViewModel DataContext
        {
            // Hard cast of the inherited data context: a view model of another type throws
            // InvalidCastException, while null passes through.
            get { return (AllanexViewModel)base.DataContext; }
            set { base.DataContext = value; }
        }

        public AllanexOptionsView()
        {
            InitializeComponent();

            this.SetScaleFactor(this, Properties.Settings.Default.UIZoomFactor);
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            // SystemEvents is static, so the handler is removed on Closed; otherwise the event
            // would keep this window reachable.
            Closed += (s, e) => Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, System.EventArgs e)
        {
            this.FitToScreen();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The view model must be assigned before Loaded fires, because it is used here without
            // a null check.
            DataContext.View = this;
            this.FitToScreen();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is Grid grid && grid.Name == "layoutRoot")
            {
                DragMove();
                return;
            }

            if (e.Source is Window wnd && wnd.Name == "this")
            {
                DragMove();
                return;
            }
        }
    }
}
