/*
 * User control exposing its data context typed as PhotoPopupViewModel; the getter casts, so a data
 * context of another non-null type throws.
 */
using System.Windows.Controls;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    public partial class PhotoPopupView : UserControl
    {
        public PhotoPopupViewModel DataContext
        {
            get => (PhotoPopupViewModel)base.DataContext;
            set => base.DataContext = value;
        }

        public PhotoPopupView()
        {
            InitializeComponent();
        }
    }
}
