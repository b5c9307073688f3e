/*
 * Holds one search hit, with its name, map location, type string, address and optional POI, and
 * classifies it from those fields. A hit whose Type equals the PopulatedPlace entity name counts
 * as a populated place. Otherwise a hit with a POI counts as a POI, and anything else counts as an
 * address. So exactly one of the three flags is true for any hit.
 */
using Microsoft.Maps.MapControl.WPF;
using System;
using DorsaTia.DataModel;
using DorsaTia.Extensions;

namespace DorsaTia.Models
{
    public class SearchResultItem
    {
        public string Name { get; set; }

        public Location Location { get; set; }

        public string Type { get; set; }

        public string Address { get; set; }

        public POI POI { get; set; }

        public bool IsAddress
        {
            get
            {
                return !IsPOI && !IsPopulatedPlace;
            }
        }

        public bool IsPOI
        {
            get
            {
                // A populated place can still carry a POI, so HasPOI can be true while IsPOI is
                // false.
                return POI != null
                    && Type != nameof(BingMapSearchResultEntityType.PopulatedPlace);
            }
        }

        public bool HasPOI
        {
            get
            {
                return POI != null;
            }
        }

        public bool IsPopulatedPlace
        {
            get
            {
                return Type == nameof(BingMapSearchResultEntityType.PopulatedPlace);
            }
        }

        public SearchResultItem() { }

        public SearchResultItem(string name, Location location)
        {
            this.Name = name;
            this.Location = location;
        }

        public SearchResultItem(string name, Location location, string address)
        {
            this.Name = name;
            this.Location = location;
            this.Address = address;
        }

        public string FormattedLocation
        {
            get
            {
                // The null-conditional call yields null when Location is null instead of throwing.
                return Location?.GetDisplayText();
            }
        }
    }
}
