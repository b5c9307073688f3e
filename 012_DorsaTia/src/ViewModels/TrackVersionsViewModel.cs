/*
 * Backs the track-version history window. It exposes the version list held by
 * TrackVersioningManager.Current and turns user actions into map previews, restores into
 * MainViewModel.Tracks, or removals from that list. The window is driven through IsVisible:
 * setting it true restores the saved position and shows the view, and setting it false saves the
 * position and closes it. A TrackVersionsViewClosedMessage resets IsVisible when the window closes
 * by other means. Selecting an entry previews its track on the map at once, and an application
 * shutdown message saves the window position.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.Managers;
using Messaging = GalaSoft.MvvmLight.Messaging;

namespace DorsaTia.ViewModels
{
    /// <summary>Window that lists every recorded track version, lets the user restore one as a
    /// fresh track or delete entries.</summary>
    public class TrackVersionsViewModel : ViewModelBase, Contracts.IWindowPersistance
    {
        #region Public properties

        /// <summary>Invoked to close the view.</summary>
        public Action CloseAction { get; set; }

        private MainViewModel MainViewModel { get; }

        private bool isVisible = false;
        /// <summary>Whether the versions window is open.</summary>
        public bool IsVisible { get { return isVisible; } set { SetProperty(ref isVisible, value); } }

        /// <summary>The recorded version entries.</summary>
        public ObservableCollection<TrackVersionViewModel> Versions { get { return TrackVersioningManager.Current.TrackVersions; } }

        /// <summary>
        /// Setting it also raises a notification for HasSelectedVersion, which is computed and
        /// raises no change event of its own.
        /// </summary>
        private TrackVersionViewModel selectedVersion;
        /// <summary>The selected version.</summary>
        public TrackVersionViewModel SelectedVersion { get { return selectedVersion; } set { SetProperty(ref selectedVersion, value); OnPropertyChanged(nameof(HasSelectedVersion)); } }
        /// <summary>True when a version is selected.</summary>
        public bool HasSelectedVersion { get { return SelectedVersion != null; } }

        #endregion

        #region Construction

        public TrackVersionsViewModel(MainViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;
            // Both subscriptions use the default messenger. The closed message keeps IsVisible in
            // step with a window closed outside this view model, and the shutdown message saves
            // the position even while the window stays open.
            Messaging.Messenger.Default.Register<Messages.TrackVersionsViewClosedMessage>(this, TrackVersionsViewClosed);
            Messaging.Messenger.Default.Register<Messages.ApplicationShutdownRequestMessage>(this, OnApplicationShutdownRequest);
        }

        private void OnApplicationShutdownRequest(Messages.ApplicationShutdownRequestMessage message)
        {
            PersistWindowPosition();
        }

        private void TrackVersionsViewClosed(Messages.TrackVersionsViewClosedMessage obj)
        {
            IsVisible = false;
        }

        #endregion

        #region Event handling

        public override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // The view's own IsVisible is checked, so Show and Close run only on a real change of
            // state. Setting IsVisible to true while the window is already shown does nothing.
            if (propertyName == nameof(IsVisible))
            {
                // open
                if (IsVisible == true && this.View.IsVisible == false)
                {
                    RestoreWindowPosition();
                    this.View.Show();
                }
                // close
                else if (IsVisible == false && this.View.IsVisible == true)
                {
                    PersistWindowPosition();
                    this.View.Close();
                }
            }
            // A null selection is skipped because the preview command casts the version and
            // dereferences it.
            if (propertyName == nameof(SelectedVersion) && SelectedVersion != null)
            {
                // Selecting an entry shows it on the map.
                if (ViewTrackCommand.CanExecute(null))
                    ViewTrackCommand.Execute(SelectedVersion);
            }
            base.OnPropertyChanged(propertyName);
        }

        #endregion

        #region View commands

        /// <summary>
        /// Window position is stored under the view's title, so the name is null until a view is
        /// attached.
        /// </summary>
        string Contracts.IWindowPersistance.PersistanceName => View?.Title;

        private ICommand viewTrackCommand;
        /// <summary>Shows the selected version's track on the map.</summary>
        public ICommand ViewTrackCommand { get { return viewTrackCommand ?? (viewTrackCommand = new CommandHandler(version => ExecuteViewTrackCommand((TrackVersionViewModel)version), () => { return true; })); } }
        private void ExecuteViewTrackCommand(TrackVersionViewModel version)
        {
            SelectedVersion = version;
            // Only previews the track; MainViewModel.Tracks is left unchanged.
            MainViewModel.PreviewTrackOnMap(version.Track);
        }

        private ICommand restoreTrackCommand;
        /// <summary>Re-imports the selected version as a new track.</summary>
        public ICommand RestoreTrackCommand { get { return restoreTrackCommand ?? (restoreTrackCommand = new CommandHandler(version => ExecuteRestoreTrackCommand((TrackVersionViewModel)version), () => { return true; })); } }
        /// <summary>Brings the selected version back as a fresh track. Versions whose data
        /// can no longer be hydrated are reported as an error instead of opening an empty track.</summary>
        private async void ExecuteRestoreTrackCommand(TrackVersionViewModel version)
        {
            SelectedVersion = version;

            // update the identifiers
            foreach (TrackViewModel track in MainViewModel.Tracks)
            {
                // Each open track's Identifier is refreshed, one await after another, before the
                // duplicate check below compares identifiers.
                await track.UpdateIdentifier();
            }

            // import the track (if not already imported)
            if (MainViewModel.Tracks.Any(r => r.Identifier == version.Track.Identifier) == false)
            {
                // A clone is added, not the history entry's own track. A null or non-hydrated
                // clone stops the restore after the failure is logged and reported, so no empty
                // track is added.
                var clone = version.Track.Clone();
                if (clone == null || clone.IsHydrated == false)
                {
                    System.Diagnostics.Trace.WriteLine("TrackVersionsViewModel.ExecuteRestoreTrackCommand: '" + version.Track.Name + "' wurde NICHT wiederhergestellt - die Quelldatei liess sich nicht nachladen: " + version.Track.GpxSourceFilePath, "Error");
                    MainViewModel.ReportFailedHydration(version.Track.Name);
                    return;
                }
                // Existing selections are cleared first, so the restored track is the only one
                // this code marks as selected.
                TrackViewModel.ClearSelection(MainViewModel.Tracks);
                MainViewModel.Tracks.Add(clone);
                clone.IsSelected = true;
            }
        }

        private ICommand removeTrackCommand;
        /// <summary>Removes the selected version from the history.</summary>
        public ICommand RemoveTrackCommand { get { return removeTrackCommand ?? (removeTrackCommand = new CommandHandler(version => ExecuteRemoveTrackCommand((TrackVersionViewModel)version), () => { return true; })); } }
        private void ExecuteRemoveTrackCommand(TrackVersionViewModel version)
        {
            // Removal goes through the manager, and Versions returns that manager's collection, so
            // the bound list reflects the removal.
            TrackVersioningManager.Current.Remove(version);
        }

        private ICommand clearCommand;
        /// <summary>Empties the whole version history.</summary>
        public ICommand ClearCommand { get { return clearCommand ?? (clearCommand = new CommandHandler(() => ExecuteClearCommand(), () => { return true; })); } }
        private void ExecuteClearCommand()
        {
            // Clears the manager's collection in place, because Versions returns that collection
            // itself.
            Versions.Clear();
        }

        private ICommand closeCommand;
        /// <summary>Closes the window and turns track versioning off.</summary>
        public ICommand CloseCommand { get { return closeCommand ?? (closeCommand = new CommandHandler(() => ExecuteCloseCommand(), () => { return true; })); } }
        private void ExecuteCloseCommand()
        {
            // Turning versioning off is written to the application settings before the window
            // closes.
            DorsaTia.Properties.Settings.Default.IsTrackVersioningEnabled = false;
            // Raises the notification under the name of MainViewModel's IsTrackVersioningEnabled
            // property, but from this view model.
            OnPropertyChanged(nameof(MainViewModel.IsTrackVersioningEnabled));
            IsVisible = false;
            // CloseAction must be assigned before this command runs.
            CloseAction.Invoke();
        }

        #endregion
    }
}
