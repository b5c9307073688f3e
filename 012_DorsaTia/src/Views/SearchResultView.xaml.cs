/*
 * Hosts the search result dialog view. The Loaded handler is empty.
 */
using System.Windows;
using System.Windows.Controls;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic for SearchResultView.xaml
    /// </summary>
    public partial class SearchResultView : UserControl
    {
        /// <summary>
        /// Hides the inherited DataContext with a directly cast typed getter, so a context of
        /// another type throws InvalidCastException when read here.
        /// </summary>
        public new SearchResultDialogViewModel DataContext
        {
            get => (SearchResultDialogViewModel)base.DataContext;
            set
            {
                base.DataContext = value;
            }
        }

        public SearchResultView()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
