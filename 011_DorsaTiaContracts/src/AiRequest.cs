using System;

namespace DorsaTia.Contracts
{
    public class AiRequest
    {
        /// <summary>
        /// Undefined is the default value, so a request whose action was never set reads as
        /// Undefined.
        /// </summary>
        public enum ActionEnum
        {
            Undefined,
            ProcessPrompt
        }

        public ActionEnum Action { get; set; }
        public string Key { get; set; }
        public string KeyFreeEdition { get; set; }
        public string Prompt { get; set; }
        /// <summary>
        /// Null leaves the temperature unset rather than sending zero.
        /// </summary>
        public double? Temperature { get; set; } = null; // Controls the randomness of the output: Use higher values for more creative responses, and lower values for more deterministic responses.
        /// <summary>
        /// Zero is the default when no token limit is given.
        /// </summary>
        public int MaxTokens { get; set; } = 0; // Controls the maximum number of tokens to generate: Make sure the value of context length (input) + max_tokens doesn't exceed the model's context length.
        public string ISOCode { get; set; }
    }
}
