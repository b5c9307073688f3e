/*
 * User control that only loads its XAML-defined content and carries no logic.
 */
using System.Windows.Controls;

namespace DorsaTia.Views
{
    public partial class NotificationPanel : UserControl
    {
        public NotificationPanel()
        {
            InitializeComponent();
        }
    }
}
