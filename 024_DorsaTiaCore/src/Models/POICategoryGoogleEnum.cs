/*
 * Lists 97 place categories: None (0), then 96 lowercase, underscore-separated names in
 * alphabetical order. Each member carries a Display attribute. Because the names are lowercase
 * with underscores, Enum.ToString yields strings such as amusement_park as they stand, so renaming
 * a member changes that string. Values follow declaration order, so inserting a member shifts
 * every later number.
 */
using System.ComponentModel.DataAnnotations;

namespace DorsaTia.Core.Models
{
    /// <summary>
    /// None (0) heads the list, so an unset field reads as None rather than as a real category.
    /// </summary>
    public enum POICategoryGoogleEnum
    {
        /// <summary>
        /// This attribute, like every other one here, has GroupName "Undefined", so grouping
        /// members by GroupName yields a single group holding all 97.
        /// </summary>
        [Display(GroupName = "Undefined", Description = "Undefined")]
        None,
        /// <summary>
        /// Each Description is a literal with no ResourceType set, so
        /// DisplayAttribute.GetDescription returns the literal text without localization.
        /// </summary>
        [Display(GroupName = "Undefined", Description = "Undefined")]
        accounting,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        airport,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        amusement_park,
        /// <summary>
        /// aquarium (4) is the only member whose Description is not "Undefined"; instead its
        /// Description repeats the member name.
        /// </summary>
        [Display(GroupName = "Undefined", Description = "aquarium")]
        aquarium,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        art_gallery,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        atm,
        /// <summary>
        /// A member's value is its position counting None as 0, e.g. bakery 7, bank 8, bar 9.
        /// </summary>
        [Display(GroupName = "Undefined", Description = "Undefined")]
        bakery,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        bank,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        bar,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        beauty_salon,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        bicycle_store,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        book_store,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        bowling_alley,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        bus_station,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        cafe,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        campground,
        /// <summary>
        /// car_dealer (17), car_rental (18), car_repair (19) and car_wash (20) form a block of four
        /// consecutive values.
        /// </summary>
        [Display(GroupName = "Undefined", Description = "Undefined")]
        car_dealer,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        car_rental,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        car_repair,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        car_wash,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        casino,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        cemetery,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        church,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        city_hall,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        clothing_store,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        convenience_store,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        courthouse,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        dentist,
        /// <summary>
        /// department_store is 29 and doctor 30; values continue one per line pair up to zoo.
        /// </summary>
        [Display(GroupName = "Undefined", Description = "Undefined")]
        department_store,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        doctor,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        drugstore,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        electrician,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        electronics_store,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        embassy,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        fire_station,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        florist,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        funeral_home,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        furniture_store,
        /// <summary>
        /// gas_station is 39, the (line pair) halfway region of the list, with gym at 40.
        /// </summary>
        [Display(GroupName = "Undefined", Description = "Undefined")]
        gas_station,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        gym,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        hair_care,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        hardware_store,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        hindu_temple,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        home_goods_store,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        hospital,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        insurance_agency,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        jewelry_store,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        laundry,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        lawyer,
        /// <summary>
        /// library is 50; light_rail_station (51) and liquor_store (52) follow it.
        /// </summary>
        [Display(GroupName = "Undefined", Description = "Undefined")]
        library,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        light_rail_station,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        liquor_store,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        local_government_office,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        locksmith,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        lodging,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        meal_delivery,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        meal_takeaway,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        mosque,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        movie_rental,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        movie_theater,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        moving_company,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        museum,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        night_club,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        painter,
        /// <summary>
        /// park (65) and parking (66) are separate values despite the shared prefix.
        /// </summary>
        [Display(GroupName = "Undefined", Description = "Undefined")]
        park,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        parking,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        pet_store,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        pharmacy,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        physiotherapist,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        plumber,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        police,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        post_office,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        primary_school,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        real_estate_agency,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        restaurant,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        roofing_contractor,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        rv_park,
        /// <summary>
        /// school (78) is separate from primary_school (73) and secondary_school (79).
        /// </summary>
        [Display(GroupName = "Undefined", Description = "Undefined")]
        school,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        secondary_school,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        shoe_store,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        shopping_mall,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        spa,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        stadium,
        /// <summary>
        /// storage (84) sorts before store (85) because its fifth letter, a, precedes e.
        /// </summary>
        [Display(GroupName = "Undefined", Description = "Undefined")]
        storage,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        store,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        subway_station,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        supermarket,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        synagogue,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        taxi_stand,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        tourist_attraction,
        /// <summary>
        /// train_station (91) and transit_station (92) are separate adjacent values.
        /// </summary>
        [Display(GroupName = "Undefined", Description = "Undefined")]
        train_station,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        transit_station,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        travel_agency,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        university,
        [Display(GroupName = "Undefined", Description = "Undefined")]
        veterinary_care,
        /// <summary>
        /// zoo is last at 96, so the numeric range of this enum is 0 to 96.
        /// </summary>
        [Display(GroupName = "Undefined", Description = "Undefined")]
        zoo
    }
}
