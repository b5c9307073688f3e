/*
 * Carries no data, so only its type tells it apart.
 */
namespace DorsaTia.Messages
{
    public class ClosePreviewMessage
    {
        public ClosePreviewMessage()
        {
            
        }
    }
}
