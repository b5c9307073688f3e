/*
 * Draws a bar chart of key/value pairs onto canvases and exports it as an image. Loading,
 * resizing, replacing the collection or calling Refresh all go through Redraw, which clears the
 * canvases and, when the data and canvas size allow, draws grid lines, then bars with key labels,
 * then Y labels. Y scaling comes from CalculateTicks, so grid lines, bar heights and Y labels
 * share one rounded top value, while X positions come from MapX over the range of keys. The two
 * commands capture the control through GetScreenShot and send the image to the clipboard or to a
 * JPEG file chosen in a save dialog.
 */
using Microsoft.Win32;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using DorsaTia.Controls.Commands;
using DorsaTia.Controls.Helpers;
using Size = System.Windows.Size;

namespace DorsaTia.Controls
{
    /// <summary>
    /// Interaktionslogik für BarGraphControl.xaml
    /// </summary>
    public partial class BarGraphControl
    {
        /// <summary>
        /// Backing fields for the two command properties, created on first access and then reused.
        /// </summary>
        private ICommand copyToClipboardCommand;
        private ICommand copyToFileCommand;

        /// <summary>
        /// Each pair is drawn as one bar: Key gives the X position and Value the bar height. The
        /// change callback runs when the collection is reassigned, not when items inside it change,
        /// which is what Refresh is for.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(ObservableCollection<KeyValuePair<double, double>>), typeof(BarGraphControl), new PropertyMetadata(null, OnItemsSourceChanged));

        public static readonly DependencyProperty TitleXProperty =
            DependencyProperty.Register(nameof(TitleX), typeof(string), typeof(BarGraphControl), new PropertyMetadata("X-Achse"));

        public static readonly DependencyProperty TitleYProperty =
            DependencyProperty.Register(nameof(TitleY), typeof(string), typeof(BarGraphControl), new PropertyMetadata("Y-Achse"));

