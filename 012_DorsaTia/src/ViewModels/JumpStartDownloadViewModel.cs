/*
 * Lists tutorial videos from an Azure file share for a dialog and lets the user download, watch or
 * delete a local copy of each. The constructor fills Videos at once, pairing every share entry
 * with a path in the local tutorials folder. Each command takes the clicked item as its parameter
 * and acts on the file on disk. It then raises ExistsLocally on that item and sends a
 * JumpStartDownloadMessage, so other listeners can refresh or jump to the video. Failures are
 * written to Trace and swallowed, so the dialog keeps whatever state it had reached.
 */
using Azure.Storage.Files.Shares.Models;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.Helpers;
using DorsaTia.Messages;

namespace DorsaTia.ViewModels
{
    public class JumpStartDownloadViewModel : ViewModelBase
    {
        #region CloseAction
        /// <summary>
        /// Die CloseAction vom Dialogfenster.
        /// Wird im OnActivated gesetzt, damit es vom ViewModel aus aufgerufen werden kann.
        /// </summary>
        public Action CloseAction { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Loads the list synchronously, so creating the view model waits for the share listing to
        /// return.
        /// </summary>
        public JumpStartDownloadViewModel()
        {
            ReadVideoList();
        }
        #endregion

        #region ReadVideoList
        /// <summary>
        /// Rebuilds Videos from scratch: it clears the collection, fetches the share listing and
        /// adds one item per file, sorted by name. A null or empty listing leaves the collection
        /// empty. An exception partway leaves the items added so far and is only traced.
        /// </summary>
        private void ReadVideoList()
        {
            try
            {
                Videos.Clear();

                List<ShareFileItem> videos = AzureStorageHelper.GetAvailableTutorials();
                if (videos != null && videos.Any())
                {
                    var orderedVideos = videos.OrderBy(t => t.Name);
                    foreach (ShareFileItem videoItem in orderedVideos)
                    {
                        // The local copy keeps the share file's name inside the tutorials target
                        // folder, and ExistsLocally later checks exactly this path.
                        string localFilename = Path.Combine(PathHelper.GetTutorialsTargetFolder(), videoItem.Name);
                        Videos.Add(new ShareFileItemViewModel(videoItem, localFilename));
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("JumpStartDownloadViewModel. ReadVideoList failed: {0}", exc), "Error");
            }
        }
        #endregion

        #region Videos
        /// <summary>
        /// Created on first access, so the CollectionChanged handler is attached exactly once,
        /// before ReadVideoList adds anything. Each Clear and Add then also re-announces HasVideos.
        /// </summary>
        public ObservableCollection<ShareFileItemViewModel> Videos
        {
            get
            {
                if (videos == null)
                {
                    videos = new ObservableCollection<ShareFileItemViewModel>();
                    videos.CollectionChanged += Videos_CollectionChanged;
                }
                return videos;
            }
        }

        private void Videos_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            //-- Notify binding, that HasVideos property has been changed too
            OnPropertyChanged(nameof(HasVideos));
        }

        /// <summary>
        /// Reads through the Videos getter, so it never sees a null collection.
        /// </summary>
        public bool HasVideos => Videos.Any();

        private ObservableCollection<ShareFileItemViewModel> videos;
        #endregion

        #region SelectedVideo
        public ShareFileItemViewModel SelectedVideo
        {
            get => selectedVideo;
            set => SetProperty(ref selectedVideo, value);
        }

        private ShareFileItemViewModel selectedVideo;
        #endregion

        #region DownloadVideoCommand
        /// <summary>
        /// Downloads the video from azure to local folder
        /// </summary>
        public ICommand DownloadVideoCommand => downloadVideoCommand ?? (downloadVideoCommand = new CommandHandler(video => ExecuteDownloadVideoCommand((ShareFileItemViewModel)video), () => true));

        /// <summary>
        /// The parameter is cast in the command lambda, outside this try. A parameter of another
        /// type throws there, while a null one fails inside and is traced. An existing local file
        /// skips the download. ExistsLocally is re-announced only when the helper returns true,
        /// because that property is computed from the disk and nothing else notifies for it; only
        /// then is a Refresh message sent.
        /// </summary>
        private void ExecuteDownloadVideoCommand(ShareFileItemViewModel video)
        {
            try
            {
                if ((!video.ExistsLocally) && AzureStorageHelper.DownloadTutorialVideo(View, video.ShareFileItem.Name, video.LocalFilename))
                {
                    video.OnPropertyChanged(nameof(ShareFileItemViewModel.ExistsLocally));
                    Messenger.Default.Send(new JumpStartDownloadMessage(video, JumpStartDownloadMessage.ActionEnum.Refresh));
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("JumpStartDownloadViewModel.ExecuteDownloadVideoCommand failed: {0}", exc), "Error");
            }
        }
        private ICommand downloadVideoCommand;
        #endregion

        #region WatchVideoCommand
        /// <summary>
        /// Watch the video from local folder
        /// </summary>
        public ICommand WatchVideoCommand => watchVideoCommand ?? (watchVideoCommand = new CommandHandler(video => ExecuteWatchVideoCommand((ShareFileItemViewModel)video), () => true));

        /// <summary>
        /// The dialog is closed before the Watch message goes out. If CloseAction was never set,
        /// the call throws, the catch traces it and no message is sent.
        /// </summary>
        private void ExecuteWatchVideoCommand(ShareFileItemViewModel video)
        {
            try
            {
                // Watching needs a local copy; for a missing file the command does nothing.
                if (video.ExistsLocally)
                {
                    // close self dialog
                    CloseAction();
                    // Jump to jumpstart tutorial item
                    Messenger.Default.Send(new JumpStartDownloadMessage(video, JumpStartDownloadMessage.ActionEnum.Watch));
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("JumpStartDownloadViewModel.ExecuteDownloadVideoCommand failed: {0}", exc), "Error");
            }
        }
        private ICommand watchVideoCommand;
        #endregion

        #region DeleteVideoCommand
        /// <summary>
        /// Deletes the video from local folder
        /// </summary>
        public ICommand DeleteVideoCommand => deleteVideoCommand ?? (deleteVideoCommand = new CommandHandler(video => ExecuteDeleteVideoCommand((ShareFileItemViewModel)video), () => true));

        private void ExecuteDeleteVideoCommand(ShareFileItemViewModel video)
        {
            try
            {
                // File.Delete runs first. If it throws, for example because the file is in use,
                // ExistsLocally is not re-announced and no Refresh message is sent.
                if (video.ExistsLocally)
                {
                    File.Delete(video.LocalFilename);
                    video.OnPropertyChanged(nameof(ShareFileItemViewModel.ExistsLocally));
                    Messenger.Default.Send(new JumpStartDownloadMessage(video, JumpStartDownloadMessage.ActionEnum.Refresh));
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("JumpStartDownloadViewModel.ExecuteDownloadVideoCommand failed: {0}", exc), "Error");
            }
        }
        private ICommand deleteVideoCommand;
        #endregion
    }
}
