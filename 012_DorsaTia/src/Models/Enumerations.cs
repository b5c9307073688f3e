/*
 * Supplies lookup tables for pick-lists and routing requests. For each routing provider class it
 * gives the travel modes offered, with their display texts, and the string each mode becomes in a
 * request; it also gives route sorting criteria, POI import and export procedures, and POI sorting
 * criteria. Most tables are built on first read, kept in static fields and reused afterwards. The
 * "current mode" properties read the persisted RoutingTravelMode setting on every call, so they
 * follow setting changes at once. The POI export table depends on the configured tool folders, so
 * Refresh must be called after those change. The file also defines a map pushpin that carries a
 * warning and an optional template, and a simple option pair.
 */
using System;
using System.Collections.Generic;
using DorsaTia.AzureMaps;
using DorsaTia.Converters;
using DorsaTia.GoogleMaps;
using DorsaTia.GraphHopper;
using DorsaTia.Properties;
using DorsaTia.ViewModels;
using DorsaTia.Views;
using DorsaTia.Valhalla;
using Microsoft.Maps.MapControl.WPF;
using System.Windows;
using DorsaTia.Controls;

namespace DorsaTia.Models
{
    /// <summary>
    /// Travel modes for this provider class. Items has seven road and foot modes but no
    /// AsTheCrowFlies, and GetRoutingParameterName throws for AsTheCrowFlies, so that mode needs
    /// IsCurrentTravelModeAsTheCrowFlies to be checked first.
    /// </summary>
    public class TravelModesAzure
    {
        /// <summary>
        /// Null until Items is first read, then reused for the rest of the process; nothing in this
        /// class resets it.
        /// </summary>
        private static ObservableDictionary<TravelModeEnum, string> items = null;

        public static TravelModeEnum CurrentTravelMode
        {
            // Casts the stored int to the enum without checking it. An int that matches no member
            // gives an unnamed enum value, which GetRoutingParameterName rejects with
            // NotSupportedException.
            get { return (TravelModeEnum)DorsaTia.Properties.Settings.Default.RoutingTravelMode; }
        }

        public static bool IsCurrentTravelModeDriving
        {
            // Compares the raw stored int with the enum's int value, reading the setting again on
            // every call.
            get { return DorsaTia.Properties.Settings.Default.RoutingTravelMode == (int)TravelModeEnum.Car; }
        }

        public static bool IsCurrentTravelModeWalking
        {
            get { return DorsaTia.Properties.Settings.Default.RoutingTravelMode == (int)TravelModeEnum.Pedestrian; }
        }

        public static bool IsCurrentTravelModeAsTheCrowFlies
        {
            get { return DorsaTia.Properties.Settings.Default.RoutingTravelMode == (int)TravelModeEnum.AsTheCrowFlies; }
        }

        public static ObservableDictionary<TravelModeEnum, string> Items
        {
            get
            {
                if (items == null)
                {
                    // Display texts are fetched once, when the cache is filled, so a later change
                    // to what TravelMode.GetDisplayText returns does not reach this cached list.
                    items = new ObservableDictionary<TravelModeEnum, string>();
                    items.Add(TravelModeEnum.Car, TravelMode.GetDisplayText(TravelModeEnum.Car));
                    items.Add(TravelModeEnum.Motorcycle, TravelMode.GetDisplayText(TravelModeEnum.Motorcycle));
                    items.Add(TravelModeEnum.Truck, TravelMode.GetDisplayText(TravelModeEnum.Truck));
                    items.Add(TravelModeEnum.Van, TravelMode.GetDisplayText(TravelModeEnum.Van));
                    items.Add(TravelModeEnum.Bus, TravelMode.GetDisplayText(TravelModeEnum.Bus));
                    items.Add(TravelModeEnum.Bicycle, TravelMode.GetDisplayText(TravelModeEnum.Bicycle));
                    items.Add(TravelModeEnum.Pedestrian, TravelMode.GetDisplayText(TravelModeEnum.Pedestrian));
                }
                return items;
            }
        }

