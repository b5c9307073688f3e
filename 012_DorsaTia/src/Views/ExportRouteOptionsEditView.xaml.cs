/*
 * Hosts the export options editor in a borderless window scaled by the saved UI zoom factor. The
 * window is fitted to the screen on load and again whenever display settings change. The static
 * SystemEvents subscription is dropped on Closed so it does not outlive the window. On load the
 * view model gets a reference to the window and, if it has no SaveAction yet, one that closes the
 * window while it is visible.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using DorsaTia.Extensions;
using DorsaTia.ViewModels;
using DorsaTia.Properties;

namespace DorsaTia.Views {

	/// <summary>
	/// Interaction logic for ExportRouteOptionsEditView.xaml
	/// </summary>
	public partial class ExportRouteOptionsEditView : Window {
        public new ExportRouteOptionsEditViewModel DataContext {
			get { return (ExportRouteOptionsEditViewModel)base.DataContext; }
			set { base.DataContext = value; }
		}

		public ExportRouteOptionsEditView() {
			InitializeComponent();
            this.SetScaleFactor(this, Settings.Default.UIZoomFactor);
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            Closed += (s, e) => SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
		}

		private void SystemEvents_DisplaySettingsChanged (object sender, EventArgs e) {
            this.FitToScreen();
		}

		private void OnLoaded(object sender, RoutedEventArgs e) {
            this.FitToScreen();
			DataContext.View = this;

            if (DataContext != null && DataContext.SaveAction == null) {
                DataContext.SaveAction = new Action(() => {
                    if(IsVisible) {
                        Close();
                    }
                });
            }
        }

		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {

			if ((e.Source as Grid)?.Name == "layoutRoot") {
				DragMove();
				return;
			}

			// this allows us to drag the borderless window around
			if ((e.Source as Window)?.Name == "this") {
				DragMove();
			}
		}

		private void OnPreviewTextInput(object sender, TextCompositionEventArgs e) {
			// Blocks any typed text that contains a non-digit: "7" passes, while "a" or "-" is
			// marked handled and never reaches the box.
			Regex regex = new Regex("[^0-9]+");
			e.Handled = regex.IsMatch(e.Text);
		}
	}
}
