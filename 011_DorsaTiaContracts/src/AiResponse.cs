/*
 * Reply to an AI prompt request: result text as Base64 or an error; HasResult and HasError treat
 * null and empty alike.
 */
using System;

namespace DorsaTia.Contracts
{
    public class AiResponse
    {
        public string ResultBase64 { get; set; }    
        public bool HasResult => !String.IsNullOrEmpty(ResultBase64);
        public string Error { get; set; }
        public bool HasError => !String.IsNullOrEmpty(Error);

    }
}