		/// <summary>
		/// Turns a mode into its lowercase request value, for example Car gives "car" and
		/// Pedestrian gives "pedestrian". Any mode not listed, such as Walking or AsTheCrowFlies,
		/// throws NotSupportedException, and the message names the mode.
		/// </summary>
		public static string GetRoutingParameterName(TravelModeEnum travelModeEnum)
		{
			switch (travelModeEnum)
			{
				case TravelModeEnum.Car:
					return "car";
				case TravelModeEnum.Motorcycle:
					return "motorcycle";
				case TravelModeEnum.Bicycle:
					return "bicycle";
				case TravelModeEnum.Pedestrian:
					return "pedestrian";
				case TravelModeEnum.Truck:
					return "truck";
				case TravelModeEnum.Bus:
					return "bus";
				case TravelModeEnum.Van:
					return "van";
				default:
					throw new NotSupportedException($"TravelModeEnum: {travelModeEnum}");
			}
		}
	}

	/// <summary>
	/// A one-entry list holding only the straight-line mode. It has no current-mode properties and
	/// no parameter mapping.
	/// </summary>
	public class TravelModesAsTheCrowFlies
	{
		/// <summary>
		/// Filled on the first read of Items and kept afterwards.
		/// </summary>
		private static ObservableDictionary<TravelModeEnum, string> items = null;

		public static ObservableDictionary<TravelModeEnum, string> Items
		{
			get
			{
				if (items == null)
				{
					items = new ObservableDictionary<TravelModeEnum, string>();
					items.Add(TravelModeEnum.AsTheCrowFlies, TravelMode.GetDisplayText(TravelModeEnum.AsTheCrowFlies));
				}
				return items;
			}
		}
	}

	/// <summary>
	/// Travel modes for this provider class. Foot travel uses Walking here rather than the
	/// Pedestrian member, and Items lists nine modes, including three bicycle variants and Hiking.
	/// </summary>
	public class TravelModesGraphHopper
    {
        /// <summary>
        /// Cache for Items, created on first access and never cleared here.
        /// </summary>
        private static ObservableDictionary<TravelModeEnum, string> items = null;

        public static TravelModeEnum CurrentTravelMode
        {
            // The same shared setting feeds every provider class, so a value stored while another
            // provider was chosen can name a mode that this class's Items does not list.
            get { return (TravelModeEnum)DorsaTia.Properties.Settings.Default.RoutingTravelMode; }
        }

        public static bool IsCurrentTravelModeCar
        {
            get { return DorsaTia.Properties.Settings.Default.RoutingTravelMode == (int)TravelModeEnum.Car; }
        }

        public static bool IsCurrentTravelModeBicycle
        {
            get { return DorsaTia.Properties.Settings.Default.RoutingTravelMode == (int)TravelModeEnum.Bicycle; }
        }

        public static bool IsCurrentTravelModeWalking
        {
            // Tests for Walking, not Pedestrian, so a stored Pedestrian value gives false here.
            get { return DorsaTia.Properties.Settings.Default.RoutingTravelMode == (int)TravelModeEnum.Walking; }
        }

        public static ObservableDictionary<TravelModeEnum, string> Items
        {
            get
            {
                if (items == null)
                {
                    // The dictionary holds nine entries, one per GraphHopper-style mode.
                    items = new ObservableDictionary<TravelModeEnum, string>();
                    items.Add(TravelModeEnum.Car, TravelMode.GetDisplayText(TravelModeEnum.Car));
                    items.Add(TravelModeEnum.Truck, TravelMode.GetDisplayText(TravelModeEnum.Truck));
                    items.Add(TravelModeEnum.SmallTruck, TravelMode.GetDisplayText(TravelModeEnum.SmallTruck));
                    items.Add(TravelModeEnum.Scooter, TravelMode.GetDisplayText(TravelModeEnum.Scooter));
                    items.Add(TravelModeEnum.Bicycle, TravelMode.GetDisplayText(TravelModeEnum.Bicycle));
                    items.Add(TravelModeEnum.MountainBike, TravelMode.GetDisplayText(TravelModeEnum.MountainBike));
                    items.Add(TravelModeEnum.RacingBike, TravelMode.GetDisplayText(TravelModeEnum.RacingBike));
                    items.Add(TravelModeEnum.Walking, TravelMode.GetDisplayText(TravelModeEnum.Walking));
                    items.Add(TravelModeEnum.Hiking, TravelMode.GetDisplayText(TravelModeEnum.Hiking));
                }
                return items;
            }
        }

