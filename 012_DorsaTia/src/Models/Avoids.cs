/*
 * Lists the routing avoid options as a dictionary that maps a comma-separated option string to its
 * localized display text. It is built once and shared through the static Items property. The
 * private constructor fills every entry, so callers can only reach the shared instance. A key must
 * match one of these strings exactly; the same words in a different order have no entry.
 */
using System.Collections.Generic;
using DorsaTia.Properties;

namespace DorsaTia.Models
{
    public class Avoids : Dictionary<string, string>
    {
        /// <summary>
        /// Holds the shared instance and stays null until Items is first read.
        /// </summary>
        static Avoids items;

        public static Avoids Items
        {
            get
            {
                // The dictionary is built on the first read, and every later read returns the same
                // object.
                if (items == null)
                {
                    items = new Avoids();
                }

                return items;
            }
        }

        private Avoids()
        {
            // Dictionary.Add throws on a repeated key, so each combination string may appear only
            // once.
            Add("", Properties.Resources.RoutingAvoidsAllowHighwaysFerriesTolls);
            Add("highways", Properties.Resources.RoutingAvoidsHighways);
            Add("tolls", Properties.Resources.RoutingAvoidsTolls);
            Add("ferry", Properties.Resources.RoutingAvoidsFerries);
            Add("highways,ferry", Properties.Resources.RoutingAvoidsHighwaysFerries);
            Add("highways,tolls", Properties.Resources.RoutingAvoidsHighwaysTolls);
            Add("highways,ferry,tolls", Properties.Resources.RoutingAvoidsHighwaysFerriesTolls);
            Add("ferry,tolls", Properties.Resources.RoutingAvoidsFerriesTolls);
            Add("minimizeHighways", Properties.Resources.RoutingAvoidsMinimizedHighways);
            Add("minimizeTolls", Properties.Resources.RoutingAvoidsMinimizedTolls);
            Add("minimizeHighways,minimizeTolls", Properties.Resources.RoutingAvoidsMinimizedHighwaysTolls);
            Add("minimizeHighways,minimizeTolls,ferry", Properties.Resources.RoutingAvoidsMinimizedHighwaysTollsAvoidFerries);
        }
    }
}
