/*
 * Code-behind whose constructor only initializes the component.
 */
using System.Windows.Controls;

namespace DorsaTia.Views
{
    public partial class SpeedInfoView : UserControl
    {
        public SpeedInfoView()
        {
            this.InitializeComponent();
        }
    }
}
