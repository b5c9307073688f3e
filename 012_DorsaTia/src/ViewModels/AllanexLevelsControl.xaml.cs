/*
 * Holds one row of values: an integer level, a route distance and a stop count, set together by
 * the constructor and changeable afterwards.
 */
namespace DorsaTia.ViewModels
{
    public class AllanexLevelItem
    {
        public int AllanexLevel { get; set; }
        public double RouteDistance { get; set; }
        public int NumberOfStopps { get; set; }

        public AllanexLevelItem(int allanexLevel, double routeDistance, int numberOfStopps)
        {
            AllanexLevel = allanexLevel;
            RouteDistance = routeDistance;
            NumberOfStopps = numberOfStopps;
        }
    }
}
