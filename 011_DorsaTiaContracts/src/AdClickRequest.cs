/*
 * Request to record an ad click, with the ad key, target URL and ISO code; Action defaults to
 * Undefined.
 */
using System;

namespace DorsaTia.Contracts
{
    public class AdClickRequest
    {
        public enum ActionEnum
        {
            Undefined,
            Click,
        }

        public ActionEnum Action { get; set; }
        public string Key { get; set; }
        public string Url { get; set; }
        public string ISOCode { get; set; }
    }
}
