/*
 * Notice that a value of the selected track point changed, carrying that editable track point view
 * model; it is separate from the message for a change of selection.
 */
using DorsaTia.Core.Gpx;
using DorsaTia.ViewModels;

namespace DorsaTia.Messages
{
    public class SelectedTrackPointValueChangedMessage
    {
        #region Public Constructors

        public SelectedTrackPointValueChangedMessage(EditGpxTrackPointViewModel trackPoint)
        {
            TrackPoint = trackPoint;
        }

        #endregion Public Constructors

        #region Public Properties

        public EditGpxTrackPointViewModel TrackPoint { get; }

        #endregion Public Properties
    }
}
