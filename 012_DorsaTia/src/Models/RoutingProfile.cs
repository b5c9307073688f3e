/*
 * Defines the fixed option lists that routing screens can offer, one static class per router or
 * mode, plus RoutingProfile, a flat record for one saved routing setup. Every list is a static
 * property that builds its collection on first read, stores it in a private static field and
 * returns that same instance on every later read, so all callers share it. Optimization and
 * travel-mode lists are ObservableDictionary maps from an enum value to text from the matching
 * GetDisplayText helper. Preference lists are ObservableCollections of RoutingPreference, each
 * pairing an enum value with a resource string. RoutingProfile holds its choices as plain ints,
 * strings and nullable values.
 */
using System.Collections.ObjectModel;

using DorsaTia.Controls;

namespace DorsaTia.Models
{
    /// <summary>
    /// Optimization choices for Valhalla routing are kept as two separate cached maps. The
    /// motorcycle map is a distinct instance, not the general one with an entry appended.
    /// </summary>
    public class RoutingOptimizationsValhalla
    {
        /// <summary>
        /// Backing cache for Items; it stays null until the first read of Items fills it.
        /// </summary>
        private static ObservableDictionary<RoutingOptimizationEnum, string> items;
        /// <summary>
        /// Backing cache for ItemsMotorcycle, filled independently of items, so each map resolves
        /// its own display texts.
        /// </summary>
        private static ObservableDictionary<RoutingOptimizationEnum, string> itemsMotorcycle;

        public static ObservableDictionary<RoutingOptimizationEnum, string> Items
        {
            get
            {
                // The null check is the only guard, so the map is built once and never rebuilt.
                // Display texts are resolved at that first access, and later reads keep those same
                // strings.
                if (items == null)
                {
                    items = new ObservableDictionary<RoutingOptimizationEnum, string>();
                    // Entries are added Time first, then Distance. The HERE map further down adds
                    // them in the opposite order and also adds Scenic.
                    items.Add(RoutingOptimizationEnum.Time, RoutingOptimization.GetDisplayText(RoutingOptimizationEnum.Time));
                    items.Add(RoutingOptimizationEnum.Distance, RoutingOptimization.GetDisplayText(RoutingOptimizationEnum.Distance));
                }

                // Returns the cached instance, so an entry a caller adds or removes is seen by
                // every later reader of Items.
                return items;
            }
        }

        /// <summary>
        /// The motorcycle list adds Allanex to the two common optimizations.
        /// </summary>
        public static ObservableDictionary<RoutingOptimizationEnum, string> ItemsMotorcycle
        {
            get
            {
                // Example: the first read finds itemsMotorcycle null and adds Time, Distance and
                // Allanex, giving three entries against two in Items. The second read skips this
                // block and returns the same three-entry map.
                if (itemsMotorcycle == null)
                {
                    itemsMotorcycle = new ObservableDictionary<RoutingOptimizationEnum, string>();
                    itemsMotorcycle.Add(RoutingOptimizationEnum.Time, RoutingOptimization.GetDisplayText(RoutingOptimizationEnum.Time));
                    itemsMotorcycle.Add(RoutingOptimizationEnum.Distance, RoutingOptimization.GetDisplayText(RoutingOptimizationEnum.Distance));
                    itemsMotorcycle.Add(RoutingOptimizationEnum.Allanex, RoutingOptimization.GetDisplayText(RoutingOptimizationEnum.Allanex));
                }

                return itemsMotorcycle;
            }
        }
    }

    /// <summary>
    /// Travel modes offered with Valhalla: four entries out of the wider TravelModeEnum handled by
    /// TravelMode.GetDisplayText.
    /// </summary>
    public class TravelModesValhalla
    {
        private static ObservableDictionary<TravelModeEnum, string> items;

        public static ObservableDictionary<TravelModeEnum, string> Items
        {
            get
            {
                if (items == null)
                {
                    items = new ObservableDictionary<TravelModeEnum, string>();
                    // Motorcycle is added first and Pedestrian last. Truck, Walking, Hiking and
                    // the other modes that TravelMode.GetDisplayText knows are left out of this
                    // list.
                    items.Add(TravelModeEnum.Motorcycle, TravelMode.GetDisplayText(TravelModeEnum.Motorcycle));
                    items.Add(TravelModeEnum.Car, TravelMode.GetDisplayText(TravelModeEnum.Car));
                    items.Add(TravelModeEnum.Bicycle, TravelMode.GetDisplayText(TravelModeEnum.Bicycle));
                    items.Add(TravelModeEnum.Pedestrian, TravelMode.GetDisplayText(TravelModeEnum.Pedestrian));
                }

                return items;
            }
        }
    }

