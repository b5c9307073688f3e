/*
 * Code-behind for a user control that only loads its XAML.
 */
using System.Windows.Controls;

namespace DorsaTia.Views {
    public partial class ImageSwiperView : UserControl {

        public ImageSwiperView() {
			InitializeComponent();
        }

    }
}
