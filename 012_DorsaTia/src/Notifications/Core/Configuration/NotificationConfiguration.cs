using System;

namespace DorsaTia.Notifications.Core.Configuration
{
    /// <summary>
    /// How NotifyBox shows a notification: how long, how large, with which data template (a
    /// resource key of the application) and from which screen corner the notifications stack.
    /// </summary>
    public class NotificationConfiguration
    {
        public NotificationConfiguration(TimeSpan interval, int width, int height, string templateKey, NotificationFlowDirection flowDirection)
        {
            Interval = interval;
            Width = width;
            Height = height;
            TemplateKey = templateKey;
            FlowDirection = flowDirection;
        }

        /// <summary>Time until the notification closes by itself.</summary>
        public TimeSpan Interval { get; }

        public int Width { get; }

        public int Height { get; }

        /// <summary>Key of the DataTemplate in the application resources; null shows the content as it is.</summary>
        public string TemplateKey { get; }

        public NotificationFlowDirection FlowDirection { get; }
    }

    /// <summary>The screen corner notifications start from and the direction they stack in.</summary>
    public enum NotificationFlowDirection
    {
        /// <summary>Bottom right corner of the work area, later notifications above earlier ones.</summary>
        RightBottom
    }
}
