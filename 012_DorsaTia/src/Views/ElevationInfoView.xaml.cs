/*
 * Code-behind for a view whose DataContext property is retyped as ElevationInfoViewModel; the
 * getter casts the base value, so null stays null.
 */
using System.Windows.Controls;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    public partial class ElevationInfoView : UserControl
    {
        public new ElevationInfoViewModel DataContext
        {
            get { return (ElevationInfoViewModel)base.DataContext; }
            set { base.DataContext = value; }
        }

        public ElevationInfoView()
        {
            this.InitializeComponent();
        }
    }
}
