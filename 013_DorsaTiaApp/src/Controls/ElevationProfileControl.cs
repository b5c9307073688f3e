/*
 * Draws a distance-versus-elevation chart of an ElevationProfileViewModel's points inside a dark
 * frame: a light plot area, a percentage grid, eleven labels per axis, the profile line, and an
 * optional hover marker with a value bubble. Render and UpdateMarkerFromPointer both take the plot
 * rectangle from Zeichenbereich and map distance linearly onto its width, so a pointer position
 * maps back to the point drawn under it. The chosen point goes into MarkerIndex. MarkerIndex,
 * Profile and WatermarkText are all registered to trigger a redraw. The _hoverSichtbar flag
 * decides whether the marker is drawn at all, and changes raised by the view model itself also
 * force a redraw.
 */
using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Input;
using Avalonia.Rendering;
using System.Globalization;
using System.Linq;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Helpers;

namespace DorsaTia.App.Controls
{
    public partial class ElevationProfileControl : Control, ICustomHitTest
    {
        public ElevationProfileViewModel? Profile
        {
            get => GetValue(ProfileProperty);
            set => SetValue(ProfileProperty, value);
        }

        /// <summary>
        /// Index into Profile.Points of the marked point. It is registered with default -1, which
        /// Render, like any other out-of-range index, treats as no marker.
        /// </summary>
        public int MarkerIndex
        {
            get => GetValue(MarkerIndexProperty);
            set => SetValue(MarkerIndexProperty, value);
        }

        public string? WatermarkText
        {
            get => GetValue(WatermarkTextProperty);
            set => SetValue(WatermarkTextProperty, value);
        }

        /// <summary>
        /// Registers the three styled properties and builds the brushes and pens once, shared by
        /// all instances. AffectsRender makes any change of the three properties redraw the
        /// control.
        /// </summary>
        static ElevationProfileControl()
        {
            ProfileProperty = AvaloniaProperty.Register<ElevationProfileControl, ElevationProfileViewModel?>(nameof(Profile));
            MarkerIndexProperty = AvaloniaProperty.Register<ElevationProfileControl, int>(nameof(MarkerIndex), -1);
            WatermarkTextProperty = AvaloniaProperty.Register<ElevationProfileControl, string?>(nameof(WatermarkText));

            Grundflaeche               = Brush.Parse("#303030");
            Zeichenflaeche             = Brush.Parse("#F0F0F0");
            GitterWaagerecht           = new Pen(Brushes.Gray, 1, lineCap: PenLineCap.Flat);
            GitterSenkrecht            = new Pen(Brushes.LightGray, 1, lineCap: PenLineCap.Flat);
            Beschriftung               = Brushes.LightGray;
            Kurve                      = new Pen(Brushes.Gray, 3, lineCap: PenLineCap.Flat);
            HoverLinie                 = new Pen(Brushes.Orange, 2.2, lineCap: PenLineCap.Flat);
            HoverRand                  = new Pen(Brushes.Red, 2.2);
            HoverLabelHintergrund      = Brush.Parse("#CC000000");
            Wasserzeichen              = Brush.Parse("#808080");

            AffectsRender<ElevationProfileControl>(ProfileProperty, MarkerIndexProperty, WatermarkTextProperty);
        }

        internal static string UnitX => DorsaTia.Core.Helpers.Einheiten.DistanzEinheit;
        internal static string UnitY => DorsaTia.Core.Helpers.Einheiten.HoehenEinheit;

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);

