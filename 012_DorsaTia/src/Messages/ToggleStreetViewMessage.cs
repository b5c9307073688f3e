/*
 * Empty signal requesting that Street View be toggled; it carries no data.
 */
namespace DorsaTia.Messages
{
    public class ToggleStreetViewMessage
    {
        public ToggleStreetViewMessage()
        {
        }
    }
}
