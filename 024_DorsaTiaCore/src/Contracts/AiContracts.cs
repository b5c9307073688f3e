/*
 * Request and response shapes for sending a prompt: the request carries the prompt, an optional
 * temperature and a token limit, and the response returns a Base64 result or an error.
 */
namespace DorsaTia.Core.Contracts
{
    public class AiRequest
    {
        public enum ActionEnum
        {
            Undefined = 0,
            ProcessPrompt,
        }
        public ActionEnum Action { get; set; }
        public string Key { get; set; }
        public string KeyFreeEdition { get; set; }
        public string Prompt { get; set; }
        /// <summary>
        /// Nullable, so an unset temperature stays apart from zero, while MaxTokens is not nullable
        /// and reads 0 when unset.
        /// </summary>
        public double? Temperature { get; set; }
        public int MaxTokens { get; set; }
        public string ISOCode { get; set; }
        public AiRequest()
        {
        }
    }
    public class AiResponse
    {
        public string ResultBase64 { get; set; }
        public bool HasResult => !string.IsNullOrEmpty(ResultBase64);
        public string Error { get; set; }
        public bool HasError => !string.IsNullOrEmpty(Error);
        public AiResponse()
        {
        }
    }
}
