/*
 * Code-behind for the licence utility email credentials view; it only loads the layout defined in
 * XAML.
 */
using System.Windows.Controls;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic for LicenseUtilityEmailCredentialsView.xaml
    /// </summary>
    public partial class LicenseUtilityEmailCredentialsView
    {
        public LicenseUtilityEmailCredentialsView()
        {
            this.InitializeComponent();
        }
    }
}
