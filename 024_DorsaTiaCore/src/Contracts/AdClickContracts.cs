/*
 * Request and response shapes for an ad click: the request carries an action, a key, the clicked
 * URL and an ISO code, and the response carries an info text or an error.
 */
namespace DorsaTia.Core.Contracts
{
    public class AdClickRequest
    {
        public enum ActionEnum
        {
            /// <summary>
            /// Undefined is zero, so a request whose Action was never set reads as Undefined.
            /// </summary>
            Undefined = 0,
            Click
        }
        public ActionEnum Action { get; set; }
        public string Key { get; set; }
        public string Url { get; set; }
        public string ISOCode { get; set; }
        public AdClickRequest()
        {
        }
    }
    public class AdClickResponse
    {
        public string InfoText { get; set; }
        public bool HasInfoText => !string.IsNullOrEmpty(InfoText);
        public string Error { get; set; }
        public bool HasError => !string.IsNullOrEmpty(Error);
        public AdClickResponse()
        {
        }
    }
}
