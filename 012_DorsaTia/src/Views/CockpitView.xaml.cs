/*
 * User control for the cockpit layout whose code-behind only loads its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaktionslogik für CockpitView.xaml
    /// </summary>
    public partial class CockpitView : UserControl
    {

        public CockpitView()
        {
            InitializeComponent();
        }
    }
}