        /// <summary>
        /// Maps modes to this provider's request values, some of them shortened: SmallTruck gives
        /// "small_truck", MountainBike gives "mtb", Walking gives "foot". Motorcycle is not in
        /// Items but still maps, sharing "scooter" with Scooter. So a stored Motorcycle setting
        /// yields "scooter" here instead of an exception.
        /// </summary>
        public static string GetRoutingParameterName(TravelModeEnum travelModeEnum)
        {
            switch (travelModeEnum)
            {
                case TravelModeEnum.Car:
                    return "car";
                case TravelModeEnum.Truck:
                    return "truck";
                case TravelModeEnum.SmallTruck:
                    return "small_truck";
                case TravelModeEnum.Motorcycle:
                case TravelModeEnum.Scooter:
                    return "scooter";
                case TravelModeEnum.Bicycle:
                    return "bike";
                case TravelModeEnum.Walking:
                    return "foot";
                case TravelModeEnum.Hiking:
                    return "hike";
                case TravelModeEnum.MountainBike:
                    return "mtb";
                case TravelModeEnum.RacingBike:
                    return "racingbike";
                // Reached by Pedestrian, Van, Bus, AsTheCrowFlies or any unnamed value; the
                // exception message carries the mode.
                default:
                    throw new NotSupportedException($"TravelModeEnum: {travelModeEnum}");
            }
        }
    }

    /// <summary>
    /// Travel modes for this provider class. Items offers only Car, Bicycle and Walking, while the
    /// current-mode properties also test Motorcycle and AsTheCrowFlies, which
    /// GetRoutingParameterName rejects.
    /// </summary>
    public class TravelModesGoogle
    {
        /// <summary>
        /// Cache for the three-entry Items list, filled on first read.
        /// </summary>
        private static ObservableDictionary<TravelModeEnum, string> items = null;

        public static TravelModeEnum CurrentTravelMode
        {
            get { return (TravelModeEnum)DorsaTia.Properties.Settings.Default.RoutingTravelMode; }
        }

        public static bool IsCurrentTravelModeDriving
        {
            get { return DorsaTia.Properties.Settings.Default.RoutingTravelMode == (int)TravelModeEnum.Car; }
        }

        public static bool IsCurrentTravelModeMotocycle
        {
            // True only when the shared setting holds Motorcycle, which this class's Items never
            // offers.
            get { return DorsaTia.Properties.Settings.Default.RoutingTravelMode == (int)TravelModeEnum.Motorcycle; }
        }

        public static bool IsCurrentTravelModeBicycle
        {
            get { return DorsaTia.Properties.Settings.Default.RoutingTravelMode == (int)TravelModeEnum.Bicycle; }
        }

        public static bool IsCurrentTravelModeWalking
        {
            get { return DorsaTia.Properties.Settings.Default.RoutingTravelMode == (int)TravelModeEnum.Walking; }
        }

        public static bool IsCurrentTravelModeAsTheCrowFlies
        {
            get { return DorsaTia.Properties.Settings.Default.RoutingTravelMode == (int)TravelModeEnum.AsTheCrowFlies; }
        }

        public static ObservableDictionary<TravelModeEnum, string> Items
        {
            get
            {
                if (items == null)
                {
                    // The three modes are added in the order Car, Bicycle, Walking.
                    items = new ObservableDictionary<TravelModeEnum, string>();
                    items.Add(TravelModeEnum.Car, TravelMode.GetDisplayText(TravelModeEnum.Car));
                    items.Add(TravelModeEnum.Bicycle, TravelMode.GetDisplayText(TravelModeEnum.Bicycle));
                    items.Add(TravelModeEnum.Walking, TravelMode.GetDisplayText(TravelModeEnum.Walking));
                }
                return items;
            }
        }

        /// <summary>
        /// Request values here are uppercase words, not lowercase: Car gives "DRIVE", Bicycle gives
        /// "BICYCLE", Walking gives "WALK". Every other mode throws NotSupportedException.
        /// </summary>
        public static string GetRoutingParameterName(TravelModeEnum travelModeEnum)
        {
            switch (travelModeEnum)
            {
                case TravelModeEnum.Car:
                    return "DRIVE";
                case TravelModeEnum.Bicycle:
                    return "BICYCLE";
                case TravelModeEnum.Walking:
                    return "WALK";
                default:
                    throw new NotSupportedException($"TravelModeEnum: {travelModeEnum}");
            }
        }
    }

