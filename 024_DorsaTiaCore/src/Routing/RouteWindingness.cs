/*
 * None (0), then Low, Curvy and VeryCurvy, rising to 3.
 */
namespace DorsaTia.Core.Routing;

public enum RouteWindingness
{
    None,
    Low,
    Curvy,
    VeryCurvy,
}
