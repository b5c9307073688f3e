/*
 * Empty signal requesting that the database view be toggled; it carries no data.
 */
namespace DorsaTia.Messages
{
    public class ToggleDatabaseViewMessage
    {
        public ToggleDatabaseViewMessage()
        {
        }
    }
}
