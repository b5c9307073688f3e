using System.Windows;
using System.Windows.Controls;
using DorsaTia.Contracts;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic for POINamedView.xaml
    /// </summary>
    public partial class POINamedView : UserControl, IPOIView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="POINamedView"/> class.
        /// </summary>
        public POINamedView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or set the DataContext.
        /// </summary>
        /// <value>The data context.</value>
        public new PoiViewModel DataContext
        {
            // Soft cast: yields null instead of throwing when the DataContext is not a
            // PoiViewModel.
            get { return base.DataContext as PoiViewModel; }
            set { base.DataContext = value; }
        }
    }
}