    /// <summary>
    /// Windingness choices for Valhalla: Items holds the low, normal and high levels, and
    /// ItemsAllanex is a separate collection.
    /// </summary>
    public class RoutingPreferencesValhalla
    {
        /// <summary>
        /// Cache for Items. Its RoutingPreference objects are not shared with itemsAllanex or with
        /// the Azure lists, even where the values match.
        /// </summary>
        private static ObservableCollection<RoutingPreference> items;
        private static ObservableCollection<RoutingPreference> itemsAllanex;

        public static ObservableCollection<RoutingPreference> Items
        {
            get
            {
                if (items == null)
                {
                    // The collection initializer builds the three levels in ascending order, each
                    // paired with its own resource string, so position 0 is low and position 2 is
                    // high.
                    items = new ObservableCollection<RoutingPreference>()
                    {
                        new RoutingPreference(RoutingPreferenceEnum.WindingnessLow, Properties.Resources.Routing_PreferenceWindingnessLow),
                        new RoutingPreference(RoutingPreferenceEnum.WindingnessNormal, Properties.Resources.Routing_PreferenceWindingnessNormal),
                        new RoutingPreference(RoutingPreferenceEnum.WindingnessHigh, Properties.Resources.Routing_PreferenceWindingnessHigh)
                    };
                }

                return items;
            }
        }

        /// <summary>
        /// The Allanex variant offers only high windingness.
        /// </summary>
        public static ObservableCollection<RoutingPreference> ItemsAllanex
        {
            get
            {
                if (itemsAllanex == null)
                {
                    // Creates a new RoutingPreference for the high level rather than reusing the
                    // one inside items, so the two collections never share an element.
                    itemsAllanex = new ObservableCollection<RoutingPreference>()
                    {
                        new RoutingPreference(RoutingPreferenceEnum.WindingnessHigh, Properties.Resources.Routing_PreferenceWindingnessHigh)
                    };
                }

                return itemsAllanex;
            }
        }
    }

    /// <summary>
    /// Optimization choices for straight-line routing: the map is built with a single entry.
    /// </summary>
    public class RoutingOptimizationsAsTheCrowFlies
    {
        private static ObservableDictionary<RoutingOptimizationEnum, string> items;

        public static ObservableDictionary<RoutingOptimizationEnum, string> Items
        {
            get
            {
                if (items == null)
                {
                    // Distance is the only entry added. Time is absent, unlike in the Valhalla and
                    // HERE maps.
                    items = new ObservableDictionary<RoutingOptimizationEnum, string>();
                    items.Add(RoutingOptimizationEnum.Distance, RoutingOptimization.GetDisplayText(RoutingOptimizationEnum.Distance));
                }

                return items;
            }
        }
    }

    /// <summary>
    /// GraphHopper optimization choices use their own enum values, StandardGraphHopper and
    /// ScenicGraphHopper, instead of the shared Time or Distance values.
    /// </summary>
    public class RoutingOptimizationsListGraphHopper
    {
        private static ObservableDictionary<RoutingOptimizationEnum, string> items;

        public static ObservableDictionary<RoutingOptimizationEnum, string> Items
        {
            get
            {
                if (items == null)
                {
                    items = new ObservableDictionary<RoutingOptimizationEnum, string>();
                    items.Add(RoutingOptimizationEnum.StandardGraphHopper, RoutingOptimization.GetDisplayText(RoutingOptimizationEnum.StandardGraphHopper));
                    items.Add(RoutingOptimizationEnum.ScenicGraphHopper, RoutingOptimization.GetDisplayText(RoutingOptimizationEnum.ScenicGraphHopper));
                }

                return items;
            }
        }
    }

    /// <summary>
    /// Google optimization choices: three enum values distinct from those of the other routers,
    /// built and cached like the rest.
    /// </summary>
    public class RoutingOptimizationsListGoogle
    {
        private static ObservableDictionary<RoutingOptimizationEnum, string> items;

