namespace DorsaTia.Core.Models
{
    public enum RoutingTypeEnum
    {
        /// <summary>
        /// Values are fixed numbers and may be stored, so keep them stable.
        /// </summary>
        Bing = 0,
        BingTruck = 1,
        Azure = 2,
        Here = 3,
        Google = 4,
        GraphHopper = 5,
        AsTheCrowFlies = 6,
        Valhalla = 7,
        // Von 012 benutzt: alter, unbekannter Routing-Typ eines gespeicherten Profils (wird auf Azure umgestellt).
        Unknown = 8
    }
}
