/*
 * Tags a GPX item with its kind and its GpxMetadata.
 */
using DorsaTia.Core.Gpx;
using System;

namespace DorsaTia.Contracts
{
    public class GpxItemInfo
    {
        public GpxItemType Type { get; set; }
        public GpxMetadata Metadata { get; set; }   
    }
}
