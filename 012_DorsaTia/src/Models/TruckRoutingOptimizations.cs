/*
 * Offers the routing optimization choices as one shared dictionary that maps a key to its display
 * text, built on the first access to Items.
 */
using System.Collections.Generic;
using DorsaTia.Properties;

namespace DorsaTia.Models
{
    public class TruckRoutingOptimizations : Dictionary<string, string>
    {
        private static TruckRoutingOptimizations items;
        public static TruckRoutingOptimizations Items
        { 
            get 
            { 
                if (items == null) 
                {
                    items = new TruckRoutingOptimizations();                                                                                           
                }
                return items;
            }
        }

        /// <summary>
        /// The constructor is private, so Items is the only way to get an instance. Add throws on a
        /// repeated key.
        /// </summary>
        private TruckRoutingOptimizations()
        {
            Add("time", Resources.RoutingOptimizeTime);
            Add("timeWithTraffic", Resources.RoutingOptimizeTimeWithTraffic);
        }
    }
}
