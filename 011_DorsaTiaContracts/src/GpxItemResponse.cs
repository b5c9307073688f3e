/*
 * Reply to a GpxItemRequest: info or error text, an optional URL, lists of tracks and routes, and
 * search metadata. The Has* properties are true only for non-empty strings.
 */
using System;

namespace DorsaTia.Contracts
{
    public class GpxItemResponse
    {
        public string InfoText { get; set; }
        public bool HasInfoText => !String.IsNullOrEmpty(InfoText);
        public string Error { get; set; }
        public bool HasError => !String.IsNullOrEmpty(Error);   
        public string Url { get;set; }   
        public bool HasUrl => !String.IsNullOrEmpty(Url);
        public TrackInfo[] TrackInfos { get; set; }
        public RouteInfo[] RouteInfos { get; set; }
        public SearchMetaData SearchMetaData { get; set; }
    }
}
