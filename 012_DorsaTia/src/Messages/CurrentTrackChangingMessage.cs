/*
 * Pairs the previous and next CurrentTrackViewModel; the constructor body runs after the null
 * initializers and overwrites them with whatever it receives, unchecked.
 */
using DorsaTia.Models;
using DorsaTia.ViewModels;

namespace DorsaTia.Messages
{
    public class CurrentTrackChangingMessage
    {
        public CurrentTrackViewModel OldTrack { get; set; } = null;
        public CurrentTrackViewModel NewTrack { get; set; } = null;
        public CurrentTrackChangingMessage(CurrentTrackViewModel oldTrack, CurrentTrackViewModel newTrack)
        {
            OldTrack = oldTrack;
            NewTrack = newTrack;
        }
    }
}
