/*
 * Notice that the selected track changed, carrying the current track view model that is now
 * selected.
 */
using DorsaTia.ViewModels;

namespace DorsaTia.Messages
{
    public class SelectedTrackChangedMessage
    {
        #region Public Constructors

        public SelectedTrackChangedMessage(CurrentTrackViewModel currentTrack)
        {
            CurrentTrack = currentTrack;
        }

        #endregion Public Constructors

        #region Public Properties

        public CurrentTrackViewModel CurrentTrack { get; }

        #endregion Public Properties
    }
}
