/*
 * Code-behind for the colour picker view; it only loads its markup and exposes its data context as
 * a ColorPickerViewModel.
 */
using System.Windows.Controls;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic for ColorPickerView.xaml
    /// </summary>
    public partial class ColorPickerView
    {
        /// <summary>
        /// The cast gives null when no context is set, but throws if a context of another type is
        /// set.
        /// </summary>
        public ColorPickerViewModel? DataContext { get => (ColorPickerViewModel?)base.DataContext; set => base.DataContext = value; }

        public ColorPickerView()
        {
            InitializeComponent();
        }
    }
}
