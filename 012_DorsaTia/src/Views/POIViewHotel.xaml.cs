/*
 * User control implementing IPOIView whose DataContext is retyped as PoiViewModel; the getter
 * casts, so a data context of another non-null type throws.
 */
using System.Windows.Controls;
using DorsaTia.Contracts;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    public partial class POIViewHotel : UserControl, IPOIView
    {
        public PoiViewModel DataContext
        {
            get => (PoiViewModel)base.DataContext;
            set => base.DataContext = value;
        }

        public POIViewHotel()
        {
            InitializeComponent();
        }
    }
}