        public static ObservableDictionary<RoutingOptimizationEnum, string> Items
        {
            get
            {
                if (items == null)
                {
                    items = new ObservableDictionary<RoutingOptimizationEnum, string>();
                    items.Add(RoutingOptimizationEnum.TrafficUnawareGoogle, RoutingOptimization.GetDisplayText(RoutingOptimizationEnum.TrafficUnawareGoogle));
                    items.Add(RoutingOptimizationEnum.TrafficAwareGoogle, RoutingOptimization.GetDisplayText(RoutingOptimizationEnum.TrafficAwareGoogle));
                    items.Add(RoutingOptimizationEnum.TrafficAwareOptimalGoogle, RoutingOptimization.GetDisplayText(RoutingOptimizationEnum.TrafficAwareOptimalGoogle));
                }

                return items;
            }
        }
    }

    /// <summary>
    /// HERE optimization choices exist in two cached forms: Items with three entries and
    /// ItemsDefault with Time alone.
    /// </summary>
    public class RoutingOptimizationsListHERE
    {
        private static ObservableDictionary<RoutingOptimizationEnum, string> items;
        /// <summary>
        /// Backing cache for ItemsDefault, separate from items, so the Time entry there is a
        /// second, independently built one.
        /// </summary>
        private static ObservableDictionary<RoutingOptimizationEnum, string> itemsDefault;

        public static ObservableDictionary<RoutingOptimizationEnum, string> Items
        {
            get
            {
                if (items == null)
                {
                    // Unlike Valhalla's map, Distance is added before Time. Scenic is a third
                    // choice that appears in no other optimization map in this file.
                    items = new ObservableDictionary<RoutingOptimizationEnum, string>();
                    items.Add(RoutingOptimizationEnum.Distance, RoutingOptimization.GetDisplayText(RoutingOptimizationEnum.Distance));
                    items.Add(RoutingOptimizationEnum.Time, RoutingOptimization.GetDisplayText(RoutingOptimizationEnum.Time));
                    items.Add(RoutingOptimizationEnum.Scenic, RoutingOptimization.GetDisplayText(RoutingOptimizationEnum.Scenic));
                }

                return items;
            }
        }

        public static ObservableDictionary<RoutingOptimizationEnum, string> ItemsDefault
        {
            get
            {
                if (itemsDefault == null)
                {
                    // Only Time is added, so reading ItemsDefault yields a one-entry map whose key
                    // also appears in Items.
                    itemsDefault = new ObservableDictionary<RoutingOptimizationEnum, string>();
                    itemsDefault.Add(RoutingOptimizationEnum.Time, RoutingOptimization.GetDisplayText(RoutingOptimizationEnum.Time));
                }

                return itemsDefault;
            }
        }
    }

    /// <summary>
    /// Azure preference choices in three separate cached collections of one, one and three entries.
    /// </summary>
    public class RoutingPreferencesAzure
    {
        private static ObservableCollection<RoutingPreference> items;
        private static ObservableCollection<RoutingPreference> itemsAlternatives;
        private static ObservableCollection<RoutingPreference> itemsThrilling;

        public static ObservableCollection<RoutingPreference> Items
        {
            get
            {
                if (items == null)
                {
                    // Time_01 is paired with the Routing_PreferenceTime text here, whereas the
                    // straight-line list below pairs the same enum value with the fast text.
                    items = new ObservableCollection<RoutingPreference>()
                    {
                        new RoutingPreference(RoutingPreferenceEnum.Time_01, Properties.Resources.Routing_PreferenceTime)
                    };
                }

                return items;
            }
        }

        public static ObservableCollection<RoutingPreference> ItemsAlternatives
        {
            get
            {
                if (itemsAlternatives == null)
                {
                    // Holds only Manually, so this collection has a single entry.
                    itemsAlternatives = new ObservableCollection<RoutingPreference>()
                    {
                        new RoutingPreference(RoutingPreferenceEnum.Manually, Properties.Resources.Routing_PreferenceManual)
                    };
                }

                return itemsAlternatives;
            }
        }

