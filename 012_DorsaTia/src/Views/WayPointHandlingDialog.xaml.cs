/*
 * Runs a dialog that lets the user choose how imported waypoints are handled. The choice lives in
 * the WayPointImportOption dependency property, and WayPointImportOptions supplies a localized
 * label for each of the four enum values. The choice is read from Settings as an int when the
 * dialog loads and written back when it unloads, so the last selection is remembered. Both buttons
 * set DialogResult, close the dialog and bring the main window back to the front.
 */
using System.Windows;
using System.Windows.Input;
using DorsaTia.Helpers;
using DorsaTia.Models;
using DorsaTia.ViewModels;
using DorsaTia.Extensions;
using System.Collections.Generic;
using DorsaTia.Properties;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic for WayPointHandlingDialog.xaml
    /// </summary>
    public partial class WayPointHandlingDialog : Window
    {
        /// <summary>
        /// Stays null until WayPointImportOptions first builds it.
        /// </summary>
        private Dictionary<WayPointImportOptionEnum, string> wayPointImportOptions;

        /// <summary>
        /// No default is given in the metadata, so the value starts as the enum's zero value until
        /// OnLoaded sets it.
        /// </summary>
        public static readonly DependencyProperty WayPointImportOptionProperty =
            DependencyProperty.Register(
             nameof(WayPointImportOption),
             typeof(WayPointImportOptionEnum),
             typeof(WayPointHandlingDialog),
             new PropertyMetadata());

        public WayPointImportOptionEnum WayPointImportOption
        {
            get { return (WayPointImportOptionEnum)GetValue(WayPointImportOptionProperty); }
            set { SetValue(WayPointImportOptionProperty, value); }
        }

        public WayPointHandlingDialog()
        {
            InitializeComponent();

            // Scaling is applied only when a main view model exists.
            if (MainViewModel.Current != null)
            {
                this.SetScaleFactor(this, Settings.Default.UIZoomFactor);
            }
        }

        public Dictionary<WayPointImportOptionEnum, string> WayPointImportOptions
        {
            get
            {
                // Built on first access, after which the same instance is returned. Entries are
                // listed in the order Ignore, TreatAsPOIs, TreatAsTracks, TreatAsRoutes.
                if (wayPointImportOptions == null)
                {
                    wayPointImportOptions = new Dictionary<WayPointImportOptionEnum, string>
                    {
                        { WayPointImportOptionEnum.Ignore, Properties.Resources.Text_IgnoreAllWaypoints },
                        { WayPointImportOptionEnum.TreatAsPOIs, Properties.Resources.Text_TreatWaypointsAsPOIs },
                        { WayPointImportOptionEnum.TreatAsTracks, Properties.Resources.Text_TreatManyWaypointsAsATrack },
                        { WayPointImportOptionEnum.TreatAsRoutes, Properties.Resources.Text_TreatWaypointsAsRoutes }
                    };
                }

                return wayPointImportOptions;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            buttonOk.Focus();
            // The stored int is cast straight to the enum, and the cast does not check that the
            // number is one of the defined values.
            WayPointImportOption = (WayPointImportOptionEnum)Settings.Default.WayPointHandlingImportOption;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Runs whichever button closed the dialog, so the selection is saved even after
            // Cancel.
            Settings.Default.WayPointHandlingImportOption = (int)this.WayPointImportOption;
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // There is no return after DragMove. A source cannot be both a Grid and a Window, so
            // DragMove runs at most once per press.
            var clickedOnLayoutGrid = (e?.Source as System.Windows.Controls.Grid)?.Name == "layoutRoot";
            if (clickedOnLayoutGrid)
            {
                DragMove();
            }

            var clickedOnWindow = (e?.Source as Window)?.Name == "this";
            if (clickedOnWindow)
            {
                DragMove();
            }
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
            // Runs after the dialog has closed, to give focus back to the main window.
            WindowUitilities.ActivateWindow(MainViewModel.GetMainWindow());
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
            WindowUitilities.ActivateWindow(MainViewModel.GetMainWindow());
        }
    }
}