    /// <summary>
    /// Travel modes for this provider class, kept in two lists: the full set in Items and a
    /// truck-only set in ItemsTruck. Each list has its own cache.
    /// </summary>
    public class TravelModesHere
    {
        private static ObservableDictionary<TravelModeEnum, string> items = null;
        /// <summary>
        /// Cache for ItemsTruck, separate from items so both lists can exist side by side.
        /// </summary>
        private static ObservableDictionary<TravelModeEnum, string> itemsTruck = null;

        public static TravelModeEnum CurrentTravelMode
        {
            get { return (TravelModeEnum)DorsaTia.Properties.Settings.Default.RoutingTravelMode; }
        }

        public static bool IsCurrentTravelModeDriving
        {
            get { return DorsaTia.Properties.Settings.Default.RoutingTravelMode == (int)TravelModeEnum.Car; }
        }

        public static bool IsCurrentTravelModeScooter
        {
            get { return DorsaTia.Properties.Settings.Default.RoutingTravelMode == (int)TravelModeEnum.Scooter; }
        }

        public static bool IsCurrentTravelModeBicycle
        {
            get { return DorsaTia.Properties.Settings.Default.RoutingTravelMode == (int)TravelModeEnum.Bicycle; }
        }

        public static bool IsCurrentTravelModeWalking
        {
            get { return DorsaTia.Properties.Settings.Default.RoutingTravelMode == (int)TravelModeEnum.Walking; }
        }

        public static bool IsCurrentTravelModeTruck
        {
            // Reads the shared setting afresh on each call, like the other current-mode
            // properties.
            get { return DorsaTia.Properties.Settings.Default.RoutingTravelMode == (int)TravelModeEnum.Truck; }
        }

        public static ObservableDictionary<TravelModeEnum, string> Items
        {
            get
            {
                if (items == null)
                {
                    // Five entries: Car, Truck, Scooter, Bicycle and Walking.
                    items = new ObservableDictionary<TravelModeEnum, string>();
                    items.Add(TravelModeEnum.Car, TravelMode.GetDisplayText(TravelModeEnum.Car));
                    items.Add(TravelModeEnum.Truck, TravelMode.GetDisplayText(TravelModeEnum.Truck));
                    items.Add(TravelModeEnum.Scooter, TravelMode.GetDisplayText(TravelModeEnum.Scooter));
                    items.Add(TravelModeEnum.Bicycle, TravelMode.GetDisplayText(TravelModeEnum.Bicycle));
                    items.Add(TravelModeEnum.Walking, TravelMode.GetDisplayText(TravelModeEnum.Walking));
                }
                return items;
            }
        }

        /// <summary>
        /// A list holding only Truck, built once on first read and reused after that.
        /// </summary>
        public static ObservableDictionary<TravelModeEnum, string> ItemsTruck
        {
            get
            {
                if (itemsTruck == null)
                {
                    itemsTruck = new ObservableDictionary<TravelModeEnum, string>();
                    itemsTruck.Add(TravelModeEnum.Truck, TravelMode.GetDisplayText(TravelModeEnum.Truck));
                }
                return itemsTruck;
            }
        }

        /// <summary>
        /// Maps modes to this provider's request values. The same enum member can map to a
        /// different string in each provider class: Walking gives "pedestrian" here but "foot" in
        /// the GraphHopper class. Modes not listed throw NotSupportedException.
        /// </summary>
        public static string GetRoutingParameterName(TravelModeEnum travelModeEnum)
        {
            switch (travelModeEnum)
            {
                //https://developer.here.com/documentation/routing/topics/resource-calculate-route.html
                case TravelModeEnum.Car:
                    return "car";
                case TravelModeEnum.Truck:
                    return "truck";
                case TravelModeEnum.Scooter:
                    return "scooter";
                case TravelModeEnum.Bicycle:
                    return "bicycle";
                case TravelModeEnum.Walking:
                    return "pedestrian";
                default:
                    throw new NotSupportedException($"TravelModeEnum: {travelModeEnum}");
            }
        }
    }

	/// <summary>
	/// Holds the localized names of the route sorting criteria. Because the constructor is private,
	/// Criteria is the only way to get an instance, and it always returns the same object.
	/// </summary>
	public class OnlineRouteSortingCriteria : Dictionary<OnlineRouteSortingCriteriaEnum, string>
    {
        /// <summary>
        /// The single shared instance, created on the first read of Criteria.
        /// </summary>
        private static OnlineRouteSortingCriteria criteria;
        public static OnlineRouteSortingCriteria Criteria
        {
            get
            {
                if (criteria == null)
                {
                    criteria = new OnlineRouteSortingCriteria();
                }
                return criteria;
            }
        }

