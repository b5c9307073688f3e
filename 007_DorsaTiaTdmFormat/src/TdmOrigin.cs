using System;

namespace DorsaTia.TdmFormat
{
    /// <summary>
    /// Where a route came from: the Birthmark chain. A file that has legacy Created/CreatedBy pairs
    /// renders its own origin chain from those pairs instead (provenance-chain.md) - this type is for files
    /// whose only provenance is the Origin element.
    /// </summary>
    public class TdmOrigin
    {
        /// <summary>
        /// An origin with App and Version both null or empty counts as empty.
        /// </summary>
        public string App { get; set; }
        public string Version { get; set; }

        public bool IsEmpty
        {
            get { return string.IsNullOrEmpty(App) && string.IsNullOrEmpty(Version); }
        }
    }
}
