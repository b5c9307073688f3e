/*
 * Backs a modal video dialog by choosing a file to play and driving the player through messenger
 * messages. ShowDialog builds the view and gives it a view model whose constructor uses the given
 * file or falls back to the first .mp4 in the temp video folder. While the view is visible, each
 * VideoSource change sends an Open or Close message to "VideoPlayerView". A visibility message
 * re-raises that change, so playback starts once the player is shown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using DorsaTia.Commands;
using DorsaTia.Helpers;
using DorsaTia.Views;
using DorsaTia.VideoPlayer.Messages;

namespace DorsaTia.ViewModels
{

	public class ModalVideoViewModel : ViewModelBase
	{
		public static void ShowDialog(Window owner, string videoFilename)
		{
			try
			{
				using var dialog = new ModalVideoView();
				dialog.Owner = owner;
				dialog.DataContext = new ModalVideoViewModel(videoFilename);
				dialog.ShowDialog();
				dialog.Dispose();
			}
			catch (Exception e)
			{
				Trace.WriteLine($"ModalVideoViewModel.ShowDialog failed: {e}", "Error");
			}
			finally
			{
				// Runs in finally, so collection happens after a normal close and after a logged
				// failure alike.
				GC.Collect();
				GC.WaitForPendingFinalizers();
			}
		}

		public Action CloseAction { get; set; }

		#region CloseCommand

		private ICommand closeCommand;

		public ICommand CloseCommand
		{
			get
			{
				return this.closeCommand
				       ?? (this.closeCommand = new CommandHandler(() => ExecuteCloseCommand(), () => true));
			}
		}

		private void ExecuteCloseCommand()
		{
			// The view must set CloseAction before this command runs; left null, the call throws.
			CloseAction();
		}

		#endregion

		#region Constructors

		public ModalVideoViewModel(string videoFilename)
		{
			// A null or missing file falls back to the temp folder; "Clip.MP4" also matches, since
			// names are lower-cased before the check.
			if (videoFilename != null && File.Exists(videoFilename))
			{
				VideoSource = new Uri(videoFilename);
			}
			else
			{
				string path = PathHelper.GetVideoTemp();
				if (Directory.Exists(path) == true && Directory.EnumerateFiles(path).Any(f => f.ToLowerInvariant().EndsWith(".mp4")))
				{
					videoFilename = Directory.EnumerateFiles(path).First(f => f.ToLowerInvariant().EndsWith(".mp4"));
					VideoSource = new Uri(videoFilename);
				}
			}

			// Without this, a source set before the view became visible would never reach the
			// player.
			Messenger.Default.Register<VideoPlayerVisibleChangedMessage>(this, OnVideoPlayerVisibleChanged, false);
		}

		private void OnVideoPlayerVisibleChanged(VideoPlayerVisibleChangedMessage obj)
		{
			// refresh video source once visible
			OnPropertyChanged(nameof(VideoSource));
		}

		#endregion

		#region Override

		public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			// Changes made while the view is hidden are not sent here; the visibility handler
			// replays them later.
			if (View != null && View.IsVisible == true && propertyName == nameof(VideoSource))
			{
				// start playing the video on the player
				if (VideoSource != null)
				{
					Messenger.Default.Send(new VideoPlayerMessage("VideoPlayerView", VideoPlayerCommandEnum.Open, VideoSource));
				}
				else
				{
					// close the video player
					Messenger.Default.Send(new VideoPlayerMessage("VideoPlayerView", VideoPlayerCommandEnum.Close));
				}
			}
			base.OnPropertyChanged(propertyName);
		}

		#endregion

		#region ViewModel properties

		/// <summary>
		/// Null means nothing to play, which sends Close instead of Open.
		/// </summary>
		private Uri videoSource;

		public Uri VideoSource
		{
			get
			{
				return this.videoSource;
			}

			set
			{
				SetProperty(ref this.videoSource, value);
			}
		}

		#endregion

		#region OpenVideoCommand

		private ICommand openVideoCommand;

		public ICommand OpenVideoCommand
		{
			get
			{
				return this.openVideoCommand
				       ?? (this.openVideoCommand = new CommandHandler(() => ExecuteOpenVideoCommand(), () => true));
			}
		}

		private void ExecuteOpenVideoCommand()
		{
			try
			{
				// Clearing first closes the current video, so cancelling the dialog leaves the
				// player empty.
				VideoSource = null;

				OpenFileDialog dialog = new OpenFileDialog
				{
					Title = Properties.Resources.Text_ExportTracksAsGpxFiles,
					Filter = Properties.Resources.Text_FilterVideoFilesMp4AllFiles,
					DefaultExt = "mp4",
					CheckFileExists = true,
					CheckPathExists = true,
					ShowReadOnly = true,
					Multiselect = true,
					InitialDirectory = PathHelper.GetDirectoryOrDefault(VideoHelper.VideoTempPath)
				};

				if (CommonDialogHelper.ShowDialog(dialog) == true)
				{
					// Several files may be selected, but only FileName, the first, is played.
					VideoSource = new Uri(dialog.FileName);
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine($"ModalVideoViewModel.ExecuteOpenVideoCommand failed: {e}", "Error");
				MessageDialog.Show(View, e.Message);
			}
		}

		#endregion
	}
}
