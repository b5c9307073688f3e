using Newtonsoft.Json;

namespace DorsaTia.HERE.Api.AutoSuggestResponse
{
    /// <summary>
    /// Answer of the HERE autosuggest request (autosuggest.search.hereapi.com/v1/autosuggest).
    /// </summary>
    public partial class Reponse
    {
        [JsonProperty("items")]
        public Item[] Items { get; set; }

        /// <summary>Reads an answer; throws a JsonException on malformed text.</summary>
        public static Reponse FromJson(string json) => JsonConvert.DeserializeObject<Reponse>(json);
    }

    public partial class Item
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("resultType")]
        public string ResultType { get; set; }

        [JsonProperty("address")]
        public Address Address { get; set; }

        [JsonProperty("position")]
        public Access Position { get; set; }

        /// <summary>Access points (e.g. the entrance from the road); missing for areas and query suggestions.</summary>
        [JsonProperty("access")]
        public Access[] Access { get; set; }
    }

    public partial class Address
    {
        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonProperty("countryCode")]
        public string CountryCode { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }
    }

    /// <summary>A coordinate pair.</summary>
    public partial class Access
    {
        [JsonProperty("lat")]
        public double Lat { get; set; }

        [JsonProperty("lng")]
        public double Lng { get; set; }
    }
}
