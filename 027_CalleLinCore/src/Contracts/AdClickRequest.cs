/*
 * Plain data contract holding an action, a key, a URL and an ISO code, with no behaviour of its
 * own.
 */
namespace CalleLin.Core.Contracts;

public class AdClickRequest
{
    public ActionEnum Action { get; set; }

    public string Key { get; set; }

    public string Url { get; set; }

    public string ISOCode { get; set; }

    public enum ActionEnum
    {
        /// <summary>
        /// Listed first, so an Action that is never set reads as Undefined.
        /// </summary>
        Undefined,
        Click
    }
}
