/*
 * Loads the watermark view's XAML and exposes its data context typed as WatermarkViewModel, cast
 * directly from the base property so another type throws when read.
 */
using System.Windows.Controls;
using System.Windows.Markup;
using DorsaTia.Managers;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic for WatermarkView.xaml
    /// </summary>
    public partial class WatermarkView : UserControl
    {
        public new WatermarkViewModel DataContext
        {
            get => (WatermarkViewModel)base.DataContext;
            set { base.DataContext = value; }
        }

        public WatermarkView()
        {
            InitializeComponent();
        }
    }
}
