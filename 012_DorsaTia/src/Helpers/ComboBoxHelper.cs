/*
 * Mouse-wheel handler that moves a ComboBox selection by one item per event: wheel down selects
 * the next item and wheel up the previous, stopping at either end.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace DorsaTia.Helpers
{
    public class ComboBoxHelper
    {
        public static void ScrollToNearestItem(object sender, MouseWheelEventArgs e)
        {
            if (sender is ComboBox comboBox && comboBox.HasItems)
            {
                // With nothing selected (index -1), wheel down selects the first item.
                if (e.Delta < 0 && comboBox.SelectedIndex < comboBox.Items.Count - 1)
                {
                    comboBox.SelectedIndex++;
                }
                else if (e.Delta > 0 && comboBox.SelectedIndex > 0)
                {
                    comboBox.SelectedIndex--;
                }
            }
        }

    }
}
