/*
 * Defines the commands a player view accepts and the message that carries them, addressed by
 * instance name. Each constructor fills only the fields its command uses and leaves the rest at
 * their default values.
 */
using System;

namespace DorsaTia.VideoPlayer.Messages
{
    public enum VideoPlayerCommandEnum
    {
        Open,
        Repeat,
        Play,
        Pause,
        Continue,
        Stop,
        SetPosition,
        Close,
        Mute,
        UnMute,
        Volume,
    }

    public class VideoPlayerMessage
    {
        public string InstanceName { get; }

        public VideoPlayerCommandEnum Command { get; }

        public Uri VideoSource { get; }

        public TimeSpan Position { get; }

        public double Volume { get; }

        public VideoPlayerMessage(string instanceName, VideoPlayerCommandEnum command)
        {
            this.InstanceName = instanceName;
            this.Command = command;
        }

        public VideoPlayerMessage(string instanceName, VideoPlayerCommandEnum command, Uri videoSource)
        {
            this.InstanceName = instanceName;
            this.Command = command;
            this.VideoSource = videoSource;
        }

        /// <summary>
        /// Seek constructor: the command is fixed to SetPosition, so only a position is needed.
        /// </summary>
        public VideoPlayerMessage(string instanceName, TimeSpan position)
        {
            this.InstanceName = instanceName;
            this.Command = VideoPlayerCommandEnum.SetPosition;
            this.Position = position;
        }

        /// <summary>
        /// Volume constructor fixes the command to Volume. The view sends values on a 0 to 1 scale,
        /// e.g. slider 75 becomes 0.75.
        /// </summary>
        public VideoPlayerMessage(string instanceName, double volume)
        {
            this.InstanceName = instanceName;
            this.Command = VideoPlayerCommandEnum.Volume;
            this.Volume = volume;
        }
    }
}
