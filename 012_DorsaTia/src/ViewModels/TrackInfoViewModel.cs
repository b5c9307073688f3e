/*
 * Presents a read-only summary of the current track as formatted strings, and lets a bound editor
 * write name and description back into it. RefreshTrackInfos fills the display properties; it runs
 * when CurrentTrack changes, when IsEnabled becomes true, and when the messenger delivers
 * selection, reload or point-change messages. The OnPropertyChanged override also works the other
 * way, copying edits of Name, DisplayName and Description into CurrentTrack when it has points.
 * Commands forward work to MainViewModel or publish messages, and all but CloseCommand are blocked
 * during video rendering, for a null track, or for a multiple track.
 */
using DorsaTia.Models;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using DorsaTia.Core.Gpx;
using DorsaTia.Commands;
using DorsaTia.Helpers;
using DorsaTia.Messages;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Properties;
namespace DorsaTia.ViewModels
{
    public class TrackInfoViewModel : ViewModelBase
    {
        private CurrentTrackViewModel currentTrack;
        private bool isEnabled;
        private bool isVisible;
        private bool isInstantSharingEnabled;
        private bool isSaveTrackVisible;
        private string fileName;
        private string name;
        private string displayName;
        private string description;
        private string start;
        private string end;
        private string distance;
        private string duration;
        private string averageSpeed;
        private string maximumSpeed;
        private string points;
        private string maxElevation;
        private string topSpeed;
        private string curvesTotal;
        private string curviness;
        private DifficultyEnum? difficulty;
        private string difficultyDisplayText;
        private string elevationDeltaUp;
        private string elevationDeltaDown;
        private string elevationDeltaTotal;
        private string hashTags;

        /// <summary>
        /// Taken from the constructor argument or, in the analysis variant, from
        /// AnalysisViewModel.Parent; the command CanExecute checks read IsRenderVideoActive from
        /// it.
        /// </summary>
        public MainViewModel MainViewModel { get; }
        AnalysisViewModel AnalysisViewModel { get; }

        public CurrentTrackViewModel CurrentTrack
        {
            get { return currentTrack; }
            set
            {
                SetProperty(ref currentTrack, value);
            }
        }

        /// <summary>
        /// Point count for binding, 0 when there is no track or no point list. Its change
        /// notification is raised from the CurrentTrack branch of OnPropertyChanged, not by a
        /// setter.
        /// </summary>
        public int TrackPoints
        {
            get
            {
                if (CurrentTrack?.TrackPoints == null)
                    return 0;
                return CurrentTrack.TrackPoints.Count;
            }
        }

        /// <summary>
        /// Main-window variant: besides selection and reload it also listens for point edits and
        /// instant-sharing changes, which the analysis variant does not register.
        /// </summary>
        public TrackInfoViewModel(MainViewModel mainViewModel)
        {
            this.MainViewModel = mainViewModel;
            IsEnabled = false;

            Messenger.Default.Register<SelectedTrackChangedMessage>(this, OnSelectedTrackChanged);
            Messenger.Default.Register<TrackPointItemsChangedMessage>(this, OnTrackPointItemsChanged);
            Messenger.Default.Register<ReloadTrackMessage>(this, OnReloadTrack);
            Messenger.Default.Register<InstantSharingChangedMessage>(this, OnInstantSharingChangedMessage);
        }

        /// <summary>
        /// Analysis variant: MainViewModel is borrowed from the analysis parent, so the commands
        /// can still query IsRenderVideoActive.
        /// </summary>
        public TrackInfoViewModel(AnalysisViewModel analysisViewModel)
        {

            this.AnalysisViewModel = analysisViewModel;
            this.MainViewModel = this.AnalysisViewModel.Parent;
            IsEnabled = false;

            Messenger.Default.Register<SelectedTrackChangedMessage>(this, OnSelectedTrackChanged);
            Messenger.Default.Register<ReloadTrackMessage>(this, OnReloadTrack);
        }

        private void OnInstantSharingChangedMessage(InstantSharingChangedMessage message)
        {
            IsInstantSharingEnabled = message.IsInstantSharingEnabled;
        }