        /// <summary>
        /// Fills itself with nine criteria from the resource strings. The texts are read once, at
        /// construction, so the cached instance keeps the culture that was active at that moment.
        /// </summary>
        private OnlineRouteSortingCriteria()
        {
            this.Add(OnlineRouteSortingCriteriaEnum.Name, DorsaTia.Properties.Resources.TrackSorting_Name);
            this.Add(OnlineRouteSortingCriteriaEnum.Difficulty, DorsaTia.Properties.Resources.TrackSorting_Difficulty);
            this.Add(OnlineRouteSortingCriteriaEnum.Date, DorsaTia.Properties.Resources.TrackSorting_DateTime);
            this.Add(OnlineRouteSortingCriteriaEnum.Duration, DorsaTia.Properties.Resources.TrackSorting_Duration);
            this.Add(OnlineRouteSortingCriteriaEnum.Distance, DorsaTia.Properties.Resources.TrackSorting_Distance);
            this.Add(OnlineRouteSortingCriteriaEnum.Curviness, DorsaTia.Properties.Resources.TrackSorting_Curviness);
            this.Add(OnlineRouteSortingCriteriaEnum.Mountainousness, DorsaTia.Properties.Resources.TrackSorting_Mountainousness);
            this.Add(OnlineRouteSortingCriteriaEnum.IsRoundTrip, DorsaTia.Properties.Resources.TrackSorting_Roundtrip);
            this.Add(OnlineRouteSortingCriteriaEnum.IsMountainous, DorsaTia.Properties.Resources.TrackSorting_Mountainous);
        }
    }

    /// <summary>
    /// Lists the POI export procedures the user can choose from. Procedures that need an external
    /// tool appear only when that tool's folder setting is non-empty.
    /// </summary>
    public class POIExportProcedure
    {
        public static Dictionary<POIExportProcedureEnum, string> Procedures
        {
            get
            {
                // The table reflects the folder settings as they were when it was first built.
                // After GPSBabelFolder or POILoaderFolder changes, Refresh must be called, or the
                // old list stays in place.
                if (procedures == null)
                {
                    procedures = new Dictionary<POIExportProcedureEnum, string>();
                    procedures.Add(POIExportProcedureEnum.GPXToFileSystem, GPXToFileSystem);
                    // Both GPSBabel procedures depend on one setting. With both folders empty the
                    // table holds three entries (GPX, ASC, GPI); with both folders set it holds
                    // six.
                    if (!string.IsNullOrEmpty(Settings.Default.GPSBabelFolder))
                    {
                        procedures.Add(POIExportProcedureEnum.GPSBabelToGarminDevice, GPSBabelToGarminDevice);
                        procedures.Add(POIExportProcedureEnum.GPSBabelToTomTomDevice, GPSBabelToTomTomDevice);
                    }
                    if (!string.IsNullOrEmpty(Settings.Default.POILoaderFolder))
                    {
                        procedures.Add(POIExportProcedureEnum.POILoaderToHdOrGarminDevice, POILoaderToHdOrGarminDevice);
                    }
                    // These two are added after the tool-based entries, so they always follow them
                    // in the table.
                    procedures.Add(POIExportProcedureEnum.ASCToFileSystem, ASCToFileSystem);
                    procedures.Add(POIExportProcedureEnum.GPIToHdOrGarminDevice, GPIToHdOrGarminDevice);
                }
                return procedures;
            }
        }

        /// <summary>
        /// Set by the Procedures getter and cleared by Refresh.
        /// </summary>
        private static Dictionary<POIExportProcedureEnum, string> procedures;

