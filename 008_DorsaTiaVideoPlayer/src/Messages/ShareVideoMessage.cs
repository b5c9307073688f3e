/*
 * Carries the local path of a video file to share through the messenger.
 */
namespace DorsaTia.VideoPlayer.Messages
{
    public class ShareVideoMessage
    {
        public string Filename { get; }

        public ShareVideoMessage(string filename)
        {
            this.Filename = filename;
        }
    }
}
