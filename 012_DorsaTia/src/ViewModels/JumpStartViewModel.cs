/*
 * Backs the jump-start tutorial window. It lists the valid video files found in the tutorials
 * folder, picks one to show, and turns selection changes into play or stop messages for the
 * embedded player. The static Show, ShowDialog and ShowVideo methods create the window and set a
 * new instance as its data context; ShowVideo may first offer to download a missing video.
 * Messenger registrations let player visibility changes replay the selection and let download
 * notifications reload the list. Play and stop messages for the embedded player go through the
 * OnPropertyChanged override, so they are sent only while the view is visible; the full-screen
 * player is addressed directly.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Services;
using DorsaTia.VideoPlayer.Messages;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
	/// <summary>
	///   The View Model for the  JumpStartView
	/// </summary>
	public class JumpStartViewModel : ViewModelBase, IWindowPersistance
	{
		#region Constructors

		/// <summary>
		/// Builds the list and then picks a tutorial in three steps. First it tries the first
		/// tutorial whose culture display name equals the saved UI culture setting, ignoring case.
		/// Failing that, it takes the first one whose name starts with "01" in the default culture.
		/// Failing that, it takes the first file in the list. With an empty folder nothing is
		/// selected.
		/// </summary>
		public JumpStartViewModel()
		{
			RefreshTutorials();
			if (Tutorials.Count > 0)
			{
				if (Tutorials.Any(t => t.Culture != null))
				{
					SelectedTutorial = Tutorials.FirstOrDefault(t => (t.Culture != null) && t.Culture.DisplayName.Equals(Settings.Default.CurrentUICulture, StringComparison.InvariantCultureIgnoreCase));
				}
				if (SelectedTutorial == null)
				{
					SelectedTutorial = Tutorials.FirstOrDefault(t => t.Name.StartsWith("01") && (t.Culture != null) && t.Culture.DisplayName.Equals(UiCulture.DefaultCulture.DisplayName, StringComparison.InvariantCultureIgnoreCase));
					if (SelectedTutorial == null)
					{
						SelectedTutorial = Tutorials.FirstOrDefault();
					}
				}
			}

			#region Messenger Registrations

			Messenger.Default.Register<VideoPlayerVisibleChangedMessage>(this, OnVideoPlayerVisibleChanged);
			Messenger.Default.Register<JumpStartDownloadMessage>(this, OnJumpStartDownloadChanged);

			#endregion
		}

		/// <summary>
		/// Opens on a named video. The list and selection are prepared by InitializeViewModel,
		/// which may prompt for a download first.
		/// </summary>
		public JumpStartViewModel(string videoName)
		{
			InitializeViewModel(videoName);
		}

		#endregion

		#region Members

		/// <summary>
		/// The videoName should be the filename without a file extension
		/// </summary>
		/// <param name="videoName"></param>
		private void InitializeViewModel(string videoName)
		{
			try
			{
				// Any path containing videoName as a substring counts as present, so no prompt
				// appears when a longer file name includes it.
				var tutorials = Directory.EnumerateFiles(PathHelper.GetTutorialsTargetFolder());
				if ((tutorials == null) || !tutorials.Any(f => f.Contains(videoName)))
				{
					// The video is downloaded into the tutorials folder under videoName only when
					// the user answers OK. On Cancel, or when the file is already present, the
					// code goes straight on to list whatever files exist. A failed download shows
					// the name and returns before the list is loaded.
					if (MessageBoxEx.Show(Resources.Text_DownloadTutorialVideo, Resources.Text_JumpStart, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
					{
						var targetFilename = Path.Combine(PathHelper.GetTutorialsTargetFolder(), videoName);
						if (!AzureStorageHelper.DownloadTutorialVideo(View, videoName, targetFilename))
						{
							MessageDialog.Show(Resources.Error_DownloadTutorialFailed + Environment.NewLine + Environment.NewLine + videoName);
							return;
						}
					}
				}

				RefreshTutorials();
				if (Tutorials.Count > 0)
				{
					// When an exact file exists at folder/videoName, the tutorial whose file name
					// equals videoName is selected. Otherwise the same culture fallback as the
					// default constructor applies.
					if (!string.IsNullOrEmpty(videoName) && File.Exists(Path.Combine(PathHelper.GetTutorialsTargetFolder(), videoName)))
					{
						SelectedTutorial = Tutorials.FirstOrDefault(t => t.Filename == videoName);
					}
					else
					{
						if (Tutorials.Any(t => t.Culture != null))
						{
							SelectedTutorial = Tutorials.FirstOrDefault(t => (t.Culture != null) && t.Culture.DisplayName.Equals(Settings.Default.CurrentUICulture, StringComparison.InvariantCultureIgnoreCase));
						}

						if (SelectedTutorial == null)
						{
							SelectedTutorial = Tutorials.FirstOrDefault(t => t.Name.StartsWith("01") && (t.Culture != null) && t.Culture.DisplayName.Equals(UiCulture.DefaultCulture.DisplayName, StringComparison.InvariantCultureIgnoreCase));
							if (SelectedTutorial == null)
							{
								SelectedTutorial = Tutorials.FirstOrDefault();
							}
						}
					}
				}

				#region Messenger Registrations

				Messenger.Default.Register<VideoPlayerVisibleChangedMessage>(this, OnVideoPlayerVisibleChanged);
				Messenger.Default.Register<JumpStartDownloadMessage>(this, OnJumpStartDownloadChanged);

				#endregion
			}
			catch (Exception ex)
			{
				// Any failure here, including a missing tutorials folder, is only traced. The
				// instance keeps whatever list and selection it had reached.
				System.Diagnostics.Trace.WriteLine(string.Format("JumpStartViewModel.Constructor failed: {0}", ex), "Error");
			}
		}

		/// <summary>
		/// Opens the window without blocking, but only when the start-page setting is on or
		/// forceShowDialog is true, and only if the view reports HasTutorial. Otherwise the window
		/// object is dropped without being shown.
		/// </summary>
		public static void Show(Window owner, bool forceShowDialog = false)
		{
			if (Settings.Default.DisplayStartPage || forceShowDialog)
			{
				var jumpStartView = new JumpStartView { Owner = owner };
				jumpStartView.DataContext = new JumpStartViewModel();
				if (jumpStartView.HasTutorial)
				{
					jumpStartView.Show();
				}
			}
		}

		/// <summary>
		/// Modal counterpart of Show. The call blocks until the window closes, after which the view
		/// is disposed.
		/// </summary>
		public static void ShowDialog(Window owner, bool forceShowDialog = false)
		{
			if (Settings.Default.DisplayStartPage || forceShowDialog)
			{
				var jumpStartView = new JumpStartView { Owner = owner };
				jumpStartView.DataContext = new JumpStartViewModel();
				if (jumpStartView.HasTutorial)
				{
					jumpStartView.ShowDialog();
					jumpStartView.Dispose();
					jumpStartView = null;
				}
			}
		}

		/// <summary>
		/// Maps videoKey to a file name and opens the window modally regardless of the start-page
		/// setting. An unknown key shows an error box instead.
		/// </summary>
		public static void ShowVideo(Window owner, string videoKey)
		{
			var videoName = VideoMappingManager.GetVideoName(videoKey);
			if (string.IsNullOrEmpty(videoName))
			{
				MessageBoxEx.Show("The requested video cannot be found.", Resources.Error_AnErrorOccured, MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}

			var jumpStartView = new JumpStartView { Owner = owner, DataContext = new JumpStartViewModel(videoName) };
			jumpStartView.ShowDialog();
			jumpStartView.Dispose();
		}

		/// <summary>
		///   Handles the Messenger VideoPlayerVisibleChangedMessage event
		/// </summary>
		/// <param name="message"></param>
		private void OnVideoPlayerVisibleChanged(VideoPlayerVisibleChangedMessage message)
		{
			// When the embedded player reappears, SelectedTutorial is raised again.
			// OnPropertyChanged then sends Play for the current file, or Stop if the file is gone.
			if (message.InstanceName == "VideoPlayerView")
			{
				OnPropertyChanged("SelectedTutorial");
			}
			else
			{
				// The full-screen player is told directly. It gets Play when it becomes visible
				// and the selected file still exists on disk, and Stop in every other case,
				// including when it is hidden.
				if (message.InstanceName == "FullScreenPlayerView")
				{
					if (message.IsVisible && (SelectedTutorial != null) && (SelectedTutorial.VideoSource != null) && File.Exists(SelectedTutorial.VideoSource.LocalPath))
					{
						Messenger.Default.Send(new VideoPlayerMessage(message.InstanceName, VideoPlayerCommandEnum.Play, SelectedTutorial.VideoSource));
					}
					else
					{
						Messenger.Default.Send(new VideoPlayerMessage(message.InstanceName, VideoPlayerCommandEnum.Stop));
					}
				}
			}
		}

		private void OnJumpStartDownloadChanged(JumpStartDownloadMessage message)
		{
			// Refresh rebuilds the list but keeps the current selection object. Watch also
			// rebuilds, then selects the entry whose full path equals the downloaded video's local
			// file name, or null when none matches.
			if (message.Action == JumpStartDownloadMessage.ActionEnum.Refresh)
			{
				RefreshTutorials();
				return;
			}

			if (message.Action == JumpStartDownloadMessage.ActionEnum.Watch)
			{
				RefreshTutorials();
				SelectedTutorial = Tutorials.FirstOrDefault(t => t.FullName == message.Video.LocalFilename);
			}
		}

		private void RefreshTutorials()
		{
			// Rebuilds in place, so bindings to the same collection see the change. Files that
			// TutorialViewModel marks invalid are skipped, and the order follows the directory
			// enumeration.
			Tutorials.Clear();
			foreach (var file in Directory.EnumerateFiles(PathHelper.GetTutorialsTargetFolder()))
			{
				var tutorial = new TutorialViewModel(file);
				if (tutorial.IsValid)
				{
					Tutorials.Add(tutorial);
				}
			}
		}

		public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			// Playback follows the selection only while a visible view exists. Each
			// SelectedTutorial change sends Play with the video's URI when its local file exists,
			// otherwise Stop, and then the normal notification is raised.
			if ((View != null) && View.IsVisible)
			{
				if (propertyName == "SelectedTutorial")
				{
					if ((SelectedTutorial != null) && (SelectedTutorial.VideoSource != null) && File.Exists(SelectedTutorial.VideoSource.LocalPath))
					{
						Messenger.Default.Send(new VideoPlayerMessage("VideoPlayerView", VideoPlayerCommandEnum.Play, SelectedTutorial.VideoSource));
					}
					else
					{
						Messenger.Default.Send(new VideoPlayerMessage("VideoPlayerView", VideoPlayerCommandEnum.Stop));
					}
				}
			}
			base.OnPropertyChanged(propertyName);
		}

		#endregion

		#region Window persistance

		string IWindowPersistance.PersistanceName
		{
			// Fixed key returned for IWindowPersistance, the same for every instance.
			get { return "JumpStartViewModel"; }
		}

		#endregion

		#region Commands

		#region CloseCommand

		private ICommand closeCommand;

		/// <summary>
		///   CloseCommand
		/// </summary>
		public ICommand CloseCommand
		{
			get
			{
				// The handler is created on first access and reused afterwards; it can always
				// execute.
				return closeCommand ??
				       (closeCommand = new CommandHandler(() =>
				                                          {
					                                          ExecuteCloseCommand();
				                                          },
				                                          () => true
					             ));
			}
		}

		private void ExecuteCloseCommand()
		{
			// CloseAction must be set before the command runs, because Invoke on a null delegate
			// throws NullReferenceException.
			CloseAction.Invoke();
		}

		/// <summary>
		///   CloseAction
		/// </summary>
		public Action CloseAction { get; set; }

		#endregion

		#region ShowOnlineHelpCommand

		private ICommand showOnlineHelpCommand;

		/// <summary>
		///   ShowOnlineHelpCommand
		/// </summary>
		public ICommand ShowOnlineHelpCommand
		{
			get
			{
				return showOnlineHelpCommand ??
				       (showOnlineHelpCommand = new CommandHandler(() =>
				                                                   {
					                                                   ExecuteShowOnlineHelpCommand();
				                                                   },
				                                                   () => true
					             ));
			}
		}

		private void ExecuteShowOnlineHelpCommand()
		{
			// Only the exact ISO code de-DE gets the German help page. Every other culture,
			// including other German variants, gets the English one.
			if (UiCulture.CurrentCulture.ISOCode == "de-DE")
			{
				HelpManager.DisplayHelpTopic("https://www.route-planner.example/help-de");
			}
			else
			{
				HelpManager.DisplayHelpTopic("https://www.route-planner.example/help-en");
			}
		}

		#endregion

		#region GetMoreTutorialsCommand

		private ICommand getMoreTutorialsCommand;

		/// <summary>
		///   GetMoreTutorialsCommand
		/// </summary>
		public ICommand GetMoreTutorialsCommand
		{
			get
			{
				return getMoreTutorialsCommand ??
				       (getMoreTutorialsCommand = new CommandHandler(() => { ExecuteGetMoreTutorialsCommand(); },
				                                                     () =>
				                                                     {
					                                                     // Enabled only while the main view model is not in
					                                                     // offline mode.
					                                                     return !MainViewModel.Current.IsOfflineModeActive;
				                                                     }
					             ));
			}
		}

		private void ExecuteGetMoreTutorialsCommand()
		{
			try
			{
				// Opens the download window modally, owned by this view. Any failure is only
				// traced.
				var ownerView = View;
				var jumpStartDownloadView = new JumpStartDownloadView { Owner = ownerView };
				var jumpStartDownloadViewModel = new JumpStartDownloadViewModel();
				jumpStartDownloadView.DataContext = jumpStartDownloadViewModel;
				jumpStartDownloadView.ShowDialog();
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(string.Format("JumpStartViewModel.ExecuteGetMoreTutorialsCommand failed: {0}", ex), "Error");
			}
		}

		#endregion

		#endregion

		#region Properties

		private ObservableCollection<TutorialViewModel> tutorials;

		public ObservableCollection<TutorialViewModel> Tutorials
		{
			get
			{
				// Created lazily and never replaced, so the instance bound by the view stays the
				// same across refreshes.
				if (tutorials == null)
				{
					tutorials = new ObservableCollection<TutorialViewModel>();
				}
				return tutorials;
			}
		}

		private TutorialViewModel selectedTutorial;

		public TutorialViewModel SelectedTutorial
		{
			get { return selectedTutorial; }
			// The notification name passed here matches the string that OnPropertyChanged checks
			// to start or stop playback.
			set { base.SetProperty(ref selectedTutorial, value, "SelectedTutorial"); }
		}

		#endregion
	}
}
