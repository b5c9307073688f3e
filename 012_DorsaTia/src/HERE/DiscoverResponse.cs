/*
 * Plain data classes that Json.NET fills from one discover or browse answer. There are no
 * attributes, so binding relies on the property names matching the JSON keys. Nested lists and
 * objects stay null when the answer lacks that key, so readers should check for null before using
 * them.
 */
using System.Collections.Generic;

namespace DorsaTia.HERE.Api
{
    /// <summary>
    /// Answer of the HERE Geocoding and Search API discover and browse requests, read with Json.NET.
    /// </summary>
    public class DiscoverResponse
    {
        /// <summary>
        /// Stays null, not empty, when the answer carries no items key, so callers must check
        /// before iterating.
        /// </summary>
        public List<Item> items { get; set; }
    }

    /// <summary>One place of a discover or browse answer.</summary>
    public class Item
    {
        public string title { get; set; }

        public string id { get; set; }

        public string resultType { get; set; }

        public Address address { get; set; }

        public Position position { get; set; }

        /// <summary>
        /// A place can have several categories; the one with primary set is the main one.
        /// </summary>
        public List<Category> categories { get; set; }

        public List<Contact> contacts { get; set; }

        public List<OpeningHours> openingHours { get; set; }

        public class Address
        {
            public string label { get; set; }

            public string countryCode { get; set; }

            public string countryName { get; set; }

            public string city { get; set; }

            public string street { get; set; }

            public string postalCode { get; set; }

            public string houseNumber { get; set; }
        }

        public class Position
        {
            public double lat { get; set; }

            public double lng { get; set; }
        }

        public class Category
        {
            public string id { get; set; }

            public string name { get; set; }

            /// <summary>
            /// Defaults to false when the key is missing.
            /// </summary>
            public bool primary { get; set; }
        }

        /// <summary>Contact entries grouped by kind; each holds label/value pairs.</summary>
        public class Contact
        {
            /// <summary>
            /// Each kind is a separate list, and any of them may be null when the place has no
            /// entry of that kind.
            /// </summary>
            public List<ContactValue> phone { get; set; }

            public List<ContactValue> mobile { get; set; }

            public List<ContactValue> www { get; set; }

            public List<ContactValue> email { get; set; }
        }

        public class ContactValue
        {
            public string label { get; set; }

            public string value { get; set; }
        }

        public class OpeningHours
        {
            /// <summary>
            /// Human-readable lines, such as one per group of days, not machine-parsed times.
            /// </summary>
            public List<string> text { get; set; }

            public bool isOpen { get; set; }
        }
    }
}
