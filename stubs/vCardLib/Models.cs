// Part of the vCardLib replacement (see vCardLib.csproj): the card model with the members the program reads.
namespace vCardLib.Models
{
    /// <summary>One contact card.</summary>
    public class vCard
    {
        /// <summary>FN: the formatted name.</summary>
        public string FormattedName { get; set; }

        /// <summary>TITLE: job title.</summary>
        public string Title { get; set; }

        /// <summary>NOTE.</summary>
        public string Note { get; set; }

        /// <summary>URL (the first one).</summary>
        public string Url { get; set; }

        /// <summary>TEL lines.</summary>
        public List<TelephoneNumber> PhoneNumbers { get; set; } = new List<TelephoneNumber>();

        /// <summary>ADR lines.</summary>
        public List<Address> Addresses { get; set; } = new List<Address>();

        /// <summary>GEO, when the card has a readable one.</summary>
        public Geo? Geo { get; set; }

        /// <summary>
        /// Every other line, and every line with a group prefix (e.g. "item1.ADR"): the key is the
        /// text before the value's colon (name with group and parameters), the value is the raw value.
        /// </summary>
        public List<KeyValuePair<string, string>> CustomFields { get; set; } = new List<KeyValuePair<string, string>>();
    }

    /// <summary>One TEL line.</summary>
    public class TelephoneNumber
    {
        /// <summary>The number as written in the card.</summary>
        public string Number { get; set; }

        /// <summary>The value of a vCard 4 "tel:" URI without the scheme; otherwise the number.</summary>
        public string Value { get; set; }

        /// <summary>The TYPE parameters (e.g. "cell,voice"), may be empty.</summary>
        public string Type { get; set; }
    }

    /// <summary>One ADR line.</summary>
    public class Address
    {
        /// <summary>
        /// The address as one line: street (with extended address), postal code and locality,
        /// region, country; empty parts are left out.
        /// </summary>
        public string StreetAddress { get; set; }

        public string Street { get; set; }
        public string Locality { get; set; }
        public string Region { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }

        /// <summary>The TYPE parameters (e.g. "home"), may be empty.</summary>
        public string Type { get; set; }
    }

    /// <summary>A GEO coordinate.</summary>
    public struct Geo
    {
        public Geo(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
