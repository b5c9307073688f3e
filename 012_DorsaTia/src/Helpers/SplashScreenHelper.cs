using System.Windows;
using DorsaTia.Views;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Holds the splash screen window while the program starts: shown by App before the main
    /// window loads, sent behind prompts that must be seen, closed when the main window is ready.
    /// Window is the owner for message boxes raised during start-up (null once closed).
    /// </summary>
    public class SplashScreenHelper
    {
        private static SplashScreenHelper current;

        public static SplashScreenHelper Current
        {
            get { return current ?? (current = new SplashScreenHelper()); }
        }

        public Window Window { get; private set; }

        public void ShowSplashScreen()
        {
            if (Window != null)
            {
                return;
            }
            Window = new SplashScreenWindow();
            Window.Show();
        }

        public void SendToBack()
        {
            RunOnWindow(w =>
            {
                w.Topmost = false;
                w.ShowInTaskbar = true;
            });
        }

        public void CloseSplashScreen()
        {
            Window window = Window;
            Window = null;
            if (window != null)
            {
                if (window.Dispatcher.CheckAccess())
                {
                    window.Close();
                }
                else
                {
                    window.Dispatcher.Invoke(window.Close);
                }
            }
        }

        private void RunOnWindow(Action<Window> action)
        {
            Window window = Window;
            if (window == null)
            {
                return;
            }
            if (window.Dispatcher.CheckAccess())
            {
                action(window);
            }
            else
            {
                window.Dispatcher.Invoke(() => action(window));
            }
        }
    }
}