            if (change.Property == ProfileProperty)
            {
                // Detaches from the previous view model first, so a replaced profile no longer
                // triggers redraws here. A null new value leaves the control subscribed to
                // nothing.
                if (_subscribed != null)
                {
                    _subscribed.PropertyChanged -= OnProfilePropertyChanged;
                }

                _subscribed = change.GetNewValue<ElevationProfileViewModel?>();

                if (_subscribed != null)
                {
                    _subscribed.PropertyChanged += OnProfilePropertyChanged;
                }
            }
        }

        /// <summary>
        /// Any change the view model reports, whatever property it names, redraws the whole chart.
        /// </summary>
        private void OnProfilePropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            InvalidateVisual();
        }

        /// <summary>
        /// The plot area keeps MarginLeft and MarginTop free and a fixed 50 on the right and
        /// bottom. For example, with bounds 400×200, MarginLeft 60 and MarginTop 10, it is (60, 10,
        /// 290, 140). Negative sizes are clamped to 0.
        /// </summary>
        private Rect Zeichenbereich()
        {
            var width = this.Bounds.Width - MarginLeft - 50.0;
            var height = this.Bounds.Height - MarginTop - 50.0;
            return new Rect(MarginLeft, MarginTop, Math.Max(0, width), Math.Max(0, height));
        }

        public override void Render(DrawingContext context)
        {
            base.Render(context);

            // Hintergrund außen dunkelgrau.
            context.FillRectangle(Grundflaeche, new Rect(0, 0, Bounds.Width, Bounds.Height));

            var plot = Zeichenbereich();
            // A control too small for a plot shows only the dark frame, and nothing below divides
            // by a near-zero area.
            if (plot.Width < 1 || plot.Height < 1)
                return;

            // Zeichenfläche hell.
            context.FillRectangle(Zeichenflaeche, plot);

            var typeface = new Typeface("Inter");
            var profile  = Profile;

            // With no data, the watermark text is centred in the plot, or nothing is drawn if the
            // text is empty.
            if (profile == null || profile.Points.Count == 0)
            {
                var placeholder = WatermarkText;
                if (string.IsNullOrEmpty(placeholder))
                    return;
                var wm = new FormattedText(placeholder, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Inter", weight: FontWeight.SemiBold), 32, Wasserzeichen);
                context.DrawText(wm, new Point(plot.X + (plot.Width - wm.Width) / 2, plot.Y + (plot.Height - wm.Height) / 2));
                return;
            }

            var points = profile.Points;
            var xMin = points.Min(p => p.DistanceKm);
            var xMax = points.Max(p => p.DistanceKm);
            var yMin = points.Min(p => p.ElevationM);
            var yMax = points.Max(p => p.ElevationM);

            // A zero range, as with a single point or identical values, is replaced by 1 to avoid
            // dividing by zero. All points then land on the left or bottom edge.
            var xRange = xMax - xMin; if (xRange == 0) xRange = 1;
            var yRange = yMax - yMin; if (yRange == 0) yRange = 1;

            var scaleX = plot.Width / xRange;
            var scaleY = plot.Height / yRange;

            // Gitter: horizontal und vertikal.
            for (var i = 0; i <= 100; i += 10)
            {
                // Eleven lines at 0, 10 … 100 % of the plot in each direction. Horizontal ones
                // step up from the bottom, vertical ones step left from the right edge.
                var yGrid = plot.Y + plot.Height - plot.Height / 100.0 * i;
                context.DrawLine(GitterWaagerecht, new Point(plot.X, yGrid), new Point(plot.Right, yGrid));

                var xGrid = plot.Right - plot.Width / 100.0 * i;
                context.DrawLine(GitterSenkrecht, new Point(xGrid, plot.Bottom), new Point(xGrid, plot.Y));
            }

            // Beschriftung X: 11 Marken zwischen Min und Max.
            double X(double dist) => plot.X + (dist - xMin) * scaleX;
            for (var i = 0; i <= 10; i++)
            {
                // Labels sit at eleven evenly spaced distances from xMin to xMax. Each value goes
                // through Einheiten.DistanzWert and is rounded to two decimals before formatting.
                var value = xMin + xRange / 10.0 * i;
                var converted = Math.Round(Einheiten.DistanzWert(value), 2, MidpointRounding.AwayFromZero);
                var text = converted.ToString("0.##", CultureInfo.CurrentCulture);
                var tb = new FormattedText(text + " " + UnitX, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, 12, Beschriftung);

                var xGrid = X(value);
                // Centres the label under its position but keeps it inside the plot width. The
                // first label, centred at plot.X, would start left of the plot, so it is moved to
                // start at plot.X.
                var x = Math.Max(plot.X, Math.Min(plot.Right - tb.Width, xGrid - tb.Width / 2));
                context.DrawText(tb, new Point(x, plot.Bottom + 2));
            }

            // Beschriftung Y: 10 Streifen, ganze Meter/Fuß.
            double Y(double ele) => plot.Y + plot.Height - (ele - yMin) * scaleY;
            for (var i = 0; i <= 10; i++)
            {
                var value = yMin + yRange / 10.0 * i;
                // Elevation labels go through Einheiten.HoeheWert and are rounded to whole units.
                // They are vertically centred on their value, clamped to the plot height, and
                // right-aligned 15 units left of the plot.
                var converted = Math.Round(Einheiten.HoeheWert(value), 0, MidpointRounding.AwayFromZero);
                var text = converted.ToString("0", CultureInfo.CurrentCulture);
                var tb = new FormattedText(text + " " + UnitY, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, 12, Beschriftung);

                var yGrid = Y(value);
                var y = Math.Max(plot.Y, Math.Min(plot.Bottom - tb.Height, yGrid - tb.Height / 2));
                context.DrawText(tb, new Point(plot.X - 15 - tb.Width, y));
            }

            // Profilkurve.
            if (points.Count >= 2)
            {
                var geometry = new StreamGeometry();
                using (var ctx = geometry.Open())
                {
                    // One open, unfilled polyline through the points in list order. The order is
                    // not sorted by distance, so the list order decides how the segments join.
                    ctx.BeginFigure(new Point(X(points[0].DistanceKm), Y(points[0].ElevationM)), false);
                    for (var i = 1; i < points.Count; i++)
                    {
                        ctx.LineTo(new Point(X(points[i].DistanceKm), Y(points[i].ElevationM)));
                    }
                    ctx.EndFigure(false);
                }
                context.DrawGeometry(null, Kurve, geometry);
            }

            // Hover.
            var hover = MarkerIndex;
            // The marker needs both the hover flag set by pointer movement and an index valid for
            // the current list. A stale index from a longer, earlier profile is therefore ignored.
            if (!_hoverSichtbar || hover < 0 || hover >= points.Count)
                return;

            var hp = points[hover];
            var hx = X(hp.DistanceKm);
            var hy = Y(hp.ElevationM);

            context.DrawLine(HoverLinie, new Point(hx, plot.Y), new Point(hx, plot.Bottom));
            context.DrawEllipse(Brushes.White, HoverRand, new Point(hx, hy), 6, 6);

            // The bubble shows distance with two decimals and elevation as a whole number, each
            // with its unit.
            var hoverText = string.Format(CultureInfo.CurrentCulture, "{0:0.00} {1}  •  {2:0} {3}",
                Einheiten.DistanzWert(hp.DistanceKm), UnitX,
                Einheiten.HoeheWert(hp.ElevationM), UnitY);
            var label = new FormattedText(hoverText, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, 12, Brushes.White);

            var bubbleWidth = label.Width + 12;
            var bubbleHeight = label.Height + 12;
            var offsetX = hx + 8;
            var offsetY = hy - bubbleHeight / 2;

            // The bubble is placed 8 to the right of the marker and flipped to its left if it
            // would pass the right edge. It is then clamped into the plot, so near the edges it
            // may overlap the marker.
            if (offsetX + bubbleWidth > plot.Right)
                offsetX = hx - 8 - bubbleWidth;
            if (offsetX < plot.X)
                offsetX = plot.X;
            if (offsetY < plot.Y)
                offsetY = plot.Y;
            if (offsetY + bubbleHeight > plot.Bottom)
                offsetY = plot.Bottom - bubbleHeight;

            context.DrawRectangle(HoverLabelHintergrund, null, new Rect(offsetX, offsetY, bubbleWidth, bubbleHeight), 4, 4);
            context.DrawText(label, new Point(offsetX + 6, offsetY + 6));
        }

        /// <summary>
        /// Any point within the control's bounds counts as a hit, the dark margin included. Moves
        /// there still reach UpdateMarkerFromPointer, which hides the marker.
        /// </summary>
        public bool HitTest(Point point) => new Rect(Bounds.Size).Contains(point);

        protected override void OnPointerMoved(PointerEventArgs e)
        {
            base.OnPointerMoved(e);
            UpdateMarkerFromPointer(e.GetPosition(this));
        }

        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            base.OnPointerPressed(e);
            UpdateMarkerFromPointer(e.GetPosition(this));
            // Marking the press handled keeps it from bubbling to parent controls.
            e.Handled = true;
        }

        protected override void OnPointerExited(PointerEventArgs e)
        {
            base.OnPointerExited(e);
            HoverAusblenden();
        }

        private void HoverAusblenden()
        {
            // Returns early when the marker is already hidden, avoiding needless redraws on every
            // move outside the plot.
            if (!_hoverSichtbar)
                return;
            _hoverSichtbar = false;
            InvalidateVisual();
        }

        private void UpdateMarkerFromPointer(Point position)
        {
            var profile = Profile;
            // With fewer than two points there is no curve, so no marker is offered.
            if (profile == null || profile.Points.Count < 2)
            {
                HoverAusblenden();
                return;
            }

            var plot = Zeichenbereich();
            if (plot.Width < 10 || !plot.Contains(position))
            {
                HoverAusblenden();
                return;
            }

            var points = profile.Points;
            var xMin = points.Min(p => p.DistanceKm);
            var xMax = points.Max(p => p.DistanceKm);
            var xRange = xMax - xMin; if (xRange == 0) xRange = 1;

            // This inverts the X mapping in Render. For example, with plot.X 60, width 290, xMin 0
            // and xRange 10, pointer x 205 gives distance 5.0.
            var distance = xMin + (position.X - plot.X) / plot.Width * xRange;

            var best = 0;
            var bestDiff = double.MaxValue;
            for (var i = 0; i < points.Count; i++)
            {
                // The scan finds the point nearest in distance only. The strict comparison keeps
                // the first of equally close points.
                var d = Math.Abs(points[i].DistanceKm - distance);
                if (d < bestDiff)
                {
                    bestDiff = d;
                    best = i;
                }
            }

            var newlyVisible = !_hoverSichtbar;
            _hoverSichtbar = true;

            // Setting a new index redraws through AffectsRender. If the index is unchanged but the
            // marker was hidden, no property change occurs, so the redraw is requested explicitly.
            if (best != MarkerIndex)
            {
                MarkerIndex = best;
            }
            else if (newlyVisible)
            {
                InvalidateVisual();
            }
        }
    }
}
