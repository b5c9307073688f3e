namespace DorsaTia
{
    /// <summary>
    /// The services whose API key the user can enter.
    /// </summary>
    public enum ApiKeyType
    {
        AzureMaps,
        GoogleMaps,
        HereMaps,
        GraphHopper,
        WhatThreeWords
    }
}
