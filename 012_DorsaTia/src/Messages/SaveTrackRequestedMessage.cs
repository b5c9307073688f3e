/*
 * Request to save a track, carrying the current track view model that is to be saved.
 */
using DorsaTia.ViewModels;

namespace DorsaTia.Messages
{
    public class SaveTrackRequestedMessage
    {
        #region Public Constructors

        public SaveTrackRequestedMessage(CurrentTrackViewModel track)
        {
            Track = track;
        }

        #endregion Public Constructors

        #region Public Properties

        public CurrentTrackViewModel Track { get; }

        #endregion Public Properties
    }
}
