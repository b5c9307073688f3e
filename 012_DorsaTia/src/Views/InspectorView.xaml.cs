/*
 * Typed code-behind for the inspector view that exposes its DataContext as an InspectorViewModel.
 */
using System.Windows.Controls;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic for InspectorView.xaml
    /// </summary>
    public partial class InspectorView
    {
        public InspectorView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The cast throws if a context of any other type is assigned.
        /// </summary>
        public new InspectorViewModel DataContext
        {
            get => (InspectorViewModel)base.DataContext;
            set => base.DataContext = value;
        }
    }
}
