/*
 * Scales, positions and measures WPF windows relative to the screen they occupy. FitToScreen and
 * the Window overload of SetScaleFactor shrink oversized windows by placing a ScaleTransform on
 * the content's LayoutTransform and scaling the window's size limits with it. Later calls only
 * update that transform. Screen sizes come from GetCurrentScreenSize in device-independent units,
 * based on the application's main window, which must therefore exist. CenterOwner and IsSnapped
 * place or test windows against a WpfScreen, and MoveWindow converts DIP values to device pixels
 * through TransformToPixels before calling the native Win32 MoveWindow.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using DorsaTia.Helpers;
using DorsaTia.Views;

namespace DorsaTia.Extensions
{
    public static class WindowExtensions
    {
        /// <summary>
        /// Win32 MoveWindow takes position and size in device pixels; bRepaint is marshalled as a
        /// Win32 BOOL.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int MoveWindow(System.IntPtr hWnd, int X, int Y, int nWidth, int nHeight, [MarshalAs(UnmanagedType.Bool)] bool bRepaint);

        /// <summary>
        /// The window's Content must be a FrameworkElement. The first call installs a
        /// ScaleTransform and, for windows other than MainWindow, also multiplies Width, Height and
        /// their limits. Later calls only change the transform's scale, and only when it is not
        /// animated.
        /// </summary>
        public static void SetScaleFactor(this FrameworkElement element, Window window, double scaleFactor)
        {
            var screenSize = GetCurrentScreenSize();
            var safetyBuffer = 20;
            var content = window.Content as FrameworkElement;
            if (content.LayoutTransform is ScaleTransform == false)
            {
                if (window is MainWindow)
                {
                    content.LayoutTransform = new ScaleTransform(scaleFactor, scaleFactor);
                }
                else
                {
                    // Windows that are not yet initialized get no transform here.
                    if (window.IsInitialized)
                    {
                        // The scaled size must stay more than 20 units inside the screen in both
                        // directions.
                        if ((window.Height * scaleFactor) < screenSize.Height - safetyBuffer && (window.Width * scaleFactor) < screenSize.Width - safetyBuffer)
                        {
                            content.LayoutTransform = new ScaleTransform(scaleFactor, scaleFactor);
                            window.MinWidth = window.MinWidth * scaleFactor;
                            window.MinHeight = window.MinHeight * scaleFactor;
                            window.MaxWidth = window.MaxWidth * scaleFactor;
                            window.MaxHeight = window.MaxHeight * scaleFactor;
                            window.Width = window.Width * scaleFactor;
                            window.Height = window.Height * scaleFactor;
                        }
                        else if ((window.Height * scaleFactor) >= screenSize.Height - safetyBuffer || (window.Width * scaleFactor) >= screenSize.Width - safetyBuffer)
                        {
                            // Calculate a new scaleFactor that fits the screen
                            var newScaleFactorHeight = (screenSize.Height - safetyBuffer) / window.Height;
                            var newScaleFactorWidth = (screenSize.Width - safetyBuffer) / window.Width;
                            // The smaller ratio wins: an 800×600 window on a 1920×1080 screen with
                            // a requested factor of 2 gives 1060/600 ≈ 1.77 and 1900/800 = 2.375,
                            // so 1.77 is used.
                            var newScaleFactor = newScaleFactorHeight < newScaleFactorWidth ? newScaleFactorHeight : newScaleFactorWidth;
                            content.LayoutTransform = new ScaleTransform(newScaleFactor, newScaleFactor);
                            window.MinWidth = window.MinWidth * newScaleFactor;
                            window.MinHeight = window.MinHeight * newScaleFactor;
                            window.MaxWidth = window.MaxWidth * newScaleFactor;
                            window.MaxHeight = window.MaxHeight * newScaleFactor;
                            window.Width = window.Width * newScaleFactor;
                            window.Height = window.Height * newScaleFactor;
                        }
                        else if (window.Height.IsValid() == false || window.Width.IsValid() == false)
                        {
                            // Reached only when both size comparisons above are false, which
                            // happens when Height or Width is NaN; the content is scaled but the
                            // window's size is left unchanged.
                            content.LayoutTransform = new ScaleTransform(scaleFactor, scaleFactor);
                        }
                    }
                }
            }
            else
            {
                var scaleTransform = content.LayoutTransform as ScaleTransform;
                // Scales only when no animation is driving the transform.
                if (scaleTransform.HasAnimatedProperties == false)
                {
                    scaleTransform.ScaleX = scaleFactor;
                    scaleTransform.ScaleY = scaleFactor;
                }
            }
        }

        /// <summary>
        /// Acts only on loaded windows that are at least as tall or as wide as the current screen.
        /// The factor leaves 200 units of height and 400 of width free, so a 2000×1000 window on
        /// 1920×1080 gives min(880/1000, 1520/2000) = 0.76.
        /// </summary>
        public static void FitToScreen(this Window window)
        {
            if (window != null)
            {
                if (window.IsLoaded)
                {
                    var screenSize = GetCurrentScreenSize();
                    if (window.Height >= screenSize.Height || window.Width >= screenSize.Width)
                    {
                        var scaleFactorHeight = (screenSize.Height - 200) / window.Height;
                        var scaleFactorWidth = (screenSize.Width - 400) / window.Width;
                        var scaleFactor = scaleFactorHeight < scaleFactorWidth ? scaleFactorHeight : scaleFactorWidth;
                        // Dividing by 0.8 raises a factor above 1 by a further 25%, e.g. 1.2
                        // becomes 1.5.
                        if (scaleFactor > 1)
                            scaleFactor /= 0.8;
                        ((FrameworkElement)window).SetScaleFactor(window, scaleFactor);
                    }
                }
            }
        }

        /// <summary>
        /// Divides the Screen.Bounds width of the main window's screen by the primary screen width
        /// in DIPs and gives a percentage, e.g. 3840 / 2560 gives 150; with no main window the
        /// result is 0.
        /// </summary>
        public static double GetActiveScreenScaling()
        {
            return 100.0 * GetActiveScreenBounds().Width / SystemParameters.PrimaryScreenWidth;
        }

        private static Rect GetActiveScreenBounds()
        {
            if (Application.Current.MainWindow == null)
                return new Rect(0, 0, 0, 0);

            var hwndSource = new WindowInteropHelper(Application.Current.MainWindow);
            var screen = System.Windows.Forms.Screen.FromHandle(hwndSource.Handle);
            return new Rect(screen.Bounds.X, screen.Bounds.Y, screen.Bounds.Width, screen.Bounds.Height);
        }

        public static Rect GetPrimaryScreenSize()
        {
            return new Rect(0, 0, SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight);
        }

        public static Rect GetCurrentScreenSize()
        {
            // A hidden main window falls back to the primary screen size;
            // Application.Current.MainWindow must not be null.
            if (Application.Current.MainWindow.IsVisible == false)
                return new Rect(0, 0, SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight);

            var screen = WpfScreen.GetScreenFrom(Application.Current.MainWindow);
            // Converts device pixels to DIPs using the horizontal DPI for both axes: at DpiX 144,
            // 3840×2160 becomes 2560×1440. The Rect always starts at 0,0.
            var dx = screen.DpiX / 96;
            var width = screen.DeviceBounds.Width / dx;
            var height = screen.DeviceBounds.Height / dx;
            return new Rect(0, 0, width, height);
        }

        public static bool IsPrimaryScreenOrientationLandscape => (SystemParameters.PrimaryScreenWidth > SystemParameters.PrimaryScreenHeight);

        public static bool IsPrimaryScreenOrientationPortrait => !IsPrimaryScreenOrientationLandscape;

        /// <summary>
        /// Follows the same create-or-update rule as the Window overload, but on any element and
        /// without resizing anything.
        /// </summary>
        public static void SetScaleFactor(this FrameworkElement element, FrameworkElement elementToScale, double scaleFactor)
        {
            if (elementToScale.LayoutTransform is ScaleTransform == false)
            {
                elementToScale.LayoutTransform = new ScaleTransform(scaleFactor, scaleFactor);
            }
            else
            {
                var scaleTransform = elementToScale.LayoutTransform as ScaleTransform;
                if (scaleTransform.HasAnimatedProperties == false)
                {
                    scaleTransform.ScaleX = scaleFactor;
                    scaleTransform.ScaleY = scaleFactor;
                }
            }
        }

        /// <summary>
        /// Starts at the top-left of the owner's screen, converted with the main window's device
        /// transform. It then centres on the screen when the owner is maximized, or on the owner
        /// when it is normal; a minimized owner leaves the window at that corner.
        /// </summary>
        public static void CenterOwner(this Window element)
        {
            var owner = element.Owner;
            if (owner != null)
            {
                var screen = WpfScreen.GetScreenFrom(owner);
                if (screen != null)
                {
                    var ppi = screen.DpiX;
                    var dx = ppi / 96;

                    // convert real screen size into logical WPF device independent pixels
                    var sp = PresentationSource.FromVisual(Application.Current.MainWindow);
                    var matrix = sp.CompositionTarget.TransformFromDevice;
                    var dpiPixelSize = matrix.Transform(new Point(screen.DeviceBounds.Left, screen.DeviceBounds.Top));
                    element.Top = dpiPixelSize.Y;
                    element.Left = dpiPixelSize.X;

                    if (owner.WindowState == WindowState.Maximized)
                    {
                        element.Top = (screen.DeviceBounds.Top / dx) + (((screen.DeviceBounds.Height / dx) - element.Height) / 2);
                        element.Left = (screen.DeviceBounds.Left / dx) + (((screen.DeviceBounds.Width / dx) - element.Width) / 2);
                    }
                    else if (owner.WindowState == WindowState.Normal)
                    {
                        // For example, an owner at Top 100 with Height 800 and a 400-high window
                        // gives Top 100 + 400 − 200 = 300.
                        element.Top = owner.Top + ((owner.Height / 2) - (element.Height / 2));
                        element.Left = owner.Left + ((owner.Width / 2) - (element.Width / 2));
                    }
                }
            }
        }

        /// <summary>
        /// Recognises three layouts by comparing with EqualsWithPrecision. Left: the top-left
        /// corner and height match the screen and the width differs. Top: the corner and width
        /// match and the height differs. Right: the right edge meets screen.Right, the height
        /// matches and the width differs. A window exactly filling the screen gives false.
        /// </summary>
        public static bool IsSnapped(this Window window, WpfScreen screen)
        {
            // Left
            if (window.Top.EqualsWithPrecision(screen.Top) && window.Left.EqualsWithPrecision(screen.Left) && window.Height.EqualsWithPrecision(screen.Height) && window.Width.EqualsWithPrecision(screen.Width) == false)
                return true;

            // Top
            if (window.Top.EqualsWithPrecision(screen.Top) && window.Left.EqualsWithPrecision(screen.Left) && window.Height.EqualsWithPrecision(screen.Height) == false && window.Width.EqualsWithPrecision(screen.Width))
                return true;

            // Right
            if (window.Top.EqualsWithPrecision(screen.Top) && (Math.Abs(window.Left) + Math.Abs(window.Width)).EqualsWithPrecision(screen.Right) && window.Height.EqualsWithPrecision(screen.Height) && window.Width.EqualsWithPrecision(screen.Width) == false)
                return true;

            return false;
        }

        /// <summary>
        /// Takes DIP values; a left and top of 0,0 skip the conversion, since 0 stays 0 in pixels.
        /// </summary>
        public static void MoveWindow(this Window window, double left, double top, double width, double height)
        {
            var newLeft = 0;
            var newTop = 0;
            if (left != 0 || top != 0)
                window.TransformToPixels(left, top, out newLeft, out newTop);

            window.TransformToPixels(width, height, out var newWidth, out var newHeight);
            var wih = new WindowInteropHelper(window);
            MoveWindow(wih.Handle, newLeft, newTop, newWidth, newHeight, true);
        }

        /// <summary>
        /// Uses the visual's own device transform, or, before it has a presentation source, that of
        /// a temporary HwndSource that is disposed at once. M11 and M22 scale X and Y, and the int
        /// cast truncates, so 101 units at 150% give 151.
        /// </summary>
        public static void TransformToPixels(this Visual visual, double unitX, double unitY, out int pixelX, out int pixelY)
        {
            var matrix = PresentationSource.FromVisual(visual)?.CompositionTarget.TransformToDevice;
            if (matrix == null)
            {
                using var source = new HwndSource(new HwndSourceParameters());
                matrix = source.CompositionTarget.TransformToDevice;
            }

            pixelX = (int)(matrix.Value.M11 * unitX);
            pixelY = (int)(matrix.Value.M22 * unitY);
        }
    }
}
