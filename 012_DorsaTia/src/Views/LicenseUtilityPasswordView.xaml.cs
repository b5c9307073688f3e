/*
 * Code-behind for a user control; the constructor only calls the generated InitializeComponent.
 */
using System.Windows.Controls;

namespace DorsaTia.Views
{
    public partial class LicenseUtilityPasswordView : UserControl
    {
        public LicenseUtilityPasswordView()
        {
            InitializeComponent();
        }

    }
}
