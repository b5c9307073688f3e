/*
 * Dialog for renaming a set of export settings, where the user also picks a UI culture and an
 * export route provider. The culture list comes from UiCulture.SupportedCultures sorted by display
 * name, and the provider choices come from ExportRouteProviderManager.Providers. On load the
 * new-name box gets focus. OK requires a non-empty new name and a provider other than Undefined;
 * if either check fails, an error box is shown and the dialog stays open, otherwise it closes with
 * DialogResult true and the choices remain in the properties.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Models;
using DorsaTia.Properties;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic
    /// </summary>
    public partial class RenameExportSettingsDialog
    {
        #region Stored Properties

        public static readonly DependencyProperty CurrentNameProperty = DependencyProperty.Register(nameof(CurrentName), typeof(string), typeof(RenameExportSettingsDialog), new PropertyMetadata(null));
        public static readonly DependencyProperty NewNameProperty = DependencyProperty.Register(nameof(NewName), typeof(string), typeof(RenameExportSettingsDialog), new PropertyMetadata(null));
        public static readonly DependencyProperty CurrentUiCultureProperty = DependencyProperty.Register(nameof(CurrentUiCulture), typeof(UiCulture), typeof(RenameExportSettingsDialog), new PropertyMetadata(null));
        /// <summary>
        /// The provider defaults to Undefined, so OK is refused until the user picks one.
        /// </summary>
        public static readonly DependencyProperty SelectedProviderTypeProperty = DependencyProperty.Register(nameof(SelectedProviderType), typeof(ExportRouteProviderTypeEnum), typeof(RenameExportSettingsDialog), new PropertyMetadata(ExportRouteProviderTypeEnum.Undefined));

        public string CurrentName
        {
            get => (string)GetValue(CurrentNameProperty);
            set => SetValue(CurrentNameProperty, value);
        }

        public string NewName
        {
            get => (string)GetValue(NewNameProperty);
            set => SetValue(NewNameProperty, value);
        }

        /// <summary>
        /// A new sorted list is built each time this property is read.
        /// </summary>
        public List<UiCulture> UiCultures => UiCulture.SupportedCultures.OrderBy(c => c.DisplayName).ToList();

        /// <summary>
        /// OK does not check this value, so the culture may still be null when the dialog is
        /// accepted.
        /// </summary>
        public UiCulture CurrentUiCulture
        {
            get => (UiCulture)GetValue(CurrentUiCultureProperty);
            set => SetValue(CurrentUiCultureProperty, value);
        }

        public Dictionary<ExportRouteProviderTypeEnum, string> ExportRouteProviders => ExportRouteProviderManager.Providers;

        public ExportRouteProviderTypeEnum SelectedProviderType
        {
            get => (ExportRouteProviderTypeEnum)GetValue(SelectedProviderTypeProperty);
            set => SetValue(SelectedProviderTypeProperty, value);
        }

        #endregion

        #region Constructors

        public RenameExportSettingsDialog()
        {
            InitializeComponent();
            this.SetScaleFactor(this, Settings.Default.UIZoomFactor);
        }

        #endregion

        #region Event Handling

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Focus goes to the new-name box so the user can type immediately.
            textboxNewName.Focus();
        }

        #endregion

        #region Methods

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // IsNullOrEmpty lets whitespace through, so a name of "  " is accepted, while null or
            // "" is rejected.
            if (string.IsNullOrEmpty(NewName))
            {
                MessageBoxEx.Show(this, Properties.Resources.Error_NameNotValid, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (SelectedProviderType == ExportRouteProviderTypeEnum.Undefined)
            {
                MessageBoxEx.Show(this, Properties.Resources.Error_NoExportProviderSelected, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            DialogResult = true;
            Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Dragging starts only from the root grid or the window itself, and never from its
            // input controls.
            if ((e.Source as Grid)?.Name == "layoutRoot") DragMove();
            else if ((e.Source as Window)?.Name == "this") DragMove();
        }

        #endregion
    }
}
