/*
 * Empty signal requesting that the hotel map be toggled; it carries no data.
 */
namespace DorsaTia.Messages
{
    public class ToggleHotelMapMessage
    {
        public ToggleHotelMapMessage()
        {
        }
    }
}
