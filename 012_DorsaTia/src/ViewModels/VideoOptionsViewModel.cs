/*
 * Collects the options for rendering a track or a route as a video in a modal dialog, and prepares
 * the main window for rendering. ShowDialog saves the main window layout into static slots and
 * opens the view with a new instance. When the dialog returns true, it switches the main view
 * model to a fixed rendering layout, and RestoreLayout can later put the saved layout back. Most
 * option properties read and write Settings.Default directly, and the lists behind the combo boxes
 * are built on first use. Slides and POIs are restored from settings only for the same track or
 * route, then written back as pipe-separated strings when the create or cancel command closes the
 * dialog.
 */
using DorsaTia.Core.Gpx;

using DorsaTia.Commands;
using DorsaTia.CustomControls;
using DorsaTia.DataModel;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Views;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Media;

using Trace = System.Diagnostics.Trace;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// Each constructor sets exactly one of Track and Route. Every method that needs points or a
    /// distance tests Track first and falls back to Route.
    /// </summary>
    public class VideoOptionsViewModel : ViewModelBase
    {
        #region local variables

        /// <summary>
        /// Backing fields of the bindable properties below. The lazily built collections stay null
        /// until their property is first read.
        /// </summary>
        private bool isTrackOrRouteInfoVisible;
        private bool isPOIPreviewVisible;
        private bool isFullScreen;
        private SlideShowViewModel slideShow;
        private ObservableCollection<PoiViewModel> pois;
		private PoiViewModel currentPOI;
		private CockpitWidthOption cockpitOption;
        /// <summary>
        /// Filled on the first read of MapModes, from the main view model's free-edition modes.
        /// </summary>
        private Dictionary<MapModeEnum, string> mapModes;
        /// <summary>
        /// Read and written through the MapMode property, which also persists the value and drives
        /// the live map preview.
        /// </summary>
        public MapModeEnum mapMode;
        private Dictionary<int, string> renderSkipFactors;
        private Dictionary<int, string> frameRates;
        private string playtime;
        private Dictionary<int, string> stillImageSeconds;
        private Dictionary<Color, string> colors;
        /// <summary>
        /// Stays null until CurrentlineWidthAndOpacity is first read; that getter then resolves it
        /// from the saved width and opacity.
        /// </summary>
        public LineWidthAndOpacity currentlineWidthAndOpacity;
        /// <summary>
        /// Keys are full png paths and values are display names. It is built once on first read, so
        /// icons added while the dialog is open are not listed.
        /// </summary>
        private Dictionary<string, string> animationSymbols;
        private ICommand addPhotosCommand;
        private ICommand clearSlideShowCommand;
        private ICommand addVehicleImagesCommand;
        private ICommand searchPOIsCommand;
        private ICommand clearPOIListCommand;
        private ICommand previewPOICommand;
        private ICommand clearPOICommand;
        private ICommand openVideoPlayerCommand;
        private ICommand createVideoCommand;
        private ICommand cancelCommand;
        private ICommand showOnlineHelpCommand;
        #endregion

        #region slots for saved settings

        /// <summary>
        /// These slots are static, so they hold one saved layout shared by every instance. A second
        /// SaveLayout before RestoreLayout overwrites the first snapshot.
        /// </summary>
        private static MapModeEnum TempMapMode { get; set; }
        private static bool TempIsKakikotoVisible { get; set; }
        private static bool TempIsTrackOrRouteVisible { get; set; }
        private static bool TempIsFullScreen { get; set; }
        private static bool TempIsSideMenuVisible { get; set; }
        private static bool TempIsRouteEditorVisible { get; set; }
        private static bool TempIsTrackEditorVisible { get; set; }
        #endregion

        #region public methods

        /// <summary>
        /// implementation of ShowDialog
        /// </summary>
        public static bool? ShowDialog(MainViewModel mainViewModel, CurrentTrackViewModel currentTrackViewModel)
        {
            // The snapshot is taken before the dialog opens, because a MapMode change inside the
            // dialog switches the main map at once through the OnPropertyChanged override.
            SaveLayout(mainViewModel);
            VideoOptionsView modalVideoView = new VideoOptionsView
                                              {
                                                  DataContext = new VideoOptionsViewModel(mainViewModel, currentTrackViewModel),
                                                  Owner = MainViewModel.GetMainWindow()
                                              };

            // Blocks until the dialog closes. The view decides the result, for example through
            // CreateVideoAction or CancelAction.
            bool? result = modalVideoView.ShowDialog();

            // Only a true result switches to the rendering layout. On false or null the saved
            // snapshot stays in the static slots, and RestoreLayout remains the caller's choice.
            if (result == true)
            {
                // The three values are read back from the view model, whose setters have already
                // persisted them to settings.
                SetVideoRenderingLayout(mainViewModel,
                    modalVideoView.DataContext.IsFullScreen,
                    modalVideoView.DataContext.MapMode,
                    modalVideoView.DataContext.IsTrackOrRouteInfoVisible);
            }
            return result;
        }

        /// <summary>
        /// Same flow as the track overload, but builds the dialog around a route.
        /// </summary>
        public static bool? ShowDialog(MainViewModel mainViewModel, RouteViewModel routeViewModel)
        {
            SaveLayout(mainViewModel);
            VideoOptionsView modalVideoView = new VideoOptionsView
                                              {
                                                  DataContext = new VideoOptionsViewModel(mainViewModel, routeViewModel),
                                                  Owner = MainViewModel.GetMainWindow()
                                              };

            bool? result = modalVideoView.ShowDialog();

            if (result == true)
            {
                SetVideoRenderingLayout(mainViewModel,
                    modalVideoView.DataContext.IsFullScreen,
                    modalVideoView.DataContext.MapMode,
                    modalVideoView.DataContext.IsTrackOrRouteInfoVisible);
            }
            return result;
        }

        /// <summary>
        /// set the layout to a well known state before the video is rendered
        /// </summary>
        private static void SetVideoRenderingLayout(MainViewModel mainViewModel, bool isFullScreen, MapModeEnum mapMode, bool isTrackOrRouteInfoVisible)
        {

            // The rendering flag is raised first, so the layout changes below happen while
            // rendering is marked active.
            mainViewModel.IsRenderVideoActive = true;
            // Uses the map mode chosen in the dialog, not the one saved by SaveLayout.
            mainViewModel.SetMapMode(mapMode, true);

            // The Allanex overlay is always switched off during rendering, so every video starts
            // from the same fixed layout.
            mainViewModel.Allanex.IsAllanexEnabled = false;

            // The same flag drives the main view's visibility and the enabled state of both the
            // track info and the route info, whichever one is showing.
            mainViewModel.IsTrackOrRouteInfoVisible = isTrackOrRouteInfoVisible;
            mainViewModel.TrackInfo.IsEnabled = isTrackOrRouteInfoVisible;
            mainViewModel.RouteInfo.IsEnabled = isTrackOrRouteInfoVisible;

            mainViewModel.IsFullScreen = isFullScreen;
            // Full screen and the side menu are mutually exclusive here. For example, isFullScreen
            // true hides the side menu, and false shows it.
            mainViewModel.IsSideMenuVisible = !isFullScreen;
            // Both editors are closed for rendering whatever their state was. SaveLayout has
            // recorded their previous state.
            mainViewModel.IsRouteEditorVisible = false;
            mainViewModel.IsTrackEditorVisible = false;
        }

        /// <summary>
        /// save the current layout before any changes with the dialog
        /// </summary>
        public static void SaveLayout(MainViewModel mainViewModel)
        {
            // The map mode is taken from the saved application setting rather than from the live
            // main view model.
            TempMapMode = (MapModeEnum)Settings.Default.MapMode;
            // Keeps the Allanex overlay state, which SetVideoRenderingLayout switches off and
            // RestoreLayout turns back on if it was on.
            TempIsKakikotoVisible = mainViewModel.Allanex.IsAllanexEnabled;
            TempIsTrackOrRouteVisible = mainViewModel.IsTrackOrRouteInfoVisible;
            TempIsFullScreen = mainViewModel.IsFullScreen;
            TempIsSideMenuVisible = mainViewModel.IsSideMenuVisible;
            TempIsRouteEditorVisible = mainViewModel.IsRouteEditorVisible;
            TempIsTrackEditorVisible = mainViewModel.IsTrackEditorVisible;
        }

        /// <summary>
        /// restore the layout before the rendering unit was active
        /// </summary>
        public static void RestoreLayout(MainViewModel mainViewModel)
        {
            // Mirrors SaveLayout value by value, including the track and route info enabled flags,
            // which share the one saved visibility value.
            mainViewModel.SetMapMode(TempMapMode, true);
            mainViewModel.Allanex.IsAllanexEnabled = TempIsKakikotoVisible;
            mainViewModel.IsTrackOrRouteInfoVisible = TempIsTrackOrRouteVisible;
            mainViewModel.TrackInfo.IsEnabled = TempIsTrackOrRouteVisible;
            mainViewModel.RouteInfo.IsEnabled = TempIsTrackOrRouteVisible;
            mainViewModel.IsFullScreen = TempIsFullScreen;
            mainViewModel.IsSideMenuVisible = TempIsSideMenuVisible;
            mainViewModel.IsRouteEditorVisible = TempIsRouteEditorVisible;
            mainViewModel.IsTrackEditorVisible = TempIsTrackEditorVisible;
        }

        /// <summary>
        /// Invoked by the create command after the settings are saved and the cockpit is
        /// configured. It must be assigned before that command runs.
        /// </summary>
        public Action CreateVideoAction { get; set; }

        /// <summary>
        /// Invoked by the cancel command after the settings are saved. It must be assigned before
        /// that command runs.
        /// </summary>
        public Action CancelAction { get; set; }

        #endregion

        #region local properties

        /// <summary>
        /// Assigned first in both constructors, because the OnPropertyChanged override calls into
        /// it for MapMode notifications.
        /// </summary>
        private MainViewModel MainViewModel { get; }
        /// <summary>
        /// Null when the dialog was opened for a route.
        /// </summary>
        private CurrentTrackViewModel Track { get; }
        /// <summary>
        /// Null when the dialog was opened for a track.
        /// </summary>
        private RouteViewModel Route { get; }

        /// <summary>
        /// Order matters here. The source must be set before TryRestoreSettings and
        /// CalculatePlaytime read it, and the icon copy must happen before AnimationSymbols is
        /// first read.
        /// </summary>
        public VideoOptionsViewModel(MainViewModel mainViewModel, CurrentTrackViewModel track)
        {
            MainViewModel = mainViewModel;
            Track = track;
            // Assigning through the setters writes the loaded values straight back to settings and
            // saves them.
            IsFullScreen = Settings.Default.VideoOptionsIsFullScreen;
            IsTrackOrRouteInfoVisible = Settings.Default.VideoOptionsShowTrackOrRouteInfo;
            MapMode = (MapModeEnum)Settings.Default.VideoOptionsMapMode;
            EnsureEmptySymbolIsAvailable();
            // Slides and POIs are reloaded only when the saved track GUID equals this track's
            // GUID.
            TryRestoreSettings(Track);
            // Computes the initial Playtime from the point count and the current skip factor and
            // frame rate.
            CalculatePlaytime();
        }

        /// <summary>
        /// Same as the track constructor, except that IsTrackOrRouteInfoVisible is not loaded from
        /// settings, so its field starts at false.
        /// </summary>
        public VideoOptionsViewModel(MainViewModel mainViewModel, RouteViewModel route)
        {
            MainViewModel = mainViewModel;
            Route = route;
            IsFullScreen = Settings.Default.VideoOptionsIsFullScreen;
            MapMode = (MapModeEnum)Settings.Default.VideoOptionsMapMode;
            EnsureEmptySymbolIsAvailable();
            TryRestoreSettings(Route);
            CalculatePlaytime();
        }

        //make sure that the No Symbol.png is in the Icons folder
        private void EnsureEmptySymbolIsAvailable()
        {
            // The file must exist in the Icons folder beside the executable, because
            // AnimationSymbols lists it first as the no-symbol entry.
            string symbolPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Icons", "No Symbol.png");
            if (!File.Exists(symbolPath))
            {
                // Copied only when missing, so an existing file is never overwritten. If the
                // assets folder lacks the file, File.Copy throws and construction fails.
                File.Copy(Path.Combine(PathHelper.GetAssetsFolder(), "No Symbol.png"), symbolPath);
            }
        }

        /// <summary>
        /// Acts as a pass-through to the setting, with no backing field.
        /// </summary>
        public bool SetMapBoundsManually
        {
            get { return Settings.Default.SetMapBoundsManually; }
            set
            {
                // Saves and notifies only on a real change, so setting the same value again does
                // nothing.
                if (Settings.Default.SetMapBoundsManually != value)
                {
                    Settings.Default.SetMapBoundsManually = value;
                    Settings.Default.Save();
                    OnPropertyChanged();
                }
            }
        }


        public bool IsTrackOrRouteInfoVisible
        {
            get { return isTrackOrRouteInfoVisible; }
            set
            {
                // The setting is written and saved on every assignment, even when the value is
                // unchanged.
                SetProperty(ref isTrackOrRouteInfoVisible, value);

                Settings.Default.VideoOptionsShowTrackOrRouteInfo = value;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// flag to show POI preview image, part of this modal window (poi is also shown on cockpit)
        /// </summary>
        public bool IsPOIPreviewVisible
        {
            get { return isPOIPreviewVisible; }
            set
            {
                SetProperty(ref isPOIPreviewVisible, value);
            }
        }

        /// <summary>
        /// render the video in full screen mode on wide displays
        /// </summary>
        public bool IsFullScreen
        {
            get { return isFullScreen; }
            set
            {
                // Persisted on every assignment, so the next dialog starts with the same choice.
                SetProperty(ref isFullScreen, value);
                Settings.Default.VideoOptionsIsFullScreen = value;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// images for slide show, part of this dialog - not shared with MainMap View
        /// </summary>
        public SlideShowViewModel SlideShow
        {
            get
            {
                // Created on first access and owned by this dialog. Its slides are later handed to
                // the cockpit as a copied list.
                if (slideShow == null)
                {
                    slideShow = new SlideShowViewModel();
                }
                return slideShow;
            }
        }

        public ObservableCollection<PoiViewModel> POIs
        {
            get
            {
                // Lazy creation means TryRestoreSettings, which clears this list first, can run
                // before any binding has touched it.
                if (pois == null)
                {
                    pois = new ObservableCollection<PoiViewModel>();
                }
                return pois;
            }
        }

        /// <summary>
        /// Set by the preview command, which sets it only for a listed POI with an attachment path.
        /// </summary>
        public PoiViewModel CurrentPOI
        {
            get { return currentPOI; }
            set { SetProperty(ref currentPOI, value); }
        }

        /// <summary>
        /// width options for cockpit
        /// </summary>
        public List<CockpitWidthOption> CockpitOptions => CockpitWidthOption.WidthOptions;

        /// <summary>
        /// current selection of width option
        /// </summary>
        public CockpitWidthOption CockpitOption
        {
            get
            {
                if (cockpitOption == null)
                {
                    // Resolved from the saved enum value on first read. If no option matches that
                    // value, the result is null and the getter tries again on the next read.
                    cockpitOption = CockpitOptions.FirstOrDefault(o => (int) o.OptionEnum == Settings.Default.CockpitWidthEnum);
                }
                return cockpitOption;
            }
            set
            {
                SetProperty(ref cockpitOption, value);
                // Stores the enum as an int so that the getter's lookup can compare against it.
                Settings.Default.CockpitWidthEnum = (int)value.OptionEnum;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// list of map modes that are available in the free edition
        /// </summary>
        public Dictionary<MapModeEnum, string> MapModes
        {
            get
            {
                if (mapModes == null)
                {
                    mapModes = new Dictionary<MapModeEnum, string>();
                    // Only modes flagged for the free edition are offered. The key is the enum
                    // value and the value is the display name shown in the list.
                    foreach (MapModeViewModel item in MainViewModel.MapModesViewModel.Modes.Where(m => m.IsAvailableInFreeEdition)
                                                                                                   .ToList())
                    {
                        mapModes.Add(item.MapModeEnum, item.DisplayName);
                    }
                }
                return mapModes;
            }
        }

        public MapModeEnum MapMode
        {
            get { return mapMode; }
            set
            {
                // The OnPropertyChanged override reacts to MapMode notifications by switching the
                // main map, so a selection previews immediately.
                SetProperty(ref mapMode, value);
                // Saved under the video-specific setting, separate from the main map mode that
                // SaveLayout reads.
                Settings.Default.VideoOptionsMapMode = (int)value;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// list of "speed" factors for rendering. higher factors means less frames rendered
        /// and faster rendering time and slower movement of aircraft and map
        /// </summary>
        public Dictionary<int, string> RenderSkipFactors
        {
            get
            {
                if (renderSkipFactors == null)
                {
                    // The key divides the point count to give the frame count in
                    // CalculatePlaytime. For example, 1000 points with a factor of 10 gives 100
                    // frames.
                    renderSkipFactors = new Dictionary<int, string>
                                        {
                                            { 1, Resources.ComboBoxItem_Slowest },
                                            { 2, Resources.ComboBoxItem_VerySlow },
                                            { 3, Resources.ComboBoxItem_Slower },
                                            { 5, Resources.ComboBoxItem_Slow },
                                            { 10, Resources.ComboBoxItem_Medium },
                                            { 20, Resources.ComboBoxItem_Fast },
                                            { 30, Resources.ComboBoxItem_SuperFast },
                                        };
                }
                return renderSkipFactors;
            }
        }

        /// <summary>
        /// factor to speed up video (less fames rendered). applies to aircraft and map
        /// slideshow, time, distance and poi are not affected.
        /// </summary>
        public int CurrentRenderSkipFactor
        {
            get
            {
                // Values below 1 are clamped to 1 here, so CalculatePlaytime never divides by zero
                // or a negative factor. The clamp is not saved by this getter.
                if (Settings.Default.VideoAnimationSkipFactor < 1)
                {
                    Settings.Default.VideoAnimationSkipFactor = 1;
                }
                return Settings.Default.VideoAnimationSkipFactor;
            }
            set
            {
                // Not saved here. The value reaches disk with the next Settings.Default.Save,
                // which SaveSettings always performs.
                Settings.Default.VideoAnimationSkipFactor = value;
                // This notification is what makes the OnPropertyChanged override recalculate
                // Playtime.
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// list of frame rates for rendering.
        /// the results is better quality for higher frame rates, but needs more computing power and free disk space
        /// the target frame rate is automatically reduced if the smoothing factor is greater than 1
        /// </summary>
        public Dictionary<int, string> FrameRates
        {
            get
            {
                if (frameRates == null)
                {
                    // Keys are frames per second and serve directly as the divisor in
                    // CalculatePlaytime.
                    frameRates = new Dictionary<int, string>
                                 {
                                     { 5, "5 fps" },
                                     { 6, "6 fps"},
                                     { 10, "10 fps" },
                                     { 12, "12 fps" },
                                     { 15, "15 fps" },
                                     { 24, "24 fps" },
                                     { 25, "25 fps" },
                                     { 30, "30 fps" },
                                     { 50, "50 fps" },
                                     { 60, "60 fps" },
                                 };
                }
                return frameRates;
            }
        }

        public int CurrentFrameRate
        {
            // The value is used directly as the divisor in CalculatePlaytime. A saved value of
            // zero would throw there, because the division is on integers.
            get { return Settings.Default.VideoFrameRate; }
            set
            {
                // Not saved here; it is persisted by the next Settings.Default.Save. The
                // notification also triggers a Playtime recalculation.
                Settings.Default.VideoFrameRate = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// calculated playtime of video
        /// </summary>
        public string Playtime
        {
            get { return playtime; }
            set
            {
                SetProperty(ref playtime, value);
            }
        }

        /// <summary>
        /// list of seconds on start and end for still image on first and last frame.
        /// addiditional time to get a clean start and end rendering result and to scale down the data loss on the first and last seconds
        /// </summary>
        public Dictionary<int, string> StillImageSeconds
        {
            get
            {
                if (stillImageSeconds == null)
                {
                    // Keys from 0 to 10 are the seconds of still image. The start and end
                    // properties below store the selected key.
                    stillImageSeconds = new Dictionary<int, string>
                                        {
                                            { 0, Resources.Text_StillImageNone },
                                            { 1, Resources.Text_Seconds1 },
                                            { 2, Resources.Text_Seconds2 },
                                            { 3, Resources.Text_Seconds3 },
                                            { 4, Resources.Text_Seconds4 },
                                            { 5, Resources.Text_Seconds5 },
                                            { 6, Resources.Text_Seconds6 },
                                            { 7, Resources.Text_Seconds7 },
                                            { 8, Resources.Text_Seconds8 },
                                            { 9, Resources.Text_Seconds9 },
                                            { 10, Resources.Text_Seconds10 },
                                        };
                }
                return stillImageSeconds;
            }
        }

        public int StillImageSecondsStart
        {
            get { return Settings.Default.StillImageSecondsStart; }
            set
            {
                // Not saved immediately; SaveSettings persists it when the dialog closes.
                Settings.Default.StillImageSecondsStart = value;
                OnPropertyChanged();
            }
        }

        public int StillImageSecondsEnd
        {
            get { return Settings.Default.StillimageSecondsEnd; }
            set
            {
                // Written to the setting named StillimageSecondsEnd, which differs in case from
                // the start setting.
                Settings.Default.StillimageSecondsEnd = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// list of colors for the lines for video rendering
        /// </summary>
        public Dictionary<Color, string> Colors
        {
            get
            {
                if (colors == null)
                {
                    // Every palette color gets the same label, so the list tells the colors apart
                    // by swatch alone.
                    colors = new Dictionary<Color, string>();
                    foreach (Color color in ColorHelper.ColorPalette)
                    {
                        colors.Add(color, Resources.TrackColoring_ExportFixedColor);
                    }
                }
                return colors;
            }
        }

        /// <summary>
        /// Stores a position in the Colors dictionary rather than a color value, so
        /// VideoOptionsLineColor maps it back by enumeration order.
        /// </summary>
        public int VideoOptionsLineColorIndex
        {
            get { return Settings.Default.VideoOptionsLineColorIndex; }
            set
            {
                Settings.Default.VideoOptionsLineColorIndex = value;
                Settings.Default.Save();
                OnPropertyChanged();
                // Also raises VideoOptionsLineColor, because that property is derived from the
                // index and has no setter of its own.
                OnPropertyChanged(nameof(VideoOptionsLineColor));
            }
        }

        /// <summary>
        /// Walks the dictionary to the saved index. For example, index 2 yields the third palette
        /// color. An index past the end makes ElementAt throw.
        /// </summary>
        public Color VideoOptionsLineColor => Colors.ElementAt(VideoOptionsLineColorIndex).Key;

        /// <summary>
        /// map of pre-defined combinations of line width and opacity
        /// </summary>
        public List<LineWidthAndOpacity> LineWidthAndOpacityItems => LineWidthAndOpacity.Items;

        public LineWidthAndOpacity CurrentlineWidthAndOpacity
        {
            get
            {
                if (currentlineWidthAndOpacity == null)
                {
                    // Both the saved width and the saved opacity must match an item exactly.
                    // Otherwise, the first item is used as the default.
                    currentlineWidthAndOpacity = LineWidthAndOpacity.Items.FirstOrDefault(i => i.Width == Settings.Default.VideoOptionsLineWidth && i.Opacity == Settings.Default.VideoOptionsLineOpacity);
                    if (currentlineWidthAndOpacity == null)
                    {
                        currentlineWidthAndOpacity = LineWidthAndOpacity.Items.First();
                    }
                }
                return currentlineWidthAndOpacity;
            }
            set
            {
                // The backing field can be set to null, in which case the next read resolves an
                // item again from the defaults written below.
                SetProperty(ref currentlineWidthAndOpacity, value);
                if (value != null)
                {
                    Settings.Default.VideoOptionsLineWidth = value.Width;
                    Settings.Default.VideoOptionsLineOpacity = value.Opacity;
                }
                else
                {
                    // A null selection stores width 3 and opacity 1.0.
                    Settings.Default.VideoOptionsLineWidth = 3;
                    Settings.Default.VideoOptionsLineOpacity = 1.0;
                }
                Settings.Default.Save();

            }
        }

        public Dictionary<string, string> AnimationSymbols
        {
            get
            {
                if (animationSymbols == null)
                {
                    // Scans the Icons folder beside the executable, the same folder that
                    // EnsureEmptySymbolIsAvailable fills.
                    string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Icons");

                    animationSymbols = new Dictionary<string, string>();

                    string noSymbolFile = Path.Combine(folder, "No Symbol.png");
                    // The no-symbol entry is added before the folder scan with its localized
                    // label, and the check in that scan keeps it from being added twice.
                    if (File.Exists(noSymbolFile))
                    {
                        animationSymbols.Add(noSymbolFile, Resources.Text_NoSymbol);
                    }

                    // Only .png files are listed, matched case-insensitively and in path order.
                    // The display name is the file name without its extension.
                    foreach (string file in Directory.EnumerateFiles(folder)
                                                         .Where(f => f.EndsWith(".png", StringComparison.InvariantCultureIgnoreCase))
                                                         .OrderBy(f => f))
                    {
                        if (!animationSymbols.Any(s => s.Key == file))
                        {
                            animationSymbols.Add(file, Path.GetFileNameWithoutExtension(file));
                        }
                    }

                    // Icons from a second folder are appended with no duplicate check, so a path
                    // already present would make Add throw.
                    foreach (string file in Directory.EnumerateFiles(PathHelper.GetIconFolder())
                                                         .Where(f => f.EndsWith(".png", StringComparison.InvariantCultureIgnoreCase))
                                                         .OrderBy(f => f))
                    {
                        animationSymbols.Add(file, Path.GetFileNameWithoutExtension(file));
                    }
                }
                return animationSymbols;
            }
        }

        public string CurrentAnimationSymbol
        {
            get
            {
                // With no saved choice, the first dictionary entry becomes the default and is
                // stored in the setting without saving. That entry is normally the no-symbol file
                // when it exists.
                if (string.IsNullOrEmpty(Settings.Default.CurrentAnimationSymbol))
                {
                    Settings.Default.CurrentAnimationSymbol = AnimationSymbols.First().Key;
                }
                return Settings.Default.CurrentAnimationSymbol;
            }
            set
            {
                Settings.Default.CurrentAnimationSymbol = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region overrides

        /// <summary>
        /// Adds side effects to change notification for three properties before passing every
        /// notification to the base class.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // A change of skip factor or frame rate changes the frame count or speed, so Playtime
            // is recalculated.
            if (propertyName == nameof(CurrentRenderSkipFactor))
            {
                CalculatePlaytime();
            }
            if (propertyName == nameof(CurrentFrameRate))
            {
                CalculatePlaytime();
            }
            if (propertyName == nameof(MapMode))
            {
                // Switching the main map here gives a live preview of the selected mode.
                // ShowDialog has already saved the previous mode through SaveLayout.
                MainViewModel.SetMapMode(MapMode, true);
            }
            base.OnPropertyChanged(propertyName);
        }

        #endregion

        #region private methods

        /// <summary>
        /// calculate the video play time from point count, skip and frame rate
        /// </summary>
        private void CalculatePlaytime()
        {
            if (Track != null)
            {
                // The point count is divided by the skip factor and rounded up, then
                // integer-divided by the frame rate, so the result is whole seconds. For example,
                // 1000 points, skip 3 and 25 fps give ceil(333.3) = 334 frames, then 334 / 25 = 13
                // seconds, shown as 00:13.
                TimeSpan playtime = TimeSpan.FromSeconds((int)Math.Ceiling((double)Track.TrackPoints.Count / CurrentRenderSkipFactor) / CurrentFrameRate);
                // The mm format shows only the minutes component of the TimeSpan, so a playtime of
                // 3700 seconds appears as 01:40.
                Playtime = playtime.ToString("mm\\:ss") + " " + Resources.DOCX_Minutes;
            }
            else if (Route != null)
            {
                // Same calculation for a route, using its calculated points instead of track
                // points.
                TimeSpan playtime = TimeSpan.FromSeconds((int)Math.Ceiling((double)Route.CalculatedPoints.Count() / CurrentRenderSkipFactor) / CurrentFrameRate);
                Playtime = playtime.ToString("mm\\:ss") + " " + Resources.DOCX_Minutes;
            }
        }

        /// <summary>
        /// try to install ffmpeg on demand
        /// </summary>
        private void CheckFFMPEG()
        {
            // Looks for ffmpeg.exe on the PATH first, then in the application's own ffmpeg folder.
            bool exists = PathHelper.ExistsOnPath("ffmpeg.exe");
            if (!exists)
            {
                exists = File.Exists(Path.Combine(PathHelper.GetFFMPEGFolder(), "ffmpeg.exe"));
            }

            if (!exists)
            {
                // Installation starts only when the user confirms with OK. Cancel leaves the
                // component missing.
                if (MessageBoxEx.Show(Resources.Message_FFMPEGNotFoundInstall, Resources.Message_ComponentMissing, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Warning) == System.Windows.MessageBoxResult.OK)
                {
                    FFMPEGInstaller.TryInstallFFMPEG(MainViewModel.Parent);
                }
            }
        }

        #endregion

        #region save and restore ui state

        /// <summary>
        /// save current ui state, before closing dialog
        /// </summary>
        private void SaveSettings()
        {
            //save slidelist
            Settings.Default.VideoOptionsSlideList = null;
            // Both lists are reset to null first, because the loops append with +=, and null plus
            // a string yields just that string.
            Settings.Default.VideoOptionsPOILIst = null;

            foreach (Slide slide in SlideShow.Slides)
            {
                // Each path ends with a separator, so a trailing '|' remains. The restore methods
                // drop the empty last entry through RemoveEmptyEntries.
                Settings.Default.VideoOptionsSlideList += slide.Pathname + "|";
            }

            //save poi list
            foreach (PoiViewModel poi in POIs)
            {
                // POIs are stored by GUID only and looked up again in the database on restore.
                Settings.Default.VideoOptionsPOILIst += poi.GUID + "|";
            }

            //save additional settings
            Settings.Default.VideoOptionsTrackGUID = Track?.GUID;
            // One of these two is always null, so saving from a route dialog clears the stored
            // track GUID and the other way round. Reopening the dialog for the other source type
            // therefore restores nothing.
            Settings.Default.VideoOptionsRouteGUID = Route?.GUID;
            // Writes back the clamped value from the getter, so a stored value below 1 becomes 1
            // on disk.
            Settings.Default.VideoAnimationSkipFactor = CurrentRenderSkipFactor;

            // This single save also persists the frame rate, still-image seconds and animation
            // symbol, whose setters do not save.
            Settings.Default.Save();
        }

        /// <summary>
        /// restore ui state from last video creation for this track
        /// </summary>
        private void TryRestoreSettings(CurrentTrackViewModel track)
        {
            // Any exception is traced and swallowed, so the dialog still opens with whatever
            // slides and POIs loaded before the failure.
            try
            {
                // Cleared first, so a failed or skipped restore leaves empty lists rather than
                // stale entries.
                SlideShow.Slides.Clear();
                POIs.Clear();

                // For a different track, the stored lists are cleared in memory and nothing is
                // restored. They are discarded on disk with the next save.
                if (track.GUID != Settings.Default.VideoOptionsTrackGUID)
                {
                    Settings.Default.VideoOptionsSlideList = null;
                    Settings.Default.VideoOptionsPOILIst = null;
                    return;
                }

                if (!string.IsNullOrEmpty(Settings.Default.VideoOptionsSlideList))
                {
                    string[] slideNames = Settings.Default.VideoOptionsSlideList.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    // Slides are read with the track distance, so they can be placed along the
                    // track.
                    SlideShow.ReadSlides(slideNames, track.Distance);
                }

                if (!string.IsNullOrEmpty(Settings.Default.VideoOptionsPOILIst))
                {
                    string[] poiGuids = Settings.Default.VideoOptionsPOILIst.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string guid in poiGuids)
                    {
                        // A GUID with no matching POI in the database is skipped silently.
                        POI poi = MainViewModel.Current.DB.POIs.FirstOrDefault(p => p.GUID == guid);
                        if (poi != null)
                        {
                            POIs.Add(new PoiViewModel(poi));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"VideoOptionsHelper.TryRestoreSettings failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// restore ui state from last video creation for this route
        /// </summary>
        private void TryRestoreSettings(RouteViewModel route)
        {
            // Same restore logic as the track overload, keyed on the route GUID and the route
            // distance.
            try
            {
                SlideShow.Slides.Clear();
                POIs.Clear();

                if (route.GUID != Settings.Default.VideoOptionsRouteGUID)
                {
                    Settings.Default.VideoOptionsSlideList = null;
                    Settings.Default.VideoOptionsPOILIst = null;
                    return;
                }

                if (!string.IsNullOrEmpty(Settings.Default.VideoOptionsSlideList))
                {
                    string[] slideNames = Settings.Default.VideoOptionsSlideList.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    SlideShow.ReadSlides(slideNames, route.Distance);
                }

                if (!string.IsNullOrEmpty(Settings.Default.VideoOptionsPOILIst))
                {
                    string[] poiGuids = Settings.Default.VideoOptionsPOILIst.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string guid in poiGuids)
                    {
                        POI poi = MainViewModel.Current.DB.POIs.FirstOrDefault(p => p.GUID == guid);
                        if (poi != null)
                        {
                            POIs.Add(new PoiViewModel(poi));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"VideoOptionsHelper.TryRestoreSettings failed: {ex}", "Error");
            }
        }

        #endregion

        #region slide show commands

        /// <summary>
        /// command that opens a filedialog, so the user can add more files to the slide show
        /// </summary>
        public ICommand AddPhotosCommand
        {
            get
            {
                // Created once and cached, and the command can always execute.
                return addPhotosCommand ?? (addPhotosCommand = new CommandHandler(() => ExecuteAddPhotosCommand(), () => true));
            }
        }

        private void ExecuteAddPhotosCommand()
        {
            // Configure open file dialog box
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog
            {
                Title = Resources.Text_SelectGpxFilesToOpen,
                Filter = Resources.Filter_PicturesJpgJpegBmpPng,
                DefaultExt = "jpg",
                CheckFileExists = true,
                CheckPathExists = true,
                ShowReadOnly = true,
                Multiselect = true,
                InitialDirectory = PathHelper.GetSlideShowFolder()
            };

            // Nothing is added when the dialog is cancelled or returns no file names.
            if (CommonDialogHelper.ShowDialog(dlg) == true)
            {
                if (dlg.FileNames != null && dlg.FileNames.Any())
                {
                    //remember the directory for the next time
                    Settings.Default.SlideShowDirectory = Path.GetDirectoryName(dlg.FileNames.First());
                    // The folder of the first selected file is saved as the slide show directory.
                    // All selected files come from one folder.
                    Settings.Default.Save();

                    if (Track != null)
                    {
                        // New slides are read alongside the existing ones, with the current
                        // source's distance.
                        SlideShow.ReadSlides(dlg.FileNames, Track.Distance);
                    }
                    else if (Route != null)
                    {
                        SlideShow.ReadSlides(dlg.FileNames, Route.Distance);
                    }
                }
            }
        }

        /// <summary>
        /// command that empties the slideshow
        /// </summary>
        public ICommand ClearSlideShowCommand
        {
            get
            {
                return clearSlideShowCommand ?? (clearSlideShowCommand = new CommandHandler(() => ExecuteClearSlideShowCommand(), () => true));
            }
        }

        private void ExecuteClearSlideShowCommand()
        {
            // Only the in-dialog list is emptied. The saved setting changes when SaveSettings runs
            // on close.
            SlideShow.Slides.Clear();
        }

        /// <summary>
        /// commmand that adds vehicles images of the current coordinates to the slideshow
        /// </summary>
        public ICommand AddVehicleImagesCommand
        {
            get
            {
                return addVehicleImagesCommand ?? (addVehicleImagesCommand = new CommandHandler(() => ExecuteAddVehicleImagesCommand(), () =>
                                                                                                                                  {
                                                                                                                                      // The command is enabled only when the selected
                                                                                                                                      // vehicle has at least one gallery file. Any null in
                                                                                                                                      // the chain counts as disabled.
                                                                                                                                      return MainViewModel?.RoutingOptionsViewModel?.SelectedVehicle?.Gallery?.Filenames?.Any() == true;
                                                                                                                                  }));
            }
        }

        private void ExecuteAddVehicleImagesCommand()
        {
            // A missing gallery yields an empty folder, which stops the check below.
            string folder = MainViewModel?.RoutingOptionsViewModel?.SelectedVehicle?.Gallery?.BaseDirectory ?? string.Empty;
            var files = MainViewModel?.RoutingOptionsViewModel?.SelectedVehicle?.Gallery?.Filenames;
            // Checks the folder and the file list again at execution time, because the gallery
            // could have changed since CanExecute was evaluated.
            if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder) && files != null && files.Any())
            {
                if (Track != null)
                {
                    SlideShow.ReadSlides(folder, files.ToArray(), Track.Distance);
                }
                else if (Route != null)
                {
                    SlideShow.ReadSlides(folder, files.ToArray(), Route.Distance);
                }
            }
        }

        #endregion

        #region point of interest commands

        /// <summary>
        /// command that searches for poi along the current track using the distance setting in options
        /// </summary>
        public ICommand SearchPOIsCommand
        {
            get
            {
                return searchPOIsCommand ?? (searchPOIsCommand = new CommandHandler(() => ExecuteSearchPOIsCommand(), () => true));
            }
        }

        /// <summary>
        /// Errors are traced and swallowed, leaving the POI list as filled up to the failure.
        /// </summary>
        private void ExecuteSearchPOIsCommand()
        {
            try
            {
                // Cleared first, so a search replaces the list rather than adding to it.
                POIs.Clear();
                // Validates the configured search distance before it is read from settings below.
                MainViewModel.ValidatePOISearchDistance();
                if (Track != null)
                {
                    List<POI> pois = GpxHelper.FindPOIsAlongTrack(MainViewModel, Track, Settings.Default.POISearchDistance, null, null);
                    if (pois != null && pois.Count > 0)
                    {
                        foreach (POI poi in pois)
                        {
                            // A POI already in the list, matched by GUID, is added only once.
                            if (!POIs.Any(p => p.GUID == poi.GUID))
                            {
                                PoiViewModel vm = new PoiViewModel(poi);
                                // POIs without an attachment are dropped, since the preview and
                                // the video can only show attached images.
                                if (!string.IsNullOrEmpty(poi.Attachment))
                                {
                                    POIs.Add(vm);
                                }
                            }
                        }
                    }
                }
                else if (Route != null)
                {
                    // Same filtering as the track branch, searching along the route instead.
                    List<POI> pois = GpxHelper.FindPOIsAlongRoute(MainViewModel, Route, Settings.Default.POISearchDistance, null, null);
                    if (pois != null && pois.Count > 0)
                    {
                        foreach (POI poi in pois)
                        {
                            if (!POIs.Any(p => p.GUID == poi.GUID))
                            {
                                PoiViewModel vm = new PoiViewModel(poi);
                                if (!string.IsNullOrEmpty(poi.Attachment))
                                {
                                    POIs.Add(vm);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"VideoOptionsHelper.ExecuteSearchPOIsCommand failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// command that removes all poi from poi list
        /// </summary>
        public ICommand ClearPOIListCommand
        {
            get
            {
                return clearPOIListCommand ?? (clearPOIListCommand = new CommandHandler(() => ExecuteClearPOIListCommand(), () => true));
            }
        }

        private void ExecuteClearPOIListCommand()
        {
            POIs.Clear();
        }

        /// <summary>
        /// command that shows a preview image of the selected poi
        /// </summary>
        public ICommand PreviewPOICommand
        {
            get
            {
                // The command parameter is cast to PoiViewModel. A parameter of another type would
                // make the cast throw.
                return previewPOICommand ?? (previewPOICommand = new CommandHandler((poi) => ExecutePreviewPOICommand((PoiViewModel)poi), () => true));
            }
        }

        private void ExecutePreviewPOICommand(PoiViewModel poi)
        {
            // Ignores any POI that is not in this dialog's list.
            if (POIs.Contains(poi))
            {
                if (!string.IsNullOrEmpty(poi.AttachmentFullPathname))
                {
                    // The selection changes even when the attachment file is missing, but the
                    // preview becomes visible only if the file exists.
                    CurrentPOI = poi;
                    if (File.Exists(poi.AttachmentFullPathname))
                    {
                        IsPOIPreviewVisible = true;
                    }
                }
            }
        }

        /// <summary>
        /// remove selected poi from the list
        /// </summary>
        public ICommand ClearPOICommand
        {
            get
            {
                // Removes a single POI, passed as the command parameter.
                return clearPOICommand ?? (clearPOICommand = new CommandHandler((poi) => ExecuteClearPOICommand((PoiViewModel)poi), () => true));
            }
        }

        private void ExecuteClearPOICommand(PoiViewModel poi)
        {
            // Removing a POI that is not in the list is a no-op.
            if (POIs.Contains(poi))
            {
                POIs.Remove(poi);
            }
        }

        #endregion

        #region video player command

        /// <summary>
        /// command that opens video player with the generated video if it exists
        /// </summary>
        public ICommand OpenVideoPlayerCommand
        {
            // Opens the video player window with no video passed in.
            get { return openVideoPlayerCommand ?? (openVideoPlayerCommand = new CommandHandler(() => ExecutOpenVideoPlayerCommand(), () => true)); }
        }

        private void ExecutOpenVideoPlayerCommand()
        {
            ModalVideoViewModel.ShowDialog(View, null);
        }

        #endregion

        #region command to close video options dialog

        /// <summary>
        /// command to save all settings and close the dialog
        /// </summary>
        public ICommand CreateVideoCommand
        {
            get
            {
                // Created once and cached, and the command can always execute.
                return createVideoCommand ?? (createVideoCommand = new CommandHandler(() => ExecutCreateVideoCommand(), () => true));
            }
        }

        private void ExecutCreateVideoCommand()
        {
            // Settings are saved before anything else, so the slides, POIs and source GUID are
            // stored even if a later step throws.
            SaveSettings();

            // The cockpit receives copies of the current lists, so later changes in the dialog do
            // not alter what it was given.
            MainViewModel.Cockpit.SetOptions(SlideShow.Slides.ToList(), POIs.ToList());
            // Invoked last, after the cockpit is configured. It throws if no action was assigned.
            CreateVideoAction();
        }

        /// <summary>
        /// command to save the settings and close the dialog without creating a video
        /// </summary>
        public ICommand CancelCommand
        {
            get { return cancelCommand ?? (cancelCommand = new CommandHandler(() => ExecuteCancelCommand(), () => true)); }
        }

        private void ExecuteCancelCommand()
        {
            // Cancelling also saves, so slides and POIs chosen so far come back the next time this
            // track or route is opened.
            SaveSettings();
            CancelAction();
        }

        /// <summary>
        /// command to show online help
        /// </summary>
        public ICommand ShowOnlineHelpCommand
        {
            // Opens the help topic for this dialog through HelpManager.
            get { return showOnlineHelpCommand ?? (showOnlineHelpCommand = new CommandHandler(() => ExecuteShowOnlineHelpCommand(), () => true)); }
        }

        private void ExecuteShowOnlineHelpCommand()
        {
            HelpManager.DisplayHelpTopic("https://www.routevideo-help.example/video-options");
        }
		#endregion
	}
}