        public static readonly DependencyProperty UnitsXProperty =
            DependencyProperty.Register(nameof(UnitsX), typeof(string), typeof(BarGraphControl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty UnitsYProperty =
            DependencyProperty.Register(nameof(UnitsY), typeof(string), typeof(BarGraphControl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty DefaultFilenameProperty =
            DependencyProperty.Register(nameof(DefaultFilename), typeof(string), typeof(BarGraphControl), new PropertyMetadata("Bar chart"));

        public ObservableCollection<KeyValuePair<double, double>> ItemsSource
        {
            get => (ObservableCollection<KeyValuePair<double, double>>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public string TitleX
        {
            get => (string)GetValue(TitleXProperty);
            set => SetValue(TitleXProperty, value);
        }

        public string TitleY
        {
            get => (string)GetValue(TitleYProperty);
            set => SetValue(TitleYProperty, value);
        }

        public string UnitsX
        {
            get => (string)GetValue(UnitsXProperty);
            set => SetValue(UnitsXProperty, value);
        }

        public string UnitsY
        {
            get => (string)GetValue(UnitsYProperty);
            set => SetValue(UnitsYProperty, value);
        }

        public string DefaultFilename
        {
            get => (string)GetValue(DefaultFilenameProperty);
            set => SetValue(DefaultFilenameProperty, value);
        }

        public BarGraphControl()
        {
            InitializeComponent();
            // Redraw needs the canvas's actual size, so it runs again once the control is loaded
            // and on every size change.
            Loaded += OnLoaded;
            SizeChanged += OnSizeChanged;
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BarGraphControl control)
                control.Redraw();
        }

        /// <summary>
        /// Redraws on demand, for example after items of the current collection have been added or
        /// changed.
        /// </summary>
        public void Refresh()
        {
            Redraw();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Redraw();
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            Redraw();
        }

        /// <summary>
        /// Clears the three canvases and draws the grid, bars and Y labels in that order; later
        /// children paint on top, so bars cover grid lines. Drawing stops unless the collection has
        /// items, the control is visible, the canvas has a positive size, and both the largest key
        /// and the largest value exceed zero.
        /// </summary>
        private void Redraw()
        {
            if (canvas == null || ItemsSource == null || ItemsSource.Count == 0 || !IsVisible)
                return;

            canvas.Children.Clear();
            xAxisCanvas.Children.Clear();
            yAxisCanvas.Children.Clear();

            var canvasWidth = canvas.ActualWidth;
            var canvasHeight = canvas.ActualHeight;
            if (canvasWidth <= 0 || canvasHeight <= 0) return;

            var maxX = ItemsSource.Max(kv => kv.Key);
            var maxY = ItemsSource.Max(kv => kv.Value);
            // A positive maxY also means CalculateTicks returns at least two ticks, so the step
            // division in DrawYLabels never divides by zero.
            if (maxX <= 0 || maxY <= 0) return;

            DrawGrid(canvasWidth, canvasHeight);
            DrawBars(canvasWidth, canvasHeight);
            DrawYLabels(maxY, canvasHeight);
        }

        /// <summary>
        /// Draws horizontal lines at each Y tick and vertical lines at each multiple from
        /// CalculateTicks(maxX), placed with MapX.
        /// </summary>
        private void DrawGrid(double width, double height)
        {
            if (ItemsSource == null || ItemsSource.Count == 0)
                return;

            double minX = ItemsSource.Min(kv => kv.Key);
            double maxX = ItemsSource.Max(kv => kv.Key);
            double maxY = ItemsSource.Max(kv => kv.Value);

            // Same single-key widening as GetXAxisRange, so vertical lines use the same mapping as
            // the bars.
            if (Math.Abs(minX - maxX) < double.Epsilon)
            {
                minX = Math.Max(0, minX - 30);
                maxX = minX + 60;
            }

            // Y axis ticks (maxValue bestimmen)
            double[] yTicks = CalculateTicks(maxY, 10);
            if (yTicks.Length > 1)
            {
                // Ticks are spread evenly over the height, so the last tick lands at the top edge;
                // ticks 0 to 80 on a 400-pixel canvas are 50 pixels apart.
                double stepYPixel = height / (yTicks.Length - 1);
                int i = 0;
                foreach (var tick in yTicks)
                {
                    double yPos = stepYPixel * i; // die Pixelposition auf dem Canvas
                    i++;
                    double snappedY = height - yPos; // invertiert, da Ursprung unten ist

                    Line line = new Line
                    {
                        X1 = 0,
                        X2 = width,
                        Y1 = snappedY,
                        Y2 = snappedY,
                        Stroke = Brushes.LightGray,
                        StrokeThickness = 1
                    };
                    canvas.Children.Add(line);
                }
            }

            // X axis ticks
            double[] xTicks = CalculateTicks(maxX, 10);
            foreach (var tick in xTicks)
            {
                double xPos = MapX(tick, minX, maxX, width);
                Line line = new Line
                {
                    X1 = xPos,
                    X2 = xPos,
                    Y1 = 0,
                    Y2 = height,
                    Stroke = Brushes.LightGray,
                    StrokeThickness = 1
                };
                canvas.Children.Add(line);
            }
        }

        /// <summary>
        /// Bars are scaled against the highest Y tick rather than the largest value, so they line
        /// up with the grid. A largest value of 73 gives ticks up to 80, and a bar of 73 fills
        /// 73/80 of the height.
        /// </summary>
        private void DrawBars(double width, double height)
        {
            if (ItemsSource == null || ItemsSource.Count == 0)
                return;

            // Werte holen
            var (minX, maxX) = GetXAxisRange();

            double maxValue = CalculateTicks(ItemsSource.Max(kv => kv.Value), 10).Max();

            // Every bar is a twentieth of the canvas width, no matter how many items there are.
            var barWidth = width / 20d;           // Balkenbreite

            foreach (var item in ItemsSource)
            {
                double barHeight = Math.Max(0, (item.Value / maxValue) * height);
                double xPos = MapX(item.Key, minX, maxX, width);

                double barXWidth = barWidth;
                double barXPos = xPos - barWidth / 2;

                // MapX puts the smallest key at 0 and the largest at the full width, so a centred
                // bar there would hang half outside the canvas. These edge bars keep only their
                // inner half.
                if (Math.Abs(item.Key - minX) < double.Epsilon)
                {
                    barXWidth = barWidth / 2;
                    barXPos = xPos;
                }
                else if (Math.Abs(item.Key - maxX) < double.Epsilon)
                {
                    barXWidth = barWidth / 2;
                    barXPos = xPos - barXWidth;
                }

                double top = height - barHeight;

                // 1. Balken zeichnen
                var bar = new Rectangle
                {
                    Width = barXWidth,
                    Height = barHeight,
                    Fill = Brushes.SteelBlue,
                    Opacity = 0.5
                };
                Canvas.SetLeft(bar, barXPos);
                Canvas.SetTop(bar, top);
                canvas.Children.Add(bar);


                // 2. Wertbeschriftung erzeugen und ihre Größe messen
                string text = $"{item.Key}{UnitsX}"; // z.B. "30km"
                var barLabel = new TextBlock
                {
                    Text = text,
                    FontSize = 12,
                    FontWeight = FontWeights.Bold
                };
                canvas.Children.Add(barLabel);

                // Layout messen
                barLabel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                var textWidth = barLabel.DesiredSize.Width;

                double textX = barXPos + (barXWidth - textWidth) / 2;
                // Bars taller than 20 pixels carry the label just inside their top edge in white.
                // Shorter bars get the label above them in black.
                double textY = barHeight > 20
                    ? top + 2
                    : top - 16;

                barLabel.Foreground = barHeight > 20
                    ? Brushes.White
                    : Brushes.Black;

                Canvas.SetLeft(barLabel, textX);
                Canvas.SetTop(barLabel, textY);
            }
        }

        /// <summary>
        /// A single key is widened to a 60-wide range, so MapX does not divide by zero. Key 50
        /// gives 20..80 and lands mid-canvas. Key 10 gives 0..60, because the lower bound is
        /// clamped at zero.
        /// </summary>
        private (double minX, double maxX) GetXAxisRange()
        {
            if (ItemsSource == null || ItemsSource.Count == 0)
                return (0, 1);

            double minX = ItemsSource.Min(kv => kv.Key);
            double maxX = ItemsSource.Max(kv => kv.Key);

            // Damit bei nur einem Wert eine Achse sichtbar ist
            if (Math.Abs(minX - maxX) < double.Epsilon)
            {
                minX = Math.Max(0, minX - 30);
                maxX = minX + 60;
            }

            return (minX, maxX);
        }



        /// <summary>
        /// Linear map from minX..maxX onto 0..canvasWidth; key 35 in 20..80 on a 600-pixel canvas
        /// lands at (15 / 60) * 600 = 150.
        /// </summary>
        private double MapX(double value, double minX, double maxX, double canvasWidth)
        {
            return (value - minX) / (maxX - minX) * canvasWidth;
        }

        /// <summary>
        /// Puts one label per tick on the Y axis canvas, using the same even spacing as the
        /// horizontal grid lines.
        /// </summary>
        private void DrawYLabels(double maxY, double height)
        {
            double[] ticks = CalculateTicks(maxY, 10);
            double step = height / (ticks.Count() - 1);

            int i = 0;
            foreach (var tick in ticks)
            {
                double yPos = step * i; // die Pixelposition auf dem Canvas
                i++;
                TextBlock label = new TextBlock
                {
                    Text = tick.ToString("0") + " " + UnitsY,
                    Foreground = Brushes.WhiteSmoke,
                    FontSize = 12,
                    Margin = new Thickness(0, 3, 0, 0)
                };
                Canvas.SetLeft(label, 0);
                Canvas.SetTop(label, height - yPos - 8);
                yAxisCanvas.Children.Add(label);
            }
        }

        /// <summary>
        /// Picks a step of 1, 2, 5 or 10 times a power of ten near maxValue/steps, then returns
        /// each multiple from 0 up to the first one at or above maxValue. For 73 with 10 steps:
        /// rough 7.3, power 1, normalized 7.3, step 10, count 8, ticks 0, 10, ..., 80. For 250:
        /// rough 25, power 10, normalized 2.5, step 50, ticks 0 to 250. Input that is not positive
        /// yields the single tick 0.
        /// </summary>
        private static double[] CalculateTicks(double maxValue, int steps)
        {
            if (maxValue <= 0 || steps <= 0)
                return new double[] { 0 };

            double rough = maxValue / steps;
            var power = Math.Pow(10, Math.Floor(Math.Log10(rough)));
            double normalized = rough / power;

            double niceNorm;
            if (normalized <= 1) niceNorm = 1;
            else if (normalized <= 2) niceNorm = 2;
            else if (normalized <= 5) niceNorm = 5;
            else niceNorm = 10;

            double niceStep = niceNorm * power;

            var count = (int)Math.Ceiling(maxValue / niceStep);
            var ticks = new double[count + 1];
            for (var i = 0; i <= count; i++)
                ticks[i] = i * niceStep;
            return ticks;
        }


        /// <summary>
        /// Created once on first access; the command can always execute.
        /// </summary>
        public ICommand CopyToClipboardCommand =>
            copyToClipboardCommand ?? (copyToClipboardCommand =
                new CommandHandler(() => ExecuteCopyToClipboardCommand(), () => true));

        /// <summary>
        /// Encodes the capture to PNG in memory and reloads it as a System.Drawing bitmap, so it
        /// can be tagged at 300 dpi before it goes on the clipboard. Any failure is shown in a
        /// message box instead of propagating.
        /// </summary>
        private void ExecuteCopyToClipboardCommand()
        {
            try
            {
                var source = GetScreenShot();

                using (var ms = new System.IO.MemoryStream())
                {
                    var enc = new System.Windows.Media.Imaging.PngBitmapEncoder();
                    enc.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(source));
                    enc.Save(ms);
                    // Create the winform bitmap and define DPI.
                    using (var bitmap = (System.Drawing.Bitmap)System.Drawing.Image.FromStream(ms))
                    {
                        bitmap.SetResolution(300, 300);
                        // Finally place the image onto the Windows clipboard.
                        System.Windows.Clipboard.SetData("Bitmap", bitmap);
                    }
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public ICommand CopyToFileCommand =>
            copyToFileCommand ?? (copyToFileCommand =
                new CommandHandler(() => ExecuteCopyToFileCommand(), () => true));

        /// <summary>
        /// Always writes JPEG data to the chosen path, whatever extension the user types.
        /// Cancelling the dialog writes nothing.
        /// </summary>
        private void ExecuteCopyToFileCommand()
        {
            try
            {
                var image = GetScreenShot();

                if (image != null)
                {
                    var dialog = new SaveFileDialog
                    {
                        Title = "Save Diagram",
                        Filter = "JPG-Files|*.jpg|All files| *.*",
                        DefaultExt = "jpg",
                        FileName = DefaultFilename + ".jpg",
                        CheckPathExists = true
                    };

                    if (dialog.ShowDialog() == true)
                    {
                        using (var ms = new System.IO.MemoryStream())
                        {
                            var enc = new System.Windows.Media.Imaging.PngBitmapEncoder();
                            enc.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(image));
                            enc.Save(ms);
                            // Create the winform bitmap and define DPI.
                            using (var bitmap = (System.Drawing.Bitmap)System.Drawing.Image.FromStream(ms))
                            {
                                bitmap.SetResolution(300, 300);
                                bitmap.Save(dialog.FileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Needs the control's Parent to be a UIElement, because the control's bounds are measured
        /// in the parent's coordinates.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapSource GetScreenShot()
        {
            var element = this;
            var target = (UIElement)element.Parent;

            System.Windows.Media.Imaging.BitmapSource bitmap = null;

            var bounds = element.TransformToVisual(target).TransformBounds(new System.Windows.Rect(element.RenderSize));

            // Get Element location relative to parent for cropping later
            int height = (int)bounds.BottomRight.Y;
            // The bitmap spans from the parent's origin to the control's bottom-right corner, and
            // the offsets mark where the control starts inside it. A 400x300 control at (50, 20)
            // gives a 450x320 bitmap, cropped at (50, 20, 400, 300).
            int width = (int)bounds.BottomRight.X;
            int pixelTopOffset = height - (int)element.ActualHeight;
            int pixelLeftOffset = width - (int)element.ActualWidth;

            var rtb = new System.Windows.Media.Imaging.RenderTargetBitmap(width, height, 96, 96, PixelFormats.Default);
            rtb.Render(element);

            System.Windows.Media.Imaging.PngBitmapEncoder enc = new System.Windows.Media.Imaging.PngBitmapEncoder();
            enc.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(rtb));

            using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
            {
                enc.Save(stream);

                bitmap = new System.Windows.Media.Imaging.CroppedBitmap(BitmapHelper.Convert(new System.Drawing.Bitmap(stream)), new System.Windows.Int32Rect(pixelLeftOffset, pixelTopOffset, (int)element.ActualWidth, (int)element.ActualHeight));

                // Frozen so the returned image is immutable and can be used from other threads.
                bitmap.Freeze();
            }

            return bitmap;
        }
    }
}
