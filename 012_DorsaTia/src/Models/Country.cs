/*
 * Holds a country's display name together with its ISO code string.
 */
namespace DorsaTia.Models
{
    public class Country
    {
        public string Name { get; set; }
        public string ISOCode { get; set; }
    }
}
