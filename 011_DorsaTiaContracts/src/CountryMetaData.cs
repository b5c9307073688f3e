/*
 * Pairs a numeric country Id with its Name; the empty constructor allows setting properties
 * afterwards.
 */
namespace DorsaTia.Contracts
{
    public class CountryMetaData
    {
        public int Id { get; set; }
        public string Name { get; set; }

        public CountryMetaData()
        {

        }

        public CountryMetaData(int id, string name)
        {
            this.Id = id;
            this.Name = name;
        }
    }
}
