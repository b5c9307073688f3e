/*
 * Maps each routing optimization choice to two things: the localized text shown to the user and
 * the parameter value sent with a routing request. Both are stateless switches, and both throw for
 * a value they have no case for, though with different exception types. The two switches cover
 * different sets of members: the IgnoreTraffic members have display text but no parameter name.
 */
using System;
using DorsaTia.Properties;

namespace DorsaTia.Models
{
    public static class RoutingOptimization
    {
        /// <summary>
        /// Get the display text for a given RoutingOptimizationEnum.
        /// </summary>
        /// <param name="optimizationEnum">Enum to get the RoutingOptimizationEnum for.</param>
        /// <returns>The RoutingOptimization to show.</returns>
        public static string GetDisplayText(RoutingOptimizationEnum optimizationEnum)
        {
            switch (optimizationEnum)
            {
                // None and StandardGraphHopper show the same standard text, and Scenic and
                // ScenicGraphHopper share the scenic text, so a list holding both members of a
                // pair shows two identical entries.
                case RoutingOptimizationEnum.None:                  return Resources.RoutingOptimizeStandard;
                case RoutingOptimizationEnum.Distance:              return Resources.RoutingOptimizeDistance;
                case RoutingOptimizationEnum.Time:                  return Resources.RoutingOptimizeTime;
                case RoutingOptimizationEnum.TimeWithTraffic:       return Resources.RoutingOptimizeTimeWithTraffic;
                case RoutingOptimizationEnum.TimeAvoidClosure:      return Resources.RoutingOptimizeTimeAvoidClosures;
                case RoutingOptimizationEnum.Scenic:                return Resources.RoutingOptimizeScenic;
                case RoutingOptimizationEnum.TrafficUnawareGoogle:  return Resources.Text_DoNotConsiderTraffic;
                case RoutingOptimizationEnum.TrafficAwareGoogle:    return Resources.Text_ConsiderTraffic;
                case RoutingOptimizationEnum.TrafficAwareOptimalGoogle: return Resources.Text_ConsiderTrafficOptimal;
                case RoutingOptimizationEnum.StandardGraphHopper:   return Resources.RoutingOptimizeStandard;
                case RoutingOptimizationEnum.ScenicGraphHopper:     return Resources.RoutingOptimizeScenic;
                case RoutingOptimizationEnum.Eco:                   return Resources.RoutingOptimizeEco;
                case RoutingOptimizationEnum.Fastest:               return Resources.RoutingOptimizeFastest;
                case RoutingOptimizationEnum.Shortest:              return Resources.RoutingOptimizeShortest;
                case RoutingOptimizationEnum.Thrilling:             return Resources.RoutingOptimizeThrilling;
                case RoutingOptimizationEnum.Alternatives:          return Resources.RoutingOptimizeAlternatives;
                // Each IgnoreTraffic variant joins its base text and the ignore-traffic suffix
                // with one space, e.g. Eco's text, a space, then Text_IgnoreTrafficAndClosures.
                case RoutingOptimizationEnum.EcoIgnoreTraffic:      return Resources.RoutingOptimizeEco + " " + Resources.Text_IgnoreTrafficAndClosures;
                case RoutingOptimizationEnum.FastestIgnoreTraffic:  return Resources.RoutingOptimizeFastest + " " + Resources.Text_IgnoreTrafficAndClosures;
                case RoutingOptimizationEnum.ShortestIgnoreTraffic: return Resources.RoutingOptimizeShortest + " " + Resources.Text_IgnoreTrafficAndClosures;
                case RoutingOptimizationEnum.ThrillingIgnoreTraffic: return Resources.RoutingOptimizeThrilling + " " + Resources.Text_IgnoreTrafficAndClosures;
                case RoutingOptimizationEnum.AlternativesIgnoreTraffic: return Resources.RoutingOptimizeAlternatives + " " + Resources.Text_IgnoreTrafficAndClosures;
                case RoutingOptimizationEnum.Allanex:              return Resources.RoutingOptimizeAllanex;
                // An unmapped value throws here instead of returning a fallback. A new enum member
                // therefore needs a case before any list, such as RoutingOptimizationsListAzure,
                // asks for its text.
                default:
                    throw new NotImplementedException($"RoutingOptimizationEnum: {optimizationEnum}");
            }
        }

        /// <summary>
        /// Retrieve the correct URL parameter name for a given routing optimization.
        /// </summary>
        /// <param name="routingOptimizationEnum">'RoutingOptimizationEnum' instance to retrieve the parameter name for.</param>
        /// <returns>The name of the speed type that matches.</returns>
        public static string GetRoutingParameterName(RoutingOptimizationEnum routingOptimizationEnum)
        {
            switch (routingOptimizationEnum)
            {
                // Null means no optimisation parameter is sent. None and Allanex both rely on
                // this.
                case RoutingOptimizationEnum.None:                      return null;
                case RoutingOptimizationEnum.Distance:                  return "distance";
                case RoutingOptimizationEnum.Time:                      return "time";
                case RoutingOptimizationEnum.TimeWithTraffic:           return "timeWithTraffic";
                case RoutingOptimizationEnum.TimeAvoidClosure:          return "timeAvoidClosure";
                // Scenic sends the same value as Time, so the two differ only in how they are
                // shown.
                case RoutingOptimizationEnum.Scenic:                    return "time";
                // The three traffic values are sent in upper case with underscores, while the
                // values around them use lower or camel case.
                case RoutingOptimizationEnum.TrafficUnawareGoogle:      return "TRAFFIC_UNAWARE";
                case RoutingOptimizationEnum.TrafficAwareGoogle:        return "TRAFFIC_AWARE";
                case RoutingOptimizationEnum.TrafficAwareOptimalGoogle: return "TRAFFIC_AWARE_OPTIMAL";
                case RoutingOptimizationEnum.StandardGraphHopper:       return "Standard";
                case RoutingOptimizationEnum.ScenicGraphHopper:         return "Scenic";
                case RoutingOptimizationEnum.Eco:                       return "eco";
                case RoutingOptimizationEnum.Fastest:                   return "fastest";
                case RoutingOptimizationEnum.Shortest:                  return "shortest";
                case RoutingOptimizationEnum.Thrilling:                 return "thrilling";
                // Alternatives sends eco, the same value as Eco, so the two differ only in their
                // display text.
                case RoutingOptimizationEnum.Alternatives:              return "eco";
                case RoutingOptimizationEnum.Allanex:                  return null;
                // EcoIgnoreTraffic and the other IgnoreTraffic members have no case in this
                // switch, so asking for their parameter name lands in this throw.
                default:
                    throw new NotSupportedException($"RoutingOptimizationEnum: {routingOptimizationEnum}");
            }
        }
    }
}
