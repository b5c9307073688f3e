/*
 * Code-behind for a view whose DataContext property is retyped as SharingViewModel by casting the
 * base value.
 */
using System.Windows.Controls;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    public partial class SharingView : UserControl
    {
        public new SharingViewModel DataContext
        {
            get { return (SharingViewModel)base.DataContext; }
            set { base.DataContext = value; }
        }

        public SharingView()
        {
            this.InitializeComponent();
        }
    }
}
