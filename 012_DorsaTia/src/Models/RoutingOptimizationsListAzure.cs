/*
 * Provides the fixed set of routing optimizations offered for one routing service, as a static,
 * lazily built dictionary from enum value to display text. Entries are added in the order listed:
 * five base choices followed by their five IgnoreTraffic counterparts.
 */
namespace DorsaTia.Models
{
    /// <summary>
    /// Contains the list of Routing optimizations that can be consumed.
    /// </summary>
    public class RoutingOptimizationsListAzure
    {
        private static ObservableDictionary<RoutingOptimizationEnum, string> items;

        public static ObservableDictionary<RoutingOptimizationEnum,string> Items
        {
            get
            {
                // Built on first read and cached for the life of the process. The texts are looked
                // up only once, so a later UI culture change is not reflected in the stored
                // strings.
                if (items == null)
                {
                    items = new ObservableDictionary<RoutingOptimizationEnum,string>();

                    items.Add(RoutingOptimizationEnum.Eco, RoutingOptimization.GetDisplayText(RoutingOptimizationEnum.Eco));
                    items.Add(RoutingOptimizationEnum.Fastest, RoutingOptimization.GetDisplayText(RoutingOptimizationEnum.Fastest));
                    items.Add(RoutingOptimizationEnum.Shortest, RoutingOptimization.GetDisplayText(RoutingOptimizationEnum.Shortest));
                    items.Add(RoutingOptimizationEnum.Thrilling, RoutingOptimization.GetDisplayText(RoutingOptimizationEnum.Thrilling));
                    items.Add(RoutingOptimizationEnum.Alternatives, RoutingOptimization.GetDisplayText(RoutingOptimizationEnum.Alternatives));
                    // These five texts come from the concatenation in GetDisplayText rather than
                    // from a single resource each.
                    items.Add(RoutingOptimizationEnum.EcoIgnoreTraffic, RoutingOptimization.GetDisplayText(RoutingOptimizationEnum.EcoIgnoreTraffic));
                    items.Add(RoutingOptimizationEnum.FastestIgnoreTraffic, RoutingOptimization.GetDisplayText(RoutingOptimizationEnum.FastestIgnoreTraffic));
                    items.Add(RoutingOptimizationEnum.ShortestIgnoreTraffic, RoutingOptimization.GetDisplayText(RoutingOptimizationEnum.ShortestIgnoreTraffic));
                    items.Add(RoutingOptimizationEnum.ThrillingIgnoreTraffic, RoutingOptimization.GetDisplayText(RoutingOptimizationEnum.ThrillingIgnoreTraffic));
                    items.Add(RoutingOptimizationEnum.AlternativesIgnoreTraffic, RoutingOptimization.GetDisplayText(RoutingOptimizationEnum.AlternativesIgnoreTraffic));
                }
                return items;
            }
        }
    }
}
