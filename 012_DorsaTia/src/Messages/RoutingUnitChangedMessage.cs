/*
 * Empty signal that the routing unit setting changed; it carries no data.
 */
namespace DorsaTia.Messages
{
    public class RoutingUnitChangedMessage
    {
        public RoutingUnitChangedMessage()
        {
        }
    }
}
