namespace DorsaTia.Core.Contracts
{
    /// <summary>
    /// Provides metadata about a country, including its unique identifier and name.
    /// </summary>
    public class CountryMetaData
    {
        /// <summary>
        /// Gets or sets the unique identifier for the country.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Gets or sets the name associated with the current entity.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Parameterless constructor so serializers can create the object and fill the properties.
        /// </summary>
        public CountryMetaData()
        {
        }
        /// <summary>
        /// Convenience constructor; it sets both properties directly and checks neither.
        /// </summary>
        public CountryMetaData(int id, string name)
        {
            Id = id;
            Name = name;
        }
    }
}
