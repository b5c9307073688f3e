/*
 * Notice that a track's metrics changed, carrying the view model of the track whose metrics
 * changed.
 */
using DorsaTia.Core.Gpx;
using DorsaTia.ViewModels;

namespace DorsaTia.Messages
{
    public class TrackMetricsChangedMessage
    {
        #region Public Constructors

        public TrackMetricsChangedMessage(TrackViewModel track)
        {
            Track = track;
        }

        #endregion Public Constructors

        #region Public Properties

        public TrackViewModel Track { get; }

        #endregion Public Properties
    }
}
