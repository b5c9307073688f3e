#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;

using LineChartControl.Extensions;
using LineChartControl.ViewModels;

using GalaSoft.MvvmLight.Messaging;

using DorsaTia.Common.Messages;
#endregion

namespace LineChartControl 
{
    /// <summary>
    ///   Generic line chart control
    /// </summary>
    public partial class LineChart
    {
        #region Dependency-Properties

        /// <summary>
        ///   Gets or sets whether the data points are drawn.
        /// </summary>
        public bool ShowPoints 
        {
            get { return (bool)GetValue(ShowPointsProperty); }
            set { SetValue(ShowPointsProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ShowPoints.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ShowPointsProperty =
            DependencyProperty.Register("ShowPoints", typeof(bool), typeof(LineChart), new PropertyMetadata(true));

        /// <summary>
        ///   Gets or sets whether consecutive points are connected by lines.
        /// </summary>
        public bool ShowLines 
        {
            get { return (bool)GetValue(ShowLinesProperty); }
            set { SetValue(ShowLinesProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ShowLines.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ShowLinesProperty =
            DependencyProperty.Register("ShowLines", typeof(bool), typeof(LineChart), new PropertyMetadata(false));

        /// <summary>
        ///   Gets or sets the thickness of the connecting lines.
        /// </summary>
        public int LineThickness 
        {
            get { return (int)GetValue(LineThicknessProperty); }
            set { SetValue(LineThicknessProperty, value); }
        }

        // Using a DependencyProperty as the backing store for LineThickness.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty LineThicknessProperty =
            DependencyProperty.Register("LineThickness", typeof(int), typeof(LineChart), new PropertyMetadata(1));

        /// <summary>
        ///   Gets or sets the thickness of the average line.
        /// </summary>
        public int AverageLineThickness 
        {
            get { return (int)GetValue(AverageLineThicknessProperty); }
            set { SetValue(AverageLineThicknessProperty, value); }
        }

        // Using a DependencyProperty as the backing store for AverageLineThickness.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty AverageLineThicknessProperty =
            DependencyProperty.Register("AverageLineThickness", typeof(int), typeof(LineChart), new PropertyMetadata(3));

        /// <summary>
        ///   Gets or sets the diameter of the data points.
        /// </summary>
        public int PointDiameter 
        {
            get { return (int)GetValue(PointDiameterProperty); }
            set { SetValue(PointDiameterProperty, value); }
        }

        // Using a DependencyProperty as the backing store for PointDiameter.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty PointDiameterProperty =
            DependencyProperty.Register("PointDiameter", typeof(int), typeof(LineChart), new PropertyMetadata(3));

        /// <summary>
        ///   Gets or sets the stroke thickness of the data points.
        /// </summary>
        public int PointThickness 
        {
            get { return (int)GetValue(PointThicknessProperty); }
            set { SetValue(PointThicknessProperty, value); }
        }

        // Using a DependencyProperty as the backing store for PointThickness.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty PointThicknessProperty =
            DependencyProperty.Register("PointThickness", typeof(int), typeof(LineChart), new PropertyMetadata(2));

        /// <summary>
        ///   Gets or sets the brush of the connecting lines.
        /// </summary>
        public SolidColorBrush LineColor 
        {
            get { return (SolidColorBrush)GetValue(LineColorProperty); }
            set { SetValue(LineColorProperty, value); }
        }

        // Using a DependencyProperty as the backing store for LineColor.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty LineColorProperty =
            DependencyProperty.Register("LineColor", typeof(SolidColorBrush), typeof(LineChart), new PropertyMetadata(Brushes.Gray));

        /// <summary>
        ///   Gets or sets the brush of the average line.
        /// </summary>
        public SolidColorBrush AverageLineColor 
        {
            get { return (SolidColorBrush)GetValue(AverageLineColorProperty); }
            set { SetValue(AverageLineColorProperty, value); }
        }

        // Using a DependencyProperty as the backing store for AverageLineColor.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty AverageLineColorProperty =
            DependencyProperty.Register("AverageLineColor", typeof(SolidColorBrush), typeof(LineChart), new PropertyMetadata(Brushes.Orange));

        /// <summary>
        ///   Gets or sets the brush of the data points.
        /// </summary>
        public SolidColorBrush PointColor 
        {
            get { return (SolidColorBrush)GetValue(PointColorProperty); }
            set { SetValue(PointColorProperty, value); }
        }

        // Using a DependencyProperty as the backing store for PointColor.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty PointColorProperty =
            DependencyProperty.Register("PointColor", typeof(SolidColorBrush), typeof(LineChart), new PropertyMetadata(Brushes.DarkBlue));

        /// <summary>
        ///   Gets or sets the brush of the axis labels.
        /// </summary>
        public SolidColorBrush TextColor 
        {
            get { return (SolidColorBrush)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        // Using a DependencyProperty as the backing store for TextColor.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TextColorProperty =
            DependencyProperty.Register("TextColor", typeof(SolidColorBrush), typeof(LineChart), new PropertyMetadata(Brushes.LightGray));
        
        /// <summary>
        ///   Gets or sets whether the average line is drawn.
        /// </summary>
        public bool ShowAverageLine 
        {
            get { return (bool)GetValue(ShowAverageLineProperty); }
            set { SetValue(ShowAverageLineProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ShowAverageLine.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ShowAverageLineProperty =
            DependencyProperty.Register("ShowAverageLine", typeof(bool), typeof(LineChart), new PropertyMetadata(false));

        /// <summary>
        ///   Gets or sets the watermark text.
        /// </summary>
        public string WatermarkText
        {
            get { return (string)GetValue(WatermarkTextProperty); }
            set { SetValue(WatermarkTextProperty, value); }
        }

        public static readonly DependencyProperty WatermarkTextProperty =
            DependencyProperty.Register("WatermarkText", typeof(string), typeof(LineChart), new PropertyMetadata(null));

        #endregion

        // typed view model
        public new LineChartViewModel DataContext
        {
            get { return (LineChartViewModel)base.DataContext; }
            set { base.DataContext = value; }
        }

        #region Methods
        public LineChart()
        {
            this.InitializeComponent();
            drawingCanvas.MouseMove += DrawingCanvas_MouseMove;
            drawingCanvas.MouseLeave += DrawingCanvas_MouseLeave;
            drawingCanvas.MouseLeftButtonDown += DrawingCanvas_MouseLeftButtonDown;
        }

        /// <summary>
        /// On Data Context changed
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext == null) return;
            // The handler is removed before it is added, so a repeated change to the same view
            // model does not subscribe twice.
            DataContext.PropertyChanged -= DataContext_PropertyChanged;
            DataContext.PropertyChanged += DataContext_PropertyChanged;
            // Gives the view model a reference back to this control.
            DataContext.View = this;
            RefreshView();
        }

        private int hoverIndex = -1;     // currently hovered point index (-1 = none)
        private double dataXMin;         // data minimum X
        private double dataXMax = 1;     // data maximum X
        private double dataYMin;         // data minimum Y
        private double dataYMax = 1;     // data maximum Y
        private double scaleX = 1;       // canvas width per data unit
        private double scaleY = 1;       // canvas height per data unit

        /// <summary>
        /// Mouse move handler – finds nearest data point and shows info box
        /// </summary>
        private void DrawingCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (DataContext == null || DataContext.Points == null || !this.DataContext.Points.Any()) return;

            Point pos = e.GetPosition(drawingCanvas);

            // Compute scaling factors
            double scaleXLocal = scaleX; // fallback to field scale if layout not ready
            double scaleYLocal = scaleY;
            // The scale is recomputed from the current canvas size when both the size and the data
            // span are positive. Otherwise the scale stored by the last RefreshView is used.
            if (drawingCanvas.ActualWidth > 0 && (dataXMax - dataXMin) > 0)
                scaleXLocal = drawingCanvas.ActualWidth / (dataXMax - dataXMin);
            if (drawingCanvas.ActualHeight > 0 && (dataYMax - dataYMin) > 0)
                scaleYLocal = drawingCanvas.ActualHeight / (dataYMax - dataYMin);

            // Convert mouse X to data X
            double targetX = pos.X / scaleXLocal + dataXMin;

            // Get sorted points once
            var sorted = this.DataContext.Points
                             .Where(p => p.X.IsValid() && p.Y.IsValid())
                             .OrderBy(p => p.X)
                             .ToList();
            if (sorted == null || sorted.Count == 0) return;

            // The list is sorted by X above, which is the precondition for the binary search.
            int nearestIndex = FindNearestIndexByX(sorted, targetX);
            if (nearestIndex < 0) return; // shouldn't happen

            Point nearest = sorted[nearestIndex];

            // compute canvas coords for the nearest point
            double px = (nearest.X - dataXMin) * scaleXLocal;
            // Canvas Y grows downward, so the value is flipped against the canvas height to put
            // the smallest Y at the bottom.
            double py = drawingCanvas.ActualHeight - (nearest.Y - dataYMin) * scaleYLocal;

            // draw hover line in overlay canvas
            var overlay = this.overlayCanvas ?? drawingCanvas;
            hoverLine.Visibility = Visibility.Visible;
            hoverLine.X1 = px;
            hoverLine.X2 = px;
            hoverLine.Y1 = 0;
            hoverLine.Y2 = overlay.ActualHeight;

            // draw hover ellipse in overlay canvas
            hoverEllipse.Visibility = Visibility.Visible;
            Canvas.SetLeft(hoverEllipse, px - hoverEllipse.Width / 2);
            Canvas.SetTop(hoverEllipse, py - hoverEllipse.Height / 2);

            // prepare information text
            string info = string.Format(CultureInfo.CurrentCulture, "{0:0.00} {1}  •  {2:0} {3}", nearest.X, this.DataContext.UnitX, nearest.Y, this.DataContext.UnitY);
            hoverLabel.Text = info;

            // determine desired label position
            if (this.hoverLabelBorder.Visibility != Visibility.Visible)
            {
                this.hoverLabelBorder.Visibility = Visibility.Visible;
                this.hoverLabelBorder.UpdateLayout();
            }

            // The label is placed 8 px right of the point and vertically centred on it.
            double labelX = px + 8;
            double labelY = py - hoverLabelBorder.ActualHeight / 2;

            // ensure we have measured the label's size
            if (double.IsNaN(hoverLabelBorder.ActualWidth) || hoverLabelBorder.ActualWidth == 0)
            {
                hoverLabelBorder.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            }

            double overlayWidth = overlay.ActualWidth;
            double overlayHeight = overlay.ActualHeight;

            // If the label would run past the right edge it moves to the left of the point. It is
            // then clamped so it never starts left of 0 or above 0, and its bottom edge never
            // passes the overlay height.
            if (labelX + hoverLabelBorder.ActualWidth > overlayWidth)
            {
                labelX = px - 8 - hoverLabelBorder.ActualWidth; // flip to left
            }
            if (labelX < 0) labelX = 0; // clamp
            if (labelY < 0) labelY = 0;
            if (labelY + hoverLabelBorder.ActualHeight > overlayHeight) labelY = overlayHeight - hoverLabelBorder.ActualHeight;

            Canvas.SetLeft(hoverLabelBorder, labelX);
            Canvas.SetTop(hoverLabelBorder, labelY);
            hoverLabelBorder.Visibility = Visibility.Visible;

            // keep flags/indices for the click handler
            isHoverActive = true;
            hoverIndex = nearestIndex;
         }

        // hover state helpers
        private bool isHoverActive = false;

        /// <summary>
        /// Mouse leave handler – hides hover elements
        /// </summary>
        private void DrawingCanvas_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.hoverLine != null) this.hoverLine.Visibility = Visibility.Collapsed;
            if (this.hoverEllipse != null) this.hoverEllipse.Visibility = Visibility.Collapsed;
            if (this.hoverLabelBorder != null) this.hoverLabelBorder.Visibility = Visibility.Collapsed;
            isHoverActive = false;
            hoverIndex = -1;
        }

        /// <summary>
        /// On Mouse Left Button down
        /// </summary>
        private void DrawingCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A click without a preceding hover, or after the pointer has left the canvas,
            // broadcasts nothing.
            if (!isHoverActive) return;
            if (hoverIndex < 0) return;

            if (this.DataContext == null || this.DataContext.Points == null) return;

            var sorted = this.DataContext.Points.Where(p => p.X.IsValid() && p.Y.IsValid()).OrderBy(p => p.X).ToList();
            if (sorted == null || sorted.Count == 0) return;

            // The point list may have changed since the hover, so the stored index is checked
            // again against the current filtered count.
            if (hoverIndex < 0 || hoverIndex >= sorted.Count) return;

            // Broadcast the selected index together with the total number of points
            try
            {
                // The message pairs the hovered index with the number of points in the view model,
                // so receivers can map the position onto their own sequence.
                int totalPoints = this.DataContext.Points.Count;
                var msg = new ElevationProfileCurrentIndexChangedMessage(totalPoints, hoverIndex);
                // Any exception thrown by Send or by a recipient is swallowed, so a failing
                // listener never propagates out of the mouse handler.
                Messenger.Default.Send(msg);
            }
            catch (Exception)
            {
                // ignore
            }
        }

        /// <summary>
        /// Finds the index of the nearest X in a sorted point list using binary search with midpoint comparison.
        /// If the exact target is found, returns its index; otherwise, returns the closer of the two neighboring indices.
        /// </summary>
        private int FindNearestIndexByX(IList<Point> sortedPoints, double targetX)
        {
            // An empty list gives hi = -1, so the loop is skipped and the hi < 0 check returns 0.
            // Callers check for an empty list before calling.
            if (sortedPoints == null) return -1;
            int lo = 0;
            int hi = sortedPoints.Count - 1;
            // Standard binary search. When no exact match is found the loop ends with hi == lo -
            // 1, leaving the target between sortedPoints[hi] and sortedPoints[lo].
            while (lo <= hi)
            {
                int mid = (lo + hi) / 2;
                double midX = sortedPoints[mid].X;
                if (midX == targetX) return mid;
                if (midX < targetX)
                {
                    lo = mid + 1;
                }
                else
                {
                    hi = mid - 1;
                }
            }
            // When exact match not found, choose the closer neighbour
            if (lo >= sortedPoints.Count) return sortedPoints.Count - 1;
            if (hi < 0) return 0;
            double dxLo = Math.Abs(sortedPoints[lo].X - targetX);
            double dxHi = Math.Abs(sortedPoints[hi].X - targetX);
            // On a tie the lower index hi wins. For example, with X values 2 and 4 and a target of
            // 3, index hi (X = 2) is returned.
            return (dxLo < dxHi) ? lo : hi;
        }

        /// <summary>
        /// Data Context changed
        /// </summary>
        private void DataContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change notification for the Points property triggers a redraw. Replacing the
            // contents of the existing collection raises no such notification here.
            if (e.PropertyName == "Points") RefreshView();
        }

        /// <summary>
        /// Called when [size changed].
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            RefreshView();
        }

        /// <summary>
        /// Graph points
        /// </summary>
        private void RefreshView()
        {
            if (this.drawingCanvas == null) return;
            // The canvas is cleared before the early returns, so a null or empty point set leaves
            // an empty chart rather than stale shapes.
            this.drawingCanvas.Children.Clear();

            if (this.DataContext == null) return;
            if (this.DataContext.Points == null) return;
            if (!this.DataContext.Points.Any()) return;

            // Points with an invalid X or Y are dropped and the rest sorted by X. The same filter
            // and order are repeated in the mouse handlers, so hoverIndex refers to a position in
            // this filtered, sorted list.
            List<Point> points = this.DataContext.Points.Where(p => p.X.IsValid() && p.Y.IsValid()).OrderBy(p => p.X).ToList();
            if (!points.Any()) return;

            // These extents are kept in fields because the hover and click handlers map between
            // canvas pixels and data values with them after drawing has finished.
            dataXMin = points.Min(p => p.X);
            dataXMax = points.Max(p => p.X);
            dataYMin = points.Min(p => p.Y);
            dataYMax = points.Max(p => p.Y);

            // A single distinct X or Y value would give a zero range and a division by zero in the
            // scale below, so the range falls back to 1. With all Y equal to 250, the points sit
            // on the bottom edge instead of producing infinite coordinates.
            double rangeX = dataXMax - dataXMin; if (rangeX == 0) rangeX = 1;
            double rangeY = dataYMax - dataYMin; if (rangeY == 0) rangeY = 1;
            
            double canvasWidth = this.drawingCanvas.ActualWidth;
            double canvasHeight = this.drawingCanvas.ActualHeight;
            
            // Before the first layout pass ActualWidth and ActualHeight are 0. Falling back to 1
            // keeps the scales finite, and OnSizeChanged redraws once real sizes are known.
            if (canvasWidth <= 0) canvasWidth = 1;
            if (canvasHeight <= 0) canvasHeight = 1;
            
            scaleX = canvasWidth / rangeX;
            scaleY = canvasHeight / rangeY;

            // draw grid lines
            for (int i = 0; i <= 100; i+=10)
            {
                var horizontalLine = new Line { Stroke = Brushes.Gray, StrokeThickness = 1, X1 = 0, X2 = canvasWidth, Y1 = canvasHeight - canvasHeight / 100 * i, Y2 = canvasHeight - canvasHeight / 100 * i, SnapsToDevicePixels = true };
                this.drawingCanvas.Children.Add(horizontalLine);
                var verticalLine = new Line { Stroke = Brushes.LightGray, StrokeThickness = 1, Y1 = canvasHeight, Y2 = 0, X1 = canvasWidth - canvasWidth / 100 * i, X2 = canvasWidth - canvasWidth / 100 * i, SnapsToDevicePixels = true };
                this.drawingCanvas.Children.Add(verticalLine);
            }

            // draw labels on the axes, 11 labels for X and Y with units
            // Draw X axis labels dynamically along the bottom
            for (int i = 0; i <= 10; i++)
            {
                // Eleven labels span the data range evenly. For example, with X from 0 to 20 they
                // read 0, 2, 4 … 20.
                double xValue = dataXMin + (rangeX / 10) * i;
                string valStr = Math.Round(xValue, 2, MidpointRounding.AwayFromZero).ToString("0.##", CultureInfo.CurrentCulture);
                string xText = string.Format(CultureInfo.CurrentCulture, "{0} {1}", valStr, this.DataContext.UnitX);
                var lbl = new TextBlock { Text = xText, Foreground = TextColor ?? Brushes.LightGray, FontSize = 12 };
                // Position label at calculated X pixel position below the bottom edge
                double x = (xValue - dataXMin) * scaleX;
                // ActualWidth is still 0 for a label that has not been laid out yet, so this first
                // position is replaced after the explicit Measure below.
                Canvas.SetLeft(lbl, x - lbl.ActualWidth / 2);
                Canvas.SetTop(lbl, canvasHeight + 2);
                // Update label position after measuring
                lbl.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                var labelWidth = lbl.DesiredSize.Width;
                // The label is centred on its tick, but clamped so it never starts left of 0 or
                // ends past the canvas width.
                Canvas.SetLeft(lbl, Math.Max(0, Math.Min(canvasWidth - labelWidth, x - labelWidth / 2)));
                this.drawingCanvas.Children.Add(lbl);
            }

            // Draw Y axis labels dynamically along the left
            for (int i = 0; i <= 10; i++)
            {
                double yValue = dataYMin + (rangeY / 10) * i;
                string valStr = Math.Round(yValue, 0, MidpointRounding.AwayFromZero).ToString("0", CultureInfo.CurrentCulture);
                string yText = string.Format(CultureInfo.CurrentCulture, "{0} {1}", valStr, this.DataContext.UnitY);
                var lbl = new TextBlock { Text = yText, Foreground = TextColor ?? Brushes.LightGray, FontSize = 12 };
                lbl.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                var labelHeight = lbl.DesiredSize.Height;
                var y = canvasHeight - (yValue - dataYMin) * scaleY;
                // Position label at left edge with small padding
                Canvas.SetLeft(lbl, -15 - lbl.DesiredSize.Width);
                // The label is centred on its value, but clamped so the first and last labels stay
                // inside the plot height.
                Canvas.SetTop(lbl, Math.Max(0, Math.Min(canvasHeight - labelHeight, y - labelHeight / 2)));
                this.drawingCanvas.Children.Add(lbl);
            }
          
            // draw points
            if (this.ShowPoints)
            {
                int i = 0;
                foreach (Point p in points)
                {
                    double x = (p.X - dataXMin) * scaleX;
                    double y = canvasHeight - (p.Y - dataYMin) * scaleY;
                    var point = new Ellipse { Width = PointDiameter, Height = PointDiameter, Stroke = PointColor ?? Brushes.DarkBlue, StrokeThickness = PointThickness, Fill = PointColor ?? Brushes.DarkBlue };
                    Canvas.SetLeft(point, x - PointDiameter / 2d);
                    Canvas.SetTop(point, y - PointDiameter / 2d);
                    this.drawingCanvas.Children.Add(point);
                    i++;
                }
            }

            // draw lines
            if (this.ShowLines)
            {
                for (int i = 0; i < points.Count - 1; i++)
                {
                    var p = points[i];
                    var p2 = points[i + 1];
                    double x1 = (p.X - dataXMin) * scaleX;
                    double y1 = canvasHeight - (p.Y - dataYMin) * scaleY;
                    double x2 = (p2.X - dataXMin) * scaleX;
                    double y2 = canvasHeight - (p2.Y - dataYMin) * scaleY;
                    var line = new Line { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2, StrokeThickness = LineThickness, Stroke = (LineColor ?? Brushes.Gray), SnapsToDevicePixels = true };
                    this.drawingCanvas.Children.Add(line);
                }
            }

            // The smoothed line is drawn only when the view model holds at least 100 points. The
            // count is taken before filtering, so points holds fewer if any were invalid.
            if (ShowAverageLine && this.DataContext.Points.Count >= 100)
            {
                var originalPoints = points.ToList();
                // Each group holds about 1% of the points but at least 2. For example, 1000 points
                // give groups of 10 and 100 averaged vertices, while 150 points give groups of 2
                // and 75 vertices.
                var rangeSize = Math.Max(2, originalPoints.Count / 100);
                var rangePoints = GetRanges(originalPoints, rangeSize);

                List<Point> averagePoints = new List<Point>();
                foreach (var r in rangePoints)
                {
                    var xS = r.Select(p => p.X).Sum();
                    var yA = r.Select(p => p.Y).Average();
                    // Each vertex is the mean X and mean Y of its group. Because the input is
                    // sorted by X, the vertices stay in X order.
                    averagePoints.Add(new Point(xS / r.Count, yA));
                }

                // A single group would yield one vertex, which cannot form a segment.
                if (averagePoints.Count >= 2)
                {
                    for (int i = 0; i < averagePoints.Count - 1; i++)
                    {
                        var p = averagePoints[i];
                        var p2 = averagePoints[i + 1];
                        double x1 = (p.X - dataXMin) * scaleX;
                        double y1 = canvasHeight - (p.Y - dataYMin) * scaleY;
                        double x2 = (p2.X - dataXMin) * scaleX;
                        double y2 = canvasHeight - (p2.Y - dataYMin) * scaleY;
                        var line = new Line { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2, StrokeThickness = AverageLineThickness, Stroke = (AverageLineColor ?? Brushes.Orange), SnapsToDevicePixels = true };
                        this.drawingCanvas.Children.Add(line);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the ranges.
        /// </summary>
        private List<List<Point>> GetRanges(List<Point> points, int rangeSize)
        {
            List<List<Point>> result = new List<List<Point>>();
            int total = points.Count;
            // A group size larger than the list is reduced to the whole list, and the final group
            // takes whatever remains. For example, 7 points in groups of 3 give sizes 3, 3 and 1.
            if (rangeSize > total) rangeSize = total;
            int index = 0;
            // A non-positive size or an empty list returns an empty result instead of looping
            // forever.
            while (rangeSize > 0 && index < total)
            {
                if (index + rangeSize > total) rangeSize = total - index;
                result.Add(points.GetRange(index, rangeSize).ToList());
                index += rangeSize;
            }
            return result;
        }
        #endregion
    }
}
