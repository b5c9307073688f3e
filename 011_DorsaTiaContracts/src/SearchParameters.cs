/*
 * Search criteria sent with a search request: a search type plus optional text, country,
 * difficulty, distance range, map bounds and route-shape filters. IsValid decides whether the set
 * is usable before a search is run.
 */
using DorsaTia.Core.Gpx;
using System;

namespace DorsaTia.Contracts
{
    public class SearchParameters
    {
        public SearchTypesEnum SearchType { get; set; }
        public string Name { get; set; }
        public string HashTag { get; set; }
        public string SharingToken { get; set; }
        public string UserName { get; set; }
        public string Country { get; set; }
        public int? Difficulty { get; set; }    
        public Double? DistanceLowerBound { get; set; } 
        public Double? DistanceUpperBound { get; set; }
        public GpxBounds MapBounds { get; set; }
        public bool? IsMountainous { get; set; } = null;
        public bool? IsRoundTrip { get; set; } = null;

        public bool IsValid
        {
            get
            {
                // Valid only when SearchType is defined and at least one criterion is present.
                // Difficulty counts only above 0. The distance range counts only when both bounds
                // are set. IsMountainous and IsRoundTrip count even when false. Example:
                // SearchType Name with only DistanceLowerBound 5 gives false; adding IsRoundTrip
                // false gives true.
                if (SearchType != SearchTypesEnum.Undefined)
                {
                    if (!String.IsNullOrEmpty(Name) ||
                        !String.IsNullOrEmpty(HashTag) ||
                        !String.IsNullOrEmpty(SharingToken) ||
                        !String.IsNullOrEmpty(UserName) ||
                        !String.IsNullOrEmpty(Country) ||
                        (Difficulty.HasValue && Difficulty.Value > 0) ||
                        MapBounds != null ||
                        IsMountainous.HasValue ||
                        IsRoundTrip.HasValue ||
                        (DistanceLowerBound.HasValue && DistanceUpperBound.HasValue))
                    {
                        return true;
                    }
                }

                return false;
            }
        }
    }
}
