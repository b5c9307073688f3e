/*
 * Announces through the messenger that a named player view became shown or hidden.
 */
namespace DorsaTia.VideoPlayer.Messages
{
    public class VideoPlayerVisibleChangedMessage
    {
        public string InstanceName { get; }

        public bool IsVisible { get; }

        public VideoPlayerVisibleChangedMessage(string instanceName, bool isVisible)
        {
            this.InstanceName = instanceName;
            this.IsVisible = isVisible;
        }
    }
}
