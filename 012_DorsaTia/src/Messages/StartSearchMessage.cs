/*
 * Request to start a search, with optional search text that stays null when omitted.
 */
namespace DorsaTia.Messages
{
    public class StartSearchMessage
    {
        public StartSearchMessage()
        {
        }

        public StartSearchMessage(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}
