/*
 * An empty marker type whose instances carry no data beyond their type.
 */
namespace DorsaTia.Models
{
    public class RefreshQuickRouteQueueItem
    {
        public RefreshQuickRouteQueueItem() 
        {
        }
    }
}
