/*
 * Hosts a full-screen video window whose buttons and sliders do not drive the MediaElement
 * directly. Instead they send VideoPlayerMessage objects through the MvvmLight Messenger tagged
 * with InstanceName. OnVideoPlayerMessage receives those messages and runs them, but only while
 * the window is visible and the name matches. A 200 ms DispatcherTimer copies the playback
 * position into videoSlider, and IsManualSliderMove keeps those copies from being sent back as
 * seeks. The constructor switches the whole process to software rendering, and Dispose switches it
 * back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Diagnostics;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.VideoPlayer.Properties;
using WpfMessageBox = System.Windows.MessageBox;
using DorsaTia.VideoPlayer.Helpers;
using DorsaTia.VideoPlayer.Messages;
using System.Windows.Interop;
using System.Windows.Markup;

namespace DorsaTia.VideoPlayer.Views;

/// <summary>
/// Interaction logic for FullScreenPlayerView.xaml
/// </summary>
public partial class FullScreenPlayerView : Window, IDisposable, IComponentConnector
{
    #region Public

    /// <summary>
    /// Address used both to send and to filter messages, so other senders can reach this window by
    /// using the same name.
    /// </summary>
    public const string InstanceName = "FullScreenPlayerView";

    #endregion Public
    #region IDisposable

    public void Dispose()
    {
        Dispose(true);
        GC.Collect();
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Stops the timer and then detaches and closes the player before unhooking its events, so no
    /// handler runs against a half-released element. The null check covers the case where
    /// OnUnloaded already cleared videoPlayer.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (TimerVideoTime != null)
            {
                this.TimerVideoTime.Stop();
                this.timerVideoTime = null;
            }

            if (videoPlayer != null)
            {
                videoPlayer.Stop();
                videoPlayer.Source = null;

                layoutRoot.Children.Remove(videoPlayer);
                videoPlayer.Close();
                UnregisterEvents();
            }
            videoPlayer = null;

            // ProcessRenderMode is process-wide, so this undoes the SoftwareOnly setting made in
            // the constructor for every window in the application.
            RenderOptions.ProcessRenderMode = RenderMode.Default;
        }
    }

    #endregion
    #region Fields

    /// <summary>
    /// Set from NaturalDuration in OnMediaOpened, or zero when the media reports no duration. Zero
    /// turns off both the timer's slider updates and user seeking.
    /// </summary>
    private TimeSpan TotalTime;
    #endregion

    #region Properties

    /// <summary>
    /// True between PreviewMouseDown and PreviewMouseUp on videoSlider, which marks value changes
    /// as coming from the user.
    /// </summary>
    bool IsManualSliderMove { get; set; }

    /// <summary>
    /// Created on first access with a 200 ms interval, so the slider follows playback about five
    /// times a second.
    /// </summary>
    DispatcherTimer TimerVideoTime
    {
        get
        {
            if (this.timerVideoTime == null)
            {
                this.timerVideoTime = new DispatcherTimer();
                this.timerVideoTime.Interval = TimeSpan.FromMilliseconds(200);
                this.timerVideoTime.Tick += new EventHandler(TimerVideoTime_Tick);
            }

            return this.timerVideoTime;
        }
    }
    DispatcherTimer timerVideoTime;
    #endregion

    #region Event handlers

    private void TimerVideoTime_Tick(object sender, EventArgs e)
    {
        if (TotalTime.TotalSeconds > 0 && videoPlayer != null)
        {
            videoSlider.Value = videoPlayer.Position.TotalSeconds;
        }
    }

    #endregion

    #region Properties

    public Uri VideoSource
    {
        get => (Uri)this.GetValue(VideoSourceProperty);
        set => this.SetValue(VideoSourceProperty, value);
    }
    /// <summary>
    /// Start source that OnLoaded hands to the player. VideoPosition is applied right after it, so
    /// playback can resume from a given time.
    /// </summary>
    public static readonly DependencyProperty VideoSourceProperty =
            DependencyProperty.Register(nameof(VideoSource),
            typeof(Uri),
            typeof(FullScreenPlayerView),
            new PropertyMetadata(default(Uri)));


    public TimeSpan VideoPosition
    {
        get => (TimeSpan)this.GetValue(VideoPositionProperty);
        set => this.SetValue(VideoPositionProperty, value);
    }
    public static readonly DependencyProperty VideoPositionProperty =
            DependencyProperty.Register(nameof(VideoPosition),
            typeof(TimeSpan),
            typeof(FullScreenPlayerView),
            new PropertyMetadata(TimeSpan.Zero));

    #endregion

    #region Construction

    public FullScreenPlayerView()
    {
        // Set before InitializeComponent so the window's first render already uses software mode.
        RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
        this.InitializeComponent();

        RegisterEvents();

        Messenger.Default.Register<VideoPlayerMessage>(this, OnVideoPlayerMessage);
    }

    #endregion

    #region Public methods

    private void RegisterEvents()
    {
        this.videoPlayer.MediaOpened += new RoutedEventHandler(this.OnMediaOpened);
        this.videoPlayer.MediaFailed += OnMediaFailed;
        this.videoPlayer.MediaEnded += new RoutedEventHandler(this.OnMediaEnded);
        this.videoPlayer.Loaded += new RoutedEventHandler(this.OnMediaLoaded);
        this.videoPlayer.Unloaded += new RoutedEventHandler(this.OnUnloaded);
        // Manual behaviours mean the element never plays or stops by itself on load or unload.
        // Playback changes only through the Play, Stop and Pause calls in OnVideoPlayerMessage.
        this.videoPlayer.LoadedBehavior = MediaState.Manual;
        this.videoPlayer.UnloadedBehavior = MediaState.Manual;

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

    /// <summary>
    /// Settings store volume on a 0–100 scale, while MediaElement.Volume takes 0–1. For example, 75
    /// becomes 0.75, and a stored 150 gives 1.5, which falls back to 0.5.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        var newVolume = Settings.Default.VideoPlayerVolume / 100;
        this.videoPlayer.Volume = (newVolume >= 0 && newVolume <= 1) ? newVolume : 0.5;  //prevent InvalidArgument for bad values in settings
        this.videoPlayer.Source = this.VideoSource;
        this.videoPlayer.Position = this.VideoPosition;
    }

    /// <summary>
    /// Wired to the player's Unloaded event. It ends this view's playback state and stops listening
    /// for messages, so later messages cannot reach the now-null videoPlayer.
    /// </summary>
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        if(this.videoPlayer != null)
        {
            this.videoPlayer.Source = null;
            this.videoPlayer.Position = TimeSpan.Zero;
            this.videoPlayer = null;
        }

        if (this.timerVideoTime != null)
        {
            this.timerVideoTime.Stop();
            this.timerVideoTime.Tick -= new EventHandler(TimerVideoTime_Tick);
            this.timerVideoTime = null;
        }

        Messenger.Default.Unregister<VideoPlayerMessage>(this);
    }

    private void OnVideoPlayerUnloaded(object sender, RoutedEventArgs e)
    {
        if (this.timerVideoTime != null)
        {
            this.timerVideoTime.Stop();
            this.timerVideoTime = null;
        }

        if (this.videoPlayer != null)
        {
            this.videoPlayer.Source = null;
            this.videoPlayer = null;
        }
    }

    /// <summary>
    /// Runs every command for this view, including those its own buttons send. Any exception,
    /// including NotSupportedException for an unknown command, is traced and swallowed rather than
    /// thrown to the sender.
    /// </summary>
    private void OnVideoPlayerMessage(VideoPlayerMessage message)
    {
        // A hidden window ignores all messages, including its own, so commands sent while it is
        // not visible are lost.
        if (!IsVisible ||   //message not for us
            InstanceName != message.InstanceName)
            return;

        try
        {
            switch (message.Command)
            {
                case VideoPlayerCommandEnum.Open:
                    if (this.videoPlayer.Source != null)
                    {
                        this.videoPlayer.Source = null;
                    }
                    // Play followed by Stop starts loading the new source under manual control and
                    // leaves it stopped at the beginning. OnMediaOpened can then size the slider
                    // before the user presses Play.
                    this.videoPlayer.Source = message.VideoSource;
                    this.videoPlayer.Position = TimeSpan.Zero;
                    this.videoPlayer.Play();
                    this.videoPlayer.Stop();
                    break;
                case VideoPlayerCommandEnum.Play:
                    if (this.videoPlayer.Source != null)
                    {
                        this.videoPlayer.Play();
                    }
                    break;
                case VideoPlayerCommandEnum.Repeat:
                    if (this.videoPlayer.Source != null)
                    {
                        this.videoPlayer.Stop();
                        this.videoPlayer.Position -= TimeSpan.Zero;
                        this.videoPlayer.Play();
                    }
                    break;
                case VideoPlayerCommandEnum.Stop:
                    if (this.videoPlayer.Source != null)
                    {
                        this.videoPlayer.Stop();
                    }
                    // Runs even without a source, so a later Play starts from the beginning.
                    this.videoPlayer.Position = TimeSpan.Zero;
                    break;
                case VideoPlayerCommandEnum.Pause:
                    if (this.videoPlayer.Source != null)
                    {
                        this.videoPlayer.Pause();
                    }
                    break;
                case VideoPlayerCommandEnum.SetPosition:
                    if (this.videoPlayer.Source != null)
                    {
                        // The player pauses before seeking, so a drag on the slider leaves
                        // playback paused at the chosen time until Play or Continue is sent.
                        this.videoPlayer.Pause();
                        this.videoPlayer.Position = message.Position;
                    }
                    break;
                case VideoPlayerCommandEnum.Mute:
                    this.videoPlayer.IsMuted = true;
                    break;
                case VideoPlayerCommandEnum.UnMute:
                    this.videoPlayer.IsMuted = false;
                    break;
                case VideoPlayerCommandEnum.Volume:
                    this.videoPlayer.Volume = message.Volume;
                    break;
                case VideoPlayerCommandEnum.Continue:
                    if (this.videoPlayer.Source != null)
                    {
                        this.videoPlayer.Play();
                    }
                    break;
                // Unlike the other playback cases, this one does not check Source. It stops,
                // rewinds and releases the media.
                case VideoPlayerCommandEnum.Close:
                    this.videoPlayer.Stop();
                    this.videoPlayer.Position = TimeSpan.Zero;
                    this.videoPlayer.Source = null;
                    break;
                default:
                    throw new NotSupportedException("Not supported command in OnVideoPlayerMessage");
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"FullScreenPlayerView.OnVideoPlayerMessage failed: {ex}", TraceCategories.Error);
        }
    }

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

    /// <summary>
    /// Runs only while visible, so changes made while the window is hidden are neither saved nor
    /// sent. Values outside 0–100 are dropped. An accepted value is saved, then sent scaled to 0–1,
    /// so 40 goes out as 0.4.
    /// </summary>
    private void OnVolumeChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (IsVisible)
        {
            var newValue = e.NewValue;
            if (newValue >= 0 && newValue <= 100)
            {
                Settings.Default.VideoPlayerVolume = newValue; //saving new value
                Settings.Default.Save();

                Messenger.Default.Send(new VideoPlayerMessage(InstanceName, newValue / 100));
            }
        }
    }

    private void VideoSlider_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        this.IsManualSliderMove = true;
    }

    private void VideoSlider_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        this.IsManualSliderMove = false;
    }

    /// <summary>
    /// The timer's writes to videoSlider.Value also fire this handler. Seeking only while the mouse
    /// is down keeps playback from being paused and re-seeked every 200 ms.
    /// </summary>
    private void VideoSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        try
        {
            //Slider_ValueChanged is being called also when we set slider vluve in DispatcherTimer_Tick method and then we are calling SetPosition.
            //We want to change position only when IsManualSliderMove is set (SetPosition is really time consuming)
            if (!IsManualSliderMove) //dt_Tick triggers set position 
                return;

            if (TotalTime.TotalSeconds > 0)
            {
                // The slider works in seconds, since OnMediaOpened sets Maximum to
                // TotalTime.TotalSeconds, so a value of 42.5 seeks to 42.5 seconds.
                Messenger.Default.Send(new VideoPlayerMessage(InstanceName, TimeSpan.FromSeconds(videoSlider.Value)));
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"VideoSlider_ValueChanged failed: {ex}", TraceCategories.Error);
        }
    }

    /// <summary>
    /// For a 90-second clip, the slider range becomes 0–90 and the timer starts. Media without a
    /// known duration gets a 0–0 slider and a stopped timer, which also turns off seeking.
    /// </summary>
    private void OnMediaOpened(object sender, RoutedEventArgs e)
    {
        if (videoPlayer.NaturalDuration.HasTimeSpan)
        {
            this.TotalTime = videoPlayer.NaturalDuration.TimeSpan;
            this.videoSlider.Maximum = TotalTime.TotalSeconds;
            this.videoSlider.Minimum = 0;
            this.videoSlider.Value = 0;
            this.TimerVideoTime.Start();
        }
        else
        {
            this.TotalTime = TimeSpan.Zero;
            this.videoSlider.Maximum = 0;
            this.videoSlider.Minimum = 0;
            this.videoSlider.Value = 0;
            this.TimerVideoTime.Stop();
        }
    }

    private void OnMediaFailed(object sender, ExceptionRoutedEventArgs e)
    {
        // Only the slider is reset. TotalTime and the timer keep their previous state.
        this.videoSlider.Value = 0;

        Trace.WriteLine($"FullScreenPlayerView.OnMediaFailed: {e.ErrorException}", TraceCategories.Error);
    }

    private void OnMediaEnded(object sender, RoutedEventArgs e)
    {
    }

    // MediaElement Loaded event handler.
    private void OnMediaLoaded(object sender, RoutedEventArgs e)
    {
    }

    #endregion

    /// <summary>
    /// Broadcasts this window's visibility under InstanceName so other listeners can react when the
    /// full-screen view appears or hides.
    /// </summary>
    private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        Messenger.Default.Send(new VideoPlayerVisibleChangedMessage(InstanceName, (bool)e.NewValue));
    }
}
