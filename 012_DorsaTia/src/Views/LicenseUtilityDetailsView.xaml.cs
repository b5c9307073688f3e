/*
 * Code-behind for a view that exposes two string dependency properties, LicenseDetails and
 * UserDetails, which XAML bindings or a parent can set; the constructor only loads the markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorsaTia.Views
{
    public partial class LicenseUtilityDetailsView
    {
        #region DependencyProperties

        #region LicenseDetails

        public string LicenseDetails
        {
            get => (string)GetValue(LicenseDetailsProperty);
            set => SetValue(LicenseDetailsProperty, value);
        }

        /// <summary>
        /// Registered with a null default, so the text stays null until something sets or binds it;
        /// the CLR wrapper only forwards to GetValue and SetValue, so bindings that bypass it still
        /// work.
        /// </summary>
        public static readonly DependencyProperty LicenseDetailsProperty = DependencyProperty.Register(nameof(LicenseDetails), typeof(string),
            typeof(LicenseUtilityDetailsView), new PropertyMetadata(null));

        #endregion

        #region UserDetails

        public string UserDetails
        {
            get => (string)GetValue(UserDetailsProperty);
            set => SetValue(UserDetailsProperty, value);
        }

        public static readonly DependencyProperty UserDetailsProperty = DependencyProperty.Register(nameof(UserDetails), typeof(string),
            typeof(LicenseUtilityDetailsView), new PropertyMetadata(null));
        #endregion

        #endregion
        #region Constructor

        public LicenseUtilityDetailsView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
