/*
 * Gives each routing optimization a display value and, in a second switch, the parameter string
 * sent to a router. Display values are resource key names taken with nameof, so renaming a
 * resource property updates them or fails the build. The two methods do not cover the same values,
 * so an optimization accepted by one can throw in the other.
 */
using System;

namespace DorsaTia.Core.Models
{
    public static class RoutingOptimization
    {
        /// <summary>
        /// Several values share a key. None and StandardGraphHopper both give
        /// "RoutingOptimizeStandard", and Scenic and ScenicGraphHopper both give
        /// "RoutingOptimizeScenic".
        /// </summary>
        public static string GetDisplayText(RoutingOptimizationEnum optimizationEnum)
        {
            switch (optimizationEnum)
            {
                case RoutingOptimizationEnum.None:
                    return nameof(Resources.DorsaTiaResources.RoutingOptimizeStandard);
                case RoutingOptimizationEnum.Distance:
                    return nameof(Resources.DorsaTiaResources.RoutingOptimizeDistance);
                case RoutingOptimizationEnum.Time:
                    return nameof(Resources.DorsaTiaResources.RoutingOptimizeTime);
                case RoutingOptimizationEnum.TimeWithTraffic:
                    return nameof(Resources.DorsaTiaResources.RoutingOptimizeTimeWithTraffic);
                case RoutingOptimizationEnum.TimeAvoidClosure:
                    return nameof(Resources.DorsaTiaResources.RoutingOptimizeTimeAvoidClosures);
                case RoutingOptimizationEnum.Scenic:
                    return nameof(Resources.DorsaTiaResources.RoutingOptimizeScenic);
                case RoutingOptimizationEnum.TrafficUnawareGoogle:
                    return nameof(Resources.DorsaTiaResources.Text_DoNotConsiderTraffic);
                case RoutingOptimizationEnum.TrafficAwareGoogle:
                    return nameof(Resources.DorsaTiaResources.Text_ConsiderTraffic);
                case RoutingOptimizationEnum.TrafficAwareOptimalGoogle:
                    return nameof(Resources.DorsaTiaResources.Text_ConsiderTrafficOptimal);
                case RoutingOptimizationEnum.StandardGraphHopper:
                    return nameof(Resources.DorsaTiaResources.RoutingOptimizeStandard);
                case RoutingOptimizationEnum.ScenicGraphHopper:
                    return nameof(Resources.DorsaTiaResources.RoutingOptimizeScenic);
                case RoutingOptimizationEnum.Eco:
                    return nameof(Resources.DorsaTiaResources.RoutingOptimizeEco);
                case RoutingOptimizationEnum.Fastest:
                    return nameof(Resources.DorsaTiaResources.RoutingOptimizeFastest);
                case RoutingOptimizationEnum.Shortest:
                    return nameof(Resources.DorsaTiaResources.RoutingOptimizeShortest);
                case RoutingOptimizationEnum.Thrilling:
                    return nameof(Resources.DorsaTiaResources.RoutingOptimizeThrilling);
                case RoutingOptimizationEnum.Alternatives:
                    return nameof(Resources.DorsaTiaResources.RoutingOptimizeAlternatives);
                // Gives two key names joined by a space, such as "RoutingOptimizeEco
                // Text_IgnoreTrafficAndClosures", not a single key, so a caller must split the
                // result before lookup. The four IgnoreTraffic cases below build their result the
                // same way.
                case RoutingOptimizationEnum.EcoIgnoreTraffic:
                    return $"{nameof(Resources.DorsaTiaResources.RoutingOptimizeEco)} {nameof(Resources.DorsaTiaResources.Text_IgnoreTrafficAndClosures)}";
                case RoutingOptimizationEnum.FastestIgnoreTraffic:
                    return $"{nameof(Resources.DorsaTiaResources.RoutingOptimizeFastest)} {nameof(Resources.DorsaTiaResources.Text_IgnoreTrafficAndClosures)}"; ;
                case RoutingOptimizationEnum.ShortestIgnoreTraffic:
                    return $"{nameof(Resources.DorsaTiaResources.RoutingOptimizeShortest)} {nameof(Resources.DorsaTiaResources.Text_IgnoreTrafficAndClosures)}"; ;
                case RoutingOptimizationEnum.ThrillingIgnoreTraffic:
                    return $"{nameof(Resources.DorsaTiaResources.RoutingOptimizeThrilling)} {nameof(Resources.DorsaTiaResources.Text_IgnoreTrafficAndClosures)}"; ;
                case RoutingOptimizationEnum.AlternativesIgnoreTraffic:
                    return $"{nameof(Resources.DorsaTiaResources.RoutingOptimizeAlternatives)} {nameof(Resources.DorsaTiaResources.Text_IgnoreTrafficAndClosures)}"; ;
                // A fixed label rather than a resource key name.
                case RoutingOptimizationEnum.Allanex:
                    return "ALLANEX";

                // A value with no case, including one added to the enum later, throws
                // NotImplementedException with a message that names the value.
                default:
                    throw new NotImplementedException($"RoutingOptimizationEnum: {optimizationEnum}");
            }
        }

        /// <summary>
        /// Maps an optimization to the string a routing request uses. The strings differ in case by
        /// group: lower camel case such as "timeWithTraffic", upper snake case such as
        /// "TRAFFIC_AWARE" for the Google values, and the capitalised words "Standard" and "Scenic"
        /// for the GraphHopper values.
        /// </summary>
        public static string GetRoutingParameterName(RoutingOptimizationEnum routingOptimizationEnum)
        {
            switch (routingOptimizationEnum)
            {
                // null means the optimization has no parameter. None and Allanex both give null,
                // so callers must check for null before adding the value to a request.
                case RoutingOptimizationEnum.None:
                    return null;

                case RoutingOptimizationEnum.Distance:
                    return "distance";

                case RoutingOptimizationEnum.Time:
                    return "time";

                case RoutingOptimizationEnum.TimeWithTraffic:
                    return "timeWithTraffic";

                case RoutingOptimizationEnum.TimeAvoidClosure:
                    return "timeAvoidClosure";

                case RoutingOptimizationEnum.Scenic:
                    return "time";

                case RoutingOptimizationEnum.TrafficUnawareGoogle:
                    return "TRAFFIC_UNAWARE";

                case RoutingOptimizationEnum.TrafficAwareGoogle:
                    return "TRAFFIC_AWARE";

                case RoutingOptimizationEnum.TrafficAwareOptimalGoogle:
                    return "TRAFFIC_AWARE_OPTIMAL";

                case RoutingOptimizationEnum.StandardGraphHopper:
                    return "Standard";

                case RoutingOptimizationEnum.ScenicGraphHopper:
                    return "Scenic";

                case RoutingOptimizationEnum.Eco:
                    return "eco";

                case RoutingOptimizationEnum.Fastest:
                    return "fastest";

                case RoutingOptimizationEnum.Shortest:
                    return "shortest";

                case RoutingOptimizationEnum.Thrilling:
                    return "thrilling";

                case RoutingOptimizationEnum.Alternatives:
                    return "eco";

                case RoutingOptimizationEnum.Allanex:
                    return null;

                // The five IgnoreTraffic values have no case here and throw NotSupportedException,
                // even though GetDisplayText accepts them. Any other value without a case throws
                // as well.
                default:
                    throw new NotSupportedException($"RoutingOptimizationEnum: {routingOptimizationEnum}");
            }
        }
    }
}
