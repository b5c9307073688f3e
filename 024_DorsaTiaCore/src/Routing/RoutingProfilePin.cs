/*
 * None (0) is the default; First is 1 and Last is 2.
 */
namespace DorsaTia.Core.Routing;

public enum RoutingProfilePin
{
    None,
    First,
    Last,
}
