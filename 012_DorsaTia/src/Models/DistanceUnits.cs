/*
 * Offers the distance units as a shared observable dictionary from unit code to localized name,
 * built on first read. It also holds the code strings and the factors for converting between
 * kilometres and miles.
 */
namespace DorsaTia.Models
{
    public class DistanceUnits : ObservableDictionary<string, string>
    {
        static DistanceUnits items;

        public static DistanceUnits Items
        {
            get
            {
                if (items == null)
                {
                    items = new DistanceUnits();
                }

                return items;
            }
        }

        private DistanceUnits()
        {
            Add("km", Properties.Resources.RoutingDistanceUnitKilometer);
            Add("mi", Properties.Resources.RoutingDistanceUnitMile);
        }

        /// <summary>
        /// These equal the keys added in the constructor, so they can be used to look up the
        /// display names.
        /// </summary>
        public static string Kilometres { get; } = "km";
        public static string Miles { get; } = "mi";

        /// <summary>
        /// Multiply kilometres by this factor to get miles, e.g. 10 km gives about 6.21 mi;
        /// MilesToKilometeres goes the other way, so 10 mi gives 16.09344 km.
        /// </summary>
        public static double KilometresToMiles = 0.621371192237334;
        public static double MilesToKilometeres = 1.609344;
    }
}
