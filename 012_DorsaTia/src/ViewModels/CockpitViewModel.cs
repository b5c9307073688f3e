using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using DorsaTia.Commands;
using DorsaTia.Controls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// View model implementing Cockpit section
    /// </summary>
    public partial class CockpitViewModel : ViewModelBase
    {
        // process variable

        private GpxPoint lastPoint { get; set; } = null;

        // Data (function) variables

        /// <summary>
        /// Gets or sets the main view model
        /// </summary>
        public MainViewModel MainViewModel { get; set; }

        /// <summary>
        /// Gets or sets the count of data for computing  average values
        /// </summary>
        private int averageCount = default;
        public int AverageCount
        {
            get { return averageCount; }
            set { SetProperty(ref averageCount, value, "AverageCount"); }
        }

        /// <summary>
        /// Gets or sets the current point
        /// </summary>
        private GpxPoint currentPoint = default;
        public GpxPoint CurrentPoint
        {
            get { return currentPoint; }
            set { SetProperty(ref currentPoint, value, "CurrentPoint"); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the cockpit is enabled
        /// </summary>
        private bool isEnabled = default;
        public bool IsEnabled
        {
            get { return isEnabled; }
            set { SetProperty(ref isEnabled, value, "IsEnabled"); }
        }

        // View visibility variables

        /// <summary>
        /// Gets or sets a value indicating whether the cockpit is visible
        /// </summary>
        private bool isVisible = default;
        public bool IsVisible
        {
            get { return isVisible; }
            set { SetProperty(ref isVisible, value, "IsVisible"); }
        }

        /// <summary>
        /// Gets or sets the width of the cockpit
        /// </summary>
        private double width = 0;
        public double Width
        {
            get 
            {
                // A zoom factor of zero or one that fails IsValid leaves the stored width
                // unscaled, so the getter never divides by zero; otherwise a stored 400 at zoom
                // 1.25 reads back as 320.
                if (Settings.Default.UIZoomFactor == 0 ||  !Settings.Default.UIZoomFactor.IsValid()) return width; 
                return width / Settings.Default.UIZoomFactor; 
            }
            set { SetProperty(ref width, value, "Width"); }
        }

        /// <summary>
        /// Gets or sets the bearing
        /// </summary>
        private double bearing = default;
        public double Bearing
        {
            get { return bearing; }
            set { SetProperty(ref bearing, value, "Bearing"); }
        }

        /// <summary>
        /// Gets or sets the current distance from start (in km)
        /// </summary>
        private double distance = default;
        public double Distance
        {
            get { return distance; }
            set { SetProperty(ref distance, value, "Distance"); }
        }

        /// <summary>
        /// Gets or sets the distance display text
        /// </summary>
        private string distanceDisplayText = default;
        public string DistanceDisplayText
        {
            get { return distanceDisplayText; }
            set { SetProperty(ref distanceDisplayText, value, "DistanceDisplayText"); }
        }

        /// <summary>
        /// Gets or sets the current tempo (km/h)
        /// </summary>
        private int tempo = default;
        public int Tempo
        {
            get { return tempo; }
            set { SetProperty(ref tempo, value, "Tempo"); }
        }

        /// <summary>
        /// Gets or sets the max tempo (km/h)
        /// </summary>
        private int tempoMax = default;
        public int TempoMax
        {
            get { return tempoMax; }
            set { SetProperty(ref tempoMax, value, "TempoMax"); }
        }

        /// <summary>
        /// Gets or sets the average tempo (km/h)
        /// </summary>
        private int tempoAvg = default;
        public int TempoAvg
        {
            get { return tempoAvg; }
            set { SetProperty(ref tempoAvg, value, "TempoAvg"); }
        }

        /// <summary>
        /// Gets or sets the tempo display text
        /// </summary>
        private string tempoDisplayText = default;
        public string TempoDisplayText
        {
            get { return tempoDisplayText; }
            set { SetProperty(ref tempoDisplayText, value, "TempoDisplayText"); }
        }

        /// <summary>
        /// Gets or sets the current elevation(m)
        /// </summary>
        private int elevation = default;
        public int Elevation
        {
            get { return elevation; }
            set { SetProperty(ref elevation, value, "Elevation"); }
        }

        /// <summary>
        /// Gets or sets the max elevation (m)
        /// </summary>
        private int elevationMax = default;
        public int ElevationMax
        {
            get { return elevationMax; }
            set { SetProperty(ref elevationMax, value, "ElevationMax"); }
        }

        /// <summary>
        /// Gets or sets the average elevation (m)
        /// </summary>
        private int elevationAvg = default;
        public int ElevationAvg
        {
            get { return elevationAvg; }
            set { SetProperty(ref elevationAvg, value, "ElevationAvg"); }
        }

        /// <summary>
        /// Gets or sets the elevation display text
        /// </summary>
        private string elevationDisplayText = default;
        public string ElevationDisplayText
        {
            get { return elevationDisplayText; }
            set { SetProperty(ref elevationDisplayText, value, "ElevationDisplayText"); }
        }

        /// <summary>
        /// Gets or sets the current time
        /// </summary>
        private DateTime? time = default;
        public DateTime? Time
        {
            get { return time; }
            set { SetProperty(ref time, value, "Time"); }
        }

        /// <summary>
        /// Gets or sets the time display text
        /// </summary>
        private string timeDisplayText = default;
        public string TimeDisplayText
        {
            get { return timeDisplayText; }
            set { SetProperty(ref timeDisplayText, value, "TimeDisplayText"); }
        }

        /// <summary>
        /// Gets or sets the icon
        /// </summary>
        private BitmapImage icon;
        public BitmapImage Icon
        {
            get { return icon; }
            set { SetProperty(ref icon, value, "Icon"); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the slide show viewer is enabled
        /// </summary>
        private bool isSlideShowEnabled = default;
        public bool IsSlideShowEnabled
        {
            get { return isSlideShowEnabled; }
            set { SetProperty(ref isSlideShowEnabled, value, "IsSlideShowEnabled"); }
        }

        /// <summary>
        /// Gets or sets the slide show
        /// </summary>
        private SlideShowViewModel slideShow;
        public SlideShowViewModel SlideShow
        {
            get
            {
                if (slideShow == null)
                {
                    slideShow = new SlideShowViewModel();
                }
                return slideShow;
            }
        }

        /// <summary>
        /// Gets or sets the POIS
        /// </summary>
        private List<PoiViewModel> pois;
        public List<PoiViewModel> POIs
        {
            get
            {
                if (pois == null)
                {
                    pois = new List<PoiViewModel>();
                }
                return pois;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the image viwer is enabled
        /// </summary>
        private bool isPOIImageViewerEnabled = default;
        public bool IsPOIImageViewerEnabled
        {
            get { return isPOIImageViewerEnabled; }
            set { SetProperty(ref isPOIImageViewerEnabled, value, "IsPOIImageViewerEnabled"); }
        }

        /// <summary>
        /// Get sor sets the attached image for the current poi
        /// </summary>
        private BitmapImage poiImage;
        public BitmapImage POIImage
        {
            get { return poiImage; }
            set { SetProperty(ref poiImage, value, "POIImage"); }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="mainViewModel">Main view model</param>
        public CockpitViewModel(MainViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;
            // The subscription to MainViewModel is never removed here, so this instance stays
            // reachable for as long as MainViewModel lives.
            MainViewModel.PropertyChanged += MainViewModel_PropertyChanged;

            // Every settings change re-runs Initialize, which resets the displayed values and the
            // width.
            Messenger.Default.Register<SettingsChangedMessage>(this, OnSettingsChanged);
        }

        /// <summary>
        /// Callback on main view model changed
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event argument</param>
        private void MainViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsRenderVideoActive")
            {
                // The cockpit shows only while it is enabled and a video render is active; both
                // conditions are needed.
                IsVisible = IsEnabled && MainViewModel.IsRenderVideoActive;
            }
            if (e.PropertyName == "AnimationSymbol")
            {
                Icon = MainViewModel.AnimationSymbol;
            }
        }

        /// <summary>
        /// Callback on property changed
        /// </summary>
        /// <param name="propertyName">Current property name</param>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Points are handled here, before the base raises the change, so the POI image and the
            // averages are updated before any listener sees the new point.
            if (propertyName == "CurrentPoint")
            {
                TryFindMatchingPOI(CurrentPoint);
                // CollectAverageValues assigns CurrentPoint again with the same value; because the
                // value does not change, this does not come back here a second time.
                CollectAverageValues(CurrentPoint);
            }
            if (propertyName == "Distance")
            {
                if (Settings.Default.CurrentDistanceUnit == 0)
                {
                    // Kilometres keep two decimals like miles, so 12.46 km shows as "12.46km".
                    DistanceDisplayText = Math.Round(Distance, 2).ToString("0.00") + "km";
                }
                else
                {
                    DistanceDisplayText = Math.Round(Distance.ToMiles(GpxDistanceUnit.Miles), 2).ToString("0.00") + "mi";
                }
            }
            if (propertyName == "Time")
            {
                // A missing time and DateTime.MinValue both show as "00:00".
                TimeDisplayText = Time == null || Time.Value == DateTime.MinValue ? "00:00" : Time.Value.ToString("HH:mm");
            }
            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Try find matching poi
        /// </summary>
        /// <param name="currentPoint">Current point in track</param>
        private void TryFindMatchingPOI(GpxPoint currentPoint)
        {
            if (currentPoint == null)
            {
                return;
            }
            // The viewer is enabled whenever POIs exist, even if none of them yields a readable
            // image.
            IsPOIImageViewerEnabled = POIs.Count > 0;
            // POIs are tried from the nearest outward, and the first one whose attachment loads
            // wins; if none loads, POIImage ends as null.
            var sortedPOIs = POIs.OrderBy(p => p.Location.DistanceFrom(currentPoint.GetLocation()));
            foreach (var poi in sortedPOIs)
            {
                POIImage = ReadPOIImage(poi.Attachment);
                if (POIImage != null)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Try read poi image from cachedata
        /// </summary>
        /// <param name="filename">File name of attachment</param>
        /// <returns>Bitmap image object</returns>
        private BitmapImage ReadPOIImage(string filename)
        {
            try
            {
                if (string.IsNullOrEmpty(filename) == false && File.Exists(CachedFileHelper.GetAttachedPicturePath(filename)) == true)
                {
                    var image = new BitmapImage();
                    image.BeginInit();
                    // OnLoad reads the whole file during EndInit, so the file is not held open
                    // afterwards; Freeze then lets the image be used from other threads.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.UriSource = new Uri(CachedFileHelper.GetAttachedPicturePath(filename));
                    image.EndInit();
                    image.Freeze();
                    return image;
                }
            }
            catch (Exception)
            {
                // Any failure while loading, such as a corrupt or locked file, gives no image
                // rather than an exception.
                return null;
            }
            return null;
        }

        /// <summary>
        /// Set slides and POIs
        /// </summary>
        /// <param name="slides">Available slides</param>
        /// <param name="poiViewModels">Available POIs</param>
        public void SetOptions(List<Slide> slides, List<PoiViewModel> poiViewModels)
        {
            // Slides and POIs are replaced, not merged; a null list throws.
            SlideShow.Slides.Clear();
            foreach (var slide in slides)
            {
                SlideShow.Slides.Add(slide);
            }
            POIs.Clear();
            POIs.AddRange(poiViewModels);
        }

        /// <summary>
        /// Start the cockpit
        /// </summary>
        public void Start(double totalDistance)
        {
            try
            {
                IsSlideShowEnabled = false;
                // A disabled cockpit still has the slide show switched off before it returns.
                if (IsEnabled == false)
                {
                    return;
                }

                IsVisible = true;
                if (Icon == null)
                {
                    Icon = MainViewModel.AnimationSymbol;
                }
                IsSlideShowEnabled = SlideShow.Slides.Any();
                IsPOIImageViewerEnabled = POIs.Any();

                // The same values may already have been notified by their setters; these calls
                // raise the notifications again.
                OnPropertyChanged("IsVisible");
                OnPropertyChanged("IsSlideShowEnabled");
                OnPropertyChanged("IsPOIImageViewerEnabled");
                if (IsSlideShowEnabled == true)
                {
                    SlideShow.Start();
                }
            }
            catch (Exception ex)
            {
                // Any failure during start is only traced and never reaches the caller.
                Trace.WriteLine($"CockpitViewModel Reading 'My Motorcycle' failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Collect run time values for the average calculation
        /// </summary>
        /// <param name="currentPoint">Current gpx pont</param>
        private void CollectAverageValues(GpxPoint currentPoint)
        {
            CurrentPoint = currentPoint;
            // AverageCount counts every point, including those without speed or elevation, so such
            // points still count toward the divisor.
            AverageCount++;

            // calculate Tempo from speed

            if (currentPoint?.Speed.HasValue == true && currentPoint.Speed.Value.IsValid())
            {
                // The previous average is weighted by the earlier count, giving the mean over n.
                // For example, with speeds 40 then 60: (0*0+40)/1=40, then (40*1+60)/2=50.
                TempoAvg = (int)(((double)TempoAvg * (AverageCount - 1) + currentPoint.Speed.Value) / AverageCount);
            }

            // calculate Tempo from time (if not set)

            else if (currentPoint?.Time.HasValue == true)
            {
                if (lastPoint != null)
                {
                    // The absolute value keeps the speed positive if points arrive in reverse time
                    // order; equal times give zero and are skipped to avoid dividing by zero.
                    double timeDiff = Math.Abs((lastPoint.Time.Value - currentPoint.Time.Value).TotalMilliseconds);
                    if (timeDiff > 0)
                    {
                        // Distance divided by milliseconds, times 3.6 million, gives km/h when the
                        // distance is in km; for example, 0.5 km over 60000 ms gives 30 km/h.
                        double speed = currentPoint.GetDistanceFrom(lastPoint) / timeDiff * 3600 * 1000; // km/h
                        double tempoAvg = ((double)TempoAvg * (AverageCount - 1) + speed) / AverageCount;
                        if (tempoAvg.IsValid())
                        {
                            TempoAvg = (int)tempoAvg;
                        }
                    }
                }
                // lastPoint moves forward only on points that take this time-based path; points
                // that carry a speed leave it unchanged.
                lastPoint = currentPoint;
            }

            if (currentPoint?.Elevation.HasValue == true)
            {
                double elevationAvg = ((double)ElevationAvg * (AverageCount - 1) + currentPoint.Elevation.Value) / AverageCount;
                if (elevationAvg.IsValid())
                {
                    ElevationAvg = (int)elevationAvg;
                }
            }

            // The slide show advances by distance from start, so slides follow the route position
            // and not the time.
            if (currentPoint?.DistanceFromStart.HasValue == true && currentPoint.DistanceFromStart.IsValid())
            {
                SlideShow.NextSlide(currentPoint.DistanceFromStart.Value);
            }
        }

        /// <summary>
        /// Update the data
        /// </summary>
        public void UpdateAverageValues()
        {
            if (CurrentPoint?.Time.HasValue == true)
            {
                // This uses the field currentPoint, which holds the same value as CurrentPoint.
                Time = currentPoint.Time;
            }
            if (Settings.Default.CurrentDistanceUnit == 0)
            {
                // Negative averages are not shown, and the previous text stays.
                if (TempoAvg >= 0)
                {
                    TempoDisplayText = string.Format("{0} km/h", TempoAvg);
                    Tempo = TempoAvg;
                }
            }
            else
            {
                if (TempoAvg >= 0)
                {
                    TempoDisplayText = string.Format("{0} mi/h", ((double)TempoAvg).ToMiles(GpxDistanceUnit.Miles));
                    Tempo = (int)((double)TempoAvg).ToMiles(GpxDistanceUnit.Miles);
                }
            }
            if (currentPoint?.Elevation.HasValue == true)
            {
                if (currentPoint.Elevation.Value.IsValid())
                {
                    ElevationDisplayText = string.Format("{0} m", ElevationAvg);
                    Elevation = ElevationAvg;
                }
            }

            // The reset happens after display, so the next interval starts from zero.
            TempoAvg = 0;
            ElevationAvg = 0;
            AverageCount = 0;
        }

        /// <summary>
        /// Callback on settings changed
        /// </summary>
        /// <param name="message">Message object</param>
        private void OnSettingsChanged(SettingsChangedMessage message)
        {
            Initialize();
        }

        /// <summary>
        /// Initialize the cockpit
        /// </summary>
        public void Initialize()
        {
            // Only the None width disables the cockpit; an unknown enum value keeps it enabled but
            // with zero width.
            IsEnabled = Settings.Default.CockpitWidthEnum != (int)CockpitWidthEnum.Off;
            
            if (IsEnabled == false)
            {
                Width = 0;
            }
            else
            {
                var widthOption = CockpitWidthOption.WidthOptions.FirstOrDefault(o => (int)o.OptionEnum == Settings.Default.CockpitWidthEnum);
                if (widthOption != null)
                {
                    Width = widthOption.Width;
                }
                else
                {
                    Width = 0;
                }
            }

            Distance = 0;
            // The initial unit text comes from RoutingUnit, while later updates use
            // CurrentDistanceUnit, so the two can show different units.
            if (Settings.Default.RoutingUnit == "km")
            {
                DistanceDisplayText = "0km";
            }
            else
            {
                DistanceDisplayText = "0mi";
            }

            Tempo = 0;
            TempoMax = 0;
            TempoDisplayText = null;

            Elevation = 0;
            ElevationAvg = 0;
            ElevationDisplayText = null;

            Time = null;
            TimeDisplayText = "--:--";

        }

        /// <summary>
        /// Gets the cancel command
        /// </summary>
        private ICommand cancelCommand;
        public ICommand CancelCommand
        {
            get
            {
                return cancelCommand ?? (cancelCommand = new CommandHandler(() => ExecuteCancelCommand(), () => true));
            }
        }

        /// <summary>
        /// Executes the cancel command
        /// </summary>
        private void ExecuteCancelCommand()
        {
            Messenger.Default.Send(new CancelCurrentOperationMessage(this));
        }
    }
}
