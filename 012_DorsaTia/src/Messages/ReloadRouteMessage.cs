/*
 * Empty signal requesting that the route be reloaded; it carries no data.
 */
namespace DorsaTia.Messages
{
    public class ReloadRouteMessage
    {
        public ReloadRouteMessage()
        {
        }
    }
}
