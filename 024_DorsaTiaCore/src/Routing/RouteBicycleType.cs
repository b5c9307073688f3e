namespace DorsaTia.Core.Routing;

public enum RouteBicycleType
{
    Default,
    Road,
    Mountain,
}