        /// <summary>
        /// Same test as the emptiness guard in RefreshTrackInfos, negated; write-backs into
        /// CurrentTrack happen only when it holds.
        /// </summary>
        private bool HatAnzeigbarePunkte =>
            CurrentTrack != null && CurrentTrack.TrackPoints != null && CurrentTrack.TrackPoints.Count > 0;

        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Turning IsEnabled on triggers a refresh, because RefreshTrackInfos returns early
            // while disabled and the shown values may be stale.
            if (propertyName == nameof(IsEnabled))
            {
                if (IsEnabled)
                {
                    RefreshTrackInfos();
                }
            }

            // RefreshTrackInfos itself assigns DisplayName, so this write-back also runs during
            // every refresh that changes it; a multiple track never has its Name overwritten here.
            if (propertyName == nameof(DisplayName))
            {
                if (HatAnzeigbarePunkte)
                {
                    if (!CurrentTrack.IsMultipleTrack)
                        CurrentTrack.Name = DisplayName;
                }
            }

            // Unlike DisplayName, an edited Name is copied even for a multiple track.
            if (propertyName == nameof(Name))
            {
                if (HatAnzeigbarePunkte)
                {
                    CurrentTrack.Name = Name;
                }
            }
            if (propertyName == nameof(Description))
            {
                if (HatAnzeigbarePunkte)
                    CurrentTrack.Description = Description;
            }
            // A new track refreshes all display values and also notifies TrackPoints, whose getter
            // depends on CurrentTrack.
            if (propertyName == nameof(CurrentTrack))
            {
                RefreshTrackInfos();
                OnPropertyChanged(nameof(TrackPoints));
            }

            base.OnPropertyChanged(propertyName);
        }

        private void OnSelectedTrackChanged(SelectedTrackChangedMessage message)
        {
            RefreshTrackInfos();
        }

        private void OnTrackPointItemsChanged(TrackPointItemsChangedMessage message)
        {
            RefreshTrackInfos();
        }

        private void OnReloadTrack(ReloadTrackMessage message)
        {
            RefreshTrackInfos();
        }


        /// <summary>
        /// Entry point for callers: assigning CurrentTrack goes through SetProperty, and the
        /// resulting notification drives the refresh in OnPropertyChanged.
        /// </summary>
        public void Refresh(CurrentTrackViewModel currentTrack)
        {
            CurrentTrack = currentTrack;
        }

