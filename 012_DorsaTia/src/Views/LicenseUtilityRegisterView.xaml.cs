/*
 * Its constructor does nothing beyond loading the user control's XAML markup.
 */
using System.Windows.Controls;

namespace DorsaTia.Views
{
    public partial class LicenseUtilityRegisterView : UserControl
    {
        public LicenseUtilityRegisterView()
        {
            InitializeComponent();
        }

    }
}
