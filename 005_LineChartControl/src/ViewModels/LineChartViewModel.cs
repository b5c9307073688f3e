/*
 * Backs the LineChart view: it exposes axis titles and units with change notification, a lazily
 * created point collection, and two commands that capture the rendered chart. Both commands call
 * GetScreenShot, which hides the controls tied to IsControlsVisible, renders and crops the view,
 * then shows them again. Both then re-encode the capture through PNG into a 300 DPI GDI+ bitmap,
 * for the clipboard or for a JPEG file. View must be set before either command runs.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using LineChartControl.Commands;
using LineChartControl.Helpers;

namespace LineChartControl.ViewModels
{
    public class LineChartViewModel : ViewModelBase
    {
        public LineChart View { get; set; }
        public string Title { get; set; }
        public string DefaultFilename { get; set; }

        private string titleX;
        public string TitleX
        {
            get { return titleX; }
            set { SetProperty(ref titleX, value, nameof(TitleX)); }
        }

        private string titleY;
        public string TitleY
        {
            get { return titleY; }
            set { SetProperty(ref titleY, value, nameof(TitleY)); }
        }

        private string unitX;
        public string UnitX
        {
            get { return unitX; }
            set { SetProperty(ref unitX, value, nameof(UnitX)); }
        }

        private string unitY;
        public string UnitY
        {
            get { return unitY; }
            set { SetProperty(ref unitY, value, nameof(UnitY)); }
        }

        /// <summary>
        /// Starts true; GetScreenShot sets it to false for the capture and back to true afterwards.
        /// </summary>
        private bool isControlsVisible = true;
        public bool IsControlsVisible
        {
            get { return isControlsVisible; }
            set { SetProperty(ref isControlsVisible, value, nameof(IsControlsVisible)); }
        }

        private AdvancedObservableCollection<Point> point;
        public AdvancedObservableCollection<Point> Points
        {
            get
            {
                // Created on first access; the same instance is returned from then on.
                if (point == null)
                {
                    point = new AdvancedObservableCollection<Point>();
                    Points.CollectionChanged += delegate (object s, NotifyCollectionChangedEventArgs e)
                    {
                    };
                }
                return point;
            }
        }

        /// <summary>
        /// Computed from Points on each read. The collection handler above raises nothing, so
        /// bindings see a new value only after RefreshView.
        /// </summary>
        public bool HasPoints
        {
            get
            {
                return Points.Any();
            }
        }

        public void RefreshView()
        {
            OnPropertyChanged("Points");
            OnPropertyChanged("HasPoints");
        }

        private ICommand copyToClipboardCommand;
        public ICommand CopyToClipboardCommand
        {
            get
            {
                // Created once and cached; CanExecute always returns true, so the command is never
                // disabled.
                return copyToClipboardCommand ?? (copyToClipboardCommand = new CommandHandler(() => ExecuteCopyToClipboardCommand(), () => { return true; }));
            }
        }

        private void ExecuteCopyToClipboardCommand()
        {
            try
            {
                var source = GetScreenShot();

                using (var memStream = new MemoryStream())
                {
                    var pngEncoder = new PngBitmapEncoder();
                    pngEncoder.Frames.Add(BitmapFrame.Create(source));
                    pngEncoder.Save(memStream);

                    // Image.FromStream needs the stream open while the image is used, which is why
                    // memStream's using encloses the bitmap's.
                    using (var bmp = (System.Drawing.Bitmap)System.Drawing.Image.FromStream(memStream))
                    {
                        // SetResolution changes only the DPI metadata, not the pixel size, and the
                        // bitmap goes on the clipboard under the "Bitmap" format name.
                        bmp.SetResolution(300, 300);
                        Clipboard.SetData("Bitmap", bmp);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including an unset View, is shown to the user in a message box
                // instead of propagating.
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private ICommand copyToFileCommand;
        public ICommand CopyToFileCommand
        {
            get
            {
                return copyToFileCommand ?? (copyToFileCommand = new CommandHandler(() => ExecuteCopyToFileCommand(), () => { return true; }));
            }
        }

        private void ExecuteCopyToFileCommand()
        {
            try
            {
                var source = GetScreenShot();

                if (source != null)
                {
                    // Spaces in the suggested name become underscores: DefaultFilename "Run 1" and
                    // Title "Speed" give "Run_1_Speed.jpg".
                    var file = new SaveFileDialog
                    {
                        Title = "Save Diagram",
                        Filter = "JPG-Files|*.jpg|All files| *.*",
                        DefaultExt = "jpg",
                        FileName = $"{DefaultFilename}_{Title}.jpg".Replace(" ", "_"),
                        CheckPathExists = true
                    };

                    bool? success = file.ShowDialog();

                    if (success == true)
                    {
                        using (var memStream = new MemoryStream())
                        {
                            var pngEncoder = new PngBitmapEncoder();
                            pngEncoder.Frames.Add(BitmapFrame.Create(source));
                            pngEncoder.Save(memStream);

                            using (var bmp = (System.Drawing.Bitmap)System.Drawing.Image.FromStream(memStream))
                            {
                                bmp.SetResolution(300, 300);
                                // The file is written as JPEG whatever extension the user chooses.
                                bmp.Save(file.FileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public BitmapSource GetScreenShot()
        {
            // Invoke runs synchronously on the view's dispatcher thread, so the flag is already
            // false before rendering starts.
            View.Dispatcher.Invoke(new Action(() => IsControlsVisible = false));

            BitmapSource source = null;

            var boundsTransform = View.TransformToVisual((Visual)View.Parent);
            // bounds is the view's rectangle in the parent's coordinates, and its bottom-right
            // corner sets the size of the render target.
            var bounds = boundsTransform.TransformBounds(new Rect(View.RenderSize));

            var verticalBorder = (int)bounds.BottomRight.Y;
            var horizontalBorder = (int)bounds.BottomRight.X;

            // For example, a 300x200 view whose bottom-right corner lies at (320, 210) in the
            // parent gives a 320x210 target, with top 10 and left 20 as the crop origin.
            var top = verticalBorder - (int)View.ActualHeight;
            var left = horizontalBorder - (int)View.ActualWidth;

            // At 96 DPI, one pixel equals one device-independent unit, so RenderSize and
            // ActualWidth/ActualHeight map straight to pixel counts.
            var targetBitmap = new RenderTargetBitmap(horizontalBorder, verticalBorder, 96, 96, System.Windows.Media.PixelFormats.Default);
            targetBitmap.Render(View as Visual);

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create((BitmapSource)targetBitmap));

            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                // The PNG is decoded by GDI+, converted back to a BitmapSource, and cropped to the
                // view's own width and height at (left, top).
                source = new CroppedBitmap(BitmapHelper.Convert(new System.Drawing.Bitmap(stream)), new Int32Rect(left, top, (int)View.ActualWidth, (int)View.ActualHeight));
                // Freezing makes the bitmap read-only and usable from threads other than the one
                // that created it.
                source.Freeze();
            }

            View.Dispatcher.Invoke(new Action(() => IsControlsVisible = true));

            return source;
        }
    }
}
