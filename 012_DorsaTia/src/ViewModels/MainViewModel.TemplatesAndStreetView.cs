/*
 * Seeds the user's data folders from the application's assets folder on first use, and drives the
 * map view and the street-view panel. Each TryCopy method checks whether its target already holds
 * content and copies only when it does not, so reruns leave user files untouched; any exception is
 * caught and shown in a message box. InitMap clears and redraws all map content, then refreshes
 * street view. The parameterless UpdateStreetView picks the source in a fixed order: current track
 * point, then current route point, then the free current location. Each source builds a Google
 * Maps street-level URL carrying a heading and moves the street-view pushpin.
 */
using Azure;
using GeoJSON.Net.Geometry;
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;

using Microsoft.Win32;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Device.Location;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;

using DorsaTia.Behaviors;
using DorsaTia.Contracts;
using DorsaTia.Controls;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Models;

using static System.Net.Mime.MediaTypeNames;
using LicenseManager = DorsaTia.Managers.LicenseManager;

namespace DorsaTia.ViewModels
{
  public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
  {
		#region Methods

    /// <summary>
    /// Runs only when the examples target folder does not exist yet, so a user who later deletes
    /// single example files does not get them back. The folder is created, then the assets'
    /// examples tree is copied into it recursively.
    /// </summary>
    private void TryCopyExamples()
    {
      try
      {
        if (Directory.Exists(PathHelper.GetExamplesTargetFolder()))
        {
          return;
        }

        if (!Directory.Exists(PathHelper.GetExamplesTargetFolder()))
        {
          Directory.CreateDirectory(PathHelper.GetExamplesTargetFolder());
        }

        DirectoryInfo source = new DirectoryInfo(PathHelper.GetExamplesSourceFolder());
        DirectoryInfo target = new DirectoryInfo(PathHelper.GetExamplesTargetFolder());

        FileHelper.CopyFilesRecursively(source, target);
			}
			catch (Exception ex)
			{
        // Any failure, including a missing source folder, ends in a message box rather than an
        // exception.
        MessageBoxEx.Show(Properties.Resources.Text_FailedToCopyExampleData + " " + ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

    /// <summary>
    /// Same first-run rule as TryCopyExamples: the existence of the tutorials target folder alone
    /// decides, whatever it contains.
    /// </summary>
    public void TryCopyTutorials()
    {
      try
      {
        if (Directory.Exists(PathHelper.GetTutorialsTargetFolder()))
        {
          return;
        }

        if (!Directory.Exists(PathHelper.GetTutorialsTargetFolder()))
        {
          Directory.CreateDirectory(PathHelper.GetTutorialsTargetFolder());
        }

        DirectoryInfo source = new DirectoryInfo(PathHelper.GetTutorialsSourceFolder());
        DirectoryInfo target = new DirectoryInfo(PathHelper.GetTutorialsTargetFolder());

        FileHelper.CopyFilesRecursively(source, target);
      }
      catch (Exception ex)
      {
        MessageBoxEx.Show(Properties.Resources.Text_FailedToCopyTutorials + " " + ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    /// <summary>
    /// Copies only into an icon folder that already exists and is empty. A missing folder is logged
    /// as an error rather than created.
    /// </summary>
    private void TryCopyPoiIcons()
    {
      try
      {
        string userPoiIconsFolder = PathHelper.GetPoiIconsFolder();

        // Any file at all in the folder counts as user content, so a partial copy is never
        // completed on a later run.
        if (Directory.Exists(userPoiIconsFolder) && Directory.EnumerateFiles(userPoiIconsFolder).Count() > 0)
        {
          return;
        }

        if (!Directory.Exists(userPoiIconsFolder))
        {
          Trace.WriteLine("Failed to create POI icon folder!", "Error");
          return;
        }

        string assetsFolder = PathHelper.GetAssetsFolder();
        string systemPoiIconsFolder = Path.Combine(assetsFolder, "POI-Icons");

        DirectoryInfo sourceDirectory = new DirectoryInfo(systemPoiIconsFolder);
        DirectoryInfo targetDirectory = new DirectoryInfo(PathHelper.GetPoiIconsFolder());

        FileHelper.CopyFilesRecursively(sourceDirectory, targetDirectory);
      }
      catch (Exception ex)
      {
        MessageBoxEx.Show(Properties.Resources.Text_FailedToCopyExampleData + " " + ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    /// <summary>
    /// Copies the default POI category file into the user settings folder once. The method returns
    /// early if that asset is missing or a user copy already exists.
    /// </summary>
    private void TryCopyPoiCategories()
    {
      try
      {
        string assetsFolder = PathHelper.GetAssetsFolder();
        string defaultCategoriesFile = Path.Combine(assetsFolder, "POICategories.json");

        if (!File.Exists(defaultCategoriesFile))
        {
          Trace.WriteLine("Failed to find the file: " + defaultCategoriesFile, "Error");
          return;
        }

        string userSettingsFolder = PathHelper.GetUserSettingsFolder();
        string categoriesFile = Path.Combine(userSettingsFolder, "POICategories.json");

        if (File.Exists(categoriesFile))
        {
          return;
        }
        // The overwrite flag has no effect in practice because the file was just checked to be
        // absent.
        File.Copy(defaultCategoriesFile, categoriesFile, true);
      }
      catch (Exception ex)
      {
        MessageBoxEx.Show(Properties.Resources.Text_FailedToCopyExampleData + " " + ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    /// <summary>
    /// Copies the prompt files flat, without subfolders, into the AI routing directory.
    /// </summary>
    private void TryCopyAiPrompts()
    {
      try
      {
        string assetsFolder = PathHelper.GetAssetsFolder();
        string assetPromptsFolder = Path.Combine(assetsFolder, "AiPrompts");

        string aiPromptsFolder = PathHelper.GetAiRoutingDirectory();

        // An asset folder that exists but is empty means there is nothing to seed.
        if (Directory.Exists(assetPromptsFolder) && Directory.EnumerateFiles(assetPromptsFolder).Count() == 0)
        {
          return;
        }

        // Any existing file in the user folder counts as seeded, so user-edited prompts are never
        // replaced.
        if (Directory.EnumerateFiles(aiPromptsFolder).Count() > 0)
        {
          return;
        }

        foreach (string file in Directory.EnumerateFiles(assetPromptsFolder))
        {
          string destination = Path.Combine(aiPromptsFolder, Path.GetFileName(file));
          // Overwrite is set because files of the same name would otherwise make File.Copy throw.
          File.Copy(file, destination, true);
        }
      }
      catch (Exception ex)
      {
        MessageBoxEx.Show(Properties.Resources.Text_FailedToCopyExampleData + " " + ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    /// <summary>
    /// Same pattern as the POI icons: seeds only an existing, empty sounds folder and logs an error
    /// if the folder is missing.
    /// </summary>
    private void TryCopyWarningSounds()
    {
      try
      {
        string userSoundsFolder = PathHelper.GetWarningSoundsFolder();

        if (Directory.Exists(userSoundsFolder) && Directory.EnumerateFiles(userSoundsFolder).Count() > 0)
        {
          return;
        }

        if (!Directory.Exists(userSoundsFolder))
        {
          Trace.WriteLine("Failed to create POI warning sounds folder!", "Error");
          return;
        }

        string assetsFolder = PathHelper.GetAssetsFolder();
        string systemSoundsFolder = Path.Combine(assetsFolder, "WarningSounds");

        DirectoryInfo sourceDirectory = new DirectoryInfo(systemSoundsFolder);
        DirectoryInfo targetDirectory = new DirectoryInfo(PathHelper.GetWarningSoundsFolder());

        FileHelper.CopyFilesRecursively(sourceDirectory, targetDirectory);
      }
      catch (Exception ex)
      {
        MessageBoxEx.Show(Properties.Resources.Text_FailedToCopyExampleData + " " + ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    /// <summary>
    /// Seeds profiles and profile icons separately, so each can be restored on its own.
    /// </summary>
    internal void TryCopyRoutingProfileTemplates()
    {
      try
      {
        string routingProfilesFolder = PathHelper.GetRoutingProfilesFolder();

        if (!Directory.Exists(routingProfilesFolder))
        {
          Trace.WriteLine("Failed to create routing profiles folder!", "Error");
          return;
        }

        // Seeded offline profiles do not count as user profiles. A folder holding only those still
        // receives the asset templates, while any other .json file blocks the copy.
        if (!Directory.EnumerateFiles(routingProfilesFolder).Any(f => f.EndsWith(".json", StringComparison.InvariantCultureIgnoreCase) && !OfflineRoutingProfileHelper.IsSeededOfflineProfile(f)))
        {
          string assetsFolder = PathHelper.GetAssetsFolder();
          string assetRoutingProfilesFolder = Path.Combine(assetsFolder, "RoutingProfiles");
          DirectoryInfo sourceProfilesDirectory = new DirectoryInfo(assetRoutingProfilesFolder);
          DirectoryInfo targetProfilesDirectory = new DirectoryInfo(PathHelper.GetRoutingProfilesFolder());
          FileHelper.CopyFilesRecursively(sourceProfilesDirectory, targetProfilesDirectory);
        }

        string routingProfilesIconsFolder = PathHelper.GetRoutingProfilesIconFolder();

        // Icons are copied only when the icon folder exists and has no files. A missing icon
        // folder is skipped silently, not logged.
        if (Directory.Exists(routingProfilesIconsFolder) && Directory.EnumerateFiles(routingProfilesIconsFolder).Count() == 0)
        {
          string assetsFolder = PathHelper.GetAssetsFolder();
          string assetRoutingProfilesIconsFolder = Path.Combine(assetsFolder, @"RoutingProfiles\Icons");

          DirectoryInfo sourceIconsDirectory = new DirectoryInfo(assetRoutingProfilesIconsFolder);
          DirectoryInfo targetIconsDirectory = new DirectoryInfo(PathHelper.GetRoutingProfilesIconFolder());

          FileHelper.CopyFilesRecursively(sourceIconsDirectory, targetIconsDirectory);
        }
      }
      catch (Exception ex)
      {
        MessageBoxEx.Show(Properties.Resources.Text_FailedToCopyExampleData + " " + ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    /// <summary>
    /// Any .json file in the garage folder counts as existing configuration and stops the seeding.
    /// </summary>
    private void TryCopyGarageTemplates()
    {
      try
      {
        string garageFolder = PathHelper.GetGarageFolder();

        if (Directory.Exists(garageFolder))
        {
          if (Directory.EnumerateFiles(garageFolder).Any(f => f.EndsWith(".json", StringComparison.InvariantCultureIgnoreCase)))
          {
            return;
          }
        }

        if (!Directory.Exists(garageFolder))
        {
          Trace.WriteLine("Failed to create garage folder!", "Error");
          return;
        }

        string assetsFolder = PathHelper.GetAssetsFolder();
        string garageConfigFolder = Path.Combine(assetsFolder, "Garage");

        DirectoryInfo sourceDirectory = new DirectoryInfo(garageConfigFolder);
        DirectoryInfo targetDirectory = new DirectoryInfo(PathHelper.GetGarageFolder());

        // The whole Garage asset tree goes to the garage folder first. The Icons subfolder is then
        // copied again into the separate garage icons folder returned by PathHelper.
        FileHelper.CopyFilesRecursively(sourceDirectory, targetDirectory);

        string garageIconsFolder = Path.Combine(assetsFolder, @"Garage\Icons");

        DirectoryInfo sourceIconsDirectory = new DirectoryInfo(garageIconsFolder);
        DirectoryInfo targetIconsDirectory = new DirectoryInfo(PathHelper.GetGarageIconsFolder());

        FileHelper.CopyFilesRecursively(sourceIconsDirectory, targetIconsDirectory);
      }
      catch (Exception ex)
      {
        MessageBoxEx.Show(Properties.Resources.Text_FailedToCopyExampleData + " " + ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    /// <summary>
    /// Unlike the other seeders, this one creates the map cache folder when it is missing. It then
    /// fills the folder from the MapModeDefaults assets unless a .json file is already there.
    /// </summary>
    internal void TryCopyMapModeDefaults()
    {
      try
      {
        string mapCacheFolder = PathHelper.GetMapCache();

        if (Directory.Exists(mapCacheFolder))
        {
          if (Directory.EnumerateFiles(mapCacheFolder).Any(f => f.EndsWith(".json", StringComparison.InvariantCultureIgnoreCase)))
          {
            return;
          }
        }

        if (!Directory.Exists(mapCacheFolder))
        {
          Directory.CreateDirectory(mapCacheFolder);
        }

        string assetsFolder = PathHelper.GetAssetsFolder();
        string defaultZoomFolder = Path.Combine(assetsFolder, "MapModeDefaults");

        DirectoryInfo sourceDirectory = new DirectoryInfo(defaultZoomFolder);
        DirectoryInfo targetDirectory = new DirectoryInfo(PathHelper.GetMapCache());

        FileHelper.CopyFilesRecursively(sourceDirectory, targetDirectory);
      }
      catch (Exception ex)
      {
        MessageBoxEx.Show(Properties.Resources.Text_FailedToCopyExampleData + " " + ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    /// <summary>
    /// Rebuilds everything drawn on the map. Pushpins and polylines are removed first, then
    /// overlays, POIs, the current track or route, the home pin with its range marker, and finally
    /// street view are added back, so the later layers draw above the earlier ones.
    /// </summary>
    public async Task InitMap(bool centerMap = true)
    {
      // Drops the preview's routes so that no stale preview survives the redraw.
      TrackOrRouteInfoPreview.Routes = null;

      // With zoom locked, or when centerMap is false, the current view is kept. Otherwise the map
      // centres on a valid own location, or else falls back to the culture's default location at
      // zoom level 5.
      if (!this.IsZoomLocked && centerMap)
      {
        if (MyLocation != null && MyLocation.IsValid())
        {
          this.Map.Center = MyLocation;
        }
        else
        {
          Map.Center = UiCulture.DefaultLocation;
          Map.ZoomLevel = 5;
        }
      }

      Map.ClearChildren<Pushpin>();
      Map.ClearChildren<MapPolyline>();

      DisplayRoutingOverlaysOnMap(this.RoutingOverlaysViewModel.RoutingOverlays.ToList());

      if (IsPOIsVisible)
      {
        DisplayPOIsOnMap(null);
      }

      // A track takes precedence: the route is drawn only when no track is current.
      if (CurrentTrack != null)
      {
        DisplayTrackOnMap(CurrentTrack, true, false);
      }
      else if (CurrentRoute != null)
      {
        DisplayRouteOnMap(CurrentRoute, true, false);
      }

      if (MyLocation.IsValid() && this.HomePushpin != null)
      {
        Map.TryAddPushPin(this.HomePushpin);
        DisplayRangeMarker();
      }

      // Street view is refreshed last because it adds its own pushpin after the generic pushpins
      // were cleared above.
      if (IsStreetViewActive || IsExternalStreetViewActive)
      {
        await UpdateStreetView();
      }
    }

    /// <summary>
    /// Follows GPS updates only while the map centre equals MyLocation. A user who has panned
    /// elsewhere is not pulled back.
    /// </summary>
    private void GeoCoordinateWatcher_PositionChanged(object sender, GeoPositionChangedEventArgs<GeoCoordinate> e)
    {
      if (this.Map.Center == MyLocation)
      {
        Map.Center = new Location(e.Position.Location.Latitude, e.Position.Location.Longitude);
      }
    }

    /// <summary>
    /// A 5-pixel splitter is shown only while the track or route editor is open, and 0 pixels hides
    /// it. The width properties are raised afterwards so that bindings re-read values that depend
    /// on IsEditorVisible.
    /// </summary>
    private void UpdateEditorLayout()
    {
      IsEditorVisible = IsTrackEditorVisible || IsRouteEditorVisible;
      EditorGridSplitterWidth = IsEditorVisible ? new GridLength(5, GridUnitType.Pixel) : new GridLength(0, GridUnitType.Pixel);
      OnPropertyChanged(nameof(EditorMaxWidth));
      OnPropertyChanged(nameof(EditorMinWidth));
      OnPropertyChanged(nameof(EditorWidth));
    }

    /// <summary>
    /// Reapplies the hashtag filter while keeping as much of the selection as the filter allows.
    /// The selection and editor state are captured first, because clearing the selection and
    /// refreshing the views discards them.
    /// </summary>
    private void UpdateHashtagFilter()
    {
      bool wasEditingTrack = IsTrackEditorVisible;
      bool wasEditingRoute = IsRouteEditorVisible;
      List<TrackViewModel> selectedTracks = Tracks.Where(t => t.IsSelected).ToList();
      List<RouteViewModel> selectedRoutes = Routes.Where(t => t.IsSelected).ToList();

      TrackViewModel.ClearSelection(Tracks);
      RouteViewModel.ClearSelection(Routes);

      tracksCollectionView.Refresh();
      routesCollectionView.Refresh();

      if (selectedTracks.Any())
      {
        if (IsHashTagFilterActive)
        {
          // Only selected tracks whose hashtags contain the filter are reselected. For example,
          // with filter "alps", tracks tagged "alps" and "coast" keep only the first selected.
          List<TrackViewModel> filteredTracks = selectedTracks.Where(r => r.HasHashTags && r.HashTags.Contains(HashTagFilter)).ToList();

          if (filteredTracks != null)
          {
            filteredTracks.ForEach(t => t.IsSelected = true);
            // All tracks that still match are merged into one CurrentTrackViewModel.
            CurrentTrack = new CurrentTrackViewModel(filteredTracks);
          }
        }
        else
        {
          selectedTracks.ForEach(t => t.IsSelected = true);
          CurrentTrack = new CurrentTrackViewModel(selectedTracks);
        }
      }

      if (selectedRoutes.Any())
      {
        if (IsHashTagFilterActive)
        {
          // A single route can be current, so only the first selected route that matches becomes
          // current.
          RouteViewModel filteredRoute = selectedRoutes.FirstOrDefault(r => r.HasHashTags && r.HashTags.Contains(HashTagFilter));

          if (filteredRoute != null)
          {
            CurrentRoute = filteredRoute;
            CurrentRoute.IsSelected = true;
          }
        }
        else
        {
          CurrentRoute = selectedRoutes.First();
          CurrentRoute.IsSelected = true;
        }
      }

      // The track editor is reloaded because CurrentTrack was replaced above. Only one editor is
      // reopened, and the track editor wins.
      if (wasEditingTrack)
      {
        TrackEditor.ReloadTrack();
        IsTrackEditorVisible = true;
      }
      else if (wasEditingRoute)
      {
        IsRouteEditorVisible = true;
      }
    }

    /// <summary>
    /// Errors from starting or stopping the clipboard monitor are traced and swallowed, so a toggle
    /// never breaks the caller.
    /// </summary>
    private void SetClipboardMonitorStatus(bool isClipboardMonitorEnabled)
    {
      try
      {
        if (isClipboardMonitorEnabled)
        {
          ClipboardMonitor.Start();
        }
        else
        {
          ClipboardMonitor.Stop();
        }
      }
      catch (Exception ex)
      {
        Trace.WriteLine($"MainViewModel.SetClipboardMonitorStatus failed: {ex}", "Error");
      }
    }

    /// <summary>
    /// Setting Topmost and clearing it again raises the window above the others without leaving it
    /// pinned on top.
    /// </summary>
    private void BringMainWindowToFront()
    {
      Parent.Topmost = true;
      Parent.Topmost = false;
    }

    /// <summary>
    /// Sets the direction of the street view.
    /// </summary>
    private void UpdateStreetViewAngle(Location currentLocation)
    {
  
      // The track is checked first and returns when street view is active, so a valid track
      // shadows the route even when no bearing is found.
      if (CurrentTrack != null && CurrentTrack.IsValid)
      {
        if (IsStreetViewActive || IsExternalStreetViewActive)
        {
          GpxTrackPoint trackPoint = this.CurrentTrack.TryFindMatchingTrackPoint(currentLocation);

          if (trackPoint != null && trackPoint.Bearing != null)
          {
            // Maps a 0..360 compass bearing to a signed angle: 0..180 stays the same, and above
            // 180 turns negative. For example, 270 gives (360 - 270) * -1 = -90. Values outside
            // 0..360 leave the angle at 0.
            int bearing = (int)trackPoint.Bearing;

            int angle = 0;

            if (bearing >= 0 && bearing <= 180)
            {
              angle = bearing;
            }
            else if (bearing > 180 && bearing <= 360)
            {
              angle = (360 - bearing) * -1;
            }

            this.StreetViewOrientationViewModel.SetStreetViewAngle(angle);
          }

          return;
        }
      }

      if (CurrentRoute != null && CurrentRoute.IsValid)
      {
        if (IsStreetViewActive || IsExternalStreetViewActive)
        {
          // Same conversion as the track branch, using the route point that matches the location.
          GpxRoutePoint trackPoint = this.CurrentRoute.TryFindMatchingRoutePoint(currentLocation);

          if (trackPoint != null && trackPoint.Bearing != null)
          {
            int bearing = (int)trackPoint.Bearing;

            int angle = 0;

            if (bearing >= 0 && bearing <= 180)
            {
              angle = bearing;
            }
            else if (bearing > 180 && bearing <= 360)
            {
              angle = (360 - bearing) * -1;
            }

            this.StreetViewOrientationViewModel.SetStreetViewAngle(angle);
          }
        }
      }
    }

    /// <summary>
    /// Removes all three street-view marker variants, whichever one is currently on the map.
    /// </summary>
    private void ClearStreetViewPushPins()
    {
      Map.TryRemovePushpin(StreetViewPushpin);
      Map.TryRemovePushpin(StreetViewTrackPointPushpin);
      Map.TryRemovePushpin(StreetViewRoutePointPushpin);
    }

    /// <summary>
    /// Clears the street-view markers and invalidates the URL when street view is off. Otherwise it
    /// updates from the most specific source available.
    /// </summary>
    private async Task UpdateStreetView()
    {
      if (!this.IsStreetViewActive && !IsExternalStreetViewActive)
      {
        ClearStreetViewPushPins();
        this.IsStreetViewUrlValid = false;
        return;
      }
      else if (this.IsCurrentTrackValid && this.CurrentTrackPoint != null)
      {
        UpdateStreetView(this.CurrentTrackPoint);
      }
      else if (this.IsCurrentRouteValid && this.CurrentRoutePoint != null)
      {
        UpdateStreetView(this.CurrentRoutePoint);
      }
      else if (CurrentLocation != null && CurrentLocation.IsValid() && !CurrentLocation.IsDefault())
      {
        await UpdateStreetView(CurrentLocation);
      }
    }

    /// <summary>
    /// Snaps a free map location to the current track or to the calculated route points when one
    /// lies within the 0.5 tolerance. Only when neither matches does it use the raw location with
    /// heading 0.
    /// </summary>
    private async Task UpdateStreetView(Location location)
    {
      try
      {
        if (IsStreetViewActive == false && IsExternalStreetViewActive == false)
        {
          return;
        }

        if (IsCurrentTrackValid)
        {
          // The track is tried before the route, so on overlapping geometry the track point wins.
          GpxTrackPoint trackPoint = GpxPointHelper.TryGetFirstMatchingTrackPoint(location, CurrentTrack.TrackPoints.ToList(), 0.5);

          if (trackPoint != null)
          {
            UpdateStreetView(trackPoint);
            return;
          }
        }

        if (IsCurrentRouteValid && CurrentRoute.HasCalculatedPoints)
        {
          GpxRoutePoint routePoint = GpxPointHelper.TryGetFirstMatchingRoutePoint(location, CurrentRoute.CalculatedPoints.ToList(), 0.5);

          if (routePoint != null)
          {
            await UpdateStreetView(routePoint, CurrentRoute);
            return;
          }
        }

        this.IsStreetViewUrlValid = location != null && location.IsValid();

        if (location != null && location.IsValid() && location.IsValid())
        {
          // Coordinates are written with the invariant culture, so the decimal separator is always
          // a dot, rounded to six places. For example, 48.1234567 becomes 48.123457.
          string coordinates = location.Latitude.ToString("0,0.000000", CultureInfo.InvariantCulture) + "," + location.Longitude.ToString("0,0.000000", CultureInfo.InvariantCulture);

          // The second field of the cbp parameter carries the heading, fixed at 0 here because a
          // free location has no direction.
          StreetViewUrl = "https://maps.google.com/?cbll=" + coordinates + String.Format("&cbp=11,{0},0,0,0&layer=c", 0);
        }

        UpdateStreetViewPushpin(location);
      }
      catch (Exception ex)
      {
        Trace.Write(string.Format("MainViewModel.UpdateStreetView failed: {0}", ex), "Error");
      }
    }

    /// <summary>
    /// Derives the heading from the current editable route point towards the next one. When there
    /// is no next route point, it uses the next calculated route point instead, and it falls back
    /// to 0 if neither exists.
    /// </summary>
    private void UpdateStreetView(EditGpxRoutePointViewModel currentRoutePoint)
    {
      try
      {
        if (IsStreetViewActive == false && IsExternalStreetViewActive == false)
        {
          return;
        }

        this.IsStreetViewUrlValid = currentRoutePoint?.Location != null && currentRoutePoint.Location.IsValid();

        if (currentRoutePoint != null)
        {
          string strLocation = currentRoutePoint.Latitude.ToString("0,0.000000", CultureInfo.InvariantCulture) + "," + currentRoutePoint.Longitude.ToString("0,0.000000", CultureInfo.InvariantCulture);

          double bearing = 0;

          if (CurrentRoute != null)
          {
            EditGpxRoutePointViewModel? nextRoutepoint = CurrentRoute.RoutePoints.GetNext(currentRoutePoint);

            if (nextRoutepoint != null)
            {
              // The bearing is taken from the current route point towards the next one, the
              // same order as the call used for GpxRoutePoint further down.
              bearing = currentRoutePoint.RoutePoint.GetBearing(nextRoutepoint.RoutePoint);
            }
            else if (nextRoutepoint == null && CurrentRoute.HasCalculatedPoints)
            {
              GpxRoutePoint? nextCalculatedRouteMarker = CurrentRoute.CalculatedPoints.GetNext(currentRoutePoint.RoutePoint);

              if (nextCalculatedRouteMarker != null)
              {
                bearing = currentRoutePoint.RoutePoint.GetBearing(nextCalculatedRouteMarker);
              }
            }
          }

          // The bearing is truncated to whole degrees, so 89.9 becomes 89.
          StreetViewUrl = "https://maps.google.com/?cbll=" + strLocation + String.Format("&cbp=11,{0},0,0,0&layer=c", (int)bearing);
        }

        UpdateStreetViewPushpin(currentRoutePoint);
      }
      catch (Exception ex)
      {
        Trace.Write(string.Format("MainViewModel.UpdateStreetView failed: {0}", ex), "Error");
      }
    }

    /// <summary>
    /// Builds the URL for a calculated route point, with the heading towards the next point. The
    /// route's own points are searched first and then the calculated points, so the last point gets
    /// heading 0.
    /// </summary>
    private async Task UpdateStreetView(GpxRoutePoint currentRoutePoint, RouteViewModel route)
    {
      try
      {
        if (IsStreetViewActive == false && IsExternalStreetViewActive == false)
        {
          return;
        }

        IsStreetViewUrlValid = currentRoutePoint.Latitude.IsValid() && currentRoutePoint.Longitude.IsValid();

        if (currentRoutePoint != null)
        {
          if (currentRoutePoint.Bearing == null && CurrentRoute != null)
          {
            // Route metrics are calculated when the point has no bearing yet. The flag is true for
            // any edition other than the free one.
            await RouteHelper.CalculateRouteMetricsAsync(CurrentRoute, LicenseManager.Current.IsFreeEdition == false);
          }

          string strLocation = currentRoutePoint.Latitude.ToString("0,0.000000", CultureInfo.InvariantCulture) + "," + currentRoutePoint.Longitude.ToString("0,0.000000", CultureInfo.InvariantCulture);

          // The editable points are projected to their GpxRoutePoint so that GetNext can find
          // currentRoutePoint among them.
          GpxRoutePoint? nextRoutepoint = route.RoutePoints.Select(r => r.RoutePoint).GetNext(currentRoutePoint);

          if (nextRoutepoint == null && route.HasCalculatedPoints)
          {
            nextRoutepoint = route.CalculatedPoints.GetNext(currentRoutePoint);
          }

          if (nextRoutepoint != null)
          {
            double bearing = currentRoutePoint.GetBearing(nextRoutepoint);
            StreetViewUrl = "https://maps.google.com/?cbll=" + strLocation + String.Format("&cbp=11,{0},0,0,0&layer=c", (int)bearing);
          }
          else
          {
            StreetViewUrl = "https://maps.google.com/?cbll=" + strLocation + String.Format("&cbp=11,{0},0,0,0&layer=c", 0);
          }
        }

        UpdateStreetViewPushpin(currentRoutePoint);
      }
      catch (Exception ex)
      {
        Trace.Write(string.Format("MainViewModel.UpdateStreetView failed: {0}", ex), "Error");
      }
    }

    #endregion
  }
}
