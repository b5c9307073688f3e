/*
 * Relays the start and end of a drag inside the elevation profile to the inspector view model
 * through its IsDragActionActive flag, tracing each event.
 */
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DorsaTia.ViewModels;

namespace DorsaTia.Views {

    /// <summary>
    /// Interaction logic for InspectorElevationProfileView.xaml
    /// </summary>
    public partial class InspectorElevationProfileView : UserControl {

        public new InspectorDialogViewModel DataContext {
			get { return (InspectorDialogViewModel)base.DataContext; }
			set { base.DataContext = value; }
		}

		public InspectorElevationProfileView() {
			InitializeComponent();
		}

        private void OnDragStarted(object sender, DragStartedEventArgs e) {
            Trace.WriteLine("OnDragStarted");
            // The flag stays true for the whole drag and is reset in OnDragCompleted; both
            // handlers need the view model set as data context.
            DataContext.IsDragActionActive = true;
        }

        private void OnDragCompleted(object sender, DragCompletedEventArgs e) {
            Trace.WriteLine("OnDragCompleted");
            DataContext.IsDragActionActive = false;
        }
    }
}
