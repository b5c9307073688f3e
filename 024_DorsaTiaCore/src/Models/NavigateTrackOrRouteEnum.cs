/*
 * Four navigation steps: Start (0), Next (1), Prev (2), End (3).
 */
namespace DorsaTia.Core.Models
{
    public enum NavigateTrackOrRouteEnum
    {
        Start, Next, Prev, End
    }
}
