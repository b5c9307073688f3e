/*
 * Reply to an ad-click request; HasInfoText and HasError are true only for non-empty strings.
 */
using System;

namespace DorsaTia.Contracts
{
    public class AdClickResponse
    {
        public string InfoText { get; set; }
        public bool HasInfoText => !String.IsNullOrEmpty(InfoText);
        public string Error { get; set; }
        public bool HasError => !String.IsNullOrEmpty(Error);
    }
}