        public static ObservableCollection<RoutingPreference> ItemsThrilling
        {
            get
            {
                if (itemsThrilling == null)
                {
                    // Same three windingness values and texts as RoutingPreferencesValhalla.Items,
                    // but built as separate objects in a separate collection.
                    itemsThrilling = new ObservableCollection<RoutingPreference>()
                    {
                        new RoutingPreference(RoutingPreferenceEnum.WindingnessLow, Properties.Resources.Routing_PreferenceWindingnessLow),
                        new RoutingPreference(RoutingPreferenceEnum.WindingnessNormal, Properties.Resources.Routing_PreferenceWindingnessNormal),
                        new RoutingPreference(RoutingPreferenceEnum.WindingnessHigh, Properties.Resources.Routing_PreferenceWindingnessHigh)
                    };
                }

                return itemsThrilling;
            }
        }
    }

    /// <summary>
    /// Preference choice for straight-line routing: a single cached entry.
    /// </summary>
    public class RoutingPreferencesAsTheCrowFlies
    {
        private static ObservableCollection<RoutingPreference> items;

        public static ObservableCollection<RoutingPreference> Items
        {
            get
            {
                if (items == null)
                {
                    // Time_01 here carries the Routing_PreferenceFast resource text instead of
                    // Routing_PreferenceTime. The same enum value therefore shows a different
                    // label than in the Azure, GraphHopper, Google and HERE lists.
                    items = new ObservableCollection<RoutingPreference>()
                    {
                        new RoutingPreference(RoutingPreferenceEnum.Time_01, Properties.Resources.Routing_PreferenceFast)
                    };
                }

                return items;
            }
        }
    }

    /// <summary>
    /// GraphHopper preferences: Items offers Time_01 only and ItemsScenic offers Curvy_04 only,
    /// each cached in its own field.
    /// </summary>
    public class RoutingPreferencesGraphHopper
    {
        private static ObservableCollection<RoutingPreference> items;
        private static ObservableCollection<RoutingPreference> itemsScenic;

        public static ObservableCollection<RoutingPreference> Items
        {
            get
            {
                if (items == null)
                {
                    items = new ObservableCollection<RoutingPreference>()
                    {
                        new RoutingPreference(RoutingPreferenceEnum.Time_01, Properties.Resources.Routing_PreferenceTime)
                    };
                }

                return items;
            }
        }

        public static ObservableCollection<RoutingPreference> ItemsScenic
        {
            get
            {
                if (itemsScenic == null)
                {
                    // Curvy_04 is labelled with Routing_PreferenceWinding, the same text used for
                    // it in the Google and HERE lists.
                    itemsScenic = new ObservableCollection<RoutingPreference>()
                    {
                        new RoutingPreference(RoutingPreferenceEnum.Curvy_04, Properties.Resources.Routing_PreferenceWinding)
                    };
                }

                return itemsScenic;
            }
        }
    }

    /// <summary>
    /// Google preferences: four entries in one cached collection.
    /// </summary>
    public class RoutingPreferencesGoogle
    {
        private static ObservableCollection<RoutingPreference> items;

        public static ObservableCollection<RoutingPreference> Items
        {
            get
            {
                if (items == null)
                {
                    // Order is Manually, Time_01, Balanced_03, Curvy_04. Fast_02 is left out,
                    // unlike in the HERE list.
                    items = new ObservableCollection<RoutingPreference>()
                    {
                        new RoutingPreference(RoutingPreferenceEnum.Manually, Properties.Resources.Routing_PreferenceManual),
                        new RoutingPreference(RoutingPreferenceEnum.Time_01, Properties.Resources.Routing_PreferenceTime),
                        new RoutingPreference(RoutingPreferenceEnum.Balanced_03, Properties.Resources.Routing_PreferenceBalanced),
                        new RoutingPreference(RoutingPreferenceEnum.Curvy_04, Properties.Resources.Routing_PreferenceWinding)
                    };
                }

                return items;
            }
        }
    }

    /// <summary>
    /// HERE preferences: a five-entry Items and a one-entry ItemsScenic, cached separately.
    /// </summary>
    public class RoutingPreferencesHere
    {
        private static ObservableCollection<RoutingPreference> items;
        private static ObservableCollection<RoutingPreference> itemsScenic;

