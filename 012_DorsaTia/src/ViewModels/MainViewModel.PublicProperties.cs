/*
 * Manages points of interest, database items and settings for the main view model. A new POI is
 * built from a clipboard map location by reverse geocoding, saved to the database and then placed
 * on the map. POIs are removed or deleted through messenger messages, and database open requests
 * are turned into typed open messages. Other members find route endpoints near a moved route point
 * and expose settings-backed options: shaping mode, offline mode, tool paths and units. The static
 * accessors reach the single instance through mainWindow's DataContext, so they only work once the
 * main window exists.
 */
using BingMapsRESTToolkit;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using HtmlAgilityPack;
using Microsoft.Maps.MapControl.WPF;
using Microsoft.Web.WebView2.Core;
using Medi = MediaDevices;
using Microsoft.Win32;
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using System.Xml.Linq;
using System.Xml.XPath;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Routing;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
    {
        /// <summary>
        /// Returns the new POI, or null if the location is missing or invalid, if reverse geocoding
        /// finds no address, or if an exception occurs (an error box is shown first). The entity is
        /// created before geocoding, but it is only added to DB.POIs after an address is found, so
        /// an early return stores nothing. Saving comes before the map update, so a failed save
        /// never leaves a pin on the map without a stored record.
        /// </summary>
        private async Task<POI> CreatePOIFromClipBoardLocation(Microsoft.Maps.MapControl.WPF.Location location)
        {
            try
            {
                if (location == null || !location.IsValid())
                {
                    return null;
                }

                var poi = DB.POIs.Create();

                var wayPointResolver = new WayPointResolver();
                BingMapsRESTToolkit.Location poiAddress = await wayPointResolver.TryFindLocationCoreAsync(location.Latitude, location.Longitude);
                if(poiAddress == null)
                {
                    return null;
                }

                poi.GUID = System.Guid.NewGuid().ToString();

                // The name prefers the street address line and falls back to the locality. If both
                // are missing, Name stays null.
                poi.Name = poiAddress.Address?.AddressLine ?? poiAddress.Address?.Locality;

                poi.Address = poiAddress.Address?.FormattedAddress;
                // The POI type and category are looked up or added by the resource strings passed
                // here.
                poi.POIType = POITypeManager.Current.GetItemAddIfNotExists(Resources.POIType_Clipboard);
                poi.POICategory = POICategoryManager.Current.GetItemAddIfNotExists(Resources.POICategories_Items_User_defined);
                poi.Latitude = location.Latitude;
                poi.Longitude = location.Longitude;

                // This runs before Add and SaveChanges, so anything it sets on poi goes into the
                // same save.
                StreetSideImageHelper.TryFindStreetSideImage(poi);

                DB.POIs.Add(poi);

                DB.SaveChanges();

                // Turns the POI layer on so that the newly added pin is not hidden.
                IsPOIsVisible = true;

                var poiViewModel = new PoiViewModel(poi);

                // The view model is added to the map first, and then DisplayPOIsOnMap refreshes
                // what is shown.
                Map.TryAddPOI(poiViewModel);

                DisplayPOIsOnMap();

                return poi;                 
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(@"Failed to create POI: " + e.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return null;
        }

        /// <summary>
        /// Takes the pin off the map in every case and, only when DeletePermanently is set, also
        /// removes the stored record and its images. A null message or null InfoProvider does
        /// nothing. Matching is done by GUID throughout.
        /// </summary>
        private void OnDeletePOI(DeletePOIMessage message)
        {
            try
            {
                if (message == null || message.InfoProvider == null) {
                    return;
                }

                // A tracked view model is removed from both the map and the POIs collection.
                PoiViewModel poi = POIs.FirstOrDefault(p => p.GUID == message.InfoProvider.GUID);
                if (poi != null)
                {
                    if (poi.Pushpin != null && Map.Children.Contains(poi.Pushpin))
                    {
                        Map.Children.Remove(poi.Pushpin);
                    }

                    POIs.Remove(poi);
                }
                else
                {
                    // Fallback for pins that are not in POIs: any map pushpin whose DataContext is
                    // an IInfoProvider with the same GUID is removed. Only the first match is
                    // taken.
                    Pushpin pin = Map.Children.OfType<Pushpin>()
                        .FirstOrDefault(p => p.DataContext is IInfoProvider && (p.DataContext as IInfoProvider).GUID == message.InfoProvider.GUID);
                    if (pin != null)
                    {
                        Map.Children.Remove(pin);
                    }
                }

                // Without DeletePermanently, only the map and collection entries go away and the
                // database row stays.
                if (message.DeletePermanently)
                {
                    POI poiToDelete = DB.POIs.FirstOrDefault(p => p.GUID == message.InfoProvider.GUID);
                    if (poiToDelete != null)
                    {
                        // Images are deleted before the row is removed, because the call needs the
                        // entity's Attachment and GUID.
                        DatabaseFileHelper.DeletePoiImages(poiToDelete.Attachment, poiToDelete.GUID);
                        DB.POIs.Remove(poiToDelete);
                        db.SaveChanges();
                        // Tells open database views to reload now that the row is gone.
                        Messenger.Default.Send(new RefreshDatabaseViewMessage());
                    }
                }
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(@"Failed to delete POI: " + e.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Handles two independent lists. RemovedPOIs are taken off the map and out of POIs, and
        /// DeletedPOIs are removed from the database together with their images. A POI may appear
        /// in either list or both.
        /// </summary>
        private void OnDeletePOIs(DeletePOIsMessage message)

        {
            try
            {
                if (message == null)
                {
                    return;
                }

                // Nothing to do when both lists are null or empty.
                if ((message.RemovedPOIs == null || message.RemovedPOIs.Count == 0) && 
                    (message.DeletedPOIs == null || message.DeletedPOIs.Count == 0))
                {
                    return;
                }

                if (message.RemovedPOIs != null)
                foreach (PoiViewModel poi in message.RemovedPOIs)
                {
                    // Both removals are guarded by Contains, so a view model that was already
                    // removed is skipped quietly.
                    if (Map.Children.Contains(poi.Pushpin))
                    {
                        Map.Children.Remove(poi.Pushpin);
                    }
                    if (POIs.Contains(poi))
                    {
                        POIs.Remove(poi);
                    }
                }

                if (message.DeletedPOIs != null)
                foreach (var deletedPOI in message.DeletedPOIs)
                {
                    // DeletedPOIs with no matching GUID in the database are skipped. SaveChanges
                    // runs per item, so if an exception occurs partway through, the earlier
                    // deletions stay committed.
                    POI poiToDelete = DB.POIs.FirstOrDefault(p => p.GUID == deletedPOI.GUID);
                    if (poiToDelete != null)
                    {
                        DatabaseFileHelper.DeletePoiImages(poiToDelete.Attachment, poiToDelete.GUID);
                        DB.POIs.Remove(poiToDelete);
                        DB.SaveChanges();
                    }
                }
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(@"Failed to delete POI: " + e.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Loads the item by GUID from the table that matches ItemType and sends the matching open
        /// message. Unknown types, unknown GUIDs, an empty GUID or a null type do nothing.
        /// </summary>
        private void OnOpenDatabaseItem(OpenDatabaseItemMessage message)
        {
            try
            {
                if (message == null || string.IsNullOrEmpty(message.GUID) || message.ItemType == null)
                {
                    return;
                }

                if (message.ItemType.Equals(typeof(DataModel.Track)))
                {
                    DataModel.Track track = DB.Tracks.FirstOrDefault(t => t.GUID == message.GUID);
                    if (track != null)
                    {
                        Messenger.Default.Send(new OpenTrackFromDatabaseMessage(track));
                    }
                }
                else if (message.ItemType.Equals(typeof(DataModel.Route)))
                {
                    DataModel.Route route = DB.Routes.FirstOrDefault(r => r.GUID == message.GUID);
                    if (route != null)
                    {
                        Messenger.Default.Send(new OpenRouteFromDatabaseMessage(route));
                    }
                }
                else if (message.ItemType.Equals(typeof(POI)) || message.ItemType.BaseType.Equals(typeof(POI)))
                {
                    POI poi = DB.POIs.FirstOrDefault(p => p.GUID == message.GUID);
                    if (poi != null)
                    {
                        Messenger.Default.Send(new OpenPOIFromDatabaseMessage(poi, false));
                    }
                }
                else if (message.ItemType.Equals(typeof(PoiViewModel)))
                {
                    POI poi = DB.POIs.FirstOrDefault(p => p.GUID == message.GUID);
                    if (poi != null)
                    {
                        Messenger.Default.Send(new OpenPOIFromDatabaseMessage(poi, false));
                    }
                }
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(@"Failed to delete POI: " + e.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Collects the start and end points of other routes that lie near the old position of
        /// routePoint. The same 0.02 tolerance is used for the route header prefilter and for the
        /// rectangle around LocationOld. A route that has both ends nearby adds both, and the
        /// result is empty when there are no routes or the new Location is invalid.
        /// </summary>
        public List<EditGpxRoutePointViewModel> TryFindDependentRoutePoints(EditGpxRoutePointViewModel routePoint)
        {
            const double maxDelta = 0.02;
            List<EditGpxRoutePointViewModel> result = new List<EditGpxRoutePointViewModel>();

            LocationRect boundsOld = routePoint.LocationOld.GetLocationRect(maxDelta);

            if (Routes != null && Routes.Any() && routePoint != null)
            {
                if (routePoint.Location.IsValid())
                {
                    // Routes containing routePoint itself are excluded, and so are routes with
                    // fewer than two points, where the start and end would be the same point.
                    foreach (var r in Routes.Where(r => r.IsWithinHeaderBounds(routePoint.LocationOld.Latitude, routePoint.LocationOld.Longitude, maxDelta))
                                            .Where(r => r.RoutePoints.Count > 1 && !r.RoutePoints.Contains(routePoint)))
                    {
                        // Capture start point
                        if (boundsOld.Intersects(r.StartPoint.GetLocation().GetLocationRect()))
                        {
                            result.Add(r.StartPoint);
                        }

                        // Capture end point
                        if (boundsOld.Intersects(r.EndPoint.GetLocation().GetLocationRect()))
                        {
                            result.Add(r.EndPoint);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Clears the selection flags on the collections first, then drops the current track and
        /// route references.
        /// </summary>
        internal void ClearTrackAndRouteSelection()
        {
            if (Tracks.Any())
            {
                TrackViewModel.ClearSelection(Tracks);
            }

            if (Routes.Any())
            {
                RouteViewModel.ClearSelection(Routes);
            }

            CurrentTrack = null;
            CurrentRoute = null;
        }

        /// <summary>
        /// Raises the change notification for the license-dependent binding, then lets the settings
        /// view model refresh its own license data.
        /// </summary>
        internal void RefreshLicenseData()
        {
            OnPropertyChanged("IsFreeEditionProperty");
            SettingsViewModel.RefreshLicenseData();
        }

        /// <summary>
        /// Setting Topmost to true and straight back to false brings the window to the front
        /// without leaving it pinned above other windows. Any failure is ignored.
        /// </summary>
        internal void EnsureMainWindowsOnTop()
        {
            try
            {
                Parent.Topmost = true;
                Parent.Topmost = false;
            }
            catch (Exception)
            {
            }
        }

        #region IPopupProvider implementation
        /// <summary>
        /// Drops the route and track preview texts that were held for the popup.
        /// </summary>
        void IPopupProvider.CleanUp()
        {
            GpxRoutePreviewText = null;
            GpxTrackPreviewText = null;
        }

        bool IPopupProvider.RemainOpen { get; set; }
        #endregion

        /// <summary>
        /// True only when the main window exists, is initialized, and has a DataContext whose db
        /// field is set. Check this before relying on the static accessors below.
        /// </summary>
        public static bool IsInitialized => mainWindow != null && mainWindow.IsInitialized && mainWindow.DataContext != null && mainWindow.DataContext.db != null;

        public static MainWindow GetMainWindow()
        {
            return mainWindow;
        }

        #region public properties

        public static string CloudBaseUrl
        {
            get => Settings.Default.CloudBaseUrl;
            set => cloudBaseUrl = value;
        }

        /// <summary>
        /// The previous value is captured before SetProperty so that an offline-to-online change
        /// can be detected. Only that change refreshes the tiles; going offline or setting the same
        /// value does not.
        /// </summary>
        public bool IsOfflineModeActive
        {
            get => isOfflineModeActive;
            set
            {
                bool wasOffline = isOfflineModeActive;
                SetProperty(ref isOfflineModeActive, value);
                // Refresh map tile layers once the application transitions to online tiles.
                if (wasOffline && !value)
                {
                    RefreshMapTilesAfterGoingOnline();
                }
            }
        }

        /// <summary>
        /// Skipped while Map is missing or initialization is still running. The refresh is queued
        /// at Background priority so it runs after pending UI work. Failures are only traced,
        /// inside and outside the queued action.
        /// </summary>
        private void RefreshMapTilesAfterGoingOnline()
        {
            try
            {
                if (Map == null || IsInitializing)
                {
                    return;
                }

                Map.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    try
                    {
                        Diagnostics.StartupTiming.Mark("Online - Kartenkacheln werden neu angefordert");
                        // Reactivating the current map mode makes the map request its tile layers
                        // again.
                        MapModesViewModel.ActivateMapMode(Map, MapMode);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine($"RefreshMapTilesAfterGoingOnline failed: {ex}", "Error");
                    }
                }));
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"RefreshMapTilesAfterGoingOnline failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// The setting is saved and a notification raised only when the value actually changes.
        /// </summary>
        public bool IsSurfaceProfileUsageEnabled
        {
            get => Settings.Default.IsSurfaceProfileUsageEnabled;
            set
            {
                if (Settings.Default.IsSurfaceProfileUsageEnabled != value)
                {
                    Settings.Default.IsSurfaceProfileUsageEnabled = value;
                    Settings.Default.Save();
                    OnPropertyChanged("IsSurfaceProfileUsageEnabled");
                }
            }
        }

        /// <summary>
        /// Changes the setting in memory and notifies the UI, but does not call Save.
        /// </summary>
        public bool IsGeoCachingEnabled
        {
            get => Settings.Default.IsGeoCachingEnabled;
            set
            {
                if (Settings.Default.IsGeoCachingEnabled != value)
                {
                    Settings.Default.IsGeoCachingEnabled = value;
                    OnPropertyChanged("IsGeoCachingEnabled");
                }
            }
        }

        /// <summary>
        /// Each POI becomes a zero-size rectangle at its location and is kept if that rectangle
        /// intersects the map's visible bounds. This needs Current and its Map to be set.
        /// </summary>
        public static List<PoiViewModel> GetVisiblePOIs()
        {
            List<PoiViewModel> result = new List<PoiViewModel>();
            LocationRect bounds = Current.Map.BoundingRectangle;

            foreach (PoiViewModel poi in Current.POIs)
            {
                LocationRect poiBounds = new LocationRect(poi.Location, poi.Location);
                if (bounds.Intersects(poiBounds))
                {
                    result.Add(poi);
                }
            }
            return result;
        }

        /// <summary>
        /// Null until the main window exists and has its DataContext set.
        /// </summary>
        public static MainViewModel Current => mainWindow?.DataContext;

        /// <summary>
        /// Unlike Current, these accessors dereference mainWindow directly and throw if it is null.
        /// </summary>
        public static GpxDataModel GetDatabaseContext()
        {
            return mainWindow.DataContext.DB;
        }

        public static ObservableCollection<PoiViewModel> GetPOIs()
        {
            return mainWindow.DataContext.POIs;
        }

        #endregion

        #region GpsBabel

        /// <summary>
        /// Returns the full path to gpsbabel.exe only when the folder setting is non-empty, the
        /// folder exists and the file is in it. Otherwise it returns null. The Installed properties
        /// below call this, so each read checks the file system.
        /// </summary>
        public static string GetGpsBabelExecutable()
        {
            if (!string.IsNullOrEmpty(Settings.Default.GPSBabelFolder) && Directory.Exists(Settings.Default.GPSBabelFolder))
            {
                string gpsbabel = Path.Combine(Settings.Default.GPSBabelFolder, "gpsbabel.exe");

                if (File.Exists(gpsbabel))
                {
                    return gpsbabel;
                }
            }
            return null;
        }

        public static string GetPOILoaderExecutable()
        {
            if (!string.IsNullOrEmpty(Settings.Default.POILoaderFolder) && Directory.Exists(Settings.Default.POILoaderFolder))
            {
                string poiLoader = Path.Combine(Settings.Default.POILoaderFolder, "poiloader.exe");

                if (File.Exists(poiLoader))
                {
                    return poiLoader;
                }
            }
            return null;
        }

        public static bool IsGpsBabelInstalled => !string.IsNullOrEmpty(GetGpsBabelExecutable());

        public static bool IsPOILoaderInstalled => !string.IsNullOrEmpty(GetPOILoaderExecutable());

        /// <summary>
        /// Shows the hint text, then broadcasts a request message for whichever subscriber handles
        /// the install.
        /// </summary>
        public static void ShowGpsBabelInstallHint()
        {
            MessageDialog.Show(Resources.Message_InstallGPSBabel);
            Messenger.Default.Send(new InstallGpsBabelRequestedMessage());
        }

        public static void ShowPOILoaderInstallHint()
        {
            MessageDialog.Show(Resources.Message_InstallPOILoader);
            Messenger.Default.Send(new InstallPOILoaderRequestedMessage());
        }

        #endregion

        #region GPS WayPoint Refinement

        /// <summary>
        /// Any stored value other than Disabled counts as enabled.
        /// </summary>
        public static bool IsShapingPointsEnabled => Settings.Default.ShapingPointOption != (int)ShapingPointOptionEnum.Disabled;

        public bool IsShapingAvailable => IsShapingPointsEnabled;

        public static bool IsAppendPOINameToRoutePointsEnabled
        {
            get
            {
                // Returns the stored preference only while POIs exist and the POI layer is
                // visible. Otherwise it returns false whatever the setting says.
                if (Current.POIs.Any() && Current.IsPOIsVisible)
                {
                    return Settings.Default.IsAppendPOINameToRoutePointsEnabled;
                }
                return false;
            }
        }

        public static bool IsEmbedPOIsIntoRouteEnabled
        {
            get
            {
                if (Current.POIs.Any() && Current.IsPOIsVisible)
                {
                    return Settings.Default.IsEmbedPOIsIntoRouteEnabled;
                }
                return false;
            }
        }

        /// <summary>
        /// Built once on first read and then cached. The entry order matters, because
        /// ShapingPointOption falls back to the first key.
        /// </summary>
        public Dictionary<ShapingPointOptionEnum, string> ShapingPointOptions =>
            shapingPointOptions ?? (shapingPointOptions = new Dictionary<ShapingPointOptionEnum, string>{
                {ShapingPointOptionEnum.Disabled, Resources.Settings_ShapingDisabled },
                {ShapingPointOptionEnum.Auto, Resources.Settings_ShapingAuto },
                {ShapingPointOptionEnum.Manual, Resources.Settings_ShapingManual }});

        public Dictionary<ShapingPointOptionEnum, string> ShapingPointOptionsShort =>
            shapingPointOptionsShort ?? (shapingPointOptionsShort = new Dictionary<ShapingPointOptionEnum, string>{
                {ShapingPointOptionEnum.Disabled, Resources.Text_ShapingDisabled },
                {ShapingPointOptionEnum.Auto, Resources.Text_ShapingAuto },
                {ShapingPointOptionEnum.Manual, Resources.Text_ShapingManual }});

        public ShapingPointOptionEnum ShapingPointOption
        {
            get
            {
                // An invalid stored value is reset in memory to the first option key without
                // calling Save. For example, a stored 7 that matches no key becomes the first key.
                if (!ShapingPointOptions.Any(o => (int)o.Key == Settings.Default.ShapingPointOption))
                {
                    Settings.Default.ShapingPointOption = (int)ShapingPointOptions.First().Key;
                }

                return (ShapingPointOptionEnum)Settings.Default.ShapingPointOption;
            }
            set
            {
                // Saves and notifies only on an actual change. The derived shaping flags are not
                // notified here.
                if (Settings.Default.ShapingPointOption != (int)value)
                {
                    Settings.Default.ShapingPointOption = (int)value;
                    Settings.Default.Save();

                    OnPropertyChanged("ShapingPointOption");
                }
            }
        }

        public string AutoShapingInfo
        {
            get
            {
                // Values outside the three known options yield null.
                switch (ShapingPointOption)
                {
                    case ShapingPointOptionEnum.Disabled: return "Shaping: " + Resources.Text_Off;
                    case ShapingPointOptionEnum.Auto: return "Shaping: " + Resources.Text_AUTO;
                    case ShapingPointOptionEnum.Manual: return "Shaping: " + Resources.Text_MANUAL;
                    default: return null;
                }
            }
        }

        public static bool IsAutoShapingEnabled => (int)ShapingPointOptionEnum.Auto == Settings.Default.ShapingPointOption;

        public static bool IsManualShapingEnabled => IsShapingPointsEnabled && (int)ShapingPointOptionEnum.Manual == Settings.Default.ShapingPointOption;

        public static bool IsAutoShapingDisabled => IsShapingPointsEnabled && Settings.Default.ShapingPointOption == (int)ShapingPointOptionEnum.Disabled;

        /// <summary>
        /// Cycles the mode Auto, then Manual, then Disabled, then Auto again. The derived
        /// properties read the setting directly and raise no notifications of their own, so each
        /// one is notified here after the change.
        /// </summary>
        private void ExecuteToggleAutoShapingCommand()
        {
            switch (ShapingPointOption)
            {
                case ShapingPointOptionEnum.Auto:
                    ShapingPointOption = ShapingPointOptionEnum.Manual;
                    break;
                case ShapingPointOptionEnum.Manual:
                    ShapingPointOption = ShapingPointOptionEnum.Disabled;
                    break;
                case ShapingPointOptionEnum.Disabled:
                    ShapingPointOption = ShapingPointOptionEnum.Auto;
                    break;
                default:
                    break;
            }

            OnPropertyChanged("IsShapingPointsEnabled");
            OnPropertyChanged("AutoShapingInfo");
            OnPropertyChanged("ShapingPointOption");
            OnPropertyChanged("IsManualShapingEnabled");
            OnPropertyChanged("IsAutoShapingEnabled");
            OnPropertyChanged("IsAutoShapingDisabled");
        }

        /// <summary>
        /// Created once on first access. It can execute only while offline mode is active.
        /// </summary>
        public ICommand DeactivateOfflineModeCommand
        {
            get
            {
                return deactivateOfflineModeCommand ?? (deactivateOfflineModeCommand =
                           new CommandHandler(() => ExecuteDeactivateOfflineModeCommand(), () => IsOfflineModeActive));
            }
        }

        /// <summary>
        /// Changes the setting in memory without saving it.
        /// </summary>
        public bool IsRefineIgnoreHighwaysEnabled
        {
            get => Settings.Default.IsRefineIgnoreHighwaysEnabled;
            set
            {
                if (Settings.Default.IsRefineIgnoreHighwaysEnabled != value)
                {
                    Settings.Default.IsRefineIgnoreHighwaysEnabled = value;
                    OnPropertyChanged("IsRefineIgnoreHighwaysEnabled");
                }
            }
        }
        #endregion

        #region POIs

        /// <summary>
        /// A static setter, so setting it raises no change notification, and the value is not
        /// saved.
        /// </summary>
        public static bool IsSkipDuplicatePOIsEnabled
        {
            get => Settings.Default.IsSkipDuplicatePOIsEnabled;
            set => Settings.Default.IsSkipDuplicatePOIsEnabled = value;
        }

        #endregion

        #region Exports

        /// <summary>
        /// The stored integer is cast to the enum without a range check.
        /// </summary>
        public static ExportRouteFormatEnum ExportRouteFormat => (ExportRouteFormatEnum)Settings.Default.ExportRouteFormat;

        #endregion

        #region
        public static bool IsMilesEnabled => Settings.Default.CurrentDistanceUnit == (int)DistanceUnitEnum.Miles;
        #endregion

        #region Misc helpers
        /// <summary>
        /// Each access creates a new resolver, so no state is kept between calls.
        /// </summary>
        private WayPointResolver WayPointResolver => new WayPointResolver();

        /// <summary>
        /// A distance of 0 or less, or above 100, is reset to 5.0. For example, 0 and 150 both
        /// become 5.0, while 100 is kept. The new value is not saved here.
        /// </summary>
        public static void ValidatePOISearchDistance()
        {
            if (Settings.Default.POISearchDistance <= 0.0 || Settings.Default.POISearchDistance > 100)
            {
                Settings.Default.POISearchDistance = 5.0;
            }
        }
        #endregion

        #region Auto-Routing

        public static bool IsAutoRoutingEnabled => Settings.Default.IsAutomaticRoutingEnabled;

        /// <summary>
        /// Falls back to 50 when the stored speed is zero or negative. For example, -10 gives 50.
        /// </summary>
        public static double AverageDrivingSpeed => Settings.Default.AverageDrivingSpeed <= 0 ? 50 : Settings.Default.AverageDrivingSpeed;
        #endregion

        #region
        public static bool IsFreeEdition => LicenseManager.Current.IsFreeEdition;

        public bool IsWomoEdition => false;

        #endregion

        #region Video
        /// <summary>
        /// These hold the currently running animation and video rendering tasks.
        /// </summary>
        internal Task AnimateTrackTask { get; set; }

        internal Task RenderAnimatedVideoTask { get; set; }

        #endregion

        /// <summary>
        /// Each timer is created on first access and its Tick handler is attached once at that
        /// point. Reading the property does not start the timer, so the caller must call Start.
        /// This timer ticks every 5 seconds.
        /// </summary>
        public DispatcherTimer BackgroundWorkTimer
        {
            get
            {
                if (backgroundWorkTimer == null)
                {
                    backgroundWorkTimer = new DispatcherTimer();
                    backgroundWorkTimer.Interval = TimeSpan.FromSeconds(5);
                    backgroundWorkTimer.Tick += DoBackgroundWork;
                }
                return backgroundWorkTimer;
            }
        }

        /// <summary>
        /// Ticks every 500 ms to refresh the map once downloads are complete.
        /// </summary>
        public DispatcherTimer RefreshMapTimer
        {
            get
            {
                if (refreshMapTimer == null)
                {
                    refreshMapTimer = new DispatcherTimer();
                    refreshMapTimer.Interval = TimeSpan.FromMilliseconds(500);
                    refreshMapTimer.Tick += DoRefreshMapAfterDownloadsCompleted;
                }
                return refreshMapTimer;
            }
        }

        /// <summary>
        /// A 25 ms interval gives about 40 ticks per second for the cross-fade between map layers.
        /// </summary>
        public DispatcherTimer CrossFadeMapLayerTimer
        {
            get
            {
                if (crossFadeMapLayerTimer == null)
                {
                    crossFadeMapLayerTimer = new DispatcherTimer();
                    crossFadeMapLayerTimer.Interval = TimeSpan.FromMilliseconds(25);
                    crossFadeMapLayerTimer.Tick += DoCrossFadeMapLayer;
                }
                return crossFadeMapLayerTimer;
            }
        }
    }
}
