/*
 * Notice that track colouring was switched, carrying whether it is now enabled.
 */
namespace DorsaTia.Messages
{
    public class TrackColoringChangedMessage
    {
        #region Public Constructors

        public TrackColoringChangedMessage(bool isTrackColoringEnabled)
        {
            IsTrackColoringEnabled = isTrackColoringEnabled;
        }
        #endregion Public Constructors

        #region Public Properties

        public bool IsTrackColoringEnabled { get; }


        #endregion Public Properties

    }
}
