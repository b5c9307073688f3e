/*
 * Empty signal requesting that the menu be toggled; it carries no data.
 */
namespace DorsaTia.Messages
{
    public class ToggleMenuMessage
    {
        public ToggleMenuMessage()
        {
        }
    }
}
