/*
 * Turns place-type identifiers into localized display text. GetDisplayText maps each enum value
 * through a switch to a resource string. TryFindCategory walks a list of raw type strings, parses
 * each into the enum and returns the text for the first one that parses. The enum value None is
 * the parse fallback and also falls to the switch's empty-string default. Both methods are static
 * and keep no state.
 */
using System.Collections.Generic;
using DorsaTia.Extensions;
using DorsaTia.Helpers;

namespace DorsaTia.Models
{
    public class POICategoryGoogle
    {
        /// <summary>
        /// Get the display text for a given POICategoryEnum.
        /// </summary>
        /// <param name="poiCategoryEnum">Enum to get the POICategoryEnum for.</param>
        /// <returns>The POI category display text to show.</returns>
        public static string GetDisplayText(POICategoryGoogleEnum poiCategoryEnum)
        {
            // Each case reads a strongly typed resource property, so the returned text comes from
            // the resource lookup for the current UI culture rather than being fixed in code.
            switch (poiCategoryEnum)
            {
                // Cases follow the alphabetical order of the enum member names, which shows where
                // a new member belongs and whether one lacks a case. A member without a case
                // yields an empty string rather than an error.
                case POICategoryGoogleEnum.accounting:            return Properties.Resources.POICategory_Accounting;
                case POICategoryGoogleEnum.airport:               return Properties.Resources.POICategory_Airport;
                // Most resource names repeat the enum name with its first letter capitalized and
                // its underscores kept, e.g. amusement_park reads POICategory_Amusement_park;
                // hospital further down is the exception.
                case POICategoryGoogleEnum.amusement_park:        return Properties.Resources.POICategory_Amusement_park;
                case POICategoryGoogleEnum.aquarium:              return Properties.Resources.POICategory_Aquarium;
                case POICategoryGoogleEnum.art_gallery:           return Properties.Resources.POICategory_Art_gallery;
                case POICategoryGoogleEnum.atm:                   return Properties.Resources.POICategory_Atm;
                case POICategoryGoogleEnum.bakery:                return Properties.Resources.POICategory_Bakery;
                case POICategoryGoogleEnum.bank:                  return Properties.Resources.POICategory_Bank;
                case POICategoryGoogleEnum.bar:                   return Properties.Resources.POICategory_Bar;
                case POICategoryGoogleEnum.beauty_salon:          return Properties.Resources.POICategory_Beauty_salon;
                case POICategoryGoogleEnum.bicycle_store:         return Properties.Resources.POICategory_Bicycle_store;
                case POICategoryGoogleEnum.book_store:            return Properties.Resources.POICategory_Book_store;
                case POICategoryGoogleEnum.bowling_alley:         return Properties.Resources.POICategory_Bowling_alley;
                case POICategoryGoogleEnum.bus_station:           return Properties.Resources.POICategory_Bus_station;
                // Members such as cafe, bar, bakery and restaurant each have their own text. A
                // place listed with several of these types therefore shows only the one that
                // TryFindCategory reaches first.
                case POICategoryGoogleEnum.cafe:                  return Properties.Resources.POICategory_Cafe;
                case POICategoryGoogleEnum.campground:            return Properties.Resources.POICategory_Campground;
                case POICategoryGoogleEnum.car_dealer:            return Properties.Resources.POICategory_Car_dealer;
                case POICategoryGoogleEnum.car_rental:            return Properties.Resources.POICategory_Car_rental;
                case POICategoryGoogleEnum.car_repair:            return Properties.Resources.POICategory_Car_repair;
                case POICategoryGoogleEnum.car_wash:              return Properties.Resources.POICategory_Car_wash;
                case POICategoryGoogleEnum.casino:                return Properties.Resources.POICategory_Casino;
                case POICategoryGoogleEnum.cemetery:              return Properties.Resources.POICategory_Cemetery;
                case POICategoryGoogleEnum.church:                return Properties.Resources.POICategory_Church;
                case POICategoryGoogleEnum.city_hall:             return Properties.Resources.POICategory_City_hall;
                case POICategoryGoogleEnum.clothing_store:        return Properties.Resources.POICategory_Clothing_store;
                case POICategoryGoogleEnum.convenience_store:     return Properties.Resources.POICategory_Convenience_store;
                case POICategoryGoogleEnum.courthouse:            return Properties.Resources.POICategory_Courthouse;
                case POICategoryGoogleEnum.dentist:               return Properties.Resources.POICategory_Dentist;
                case POICategoryGoogleEnum.department_store:      return Properties.Resources.POICategory_Department_store;
                case POICategoryGoogleEnum.doctor:                return Properties.Resources.POICategory_Doctor;
                case POICategoryGoogleEnum.drugstore:             return Properties.Resources.POICategory_Drugstore;
                case POICategoryGoogleEnum.electrician:           return Properties.Resources.POICategory_Electrician;
                case POICategoryGoogleEnum.electronics_store:     return Properties.Resources.POICategory_Electronics_store;
                case POICategoryGoogleEnum.embassy:               return Properties.Resources.POICategory_Embassy;
                case POICategoryGoogleEnum.fire_station:          return Properties.Resources.POICategory_Fire_station;
                case POICategoryGoogleEnum.florist:               return Properties.Resources.POICategory_Florist;
                case POICategoryGoogleEnum.funeral_home:          return Properties.Resources.POICategory_Funeral_home;
                case POICategoryGoogleEnum.furniture_store:       return Properties.Resources.POICategory_Furniture_store;
                case POICategoryGoogleEnum.gas_station:           return Properties.Resources.POICategory_Gas_station;
                case POICategoryGoogleEnum.gym:                   return Properties.Resources.POICategory_Gym;
                case POICategoryGoogleEnum.hair_care:             return Properties.Resources.POICategory_Hair_care;
                case POICategoryGoogleEnum.hardware_store:        return Properties.Resources.POICategory_Hardware_store;
                case POICategoryGoogleEnum.hindu_temple:          return Properties.Resources.POICategory_Hindu_temple;
                case POICategoryGoogleEnum.home_goods_store:      return Properties.Resources.POICategory_Home_goods_store;
                // This is the one case whose text comes from a POIEntityType_ resource rather than
                // a POICategory_ one, so changing or translating that resource also changes what
                // is shown for this category.
                case POICategoryGoogleEnum.hospital:              return Properties.Resources.POIEntityType_Hospital;
                case POICategoryGoogleEnum.insurance_agency:      return Properties.Resources.POICategory_Insurance_agency;
                case POICategoryGoogleEnum.jewelry_store:         return Properties.Resources.POICategory_Jewelry_store;
                case POICategoryGoogleEnum.laundry:               return Properties.Resources.POICategory_Laundry;
                case POICategoryGoogleEnum.lawyer:                return Properties.Resources.POICategory_Lawyer;
                case POICategoryGoogleEnum.library:               return Properties.Resources.POICategory_Library;
                // light_rail_station, subway_station, train_station and transit_station each map
                // to distinct text. Which one a place shows depends only on the order of its type
                // strings, e.g. ["transit_station", "train_station"] shows the transit text.
                case POICategoryGoogleEnum.light_rail_station:    return Properties.Resources.POICategory_Light_rail_station;
                case POICategoryGoogleEnum.liquor_store:          return Properties.Resources.POICategory_Liquor_store;
                case POICategoryGoogleEnum.local_government_office: return Properties.Resources.POICategory_Local_government_office;
                case POICategoryGoogleEnum.locksmith:             return Properties.Resources.POICategory_Locksmith;
                case POICategoryGoogleEnum.lodging:               return Properties.Resources.POICategory_Lodging;
                case POICategoryGoogleEnum.meal_delivery:         return Properties.Resources.POICategory_Meal_delivery;
                case POICategoryGoogleEnum.meal_takeaway:         return Properties.Resources.POICategory_Meal_takeaway;
                case POICategoryGoogleEnum.mosque:                return Properties.Resources.POICategory_Mosque;
                case POICategoryGoogleEnum.movie_rental:          return Properties.Resources.POICategory_Movie_rental;
                case POICategoryGoogleEnum.movie_theater:         return Properties.Resources.POICategory_Movie_theater;
                case POICategoryGoogleEnum.moving_company:        return Properties.Resources.POICategory_Moving_company;
                case POICategoryGoogleEnum.museum:                return Properties.Resources.POICategory_Museum;
                case POICategoryGoogleEnum.night_club:            return Properties.Resources.POICategory_Night_club;
                case POICategoryGoogleEnum.painter:               return Properties.Resources.POICategory_Painter;
                case POICategoryGoogleEnum.park:                  return Properties.Resources.POICategory_Park;
                case POICategoryGoogleEnum.parking:               return Properties.Resources.POICategory_Parking;
                case POICategoryGoogleEnum.pet_store:             return Properties.Resources.POICategory_Pet_store;
                case POICategoryGoogleEnum.pharmacy:              return Properties.Resources.POICategory_Pharmacy;
                case POICategoryGoogleEnum.physiotherapist:       return Properties.Resources.POICategory_Physiotherapist;
                case POICategoryGoogleEnum.plumber:               return Properties.Resources.POICategory_Plumber;
                case POICategoryGoogleEnum.police:                return Properties.Resources.POICategory_Police;
                case POICategoryGoogleEnum.post_office:           return Properties.Resources.POICategory_Post_office;
                // school, primary_school and secondary_school are separate entries, so
                // ["primary_school", "school"] shows the primary school text and ["school",
                // "primary_school"] shows the plain school text.
                case POICategoryGoogleEnum.primary_school:        return Properties.Resources.POICategory_Primary_school;
                case POICategoryGoogleEnum.real_estate_agency:    return Properties.Resources.POICategory_Real_estate_agency;
                case POICategoryGoogleEnum.restaurant:            return Properties.Resources.POICategory_Restaurant;
                case POICategoryGoogleEnum.roofing_contractor:    return Properties.Resources.POICategory_Roofing_contractor;
                case POICategoryGoogleEnum.rv_park:               return Properties.Resources.POICategory_Rv_park;
                case POICategoryGoogleEnum.school:                return Properties.Resources.POICategory_School;
                case POICategoryGoogleEnum.secondary_school:      return Properties.Resources.POICategory_Secondary_school;
                case POICategoryGoogleEnum.shoe_store:            return Properties.Resources.POICategory_Shoe_store;
                case POICategoryGoogleEnum.shopping_mall:         return Properties.Resources.POICategory_Shopping_mall;
                case POICategoryGoogleEnum.spa:                   return Properties.Resources.POICategory_Spa;
                case POICategoryGoogleEnum.stadium:               return Properties.Resources.POICategory_Stadium;
                case POICategoryGoogleEnum.storage:               return Properties.Resources.POICategory_Storage;
                // The generic store entry is not ranked below the specific shops. For ["store",
                // "book_store"] the store text is returned, because list order, not specificity,
                // decides.
                case POICategoryGoogleEnum.store:                 return Properties.Resources.POICategory_Store;
                case POICategoryGoogleEnum.subway_station:        return Properties.Resources.POICategory_Subway_station;
                case POICategoryGoogleEnum.supermarket:           return Properties.Resources.POICategory_Supermarket;
                case POICategoryGoogleEnum.synagogue:             return Properties.Resources.POICategory_Synagogue;
                case POICategoryGoogleEnum.taxi_stand:            return Properties.Resources.POICategory_Taxi_stand;
                // General types such as tourist_attraction or point-like types such as park are
                // treated like any other member. Placing a specific type before them in the input
                // is what makes the specific text win.
                case POICategoryGoogleEnum.tourist_attraction:    return Properties.Resources.POICategory_Tourist_attraction;
                case POICategoryGoogleEnum.train_station:         return Properties.Resources.POICategory_Train_station;
                case POICategoryGoogleEnum.transit_station:       return Properties.Resources.POICategory_Transit_station;
                case POICategoryGoogleEnum.travel_agency:         return Properties.Resources.POICategory_Travel_agency;
                case POICategoryGoogleEnum.university:            return Properties.Resources.POICategory_University;
                case POICategoryGoogleEnum.veterinary_care:       return Properties.Resources.POICategory_Veterinary_care;
                case POICategoryGoogleEnum.zoo:                   return Properties.Resources.POICategory_Zoo;
                // None and any member without a case land here and get an empty string.
                // RoutingOptimization.GetDisplayText, by contrast, throws for an unmapped value.
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Try to find a POI category in the list of given categories.
        /// </summary>
        /// <param name="categories">The list of categories to fill.</param>
        /// <param name="defaultValue">The default value to return if no matching category was found.</param>
        public static string TryFindCategory(List<string> categories, string defaultValue)
        {
            // The list is only read, never changed. When IsNullOrEmpty reports it as null or
            // empty, the loop is skipped and the caller's default is returned at once.
            if (categories.IsNullOrEmpty())
            {
                return defaultValue;
            }

            // find the first POI category in the list of given categories
            foreach (var category in categories)
            {
                // Each raw string is parsed with None as the fallback, so a string that does not
                // parse produces None instead of an exception and the loop moves on to the next
                // entry.
                var categoryResult = EnumHelper.TryParseString(category, POICategoryGoogleEnum.None);
                // None doubles as the not-found sentinel, so an entry that parses to None is
                // skipped just like an unparseable one. If the first string does not parse and the
                // second is cafe, the cafe text is returned and later entries are never looked at.
                if (categoryResult != POICategoryGoogleEnum.None)
                {
                    // The result is whatever GetDisplayText gives. For a parsed value with no case
                    // in the switch that is an empty string, and defaultValue is not used in that
                    // case.
                    return GetDisplayText(categoryResult);
                }
            }

            // Reached only when every entry produced None.
            return defaultValue;
        }
    }
}