        /// <summary>
        /// Static field initializers run before any static member is first used, so these texts are
        /// already set when Procedures builds the table. The table keeps the string each field held
        /// at build time, so reassigning a field later only affects tables built after the next
        /// Refresh.
        /// </summary>
        public static string GPXToFileSystem = DorsaTia.Properties.Resources.Text_GPXExportToLocalHarddiskOrRemovableStorage;
        public static string GPSBabelToGarminDevice = DorsaTia.Properties.Resources.Text_GPIExportToGarminDeviceWithGPSBabel;
        public static string GPSBabelToTomTomDevice = DorsaTia.Properties.Resources.Text_OV2ExportToTomTomDeviceWithGPSBabel;
        public static string POILoaderToHdOrGarminDevice = DorsaTia.Properties.Resources.Text_GPIExportToGarminDeviceWitPOILoaderWarningsAlerts;
        public static string ASCToFileSystem = DorsaTia.Properties.Resources.Text_ASCExportToLocalHarddiskOrRemovableStorage;
        public static string GPIToHdOrGarminDevice = DorsaTia.Properties.Resources.Text_GPIExportToGarminDeviceOrLocalHarddisk;

        /// <summary>
        /// Drops the cached table so the next read of Procedures rebuilds it from the current
        /// settings. The display-text fields are not re-read.
        /// </summary>
        public static void Refresh()
        {
            procedures = null;
        }
    }

    /// <summary>
    /// Lists the POI import procedures and picks the one that can actually be used right now.
    /// </summary>
    public class POIImportProcedure
    {
        /// <summary>
        /// Holds only the most recent table built by Procedures; each read replaces it.
        /// </summary>
        private static Dictionary<POIImportProcedureEnum, string> procedures;

        public static Dictionary<POIImportProcedureEnum, string> Procedures
        {
            get
            {
                // Unlike the export table, this is rebuilt on every read, so a change to the
                // GPSBabel folder shows up at once, and each call returns a new dictionary.
                procedures = new Dictionary<POIImportProcedureEnum, string>();
                procedures.Add(POIImportProcedureEnum.BuiltInGpiReader, BuiltInGpiReader); 
                if (!string.IsNullOrEmpty(Settings.Default.GPSBabelFolder))
                {
                    procedures.Add(POIImportProcedureEnum.GPSBabel, GPSBabel);
                }
                return procedures;
            }
        }

        /// <summary>
        /// Falls back to the built-in reader when the saved choice is GPSBabel but no GPSBabel
        /// folder is set. For example, a stored GPSBabel value with an empty folder returns
        /// BuiltInGpiReader. Any other stored int is returned as cast, without checking it.
        /// </summary>
        public static POIImportProcedureEnum GetUsableProcedure()
        {
            POIImportProcedureEnum procedure = (POIImportProcedureEnum)Settings.Default.POIImportProcedure;
            if (procedure == POIImportProcedureEnum.GPSBabel && string.IsNullOrEmpty(Settings.Default.GPSBabelFolder))
            {
                return POIImportProcedureEnum.BuiltInGpiReader;
            }
            return procedure;
        }

        /// <summary>
        /// Fixed display names, not taken from the resources, so they are the same in every
        /// language.
        /// </summary>
        public static string BuiltInGpiReader = "DorsaTia";
        public static string GPSBabel = "GPSBabel";
    }

    /// <summary>
    /// Sorting choices for POI lists in three contexts: radius search, along a track and along a
    /// route. Each list is built once on first read.
    /// </summary>
    public class POISortingCriteria
    {
        /// <summary>
        /// Cache for the three base criteria used in a radius search.
        /// </summary>
        private static Dictionary<POISortingCriteriaEnum, string> radiusSearch;
        public static Dictionary<POISortingCriteriaEnum, string> RadiusSearch
        {
            get
            {
                if (radiusSearch == null)
                {
                    radiusSearch = new Dictionary<POISortingCriteriaEnum, string>();
                    radiusSearch.Add(POISortingCriteriaEnum.Name, DorsaTia.Properties.Resources.POISortingCriteria_Name);
                    radiusSearch.Add(POISortingCriteriaEnum.DistanceToMapCenter, DorsaTia.Properties.Resources.POISortingCriteria_DistanceToMapCenter);
                    radiusSearch.Add(POISortingCriteriaEnum.DistanceToMyLocation, DorsaTia.Properties.Resources.POISortingCriteria_DistanceToMyLocation);
                }
                return radiusSearch;
            }
        }