        public static ObservableCollection<RoutingPreference> Items
        {
            get
            {
                if (items == null)
                {
                    // Holds Manually, Time_01, Fast_02, Balanced_03 and Curvy_04 in that order,
                    // the longest preference list in this file.
                    items = new ObservableCollection<RoutingPreference>()
                    {
                        new RoutingPreference(RoutingPreferenceEnum.Manually, Properties.Resources.Routing_PreferenceManual),
                        new RoutingPreference(RoutingPreferenceEnum.Time_01, Properties.Resources.Routing_PreferenceTime),
                        new RoutingPreference(RoutingPreferenceEnum.Fast_02, Properties.Resources.Routing_PreferenceFast),
                        new RoutingPreference(RoutingPreferenceEnum.Balanced_03, Properties.Resources.Routing_PreferenceBalanced),
                        new RoutingPreference(RoutingPreferenceEnum.Curvy_04, Properties.Resources.Routing_PreferenceWinding)
                    };
                }

                return items;
            }
        }

        public static ObservableCollection<RoutingPreference> ItemsScenic
        {
            get
            {
                if (itemsScenic == null)
                {
                    // Contains only Curvy_04, with the same value and text as GraphHopper's
                    // ItemsScenic but as a distinct collection and object.
                    itemsScenic = new ObservableCollection<RoutingPreference>()
                    {
                        new RoutingPreference(RoutingPreferenceEnum.Curvy_04, Properties.Resources.Routing_PreferenceWinding)
                    };
                }

                return itemsScenic;
            }
        }
    }

    /// <summary>
    /// Flat, settable record for one routing setup. It has no methods or validation, so any value
    /// can be stored, and keeping the fields consistent is up to the code that fills and reads
    /// them.
    /// </summary>
    public class RoutingProfile
    {
        /// <summary>
        /// GUID is stored as a string, so no format is enforced on it.
        /// </summary>
        public string GUID { get; set; }

        public string DisplayName { get; set; }

        /// <summary>
        /// There is one display-name property per culture, twelve in all from en_US to ro_RO, next
        /// to the culture-neutral DisplayName. Any of them may be left null.
        /// </summary>
        public string DisplayName_en_US { get; set; }

        public string DisplayName_en_GB { get; set; }

        public string DisplayName_fr_FR { get; set; }

        public string DisplayName_de_DE { get; set; }

        public string DisplayName_es_ES { get; set; }

        public string DisplayName_it_IT { get; set; }

        public string DisplayName_nl_NL { get; set; }

        public string DisplayName_pt_PT { get; set; }

        public string DisplayName_zh_CN { get; set; }

        public string DisplayName_ru_RU { get; set; }

        public string DisplayName_ja_JP { get; set; }

        public string DisplayName_ro_RO { get; set; }

        /// <summary>
        /// RoutingType, RoutingOptimizations, RoutingTravelMode and RoutingPreferenceEnum are plain
        /// ints rather than enum types, so a value with no matching enum member is kept as is.
        /// </summary>
        public int RoutingType { get; set; }

        public string Description { get; set; }

        public string Icon { get; set; }

        public int RoutingOptimizations { get; set; }

        /// <summary>
        /// The avoid settings and the distance unit are free strings; nothing here parses or checks
        /// them.
        /// </summary>
        public string RoutingAvoids { get; set; }

        public int RoutingTravelMode { get; set; }

        public string RoutingDistanceUnit { get; set; }

        /// <summary>
        /// Plain int with no unit or range check. HasUserDefinedAverageSpeed is a separate flag
        /// kept beside it.
        /// </summary>
        public int RoutingAverageDrivingSpeed { get; set; }

        /// <summary>
        /// Named like the RoutingPreferenceEnum type but holds an int.
        /// </summary>
        public int RoutingPreferenceEnum { get; set; }

        public bool IsSnapToRoadEnabled { get; set; }

        public bool IsProcessWarningsEnabled { get; set; }

        public bool IsCreateItineraryEnabled { get; set; }

        public bool HasUserDefinedAverageSpeed { get; set; }

        /// <summary>
        /// The last three properties are nullable, so null stays distinct from 0 or false.
        /// </summary>
        public int? SortingId { get; set; }

        public bool? IsRouterSpecificMapEnabled { get; set; }

        public int? MapMode { get; set; }
    }
}
