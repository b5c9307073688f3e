/*
 * Keeps one lazily created history of track snapshots, capped at MaxVersions entries, with the
 * oldest dropped first. The two Add entry points take either the single selected track of a
 * current-track view model or a track directly. They skip work when versioning is disabled in
 * settings, when the track has no points, or when a snapshot with the same identifier is already
 * stored. "Edit" actions are debounced: each one is queued and restarts a one-second timer, and
 * when the timer fires only the last queued snapshot is stored. Header-only tracks are stored as
 * point-less shells that carry the header's point count, and their "Edit" actions are ignored.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;
using DorsaTia.ViewModels;

namespace DorsaTia.Managers
{
    public class TrackVersioningManager
    {
        /// <summary>
        /// Upper bound on stored versions; with 100 entries stored, adding a 101st removes the
        /// entry at index 0.
        /// </summary>
        public const int MaxVersions = 100;
        private ObservableCollection<TrackVersionViewModel> trackVersion;
        /// <summary>
        /// Singleton instance, created on the first read of Current; the private constructor
        /// prevents other instances.
        /// </summary>
        private static TrackVersioningManager current;
        private DispatcherTimer addVersionTimer;

        public ObservableCollection<TrackVersionViewModel> TrackVersions
        {
            get
            {
                if (trackVersion == null)
                {
                    trackVersion = new ObservableCollection<TrackVersionViewModel>();
                }

                return trackVersion;
            }
        }

        public static TrackVersioningManager Current
        {
            get
            {
                if (current == null)
                {
                    current = new TrackVersioningManager();
                }
                return current;
            }
        }

        /// <summary>
        /// Holds pending "Edit" snapshots between timer restarts; only the last one is stored on a
        /// tick, and the list is then emptied.
        /// </summary>
        private List<TrackVersionViewModel> AddVersionQueue = new List<TrackVersionViewModel>();

        #region Constructor

        private TrackVersioningManager()
        {
        }

        private DispatcherTimer AddVersionTimer
        {
            get
            {
                if (addVersionTimer == null)
                {
                    addVersionTimer = new DispatcherTimer();
                    // One-second debounce window: every queued edit restarts it, so a burst of
                    // edits less than a second apart yields one version.
                    addVersionTimer.Interval = TimeSpan.FromMilliseconds(1000);
                    addVersionTimer.Tick += AddVersionTimer_Tick;
                }
                return addVersionTimer;
            }
        }

        private void AddVersionTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first so the timer fires once per burst instead of repeating every second.
            AddVersionTimer.Stop();
            TrackVersionViewModel trackVersionViewModel = AddVersionQueue.LastOrDefault();
            if (trackVersionViewModel != null)
            {
                AddVersionCore(trackVersionViewModel);
                // Earlier queued snapshots are discarded without being stored, so intermediate
                // states of an edit burst never reach the history.
                AddVersionQueue.Clear();
            }
        }

        private void AddVersionCore(TrackVersionViewModel versionItem)
        {
            TrackVersions.Add(versionItem);
            // The removal follows the add, so observers of the collection see an add and then a
            // remove when the cap is exceeded.
            if (TrackVersions.Count() > MaxVersions)
            {
                TrackVersions.RemoveAt(0);
            }
        }

        public void Add(CurrentTrackViewModel currentTrack, string action)
        {
            if (currentTrack != null)
            {
                // Acts only when exactly one track is selected; with zero or several selected
                // tracks nothing is recorded.
                if (currentTrack.TrackViewModels.Count(r => r.IsSelected) == 1)
                {
                    Add(currentTrack.TrackViewModels.First(t => t.IsSelected), action);
                }
            }
        }

        /// <summary>
        /// async void, so callers cannot await it; the stored or queued version appears only after
        /// the identifier update completes.
        /// </summary>
        public async void Add(TrackViewModel track, string action)
        {
            if (track == null || !Properties.Settings.Default.IsTrackVersioningEnabled) return;

            // Header-only Tracks enthalten keine Trackpunkte und werden als (leere) Hülle versioniert.
            if (track.IsHeaderOnly)
            {
                // "Edit" actions on header-only tracks are dropped here, so only other actions
                // produce a shell version.
                if (action != "Edit")
                {
                    AddShellVersion(track, action);
                }
                return;
            }

            if (track.TrackPoints == null || track.TrackPoints.Count == 0) return; // Only non-empty tracks

            // Update identifier
            await track.UpdateIdentifier();

            // The identifier was recomputed just above; if any stored version already has it, the
            // track counts as unchanged and nothing is recorded.
            if (!TrackVersions.Any(v => v.Track.Identifier == track.Identifier))
            {
                // Set new version number
                track.VersionNumber = TrackVersions.Count(v => v.Track.GUID == track.GUID) + 1;

                // The version number above counts stored entries with the same GUID, so a track
                // with two stored versions gets 3; queued edits are not counted until the timer
                // stores them.
                TrackVersionViewModel versionItem = new TrackVersionViewModel(track, action);
                if (action == "Edit")
                {
                    // Stop followed by Start restarts the full one-second interval instead of
                    // letting a running countdown finish.
                    AddVersionQueue.Add(versionItem);
                    AddVersionTimer.Stop();
                    AddVersionTimer.Start();
                }
                else
                {
                    AddVersionCore(versionItem);
                }
            }
        }

        /// <summary>
        /// Legt fuer einen Header-only Track (PointCount > 0) eine Versionseintrag als "Hülle" an -
        /// ohne Koordinaten, nur mit dem aus dem Header ermittelten PointCount.
        /// </summary>
        private void AddShellVersion(TrackViewModel track, string action)
        {
            LastLoadedGpxFile header = track.Header;
            // A shell needs a positive header point count; a missing header or a count of zero
            // records nothing.
            if (header == null || header.PointCount <= 0) return;

            // Tracks mit Identifier und bereits vorhandenem Versionseintrag überspringen.
            if (!string.IsNullOrEmpty(track.Identifier) && TrackVersions.Any(v => v.Track != null && v.Track.Identifier == track.Identifier)) return;

            // Set new version number
            track.VersionNumber = TrackVersions.Count(v => v.Track != null && v.Track.GUID == track.GUID) + 1;

            // The duplicate check only applies when the identifier is non-empty, so a header-only
            // track without one gets a new shell on every non-Edit call.
            TrackViewModel shellTrack = track.CloneAsShell();
            if (shellTrack == null)
            {
                Trace.WriteLine($"TrackVersioningManager.AddShellVersion: Fuer '{track.Name}' konnte keine Fassung angelegt werden.", "Error");
                return;
            }

            // The header's point count is passed separately because the shell holds no points.
            AddVersionCore(new TrackVersionViewModel(shellTrack, action, header.PointCount));
        }

        /// <summary>
        /// The edit queue and timer are untouched, so a pending edit can still be stored after
        /// Clear when the timer fires.
        /// </summary>
        public void Clear()
        {
            TrackVersions.Clear();
        }

        public void Remove(TrackVersionViewModel version)
        {
            // Versions not in the history are ignored.
            if (TrackVersions.Contains(version))
            {
                TrackVersions.Remove(version);
            }
        }

        #endregion
    }
}
