/*
 * Empty signal requesting that the home location be set; it carries no data.
 */
namespace DorsaTia.Messages
{
    public class SetHomeLocationRequestedMessage
    {
        public SetHomeLocationRequestedMessage()
        {
        }
    }
}
