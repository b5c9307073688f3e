/*
 * All (0) is the default, then Open (1) and Closed (2).
 */
namespace DorsaTia.Core.Passes
{
    public enum WinterFilter
    {
        All,
        Open,
        Closed,
    }
}
