namespace DorsaTia.GoogleMaps.Api
{
    /// <summary>
    /// Body of a Map Tiles API createSession request (tile.googleapis.com/v1/createSession).
    /// </summary>
    public class CreateSessionRequest
    {
        /// <summary>roadmap, satellite or terrain.</summary>
        public string mapType { get; set; }

        /// <summary>IETF language tag, e.g. de-DE.</summary>
        public string language { get; set; }

        /// <summary>CLDR region code, e.g. DE.</summary>
        public string region { get; set; }
    }

    /// <summary>Answer of a createSession request, read with DataContractJsonSerializer.</summary>
    public class CreateSessionResponse
    {
        /// <summary>The session token the tile requests carry.</summary>
        public string session { get; set; }

        /// <summary>Expiry in seconds since the epoch, as a string.</summary>
        public string expiry { get; set; }

        public int tileWidth { get; set; }

        public int tileHeight { get; set; }

        public string imageFormat { get; set; }
    }
}
