/*
 * Code-behind for a control that loads its markup and gives typed access to a POITypesViewModel
 * data context through a casting wrapper.
 */
using System.Windows;
using System.Windows.Controls;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic for POITypesView.xaml
    /// </summary>
    public partial class POITypesView : UserControl
    {
        /// <summary>
        /// A direct cast, so reading it throws if the data context holds another type.
        /// </summary>
        public POITypesViewModel DataContext
        {
            get { return (POITypesViewModel)base.DataContext; }
            set { base.DataContext = value; }
        }

        public POITypesView()
        {
            InitializeComponent();
        }
    }
}
