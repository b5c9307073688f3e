/*
 * Creates one borderless top-most window per notification on the UI thread and tracks open windows
 * in a shared list. Each window closes by its own timer, and the remaining ones are restacked
 * whenever one closes. Calls from other threads are posted to the dispatcher, and without a
 * running Application nothing is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using DorsaTia.Notifications.Core.Configuration;

namespace DorsaTia.Notifications.Core
{
    /// <summary>
    /// Shows notifications as small borderless top-most windows stacked in a corner of the work
    /// area. Each closes after its configured interval; closing one moves the others together.
    /// The content is shown with the DataTemplate the configuration names.
    /// </summary>
    public static class NotifyBox
    {
        /// <summary>
        /// Used when no configuration is given: five seconds, 300 by 150, and content shown without
        /// a template.
        /// </summary>
        private static readonly NotificationConfiguration DefaultConfiguration =
            new NotificationConfiguration(TimeSpan.FromSeconds(5), 300, 150, null, NotificationFlowDirection.RightBottom);

        private static readonly List<Window> notificationWindows = new List<Window>();

        public static void Show(object content)
        {
            Show(content, DefaultConfiguration);
        }

        public static void Show(object content, NotificationConfiguration configuration)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
            {
                return;
            }

            // Off the UI thread the call is queued and returns at once, because the windows must
            // be created on the dispatcher's thread.
            if (!dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(() => Show(content, configuration)));
                return;
            }

            configuration = configuration ?? DefaultConfiguration;

            // ShowActivated false leaves focus where it was when the window appears.
            var window = new Window
            {
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = Brushes.Transparent,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = true,
                Width = configuration.Width,
                Height = configuration.Height,
                Content = content
            };

            // If the key is missing or the resource is not a DataTemplate, ContentTemplate stays
            // null and the content is shown as it is.
            if (!string.IsNullOrEmpty(configuration.TemplateKey))
            {
                window.ContentTemplate = Application.Current.TryFindResource(configuration.TemplateKey) as DataTemplate;
            }

            var timer = new DispatcherTimer { Interval = configuration.Interval };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                window.Close();
            };

            // Closed fires whether the timer, ClearNotifications or anything else closes the
            // window. Stopping the timer and removing the window here therefore covers every path.
            window.Closed += (s, e) =>
            {
                timer.Stop();
                notificationWindows.Remove(window);
                Arrange();
            };

            // The window is placed before Show, so it appears at its slot in the stack.
            notificationWindows.Add(window);
            Arrange();
            window.Show();
            timer.Start();
        }

        /// <summary>Closes every notification still open.</summary>
        public static void ClearNotifications()
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
            {
                return;
            }

            if (!dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(ClearNotifications));
                return;
            }

            // A copy is iterated because each Close runs the Closed handler, which removes the
            // window from the list being looped over.
            foreach (var window in notificationWindows.ToList())
            {
                window.Close();
            }
        }

        /// <summary>Stacks the open notifications upwards from the bottom right corner of the work area.</summary>
        private static void Arrange()
        {
            // Example: a work area with right 1920 and bottom 1040 holding two 300 by 150 windows
            // puts the first at Left 1620, Top 890 and the second at Top 740. The oldest window
            // sits lowest.
            var workArea = SystemParameters.WorkArea;
            double bottom = workArea.Bottom;
            foreach (var window in notificationWindows)
            {
                window.Left = workArea.Right - window.Width;
                window.Top = bottom - window.Height;
                bottom = window.Top;
            }
        }
    }
}
