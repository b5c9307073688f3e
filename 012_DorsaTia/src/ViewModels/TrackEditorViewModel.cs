/*
 * Lets a user edit the points of the parent view model's current GPS track. Each GpxTrackPoint is
 * wrapped in an EditGpxTrackPointViewModel, and the editor tracks which wrappers are selected,
 * shows pushpins on the parent's map and zooms to them. Commands delete ranges of points or shift
 * elevations and timestamps. Messenger messages drive most state changes: a change of track or
 * track metrics calls ReloadTrack, which rebuilds the wrapper list from Parent.CurrentTrack only
 * while IsVisible is true. After each edit, PublishChanges removes deleted points from the parent
 * track, broadcasts a TrackPointItemsChangedMessage and stores a version of the single selected
 * track.
 */
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Services;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// Holds only wrappers over GpxTrackPoint objects owned by Parent.CurrentTrack. The wrappers
    /// are deselected, discarded and rebuilt on every reload, so a selection never survives one.
    /// </summary>
    public class TrackEditorViewModel : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// Backing list for TrackPoints, created on the first read of that property;
        /// UpdateTimeStamps indexes this field directly, but only after reading the property first.
        /// </summary>
        public ObservableCollection<EditGpxTrackPointViewModel> trackPoints;
        private EditGpxTrackPointViewModel selectedTrackPoint;
        /// <summary>
        /// Target time entered for the selected point; UpdateTimeStamps shifts points by the
        /// difference between this value and the selected point's own Time.
        /// </summary>
        private DateTime? updatedTrackPointTime;
        private Pushpin pushpin;
        private bool isVisible;

        private bool isAutoZoomEnabled;
        private ICommand refreshCommand;
        private ICommand clearSelectionCommand;
        private ICommand closeCommand;
        private ICommand deleteSelectedCommand;
        private ICommand deleteBeforeCommand;
        private ICommand deleteBetweenCommand;
        private ICommand deleteAfterCommand;
        private ICommand increaseElevationCommand;
        private ICommand decreaseElevationCommand;
        private ICommand updateTimeStampsCommand;
        #endregion

        #region Properties
        public MainViewModel Parent { get; }

        /// <summary>
        /// Creates the collection and hooks its change event on first access, so reading
        /// TrackPoints never yields null.
        /// </summary>
        public ObservableCollection<EditGpxTrackPointViewModel> TrackPoints
        {
            get
            {
                if (trackPoints == null)
                {
                    trackPoints = new ObservableCollection<EditGpxTrackPointViewModel>();
                    trackPoints.CollectionChanged += TrackPoints_CollectionChanged;
                }

                return trackPoints;
            }
        }
        private void TrackPoints_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Empty
        }

        public EditGpxTrackPointViewModel SelectedTrackPoint
        {
            get { return selectedTrackPoint; }
            set
            {
                // After storing the point, copies its Time into UpdatedTrackPointTime, falling
                // back to the current time when nothing is selected or the point has no time, so
                // the time field is never empty.
                SetProperty(ref selectedTrackPoint, value);

                UpdatedTrackPointTime = selectedTrackPoint?.Time;
                UpdatedTrackPointTime ??= DateTime.Now;

                // HasSelectedTrackPoint is computed and has no setter, so its change notification
                // has to be raised here on every selection change.
                OnPropertyChanged(nameof(HasSelectedTrackPoint));
            }
        }
        public bool HasSelectedTrackPoint { get => selectedTrackPoint != null; }
        public DateTime? UpdatedTrackPointTime
        {
            get => updatedTrackPointTime;
            set => SetProperty(ref updatedTrackPointTime, value);
        }

        /// <summary>
        /// Creates one Pushpin on the first read and returns that same instance afterwards.
        /// </summary>
        public Pushpin Pushpin
        {
            get 
            {
                pushpin ??= new Pushpin();
                return pushpin; 
            }
        }

        public bool IsVisible
        {
            get => isVisible;
            set => SetProperty(ref isVisible, value);
        }

        public bool IsAutoZoomEnabled
        {
            get => isAutoZoomEnabled;
            set => SetProperty(ref isAutoZoomEnabled, value);
        }
        #endregion

        #region Ctor
        public TrackEditorViewModel(MainViewModel parent)
        {
            // Reads the saved auto-zoom choice before subscribing; every handler below is
            // registered with this instance as recipient.
            Parent = parent;

            IsAutoZoomEnabled = Settings.Default.IsAutoZoomEnabled;

            // Register for notifications of the current/selected track changing
            Messenger.Default.Register<SelectedTrackChangedMessage>(this, OnSelectedTrackChanged);
            Messenger.Default.Register<SelectedTrackPointChangedMessage>(this, OnSelectedTrackPointChanged);
            Messenger.Default.Register<ReloadTrackMessage>(this, OnReloadTrack);
            Messenger.Default.Register<MapClickedMessage>(this, OnMapClicked);
            Messenger.Default.Register<SelectedTrackPointValueChangedMessage>(this, OnTrackPointValueChanged);
            Messenger.Default.Register<TrackMetricsChangedMessage>(this, OnTrackMetricsChanged);
        }

        private void OnTrackPointValueChanged(SelectedTrackPointValueChangedMessage message)
        {
            // While the base class has notifications suspended, value changes are ignored;
            // otherwise the whole current track is redrawn on the map.
            if (!IsPropertyChangedSuspended)
            {
                Parent?.DisplayTrackOnMap(Parent?.CurrentTrack, false, false);
            }
        }

        private void OnTrackMetricsChanged(TrackMetricsChangedMessage message)
        {
            ReloadTrack();
        }

        #endregion

        #region Methods
        private void OnMapClicked(MapClickedMessage message)
        {
            // Toggles the selection of the wrapper that GpxPointHelper matches to the clicked
            // location within a tolerance of 0.5, so a second click at the same spot deselects it;
            // clicks on an empty list are ignored.
            if (TrackPoints != null && TrackPoints.Count > 0)
            {
                // See if any track point matches the supplied location:
                var pt = GpxPointHelper.TryGetFirstMatchingTrackPoint(message.Location, TrackPoints.ToList(), 0.5);
                if (pt != null)
                {
                    pt.IsSelected = !pt.IsSelected;
                }
            }
        }

        private void OnReloadTrack(ReloadTrackMessage message)
        {
            ReloadTrack();
        }
        public void ReloadTrack()
        {
            // Nothing is rebuilt while the editor is hidden; setting IsVisible to true calls this
            // method again through OnPropertyChanged.
            if (!IsVisible)
            {
                return;
            }

            // If the track does not have bearings for each point, calculate them:
            if (Parent?.CurrentTrack?.TrackPoints?.Any(p => !p.Bearing.HasValue || p.Bearing.Value > 360) == true)
            {
                // Make sure the track has bearings, which basically have the calculation done in the getter:
                Parent.CurrentTrack.CalculateTrackMetrics(forceCalculateMetrics: true);
            }

            // Clear any selected points if any still exist:
            foreach (EditGpxTrackPointViewModel pt in TrackPoints?.Where(p => p.IsSelected))
            {
                pt.IsSelected = false;
                // Running UpdateTrackPoint for each deselected wrapper removes its pushpin and,
                // once no point is selected any more, leaves SelectedTrackPoint null.
                UpdateTrackPoint(pt);
            }
            TrackPoints?.Clear();
            if (TrackPoints.Count == 0)
            {
                // Builds one new wrapper per GpxTrackPoint in the parent's order, so list indexes
                // follow track order, which the range delete commands rely on.
                if (Parent?.CurrentTrack?.TrackPoints is not null)
                {
                    foreach (GpxTrackPoint point in Parent.CurrentTrack.TrackPoints)
                    {
                        TrackPoints.Add(new EditGpxTrackPointViewModel(point));
                    }
                }
            }
        }

        /// <inheritdoc />
        public override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // The setting is saved on every change notification for IsAutoZoomEnabled, including
            // one raised by the assignment in the constructor.
            if (propertyName.Equals(nameof(IsAutoZoomEnabled)))
            {
                // Save the user's setting:
                Settings.Default.IsAutoZoomEnabled = IsAutoZoomEnabled;
                Settings.Default.Save();
            }

            // The reload or clear runs before the base notification, so bound views are told
            // IsVisible changed only after the list has been refreshed or emptied.
            if (propertyName.Equals(nameof(IsVisible)))
            {
                if (!IsVisible)
                {
                    // Clear the trackpoints:
                    ClearMap();
                }
                else
                {
                    ReloadTrack();
                }
            }
            base.OnPropertyChanged(propertyName);
        }

        private void UpdateTimeStamps()
        {
            try
            {
                // SelectedTrackPoint is set by UpdateTrackPoint only while exactly one point is
                // selected, so with several selected points no times change.
                if (!HasSelectedTrackPoint ||
                    (UpdatedTrackPointTime is null || !UpdatedTrackPointTime.HasValue))
                {
                    return;
                }

                // Find the selected track point:
                int index = TrackPoints.IndexOf(SelectedTrackPoint);
                if (index >= 0)
                {
                    // Gives a selected point without a time a base value, so the difference below
                    // can be computed.
                    SelectedTrackPoint.Time ??= DateTime.Now;

                    // Get the amount of change that has occurred:
                    double seconds = (UpdatedTrackPointTime.Value - SelectedTrackPoint.Time.Value).TotalSeconds;
                    if (seconds == 0)
                    {
                        // A zero difference, such as when the time field was left unchanged, still
                        // shifts the points by 5 seconds.
                        seconds = 5;
                    }

                    // The loop starts at the selected index, so the selected point itself is
                    // shifted while earlier points keep their times.
                    for (int i = index; i < trackPoints.Count; i++)
                    {
                        // Make sure all track points have time values:
                        if (!trackPoints[i].TrackPoint.Time.HasValue)
                        {
                            // A point without a time first borrows the time of the wrapper that
                            // GetPrevious returns from the timed points, then gets shifted like
                            // the others.
                            EditGpxTrackPointViewModel prev = trackPoints.Where(p => p.Time.HasValue).GetPrevious(trackPoints[i]);
                            if (prev != null)
                            {
                                trackPoints[i].TrackPoint.Time = prev.Time;
                            }
                        }

                        if (trackPoints[i].TrackPoint.Time.HasValue)
                        {
                            if (trackPoints[i].TrackPoint.Time.HasValue)
                            {
                                trackPoints[i].TrackPoint.Time = trackPoints[i].TrackPoint.Time.Value.AddSeconds(seconds);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are shown in a message box here instead of reaching
                // ExecuteUpdateTimeStampsCommand, which therefore still reloads and publishes.
                MessageBoxEx.Show(ex.Message, new object[] { Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error });
            }
        }
        /// <summary>
        /// Unlike ClearSelection, this method does not remove pushpins from the map itself.
        /// </summary>
        private void ClearMap()
        {
            // Clear any selected points:
            foreach (EditGpxTrackPointViewModel pt in TrackPoints.Where(p => p.IsSelected))
            {
                pt.IsSelected = false;
            }
            TrackPoints.Clear();
        }

        #region Messages
        /// <summary>
        /// Occurs when the selected track changed.
        /// </summary>
        private void OnSelectedTrackChanged(SelectedTrackChangedMessage message)
        {
            ReloadTrack();
        }

        private void OnSelectedTrackPointChanged(SelectedTrackPointChangedMessage message)
        {
            UpdateTrackPoint(message.TrackPoint);
        }
        /// <summary>
        /// Recomputes SelectedTrackPoint from all selected wrappers: exactly one selected gives
        /// that point, while zero or several give null. For example, two selected points disable
        /// the time update.
        /// </summary>
        private void UpdateTrackPoint(EditGpxTrackPointViewModel trackPoint)
        {
            EditGpxTrackPointViewModel pt = TrackPoints.FirstOrDefault(p => p.Equals(trackPoint));
            if (pt != null)
            {
                if (TrackPoints.Count(p => p.IsSelected) == 1)
                {
                    SelectedTrackPoint = TrackPoints.First(p => p.IsSelected);
                }
                else
                {
                    SelectedTrackPoint = null;
                }
                // A selected point whose pushpin is not yet on the map gets one added and, with
                // auto-zoom on, the map is centered on it; every other case goes to the else
                // branch and calls TryRemovePushpin.
                if (pt.IsSelected && !Parent.Map.Children.Contains(pt.Pushpin))
                {
                    // Only allow one pushpin at a time:
                    Parent.Map.TryAddPushPin(pt.Pushpin);

                    if (IsAutoZoomEnabled)
                    {
                        // Center the map at this location:
                        Parent.Map.Center = pt.TrackPoint.GetLocation();
                    }
                }
                else
                {
                    // Remove the pushpin from the map:
                    Parent.Map.TryRemovePushpin(pt.Pushpin);
                }

                // Zooming runs after the pushpin handling for every point found in the list.
                DoAutoZoom();
            }
            else
            {
                // A message point that is not in the current list, such as a wrapper from before a
                // reload, clears the selection.
                SelectedTrackPoint = null;
            }
        }

        private void DoAutoZoom()
        {
            // Does nothing when auto-zoom is off or no point is selected.
            if (IsAutoZoomEnabled)
            {
                // Auto-zoom to the selected points:
                if (!TrackPoints.Any(p => p.IsSelected))
                {
                    return;
                }
                else if (TrackPoints.Where(p => p.IsSelected).Count() == 1)
                {
                    // Center to the single point:
                    Parent.Map.Center = TrackPoints.First(p => p.IsSelected).TrackPoint.GetLocation();

                    // Zoom to a good level:
                    Parent.Map.ZoomLevel = 17;
                }
                else
                {
                    // Zoom to fit selected points:
                    MapPolyline line = new MapPolyline();
                    line.Locations = new LocationCollection();
                    foreach (EditGpxTrackPointViewModel pt in TrackPoints.Where(p => p.IsSelected))
                    {
                        line.Locations.Add(pt.TrackPoint.GetLocation());
                    }
                    var minLat = line.Locations.Min(l => l.Latitude);
                    var minLon = line.Locations.Min(l => l.Longitude);
                    var maxLat = line.Locations.Max(l => l.Latitude);
                    var maxLon = line.Locations.Max(l => l.Longitude);
                    Parent.Map.SetView(new LocationRect(new Location(minLat, minLon), new Location(maxLat, maxLon)));
                    // Then zooms out slightly: a fitted level of 15 becomes about 14.56.
                    Parent.Map.ZoomLevel /= 1.03;
                }

            }
        }
        #endregion
        #endregion

        #region Commands
        public ICommand RefreshCommand
        {
            get
            {
                // Creates its handler on the first read; CanExecute is always true, as for every
                // command in this class.
                return refreshCommand ??
                      (refreshCommand = new Commands.CommandHandler(() => ExecuteRefreshCommand(), () => true));
            }
        }
        private void ExecuteRefreshCommand()
        {
            // Center the map on the track or route:
            Messenger.Default.Send(new MapControlsMessage("customMap", MapControlsAction.CenterTrackOrRoute));
        }

        public ICommand ClearSelectionCommand
        {
            get
            {
                return clearSelectionCommand ??
                      (clearSelectionCommand = new Commands.CommandHandler(() => ExecuteClearSelectionCommand(), () => true));
            }
        }
        private void ExecuteClearSelectionCommand()
        {
            ClearSelection();
        }

        public ICommand CloseCommand
        {
            get
            {
                return closeCommand ??
                      (closeCommand = new Commands.CommandHandler(() => ExecuteCloseCommand(), () => true));
            }
        }
        private void ExecuteCloseCommand()
        {
            // Hide the editor:
            IsVisible = false;

            // Send the close message:
            Messenger.Default.Send(new TrackEditorClosedMessage());
        }

        public ICommand DeleteSelectedCommand
        {
            get
            {
                return deleteSelectedCommand ??
                      (deleteSelectedCommand = new Commands.CommandHandler(() => ExecuteDeleteSelectedCommand(), () => true));
            }
        }
        private void ExecuteDeleteSelectedCommand()
        {
            // Get a list of the selected points:
            List<EditGpxTrackPointViewModel> deleted = TrackPoints.Where(p => p.IsSelected).ToList();

            foreach (EditGpxTrackPointViewModel pt in deleted)
            {
                pt.IsSelected = false;
                TrackPoints.Remove(pt);
            }

            PublishChanges(deleted);
        }

        public ICommand DeleteBeforeCommand
        {
            get
            {
                return deleteBeforeCommand ??
                      (deleteBeforeCommand = new Commands.CommandHandler(() => ExecuteDeleteBeforeCommand(), () => true));
            }
        }
        private void ExecuteDeleteBeforeCommand()
        {
            // Get the last selected item:
            EditGpxTrackPointViewModel pt = TrackPoints.LastOrDefault(p => p.IsSelected);
            if (pt != null)
            {
                // This function deletes all of the points before and including this one:
                List<EditGpxTrackPointViewModel> deleted = new List<EditGpxTrackPointViewModel>();
                int index = TrackPoints.IndexOf(pt);
                // Walking downward keeps every lower index valid while items are removed.
                for (int i = index; i >= 0; i--)
                {
                    TrackPoints[i].IsSelected = false;
                    deleted.Add(TrackPoints[i]);
                    TrackPoints.RemoveAt(i);
                }

                PublishChanges(deleted);
            }
        }

        public ICommand DeleteBetweenCommand
        {
            get
            {
                return deleteBetweenCommand ??
                      (deleteBetweenCommand = new Commands.CommandHandler(() => ExecuteDeleteBetweenCommand(), () => true));
            }
        }
        private void ExecuteDeleteBetweenCommand()
        {
            // Get all of the selected points:
            List<EditGpxTrackPointViewModel> selectedPoints = TrackPoints.Where(p => p.IsSelected).ToList();

            // At least two selected points are needed to define a range.
            if (selectedPoints != null && selectedPoints.Count >= 2)
            {
                List<EditGpxTrackPointViewModel> deleted = new List<EditGpxTrackPointViewModel>();

                // This function deletes all of the points from the first to the last selected one, both included:
                int start = TrackPoints.IndexOf(selectedPoints.First());
                int end = TrackPoints.IndexOf(selectedPoints.Last());
                for (int i = end; i >= start; i--)
                {
                    TrackPoints[i].IsSelected = false;
                    deleted.Add(TrackPoints[i]);
                    TrackPoints.RemoveAt(i);
                }

                PublishChanges(deleted);
            }
        }

        public ICommand DeleteAfterCommand
        {
            get
            {
                return deleteAfterCommand ??
                      (deleteAfterCommand = new Commands.CommandHandler(() => ExecuteDeleteAfterCommand(), () => true));
            }
        }
        private void ExecuteDeleteAfterCommand()
        {
            // Get the last selected item:
            EditGpxTrackPointViewModel pt = TrackPoints.LastOrDefault(p => p.IsSelected);
            if (pt != null)
            {
                // This function deletes all of the points after and including this one:
                List<EditGpxTrackPointViewModel> deleted = new List<EditGpxTrackPointViewModel>();
                // Example: with 6 points and the last selected one at index 3, indexes 5, 4 and 3
                // are removed.
                int start = TrackPoints.IndexOf(pt);
                int end = TrackPoints.Count - 1;
                for (int i = end; i >= start; i--)
                {
                    TrackPoints[i].IsSelected = false;
                    deleted.Add(TrackPoints[i]);
                    TrackPoints.RemoveAt(i);
                }

                PublishChanges(deleted);
            }
        }

        public ICommand IncreaseElevationCommand
        {
            get
            {
                return increaseElevationCommand ??
                      (increaseElevationCommand = new Commands.CommandHandler(() => ExecuteIncreaseElevationCommand(), () => true));
            }
        }
        private void ExecuteIncreaseElevationCommand()
        {
            try
            {
                // Increase the elevation of all points:
                int amount = 1;

                // Determine the increase amount by the ALT key state:
                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                {
                    amount = 10;
                }

                foreach (EditGpxTrackPointViewModel pt in TrackPoints)
                {
                    // The + binds before ??, so an elevation of 120.5 becomes 121.5, or 130.5 with
                    // Alt, while a missing elevation becomes 0.
                    pt.TrackPoint.Elevation = pt.TrackPoint.Elevation + amount ?? 0;
                }

                // Reload the track to force a recalculation of the bearings and other values:
                ReloadTrack();
            }
            catch (Exception ex)
            {
                // Oh well
                Trace.WriteLine($"ExecuteIncreaseElevationCommand failed: {ex.Message}", "Error");
            }
            finally
            {
                // Publishing sits in finally, so listeners and versioning run even when the loop
                // or the reload failed.
                PublishChanges();
            }
        }

        public ICommand DecreaseElevationCommand
        {
            get
            {
                return decreaseElevationCommand ??
                      (decreaseElevationCommand = new Commands.CommandHandler(() => ExecuteDecreaseElevationCommand(), () => true));
            }
        }
        private void ExecuteDecreaseElevationCommand()
        {
            try
            {
                // Decrease the elevation of all points:
                int amount = 1;

                // Determine the decrease amount by the ALT key state:
                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                {
                    amount = 10;
                }

                foreach (EditGpxTrackPointViewModel pt in TrackPoints)
                {
                    // Same rule as the increase: 120.5 becomes 119.5, or 110.5 with Alt, and a
                    // missing elevation becomes 0.
                    pt.TrackPoint.Elevation = pt.TrackPoint.Elevation - amount ?? 0;
                }

                ReloadTrack();
                // Publishing sits inside the try here, so unlike the increase command an exception
                // skips it.
                PublishChanges();
            }
            catch (Exception ex)
            {
                // Oh well
                Trace.WriteLine($"ExecuteDecreaseElevationCommand failed: {ex.Message}", "Error");
            }
        }

        public ICommand UpdateTimeStampsCommand
        {
            get
            {
                return updateTimeStampsCommand ??
                      (updateTimeStampsCommand = new Commands.CommandHandler(() => ExecuteUpdateTimeStampsCommand(), () => true));
            }
        }
        private void ExecuteUpdateTimeStampsCommand()
        {
            try
            {
                // Make adjustments to the timestamps of points greater than this one:
                UpdateTimeStamps();

                // Reload the track to force a recalculation of the speed and other values:
                ReloadTrack();

                PublishChanges();
            }
            catch (Exception ex)
            {
                // Oh well
                Trace.WriteLine($"ExecuteUpdateTimeStampsCommand failed: {ex.Message}", "Error");
            }
        }
        /// <summary>
        /// Deleted is null for edits that only change values and leave the point list unchanged.
        /// </summary>
        private void PublishChanges(List<EditGpxTrackPointViewModel> deleted = null)
        {
            try
            {
                // Do this before firing off the message:
                if (deleted != null)
                {
                    // Removes the underlying GpxTrackPoint objects from the parent track before
                    // the message is sent, so listeners see the shortened track; failures are only
                    // traced, and the message is still sent.
                    foreach (EditGpxTrackPointViewModel pt in deleted)
                    {
                        if (Parent.CurrentTrack.TrackPoints.Contains(pt.TrackPoint))
                        {
                            Parent.CurrentTrack.TrackPoints.Remove(pt.TrackPoint);
                        }                        
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"TrackEditorViewModel.PublishChanges failed: {ex}", "Error");
            }

            // Tell folks the stuff changed:
            Messenger.Default.Send(new TrackPointItemsChangedMessage(deleted?.Select(p => p.TrackPoint).ToList()));

            // Check how many tracks are selected:
            if (Parent.CurrentTrack != null && Parent.CurrentTrack.TrackViewModels.Count(t => t.IsSelected) == 1)
            {
                // Get the selected track and make it dirty, only if  a single track is selected:
                TrackViewModel track = Parent.CurrentTrack.TrackViewModels.FirstOrDefault(t => t.IsSelected);
                if (track != null)
                {
                    // Mark the track as dirty:
                    track.IsDirty = true;

                    // Store a version of the edited track:
                    TrackVersioningManager.Current.Add(track, "Edit");
                }
            }
        }

        /// <summary>
        /// Updates the selected track point and updates the distance grid.
        /// </summary>
        internal void SetCurrentTrackPoint(GpxTrackPoint currentTrackPoint)
        {
            // Find a matching track point, then tell the system to highlight it using a trigger:
            EditGpxTrackPointViewModel matchingPoint = TrackPoints.FirstOrDefault(p => p.TrackPoint == currentTrackPoint);
            if (matchingPoint != null)
            {
                // The selection is cleared first, so the matched point ends up as the only
                // selected one.
                ClearSelection();

                matchingPoint.IsSelected = true;
            }
        }

        private void ClearSelection()
        {
            // Removes pushpins straight from Map.Children instead of going through
            // TryRemovePushpin.
            foreach (EditGpxTrackPointViewModel pt in TrackPoints.Where(p => p.IsSelected))
            {
                pt.IsSelected = false;
                if (Parent.Map.Children.Contains(pt.Pushpin))
                {
                    // Remove the pushpin from the map:
                    Parent.Map.Children.Remove(pt.Pushpin);
                }
            }
        }
        #endregion
    }
}
