/*
 * Empty signal requesting that automatic routing be toggled; it carries no data.
 */
namespace DorsaTia.Messages
{
    public class ToggleAutoRoutingMessage
    {
        public ToggleAutoRoutingMessage()
        {
        }
    }
}
