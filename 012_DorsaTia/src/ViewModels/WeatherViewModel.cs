/*
 * Builds a weather radar map URL for the main map's current center and zoom and publishes it in
 * WeatherURL for the view. It subscribes to main-map moves as soon as it is constructed. Each move
 * updates the stored position and rebuilds the URL, and the URL is also built when a view is
 * attached or when MapCenter or MapZoom is set.
 */
using DorsaTia.Helpers;
using DorsaTia.Messages;
using DorsaTia.Managers;
using DorsaTia.Contracts;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;

using GalaSoft.MvvmLight.Messaging;
using Microsoft.Maps.MapControl.WPF;

namespace DorsaTia.ViewModels
{
    public class WeatherViewModel : ViewModelBase, IWindowPersistance
    {
        #region Fields

        private Location mapCenter;
        private double mapZoom;
        private string weatherURL;
        #endregion

        #region Overwrites

        /// <summary>
        /// The window title serves as the persistence key, so it is null until a view is attached.
        /// </summary>
        string IWindowPersistance.PersistanceName => View?.Title;

        #endregion

        #region Constructors

        /// <summary>
        /// Sets the fields directly so that construction does not build a URL. The subscription
        /// starts here, before any view exists.
        /// </summary>
        public WeatherViewModel(MainViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;

            mapCenter = this.MainViewModel.Map.Center;
            mapZoom = this.MainViewModel.Map.ZoomLevel;

            Messenger.Default.Register<MainMapViewChangedMessage>(this, OnMainMapViewChanged);
        }

        /// <summary>
        /// Updates the fields rather than the properties so that one move rebuilds the URL once.
        /// </summary>
        private void OnMainMapViewChanged(MainMapViewChangedMessage message)
        {
            mapCenter = message.Center;
            mapZoom = message.ZoomLevel;
            this.Refresh();
        }

        public override void OnViewChanged(System.Windows.Window view)
        {
            if (view != null)
            {
                this.Refresh();
            }
        }

        /// <summary>
        /// Setting either property rebuilds the URL at once.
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

        /// <summary>
        /// Unlike the template-based views, this needs no file, so it only formats numbers and
        /// joins strings. Any failure is traced and leaves the previous URL in place.
        /// </summary>
        private void RefreshCore(Location center, double zoomLevel)
        {
            try
            {
                var latitude = center.Latitude.ToString("0.00000", CultureInfo.InvariantCulture);
                var longitude = center.Longitude.ToString("0.00000", CultureInfo.InvariantCulture);
                // The zoom is reduced by one and kept to two decimals. For example, 12.5 becomes
                // "11.50", and the URL then contains "11.50/latitude/longitude".
                var zoom = (zoomLevel - 1).ToString("0.00", CultureInfo.InvariantCulture);

                WeatherURL = "https://www.meteoblue.com/de/weather/maps/#coords=" + zoom + "/" + latitude + "/" + longitude + "&map=radar~radarMap~none~none~none";
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("WeatherViewModel.Refresh failed: {0}", ex), "Error");
            }
        }

        #endregion

        #region Properties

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

        /// <summary>
        /// The view binds to this string, and every rebuild replaces it completely.
        /// </summary>
        public string WeatherURL
        {
            get => weatherURL;
            set => SetProperty(ref weatherURL, value);
        }
        #endregion

    }
}
