/*
 * User control code-behind with no logic beyond the generated InitializeComponent call.
 */
using System.Windows.Controls;

namespace DorsaTia.Views
{
    public partial class LicenseUtilityCheckView : UserControl
    {
        public LicenseUtilityCheckView()
        {
            InitializeComponent();
        }

    }
}
