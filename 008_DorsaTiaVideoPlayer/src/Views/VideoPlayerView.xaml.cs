/*
 * Hosts a WPF MediaElement with a seek slider, transport buttons, a volume control, and share and
 * full-screen actions. Buttons and the slider never call the player directly. They send
 * VideoPlayerMessage instances through the MvvmLight default messenger, and OnVideoPlayerMessage
 * carries them out only while the control is visible. A 200 ms timer, started on MediaOpened,
 * copies the playback position into the slider, and a mouse-down flag keeps those updates from
 * being sent back as seeks. Volume is stored in user settings on a 0 to 100 scale and applied on a
 * 0 to 1 scale. Dispose stops playback, releases the element and restores the process render mode.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DorsaTia.VideoPlayer.Helpers;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.VideoPlayer.Messages;

namespace DorsaTia.VideoPlayer.Views
{
    public partial class VideoPlayerView : UserControl, IDisposable
    {
        /// <summary>
        /// Every instance of this view uses the same name, so any visible instance acts on a
        /// message addressed to it.
        /// </summary>
        public const string InstanceName = "VideoPlayerView";

        /// <summary>
        /// Stays zero until MediaOpened reports a duration; while it is zero, timer ticks and
        /// slider drags are ignored.
        /// </summary>
        private TimeSpan TotalTime;
        private DispatcherTimer timerVideoTime;
        /// <summary>
        /// Created on first use with its Tick handler attached, so the timer can be dropped on
        /// unload and rebuilt when media opens again.
        /// </summary>
        private DispatcherTimer TimerVideoTime
        {
            get
            {
                if (timerVideoTime == null)
                {
                    timerVideoTime = new DispatcherTimer();
                    timerVideoTime.Interval = TimeSpan.FromMilliseconds(200);
                    timerVideoTime.Tick += TimerVideoTime_Tick;
                }
                return timerVideoTime;
            }
        }
        /// <summary>
        /// True between mouse down and mouse up on the slider, which tells user drags apart from
        /// timer updates.
        /// </summary>
        private bool IsManualSliderMove { get; set; }

        public void Dispose()
        {
            Dispose(true);
            GC.Collect();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The timer stops first, before the player field is nulled, because Tick reads the
        /// player's position. The element is then stopped, emptied, detached from its panel and
        /// closed before its handlers are removed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            TimerVideoTime.Stop();
            timerVideoTime = null;

            videoPlayer.Stop();
            videoPlayer.Source = null;
            this.mediaElementDockPanel.Children.Remove(videoPlayer);
            videoPlayer.Close();

            UnregisterEvents();

            videoPlayer = null;

            // Undoes the process-wide software rendering switched on in the constructor.
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.Default;
        }

        private void TimerVideoTime_Tick(object sender, EventArgs e)
        {
            if (TotalTime.TotalSeconds > 0)
            {
                // Setting Value raises ValueChanged, which ignores the change unless the mouse is
                // down on the slider.
                this.videoSlider.Value = videoPlayer.Position.TotalSeconds;
            }
        }

        public VideoPlayerView()
        {
            // Applies to the whole process, not just this control, and is set before the visual
            // tree is built.
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;

            InitializeComponent();

            this.RegisterEvents();

            // The view receives its own button messages through this registration.
            Messenger.Default.Register<VideoPlayerMessage>(this, OnVideoPlayerMessage);
        }

        private void RegisterEvents()
        {
            this.videoPlayer.MediaOpened += OnMediaOpened;
            this.videoPlayer.MediaFailed += OnMediaFailed;
            this.videoPlayer.MediaEnded += OnMediaEnded;
            this.videoPlayer.Loaded += OnMediaLoaded;
            this.videoPlayer.Unloaded += OnUnloaded;

            // Manual behaviour means media only starts, pauses or stops through the explicit calls
            // made in OnVideoPlayerMessage.
            this.videoPlayer.LoadedBehavior = MediaState.Manual;
            this.videoPlayer.UnloadedBehavior = MediaState.Manual;

            // Lets the displayed frame follow Position changes while paused, which seeking from
            // the slider relies on.
            this.videoPlayer.ScrubbingEnabled = true;
        }

        private void UnregisterEvents()
        {
            this.videoPlayer.MediaOpened -= OnMediaOpened;
            this.videoPlayer.MediaFailed -= OnMediaFailed;
            this.videoPlayer.MediaEnded -= OnMediaEnded;
            this.videoPlayer.Loaded -= OnMediaLoaded;
            this.videoPlayer.Unloaded -= OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Stored volume is on a 0 to 100 scale, while MediaElement expects 0 to 1, e.g. 50
            // becomes 0.5.
            double volume = Properties.Settings.Default.VideoPlayerVolume / 100;

            if ((volume >= 0) && (volume <= 1))
            {
                this.videoPlayer.Volume = volume;
            }
            else
            {
                // A stored value outside 0 to 100, e.g. 150 giving 1.5, falls back to half volume.
                this.videoPlayer.Volume = 0.5;
            }
        }

        /// <summary>
        /// Wired to the media element's Unloaded event. The timer is torn down, and messages stop
        /// arriving until OnMediaLoaded registers again.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (this.timerVideoTime != null)
            {
                this.timerVideoTime.Stop();
                this.timerVideoTime.Tick -= TimerVideoTime_Tick;
                this.timerVideoTime = null;
            }

            // Deregister for all messages
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<VideoPlayerMessage>(this);
        }

        /// <summary>
        /// Stops and drops the timer only; the message registration and the Tick subscription stay
        /// as they were.
        /// </summary>
        private void OnVideoPlayerUnloaded(object sender, RoutedEventArgs e)
        {
            if (this.timerVideoTime != null)
            {
                this.timerVideoTime.Stop();
                this.timerVideoTime = null;
            }
        }

        private void OnVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Forwards the new IsVisible state under this view's shared instance name.
            Messenger.Default.Send(new VideoPlayerVisibleChangedMessage(InstanceName, (bool)e.NewValue));
        }

        private void OnMediaOpened(object sender, RoutedEventArgs e)
        {
            // NaturalDuration has no time span for media without a known length.
            if (videoPlayer.NaturalDuration.HasTimeSpan)
            {
                this.TotalTime = videoPlayer.NaturalDuration.TimeSpan;
                // Slider units are seconds, e.g. a 90-second clip gives a range of 0 to 90.
                this.videoSlider.Maximum = this.TotalTime.TotalSeconds;
                this.videoSlider.Minimum = 0;
                this.videoSlider.Value = 0;
                this.TimerVideoTime.Start();
            }
            else
            {
                // Without a duration the slider collapses to 0 and the timer stops, which also
                // disables seeking.
                this.TotalTime = TimeSpan.Zero;
                this.videoSlider.Maximum = 0;
                this.videoSlider.Minimum = 0;
                this.videoSlider.Value = 0;
                this.TimerVideoTime.Stop();
            }
        }

        private void OnMediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            this.videoSlider.Value = 0;

            // Failures are only traced; the slider is reset, but the source is left as it was.
            Trace.WriteLine(String.Format("VideoPlayerView.OnMediaFailed: {0}", e.ErrorException), "Error");
        }

        private void OnMediaEnded(object sender, RoutedEventArgs e)
        {
        }

        private void OnMediaLoaded(object sender, RoutedEventArgs e)
        {
            // Unregistering first keeps a repeated Loaded event from adding a second handler for
            // the same message.
            Messenger.Default.Unregister<VideoPlayerMessage>(this);
            Messenger.Default.Register<VideoPlayerMessage>(this, OnVideoPlayerMessage);
        }

        private void OnVideoPlayerMessage(VideoPlayerMessage message)
        {
            // Hidden views ignore every command, including the ones their own buttons send.
            if ((this.IsVisible == false) || (InstanceName != message.InstanceName))
            {
                return;
            }

            try
            {
                switch (message.Command)
                {
                    case VideoPlayerCommandEnum.Open:

                        // Releases any current media before the new source is assigned.
                        if (videoPlayer.Source != null)
                        {
                            videoPlayer.Source = null;
                        }

                        videoPlayer.Source = message.VideoSource;
                        videoPlayer.Position = TimeSpan.Zero;

                        // Calling Play and then Stop at once makes the Manual-mode element open
                        // the media, raising MediaOpened to set up the slider, without leaving it
                        // playing.
                        this.videoPlayer.Play();
                        this.videoPlayer.Stop();

                        break;

                    case VideoPlayerCommandEnum.Play:

                        if (videoPlayer.Source != null)
                        {
                            this.videoPlayer.Play();
                        }

                        break;

                    case VideoPlayerCommandEnum.Repeat:

                        if (videoPlayer.Source != null)
                        {
                            // Stop returns a MediaElement to the start, so Play then replays from
                            // the beginning.
                            this.videoPlayer.Stop();
                            this.videoPlayer.Position -= TimeSpan.Zero;
                            this.videoPlayer.Play();
                        }

                        break;

                    case VideoPlayerCommandEnum.Stop:

                        if (videoPlayer.Source != null)
                        {
                            this.videoPlayer.Stop();
                        }

                        // The position is reset even when no source is loaded.
                        videoPlayer.Position = TimeSpan.Zero;

                        break;

                    case VideoPlayerCommandEnum.Pause:

                        if (videoPlayer.Source != null)
                        {
                            this.videoPlayer.Pause();
                        }

                        break;

                    case VideoPlayerCommandEnum.SetPosition:

                        if (videoPlayer.Source != null)
                        {
                            // Seeking pauses playback, so after a slider drag the user must press
                            // Play again.
                            this.videoPlayer.Pause();
                            this.videoPlayer.Position = message.Position;
                        }

                        break;

                    case VideoPlayerCommandEnum.Mute:

                        // Mute, UnMute and Volume need no loaded source; they only set element
                        // properties.
                        this.videoPlayer.IsMuted = true;
                        break;

                    case VideoPlayerCommandEnum.UnMute:

                        this.videoPlayer.IsMuted = false;
                        break;

                    case VideoPlayerCommandEnum.Volume:

                        videoPlayer.Volume = message.Volume;
                        break;

                    // Continue behaves exactly like Play.
                    case VideoPlayerCommandEnum.Continue:

                        if (videoPlayer.Source != null)
                        {
                            this.videoPlayer.Play();
                        }

                        break;

                    case VideoPlayerCommandEnum.Close:

                        // Stopped and rewound before the source is cleared and the element closed,
                        // which releases the media.
                        this.videoPlayer.Stop();
                        videoPlayer.Position = TimeSpan.Zero;
                        this.videoPlayer.Source = null;
                        this.videoPlayer.Close();
                        
                        break;

                    default:
                        // An undefined enum value lands here; the exception is caught below and
                        // only traced.
                        throw new NotSupportedException("Not supported command in OnVideoPlayerMessage");
                }

            }
            catch (Exception e)
            {
                // Errors from any command are logged and swallowed, never passed back to the
                // sender.
                Trace.WriteLine(String.Format("VideoPlayer.OnVideoPlayerMessage failed: {0}", e), "Error");
            }
        }

        private void VideoSlider_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The preview event fires before the slider handles the click, so the flag is already
            // set when ValueChanged follows.
            this.IsManualSliderMove = true;
        }

        private void VideoSlider_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            this.IsManualSliderMove = false;
        }

        private void VideoSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // Timer-driven changes arrive with the flag clear and are dropped; otherwise each
                // tick would seek and pause playback.
                if (!this.IsManualSliderMove)
                    return;

                if (this.TotalTime.TotalSeconds > 0)
                {
                    // The slider value is in seconds, e.g. 30.5 becomes a seek to 00:00:30.5 sent
                    // via the messenger.
                    Messenger.Default.Send(new VideoPlayerMessage(InstanceName, TimeSpan.FromSeconds(this.videoSlider.Value)));
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("VideoSlider_ValueChanged failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Transport buttons only post messages; OnVideoPlayerMessage performs the action if this
        /// view is visible.
        /// </summary>
        private void OnButtonPlay(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new VideoPlayerMessage(InstanceName, VideoPlayerCommandEnum.Play));
        }

        private void OnButtonPause(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new VideoPlayerMessage(InstanceName, VideoPlayerCommandEnum.Pause));
        }

        private void OnButtonRepeat(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new VideoPlayerMessage(InstanceName, VideoPlayerCommandEnum.Repeat));
        }

        private void OnButtonMute(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new VideoPlayerMessage(InstanceName, VideoPlayerCommandEnum.Mute));
        }

        private void OnButtonUnMute(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new VideoPlayerMessage(InstanceName, VideoPlayerCommandEnum.UnMute));
        }

        private void OnVolumeChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Changes made while the view is hidden are neither saved nor applied.
            if (!this.IsVisible)
                return;

            double value = (double)e.NewValue;

            if ((value >= 0) && (value <= 100.0))
            {
                // Saved at once so the next load starts at this level, e.g. 75 saves 75 and sends
                // 0.75 to the player.
                Properties.Settings.Default.VideoPlayerVolume = value;
                Properties.Settings.Default.Save();
            }

            if ((value >= 0) && (value <= 100.0))
            {
                Messenger.Default.Send(new VideoPlayerMessage(InstanceName, value / 100.0));
            }
        }

        private void OnButtonShare(object sender, RoutedEventArgs e)
        {
            // Null-conditional access gives null when there is no player or no source; only an
            // existing local file is shared.
            string filename = videoPlayer?.Source?.LocalPath;
            if (filename != null && File.Exists(filename))
            {
                Messenger.Default.Send(new ShareVideoMessage(filename));
            }
        }

        private void OnButtonFullscreen(object sender, RoutedEventArgs e)
        {
            try
            {
                // May be null if the control has no window ancestor, in which case the dialog gets
                // no owner.
                Window window = UIHelper.FindVisualParent<Window>(this);

                // The inline player is paused before the modal full-screen view takes over from
                // the same source and position.
                Messenger.Default.Send(new VideoPlayerMessage(InstanceName, VideoPlayerCommandEnum.Pause));

                using (FullScreenPlayerView fullScreenVideoPlayer = new FullScreenPlayerView())
                {
                    fullScreenVideoPlayer.Owner = window;
                    fullScreenVideoPlayer.VideoSource = videoPlayer.Source;
                    fullScreenVideoPlayer.VideoPosition = videoPlayer.Position;
                    // ShowDialog blocks until the full-screen view closes.
                    fullScreenVideoPlayer.ShowDialog();
                    fullScreenVideoPlayer.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Failures here are shown in a message box rather than traced like the other
                // handlers.
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
