/*
 * Holds the editable settings of one routing profile (router type, travel mode, optimization,
 * preference, avoids, distance unit, average speed, icon, map options and per-language names) and
 * supplies the option lists a UI binds to. An instance is created fresh with a new GUID, loaded
 * from a stored RoutingProfile or a RoutingProfileV602 record, or produced by Clone and CopyTo.
 * The OnPropertyChanged override chains the choices together. A new RoutingType resets the travel
 * mode to the first mode that router lists, which resets the optimization, which in turn resets
 * the preference. Each list is chosen by switches on the earlier values. Several getters fill in a
 * default on first read (optimization, distance unit, speed, icon bitmap), so a read can change
 * stored fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Migrations;
using DorsaTia.Models;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// Properties marked JsonIgnore are derived lists or display texts and are left out of
    /// Newtonsoft.Json serialization; the rest make up the serialized profile.
    /// </summary>
    public class RoutingProfileViewModel : ViewModelBase
    {
        #region constructor

        /// <summary>
        /// A new profile starts with a fresh GUID and Car as its travel mode; RoutingType keeps its
        /// zero value until it is set.
        /// </summary>
        public RoutingProfileViewModel()
        {
            GUID = Guid.NewGuid().ToString();
            RoutingTravelMode = TravelModeEnum.Car;
        }

        public RoutingProfileViewModel(RoutingProfile routingProfile)
        {
            // Raised before the first assignment and cleared only after the RoutingType adjustment
            // below, so the whole load, including that adjustment, runs under it.
            IsPropertyChangedSuspended = true;

            GUID = routingProfile.GUID;
            SortingId = routingProfile.SortingId;
            DisplayName_en_GB = routingProfile.DisplayName_en_GB;
            DisplayName_en_US = routingProfile.DisplayName_en_US;
            DisplayName_fr_FR = routingProfile.DisplayName_fr_FR;
            DisplayName_de_DE = routingProfile.DisplayName_de_DE;
            DisplayName_es_ES = routingProfile.DisplayName_es_ES;
            DisplayName_it_IT = routingProfile.DisplayName_it_IT;
            DisplayName_nl_NL = routingProfile.DisplayName_nl_NL;
            DisplayName_pt_PT = routingProfile.DisplayName_pt_PT;
            DisplayName_zh_CN = routingProfile.DisplayName_zh_CN;
            DisplayName_ru_RU = routingProfile.DisplayName_ru_RU;
            DisplayName_ja_JP = routingProfile.DisplayName_ja_JP;
            DisplayName_ro_RO = routingProfile.DisplayName_ro_RO;
            // DisplayName is assigned only for the listed codes. Each one falls back to the
            // record's DisplayName when the localized name is null; an empty localized string is
            // kept, because ?? replaces only null. The code "en-EN" selects the en_GB name.
            switch (UiCulture.CurrentCulture.ISOCode)
            {
                case "en-US": DisplayName = DisplayName_en_US ?? routingProfile.DisplayName; break;
                case "en-EN": DisplayName = DisplayName_en_GB ?? routingProfile.DisplayName; break;
                case "de-DE": DisplayName = DisplayName_de_DE ?? routingProfile.DisplayName; break;
                case "it-IT": DisplayName = DisplayName_it_IT ?? routingProfile.DisplayName; break;
                case "fr-FR": DisplayName = DisplayName_fr_FR ?? routingProfile.DisplayName; break;
                case "es-ES": DisplayName = DisplayName_es_ES ?? routingProfile.DisplayName; break;
                case "nl-NL": DisplayName = DisplayName_nl_NL ?? routingProfile.DisplayName; break;
                case "pt-PT": DisplayName = DisplayName_pt_PT ?? routingProfile.DisplayName; break;
                case "zh-CN": DisplayName = DisplayName_zh_CN ?? routingProfile.DisplayName; break;
                case "ru-RU": DisplayName = DisplayName_ru_RU ?? routingProfile.DisplayName; break;
                case "ja-JP": DisplayName = DisplayName_ja_JP ?? routingProfile.DisplayName; break;
                case "ro-RO": DisplayName = DisplayName_ro_RO ?? routingProfile.DisplayName; break;
            }
            Description = routingProfile.Description;
            Icon = routingProfile.Icon;
            RoutingDistanceUnit = routingProfile.RoutingDistanceUnit;
            // Stored numbers are cast straight to the enums, which succeeds for any integer. Type
            // is assigned before travel mode, travel mode before optimizations, and optimizations
            // before preference. If the OnPropertyChanged chain resets a later setting, the stored
            // value assigned next overwrites it.
            RoutingType = (RoutingTypeEnum)routingProfile.RoutingType;
            RoutingTravelMode = (TravelModeEnum)routingProfile.RoutingTravelMode;
            RoutingOptimizations = (RoutingOptimizationEnum)routingProfile.RoutingOptimizations;
            RoutingPreferenceEnum = (RoutingPreferenceEnum)routingProfile.RoutingPreferenceEnum;
            // Reaches the avoids view model, which is created on first access with this profile as
            // its owner.
            RoutingAvoidsViewModel.SetValues(routingProfile.RoutingAvoids);
            RoutingAverageDrivingSpeed = routingProfile.RoutingAverageDrivingSpeed;
            IsSnapToRoadEnabled = routingProfile.IsSnapToRoadEnabled;
            IsProcessWarningsEnabled = routingProfile.IsProcessWarningsEnabled;
            IsCreateItineraryEnabled = routingProfile.IsCreateItineraryEnabled;
            // Missing values fall back to false and to the MapModeEnum member whose value is zero.
            IsRouterSpecificMapEnabled = routingProfile.IsRouterSpecificMapEnabled ?? false;
            MapMode = (MapModeEnum)(routingProfile.MapMode ?? 0);

            // Runs after travel mode, optimizations and preference have been loaded. Because it
            // goes through the RoutingType setter, any chain it triggers in OnPropertyChanged can
            // replace those values with the first Azure entries.
            if ((RoutingType == RoutingTypeEnum.Unknown) || //for backwards compatibility
                (RoutingType == RoutingTypeEnum.BingTruck)) //deprecated
                RoutingType = RoutingTypeEnum.Azure;

            IsPropertyChangedSuspended = false;
        }

        /// <summary>
        /// Unlike the constructor above, this one sets no suspension flag and reads travel mode and
        /// optimizations as enum names. It leaves SortingId, the per-language names, MapMode and
        /// IsRouterSpecificMapEnabled at their defaults.
        /// </summary>
        public RoutingProfileViewModel(RoutingProfileV602 routingProfileV602)
        {            
            GUID = routingProfileV602.GUID;
            RoutingType = (RoutingTypeEnum)routingProfileV602.RoutingType;
            // TryParse writes straight into the backing field, skipping the setter and its
            // notifications. A name that fails to parse leaves the enum's zero value there, and
            // None is then replaced by Car through the setter.
            Enum.TryParse(routingProfileV602.RoutingTravelMode, out routingTravelMode);
            if (RoutingTravelMode == TravelModeEnum.None)
                RoutingTravelMode = TravelModeEnum.Car;
            DisplayName = routingProfileV602.DisplayName;
            Description = routingProfileV602.Description;
            Icon = routingProfileV602.Icon;
            // Parsed into the field the same way; a None left here is replaced on the next read of
            // RoutingOptimizations by the first entry of OptimizationList.
            Enum.TryParse(routingProfileV602.RoutingOptimizations, out routingOptimizations);
            // An empty avoids string is skipped, leaving the avoids view model as it was created.
            if (!string.IsNullOrEmpty(routingProfileV602.RoutingAvoids))
                RoutingAvoidsViewModel.SetValues(routingProfileV602.RoutingAvoids);
            RoutingDistanceUnit = routingProfileV602.RoutingDistanceUnit;
            RoutingAverageDrivingSpeed = routingProfileV602.RoutingAverageDrivingSpeed;
            RoutingPreferenceEnum = (RoutingPreferenceEnum)routingProfileV602.RoutingPreferenceEnum;
            IsSnapToRoadEnabled = routingProfileV602.IsSnapToRoadEnabled;
            IsProcessWarningsEnabled = routingProfileV602.IsProcessWarningsEnabled;
            IsCreateItineraryEnabled = routingProfileV602.IsCreateItineraryEnabled;
        }

        #endregion

        #region properties

        private int? sortingId;
        public int? SortingId
        {
            get { return sortingId; }
            set { SetProperty(ref sortingId, value); }
        }

        /// <summary>
        /// Joins five display texts with " - "; a null part, such as a travel mode missing from the
        /// Bing list, leaves an empty slot between separators.
        /// </summary>
        public override string ToString()
        {
            return DisplayName + " - " + RoutingTravelModeDisplayText + " - " + RoutingPreferenceDisplayText + " - " + RoutingOptimizationsDisplayText + " - " + RoutingAvoidsDisplayText;
        }

        /// <summary>
        /// A None travel mode becomes Car, then the avoids are checked against the current router
        /// and mode.
        /// </summary>
        public void Validate()
        {
            try
            {
                if (RoutingTravelMode == TravelModeEnum.None)
                    RoutingTravelMode = TravelModeEnum.Car;
                RoutingAvoidsViewModel.Validate(RoutingType, RoutingTravelMode);
            }
            catch (Exception ex)
            {
                // Any exception is written to the trace under the "Error" category and swallowed,
                // so callers never see a failure.
                Trace.WriteLine(string.Format("RoutingProfileViewModel.Validate failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Drives the chain of dependent settings. Each OnPropertyChanged call made here re-enters
        /// this override with the new name, so one change of RoutingType walks down through travel
        /// mode, optimizations and preference in turn. Example: switching to Valhalla picks the
        /// first mode of TravelModesValhalla. If that mode is Motorcycle, OptimizationList becomes
        /// RoutingOptimizationsValhalla.ItemsMotorcycle, its first key becomes the optimization,
        /// and that optimization then selects the preference list.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == "RoutingType")
            {
                //refresh depedencies on RoutingType
                RoutingAvoidsViewModel.RoutingType = RoutingType;

                // The list is announced before its first entry is picked. An empty list yields the
                // zero value of TravelModeEnum; None is used only when the list itself is null.
                OnPropertyChanged("TravelModeList");
                this.RoutingTravelMode = TravelModeList?.FirstOrDefault().Key ?? TravelModeEnum.None;
                // Raised explicitly after the assignment so that the travel-mode branch below runs
                // for the newly picked mode.
                OnPropertyChanged("RoutingTravelMode");
                // Create-itinerary support follows the router.
                RefreshIsCreateItinerarySupported(RoutingType);
            }

            // The avoids are checked against the new router and mode before the optimization is
            // reset.
            if (propertyName == "RoutingTravelMode")
            {
                //refresh depedencies on RoutingTravelMode
                RoutingAvoidsViewModel.Validate(RoutingType, RoutingTravelMode);
                RoutingAvoidsViewModel.Refresh();

                // This notification re-enters the OptimizationList branch, which already picks the
                // first optimization; the next line picks it again.
                OnPropertyChanged("OptimizationList");
                this.RoutingOptimizations = OptimizationList?.FirstOrDefault().Key ?? RoutingOptimizationEnum.None;
                OnPropertyChanged("RoutingOptimizations");
            }

            // Also reached when OptimizationList is raised from elsewhere, so a list notification
            // alone resets the optimization and re-announces the preference list.
            if (propertyName == "OptimizationList")
            {
                this.RoutingOptimizations = OptimizationList?.FirstOrDefault().Key ?? RoutingOptimizationEnum.None;
                OnPropertyChanged("RoutingPreferenceList");
            }

            if (propertyName == "RoutingOptimizations")
            {
                OnPropertyChanged("RoutingPreferenceList");
                // The null-conditional on the first element means an empty or null preference list
                // gives Unknown.
                this.RoutingPreferenceEnum = RoutingPreferenceList?.FirstOrDefault()?.Preference ?? RoutingPreferenceEnum.Unknown;
                OnPropertyChanged("RoutingPreferenceEnum");
            }

            // Every other change may affect the name, icon or unit check, so IsValidateSuccess is
            // re-announced; the guard stops it from re-announcing itself without end.
            if (propertyName != nameof(IsValidateSuccess))
                OnPropertyChanged(nameof(IsValidateSuccess));

            // The base handler runs only after every dependent notification above has been raised.
            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Only Unknown, Bing and BingTruck support itineraries; every other router sets false.
        /// </summary>
        private void RefreshIsCreateItinerarySupported(RoutingTypeEnum routingType)
        {
            switch (routingType)
            {
                case RoutingTypeEnum.Unknown:
                case RoutingTypeEnum.Bing:
                case RoutingTypeEnum.BingTruck:
                    IsCreateItinerarySupported = true;
                    break;
                default:
                    IsCreateItinerarySupported = false;
                    break;
            }
        }

        /// <summary>
        /// Reading RoutingDistanceUnit fills an empty unit with the first DistanceUnitList key, so
        /// that part of the check fails only if that key is itself empty.
        /// </summary>
        public bool IsValidateSuccess
        {
            get { return !string.IsNullOrEmpty(DisplayName) && !string.IsNullOrEmpty(Icon) && !string.IsNullOrEmpty(RoutingDistanceUnit); }
        }

        private ObservableCollection<KeyValuePair<RoutingTypeEnum, string>> routingTypesList;
        [Newtonsoft.Json.JsonIgnore]
        public ObservableCollection<KeyValuePair<RoutingTypeEnum, string>> RoutingTypesList
        {
            get
            {
                // Built once per instance by copying RoutingTypes.Items into a new collection;
                // later reads return that same collection.
                if (routingTypesList == null)
                {
                    routingTypesList = new ObservableCollection<KeyValuePair<RoutingTypeEnum, string>>();
                    foreach (var item in RoutingTypes.Items)
                        routingTypesList.Add(new KeyValuePair<RoutingTypeEnum, string>(item.Key, item.Value));
                }
                return routingTypesList;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public ObservableDictionary<RoutingOptimizationEnum, string> OptimizationList
        {
            get
            {
                // Any router type not listed, including Unknown, throws NotSupportedException, as
                // does the RoutingOptimizations getter when it needs a default.
                switch (RoutingType)
                {
                    case RoutingTypeEnum.Bing: return RoutingOptimizationsListBing.Items;
                    case RoutingTypeEnum.BingTruck: return RoutingOptimizationsListBing.ItemsTruck;
                    case RoutingTypeEnum.Azure: return RoutingOptimizationsListAzure.Items;
                    // For HERE, Bus, Car and Motorcycle share one list, and every other travel
                    // mode gets ItemsDefault.
                    case RoutingTypeEnum.Here:
                        switch (RoutingTravelMode)
                        {
                            case TravelModeEnum.Bus:
                            case TravelModeEnum.Car:
                            case TravelModeEnum.Motorcycle:
                                return RoutingOptimizationsListHERE.Items;
                            default:
                                return RoutingOptimizationsListHERE.ItemsDefault;
                        }
                    case RoutingTypeEnum.Google: return RoutingOptimizationsListGoogle.Items;
                    case RoutingTypeEnum.GraphHopper: return RoutingOptimizationsListGraphHopper.Items;
                    case RoutingTypeEnum.AsTheCrowFlies: return RoutingOptimizationsAsTheCrowFlies.Items;
                    // For Valhalla, only Motorcycle has its own list.
                    case RoutingTypeEnum.Valhalla:
                        switch (RoutingTravelMode)
                        {
                            default:
                                return RoutingOptimizationsValhalla.Items;
                            case TravelModeEnum.Motorcycle:
                                return RoutingOptimizationsValhalla.ItemsMotorcycle;
                        }
                    default: throw new NotSupportedException(RoutingType.ToString());
                }
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public ObservableDictionary<TravelModeEnum, string> TravelModeList
        {
            get
            {
                // Uses the same router switch as OptimizationList, without travel-mode cases;
                // unlisted types throw.
                switch (RoutingType)
                {
                    case RoutingTypeEnum.Bing: return TravelModesBing.Items;
                    case RoutingTypeEnum.BingTruck: return TravelModesBing.ItemsTruck;
                    case RoutingTypeEnum.Azure: return TravelModesAzure.Items;
                    case RoutingTypeEnum.Here: return TravelModesHere.Items;
                    case RoutingTypeEnum.Google: return TravelModesGoogle.Items;
                    case RoutingTypeEnum.GraphHopper: return TravelModesGraphHopper.Items;
                    case RoutingTypeEnum.AsTheCrowFlies: return TravelModesAsTheCrowFlies.Items;
                    case RoutingTypeEnum.Valhalla: return TravelModesValhalla.Items;
                    default: throw new NotSupportedException(string.Format("RoutingType not suppored: {0}", RoutingType));
                }
            }
        }

        private ObservableDictionary<string, string> distanceUnitList;
        [Newtonsoft.Json.JsonIgnore]
        public ObservableDictionary<string, string> DistanceUnitList
        {
            get
            {
                // Filled once from DistanceUnits.Items; RoutingDistanceUnit takes its first key as
                // the default unit.
                if (distanceUnitList == null)
                {
                    distanceUnitList = new ObservableDictionary<string, string>();
                    foreach (var item in Models.DistanceUnits.Items)
                    {
                        distanceUnitList.Add(item.Key, item.Value);
                    }
                }
                return distanceUnitList;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public ObservableDictionary<int, string> AverageSpeedList
        {
            get
            {
                // Chosen on every read from the application-wide unit setting: the miles list only
                // when that setting equals Miles, otherwise kilometres.
                if (Properties.Settings.Default.CurrentDistanceUnit == (int)DistanceUnitEnum.Miles)
                    return AverageSpeed.ItemsMiles;
                else
                    return AverageSpeed.ItemsKilometres;
            }
        }

        private Dictionary<MapModeEnum, string> mapModes;
        [Newtonsoft.Json.JsonIgnore]
        public Dictionary<MapModeEnum, string> MapModes
        {
            get
            {
                // Built once from the main view model's map modes, so MainViewModel.Current must
                // exist on first read; a repeated MapModeEnum would make Dictionary.Add throw.
                if (mapModes == null)
                {
                    mapModes = new Dictionary<MapModeEnum, string>();
                    foreach (var item in MainViewModel.Current.MapModesViewModel.Modes)
                    {
                        mapModes.Add(item.MapModeEnum, item.DisplayName);
                    }
                }
                return mapModes;
            }
        }

        private MapModeEnum mapMode;
        public MapModeEnum MapMode
        {
            get { return mapMode; }
            set { SetProperty(ref mapMode, value); }
        }

        private bool isRouterSpecificMapEnabled;
        public bool IsRouterSpecificMapEnabled
        {
            get { return isRouterSpecificMapEnabled; }
            set { SetProperty(ref isRouterSpecificMapEnabled, value); }
        }

        [Newtonsoft.Json.JsonIgnore]
        public ObservableCollection<RoutingPreference> RoutingPreferenceList
        {
            get
            {
                // The preference list depends on both the router and the current optimization.
                // Example: Azure with Thrilling or ThrillingIgnoreTraffic gives ItemsThrilling,
                // either Alternatives value gives ItemsAlternatives, and anything else gives
                // Items.
                switch (RoutingType)
                {
                    case RoutingTypeEnum.Bing: return RoutingPreferencesBing.Items;
                    case RoutingTypeEnum.BingTruck: return RoutingPreferencesBing.ItemsTruck;
                    case RoutingTypeEnum.Here:
                        if (RoutingOptimizations == RoutingOptimizationEnum.Scenic)
                            return RoutingPreferencesHere.ItemsScenic;
                        else
                            return RoutingPreferencesHere.Items;
                    case RoutingTypeEnum.Azure:
                        if (RoutingOptimizations == RoutingOptimizationEnum.Thrilling || RoutingOptimizations == RoutingOptimizationEnum.ThrillingIgnoreTraffic)
                            return RoutingPreferencesAzure.ItemsThrilling;
                        else if (RoutingOptimizations == RoutingOptimizationEnum.Alternatives || RoutingOptimizations == RoutingOptimizationEnum.AlternativesIgnoreTraffic)
                            return RoutingPreferencesAzure.ItemsAlternatives;
                        else
                            return RoutingPreferencesAzure.Items;
                    case RoutingTypeEnum.Google: return RoutingPreferencesGoogle.Items;
                    case RoutingTypeEnum.GraphHopper:
                        if (RoutingOptimizations == RoutingOptimizationEnum.ScenicGraphHopper)
                            return RoutingPreferencesGraphHopper.ItemsScenic;
                        else
                            return RoutingPreferencesGraphHopper.Items;
                    // AsTheCrowFlies uses the GraphHopper preference list.
                    case RoutingTypeEnum.AsTheCrowFlies: return RoutingPreferencesGraphHopper.Items;
                    case RoutingTypeEnum.Valhalla:
                        if (RoutingOptimizations == RoutingOptimizationEnum.Allanex)
                            return RoutingPreferencesValhalla.ItemsAllanex;
                        else
                            return RoutingPreferencesValhalla.Items;
                    default: throw new NotSupportedException(string.Format("RoutingType not supported: {0}", RoutingType));
                }
            }
        }

        private string guid;
        public string GUID
        {
            get { return guid; }
            set { SetProperty(ref guid, value); }
        }

        private string displayName;
        public string DisplayName
        {
            get { return displayName; }
            set { SetProperty(ref displayName, value); }
        }

        private string displayName_en_GB;
        public string DisplayName_en_GB
        {
            get { return displayName_en_GB; }
            set { SetProperty(ref displayName_en_GB, value); }
        }

        private string displayName_en_US;
        public string DisplayName_en_US
        {
            get { return displayName_en_US; }
            set { SetProperty(ref displayName_en_US, value); }
        }

        private string displayName_fr_FR;
        public string DisplayName_fr_FR
        {
            get { return displayName_fr_FR; }
            set { SetProperty(ref displayName_fr_FR, value); }
        }

        private string displayName_de_DE;
        public string DisplayName_de_DE
        {
            get { return displayName_de_DE; }
            set { SetProperty(ref displayName_de_DE, value); }
        }

        private string displayName_es_ES;
        public string DisplayName_es_ES
        {
            get { return displayName_es_ES; }
            set { SetProperty(ref displayName_es_ES, value); }
        }

        private string displayName_it_IT;
        public string DisplayName_it_IT
        {
            get { return displayName_it_IT; }
            set { SetProperty(ref displayName_it_IT, value); }
        }

        private string displayName_nl_NL;
        public string DisplayName_nl_NL
        {
            get { return displayName_nl_NL; }
            set { SetProperty(ref displayName_nl_NL, value); }
        }

        private string displayName_pt_PT;
        public string DisplayName_pt_PT
        {
            get { return displayName_pt_PT; }
            set { SetProperty(ref displayName_pt_PT, value); }
        }

        private string displayName_zh_CN;
        public string DisplayName_zh_CN
        {
            get { return displayName_zh_CN; }
            set { SetProperty(ref displayName_zh_CN, value); }
        }

        private string displayName_ru_RU;
        public string DisplayName_ru_RU
        {
            get { return displayName_ru_RU; }
            set { SetProperty(ref displayName_ru_RU, value); }
        }

        private string displayName_ja_JP;
        public string DisplayName_ja_JP
        {
            get { return displayName_ja_JP; }
            set { SetProperty(ref displayName_ja_JP, value); }
        }

        private string displayName_ro_RO;
        public string DisplayName_ro_RO
        {
            get { return displayName_ro_RO; }
            set { SetProperty(ref displayName_ro_RO, value); }
        }

        private RoutingTypeEnum routingType;
        public RoutingTypeEnum RoutingType
        {
            get { return routingType; }
            set
            {
                // RoutingTypeDisplayText is re-announced after the value is stored; the router
                // chain itself runs from OnPropertyChanged.
                SetProperty(ref routingType, value);
                OnPropertyChanged("RoutingTypeDisplayText");
            }
        }

        public string RoutingTypeDisplayText
        {
            get
            {
                // Unlisted types, including Unknown, show as an empty string.
                switch (RoutingType)
                {
                    case RoutingTypeEnum.Bing: return "Bing Maps";
                    case RoutingTypeEnum.BingTruck: return "Bing Maps (Extended)";
                    case RoutingTypeEnum.Azure: return "Azure Maps";
                    case RoutingTypeEnum.Here: return "HERE Maps";
                    case RoutingTypeEnum.Google: return "Google Maps";
                    case RoutingTypeEnum.GraphHopper: return "GraphHopper Maps";
                    case RoutingTypeEnum.AsTheCrowFlies: return Properties.Resources.Text_AsTheCrowFlies;
                    case RoutingTypeEnum.Valhalla: return Properties.Resources.Text_OfflineRouting;
                    default: return "";
                }
            }
        }

        private string description;
        public string Description
        {
            get { return description; }
            set { SetProperty(ref description, value); }
        }

        private string icon;
        public string Icon
        {
            get { return icon; }
            set
            {
                // Only the file name is kept, so "icons\truck.png" becomes "truck.png"; empty
                // input stores null.
                if (string.IsNullOrEmpty(value))
                    SetProperty(ref icon, null);
                else
                    SetProperty(ref icon, Path.GetFileName(value)); //only store the filename
                // Dropping the cached bitmap makes the next IconSource read load the new file.
                iconSource = null;
                OnPropertyChanged("IconPath");
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string IconPath
        {
            get
            {
                if (string.IsNullOrEmpty(Icon)) return null;

                // Rebuilt on every read from the routing-profiles icon folder; null when no icon
                // is set.
                return Path.Combine(PathHelper.GetRoutingProfilesIconFolder(), Path.GetFileName(Icon));
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                    Icon = null;
                else
                    Icon = Path.GetFileName(value); //only store the filename
                // IconSource is announced here and not in the Icon setter, so setting the path
                // this way also refreshes the bitmap binding.
                OnPropertyChanged("IconSource");
            }
        }

        /// <summary>
        /// The bitmap is loaded on first read and cached in iconSource until Icon is assigned
        /// again.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        private BitmapSource iconSource;
        public BitmapSource IconSource
        {
            get
            {
                // If IconHelper returns null, loading is tried again on each read.
                if (iconSource == null)
                    iconSource = IconHelper.GetIconSource(IconPath);
                return iconSource;
            }
        }

        private RoutingOptimizationEnum routingOptimizations;
        public RoutingOptimizationEnum RoutingOptimizations
        {
            get
            {
                // A None value is replaced on read by the first key of OptimizationList and stored
                // without a notification. This throws when the router is unsupported or the list
                // is empty.
                if (routingOptimizations == RoutingOptimizationEnum.None) //backward compatibility
                    routingOptimizations = OptimizationList.First().Key;
                return routingOptimizations;
            }
            set
            {
                SetProperty(ref routingOptimizations, value);
                // Both display texts depend on the optimization.
                OnPropertyChanged("RoutingOptimizationsDisplayText");
                OnPropertyChanged("RoutingOptimizationsFullDisplayText");
            }
        }

        /// <summary>
        /// Return the DisplayText for the Optimization without ignoretraffic&closures
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string RoutingOptimizationsDisplayText
        {
            // Removes the ignore-traffic resource text together with its leading space wherever it
            // occurs; texts without it are returned unchanged.
            get { return RoutingOptimization.GetDisplayText(RoutingOptimizations).Replace(" " + Properties.Resources.Text_IgnoreTrafficAndClosures, ""); }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string RoutingOptimizationsFullDisplayText
        {
            get { return RoutingOptimization.GetDisplayText(RoutingOptimizations); }
        }

        private RoutingAvoidsViewModel routingAvoidsViewModel;
        [Newtonsoft.Json.JsonIgnore]
        public RoutingAvoidsViewModel RoutingAvoidsViewModel
        {
            get
            {
                // Created on first use with this profile as owner and kept for the profile's
                // lifetime; constructors and setters reach the avoids only through this getter.
                if (routingAvoidsViewModel == null)
                    routingAvoidsViewModel = new RoutingAvoidsViewModel(this);
                return routingAvoidsViewModel;
            }
        }

        /// <summary>
        /// Returns a concatenation of the properties returning true
        /// </summary>
        public string RoutingAvoids
        {
            // The string form is produced by the avoids view model on each read.
            get { return RoutingAvoidsViewModel.GetValues(); }
            set
            {
                // Parsing happens in the avoids view model; RoutingAvoids is then announced
                // explicitly.
                RoutingAvoidsViewModel.SetValues(value);
                OnPropertyChanged("RoutingAvoids");
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string RoutingAvoidsDisplayText
        {
            get
            {
                return RoutingAvoidsViewModel.GetDisplayText();
            }
        }

        private TravelModeEnum routingTravelMode;
        public TravelModeEnum RoutingTravelMode
        {
            get { return routingTravelMode; }
            set
            {
                SetProperty(ref routingTravelMode, value);
                OnPropertyChanged("RoutingTravelModeDisplayText");
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string RoutingTravelModeDisplayText
        {
            get
            {
                // Looked up in TravelModesBing.Items whatever the RoutingType, so a mode absent
                // from that list shows as null.
                if (!TravelModesBing.Items.Any(o => o.Key == RoutingTravelMode))
                    return null;
                else
                    return TravelModesBing.Items.First(o => o.Key == RoutingTravelMode).Value;
            }
        }

        /// <summary>
        /// An empty unit is replaced on read by the Key of the first
        /// DistanceUnitList entry.
        /// </summary>
        private string routingDistanceUnit;
        public string RoutingDistanceUnit
        {
            get
            {
                // The default is written into the field without a change notification.
                if (routingDistanceUnit.IsNullOrEmpty())
                    routingDistanceUnit = DistanceUnitList.First().Key;
                return routingDistanceUnit;
            }
            set
            {
                SetProperty(ref routingDistanceUnit, value);
                OnPropertyChanged("RoutingDistanceUnitDisplayText");
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string RoutingDistanceUnitDisplayText
        {
            get
            {
                // Null when the unit is not among DistanceUnits.Items.
                if (!Models.DistanceUnits.Items.Any(o => o.Key == RoutingDistanceUnit))
                    return null;
                else
                    return Models.DistanceUnits.Items.First(o => o.Key == RoutingDistanceUnit).Value;
            }
        }

        private int? routingAverageDrivingSpeed;
        public int? RoutingAverageDrivingSpeed
        {
            get
            {
                // An unset speed becomes 50 on first read, so this getter never returns null.
                // HasUserDefinedAverageSpeed reads through here: an unset speed gives 50 and so
                // true, while 0 or -5 gives false.
                if (!routingAverageDrivingSpeed.HasValue)
                    routingAverageDrivingSpeed = 50;
                return routingAverageDrivingSpeed;
            }
            set
            {
                SetProperty(ref routingAverageDrivingSpeed, value);
                OnPropertyChanged("RoutingAverageDrivingSpeedDisplayText");
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string RoutingAverageDrivingSpeedDisplayText
        {
            get
            {
                // Kilometre texts are used only when the unit setting equals Kilometres, otherwise
                // miles. A speed not listed gives null, and a listed one with a null text gives an
                // empty string.
                if (Properties.Settings.Default.CurrentDistanceUnit == (int)DistanceUnitEnum.Kilometres)
                {
                    if (!Models.AverageSpeed.ItemsKilometres.Any(o => o.Key == RoutingAverageDrivingSpeed))
                        return null;
                    else
                        return Models.AverageSpeed.ItemsKilometres.First(o => o.Key == RoutingAverageDrivingSpeed).Value ?? "";
                }
                else //Miles/Hours as default
                {
                    if (!Models.AverageSpeed.ItemsMiles.Any(o => o.Key == RoutingAverageDrivingSpeed))
                        return null;
                    else
                        return Models.AverageSpeed.ItemsMiles.First(o => o.Key == RoutingAverageDrivingSpeed).Value ?? "";
                }
            }
        }

        private RoutingPreferenceEnum routingPreferenceEnum;
        public RoutingPreferenceEnum RoutingPreferenceEnum
        {
            get { return routingPreferenceEnum; }
            set
            {
                SetProperty(ref routingPreferenceEnum, value);
                OnPropertyChanged("RoutingPreferenceDisplayText");
            }
        }

        private bool isSnapToRoadEnabled;
        public bool IsSnapToRoadEnabled
        {
            get { return isSnapToRoadEnabled; }
            set { SetProperty(ref isSnapToRoadEnabled, value); }
        }

        private bool isProcessWarningsEnabled;
        public bool IsProcessWarningsEnabled
        {
            get { return isProcessWarningsEnabled; }
            set { SetProperty(ref isProcessWarningsEnabled, value); }
        }

        /// <summary>
        /// Never serialized; set from RoutingType by RefreshIsCreateItinerarySupported during the
        /// RoutingType chain.
        /// </summary>
        private bool isCreateItinerarySupported = false;
        [Newtonsoft.Json.JsonIgnore]
        public bool IsCreateItinerarySupported
        {
            get { return isCreateItinerarySupported; }
            set { SetProperty(ref isCreateItinerarySupported, value); }
        }

        private bool isCreateItineraryEnabled;
        public bool IsCreateItineraryEnabled
        {
            get { return isCreateItineraryEnabled; }
            set { SetProperty(ref isCreateItineraryEnabled, value); }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string RoutingPreferenceDisplayText
        {
            get { return RoutingPreference.GetDisplayText(RoutingPreferenceEnum); }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string Filename
        {
            get
            {
                // Example: GUID "a1" gives "a1.json"; no GUID gives null.
                if (!string.IsNullOrEmpty(GUID))
                    return GUID + ".json";
                else
                    return null;
            }
        }

        #endregion

        #region methods
        /// <summary>
        /// Returns a new RoutingProfileViewModel holding a copy of all values of this instance
        /// </summary>
        public RoutingProfileViewModel Clone()
        {
            // The parameterless constructor's new GUID is overwritten by CopyTo, so the clone
            // keeps this profile's GUID and file name.
            RoutingProfileViewModel routingProfile = new RoutingProfileViewModel();
            this.CopyTo(routingProfile);
            return routingProfile;
        }

        /// <summary>
        /// Copy all values from this instance into other RoutingProfileViewModel
        /// </summary>
        public void CopyTo(RoutingProfileViewModel other)
        {
            // SortingId and the per-language DisplayName_* values are not copied.
            other.GUID = this.GUID;
            other.Icon = this.Icon;
            // RoutingType goes through its setter, so the other instance's chain may reset travel
            // mode, optimizations and preference; the assignments below then write the source
            // values back.
            other.RoutingType = this.RoutingType;
            other.DisplayName = this.DisplayName;
            other.Description = this.Description;
            // These five values are written into backing fields, bypassing setters and the
            // OnPropertyChanged chain, so the other instance raises no notifications for them.
            // Reading them from this instance runs its getters, which may fill defaults into this
            // instance first.
            other.routingOptimizations = this.RoutingOptimizations;
            other.routingDistanceUnit = this.RoutingDistanceUnit;
            other.routingAverageDrivingSpeed = this.RoutingAverageDrivingSpeed;
            other.routingTravelMode = this.RoutingTravelMode;
            other.routingPreferenceEnum = this.RoutingPreferenceEnum;
            // Avoids are copied as their string form and parsed into the other instance's avoids
            // view model.
            other.RoutingAvoids = this.RoutingAvoids;
            other.IsSnapToRoadEnabled = this.IsSnapToRoadEnabled;
            other.IsProcessWarningsEnabled = this.IsProcessWarningsEnabled;
            other.IsCreateItineraryEnabled = this.IsCreateItineraryEnabled;
            other.IsRouterSpecificMapEnabled = this.IsRouterSpecificMapEnabled;
            other.MapMode = this.MapMode;
        }

        /// <summary>
        /// Returns true when RoutingAverageDrivingSpeed has a value greater than zero
        /// </summary>
        public bool HasUserDefinedAverageSpeed => RoutingAverageDrivingSpeed.HasValue == true ? (RoutingAverageDrivingSpeed.Value > 0 ? true : false) : false;
        #endregion
    }
}
