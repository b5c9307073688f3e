/*
 * Code-behind for a search result item that loads its markup and hides the inherited DataContext
 * behind one typed as POIPowerSearchResultItemViewModel.
 */
using System.Windows.Controls;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic for POIPowerSearchResultItemView.xaml
    /// </summary>
    public partial class POIPowerSearchResultItemView : UserControl
    {
        /// <summary>
        /// A direct cast, so reading it while the data context holds another type throws.
        /// </summary>
        public new POIPowerSearchResultItemViewModel DataContext
        {
            get { return (POIPowerSearchResultItemViewModel)base.DataContext; }
            set { base.DataContext = value; }
        }

        public POIPowerSearchResultItemView()
        {
            InitializeComponent();
        }
    }
}
