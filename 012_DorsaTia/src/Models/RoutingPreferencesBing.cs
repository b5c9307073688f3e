/*
 * Offers the routing preference choices as two shared observable collections of RoutingPreference,
 * each built on its first read. Items serves regular routing and ItemsTruck serves truck routing.
 * The display text comes straight from the resources, and it is the same string
 * RoutingPreference.GetDisplayText returns for each of these values.
 */
using System.Collections.ObjectModel;
using DorsaTia.Properties;

namespace DorsaTia.Models
{
    public class RoutingPreferencesBing
    {
        /// <summary>
        /// Both fields stay null until the matching property is first read; after that every caller
        /// receives the same collection.
        /// </summary>
        static ObservableCollection<RoutingPreference> items = null;
        static ObservableCollection<RoutingPreference> itemsTruck = null;

        public static ObservableCollection<RoutingPreference> Items
        {
            get
            {
                if (items == null)
                {
                    // Offers five choices, Manually through Curvy_04; the Windingness levels that
                    // RoutingPreference knows about are not included.
                    items = new ObservableCollection<RoutingPreference>
                    {
                        new RoutingPreference(RoutingPreferenceEnum.Manually, Properties.Resources.Routing_PreferenceManual),
                        new RoutingPreference(RoutingPreferenceEnum.Time_01, Properties.Resources.Routing_PreferenceTime),
                        new RoutingPreference(RoutingPreferenceEnum.Fast_02, Properties.Resources.Routing_PreferenceFast),
                        new RoutingPreference(RoutingPreferenceEnum.Balanced_03, Properties.Resources.Routing_PreferenceBalanced),
                        new RoutingPreference(RoutingPreferenceEnum.Curvy_04, Properties.Resources.Routing_PreferenceWinding),
                    };
                }

                return items;
            }
        }

        public static ObservableCollection<RoutingPreference> ItemsTruck
        {
            get
            {
                if (itemsTruck == null)
                {
                    // Truck routing offers only Time_01, so this list has one item.
                    itemsTruck = new ObservableCollection<RoutingPreference>
                    {
                        new RoutingPreference(RoutingPreferenceEnum.Time_01, Properties.Resources.Routing_PreferenceTime),
                    };
                }

                return itemsTruck;
            }
        }
    }
}
