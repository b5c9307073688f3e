/*
 * Shows a traffic page centred on the main map's view. The constructor only captures the main
 * map's center and zoom. Attaching a view subscribes to main-map moves and builds the page, and
 * BeforeClose unsubscribes. Each build fills the position and an integer zoom into an HTML
 * template and publishes the result in TrafficHTML. The static IsOpen flag tells the rest of the
 * program whether a traffic window is currently showing.
 */
using DorsaTia.Helpers;
using DorsaTia.Messages;
using DorsaTia.Contracts;
using System;
using System.Device.Location;
using System.Diagnostics;

using GalaSoft.MvvmLight.Messaging;
using Microsoft.Maps.MapControl.WPF;
using System.Runtime.CompilerServices;
using System.IO;
using System.Globalization;

namespace DorsaTia.ViewModels
{
    public class TrafficViewModel : ViewModelBase, IWindowPersistance
    {
        #region Fields

        /// <summary>
        /// Starts as true, so the view can show its hint until the first page has been built.
        /// </summary>
        private bool isHintEnabled = true;
        private Location mapCenter;
        private double mapZoom;
        private string trafficHTML;

        #endregion

        #region Overwrites

        string IWindowPersistance.PersistanceName => View?.Title;

        #endregion

        #region Constructors

        /// <summary>
        /// Sets the fields directly, so no refresh runs before a view exists.
        /// </summary>
        public TrafficViewModel(MainViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;

            mapCenter = this.MainViewModel.Map.Center;
            mapZoom = this.MainViewModel.Map.ZoomLevel;

            IsOpen = false;
        }

        /// <summary>
        /// Updates the fields rather than the properties so that one move causes exactly one
        /// rebuild instead of one per property.
        /// </summary>
        private void OnMainMapViewChanged(MainMapViewChangedMessage message)
        {
            mapCenter = message.Center;
            mapZoom = message.ZoomLevel;
            this.Refresh();
        }

        public override void OnViewChanged(System.Windows.Window view)
        {
            try
            {
                if (view != null)
                {
                    // The subscription starts only once a view is attached, and BeforeClose
                    // removes it.
                    Messenger.Default.Register<MainMapViewChangedMessage>(this, OnMainMapViewChanged);

                    this.Refresh();
                    IsOpen = true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("TrafficViewModel.OnViewChanged failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Unsubscribes and clears IsOpen, then always continues with the base close logic, even if
        /// that step fails.
        /// </summary>
        public override void BeforeClose(object parameter = null)
        {
            try
            {
                Messenger.Default.Unregister<MainMapViewChangedMessage>(this, OnMainMapViewChanged);

                IsOpen = false;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("TrafficViewModel.BeforeClose failed: {0}", ex), "Error");
            }

            base.BeforeClose(parameter);
        }

        /// <summary>
        /// A change made through the properties rebuilds the page at once, with no debounce.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == nameof(MapCenter) || propertyName == nameof(MapZoom))
            {
                RefreshCore(MapCenter, MapZoom);
            }

            base.OnPropertyChanged(propertyName);
        }

        #endregion

        #region Methods

        public void Refresh()
        {
            RefreshCore(MapCenter, MapZoom);
        }

        private void RefreshCore(Location center, double zoomLevel)
        {
            try
            {
                var templateFilePath = Path.Combine(Helpers.PathHelper.GetAssetsFolder(), "Traffic-Template.html");
                if (File.Exists(templateFilePath))
                {
                    var latitude = center.Latitude.ToString("0.00000", CultureInfo.InvariantCulture);
                    var longitude = center.Longitude.ToString("0.00000", CultureInfo.InvariantCulture);
                    // The zoom is truncated to a whole number, so 12.7 becomes "12".
                    var zoom = ((int)zoomLevel).ToString();

                    var html = File.ReadAllText(templateFilePath);
                    html = html.Replace("{LATITUDE}", latitude);
                    html = html.Replace("{LONGITUDE}", longitude);
                    html = html.Replace("{ZOOM}", zoom);

                    TrafficHTML = html;
                    // The hint stays on if the template is missing or the build fails.
                    IsHintEnabled = false;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("TrafficViewModel.Refresh failed: {0}", ex), "Error");
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Static, so it is shared by all instances. It reflects the most recent open or close of
        /// any traffic window.
        /// </summary>
        public static bool IsOpen { get; private set; }

        public MainViewModel MainViewModel { get; }

        public Location MapCenter
        {
            get => mapCenter;
            set => SetProperty(ref mapCenter, value);
        }

        public double MapZoom
        {
            get => mapZoom;
            set => SetProperty(ref mapZoom, value);
        }

        public bool IsHintEnabled
        {
            get => isHintEnabled;
            set => SetProperty(ref isHintEnabled, value);
        }

        public string TrafficHTML
        {
            get => trafficHTML;
            set => SetProperty(ref trafficHTML, value);
        }
        #endregion

    }
}
