/*
 * Describes a click or touch on the map at a geographic location and works out whether it counts
 * as a left or a right click. Each constructor sets only one of the two event argument objects and
 * leaves the other null.
 */
using Microsoft.Maps.MapControl.WPF;
using System.Windows.Input;

namespace DorsaTia.Messages
{
    public class MapClickedMessage
    {
        #region Public Constructors

        public MapClickedMessage(Location location, MouseButtonEventArgs mouseButtonEventArgs)
        {
            Location = location;
            MouseButtonEventArgs = mouseButtonEventArgs;
        }

        public MapClickedMessage(Location location, TouchEventArgs touchEventArgs)
        {
            Location = location;
            TouchEventArgs = touchEventArgs;
        }

        #endregion Public Constructors

        #region Public Properties

        public Location Location { get; }

        public MouseButtonEventArgs MouseButtonEventArgs { get; }

        public TouchEventArgs TouchEventArgs { get; }

        /// <summary>
        /// Null when neither argument object is present. True for the left mouse button or any
        /// touch. False for any other button, for example middle or right.
        /// </summary>
        public bool? IsLeftClick
        {
            get
            {
                if (MouseButtonEventArgs == null && TouchEventArgs == null)
                {
                    return null;
                }

                if (MouseButtonEventArgs != null && MouseButtonEventArgs.ChangedButton == MouseButton.Left)
                {
                    return true;
                }

                // A touch always counts as a left click, whatever the touch was.
                if (TouchEventArgs != null)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Null when no arguments are present and true only for the right mouse button, so a touch
        /// never counts as a right click.
        /// </summary>
        public bool? IsRightClick
        {
            get
            {
                if (MouseButtonEventArgs == null && TouchEventArgs == null)
                {
                    return null;
                }

                if (MouseButtonEventArgs != null && MouseButtonEventArgs.ChangedButton == MouseButton.Right)
                {
                    return true;
                }

                if (TouchEventArgs != null)
                {
                    // treat Double Touch as PointRoute
                    return false;
                }

                return false;
            }
        }

        #endregion Public Properties
    }
}
