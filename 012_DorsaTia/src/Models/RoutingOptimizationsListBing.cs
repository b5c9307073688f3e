/*
 * Supplies two shared observable dictionaries of route optimization choices with their display
 * text, each filled on its first read. Items serves regular routing with four choices. ItemsTruck
 * serves truck routing with the two time-based choices. The labels come from
 * RoutingOptimization.GetDisplayText when a list is built, and a list is not rebuilt after that.
 */
using DorsaTia.Properties;

namespace DorsaTia.Models
{
    public class RoutingOptimizationsListBing
    {
        /// <summary>
        /// Both fields stay null until the matching property is read.
        /// </summary>
        static ObservableDictionary<RoutingOptimizationEnum, string> items = null;
        static ObservableDictionary<RoutingOptimizationEnum, string> itemsTruck = null;

        public static ObservableDictionary<RoutingOptimizationEnum, string> Items
        {
            get
            {
                // The list is built only once and the same object is handed out after that, so a
                // change one caller makes to it is visible to every other reader.
                if (items == null)
                {
                    items = new ObservableDictionary<RoutingOptimizationEnum, string>();
                    items.Add(RoutingOptimizationEnum.Distance, RoutingOptimization.GetDisplayText(RoutingOptimizationEnum.Distance));
                    items.Add(RoutingOptimizationEnum.Time, RoutingOptimization.GetDisplayText(RoutingOptimizationEnum.Time));
                    items.Add(RoutingOptimizationEnum.TimeWithTraffic, RoutingOptimization.GetDisplayText(RoutingOptimizationEnum.TimeWithTraffic));
                    items.Add(RoutingOptimizationEnum.TimeAvoidClosure, RoutingOptimization.GetDisplayText(RoutingOptimizationEnum.TimeAvoidClosure));
                }

                return items;
            }
        }

        public static ObservableDictionary<RoutingOptimizationEnum, string> ItemsTruck
        {
            get
            {
                // Distance and TimeAvoidClosure are left out, so a truck list offers only Time and
                // TimeWithTraffic.
                if (itemsTruck == null)
                {
                    itemsTruck = new ObservableDictionary<RoutingOptimizationEnum, string>();
                    itemsTruck.Add(RoutingOptimizationEnum.Time, RoutingOptimization.GetDisplayText(RoutingOptimizationEnum.Time));
                    itemsTruck.Add(RoutingOptimizationEnum.TimeWithTraffic, RoutingOptimization.GetDisplayText(RoutingOptimizationEnum.TimeWithTraffic));
                }

                return itemsTruck;
            }
        }
    }
}
