/*
 * Turns Google place-type categories into resource key names for display. GetDisplayText maps one
 * enum value to a key. TryFindCategory walks a list of raw category strings, parses each one into
 * POICategoryGoogleEnum through EnumHelper, and hands the first value other than None to
 * GetDisplayText. The results are key names, not translated text, so the caller still has to look
 * up the words to show.
 */
using System.Collections.Generic;
using DorsaTia.Core.Helpers;

namespace DorsaTia.Core.Models
{ 
    /// <summary>
    /// Holds no state. Both methods are static, and TryFindCategory depends on GetDisplayText for
    /// its result, so a change to a key here also changes what TryFindCategory returns.
    /// </summary>
    public class POICategoryGoogle
    {
        /// <summary>
        /// For most values the key is built as "POICategory_" plus the enum name with its first
        /// letter raised. For example, car_dealer gives "POICategory_Car_dealer" and rv_park gives
        /// "POICategory_Rv_park".
        /// </summary>
        public static string GetDisplayText(POICategoryGoogleEnum poiCategoryEnum)
        {
            // Each supported value is listed by hand, so a value added to POICategoryGoogleEnum
            // has no key until a case is added here. Until then it reaches the default.
            switch (poiCategoryEnum)
            {
                // The cases run in alphabetical order of the enum names, so a new value placed in
                // that order is easy to check against the enum.
                case POICategoryGoogleEnum.accounting:
                    return "POICategory_Accounting";
                case POICategoryGoogleEnum.airport:
                    return "POICategory_Airport";
                case POICategoryGoogleEnum.amusement_park:
                    return "POICategory_Amusement_park";
                case POICategoryGoogleEnum.aquarium:
                    return "POICategory_Aquarium";
                case POICategoryGoogleEnum.art_gallery:
                    return "POICategory_Art_gallery";
                case POICategoryGoogleEnum.atm:
                    return "POICategory_Atm";
                case POICategoryGoogleEnum.bakery:
                    return "POICategory_Bakery";
                case POICategoryGoogleEnum.bank:
                    return "POICategory_Bank";
                case POICategoryGoogleEnum.bar:
                    return "POICategory_Bar";
                case POICategoryGoogleEnum.beauty_salon:
                    return "POICategory_Beauty_salon";
                case POICategoryGoogleEnum.bicycle_store:
                    return "POICategory_Bicycle_store";
                case POICategoryGoogleEnum.book_store:
                    return "POICategory_Book_store";
                case POICategoryGoogleEnum.bowling_alley:
                    return "POICategory_Bowling_alley";
                case POICategoryGoogleEnum.bus_station:
                    return "POICategory_Bus_station";
                case POICategoryGoogleEnum.cafe:
                    return "POICategory_Cafe";
                case POICategoryGoogleEnum.campground:
                    return "POICategory_Campground";
                case POICategoryGoogleEnum.car_dealer:
                    return "POICategory_Car_dealer";
                case POICategoryGoogleEnum.car_rental:
                    return "POICategory_Car_rental";
                case POICategoryGoogleEnum.car_repair:
                    return "POICategory_Car_repair";
                case POICategoryGoogleEnum.car_wash:
                    return "POICategory_Car_wash";
                case POICategoryGoogleEnum.casino:
                    return "POICategory_Casino";
                case POICategoryGoogleEnum.cemetery:
                    return "POICategory_Cemetery";
                case POICategoryGoogleEnum.church:
                    return "POICategory_Church";
                case POICategoryGoogleEnum.city_hall:
                    return "POICategory_City_hall";
                case POICategoryGoogleEnum.clothing_store:
                    return "POICategory_Clothing_store";
                case POICategoryGoogleEnum.convenience_store:
                    return "POICategory_Convenience_store";
                case POICategoryGoogleEnum.courthouse:
                    return "POICategory_Courthouse";
                case POICategoryGoogleEnum.dentist:
                    return "POICategory_Dentist";
                case POICategoryGoogleEnum.department_store:
                    return "POICategory_Department_store";
                case POICategoryGoogleEnum.doctor:
                    return "POICategory_Doctor";
                case POICategoryGoogleEnum.drugstore:
                    return "POICategory_Drugstore";
                case POICategoryGoogleEnum.electrician:
                    return "POICategory_Electrician";
                case POICategoryGoogleEnum.electronics_store:
                    return "POICategory_Electronics_store";
                case POICategoryGoogleEnum.embassy:
                    return "POICategory_Embassy";
                case POICategoryGoogleEnum.fire_station:
                    return "POICategory_Fire_station";
                case POICategoryGoogleEnum.florist:
                    return "POICategory_Florist";
                case POICategoryGoogleEnum.funeral_home:
                    return "POICategory_Funeral_home";
                case POICategoryGoogleEnum.furniture_store:
                    return "POICategory_Furniture_store";
                case POICategoryGoogleEnum.gas_station:
                    return "POICategory_Gas_station";
                case POICategoryGoogleEnum.gym:
                    return "POICategory_Gym";
                case POICategoryGoogleEnum.hair_care:
                    return "POICategory_Hair_care";
                case POICategoryGoogleEnum.hardware_store:
                    return "POICategory_Hardware_store";
                case POICategoryGoogleEnum.hindu_temple:
                    return "POICategory_Hindu_temple";
                case POICategoryGoogleEnum.home_goods_store:
                    return "POICategory_Home_goods_store";
                case POICategoryGoogleEnum.hospital:
                    return "POIEntityType_Hospital";
                case POICategoryGoogleEnum.insurance_agency:
                    return "POICategory_Insurance_agency";
                case POICategoryGoogleEnum.jewelry_store:
                    return "POICategory_Jewelry_store";
                case POICategoryGoogleEnum.laundry:
                    return "POICategory_Laundry";
                case POICategoryGoogleEnum.lawyer:
                    return "POICategory_Lawyer";
                case POICategoryGoogleEnum.library:
                    return "POICategory_Library";
                case POICategoryGoogleEnum.light_rail_station:
                    return "POICategory_Light_rail_station";
                case POICategoryGoogleEnum.liquor_store:
                    return "POICategory_Liquor_store";
                case POICategoryGoogleEnum.local_government_office:
                    return "POICategory_Local_government_office";
                case POICategoryGoogleEnum.locksmith:
                    return "POICategory_Locksmith";
                case POICategoryGoogleEnum.lodging:
                    return "POICategory_Lodging";
                case POICategoryGoogleEnum.meal_delivery:
                    return "POICategory_Meal_delivery";
                case POICategoryGoogleEnum.meal_takeaway:
                    return "POICategory_Meal_takeaway";
                case POICategoryGoogleEnum.mosque:
                    return "POICategory_Mosque";
                case POICategoryGoogleEnum.movie_rental:
                    return "POICategory_Movie_rental";
                case POICategoryGoogleEnum.movie_theater:
                    return "POICategory_Movie_theater";
                case POICategoryGoogleEnum.moving_company:
                    return "POICategory_Moving_company";
                case POICategoryGoogleEnum.museum:
                    return "POICategory_Museum";
                case POICategoryGoogleEnum.night_club:
                    return "POICategory_Night_club";
                case POICategoryGoogleEnum.painter:
                    return "POICategory_Painter";
                case POICategoryGoogleEnum.park:
                    return "POICategory_Park";
                case POICategoryGoogleEnum.parking:
                    return "POICategory_Parking";
                case POICategoryGoogleEnum.pet_store:
                    return "POICategory_Pet_store";
                case POICategoryGoogleEnum.pharmacy:
                    return "POICategory_Pharmacy";
                case POICategoryGoogleEnum.physiotherapist:
                    return "POICategory_Physiotherapist";
                case POICategoryGoogleEnum.plumber:
                    return "POICategory_Plumber";
                case POICategoryGoogleEnum.police:
                    return "POICategory_Police";
                case POICategoryGoogleEnum.post_office:
                    return "POICategory_Post_office";
                case POICategoryGoogleEnum.primary_school:
                    return "POICategory_Primary_school";
                case POICategoryGoogleEnum.real_estate_agency:
                    return "POICategory_Real_estate_agency";
                case POICategoryGoogleEnum.restaurant:
                    return "POICategory_Restaurant";
                case POICategoryGoogleEnum.roofing_contractor:
                    return "POICategory_Roofing_contractor";
                case POICategoryGoogleEnum.rv_park:
                    return "POICategory_Rv_park";
                case POICategoryGoogleEnum.school:
                    return "POICategory_School";
                case POICategoryGoogleEnum.secondary_school:
                    return "POICategory_Secondary_school";
                case POICategoryGoogleEnum.shoe_store:
                    return "POICategory_Shoe_store";
                case POICategoryGoogleEnum.shopping_mall:
                    return "POICategory_Shopping_mall";
                case POICategoryGoogleEnum.spa:
                    return "POICategory_Spa";
                case POICategoryGoogleEnum.stadium:
                    return "POICategory_Stadium";
                case POICategoryGoogleEnum.storage:
                    return "POICategory_Storage";
                // store is the general value, and the specific stores above have their own keys.
                // TryFindCategory returns whichever value comes first in its list, not the most
                // specific one.
                case POICategoryGoogleEnum.store:
                    return "POICategory_Store";
                case POICategoryGoogleEnum.subway_station:
                    return "POICategory_Subway_station";
                case POICategoryGoogleEnum.supermarket:
                    return "POICategory_Supermarket";
                case POICategoryGoogleEnum.synagogue:
                    return "POICategory_Synagogue";
                case POICategoryGoogleEnum.taxi_stand:
                    return "POICategory_Taxi_stand";
                case POICategoryGoogleEnum.tourist_attraction:
                    return "POICategory_Tourist_attraction";
                case POICategoryGoogleEnum.train_station:
                    return "POICategory_Train_station";
                case POICategoryGoogleEnum.transit_station:
                    return "POICategory_Transit_station";
                case POICategoryGoogleEnum.travel_agency:
                    return "POICategory_Travel_agency";
                case POICategoryGoogleEnum.university:
                    return "POICategory_University";
                case POICategoryGoogleEnum.veterinary_care:
                    return "POICategory_Veterinary_care";
                case POICategoryGoogleEnum.zoo:
                    return "POICategory_Zoo";
                // None and any value without a case land here. They give the empty string, not
                // null, so a caller that tests for null will not catch them.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Picks a key for a place from its list of category strings. It returns the key for the
        /// first entry that parses to a value other than None, or defaultValue when there is none.
        /// </summary>
        public static string TryFindCategory(List<string> categories, string defaultValue)
        {
            // A null or empty list, or a list with no recognised entry, gives defaultValue.
            if (categories.IsNullOrEmpty())
                return defaultValue;

            // Entries are tried in list order and the loop stops at the first hit, so order
            // decides the result. For example, if "store" comes before "supermarket" and both
            // parse, the result is "POICategory_Store".
            foreach (var category in categories)
            {
                // Each raw string is parsed on its own. What a string without a matching value
                // gives depends on EnumHelper.Parse; the check below treats None as no match.
                var poiCategory = EnumHelper.Parse<POICategoryGoogleEnum>(category);

                // None counts as no match, and the loop moves on to the next entry. Any other
                // value returns at once, and if that value has no case in GetDisplayText, the
                // result is the empty string rather than defaultValue.
                if (poiCategory != POICategoryGoogleEnum.None)
                    return POICategoryGoogle.GetDisplayText(poiCategory);
            }

            // Reached when the list has entries but none of them parsed to a value other than
            // None.
            return defaultValue;
        }
    }
}