        /// <summary>
        /// Fills the display properties from CurrentTrack. The order of the guards matters: the
        /// clearing branch comes first so an empty track blanks the panel even while disabled, then
        /// a disabled panel keeps its old values, then an invalid track on a visible panel is
        /// skipped.
        /// </summary>
        private void RefreshTrackInfos()
        {
            // Any exception thrown while formatting is caught and dropped, leaving properties
            // assigned before it with their new values and the rest unchanged.
            try
            {
                // Read from settings on every refresh, so the flag follows the stored OneDrive
                // setting and not only InstantSharingChangedMessage.
                IsInstantSharingEnabled = DorsaTia.Properties.Settings.Default.IsInstantSharingEnabledOneDrive;

                // No track, no point list or zero points: blank the text fields and hide the save
                // button.
                if (CurrentTrack == null || CurrentTrack.TrackPoints == null || CurrentTrack.TrackPoints.Count == 0)
                {
                    IsVisible = false;
                    Description = string.Empty;
                    Start = string.Empty;
                    End = string.Empty;
                    Distance = string.Empty;
                    MaximumSpeed = string.Empty;
                    AverageSpeed = string.Empty;
                    Duration = string.Empty;
                    Points = string.Empty;
                    DisplayName = string.Empty;
                    FileName = string.Empty;
                    IsSaveTrackVisible = false;
                    HashTags = string.Empty;
                    return;
                }

                // Reached only when points are present; a disabled panel keeps whatever it showed
                // before.
                if (IsEnabled == false)
                    return;

                // A visible panel keeps its previous values when the track turns invalid, rather
                // than showing figures from an invalid track.
                if (IsVisible && CurrentTrack != null && CurrentTrack.IsValid == false)
                {
                    return;
                }

                DistanceUnitHelper.GetLocalizedKilometresMiles((GpxDistanceUnit)Settings.Default.CurrentDistanceUnit, true);
                DistanceUnitHelper.GetLocalizedMetresFeet((GpxDistanceUnit)Settings.Default.CurrentDistanceUnit, true);
                // Setting 0 selects the metric labels km and m; any other value selects mi and ft.
                string kilometreOrMilesText = Settings.Default.CurrentDistanceUnit == 0 ? "km" : "mi";
                string metreOrFeetText = Settings.Default.CurrentDistanceUnit == 0 ? "m" : "ft";


                // Saving is offered only for a valid single track, matching the IsMultipleTrack
                // check in the command CanExecute lambdas.
                IsSaveTrackVisible = CurrentTrack.IsValid && !CurrentTrack.IsMultipleTrack;

                if (CurrentTrack.Track != null && CurrentTrack.Track.Segments != null)
                {
                    // gesamtSegmente counts the selected track view models when that list exists,
                    // otherwise it falls back to the segment count; konsolidierteSegmente is
                    // always the segment count of CurrentTrack.Track.
                    var gesamtSegmente = CurrentTrack.TrackViewModels != null ? CurrentTrack.TrackViewModels.Count(t => t.IsSelected) : CurrentTrack.Track.Segments.Count;
                    var konsolidierteSegmente = CurrentTrack.Track.Segments.Count;
                    // Example: 1 selected gives the track name; 3 selected with 2 segments gives
                    // Tracks: 2/3; 3 selected with 3 segments gives Tracks: 3. Without
                    // TrackViewModels both counts are equal, so the short form is used.
                    if (gesamtSegmente <= 1)
                    {
                        DisplayName = CurrentTrack.Name;
                    }
                    else
                    {
                        if (konsolidierteSegmente < gesamtSegmente)
                            DisplayName = $"Tracks: {konsolidierteSegmente}/{gesamtSegmente}";
                        else
                            DisplayName = $"Tracks: {gesamtSegmente}";
                    }
                }

                if (!string.IsNullOrEmpty(CurrentTrack?.GpxSourceFilePath))
                {
                    // A cached file path is shown as a fixed localized label instead of the path
                    // itself; an empty or null path gets the unsaved-track label.
                    if (CachedFileHelper.IsCachedFile(CurrentTrack.GpxSourceFilePath))
                        FileName = Resources.Text_CachedGPXTrack;
                    else
                        FileName = CurrentTrack.GpxSourceFilePath;
                }
                else
                {
                    FileName = Resources.Text_UnsavedTrack;
                }

                Description = CurrentTrack.Description;
                Start = string.Format("{0:dd.MM.yyyy HH:mm}", CurrentTrack.Start);
                End = string.Format("{0:dd.MM.yyyy HH:mm}", CurrentTrack.End);
                // Distance keeps one decimal, speeds none: 12.34 gives 12.3 km, and a speed of
                // 87.6 gives 88 km/h. The numbers are not converted here; only the label follows
                // the unit setting.
                Distance = string.Format("{0} {1}", Math.Round(CurrentTrack.Distance, 1), kilometreOrMilesText);
                Duration = TimeCalculationsHelper.GetDisplayTextFromTimeSpan(CurrentTrack.Duration, isMultiDayTour: false);
                MaximumSpeed = string.Format("{0} {1}/h", Math.Round(CurrentTrack.MaximumSpeed, 0), kilometreOrMilesText);
                AverageSpeed = string.Format("{0} {1}/h", Math.Round(CurrentTrack.AverageSpeed, 0), kilometreOrMilesText);
                Points = string.Format("{0}", CurrentTrack.TrackPoints.Count);

                // Optional metrics go through FormatNullableDouble, so a missing value becomes an
                // empty string instead of a number with a unit.
                MaxElevation = FormatNullableDouble(CurrentTrack.MaxElevation, 0, metreOrFeetText);
                TopSpeed = FormatNullableDouble(CurrentTrack.TopSpeed, 0, kilometreOrMilesText + "/h");
                CurvesTotal = FormatNullableDouble(CurrentTrack.CurvesTotal, 0, Resources.Text_Curves);
                Curviness = FormatNullableDouble(CurrentTrack.Curviness, 2, "%");
                // Difficulty is passed through unformatted, with its display text taken from the
                // track.
                Difficulty = CurrentTrack.Difficulty;
                DifficultyDisplayText = CurrentTrack.DifficultyDisplayText;
                ElevationDeltaUp = FormatNullableDouble(CurrentTrack.ElevationDeltaUp, 0, metreOrFeetText);
                ElevationDeltaDown = FormatNullableDouble(CurrentTrack.ElevationDeltaDown, 0, metreOrFeetText);
                ElevationDeltaTotal = FormatNullableDouble(CurrentTrack.ElevationDeltaTotal, 0, metreOrFeetText);
                HashTags = CurrentTrack.HashTags;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Rounds to the given decimals and appends the unit after a space, for example 1234.6 with
        /// 0 decimals and m gives 1235 m; null yields an empty string. Formatting uses the current
        /// culture, so the decimal separator may differ.
        /// </summary>
        private string FormatNullableDouble(double? nullableDouble, int decimals, string unit)
        {
            if (nullableDouble.HasValue == false)
                return string.Empty;
            else
                return string.Format("{0} {1}", Math.Round(nullableDouble.Value, decimals), unit);
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                SetProperty(ref isEnabled, value);
            }
        }

        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                SetProperty(ref isVisible, value);
            }
        }

        public bool IsInstantSharingEnabled
        {
            get { return isInstantSharingEnabled; }
            set
            {
                SetProperty(ref isInstantSharingEnabled, value);
            }
        }

        public bool IsSaveTrackVisible
        {
            get { return isSaveTrackVisible; }
            set
            {
                SetProperty(ref isSaveTrackVisible, value);
            }
        }

        public string FileName
        {
            get { return fileName; }
            set
            {
                SetProperty(ref fileName, value);
            }
        }

        /// <summary>
        /// Editable name; a change is pushed into CurrentTrack.Name by OnPropertyChanged.
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                SetProperty(ref name, value);
            }
        }

        /// <summary>
        /// Shown title, either the track name or a Tracks: summary computed in RefreshTrackInfos.
        /// </summary>
        public string DisplayName
        {
            get { return displayName; }
            set
            {
                SetProperty(ref displayName, value);
            }
        }

        public string Description
        {
            get { return description; }
            set
            {
                SetProperty(ref description, value);
            }
        }

        public string Start
        {
            get { return start; }
            set
            {
                SetProperty(ref start, value);
            }
        }

        public string End
        {
            get { return end; }
            set
            {
                SetProperty(ref end, value);
            }
        }

        public string Distance
        {
            get { return distance; }
            set
            {
                SetProperty(ref distance, value);
            }
        }

        public string Duration
        {
            get { return duration; }
            set
            {
                SetProperty(ref duration, value);
            }
        }

        public string AverageSpeed
        {
            get { return averageSpeed; }
            set
            {
                SetProperty(ref averageSpeed, value);
            }
        }

        public string MaximumSpeed
        {
            get { return maximumSpeed; }
            set
            {
                SetProperty(ref maximumSpeed, value);
            }
        }

        public string Points
        {
            get { return points; }
            set
            {
                SetProperty(ref points, value);
            }
        }

        public string MaxElevation
        {
            get { return maxElevation; }
            set
            {
                SetProperty(ref maxElevation, value);
            }
        }

        public string TopSpeed
        {
            get { return topSpeed; }
            set { SetProperty(ref topSpeed, value); }
        }

        public string CurvesTotal
        {
            get { return curvesTotal; }
            set { SetProperty(ref curvesTotal, value); }
        }

        public string Curviness
        {
            get { return curviness; }
            set { SetProperty(ref curviness, value); }
        }

        public DifficultyEnum? Difficulty
        {
            get { return difficulty; }
            set { SetProperty(ref difficulty, value); }
        }

        public string DifficultyDisplayText
        {
            get { return difficultyDisplayText; }
            set { SetProperty(ref difficultyDisplayText, value); }
        }

        public string ElevationDeltaUp
        {
            get { return elevationDeltaUp; }
            set { SetProperty(ref elevationDeltaUp, value); }
        }

        public string ElevationDeltaDown
        {
            get { return elevationDeltaDown; }
            set { SetProperty(ref elevationDeltaDown, value); }
        }

        public string ElevationDeltaTotal
        {
            get { return elevationDeltaTotal; }
            set { SetProperty(ref elevationDeltaTotal, value); }
        }

        public string HashTags
        {
            get { return hashTags; }
            set { SetProperty(ref hashTags, value); }
        }

        private ICommand showTrackDescriptionCommand;

        public ICommand ShowTrackDescriptionCommand
        {
            get
            {
                // All track commands share one CanExecute rule: no video rendering in progress, a
                // track is present, and it is not a multiple track.
                return showTrackDescriptionCommand ??
                       (showTrackDescriptionCommand = new CommandHandler(() => ExecuteShowTrackDescriptionCommand(),
                           () => MainViewModel.IsRenderVideoActive == false && CurrentTrack != null && CurrentTrack.IsMultipleTrack == false));
            }
        }

        private void ExecuteShowTrackDescriptionCommand()
        {
            // Sends the first track view model, or null when that list is empty, as the
            // description target.
            Messenger.Default.Send(new DisplayTrackOrRouteDescriptionMessage(true, CurrentTrack.TrackViewModels.FirstOrDefault()));
        }

        private ICommand showTrackElevationProfileCommand;

        public ICommand ShowTrackElevationProfileCommand
        {
            get
            {
                return showTrackElevationProfileCommand ??
                       (showTrackElevationProfileCommand = new CommandHandler(() => ExecuteShowTrackElevationProfileCommand(),
                           () => MainViewModel.IsRenderVideoActive == false && CurrentTrack != null && CurrentTrack.IsMultipleTrack == false));
            }
        }

        private void ExecuteShowTrackElevationProfileCommand()
        {
            // Toggles the inspector on MainViewModel directly instead of publishing a message.
            MainViewModel.ToggleInspector();
        }

        private ICommand saveTrackCommand;

        public ICommand SaveTrackCommand
        {
            get
            {
                return saveTrackCommand ??
                       (saveTrackCommand = new CommandHandler(() => ExecuteSaveTrackCommand(),
                           () => MainViewModel.IsRenderVideoActive == false && CurrentTrack != null && CurrentTrack.IsMultipleTrack == false));
            }
        }

        private void ExecuteSaveTrackCommand()
        {
            // Saving, metric refresh and instant sharing are not done here; each publishes a
            // message carrying CurrentTrack for whichever subscriber is registered.
            Messenger.Default.Send(new SaveTrackRequestedMessage(CurrentTrack));
        }

        private ICommand refreshMetricsCommand;

        public ICommand RefreshMetricsCommand
        {
            get
            {
                return refreshMetricsCommand ??
                       (refreshMetricsCommand = new CommandHandler(() => ExecuteRefreshMetricsCommand(),
                           () => MainViewModel.IsRenderVideoActive == false && CurrentTrack != null && CurrentTrack.IsMultipleTrack == false));
            }
        }

        private void ExecuteRefreshMetricsCommand()
        {
            Messenger.Default.Send(new RefreshTrackMetricsMessage(CurrentTrack));
        }

        private ICommand instantShareTrackCommand;

        public ICommand InstantShareTrackCommand
        {
            get
            {
                return instantShareTrackCommand ??
                       (instantShareTrackCommand = new CommandHandler(() => ExecuteInstantShareTrackCommand(),
                           () => MainViewModel.IsRenderVideoActive == false && CurrentTrack != null && CurrentTrack.IsMultipleTrack == false));
            }
        }

        private void ExecuteInstantShareTrackCommand()
        {
            Messenger.Default.Send(new InstantShareTrackMessage(CurrentTrack));
        }

        private ICommand closeCommand;

        public ICommand CloseCommand
        {
            get
            {
                // Closing is allowed even with no track; only rendering blocks it.
                return closeCommand ??
                       (closeCommand = new CommandHandler(() => ExecuteCloseCommand(),
                           () => MainViewModel.IsRenderVideoActive == false));
            }
        }

        private void ExecuteCloseCommand()
        {
            // Closing reuses MainViewModel.ShowInfosCommand and respects its CanExecute, so
            // nothing happens when that command is blocked.
            if (MainViewModel.ShowInfosCommand.CanExecute(null))
                MainViewModel.ShowInfosCommand.Execute(null);
        }
    }
}
