/*
 * Fastest (0) is the default, and Shortest (1) is the alternative.
 */
namespace DorsaTia.Core.Routing;

public enum RouteOptimization
{
    Fastest,
    Shortest,
}