        /// <summary>
        /// The radius-search entries plus four distances measured from the track: to the track
        /// itself, and to its start, center and end.
        /// </summary>
        private static Dictionary<POISortingCriteriaEnum, string> alongTrack;
        public static Dictionary<POISortingCriteriaEnum, string> AlongTrack
        {
            get
            {
                if (alongTrack == null)
                {
                    alongTrack = new Dictionary<POISortingCriteriaEnum, string>();
                    alongTrack.Add(POISortingCriteriaEnum.Name, DorsaTia.Properties.Resources.POISortingCriteria_Name);
                    alongTrack.Add(POISortingCriteriaEnum.DistanceToMapCenter, DorsaTia.Properties.Resources.POISortingCriteria_DistanceToMapCenter);
                    alongTrack.Add(POISortingCriteriaEnum.DistanceToMyLocation, DorsaTia.Properties.Resources.POISortingCriteria_DistanceToMyLocation);
                    alongTrack.Add(POISortingCriteriaEnum.DistanceToTrackOrRoute, DorsaTia.Properties.Resources.POISortingCriteria_DistanceToTrack);
                    alongTrack.Add(POISortingCriteriaEnum.DistanceToTrackOrRouteStart, DorsaTia.Properties.Resources.POISortingCriteria_DistanceToTrackStart);
                    alongTrack.Add(POISortingCriteriaEnum.DistanceToTrackOrRouteCenter, DorsaTia.Properties.Resources.POISortingCriteria_DistanceToTrackCenter);
                    alongTrack.Add(POISortingCriteriaEnum.DistanceToTrackOrRouteRouteEnd, DorsaTia.Properties.Resources.POISortingCriteria_DistanceToTrackEnd);
                }
                return alongTrack;
            }
        }

        /// <summary>
        /// Uses the same enum keys as AlongTrack but the route-specific resource texts, so one
        /// sorting routine can serve both, while users see "route" wording here.
        /// </summary>
        private static Dictionary<POISortingCriteriaEnum, string> alongRoute;
        public static Dictionary<POISortingCriteriaEnum, string> AlongRoute
        {
            get
            {
                if (alongRoute == null)
                {
                    alongRoute = new Dictionary<POISortingCriteriaEnum, string>();
                    alongRoute.Add(POISortingCriteriaEnum.Name, DorsaTia.Properties.Resources.POISortingCriteria_Name);
                    alongRoute.Add(POISortingCriteriaEnum.DistanceToMapCenter, DorsaTia.Properties.Resources.POISortingCriteria_DistanceToMapCenter);
                    alongRoute.Add(POISortingCriteriaEnum.DistanceToMyLocation, DorsaTia.Properties.Resources.POISortingCriteria_DistanceToMyLocation);
                    alongRoute.Add(POISortingCriteriaEnum.DistanceToTrackOrRoute, DorsaTia.Properties.Resources.POISortingCriteria_DistanceToRoute);
                    alongRoute.Add(POISortingCriteriaEnum.DistanceToTrackOrRouteStart, DorsaTia.Properties.Resources.POISortingCriteria_DistanceToRouteStart);
                    alongRoute.Add(POISortingCriteriaEnum.DistanceToTrackOrRouteCenter, DorsaTia.Properties.Resources.POISortingCriteria_DistanceToRouteCenter);
                    alongRoute.Add(POISortingCriteriaEnum.DistanceToTrackOrRouteRouteEnd, DorsaTia.Properties.Resources.POISortingCriteria_DistanceToRouteEnd);
                }
                return alongRoute;
            }
        }
    }

    /// <summary>
    /// Map pushpin that carries its warning view model in Tag, so code that handles the pin can get
    /// the warning back from it.
    /// </summary>
    public class PushpinWarning : Pushpin
    {
        /// <summary>
        /// A null or empty templateName keeps the pushpin's default template.
        /// </summary>
        public PushpinWarning(Location location, WarningViewModel warning, string templateName)
        {
            this.Location = location;
            this.Tag = warning;

			if (!String.IsNullOrEmpty(templateName))
			{
				// FindResource looks up the key from the main window upward through the
				// application resources. If the key is missing, WPF throws instead of returning
				// null, and a resource of the wrong type fails at the cast.
				var template = (System.Windows.Controls.ControlTemplate)MainViewModel.GetMainWindow().FindResource(templateName);

				if(template is not null)
				{
					this.Template = template;
				}
			}
		}
    }

    /// <summary>
    /// A plain pair of an integer key and a display string, with both properties settable after
    /// construction.
    /// </summary>
    public class RefineRouteOption
    {
        public int Key { get; set; }
        public string Value { get; set; }

        public RefineRouteOption(int key, string value)
        {
            this.Key = key;
            this.Value = value;
        }
    }
}
