/*
 * Seeds the POI type and category lookup tables from two static name-to-icon maps, and imports
 * camper parking pitches from a bundled GPX file into the POI table. Seed inserts types before
 * categories. Both inserts act only on an empty table, and each copies its icons from the assets
 * POI-Icons folder into the icon folder before recording the file name. The GPX import is started
 * separately and writes through the main view model's context. It reports progress through the
 * shared progress manager under one key, which the open, increment and close calls must all use.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Migrations;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using DorsaTia.Core.Gpx;
using DorsaTia.CustomControls;
using DorsaTia.DataModel;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

namespace DorsaTia.Migrations
{
  internal sealed class Configuration : DbMigrationsConfiguration<DorsaTia.DataModel.GpxDataModel>
  {
    public Configuration()
    {
      // Automatic migrations with data loss allowed let the schema follow the model without
      // explicit migration classes, even when a change drops columns or tables.
      this.AutomaticMigrationsEnabled = true;
      // The context key ties migration history rows to this context, so changing it makes existing
      // history rows stop matching.
      this.ContextKey = "DorsaTia.GpxDataModel";
      this.AutomaticMigrationDataLossAllowed = true;
    }


    protected override void Seed(DorsaTia.DataModel.GpxDataModel db)
    {
      InsertPOITypes(db);
      InsertPOICategories(db);
    }


    /// <summary>
    /// Nothing is inserted once any type exists, so entries added to the map later never reach a
    /// database that was already seeded. Rows are saved one at a time, so an exception midway keeps
    /// the rows already saved and silently drops the rest.
    /// </summary>
    public static void InsertPOITypes(DorsaTia.DataModel.GpxDataModel db)
    {
      try
      {
        if (!db.POITypes.Any())
        {
          // Ordering by key makes insertion alphabetical by name regardless of map order, e.g.
          // "ALLANEX" goes in before "Bing Maps".
          foreach (var type in POITypes.OrderBy(t => t.Key))
          {
            if (!db.POITypes.Any(t => t.Name == type.Key))
            {
              var poiType = db.POITypes.Create();
              poiType.Name = type.Key;

              // The thumbnail is recorded only if the icon exists in the icon folder after the
              // copy attempt, so a missing asset leaves ThumbnailName unset.
              var iconPath = Path.Combine(PathHelper.GetIconFolder(), type.Value);
              TryCopyPOIIcon(type.Value);
              if (File.Exists(iconPath))
              {
                poiType.ThumbnailName = type.Value;
              }

              db.POITypes.Add(poiType);
              db.SaveChanges();
            }
          }
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Follows the same pattern as InsertPOITypes for categories: the same empty-table gate, a save
    /// per row and swallowed errors.
    /// </summary>
    public static void InsertPOICategories(DorsaTia.DataModel.GpxDataModel db)
    {
      try
      {
        if (!db.POICategories.Any())
        {
          foreach (var category in POICategories.OrderBy(c => c.Key))
          {
            if (!db.POICategories.Any(c => c.Name == category.Key))
            {
              var poiCategory = db.POICategories.Create();
              poiCategory.Name = category.Key;

              // Several categories share icon files with types (Hotel.png, Photo.png, ALLANEX.png,
              // Contact-2.png). A file already copied during type seeding is reused, because the
              // copy skips existing targets.
              var iconPath = Path.Combine(PathHelper.GetIconFolder(), category.Value);
              TryCopyPOIIcon(category.Value);
              if (File.Exists(iconPath))
              {
                poiCategory.ThumbnailName = category.Value;
              }

              db.POICategories.Add(poiCategory);
              db.SaveChanges();
            }
          }
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Copies an icon only when the source exists and the target does not, so an existing file in
    /// the icon folder is never overwritten. A missing source is traced and any IO error is
    /// ignored, so callers learn the outcome only by checking the target file.
    /// </summary>
    private static void TryCopyPOIIcon(string iconName)
    {
      try
      {
        var src = Path.Combine(PathHelper.GetAssetsFolder(), "POI-Icons", iconName);
        var dst = Path.Combine(PathHelper.GetIconFolder(), iconName);
        if (File.Exists(src) && !File.Exists(dst))
        {
          File.Copy(src, dst);
        }
        else
        {
          if (!File.Exists(src))
          {
            Trace.WriteLine($"TryCopyPOIIcon failed: Icon not found: {src}");
          }          
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Declining the prompt, a missing folder or a missing Parking.gpx all return without a
    /// message, yet the finally block still closes the progress key.
    /// </summary>
    public static void ImportRVParkingPitches(MainViewModel mainViewModel)
    {
      try
      {
        if (MessageBoxEx.Show(mainViewModel.Parent, Resources.Text_InstallParkingPOIsNow, Resources.Text_Question, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
          var RVFolderPath = PathHelper.GetWOMOAssetsFolder();

          if (Directory.Exists(RVFolderPath))
          {
            var parkingFile = Path.Combine(RVFolderPath, "Parking.gpx");

            if (File.Exists(parkingFile))
            {
              // The progress maximum is fixed at 6800 rather than derived from the file, and each
              // waypoint adds one step.
              ProgressInfoManager.Current.Open(mainViewModel.Parent, 0, 6800, 0, Resources.Progress_ImportingRVParkingPitches, null, "ImportRVParkingPitches");

              File.ReadAllText(parkingFile);
              using (FileStream filestream = new FileStream(parkingFile, System.IO.FileMode.Open))
              {
                GpxReader gpxreader = new GpxReader(filestream);

                var db = mainViewModel.DB;
                var rvIconPath = Path.Combine(PathHelper.GetAssetsFolder(), "POI-Icons", "RV.png");
                var parkingIconPath = Path.Combine(PathHelper.GetAssetsFolder(), "POI-Icons", "Parking-White.png");
                // The type and category are fetched or created once and shared by every imported
                // POI. The category uses the same resource name as the seed map's parking-pitch
                // entry, but with Parking-White.png instead of Parking.png.
                var womoType = POITypeManager.Current.GetItemAddIfNotExists("WOMO", rvIconPath, mainViewModel.DB);
                var parkingCategory = POICategoryManager.Current.GetItemAddIfNotExists(Resources.POICategories_Items_ParkingPitch, parkingIconPath, mainViewModel.DB);

                while (gpxreader.Read())
                {
                  if (GpxObjectType.WayPoint == gpxreader.ObjectType)
                  {
                    ProgressInfoManager.Current.IncrementProgress("ImportRVParkingPitches");
                    DorsaTia.Core.Gpx.GpxWayPoint wayPoint = gpxreader.WayPoint;

                    // A waypoint whose name matches an already stored POI is skipped, so repeating
                    // the import does not duplicate saved pitches.
                    if (!db.POIs.Any(p => p.Name == wayPoint.Name))
                    {
                      var poi = mainViewModel.DB.POIs.Create();
                      // A GUID from the file is kept when present, otherwise a new one is
                      // generated.
                      poi.GUID = wayPoint.PoiGuid ?? Guid.NewGuid().ToString();
                      poi.Latitude = wayPoint.Latitude;
                      poi.Longitude = wayPoint.Longitude;
                      poi.Elevation = wayPoint.Elevation;
                      poi.Name = wayPoint.Name;
                      poi.Description = wayPoint.Description;
                      poi.Comment = wayPoint.Comment;
                      poi.Address = wayPoint.Address?.StreetAddress;
                      poi.POIType = womoType;
                      poi.POICategory = parkingCategory;
                      db.POIs.Add(poi);
                    }
                  }
                  // Cancelling returns before SaveChanges, so this method saves none of the POIs
                  // added in this run.
                  if (ProgressInfoManager.Current.IsCancellationRequested)
                  {
                    gpxreader.Dispose();
                    return;
                  }
                }
                // All new POIs are saved in one call after the whole file is read.
                db.SaveChanges();
                gpxreader.Dispose();
              }
            }
          }
        }
      }
      catch (Exception cx)
      {
        // Any failure, including in reading or saving, is shown to the user instead of being
        // rethrown.
        MessageBoxEx.Show(mainViewModel.Parent, $"Importing the POIs failed: {cx.Message}", Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
      }
      finally
      {
        // Runs on every exit path, including the cancel return and a declined prompt.
        ProgressInfoManager.Current.Close(false, "ImportRVParkingPitches");
      }
    }

    #region Properties

    /// <summary>
    /// Maps each POI type name to its icon file in POI-Icons. Keys must be distinct, because a
    /// resource string equal to another key makes the initializer throw when the class is first
    /// used.
    /// </summary>
    public static Dictionary<string, string> POITypes = new Dictionary<string, string>
    {
      { "Google Maps", "Google Maps.png" },
      { "Photo", "Photo.png" },
      { "Hotel", "Hotel.png" },
      { "Google Streetview", "Google Streetview.png" },
      { "ALLANEX", "ALLANEX.png" },
      { Resources.Text_Contact, "Contact-2.png" },
      { "Bing Maps", "Bing Maps.png" },
      { Resources.Text_RV, "RV.png" }
    };


    /// <summary>
    /// Category names come from localized resources, so the stored names depend on the UI culture
    /// at seeding time.
    /// </summary>
    public static Dictionary<string, string> POICategories = new Dictionary<string, string>
    {
      { Resources.POICategories_Items_Parking, "Parking-White.png" },
      { Resources.POICategories_Items_User_defined, "User-Defined.png" },
      { Resources.POICategories_Items_Bank, "Bank.png" },
      { Resources.POICategories_Items_Shopping, "Shopping-Cart.png" },
      { Resources.POICategories_Items_Eating_and_Drinking, "Restaurant.png" },
      { Resources.POICategories_Items_Gas_Station, "gas-station-white.png" },
      { Resources.POICategories_Items_Hotel, "Hotel.png" },
      { Resources.POICategories_Items_Accommodation, "Accommodation.png" },
      { Resources.POICategories_Items_Scenic_Point, "Photo.png" },
      { Resources.POICategories_Items_ScenicRoad, "Kurviger.png" },
      { Resources.POICategories_Items_WindingRoad, "Winding-Road.png" },
      { Resources.POICategories_Items_SuperCurvyRoad, "Superwinding-Road.png" },
      { Resources.POICategories_Items_Tourist_Attraction, "Tourist-Attraction.png" },
      { Resources.POICategories_Items_Transportation, "Transportation.png" },
      { Resources.POICategories_Items_Contact, "Contact-2.png" },
      { Resources.POICategories_Items_ALLANEX, "ALLANEX.png" },
      { Resources.POICategories_Items_ParkingPitch, "Parking.png" },
      { Resources.POICategories_Items_Campsite, "Camping-White.png" }
    };

    #endregion
  }
}
