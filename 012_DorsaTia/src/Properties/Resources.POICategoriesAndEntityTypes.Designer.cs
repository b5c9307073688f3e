namespace DorsaTia.Properties {
    /// <summary>
    ///   Een sterk getypeerde resourceklasse voor het opzoeken van gelocaliseerde tekenreeksen.
    /// </summary>
    // Klasse gegenereerd door de StronglyTypedResourceBuilder
    // De klasse wordt automatisch gegenereerd met behulp van een hulpprogramma zoals ResGen of Visual Studio.
    // U kunt een lid verwijderen of toevoegen door het bestand .ResX te bewerken en vervolgens de ResGen
    // uit te voeren met de opdracht /str, of door Visual Studio opnieuw te bouwen.
    public partial class Resources {
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Streetview lijkt te zijn.
        /// </summary>
        public static string POICategories_Items_Streetview {
            get {
                return ResourceManager.GetString("POICategories_Items_Streetview", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die SuperCurvyRoad lijkt te zijn.
        /// </summary>
        public static string POICategories_Items_SuperCurvyRoad {
            get {
                return ResourceManager.GetString("POICategories_Items_SuperCurvyRoad", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Tourist Attraction lijkt te zijn.
        /// </summary>
        public static string POICategories_Items_Tourist_Attraction {
            get {
                return ResourceManager.GetString("POICategories_Items_Tourist_Attraction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Transportation lijkt te zijn.
        /// </summary>
        public static string POICategories_Items_Transportation {
            get {
                return ResourceManager.GetString("POICategories_Items_Transportation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die User defined lijkt te zijn.
        /// </summary>
        public static string POICategories_Items_User_defined {
            get {
                return ResourceManager.GetString("POICategories_Items_User_defined", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die WindingRoad lijkt te zijn.
        /// </summary>
        public static string POICategories_Items_WindingRoad {
            get {
                return ResourceManager.GetString("POICategories_Items_WindingRoad", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Categorie lijkt te zijn.
        /// </summary>
        public static string POICategory {
            get {
                return ResourceManager.GetString("POICategory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Accounting lijkt te zijn.
        /// </summary>
        public static string POICategory_Accounting {
            get {
                return ResourceManager.GetString("POICategory_Accounting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Luchthaven lijkt te zijn.
        /// </summary>
        public static string POICategory_Airport {
            get {
                return ResourceManager.GetString("POICategory_Airport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Pretpark lijkt te zijn.
        /// </summary>
        public static string POICategory_Amusement_park {
            get {
                return ResourceManager.GetString("POICategory_Amusement_park", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Aquarium lijkt te zijn.
        /// </summary>
        public static string POICategory_Aquarium {
            get {
                return ResourceManager.GetString("POICategory_Aquarium", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Kunstgalerie lijkt te zijn.
        /// </summary>
        public static string POICategory_Art_gallery {
            get {
                return ResourceManager.GetString("POICategory_Art_gallery", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die ATM lijkt te zijn.
        /// </summary>
        public static string POICategory_Atm {
            get {
                return ResourceManager.GetString("POICategory_Atm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Bakkerij lijkt te zijn.
        /// </summary>
        public static string POICategory_Bakery {
            get {
                return ResourceManager.GetString("POICategory_Bakery", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Bank lijkt te zijn.
        /// </summary>
        public static string POICategory_Bank {
            get {
                return ResourceManager.GetString("POICategory_Bank", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Bar lijkt te zijn.
        /// </summary>
        public static string POICategory_Bar {
            get {
                return ResourceManager.GetString("POICategory_Bar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Beauty salon lijkt te zijn.
        /// </summary>
        public static string POICategory_Beauty_salon {
            get {
                return ResourceManager.GetString("POICategory_Beauty_salon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Fietsenwinkel lijkt te zijn.
        /// </summary>
        public static string POICategory_Bicycle_store {
            get {
                return ResourceManager.GetString("POICategory_Bicycle_store", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Boekwinkel lijkt te zijn.
        /// </summary>
        public static string POICategory_Book_store {
            get {
                return ResourceManager.GetString("POICategory_Book_store", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Bowling lijkt te zijn.
        /// </summary>
        public static string POICategory_Bowling_alley {
            get {
                return ResourceManager.GetString("POICategory_Bowling_alley", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Bushalte lijkt te zijn.
        /// </summary>
        public static string POICategory_Bus_station {
            get {
                return ResourceManager.GetString("POICategory_Bus_station", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Cafe lijkt te zijn.
        /// </summary>
        public static string POICategory_Cafe {
            get {
                return ResourceManager.GetString("POICategory_Cafe", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Camping lijkt te zijn.
        /// </summary>
        public static string POICategory_Campground {
            get {
                return ResourceManager.GetString("POICategory_Campground", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Autohandel lijkt te zijn.
        /// </summary>
        public static string POICategory_Car_dealer {
            get {
                return ResourceManager.GetString("POICategory_Car_dealer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Autoverhuur lijkt te zijn.
        /// </summary>
        public static string POICategory_Car_rental {
            get {
                return ResourceManager.GetString("POICategory_Car_rental", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Autoreparatie lijkt te zijn.
        /// </summary>
        public static string POICategory_Car_repair {
            get {
                return ResourceManager.GetString("POICategory_Car_repair", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Autowasserette lijkt te zijn.
        /// </summary>
        public static string POICategory_Car_wash {
            get {
                return ResourceManager.GetString("POICategory_Car_wash", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Casino lijkt te zijn.
        /// </summary>
        public static string POICategory_Casino {
            get {
                return ResourceManager.GetString("POICategory_Casino", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Begraafplaats lijkt te zijn.
        /// </summary>
        public static string POICategory_Cemetery {
            get {
                return ResourceManager.GetString("POICategory_Cemetery", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Kerk lijkt te zijn.
        /// </summary>
        public static string POICategory_Church {
            get {
                return ResourceManager.GetString("POICategory_Church", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Gemeentehuis lijkt te zijn.
        /// </summary>
        public static string POICategory_City_hall {
            get {
                return ResourceManager.GetString("POICategory_City_hall", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Kledingwinkel lijkt te zijn.
        /// </summary>
        public static string POICategory_Clothing_store {
            get {
                return ResourceManager.GetString("POICategory_Clothing_store", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Winkel lijkt te zijn.
        /// </summary>
        public static string POICategory_Convenience_store {
            get {
                return ResourceManager.GetString("POICategory_Convenience_store", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Rechtbank lijkt te zijn.
        /// </summary>
        public static string POICategory_Courthouse {
            get {
                return ResourceManager.GetString("POICategory_Courthouse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Tandarts lijkt te zijn.
        /// </summary>
        public static string POICategory_Dentist {
            get {
                return ResourceManager.GetString("POICategory_Dentist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Warenhuis lijkt te zijn.
        /// </summary>
        public static string POICategory_Department_store {
            get {
                return ResourceManager.GetString("POICategory_Department_store", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Dokter lijkt te zijn.
        /// </summary>
        public static string POICategory_Doctor {
            get {
                return ResourceManager.GetString("POICategory_Doctor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Drogisterij lijkt te zijn.
        /// </summary>
        public static string POICategory_Drugstore {
            get {
                return ResourceManager.GetString("POICategory_Drugstore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Elektricien lijkt te zijn.
        /// </summary>
        public static string POICategory_Electrician {
            get {
                return ResourceManager.GetString("POICategory_Electrician", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Elektronica winkel lijkt te zijn.
        /// </summary>
        public static string POICategory_Electronics_store {
            get {
                return ResourceManager.GetString("POICategory_Electronics_store", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Ambassade lijkt te zijn.
        /// </summary>
        public static string POICategory_Embassy {
            get {
                return ResourceManager.GetString("POICategory_Embassy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Brandweerstation lijkt te zijn.
        /// </summary>
        public static string POICategory_Fire_station {
            get {
                return ResourceManager.GetString("POICategory_Fire_station", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Bloemist lijkt te zijn.
        /// </summary>
        public static string POICategory_Florist {
            get {
                return ResourceManager.GetString("POICategory_Florist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Begrafenisonderneming lijkt te zijn.
        /// </summary>
        public static string POICategory_Funeral_home {
            get {
                return ResourceManager.GetString("POICategory_Funeral_home", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Meubelwinkel lijkt te zijn.
        /// </summary>
        public static string POICategory_Furniture_store {
            get {
                return ResourceManager.GetString("POICategory_Furniture_store", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Tankstation lijkt te zijn.
        /// </summary>
        public static string POICategory_Gas_station {
            get {
                return ResourceManager.GetString("POICategory_Gas_station", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Sportschool lijkt te zijn.
        /// </summary>
        public static string POICategory_Gym {
            get {
                return ResourceManager.GetString("POICategory_Gym", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Kapsalon lijkt te zijn.
        /// </summary>
        public static string POICategory_Hair_care {
            get {
                return ResourceManager.GetString("POICategory_Hair_care", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Bouwmarkt lijkt te zijn.
        /// </summary>
        public static string POICategory_Hardware_store {
            get {
                return ResourceManager.GetString("POICategory_Hardware_store", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Hindoe-tempel lijkt te zijn.
        /// </summary>
        public static string POICategory_Hindu_temple {
            get {
                return ResourceManager.GetString("POICategory_Hindu_temple", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Wooninrichtingswinkel lijkt te zijn.
        /// </summary>
        public static string POICategory_Home_goods_store {
            get {
                return ResourceManager.GetString("POICategory_Home_goods_store", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Verzekeringskantoor lijkt te zijn.
        /// </summary>
        public static string POICategory_Insurance_agency {
            get {
                return ResourceManager.GetString("POICategory_Insurance_agency", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Sieradenwinkel lijkt te zijn.
        /// </summary>
        public static string POICategory_Jewelry_store {
            get {
                return ResourceManager.GetString("POICategory_Jewelry_store", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Wasserette lijkt te zijn.
        /// </summary>
        public static string POICategory_Laundry {
            get {
                return ResourceManager.GetString("POICategory_Laundry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Advocaat lijkt te zijn.
        /// </summary>
        public static string POICategory_Lawyer {
            get {
                return ResourceManager.GetString("POICategory_Lawyer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Library lijkt te zijn.
        /// </summary>
        public static string POICategory_Library {
            get {
                return ResourceManager.GetString("POICategory_Library", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Light rail station lijkt te zijn.
        /// </summary>
        public static string POICategory_Light_rail_station {
            get {
                return ResourceManager.GetString("POICategory_Light_rail_station", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Slijterij lijkt te zijn.
        /// </summary>
        public static string POICategory_Liquor_store {
            get {
                return ResourceManager.GetString("POICategory_Liquor_store", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Lokale overheid kantoor lijkt te zijn.
        /// </summary>
        public static string POICategory_Local_government_office {
            get {
                return ResourceManager.GetString("POICategory_Local_government_office", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Slotenmaker lijkt te zijn.
        /// </summary>
        public static string POICategory_Locksmith {
            get {
                return ResourceManager.GetString("POICategory_Locksmith", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Logies lijkt te zijn.
        /// </summary>
        public static string POICategory_Lodging {
            get {
                return ResourceManager.GetString("POICategory_Lodging", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Maaltijd levering lijkt te zijn.
        /// </summary>
        public static string POICategory_Meal_delivery {
            get {
                return ResourceManager.GetString("POICategory_Meal_delivery", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Maaltijd bezorg lijkt te zijn.
        /// </summary>
        public static string POICategory_Meal_takeaway {
            get {
                return ResourceManager.GetString("POICategory_Meal_takeaway", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Moskee lijkt te zijn.
        /// </summary>
        public static string POICategory_Mosque {
            get {
                return ResourceManager.GetString("POICategory_Mosque", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Verhuur van films lijkt te zijn.
        /// </summary>
        public static string POICategory_Movie_rental {
            get {
                return ResourceManager.GetString("POICategory_Movie_rental", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Theater lijkt te zijn.
        /// </summary>
        public static string POICategory_Movie_theater {
            get {
                return ResourceManager.GetString("POICategory_Movie_theater", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Verhuizing bedrijf lijkt te zijn.
        /// </summary>
        public static string POICategory_Moving_company {
            get {
                return ResourceManager.GetString("POICategory_Moving_company", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Museum lijkt te zijn.
        /// </summary>
        public static string POICategory_Museum {
            get {
                return ResourceManager.GetString("POICategory_Museum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Nachtclub lijkt te zijn.
        /// </summary>
        public static string POICategory_Night_club {
            get {
                return ResourceManager.GetString("POICategory_Night_club", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Schilder lijkt te zijn.
        /// </summary>
        public static string POICategory_Painter {
            get {
                return ResourceManager.GetString("POICategory_Painter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Park lijkt te zijn.
        /// </summary>
        public static string POICategory_Park {
            get {
                return ResourceManager.GetString("POICategory_Park", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Parkeerplaats lijkt te zijn.
        /// </summary>
        public static string POICategory_Parking {
            get {
                return ResourceManager.GetString("POICategory_Parking", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Dierenwinkel lijkt te zijn.
        /// </summary>
        public static string POICategory_Pet_store {
            get {
                return ResourceManager.GetString("POICategory_Pet_store", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Apotheek lijkt te zijn.
        /// </summary>
        public static string POICategory_Pharmacy {
            get {
                return ResourceManager.GetString("POICategory_Pharmacy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Fysiotherapeut lijkt te zijn.
        /// </summary>
        public static string POICategory_Physiotherapist {
            get {
                return ResourceManager.GetString("POICategory_Physiotherapist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Loodgieter lijkt te zijn.
        /// </summary>
        public static string POICategory_Plumber {
            get {
                return ResourceManager.GetString("POICategory_Plumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Politie lijkt te zijn.
        /// </summary>
        public static string POICategory_Police {
            get {
                return ResourceManager.GetString("POICategory_Police", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Postkantoor lijkt te zijn.
        /// </summary>
        public static string POICategory_Post_office {
            get {
                return ResourceManager.GetString("POICategory_Post_office", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Primary school lijkt te zijn.
        /// </summary>
        public static string POICategory_Primary_school {
            get {
                return ResourceManager.GetString("POICategory_Primary_school", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Makelaardij kantoor lijkt te zijn.
        /// </summary>
        public static string POICategory_Real_estate_agency {
            get {
                return ResourceManager.GetString("POICategory_Real_estate_agency", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Restaurant lijkt te zijn.
        /// </summary>
        public static string POICategory_Restaurant {
            get {
                return ResourceManager.GetString("POICategory_Restaurant", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Aannemer lijkt te zijn.
        /// </summary>
        public static string POICategory_Roofing_contractor {
            get {
                return ResourceManager.GetString("POICategory_Roofing_contractor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Rv park lijkt te zijn.
        /// </summary>
        public static string POICategory_Rv_park {
            get {
                return ResourceManager.GetString("POICategory_Rv_park", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die School lijkt te zijn.
        /// </summary>
        public static string POICategory_School {
            get {
                return ResourceManager.GetString("POICategory_School", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Secundaire school lijkt te zijn.
        /// </summary>
        public static string POICategory_Secondary_school {
            get {
                return ResourceManager.GetString("POICategory_Secondary_school", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Schoenenwinkel lijkt te zijn.
        /// </summary>
        public static string POICategory_Shoe_store {
            get {
                return ResourceManager.GetString("POICategory_Shoe_store", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Winkelcentrum lijkt te zijn.
        /// </summary>
        public static string POICategory_Shopping_mall {
            get {
                return ResourceManager.GetString("POICategory_Shopping_mall", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Spa lijkt te zijn.
        /// </summary>
        public static string POICategory_Spa {
            get {
                return ResourceManager.GetString("POICategory_Spa", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Stadion lijkt te zijn.
        /// </summary>
        public static string POICategory_Stadium {
            get {
                return ResourceManager.GetString("POICategory_Stadium", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Opslag lijkt te zijn.
        /// </summary>
        public static string POICategory_Storage {
            get {
                return ResourceManager.GetString("POICategory_Storage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Winkel lijkt te zijn.
        /// </summary>
        public static string POICategory_Store {
            get {
                return ResourceManager.GetString("POICategory_Store", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Ondergrondse station lijkt te zijn.
        /// </summary>
        public static string POICategory_Subway_station {
            get {
                return ResourceManager.GetString("POICategory_Subway_station", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Supermarkt lijkt te zijn.
        /// </summary>
        public static string POICategory_Supermarket {
            get {
                return ResourceManager.GetString("POICategory_Supermarket", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Synagoge lijkt te zijn.
        /// </summary>
        public static string POICategory_Synagogue {
            get {
                return ResourceManager.GetString("POICategory_Synagogue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Taxi standplaats lijkt te zijn.
        /// </summary>
        public static string POICategory_Taxi_stand {
            get {
                return ResourceManager.GetString("POICategory_Taxi_stand", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Toeristische attractie lijkt te zijn.
        /// </summary>
        public static string POICategory_Tourist_attraction {
            get {
                return ResourceManager.GetString("POICategory_Tourist_attraction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Treinstation lijkt te zijn.
        /// </summary>
        public static string POICategory_Train_station {
            get {
                return ResourceManager.GetString("POICategory_Train_station", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Transitstation lijkt te zijn.
        /// </summary>
        public static string POICategory_Transit_station {
            get {
                return ResourceManager.GetString("POICategory_Transit_station", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Reisbureau lijkt te zijn.
        /// </summary>
        public static string POICategory_Travel_agency {
            get {
                return ResourceManager.GetString("POICategory_Travel_agency", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die University lijkt te zijn.
        /// </summary>
        public static string POICategory_University {
            get {
                return ResourceManager.GetString("POICategory_University", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Veterinary care lijkt te zijn.
        /// </summary>
        public static string POICategory_Veterinary_care {
            get {
                return ResourceManager.GetString("POICategory_Veterinary_care", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Dierentuin lijkt te zijn.
        /// </summary>
        public static string POICategory_Zoo {
            get {
                return ResourceManager.GetString("POICategory_Zoo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Telefoon lijkt te zijn.
        /// </summary>
        public static string POICategoryText_Phone {
            get {
                return ResourceManager.GetString("POICategoryText_Phone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Agricultural structure lijkt te zijn.
        /// </summary>
        public static string POIEntityType_AgriculturalStructure {
            get {
                return ResourceManager.GetString("POIEntityType_AgriculturalStructure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Airport lijkt te zijn.
        /// </summary>
        public static string POIEntityType_Airport {
            get {
                return ResourceManager.GetString("POIEntityType_Airport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Airport runway lijkt te zijn.
        /// </summary>
        public static string POIEntityType_AirportRunway {
            get {
                return ResourceManager.GetString("POIEntityType_AirportRunway", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Airport terminal lijkt te zijn.
        /// </summary>
        public static string POIEntityType_AirportTerminal {
            get {
                return ResourceManager.GetString("POIEntityType_AirportTerminal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Amusement park lijkt te zijn.
        /// </summary>
        public static string POIEntityType_AmusementPark {
            get {
                return ResourceManager.GetString("POIEntityType_AmusementPark", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Apparel store, clothing store lijkt te zijn.
        /// </summary>
        public static string POIEntityType_ApparelStoreClothingStore {
            get {
                return ResourceManager.GetString("POIEntityType_ApparelStoreClothingStore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Atm lijkt te zijn.
        /// </summary>
        public static string POIEntityType_ATM {
            get {
                return ResourceManager.GetString("POIEntityType_ATM", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Auto dealership lijkt te zijn.
        /// </summary>
        public static string POIEntityType_AutoDealership {
            get {
                return ResourceManager.GetString("POIEntityType_AutoDealership", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Auto service, maintenance lijkt te zijn.
        /// </summary>
        public static string POIEntityType_AutoServiceMaintenance {
            get {
                return ResourceManager.GetString("POIEntityType_AutoServiceMaintenance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Bank lijkt te zijn.
        /// </summary>
        public static string POIEntityType_Bank {
            get {
                return ResourceManager.GetString("POIEntityType_Bank", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Bookstore lijkt te zijn.
        /// </summary>
        public static string POIEntityType_Bookstore {
            get {
                return ResourceManager.GetString("POIEntityType_Bookstore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Border post, border crossing lijkt te zijn.
        /// </summary>
        public static string POIEntityType_BorderPostBorderCrossing {
            get {
                return ResourceManager.GetString("POIEntityType_BorderPostBorderCrossing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Bowling alley, center lijkt te zijn.
        /// </summary>
        public static string POIEntityType_BowlingAlleyCentre {
            get {
                return ResourceManager.GetString("POIEntityType_BowlingAlleyCentre", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Bridge lijkt te zijn.
        /// </summary>
        public static string POIEntityType_Bridge {
            get {
                return ResourceManager.GetString("POIEntityType_Bridge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Business facility lijkt te zijn.
        /// </summary>
        public static string POIEntityType_BusinessFacility {
            get {
                return ResourceManager.GetString("POIEntityType_BusinessFacility", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Bus station lijkt te zijn.
        /// </summary>
        public static string POIEntityType_BusStation {
            get {
                return ResourceManager.GetString("POIEntityType_BusStation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Camp, campground lijkt te zijn.
        /// </summary>
        public static string POIEntityType_CampCampground {
            get {
                return ResourceManager.GetString("POIEntityType_CampCampground", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Casino lijkt te zijn.
        /// </summary>
        public static string POIEntityType_Casino {
            get {
                return ResourceManager.GetString("POIEntityType_Casino", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Cemetery lijkt te zijn.
        /// </summary>
        public static string POIEntityType_Cemetery {
            get {
                return ResourceManager.GetString("POIEntityType_Cemetery", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Charging station lijkt te zijn.
        /// </summary>
        public static string POIEntityType_ChargingStation {
            get {
                return ResourceManager.GetString("POIEntityType_ChargingStation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Cinema lijkt te zijn.
        /// </summary>
        public static string POIEntityType_Cinema {
            get {
                return ResourceManager.GetString("POIEntityType_Cinema", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die City hall lijkt te zijn.
        /// </summary>
        public static string POIEntityType_CityHall {
            get {
                return ResourceManager.GetString("POIEntityType_CityHall", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Coffee shop lijkt te zijn.
        /// </summary>
        public static string POIEntityType_CoffeeShop {
            get {
                return ResourceManager.GetString("POIEntityType_CoffeeShop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Community center, civic community centre lijkt te zijn.
        /// </summary>
        public static string POIEntityType_CommunityCenterCivicCommunityCentre {
            get {
                return ResourceManager.GetString("POIEntityType_CommunityCenterCivicCommunityCentre", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Consumer electronics store lijkt te zijn.
        /// </summary>
        public static string POIEntityType_ConsumerElectronicsStore {
            get {
                return ResourceManager.GetString("POIEntityType_ConsumerElectronicsStore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Convenience store lijkt te zijn.
        /// </summary>
        public static string POIEntityType_ConvenienceStore {
            get {
                return ResourceManager.GetString("POIEntityType_ConvenienceStore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Convention center, convention exhibition centre lijkt te zijn.
        /// </summary>
        public static string POIEntityType_ConventionCenterConventionExhibitionCentre {
            get {
                return ResourceManager.GetString("POIEntityType_ConventionCenterConventionExhibitionCentre", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Court house lijkt te zijn.
        /// </summary>
        public static string POIEntityType_CourtHouse {
            get {
                return ResourceManager.GetString("POIEntityType_CourtHouse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Currency exchange lijkt te zijn.
        /// </summary>
        public static string POIEntityType_CurrencyExchange {
            get {
                return ResourceManager.GetString("POIEntityType_CurrencyExchange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Dam lijkt te zijn.
        /// </summary>
        public static string POIEntityType_Dam {
            get {
                return ResourceManager.GetString("POIEntityType_Dam", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Department store lijkt te zijn.
        /// </summary>
        public static string POIEntityType_DepartmentStore {
            get {
                return ResourceManager.GetString("POIEntityType_DepartmentStore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Educational structure lijkt te zijn.
        /// </summary>
        public static string POIEntityType_EducationalStructure {
            get {
                return ResourceManager.GetString("POIEntityType_EducationalStructure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Embassy lijkt te zijn.
        /// </summary>
        public static string POIEntityType_Embassy {
            get {
                return ResourceManager.GetString("POIEntityType_Embassy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Fast food lijkt te zijn.
        /// </summary>
        public static string POIEntityType_FastFood {
            get {
                return ResourceManager.GetString("POIEntityType_FastFood", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Ferry terminal lijkt te zijn.
        /// </summary>
        public static string POIEntityType_FerryTerminal {
            get {
                return ResourceManager.GetString("POIEntityType_FerryTerminal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Financial structure lijkt te zijn.
        /// </summary>
        public static string POIEntityType_FinancialStructure {
            get {
                return ResourceManager.GetString("POIEntityType_FinancialStructure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Fire station lijkt te zijn.
        /// </summary>
        public static string POIEntityType_FireStation {
            get {
                return ResourceManager.GetString("POIEntityType_FireStation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Fish hatchery lijkt te zijn.
        /// </summary>
        public static string POIEntityType_FishHatchery {
            get {
                return ResourceManager.GetString("POIEntityType_FishHatchery", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Gas station, petrol, gasoline station lijkt te zijn.
        /// </summary>
        public static string POIEntityType_GasStationPetrolGasolineStation {
            get {
                return ResourceManager.GetString("POIEntityType_GasStationPetrolGasolineStation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Golf course lijkt te zijn.
        /// </summary>
        public static string POIEntityType_GolfCourse {
            get {
                return ResourceManager.GetString("POIEntityType_GolfCourse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Government structure, government office lijkt te zijn.
        /// </summary>
        public static string POIEntityType_GovernmentStructureGovernmentOffice {
            get {
                return ResourceManager.GetString("POIEntityType_GovernmentStructureGovernmentOffice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Grocery store lijkt te zijn.
        /// </summary>
        public static string POIEntityType_GroceryStore {
            get {
                return ResourceManager.GetString("POIEntityType_GroceryStore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Heliport lijkt te zijn.
        /// </summary>
        public static string POIEntityType_Heliport {
            get {
                return ResourceManager.GetString("POIEntityType_Heliport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Higher education facility, higher education lijkt te zijn.
        /// </summary>
        public static string POIEntityType_HigherEducationFacilityHigherEducation {
            get {
                return ResourceManager.GetString("POIEntityType_HigherEducationFacilityHigherEducation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Historical monument battlefield fort and historical site lijkt te zijn.
        /// </summary>
        public static string POIEntityType_HistoricalMonumentBattlefieldFortAndHistoricalSite {
            get {
                return ResourceManager.GetString("POIEntityType_HistoricalMonumentBattlefieldFortAndHistoricalSite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Home improvement (Hardware and home furnishing store) lijkt te zijn.
        /// </summary>
        public static string POIEntityType_HomeImprovementHardwareAndHomeFurnishingStore {
            get {
                return ResourceManager.GetString("POIEntityType_HomeImprovementHardwareAndHomeFurnishingStore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Hospital lijkt te zijn.
        /// </summary>
        public static string POIEntityType_Hospital {
            get {
                return ResourceManager.GetString("POIEntityType_Hospital", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Hotel lijkt te zijn.
        /// </summary>
        public static string POIEntityType_Hotel {
            get {
                return ResourceManager.GetString("POIEntityType_Hotel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Ice skating rink lijkt te zijn.
        /// </summary>
        public static string POIEntityType_IceSkatingRink {
            get {
                return ResourceManager.GetString("POIEntityType_IceSkatingRink", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Industrial zone lijkt te zijn.
        /// </summary>
        public static string POIEntityType_IndustrialZone {
            get {
                return ResourceManager.GetString("POIEntityType_IndustrialZone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Information center, tourist information lijkt te zijn.
        /// </summary>
        public static string POIEntityType_InformationCenterTouristInformation {
            get {
                return ResourceManager.GetString("POIEntityType_InformationCenterTouristInformation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Junction lijkt te zijn.
        /// </summary>
        public static string POIEntityType_Junction {
            get {
                return ResourceManager.GetString("POIEntityType_Junction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Library lijkt te zijn.
        /// </summary>
        public static string POIEntityType_Library {
            get {
                return ResourceManager.GetString("POIEntityType_Library", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Lighthouse lijkt te zijn.
        /// </summary>
        public static string POIEntityType_Lighthouse {
            get {
                return ResourceManager.GetString("POIEntityType_Lighthouse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Marina lijkt te zijn.
        /// </summary>
        public static string POIEntityType_Marina {
            get {
                return ResourceManager.GetString("POIEntityType_Marina", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Medical service, doctor office and medical structure lijkt te zijn.
        /// </summary>
        public static string POIEntityType_MedicalServiceDoctorOfficeAndMedicalStructure {
            get {
                return ResourceManager.GetString("POIEntityType_MedicalServiceDoctorOfficeAndMedicalStructure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Military base lijkt te zijn.
        /// </summary>
        public static string POIEntityType_MilitaryBase {
            get {
                return ResourceManager.GetString("POIEntityType_MilitaryBase", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Motorcycle dealership lijkt te zijn.
        /// </summary>
        public static string POIEntityType_MotorcycleDealership {
            get {
                return ResourceManager.GetString("POIEntityType_MotorcycleDealership", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Multi modal station lijkt te zijn.
        /// </summary>
        public static string POIEntityType_MultiModalStation {
            get {
                return ResourceManager.GetString("POIEntityType_MultiModalStation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Museum lijkt te zijn.
        /// </summary>
        public static string POIEntityType_Museum {
            get {
                return ResourceManager.GetString("POIEntityType_Museum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Neighborhood, hamlet lijkt te zijn.
        /// </summary>
        public static string POIEntityType_NeighborhoodHamlet {
            get {
                return ResourceManager.GetString("POIEntityType_NeighborhoodHamlet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Nightlife (bar, discotheque, jazz club, karaoke club and private club) lijkt te zijn.
        /// </summary>
        public static string POIEntityType_NightlifeBarDiscothequeJazzClubKaraokeClubAndPrivateClub {
            get {
                return ResourceManager.GetString("POIEntityType_NightlifeBarDiscothequeJazzClubKaraokeClubAndPrivateClub", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Observation point lijkt te zijn.
        /// </summary>
        public static string POIEntityType_ObservationPoint {
            get {
                return ResourceManager.GetString("POIEntityType_ObservationPoint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Office supply store, office supply services store lijkt te zijn.
        /// </summary>
        public static string POIEntityType_OfficeSupplyStoreOfficeSupplyServicesStore {
            get {
                return ResourceManager.GetString("POIEntityType_OfficeSupplyStoreOfficeSupplyServicesStore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Other accommodation (bed and breakfast, cabin, hostel, motel and resort) lijkt te zijn.
        /// </summary>
        public static string POIEntityType_OtherAccommodationBedAndBreakfastCabinHostelMotelAndResort {
            get {
                return ResourceManager.GetString("POIEntityType_OtherAccommodationBedAndBreakfastCabinHostelMotelAndResort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Parking garage, house lijkt te zijn.
        /// </summary>
        public static string POIEntityType_ParkingGarageHouse {
            get {
                return ResourceManager.GetString("POIEntityType_ParkingGarageHouse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Park, park recreation area lijkt te zijn.
        /// </summary>
        public static string POIEntityType_ParkParkRecreationArea {
            get {
                return ResourceManager.GetString("POIEntityType_ParkParkRecreationArea", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Park ride lijkt te zijn.
        /// </summary>
        public static string POIEntityType_ParkRide {
            get {
                return ResourceManager.GetString("POIEntityType_ParkRide", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Performing arts (comedy club and theater) lijkt te zijn.
        /// </summary>
        public static string POIEntityType_PerformingArtsComedyClubAndTheater {
            get {
                return ResourceManager.GetString("POIEntityType_PerformingArtsComedyClubAndTheater", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Personal care facility lijkt te zijn.
        /// </summary>
        public static string POIEntityType_PersonalCareFacility {
            get {
                return ResourceManager.GetString("POIEntityType_PersonalCareFacility", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Pharmacy lijkt te zijn.
        /// </summary>
        public static string POIEntityType_Pharmacy {
            get {
                return ResourceManager.GetString("POIEntityType_Pharmacy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Place of worship (church, mission, mosque, temple and religious structure) lijkt te zijn.
        /// </summary>
        public static string POIEntityType_PlaceOfWorshipChurchMissionMosqueTempleAndReligiousStructure {
            get {
                return ResourceManager.GetString("POIEntityType_PlaceOfWorshipChurchMissionMosqueTempleAndReligiousStructure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Police station lijkt te zijn.
        /// </summary>
        public static string POIEntityType_PoliceStation {
            get {
                return ResourceManager.GetString("POIEntityType_PoliceStation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Populated place lijkt te zijn.
        /// </summary>
        public static string POIEntityType_PopulatedPlace {
            get {
                return ResourceManager.GetString("POIEntityType_PopulatedPlace", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Port lijkt te zijn.
        /// </summary>
        public static string POIEntityType_Port {
            get {
                return ResourceManager.GetString("POIEntityType_Port", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Post office lijkt te zijn.
        /// </summary>
        public static string POIEntityType_PostOffice {
            get {
                return ResourceManager.GetString("POIEntityType_PostOffice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Prison lijkt te zijn.
        /// </summary>
        public static string POIEntityType_Prison {
            get {
                return ResourceManager.GetString("POIEntityType_Prison", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Railway station lijkt te zijn.
        /// </summary>
        public static string POIEntityType_RailwayStation {
            get {
                return ResourceManager.GetString("POIEntityType_RailwayStation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Railway station entrance lijkt te zijn.
        /// </summary>
        public static string POIEntityType_RailwayStationEntrance {
            get {
                return ResourceManager.GetString("POIEntityType_RailwayStationEntrance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Recreational structure lijkt te zijn.
        /// </summary>
        public static string POIEntityType_RecreationalStructure {
            get {
                return ResourceManager.GetString("POIEntityType_RecreationalStructure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Rental car agency lijkt te zijn.
        /// </summary>
        public static string POIEntityType_RentalCarAgency {
            get {
                return ResourceManager.GetString("POIEntityType_RentalCarAgency", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Residential structure (residential area, building) lijkt te zijn.
        /// </summary>
        public static string POIEntityType_ResidentialStructureResidentialAreaBuilding {
            get {
                return ResourceManager.GetString("POIEntityType_ResidentialStructureResidentialAreaBuilding", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Rest area lijkt te zijn.
        /// </summary>
        public static string POIEntityType_RestArea {
            get {
                return ResourceManager.GetString("POIEntityType_RestArea", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Restaurant lijkt te zijn.
        /// </summary>
        public static string POIEntityType_Restaurant {
            get {
                return ResourceManager.GetString("POIEntityType_Restaurant", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Ruin lijkt te zijn.
        /// </summary>
        public static string POIEntityType_Ruin {
            get {
                return ResourceManager.GetString("POIEntityType_Ruin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die School lijkt te zijn.
        /// </summary>
        public static string POIEntityType_School {
            get {
                return ResourceManager.GetString("POIEntityType_School", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Scientific research base lijkt te zijn.
        /// </summary>
        public static string POIEntityType_ScientificResearchBase {
            get {
                return ResourceManager.GetString("POIEntityType_ScientificResearchBase", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Shopping (market and shopping center) lijkt te zijn.
        /// </summary>
        public static string POIEntityType_ShoppingMarketAndShoppingCenter {
            get {
                return ResourceManager.GetString("POIEntityType_ShoppingMarketAndShoppingCenter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Ski area, ski resort lijkt te zijn.
        /// </summary>
        public static string POIEntityType_SkiAreaSkiResort {
            get {
                return ResourceManager.GetString("POIEntityType_SkiAreaSkiResort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Specialty store (hobby store, pet store and warehouse club) lijkt te zijn.
        /// </summary>
        public static string POIEntityType_SpecialtyStoreHobbyStorePetStoreAndWarehouseClub {
            get {
                return ResourceManager.GetString("POIEntityType_SpecialtyStoreHobbyStorePetStoreAndWarehouseClub", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Speed camera lijkt te zijn.
        /// </summary>
        public static string POIEntityType_SpeedCamera {
            get {
                return ResourceManager.GetString("POIEntityType_SpeedCamera", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Sporting goods store lijkt te zijn.
        /// </summary>
        public static string POIEntityType_SportingGoodsStore {
            get {
                return ResourceManager.GetString("POIEntityType_SportingGoodsStore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Sports complex, playing field and race track lijkt te zijn.
        /// </summary>
        public static string POIEntityType_SportsComplexPlayingFieldAndRaceTrack {
            get {
                return ResourceManager.GetString("POIEntityType_SportsComplexPlayingFieldAndRaceTrack", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Stadium, sports centre lijkt te zijn.
        /// </summary>
        public static string POIEntityType_StadiumSportsCentre {
            get {
                return ResourceManager.GetString("POIEntityType_StadiumSportsCentre", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Store lijkt te zijn.
        /// </summary>
        public static string POIEntityType_Store {
            get {
                return ResourceManager.GetString("POIEntityType_Store", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Tollgate lijkt te zijn.
        /// </summary>
        public static string POIEntityType_Tollgate {
            get {
                return ResourceManager.GetString("POIEntityType_Tollgate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Trailhead lijkt te zijn.
        /// </summary>
        public static string POIEntityType_Trailhead {
            get {
                return ResourceManager.GetString("POIEntityType_Trailhead", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Tramway lijkt te zijn.
        /// </summary>
        public static string POIEntityType_Tramway {
            get {
                return ResourceManager.GetString("POIEntityType_Tramway", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Transportation service (Metro station, railway and transportation structure) lijkt te zijn.
        /// </summary>
        public static string POIEntityType_TransportationServiceMetroStationRailwayAndTransportationStructure {
            get {
                return ResourceManager.GetString("POIEntityType_TransportationServiceMetroStationRailwayAndTransportationStructure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Transportation service (Metro station, railway and transportation structure) lijkt te zijn.
        /// </summary>
        public static string POIEntityType_TransportationServiceMetroStationRailwayAndTransportationStructure2 {
            get {
                return ResourceManager.GetString("POIEntityType_TransportationServiceMetroStationRailwayAndTransportationStructure2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een gelokaliseerde tekenreeks die Truck dealership lijkt te zijn.
        /// </summary>
        public static string POIEntityType_TruckDealership {
            get {
                return ResourceManager.GetString("POIEntityType_TruckDealership", resourceCulture);
            }
        }
    }
}
