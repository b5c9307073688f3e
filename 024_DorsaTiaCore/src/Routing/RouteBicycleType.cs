namespace DorsaTia.Core.Routing;

public enum RouteBicycleType
{
    Default,
    Road,
    Mountain,
    // Von 004 (Valhalla bicycle_type "cross") benutzt.
    Cross,
}
