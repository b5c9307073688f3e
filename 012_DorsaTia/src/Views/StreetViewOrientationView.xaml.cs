/*
 * Tells the street view orientation view model when the user is dragging the angle slider.
 * IsSliderDragging is set to true when a thumb drag starts and false when it completes, and the
 * typed data context casts the base property directly.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    public partial class StreetViewOrientationView : UserControl
    {
        public new StreetViewOrientationViewModel DataContext
        {
            get => (StreetViewOrientationViewModel)base.DataContext;
            set
            {
                base.DataContext = value;
            }
        }

        public StreetViewOrientationView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// With no view model attached the drag is ignored, so a completed drag later also changes
        /// nothing.
        /// </summary>
        private void sliderStreetViewAngle_DragStarted(object sender, DragStartedEventArgs e)
        {
            if (DataContext != null)
            {
                DataContext.IsSliderDragging = true;
            }
        }

        private void sliderStreetViewAngle_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (DataContext != null)
            {
                DataContext.IsSliderDragging = false;
            }
        }
    }
}
