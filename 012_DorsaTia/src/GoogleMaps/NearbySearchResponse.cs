using System.Collections.Generic;
using Newtonsoft.Json;

namespace DorsaTia.GoogleMaps.Api
{
    /// <summary>
    /// Answer of the Places nearby search (maps/api/place/nearbysearch/json), read with Json.NET.
    /// </summary>
    public class NearbySearchResponse
    {
        public List<SearchResult> results { get; set; }

        public string status { get; set; }

        public string next_page_token { get; set; }
    }

    /// <summary>One place of a nearby search.</summary>
    public class SearchResult
    {
        public string name { get; set; }

        public string place_id { get; set; }

        public List<string> types { get; set; }

        public string vicinity { get; set; }

        public SearchResultGeometry geometry { get; set; }
    }

    public class SearchResultGeometry
    {
        public SearchResultLocation location { get; set; }
    }

    public class SearchResultLocation
    {
        [JsonProperty("lat")]
        public double Latitude { get; set; }

        [JsonProperty("lng")]
        public double Longitude { get; set; }
    }

    /// <summary>
    /// Answer of a Places API place details request (places.googleapis.com/v1/places/{id}),
    /// read with Json.NET.
    /// </summary>
    public class NearbySearchPlaceResponse
    {
        public string id { get; set; }

        public string formattedAddress { get; set; }

        public string internationalPhoneNumber { get; set; }

        public string nationalPhoneNumber { get; set; }

        public string googleMapsUri { get; set; }

        public LocalizedText displayName { get; set; }
    }

    /// <summary>A text with its language (Places API).</summary>
    public class LocalizedText
    {
        public string text { get; set; }

        public string languageCode { get; set; }
    }
}
