/*
 * Shows a horizontal surface bar backed by its own SurfaceBarViewModel, which is also its
 * DataContext. Setting SurfacePoints reloads the view model, and the bar's current width is
 * applied immediately or on the next size change. Mouse movement maps the cursor's x position to a
 * segment and to a point index, moves the hover marker, dot and label, and raises SurfaceHovered.
 * A left click then sends that index with the total point count through the MVVM Light messenger.
 * hoverIndex and maxIndex carry state from mouse moves to clicks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorsaTia.Common.Messages;
using DorsaTia.Controls.Models;
using DorsaTia.Controls.ViewModels;
using GalaSoft.MvvmLight.Messaging;

namespace DorsaTia.Controls.Views
{
    public partial class SurfaceBarControl : UserControl
    {
        public SurfaceBarViewModel ViewModel { get; } = new SurfaceBarViewModel();

        public static readonly DependencyProperty SurfacePointsProperty =
            DependencyProperty.Register(nameof(SurfacePoints), typeof(IList<SurfacePoint>),
            typeof(SurfaceBarControl), new PropertyMetadata(null, OnSurfacePointsChanged));

        public IList<SurfacePoint> SurfacePoints
        {
            get => (IList<SurfacePoint>)GetValue(SurfacePointsProperty);
            set => SetValue(SurfacePointsProperty, value);
        }

        

        private static void OnSurfacePointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (SurfaceBarControl)d;
            var list = e.NewValue as IList<SurfacePoint>;

            // The loading flag is true exactly when no list is bound; a null list also makes Load
            // clear the segments and legend.
            control.ViewModel.IsLoadingSurface = list == null;
            // ToList copies the bound list, so later changes to the caller's list do not reach the
            // view model until the property is set again.
            control.ViewModel.Load(list?.ToList());

            // Before the first layout ActualWidth is 0, so the widths are left for OnSizeChanged
            // to set.
            if (control.ActualWidth > 0)
                control.ViewModel.RecalculateWidths(control.ActualWidth);
        }

        public event EventHandler<SurfaceSegmentVisual> SurfaceHovered;

        /// <summary>
        /// -1 means no segment has been hovered yet; clicks are ignored until OnMouseMove sets both
        /// fields.
        /// </summary>
        private int hoverIndex = -1;
        private int maxIndex = -1;

        public SurfaceBarControl()
        {
            InitializeComponent();
            DataContext = ViewModel;

            SizeChanged += OnSizeChanged;
            MouseMove += OnMouseMove;
            MouseLeave += OnMouseLeave;
            MouseLeftButtonDown += OnMouseLeftButtonDown;
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            
            if (hoverIndex < 0 || maxIndex < 0)
                return;

            try
            {
                // Any exception raised while sending, including from recipients, is caught and
                // dropped, so a click never fails in this control.
                Messenger.Default.Send(
                    new ElevationProfileCurrentIndexChangedMessage(maxIndex, hoverIndex)
                );
            }
            catch (Exception)
            {
                
            }
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            var pos = e.GetPosition(this);
            double x = pos.X;
            double offset = 0;


            // The run lengths add up to the number of source points, so maxIndex is the total
            // point count, not the last valid index.
            maxIndex = ViewModel.Segments.Select(s => s.PointCount).Sum();
            foreach (var seg in ViewModel.Segments)
            {
                double start = offset;
                double end = offset + seg.Width;

                // Segments cover half-open ranges laid end to end from x = 0, so an x exactly on a
                // boundary belongs to the right-hand segment. An x past the last segment matches
                // nothing and leaves the hover state unchanged.
                if (x >= start && x < end)
                {
                    double localX = x - start;
                    double percentInSeg = seg.Width > 0 ? localX / seg.Width : 0;
                    // Position inside the segment is scaled over the index span and truncated. A
                    // segment from 2 to 6 that is 100 px wide, hovered 50 px in, gives 2 + (int)(4
                    // × 0.5) = 4; EndIndex is reached only at the segment's right edge.
                    int hoverIdx = seg.StartIndex + (int)((seg.EndIndex - seg.StartIndex) * percentInSeg);

                    // Marker
                    Canvas.SetLeft(HoverMarker, x);
                    HoverMarker.Visibility = Visibility.Visible;

                    // Dot
                    Canvas.SetLeft(HoverDot, x - HoverDot.Width / 2);
                    HoverDot.Visibility = Visibility.Visible;

                    // Label
                    HoverLabelText.Text = seg.SurfaceDisplayText;
                    // The label sits 4 px to the right of the cursor at the top of the canvas.
                    Canvas.SetLeft(HoverLabel, x + 4);
                    Canvas.SetTop(HoverLabel, 0);
                    HoverLabel.Visibility = Visibility.Visible;

                    SurfaceHovered?.Invoke(this, seg);
                    hoverIndex = hoverIdx;
                    return;
                }
                offset += seg.Width;
            }
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            HoverMarker.Visibility = Visibility.Hidden;
            HoverLabel.Visibility = Visibility.Hidden;
            HoverDot.Visibility = Visibility.Hidden;
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A zero width is skipped here; RecalculateWidths would also ignore it.
            if (e.NewSize.Width > 0)
                ViewModel.RecalculateWidths(e.NewSize.Width);
        }
    }
}
