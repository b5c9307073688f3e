/*
 * Plain classes that Newtonsoft.Json fills from a JSON query response: the response holds metadata
 * and a list of elements, each with bounds, member references and a tag set. Tag keys containing
 * colons, such as addr:city, are mapped onto C# property names through JsonProperty attributes,
 * while the other properties match JSON keys by their exact names.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace DorsaTia.Helpers
{
    public class Bounds
    {
        public double minlat { get; set; }
        public double minlon { get; set; }
        public double maxlat { get; set; }
        public double maxlon { get; set; }
    }

    public class Element
    {
        public string type { get; set; }
        public int id { get; set; }
        public Bounds bounds { get; set; }
        public List<Member> members { get; set; }
        public Tags tags { get; set; }
    }

    public class Member
    {
        public string type { get; set; }
        /// <summary>
        /// ref is a C# keyword, so the @ prefix lets the property match the JSON key; typed as
        /// object, it accepts whatever JSON value arrives.
        /// </summary>
        public object @ref { get; set; }
        public string role { get; set; }
        public double lat { get; set; }
        public double lon { get; set; }
    }

    public class Osm3s
    {
        public DateTime timestamp_osm_base { get; set; }
        public string copyright { get; set; }
    }

    public class OverpassQueryResponse
    {
        public double version { get; set; }
        public string generator { get; set; }
        public Osm3s osm3s { get; set; }
        public List<Element> elements { get; set; }
    }

    public class Tags
    {
        public string enforcement { get; set; }
        public string enforcement_installation { get; set; }
        public string maxspeed { get; set; }
        public string type { get; set; }

        [JsonProperty("addr:city")]
        public string addrcity { get; set; }

        [JsonProperty("addr:country")]
        public string addrcountry { get; set; }

        public string description { get; set; }

        [JsonProperty("maxspeed:conditional")]
        public string maxspeedconditional { get; set; }

        public string name { get; set; }
    }
}
