/*
 * Code-behind for the start page window. It scales itself by a range-checked zoom factor and
 * refits to the screen on load and on display changes. On load it registers itself as the view
 * model's View. It also provides dragging by the background and two buttons that step the
 * selection of a start page list one item left or right, scrolling the selected item into view.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorsaTia.Extensions;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    public partial class StartPageDialogView : Window
    {
        public StartPageDialogViewModel DataContext
        {
            get { return (StartPageDialogViewModel)base.DataContext; }
            set { base.DataContext = value; }
        }

        public StartPageDialogView()
        {
            InitializeComponent();

            // The stored factor is checked against 0.5 to 2.0 inclusive; for example, 3.0 or 0.2
            // becomes 1.0, while 0.5 is kept.
            double factor = Properties.Settings.Default.UIZoomFactor;
            if (factor < 0.5 || factor > 2.0)
            {
                factor = 1.0;
            }

            this.SetScaleFactor(this, factor);
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            Closed += (s, e) => SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            this.FitToScreen();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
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

        /// <summary>
        /// With no selection, the first item is selected; because index 0 fails the &gt; 0 test,
        /// the selection stays there. From index 3 it moves to 2 and brings that item into view.
        /// </summary>
        private void OnScrollLeft(object sender, RoutedEventArgs e)
        {
            if (startPagesListBox.SelectedIndex == -1)
            {
                startPagesListBox.SelectedIndex = 0;
            }

            if (startPagesListBox.SelectedIndex > 0)
            {
                startPagesListBox.SelectedIndex--;
                startPagesListBox.ScrollIntoView(startPagesListBox.Items[startPagesListBox.SelectedIndex]);
            }
        }

        /// <summary>
        /// With no selection, index 0 is set first and then incremented, so in a list of two or
        /// more items the first click lands on the second item. At the last index, for example 4 of
        /// 5, nothing changes.
        /// </summary>
        private void OnScrolLRight(object sender, RoutedEventArgs e)
        {
            if (startPagesListBox.SelectedIndex == -1)
            {
                startPagesListBox.SelectedIndex = 0;
            }

            if (startPagesListBox.SelectedIndex < startPagesListBox.Items.Count - 1)
            {
                startPagesListBox.SelectedIndex++;
                startPagesListBox.ScrollIntoView(startPagesListBox.Items[startPagesListBox.SelectedIndex]);
            }
        }
    }
}
