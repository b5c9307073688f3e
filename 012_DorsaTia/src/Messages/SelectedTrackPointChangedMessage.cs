/*
 * Notice that a different track point was selected, carrying the editable track point view model
 * that is now selected.
 */
using DorsaTia.Core.Gpx;
using DorsaTia.ViewModels;

namespace DorsaTia.Messages
{
    public class SelectedTrackPointChangedMessage
    {
        #region Public Constructors

        public SelectedTrackPointChangedMessage(EditGpxTrackPointViewModel trackPoint)
        {
            TrackPoint = trackPoint;
        }

        #endregion Public Constructors

        #region Public Properties

        public EditGpxTrackPointViewModel TrackPoint { get; }

        #endregion Public Properties
    }
}
