using DorsaTia.ViewModels;

namespace DorsaTia.Messages
{
    /// <summary>
    /// Message for refreshing track and route metrics, such as ElevationGainInMeter, Duration DistanceInKm etc.
    /// </summary>
    public class RefreshTrackMetricsMessage
    {
        #region Public Constructors

        /// <summary>
        /// Carries the track whose metrics should be recomputed.
        /// </summary>
        public RefreshTrackMetricsMessage(CurrentTrackViewModel track)
        {
            Track = track;
        }

        #endregion Public Constructors

        #region Public Properties

        public CurrentTrackViewModel Track { get; }

        #endregion Public Properties
    }
}
