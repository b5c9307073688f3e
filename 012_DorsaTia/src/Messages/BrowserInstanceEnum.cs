namespace DorsaTia.Messages
{
    /// <summary>
    /// The browser instances the program keeps.
    /// </summary>
    public enum BrowserInstanceEnum
    {
        Map,
        StreetView,
        HotelSearch,
        InfoSites,
        Shop,
        GooglePoiSearch
    }
}
