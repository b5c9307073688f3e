/*
 * Records a sequence of screenshots as numbered PNG frames in a temp folder and has ffmpeg encode
 * them into an MP4 file. Open comes first: it locates ffmpeg and ffprobe or offers to install
 * them, sets the shared static temp folder and output path, creates the frame list, resets the
 * counter and empties the folder. AppendFrame then writes each screenshot as the next
 * frame_NNNN.png. RenderVideoAsync feeds that numbered pattern to ffmpeg with rates from the
 * settings, shows progress through ProgressInfoManager and announces Started, Success or Error
 * through the Messenger.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.IO;

using DorsaTia.ViewModels;
using DorsaTia.Managers;
using DorsaTia.Views;
using Resources = DorsaTia.Properties.Resources;
using Settings = DorsaTia.Properties.Settings;
using Xabe.FFmpeg;
using DorsaTia.CustomControls;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using DorsaTia.Messages;
using GalaSoft.MvvmLight.Messaging;
using Xabe.FFmpeg.Events;

namespace DorsaTia.Helpers
{
    [Localizable(true)]
    public class VideoHelper
    {
        private int width = 0;
        private int height = 0;
        /// <summary>
        /// Number of the next frame file; Open resets it to 0, so each recording starts at
        /// frame_0000.png and the numbered sequence read by ffmpeg has no gaps.
        /// </summary>
        private int frameCounter = 0;
        
        /// <summary>
        /// Full paths of the frames written so far, in order; it is null until Open has run, so
        /// AppendFrame needs Open first.
        /// </summary>
        public List<string> Frames { get; private set; }

        /// <summary>
        /// These three are static and shared by all instances; Open sets them and RenderVideoAsync
        /// takes its output path from VideoFilenameTemp.
        /// </summary>
        public static string VideoTempPath { get; private set; }
        public static string VideoFilenameTemp { get; private set; }
        public static string CurrentTrackDefaultName { get; private set; }

        public void Open(Window parent, string currentTrackName, int width, int height)
        {
            // The application's own ffmpeg folder is used only when both executables are there;
            // otherwise the lookup falls back to PathHelper.GetFullPath, where an empty result for
            // either one counts as not found.
            if (File.Exists(Path.Combine(PathHelper.GetFFMPEGFolder(), "ffmpeg.exe")) && File.Exists(Path.Combine(PathHelper.GetFFMPEGFolder(), "ffprobe.exe")))
            {
                FFmpeg.SetExecutablesPath(PathHelper.GetFFMPEGFolder(), "ffmpeg", "ffprobe");
            }
            else
            {
                var ffmpegPath = PathHelper.GetFullPath("ffmpeg.exe");
                var ffprobePath = PathHelper.GetFullPath("ffprobe.exe");

                if (string.IsNullOrEmpty(ffmpegPath) || string.IsNullOrEmpty(ffprobePath))
                {
                    var choice = MessageBoxEx.Show(Resources.Message_FFMPEGNotFoundInstall, Resources.Message_ComponentMissing, MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                    // Cancel here, or a failed installation below, leaves Open before the paths,
                    // the frame list and the temp folder are touched.
                    if (choice != MessageBoxResult.OK)
                    {
                        return;
                    }
                    if (!FFMPEGInstaller.TryInstallFFMPEG(parent))
                    {
                        MessageBoxEx.Show(Resources.Message_FFMPEGInstallationFailed, Resources.Message_ComponentMissing, MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    ffmpegPath = File.Exists(Path.Combine(PathHelper.GetFFMPEGFolder(), "ffmpeg.exe")) ? Path.Combine(PathHelper.GetFFMPEGFolder(), "ffmpeg.exe") : PathHelper.GetFullPath("ffmpeg.exe");
                }

                // Both executables are taken from the directory of ffmpeg.exe; ffprobePath served
                // only the not-found check above.
                FFmpeg.SetExecutablesPath(Path.GetDirectoryName(ffmpegPath), "ffmpeg", "ffprobe");
            }

            CurrentTrackDefaultName = currentTrackName;
            VideoTempPath = PathHelper.GetVideoTemp();
            // For example, a track named Alps.gpx gives Alps.mp4 inside the temp folder.
            VideoFilenameTemp = Path.Combine(VideoTempPath, Path.GetFileNameWithoutExtension(CurrentTrackDefaultName) + ".mp4");
            Frames = new List<string>();
            frameCounter = 0;

            this.width = width;
            this.height = height;

            // Delete old frames
            foreach (var file in Directory.EnumerateFiles(VideoTempPath))
            {
                // Every file in the temp folder is removed, including an earlier MP4, so leftover
                // frames with higher numbers cannot be appended to the new video.
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
        }

        public void AppendFrame(BitmapSource screenshot)
        {
            // Without a configured ffmpeg path the frame is dropped silently, since no encoder
            // could use it.
            if (String.IsNullOrEmpty(FFmpeg.ExecutablesPath))
            {
                return;
            }
            using (System.Drawing.Bitmap bitmap = BitmapHelper.BitmapFromSource(screenshot))
            {
                // Post-increment: the first frame is frame_0000.png and the next frame_0001.png;
                // D4 matches the %04d pattern used when rendering.
                string filename = Path.Combine(PathHelper.GetVideoTemp(), $"frame_{frameCounter++:D4}.png");
                bitmap.Save(filename);
                Frames.Add(filename);
            }
        }

        /// <summary>
        /// Because this is async void, callers cannot await it or catch its errors; the outcome
        /// arrives only as a VideoRendererMessage through the Messenger.
        /// </summary>
        public async void RenderVideoAsync(Window parent)
        {
            if (String.IsNullOrEmpty(FFmpeg.ExecutablesPath))
            {
                return;
            }
            if (!File.Exists(Path.Combine(FFmpeg.ExecutablesPath, "ffmpeg.exe")))
            {
                MessageBoxEx.Show("ffmpeg.exe not found.", Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            try
            {
                // Show a progress indicator window

                ProgressInfoManager.Current.Open(parent as MainWindow, 0, 100, 0, Resources.Progress_VideoProcessingActive, true, nameof(RenderVideoAsync));

                // Delete previously rendered file
                if (File.Exists(VideoFilenameTemp))
                {
                    File.Delete(VideoFilenameTemp);
                }

                var conversion = FFmpeg.Conversions.New();
                try
                {
                    Messenger.Default.Send(new VideoRendererMessage(VideoRendererMessage.StatusEnum.Started));
                    // Removing the handler before adding it keeps it subscribed at most once.
                    conversion.OnProgress -= Conversion_OnProgress;
                    conversion.OnProgress += Conversion_OnProgress;
                    conversion.SetOverwriteOutput(true);
                    // -framerate before -i sets the rate at which the PNG sequence is read, while
                    // -r below sets the output rate; both come from VideoFrameRate.
                    conversion.AddParameter($"-framerate {Settings.Default.VideoFrameRate}", ParameterPosition.PostInput);
                    conversion.AddParameter($"-i \"{PathHelper.GetVideoTemp()}\\frame_%04d.png\"", ParameterPosition.PostInput);
                    conversion.AddParameter($"-c:v libx264", ParameterPosition.PostInput);
                    conversion.AddParameter($"-r {Settings.Default.VideoFrameRate}", ParameterPosition.PostInput);
                    conversion.AddParameter($"-pix_fmt yuv420p", ParameterPosition.PostInput);
                    // libx264 with yuv420p needs even dimensions, so the crop trims odd edges: a
                    // 1001x701 capture becomes 1000x700.
                    conversion.AddParameter($"-vf \"crop=trunc(iw/2)*2:trunc(ih/2)*2\"", ParameterPosition.PostInput);
                    // Bitrate, maximum rate and buffer size are settings in megabits; for example,
                    // VideoBitrate 8 gives -b:v 8M.
                    conversion.AddParameter($"-b:v {Settings.Default.VideoBitrate}M", ParameterPosition.PostInput);
                    conversion.AddParameter($"-maxrate {Settings.Default.VideoBitrateMax}M", ParameterPosition.PostInput);
                    conversion.AddParameter($"-bufsize {Settings.Default.VideoBufferSize}M", ParameterPosition.PostInput);
                    conversion.SetOutput(VideoFilenameTemp);
                    await conversion.Start();
                    Thread.Sleep(200);
                    // Check file was created
                    if (File.Exists(VideoFilenameTemp))
                    {
                        try
                        {
                            // Opening the finished file checks that it can be read; if opening
                            // fails, Error is sent.
                            using (var fs = File.OpenRead(VideoFilenameTemp))
                            {
                                fs.Seek(0, SeekOrigin.Begin);
                                fs.Close();
                            }
                        }
                        catch (Exception)
                        {
                            Messenger.Default.Send(new VideoRendererMessage(VideoRendererMessage.StatusEnum.Error));
                        }
                        ProgressInfoManager.Current.Close(false, nameof(RenderVideoAsync));
                        Messenger.Default.Send(new VideoRendererMessage(VideoRendererMessage.StatusEnum.Success));
                    }
                    else
                    {
                        ProgressInfoManager.Current.Close(false, nameof(RenderVideoAsync));
                        Messenger.Default.Send(new VideoRendererMessage(VideoRendererMessage.StatusEnum.Error));
                    }
                }
                catch (Exception ex)
                {

                    // Failures while building or running the conversion close the progress window
                    // and send Error; the outer catch only logs, for example when opening the
                    // progress window fails.
                    System.Diagnostics.Trace.WriteLine($"Rendering video with ffmpeg failed: {ex}");
                    ProgressInfoManager.Current.Close(false, nameof(RenderVideoAsync));
                    Messenger.Default.Send(new VideoRendererMessage(VideoRendererMessage.StatusEnum.Error));
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Rendering the video failed.\n" + ex.Message, "Error");
            }

        }

        private void Conversion_OnProgress(object sender, ConversionProgressEventArgs args)
        {
            // Percentages outside 0 to 100 are ignored rather than passed to the progress window.
            if(args.Percent >= 0 && args.Percent <= 100)
            {
                ProgressInfoManager.Current.ReportProgress(Resources.Progress_VideoProcessingActive, args.Percent, nameof(Conversion_OnProgress));
                System.Diagnostics.Trace.WriteLine($"Video rendering active: Percent: {args.Percent} Duration: {args.Duration} Length: {args.TotalLength}");
            }
        }
    }
}
