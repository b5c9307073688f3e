// Stand-in for BingMapsRESTToolkit (not usable on net10.0): the kind of a geocoded entity and the
// detail and hint parts of a route itinerary item, as the program reads them.

namespace BingMapsRESTToolkit
{
    public enum EntityType
    {
        Address,
        PopulatedPlace
    }

    public class Detail
    {
        public int CompassDegrees { get; set; }

        public ManeuverType ManeuverTypeEnum { get; set; }

        public string ManeuverType { get; set; }
    }

    public class Hint
    {
        public string HintType { get; set; }

        public string Text { get; set; }
    }
}
