using Newtonsoft.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorsaTia.Extensions;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Informationen über das Fenster, die zum Wiederherstellen erforderlich sind.
    /// </summary>
    public class WindowPosition
    {
        [JsonIgnore]
        public Window Window
        {
            get; set;
        }

        /// <summary>
        /// Der Name der Fensterklasse, zur Identifikation.
        /// </summary>
        public string TypeName
        {
            get; set;
        }

        /// <summary>
        /// Der Name der persistenten Instanz des Fensters.
        /// </summary>
        public string PersistanceName
        {
            get; set;
        }

        public WindowState WindowState
        {
            get; set;
        }

        public bool IsFullScreen
        {
            get; set;
        }

        /// <summary>
        /// Position des Fensters.
        /// </summary>
        public double WindowTop { get; set; }

        public double WindowLeft { get; set; }

        /// <summary>
        /// Größe des Fensters.
        /// </summary>
        public double WindowHeight { get; set; }

        public double WindowWidth { get; set; }

        /// <summary>
        /// Alle Monitore mit Position.
        /// </summary>
        public string Displays { get; set; }

        /// <summary>
        /// Der Monitor, auf dem das Fenster zuletzt angezeigt wurde.
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        /// Der DPI-Wert des Monitors auf dem das Fenster zuletzt angezeigt wurde.
        /// </summary>
        public uint DeviceDpiX { get; private set; }

        public uint DeviceDpiY { get; private set; }

        /// <summary>
        /// Der Scaling-Wert des Monitors auf dem das Fenster zuletzt angezeigt wurde.
        /// </summary>
        public uint DeviceScalingX { get; set; }

        public uint DeviceScalingY { get; set; }

        public Rect DeviceBounds { get; set; }

        public Rect WorkingArea { get; set; }

        public bool IsSnapped { get; set; }
        public WindowPosition()
        {
        }

        /// <summary>
        /// Captures the current state of the window right away.
        /// </summary>
        public WindowPosition(Window window, string displays, string typeName, string persistanceName, bool? isFullscreen)
        {
            this.Update(window, displays, typeName, persistanceName, isFullscreen);
        }

        public override string ToString()
        {
            return $"{TypeName}-{PersistanceName}-{WindowTop}-{WindowLeft}-{WindowHeight}-{WindowWidth}-{DeviceDpiX}-{Displays}";
        }
        /// <summary>
        /// Setzt das Fenster wieder in den vorherigen Zustand.
        /// </summary>
        public void SetFullScreen(bool? fullscreen, WpfScreen screen)
        {
            if (this.Window != null && screen != null)
            {
                // Fenster maximieren.
                if ((fullscreen.HasValue && fullscreen.Value) || (!fullscreen.HasValue && this.WindowState == WindowState.Maximized))
                {
                    this.IsFullScreen = true;
                    this.Window.WindowState = WindowState.Maximized;
                }
                // Fenster normalisieren.
                else if (!fullscreen.HasValue || !fullscreen.Value || this.Window.WindowState == WindowState.Normal)
                {
                    this.IsFullScreen = false;
                    this.Window.WindowState = WindowState.Normal;

                    // A zero size means no normal-state bounds were ever recorded, so the position
                    // is left as WPF chose it.
                    if ((this.WindowWidth != 0) && (this.WindowHeight != 0))
                    {
                        // Fenster direkt auf den Bildschirm verschieben (osd)
                        this.Window.Top = screen.Top;
                        this.Window.Left = screen.Left;

                        // Fenster auf die Koordinaten verschieben.
                        this.Window.MoveWindow(this.WindowLeft, this.WindowTop, this.WindowWidth, this.WindowHeight);
                    }
                }
                // Fenster minimieren.
                else if (this.Window.WindowState == WindowState.Minimized)
                {
                    this.Window.WindowState = WindowState.Minimized;
                }
            }

            CommandManager.InvalidateRequerySuggested();
        }

        public void Update(Window window, string displays, string typeName, string persistanceName, bool? isFullScreen)
        {
            // Informationen aktuallisieren.
            this.Window = window;
            this.Displays = displays;
            this.TypeName = typeName;
            this.PersistanceName = persistanceName;

            // Screen data is stored so the restore can detect a changed monitor layout or DPI.
            WpfScreen screen = WpfScreen.GetScreenFrom(window);
            this.DeviceName = screen.DeviceName;
            this.DeviceBounds = screen.DeviceBounds;
            this.WorkingArea = screen.WorkingArea;
            this.DeviceDpiX = screen.DpiX;
            this.DeviceDpiY = screen.DpiY;
            // Scaling in percent relative to 96 DPI, e.g. 144 DPI gives 144 / 96 * 100 = 150.
            this.DeviceScalingX = ((uint)(screen.DpiX / 96.0 * 100));
            this.DeviceScalingY = ((uint)(screen.DpiY / 96.0 * 100));

            this.WindowState = window.WindowState;
            if (isFullScreen.HasValue)
            {
                this.IsFullScreen = isFullScreen.Value;
            }
            else
            {
                this.IsFullScreen = window.WindowState == WindowState.Maximized;
            }

            // Bounds are only taken in the normal state, so a maximized or minimized window keeps
            // the last normal size and position for restoring.
            if (this.WindowState == WindowState.Normal)
            {
                this.WindowTop = window.Top;
                this.WindowLeft = window.Left;

                // The actual size is used because Width and Height can be unset or differ from the
                // rendered size.
                this.WindowHeight = window.ActualHeight;
                this.WindowWidth = window.ActualWidth;
            }

            this.IsSnapped = window.IsSnapped(screen);
        }
    }
}
