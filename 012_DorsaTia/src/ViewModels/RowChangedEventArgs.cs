/*
 * Carries the changed ImageRow, the image involved and the swipe direction to event handlers; all
 * three are set once in the constructor and are read-only outside it.
 */
using System;
using System.Windows.Media;

namespace DorsaTia.ViewModels
{
    public class RowChangedEventArgs : EventArgs
    {
        public ImageRow ImageRow { get; private set; }
        public ImageSource ImageSource { get; private set; }
        public ImageSwipeDirectionEnum Direction { get; private set; }

        public RowChangedEventArgs(ImageRow imageRow, ImageSource imageSource, ImageSwipeDirectionEnum direction)
        {
            ImageRow = imageRow;
            ImageSource = imageSource;
            Direction = direction;
        }
    }
}
