using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Models;
using DorsaTia.Properties;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaktionslogik für ExportRouteCreateSettingsView.xaml
    /// </summary>
    public partial class ExportRouteCreateSettingsView : Window
    {
        /// <summary>
        /// The name typed by the user; buttonOk_Click rejects null or empty.
        /// </summary>
        public static readonly DependencyProperty SettingsNameProperty =
            DependencyProperty.Register("SettingsName", typeof(string), typeof(ExportRouteCreateSettingsView),
                new PropertyMetadata((PropertyChangedCallback)null));

        public string SettingsName
        {
            get { return (string)GetValue(SettingsNameProperty); }
            set { SetValue(SettingsNameProperty, value); }
        }

        public static readonly DependencyProperty CurrentUiCultureProperty =
            DependencyProperty.Register("CurrentUiCulture", typeof(UiCulture), typeof(ExportRouteCreateSettingsView),
                new PropertyMetadata((PropertyChangedCallback)null));

        public List<UiCulture> UiCultures
        {
            // A new sorted list is built on every read, ordered by display name.
            get { return UiCulture.SupportedCultures.OrderBy(c => c.DisplayName).ToList(); }
        }

        public UiCulture CurrentUiCulture
        {
            get { return (UiCulture)GetValue(CurrentUiCultureProperty); }
            set { SetValue(CurrentUiCultureProperty, value); }
        }

        /// <summary>
        /// Undefined is the default and means no provider was chosen; OK is refused while it stays
        /// so.
        /// </summary>
        public static readonly DependencyProperty SelectedProviderTypeProperty =
            DependencyProperty.Register("SelectedProviderType", typeof(ExportRouteProviderTypeEnum), typeof(ExportRouteCreateSettingsView),
                new PropertyMetadata(ExportRouteProviderTypeEnum.Undefined));

        public Dictionary<ExportRouteProviderTypeEnum, string> ExportRouteProviders 
        {
            // The manager's dictionary is returned as is; it maps each provider type to its
            // display text.
            get { return ExportRouteProviderManager.Providers; }
        }
  
        public ExportRouteProviderTypeEnum SelectedProviderType
        {
            get { return (ExportRouteProviderTypeEnum)GetValue(SelectedProviderTypeProperty); }
            set { SetValue(SelectedProviderTypeProperty, value); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportRouteCreateSettingsView"/> class.
        /// </summary>
        public ExportRouteCreateSettingsView()
        {
            InitializeComponent();
            this.SetScaleFactor(this, Settings.Default.UIZoomFactor);
        }

        /// <summary>
        /// Raised when the window is loaded.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The current UI culture is preselected so the user does not have to choose a
            // language.
            CurrentUiCulture = UiCulture.CurrentCulture;
            textboxSettingsName.Focus();
        }

        /// <summary>
        /// Raised when the ok button is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // Only null or empty is rejected; a name of only spaces is accepted.
            if (string.IsNullOrEmpty(SettingsName))
            {
                MessageBoxEx.Show(this, Properties.Resources.Error_NameNotValid, Properties.Resources.Text_Error, MessageBoxButton.OK,
                    MessageBoxImage.Hand);
                return;
            }

            if (SelectedProviderType == ExportRouteProviderTypeEnum.Undefined)
            {
                MessageBoxEx.Show(this, Properties.Resources.Error_NoExportProviderSelected, Properties.Resources.Text_Error, MessageBoxButton.OK,
                    MessageBoxImage.Hand);
                return;
            }

            // The dialog closes with true only after both checks pass, so the caller can read
            // SettingsName and SelectedProviderType.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Raised when the cancel button is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Raised when mouse button pressed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Dragging starts only from the layout root or the window itself, so controls keep
            // their mouse handling.
            if ((e.Source as System.Windows.Controls.Grid)?.Name == "layoutRoot")
            {
                DragMove();
            }
            else if ((e.Source as Window)?.Name == "this")
            {
                DragMove();
            }
        }
    }
}
