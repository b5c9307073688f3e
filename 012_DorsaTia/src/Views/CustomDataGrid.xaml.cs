/*
 * Extends DataGrid so that every selection change writes the grid's current multi-selection into
 * the SelectedItemsList dependency property, which a binding can read in order to see all selected
 * rows.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace DorsaTia.Views
{
    public class CustomDataGrid : DataGrid
    {
        public static readonly DependencyProperty SelectedItemsListProperty = DependencyProperty.Register("SelectedItemsList", typeof(IList), typeof(CustomDataGrid), new PropertyMetadata(default(IList)));

        public CustomDataGrid()
        {
            this.SelectionChanged += CustomDataGrid_SelectionChanged;
        }

        private void CustomDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
			// Runs on each selection change. Until the first change, SelectedItemsList keeps its
			// registered default of null.
			SelectedItemsList = this.SelectedItems;
        }

		public IList SelectedItemsList
		{
			get
			{
				return (IList)GetValue(SelectedItemsListProperty);
			}
			set
			{
				SetValue(SelectedItemsListProperty, value);
			}
		}


	}
}
