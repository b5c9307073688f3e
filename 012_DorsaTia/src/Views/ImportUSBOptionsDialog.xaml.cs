/*
 * Hosts the USB import options in a borderless dialog whose result flows back through
 * DialogResult. Scaling is applied only when a main view model exists. The window is refitted to
 * the screen on load and on display setting changes until it closes. On load the view model
 * receives the window plus commit and cancel actions, unless it already has its own, which are
 * kept.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using DorsaTia.Extensions;
using DorsaTia.Properties;
using DorsaTia.ViewModels;
using System.Windows.Input;

namespace DorsaTia.Views {
    /// <summary>
    /// Interaction logic for ImportUSBOptionsDialog.xaml
    /// </summary>
    public partial class ImportUSBOptionsDialog : Window {
		public new ImportUSBOptionsDialogViewModel DataContext {
			get { return (ImportUSBOptionsDialogViewModel)base.DataContext; }
			set { base.DataContext = value; }
		}

        
        public ImportUSBOptionsDialog() {
            InitializeComponent();
            if (MainViewModel.Current != null) {
                this.SetScaleFactor(this, Settings.Default.UIZoomFactor);
            }
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            Closed += (s, e) => SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
        }

        private void SystemEvents_DisplaySettingsChanged (object sender, EventArgs e) {
            this.FitToScreen();
        }

        private void OnLoaded(object sender, RoutedEventArgs e) {
            this.FitToScreen();
			// Without a DataContext there is no view model to attach the window to.
			DataContext?.View = this;
			if (DataContext != null) {
				if (DataContext.CommitAction == null) {
					DataContext.CommitAction = new Action(() => {
                        // Setting DialogResult is only valid for a window opened with ShowDialog;
                        // true here makes ShowDialog return true, and false below makes it return
                        // false.
                        DialogResult = true;
						Close();
					});
				}

				if (DataContext.CancelAction == null) {
					DataContext.CancelAction = new Action(() => {
                        DialogResult = false;
						Close();
					});
				}
			}
        }

		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {

			// A drag starts only from the root grid or the window itself.
			if ((e.Source as Grid)?.Name == "layoutRoot") {
				DragMove();
				return;
			}

			// this allows us to drag the borderless window around
			if ((e.Source as Window)?.Name == "this") {
				DragMove();
			}
		}
	}
}
