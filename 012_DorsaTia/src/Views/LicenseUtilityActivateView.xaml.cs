/*
 * User control code-behind whose constructor only loads the XAML-defined component tree.
 */
using System.Windows.Controls;

namespace DorsaTia.Views
{
    public partial class LicenseUtilityActivateView : UserControl
    {
        public LicenseUtilityActivateView()
        {
            InitializeComponent();
        }

    }
}
